/*
 * Turns files and streams into Unity assets. Images become lists of TextureFrame: HDR files go
 * through RadianceHDRTexture, and JPG, JPEG and PNG go through Texture2D.LoadImage. Audio loads
 * through UnityWebRequest from a file URL, text and WBMaterial JSON are decoded from bytes, and
 * PDF or PowerPoint files are rendered to PNG pages in a temporary folder. The instance methods
 * implement IAssetImporter and mostly forward to static twins. The coroutine methods hand their
 * result to a callback and must be run by Unity's coroutine machinery. Cubemap materials treat an
 * HDR as an equirectangular panorama resampled per face, and any other image as a 4x3 cross cut
 * into six faces.
 */
using GLTFast;
using GLTFast.Loading;
using Newtonsoft.Json;
using Scripts.Serialization;
using Superla.RadianceHDR;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Video;
using WorldBuilder.AssetManagment.AssetLoader;
using Debug = UnityEngine.Debug;

namespace WorldBuilder.AssetManagment
{
    /// <summary>
    /// Has no instance state, so one instance can serve any number of imports, and the static
    /// methods can be called without it.
    /// </summary>
    public class AssetImport : IAssetImporter
    {
        /// <summary>
        /// Relative to Application.streamingAssetsPath; the executable gets the source file and the
        /// output folder as two quoted arguments.
        /// </summary>
        private const string POWER_POINT_CONVERTER_FILE_PATH = "PowerPointConverter/PowerPointConverter.exe";
        /// <summary>
        /// Resolution of rendered PDF pages; at 150 DPI a page 8.5 by 11 inches becomes 1275 by
        /// 1650 pixels.
        /// </summary>
        private const int PDF_PAGE_DPI = 150;

        public IEnumerator ImportAudioFromMemoryStream(MemoryStream ms, Action<AudioClip> callback, string filename)
        {
            return ImportAudioFromMemoryStreamStatic(ms, callback, filename);
        }

        public List<TextureFrame> ImportImage(Stream stream, string path)
        {
            return ImportImageStatic(stream, path);
        }

        public string ImportVideoFileUrl(string path)
        {
            return ImportVideoFileUrlStatic(path);
        }

        public IEnumerator CreateTempPDFImages(string path, Action<List<string>> resultCallback)
        {
            // Renders each page of the PDF to a PNG in a temporary folder (as the PowerPoint conversion does) and hands on their paths.
            string exportPath = Path.Combine(Application.temporaryCachePath, "Temp", Path.GetFileNameWithoutExtension(path));
            // Any failure to create the folder, read the file or count its pages reports null and
            // stops, possibly after the folder already exists.
            byte[] pdfData;
            int pageCount;
            try
            {
                Directory.CreateDirectory(exportPath);
                pdfData = File.ReadAllBytes(path);
                pageCount = PDFtoImage.Conversion.GetPageCount(pdfData);
            }
            catch (Exception e)
            {
                Debug.LogError("An error occurred while reading the PDF file: " + e.Message + "\nPath: " + path);
                resultCallback?.Invoke(null);
                yield break;
            }

            List<string> result = new List<string>();
            // Page indexes start at 0, but file names number from 1 with three digits: page index
            // 0 of "report.pdf" becomes "report_001.png", which keeps text order equal to page
            // order up to 999 pages.
            for (int page = 0; page < pageCount; page++)
            {
                string imagePath = Path.Combine(exportPath, $"{Path.GetFileNameWithoutExtension(path)}_{page + 1:D3}.png");
                try
                {
                    PDFtoImage.Conversion.SavePng(imagePath, pdfData, page, options: new PDFtoImage.RenderOptions(Dpi: PDF_PAGE_DPI));
                }
                catch (Exception e)
                {
                    Debug.LogError($"An error occurred while rendering page {page + 1} of the PDF file: " + e.Message + "\nPath: " + path);
                    // A failure on any page reports null even though earlier pages are already on
                    // disk; those files are left in the folder.
                    resultCallback?.Invoke(null);
                    yield break;
                }
                result.Add(imagePath);
                // Yields once per page, so each frame does at most one page render.
                yield return null;
            }

            // On success the list is in page order; a PDF with zero pages gives an empty list
            // rather than null.
            resultCallback?.Invoke(result);
        }

        public IEnumerator CreateTempPowerPointImages(string path, Action<List<string>, string> resultCallback)
        {
            return CreateTempPowerPointImagesStatic(path, resultCallback);
        }

        public GameObject ImportModel(Stream stream, string path)
        {
            return ImportModelStatic(stream, path);
        }

        public List<TextureFrame> ImportImage(string path)
        {
            return ImportImageStatic(path);
        }

        public string ImportText(Stream stream)
        {
            return ImportTextStatic(stream);
        }

        /// <summary>
        /// Chooses the loader by extension only, e.g. "sky.hdr" becomes "HDR". A path with no
        /// extension gives an empty string, and Remove(0, 1) then throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static List<TextureFrame> ImportImageStatic(string path)
        {
            string fileType = Path.GetExtension(path).ToUpper().Remove(0, 1);
            switch (fileType)
            {
                case "HDR":
                    {
                        return LoadHDRImage(path);
                    }

                case "JPG":
                case "JPEG":
                case "PNG":
                    return LoadImage(path);
                // Any other extension returns null instead of throwing.
                default:
                    return null;
            }
        }

        /// <summary>
        /// The extension of path picks the loader; the stream's bytes are never inspected to decide
        /// the format.
        /// </summary>
        public static List<TextureFrame> ImportImageStatic(Stream stream, string path)
        {
            string fileType = Path.GetExtension(path).ToUpper().Remove(0, 1);
            switch (fileType)
            {
                case "HDR":
                    {
                        return LoadHDRImage(stream);
                    }

                case "JPG":
                case "JPEG":
                case "PNG":
                    return LoadImage(stream);
                default:
                    return null;
            }
        }

        public static AudioClip ImportAudio(string path)
        {
            WWW www = new WWW("file://" + path);

            AudioClip audioClip = www.GetAudioClip(false, true);

            return audioClip;
        }

        /// <summary>
        /// Passes AudioType.UNKNOWN rather than a type picked from the extension, as
        /// ImportAudioFromMemoryStreamStatic does.
        /// </summary>
        public static IEnumerator ImportAudio(string path, Action<AudioClip> callback)
        {
            string audioPath = "file://" + path;

            using (UnityWebRequest www = UnityWebRequestMultimedia.GetAudioClip(audioPath, AudioType.UNKNOWN))
            {
                yield return www.SendWebRequest();

                // Only connection and protocol errors give a null callback; any other result goes
                // on to GetContent.
                if (www.result == UnityWebRequest.Result.ConnectionError || www.result == UnityWebRequest.Result.ProtocolError)
                {
                    Debug.LogError(www.error);
                    callback(null);
                    yield break;
                }

                AudioClip loadedClip = DownloadHandlerAudioClip.GetContent(www);

                callback(loadedClip);
            }
        }

        /// <summary>
        /// UnityWebRequestMultimedia loads from a URL, so the bytes are first written to a temp
        /// file with a GUID in its name. The AudioType comes from the extension, matched without
        /// regard to case, e.g. "Theme.MP3" gives MPEG.
        /// </summary>
        public static IEnumerator ImportAudioFromMemoryStreamStatic(MemoryStream ms, Action<AudioClip> callback, string filename)
        {
            string tempFilePath = "";

            AudioType type;
            if (filename.ToLower().EndsWith(".wav"))
            {
                tempFilePath = Path.Combine(Application.temporaryCachePath, "tempaudio" + Guid.NewGuid() + ".wav");
                type = AudioType.WAV;
            }
            else if (filename.ToLower().EndsWith(".mp3"))
            {
                tempFilePath = Path.Combine(Application.temporaryCachePath, "tempaudio" + Guid.NewGuid() + ".mp3");
                type = AudioType.MPEG;
            }
            else if (filename.ToLower().EndsWith(".ogg"))
            {
                tempFilePath = Path.Combine(Application.temporaryCachePath, "tempaudio" + Guid.NewGuid() + ".ogg");
                type = AudioType.OGGVORBIS;
            }
            else
            {
                // For an unsupported extension the callback is never invoked, so a caller that
                // waits on it waits forever.
                Debug.LogError("Couldn't import audio file " + filename);
                yield break;
            }

            // MemoryStream.ToArray copies the whole buffer whatever the stream's Position is.
            File.WriteAllBytes(tempFilePath, ms.ToArray());

            string audioPath = "file://" + tempFilePath;

            using (UnityWebRequest www = UnityWebRequestMultimedia.GetAudioClip(audioPath, type))
            {
                yield return www.SendWebRequest();

                if (www.result == UnityWebRequest.Result.ConnectionError || www.result == UnityWebRequest.Result.ProtocolError)
                {
                    Debug.LogError(www.error);
                    callback(null);
                }
                else
                {
                    AudioClip loadedClip = DownloadHandlerAudioClip.GetContent(www);

                    callback(loadedClip);
                }
            }

            // The temp file is deleted only after the callback has run, on success and on error
            // alike.
            File.Delete(tempFilePath);
        }

        public static VideoClip ImportVideoClip(string path)
        {
            Debug.LogWarning("This feature doesn't exist yet");
            return null;
        }

        /// <summary>
        /// The path is returned unchanged, so the video is later read straight from the original
        /// file.
        /// </summary>
        public static string ImportVideoFileUrlStatic(string path)
        {
            return path;
        }

        public static GameObject ImportModel(string path)
        {
            return null;
        }

        public static GameObject ImportModelStatic(Stream stream, string path)
        {
            return null;
        }

        /// <summary>
        /// Turns the callback-based external conversion into a coroutine by checking a flag every
        /// frame. If starting the process throws, the callback has already run before the
        /// WaitWhile, so the coroutine ends on its first check.
        /// </summary>
        public static IEnumerator CreateTempPowerPointImagesStatic(string path, Action<List<string>, string> resultCallback)
        {
            bool isRunning = true;
            List<string> result = null;
            string processOutput = null;

            CreateTempPowerPointImagesExternal(path, (list, output) =>
            {
                result = list;
                processOutput = output;
                isRunning = false;
            });

            // Resumes on the first frame after the Exited handler (or the error path) has cleared
            // isRunning.
            yield return new WaitWhile(() => { return isRunning; });

            resultCallback?.Invoke(result, processOutput);
        }

        /// <summary>
        /// Starts the converter and returns at once; resultCallback runs later from the process's
        /// Exited event, or right away if anything here throws.
        /// </summary>
        public static void CreateTempPowerPointImagesExternal(string path, Action<List<string>, string> resultCallback)
        {
            try
            {
                string exeFilePath = Path.Combine(Application.streamingAssetsPath, POWER_POINT_CONVERTER_FILE_PATH);
                // Same folder scheme as the PDF export, so files with the same base name share one
                // folder.
                string exportPath = Path.Combine(Application.temporaryCachePath, "Temp", Path.GetFileNameWithoutExtension(path));
                if (!Directory.Exists(exportPath))
                {
                    Directory.CreateDirectory(exportPath);
                }

                // Both paths go through QuoteArgument, so spaces and quotes survive as single
                // arguments.
                ProcessStartInfo processStartInfo = new ProcessStartInfo(exeFilePath, QuoteArgument(path) + ' ' + QuoteArgument(exportPath));

                processStartInfo.UseShellExecute = false;
                processStartInfo.RedirectStandardOutput = true;
                processStartInfo.RedirectStandardError = true;
                processStartInfo.CreateNoWindow = true;
                processStartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                Process conversionProcess = new Process();
                conversionProcess.StartInfo = processStartInfo;
                // The log holds standard output followed by standard error and sits in the same
                // folder as the slide images.
                string outputFilePath = Path.Combine(exportPath, "process_output.txt");
                Task<string> outputReading = null;
                Task<string> errorReading = null;
                conversionProcess.Exited += (obj, args) =>
                {
                    // Result blocks until the converter has closed its output pipe; after exit
                    // that happens at once.
                    string output = outputReading.Result;
                    File.WriteAllText(outputFilePath, output);
                    File.AppendAllText(outputFilePath, errorReading.Result);
                    conversionProcess.Dispose();

                    // Collects every PNG in the folder, not only those from this run. Sorting by
                    // path length and then text puts "Slide2.png" before "Slide10.png", where
                    // plain text order would not. The second argument carries standard output
                    // only; standard error reaches only the log file.
                    resultCallback?.Invoke(Directory.GetFiles(exportPath, "*.png").OrderBy(file => file.Length).ThenBy(file => file).ToList(), output);
                };

                conversionProcess.Start();
                // Both pipes are read while the converter runs, so that it never waits on a full pipe; its exit is watched once they are.
                outputReading = conversionProcess.StandardOutput.ReadToEndAsync();
                errorReading = conversionProcess.StandardError.ReadToEndAsync();
                conversionProcess.EnableRaisingEvents = true;
            }
            catch (Exception e)
            {
                // Failures such as a missing executable give a null list and the exception message
                // as the second argument.
                Debug.Log("An error occurred while converting the PowerPoint presention: " + e.Message + "\nPath: " + path);
                resultCallback?.Invoke(null, e.Message);
            }
        }

        /// <summary>
        /// Quotes a value for the Windows command line: backslashes before a quote are doubled and
        /// the quote is escaped, and trailing backslashes are doubled so they cannot escape the
        /// closing quote. Example: C:\My Dir\ becomes "C:\My Dir\\", a"b becomes "a\"b", and null
        /// becomes "".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            string escaped = Regex.Replace(value ?? string.Empty, @"(\\*)""", @"$1$1\""");
            escaped = Regex.Replace(escaped, @"(\\+)$", @"$1$1");
            return "\"" + escaped + "\"";
        }

        /// <summary>
        /// Decodes with Encoding.Default, unlike ImportMaterial, which decodes through
        /// AssetFileHelper.DecodeString.
        /// </summary>
        public static string ImportTextStatic(Stream stream)
        {
            byte[] fileData = GetBytesFromStream(stream);
            return Encoding.Default.GetString(fileData);
        }

        /// <summary>
        /// An HDR is resampled as a panorama with faces half its height, e.g. 4096x2048 gives
        /// 1024-pixel faces. Other images are cut as a 4x3 cross. Only the first frame is used.
        /// </summary>
        public Material ImportCubemapMaterial(string path)
        {
            List<TextureFrame> imageFrames = ImportImage(path);
            if (Path.GetExtension(path).ToUpper().Remove(0, 1) == "HDR")
            {
                // A panorama spans 180 degrees vertically and a face 90, so a face gets as many
                // texels as half the panorama height.
                Cubemap cubemap = ConvertEquirectangularToCubemap(imageFrames[0].Texture, imageFrames[0].Texture.height / 2);
                return CreateCubemapMaterial(cubemap);
            }

            Cubemap cubemapTexture = ConvertCubemapTextureToCubemap(imageFrames[0].Texture);
            return CreateCubemapMaterial(cubemapTexture);
        }

        /// <summary>
        /// Same steps as the path overload, with the format taken from path and the pixels read
        /// from stream.
        /// </summary>
        public Material ImportCubemapMaterial(Stream stream, string path)
        {
            List<TextureFrame> imageFrames = ImportImage(stream, path);
            if (Path.GetExtension(path).ToUpper().Remove(0, 1) == "HDR")
            {
                Cubemap cubemap = ConvertEquirectangularToCubemap(imageFrames[0].Texture, imageFrames[0].Texture.height / 2);
                return CreateCubemapMaterial(cubemap);
            }

            Cubemap cubemapTexture = ConvertCubemapTextureToCubemap(imageFrames[0].Texture);
            return CreateCubemapMaterial(cubemapTexture);
        }

        /// <summary>
        /// Deserialises with the project's shared Json.NET settings, so any converters those
        /// settings carry apply here too.
        /// </summary>
        public WBMaterial ImportMaterial(Stream stream, string path)
        {
            string content = AssetFileHelper.DecodeString(GetBytesFromStream(stream));
            var settings = JsonSerializationHelper.CreateJsonSerializerSettings();
            return JsonConvert.DeserializeObject<WBMaterial>(content, settings);
        }

        /// <summary>
        /// RadianceHDRTexture takes a byte array, so the stream is copied from its current position
        /// to the end.
        /// </summary>
        private static List<TextureFrame> LoadHDRImage(Stream dataStream)
        {
            RadianceHDRTexture radianceHDRTexture = null;
            using (var memoryStream = new MemoryStream())
            {
                dataStream.CopyTo(memoryStream);
                radianceHDRTexture = new RadianceHDRTexture(memoryStream.ToArray());
            }

            List<TextureFrame> frames = new List<TextureFrame>();
            TextureFrame frame = new TextureFrame();
            frame.Texture = radianceHDRTexture.texture;
            // Every still image loaded here gets -1 as its time stamp and is the only frame in its
            // list.
            frame.TimeStampMS = -1;
            frames.Add(frame);

            return frames;
        }

        /// <summary>
        /// Same result as the stream overload, but reads the whole file at once.
        /// </summary>
        private static List<TextureFrame> LoadHDRImage(string filepath)
        {
            byte[] data = File.ReadAllBytes(filepath);
            
            RadianceHDRTexture radianceHDRTexture = new RadianceHDRTexture(data);
            List<TextureFrame> frames = new List<TextureFrame>();
            TextureFrame frame = new TextureFrame();
            frame.Texture = radianceHDRTexture.texture;
            frame.TimeStampMS = -1;
            frames.Add(frame);

            return frames;
        }

        private static List<TextureFrame> LoadImage(string path)
        {
            byte[] data = File.ReadAllBytes(path);
            List<TextureFrame> frames = new List<TextureFrame>();
            frames.Add(LoadPNGFromBytes(data));
            return frames;
        }

        private static List<TextureFrame> LoadImage(Stream stream)
        {
            byte[] data = GetBytesFromStream(stream);
            List<TextureFrame> frames = new List<TextureFrame>();
            frames.Add(LoadPNGFromBytes(data));
            return frames;
        }

        /// <summary>
        /// Handles JPEG as well as PNG, since Texture2D.LoadImage decodes both.
        /// </summary>
        static TextureFrame LoadPNGFromBytes(byte[] bytes)
        {
            // The 1x1 size is only a start; LoadImage replaces the size and pixels with those of
            // the decoded image.
            var texture = new Texture2D(1, 1);
            texture.LoadImage(bytes);

            var frame = new TextureFrame();
            frame.Texture = texture;
            frame.TimeStampMS = -1;
            return frame;
        }

        /// <summary>
        /// A MemoryStream yields its whole buffer whatever its Position; any other stream is copied
        /// from its current position to the end.
        /// </summary>
        public static byte[] GetBytesFromStream(Stream stream)
        {
            if (stream is MemoryStream memoryStream)
            {
                return memoryStream.ToArray();
            }

            using (MemoryStream ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// RGB24 stores 8 bits per channel with no alpha, so HDR values are limited to 0..1 in the
        /// cubemap.
        /// </summary>
        private static Cubemap ConvertEquirectangularToCubemap(Texture2D equirectangularTexture, int cubemapSize)
        {
            Cubemap cubemap = new Cubemap(cubemapSize, TextureFormat.RGB24, false);

            // Indexes 0 to 5 cast to the six CubemapFace values from PositiveX to NegativeZ.
            for (int i = 0; i < 6; i++)
            {
                CubemapFace face = (CubemapFace)i;
                Color[] pixels = GetCubeMapFacePixels(equirectangularTexture, face, cubemapSize);
                cubemap.SetPixels(pixels, face);
            }

            cubemap.Apply();
            return cubemap;
        }

        /// <summary>
        /// Each texel is turned into a direction, the direction into panorama UV, and the panorama
        /// is sampled bilinearly. A 1024 face costs about a million samples, or 6.3 million per
        /// cubemap, all done synchronously.
        /// </summary>
        private static Color[] GetCubeMapFacePixels(Texture2D texture, CubemapFace face, int faceSize)
        {
            Color[] pixels = new Color[faceSize * faceSize];
            for (int y = 0; y < faceSize; y++)
            {
                for (int x = 0; x < faceSize; x++)
                {
                    Vector3 direction = CubeMapFaceCoordinatesToDirection(face, x, y, faceSize);
                    Vector2 uv = DirectionToEquirectangularUV(direction);
                    Color pixel = texture.GetPixelBilinear(uv.x, uv.y);
                    // Pixels are stored row by row, so texel (x, y) sits at y * faceSize + x.
                    int pixelIndex = y * faceSize + x;
                    pixels[pixelIndex] = pixel;
                }
            }

            return pixels;
        }

        private static Vector3 CubeMapFaceCoordinatesToDirection(CubemapFace face, int x, int y, int faceSize)
        {
            // Maps texel centres into -1..1; with faceSize 4, x = 0 gives -0.75 and x = 3 gives
            // 0.75.
            float u = (x + 0.5f) / faceSize * 2.0f - 1.0f;
            float v = (y + 0.5f) / faceSize * 2.0f - 1.0f;

            // Each face fixes one axis at plus or minus 1 and spreads u and v over the other two;
            // normalising puts the direction on the unit sphere.
            switch (face)
            {
                case CubemapFace.PositiveX:
                    return new Vector3(1.0f, -v, -u).normalized;
                case CubemapFace.NegativeX:
                    return new Vector3(-1.0f, -v, u).normalized;
                case CubemapFace.PositiveY:
                    return new Vector3(u, 1.0f, v).normalized;
                case CubemapFace.NegativeY:
                    return new Vector3(u, -1.0f, -v).normalized;
                case CubemapFace.PositiveZ:
                    return new Vector3(u, -v, 1.0f).normalized;
                case CubemapFace.NegativeZ:
                    return new Vector3(-u, -v, -1.0f).normalized;
                default:
                    // Any value other than the six faces gives a zero vector, which
                    // DirectionToEquirectangularUV maps to UV (0.5, 0.5).
                    return Vector3.zero;
            }
        }

        private static Vector2 DirectionToEquirectangularUV(Vector3 dir)
        {
            Vector2 uv = new Vector2();
            // Longitude from Atan2 (-pi..pi) and latitude from Asin (-pi/2..pi/2) are both scaled
            // into 0..1. Direction (1,0,0) gives u = 0.5, and (0,1,0) gives v = 1, the top of the
            // texture.
            uv.x = Mathf.Atan2(dir.z, dir.x) / (2 * Mathf.PI) + 0.5f;
            uv.y = Mathf.Asin(dir.y) / Mathf.PI + 0.5f;
            return uv;
        }

        /// <summary>
        /// Faces are width/4 square; a 2048x1536 cross gives 512-pixel faces. Each face is copied
        /// into a temporary texture, flipped and written into the cubemap.
        /// </summary>
        private Cubemap ConvertCubemapTextureToCubemap(Texture2D texture2D)
        {
            Cubemap cubemap = new Cubemap(texture2D.width / 4, TextureFormat.RGBA32, false);
            for (int i = 0; i < 6; i++)
            {
                CubemapFace face = (CubemapFace)i;
                int faceWidth = texture2D.width / 4;
                int faceHeight = texture2D.height / 3;
                Rect faceRect = GetFaceRect(face, faceWidth, faceHeight);
                // Rect positions count from the texture's bottom-left corner, as GetPixels does.
                Color[] pixels = texture2D.GetPixels(Mathf.FloorToInt(faceRect.x), Mathf.FloorToInt(faceRect.y), Mathf.FloorToInt(faceRect.width), Mathf.FloorToInt(faceRect.height));
                Texture2D faceTexture = new Texture2D(faceWidth, faceHeight, TextureFormat.RGBA32, false);
                faceTexture.SetPixels(pixels);
                faceTexture.Apply();
                // GetPixels returns rows bottom to top, so each face is flipped vertically before
                // it goes into the cubemap.
                FlipTextureVertically(faceTexture);
                cubemap.SetPixels(faceTexture.GetPixels(), face);
                // Destroys each temporary face texture within the same pass, so only one exists at
                // a time.
                UnityEngine.Object.DestroyImmediate(faceTexture);
            }

            cubemap.Apply();
            return cubemap;
        }

        /// <summary>
        /// Like GetFaceRect but takes the whole texture size and widens each rect by buffer on its
        /// sides, clamped to the texture. With a 2048-wide texture, PositiveX starts at x 1022.5
        /// and is 515 wide.
        /// </summary>
        private Rect GetFaceRectAlt(CubemapFace face, int textureWidth, int textureHeight)
        {
            int width = textureWidth / 4;
            int height = textureHeight / 3;
            float buffer = 1.5f; // Adjust the buffer size as needed

            switch (face)
            {
                case CubemapFace.PositiveX:
                    return new Rect(Clamp(2 * width - buffer, 0, textureWidth), height, Clamp(width + 2 * buffer, 0, textureWidth), height);
                case CubemapFace.NegativeX:
                    return new Rect(0, height, Clamp(width + 2 * buffer, 0, textureWidth), height);
              
                case CubemapFace.PositiveY:
                    return new Rect(width, Clamp(2 * height - buffer, 0, textureHeight), width, Clamp(height + 2 * buffer, 0, textureHeight));
                case CubemapFace.NegativeY:
                    return new Rect(width, 0, width, Clamp(height + 2 * buffer, 0, textureHeight));
                case CubemapFace.PositiveZ:
                    return new Rect(width, height, Clamp(width + 2 * buffer, 0, textureWidth), height);
                case CubemapFace.NegativeZ:
                    return new Rect(Clamp(3 * width - buffer, 0, textureWidth), height, Clamp(width + 2 * buffer, 0, textureWidth), height);
                default:
                    throw new ArgumentOutOfRangeException(nameof(face), string.Format("Invalid cubemap face: {0}", face));
            }

            float Clamp(float value, float min, float max)
            {
                return Mathf.Max(min, Mathf.Min(value, max));
            }
        }

        /// <summary>
        /// Middle row from left to right holds -X, +Z, +X and -Z; +Y lies above +Z and -Y below it.
        /// For 512 faces, PositiveY is (512, 1024, 512, 512).
        /// </summary>
        private Rect GetFaceRect(CubemapFace face, int width, int height)
        {
            switch (face)
            {
                case CubemapFace.PositiveX:
                    return new Rect(2 * width, height, width, height);
                case CubemapFace.NegativeX:
                    return new Rect(0, height, width, height);
                case CubemapFace.PositiveY:
                    return new Rect(width, 2 * height, width, height);
                case CubemapFace.NegativeY:
                    return new Rect(width, 0, width, height);
                case CubemapFace.PositiveZ:
                    return new Rect(width, height, width, height);
                case CubemapFace.NegativeZ:
                    return new Rect(3 * width, height, width, height);
                default:
                    throw new ArgumentOutOfRangeException(nameof(face), string.Format("Invalid cubemap face: {0}", face));
            }
        }

        /// <summary>
        /// Row y of the result takes source row height - 1 - y; with height 4, row 0 takes row 3.
        /// </summary>
        private void FlipTextureVertically(Texture2D texture)
        {
            int width = texture.width;
            int height = texture.height;
            Color[] pixels = texture.GetPixels();
            Color[] flippedPixels = new Color[pixels.Length];

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    flippedPixels[x + y * width] = pixels[x + (height - y - 1) * width];
                }
            }

            texture.SetPixels(flippedPixels);
            texture.Apply();
        }

        private Material CreateCubemapMaterial(Cubemap cubemap)
        {
            // The Skybox/Cubemap shader reads its cubemap from the _Tex property.
            Material skyboxMaterial = new Material(Shader.Find("Skybox/Cubemap"));
            skyboxMaterial.SetTexture("_Tex", cubemap);
            return skyboxMaterial;
        }

        /// <summary>
        /// Forwards to Model3DLoader; the loaded result reaches onLoaded typed as object.
        /// </summary>
        public IEnumerator LoadModel3D(Stream stream, string path, System.Action<object> onLoaded)
        {
            return Model3DLoader.LoadAsset(stream, path, onLoaded);
        }
    }
}
