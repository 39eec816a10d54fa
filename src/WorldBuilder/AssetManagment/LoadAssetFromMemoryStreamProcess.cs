/*
 * Coroutine process that turns named memory streams into loaded runtime objects for one asset
 * type, using the importer from the reference provider. Most types store one result in
 * LoadedObject, image sequences add frames to a growing list, and materials also record the GUID
 * of the texture they depend on and take that texture from the supplied shallow assets. Videos are
 * written to a temporary file first, because they are imported from a file URL; the target path is
 * checked against its directory before anything is written.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Daltavio.Processes;
using UnityEngine;
using WorldBuilder.Plugins;
using WorldBuilder.Plugins.Serialization;
using Debug = UnityEngine.Debug;

namespace WorldBuilder.AssetManagment
{
    public class LoadAssetFromMemoryStreamProcess : Process
    {
        private Dictionary<string, MemoryStream> m_AssetMemoryStreams;
        private AssetTypes m_AssetType;
        private IReferenceProvider m_ReferenceProvider;
        private string m_LocalAssetPath;
        private string m_VideoExtractionDirectory;
        private List<ShallowAsset> m_ShallowAssets;
        private bool m_LoadVideoFromStream;

        /// <summary>
        /// Public fields set during ProcessFunc; they should be read only after the process
        /// finishes.
        /// </summary>
        public object LoadedObject;
        public List<string> DependantAssets;

        public LoadAssetFromMemoryStreamProcess(
            Dictionary<string, MemoryStream> assetMemoryStreams,
            AssetTypes assetType, 
            IReferenceProvider referenceProvider,
            string localAssetPath,
            string videoExtractionDirectory = null,
            bool loadVideoFromStream = false,
            List<ShallowAsset> shallowAssets = null) : 
            base("Load Asset From Memory Stream Process", null)
        {
            m_AssetMemoryStreams = assetMemoryStreams;
            m_AssetType = assetType;
            m_ReferenceProvider = referenceProvider;
            m_LocalAssetPath = localAssetPath;
            m_LoadVideoFromStream = loadVideoFromStream;
            m_VideoExtractionDirectory = videoExtractionDirectory;
            m_ShallowAssets = shallowAssets;
        }

        protected override IEnumerator ProcessFunc()
        {
            // For every type except ImageSequence each entry replaces LoadedObject, so with
            // several entries only the last one the dictionary yields is kept.
            foreach (var assetMemoryStream in m_AssetMemoryStreams)
            {
                string assetPath = assetMemoryStream.Key;
                IAssetImporter assetImporter = m_ReferenceProvider.AssetImporter;
                switch (m_AssetType)
                {
                    case AssetTypes.Audio:
                        yield return assetImporter.ImportAudioFromMemoryStream(assetMemoryStream.Value, clip =>
                        {
                            LoadedObject = clip;
                        }, assetPath);
                        break;
                    case AssetTypes.Model3d:
                        yield return assetImporter.LoadModel3D(assetMemoryStream.Value, assetPath, loadedObj =>
                        {
                            LoadedObject = loadedObj;
                        });
                        break;
                    case AssetTypes.Image:
                        // The importer returns a list of frames, and only the first is kept.
                        LoadedObject = assetImporter.ImportImage(assetMemoryStream.Value, assetPath)[0];
                        break;
                    case AssetTypes.Texture:
                        LoadedObject = assetImporter.ImportImage(assetMemoryStream.Value, assetPath)[0];
                        break;
                    case AssetTypes.ImageSequence:
                        yield return LoadImageSequenceCoroutine(assetMemoryStream.Value, assetPath, assetImporter);
                        break;
                    case AssetTypes.SkyBox:
                        LoadedObject = assetImporter.ImportCubemapMaterial(assetMemoryStream.Value, assetPath);
                        break;
                    case AssetTypes.Material:
                        // DependantAssets is filled from the same WBMaterial before the material
                        // itself is built.
                        WBMaterial wbMaterial = assetImporter.ImportMaterial(assetMemoryStream.Value, assetPath);
                        DependantAssets = CreateDependantAssetsFromWBMaterial(wbMaterial);
                        LoadedObject = CreateMaterialFromWBMaterial(wbMaterial);
                        break;
                    case AssetTypes.Text:
                        LoadedObject = assetImporter.ImportText(assetMemoryStream.Value);
                        break;
                    case AssetTypes.Video:
                        // Either copies this stream into m_VideoExtractionDirectory or extracts
                        // the entry from the asset zip at m_LocalAssetPath next to that file.
                        string filePath = m_LoadVideoFromStream ? CreateTempFileFromZipEntry(assetMemoryStream.Value, assetPath) : CreateTempFileFromZipEntry(assetPath);
                        LoadedObject = assetImporter.ImportVideoFileUrl(filePath);
                        break;
                    // Avatar and Prototype leave LoadedObject untouched.
                    case AssetTypes.Avatar:
                        break;
                    case AssetTypes.Prototype:
                        break;
                }
            }
            yield return null;
        }

        /// <summary>
        /// If the target file already exists it is reused and the stream is not read. New files are
        /// registered as temporary files with AssetFileHelper.
        /// </summary>
        private string CreateTempFileFromZipEntry(Stream stream, string zipEntryName)
        {
            string filePath = Path.Combine(m_VideoExtractionDirectory, zipEntryName);
            EnsureInsideDirectory(m_VideoExtractionDirectory, filePath, zipEntryName);
            
            if (!File.Exists(filePath))
            {
                byte[] fileAsByteArray = ReadFully(stream);
                File.WriteAllBytes(filePath, fileAsByteArray);
                AssetFileHelper.RegisterTempFilePath(filePath);
            }

            return filePath;
        }
        
        /// <summary>
        /// Copies in 16 KiB chunks until Read returns 0. For a 40 KiB stream the reads return 16,
        /// 16 and 8 KiB, and then 0.
        /// </summary>
        public static byte[] ReadFully(Stream input)
        {
            byte[] buffer = new byte[16 * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }
        
        /// <summary>
        /// The path is derived by replacing "." plus FILE_ENDING in the local asset path with "_"
        /// plus the entry name, so an entry clip.mp4 of asset.X, where X is that ending, becomes
        /// asset_clip.mp4 in the same folder.
        /// </summary>
        private string CreateTempFileFromZipEntry(string zipEntryName)
        {
            string filePath = m_LocalAssetPath.Replace("." + AssetFileHelper.FILE_ENDING, "_" + zipEntryName);
            EnsureInsideDirectory(Path.GetDirectoryName(m_LocalAssetPath), filePath, zipEntryName);
            
            if (!File.Exists(filePath))
            {
                byte[] fileAsByteArray = AssetFileHelper.GetDataFromZipFile(m_LocalAssetPath, zipEntryName);
                File.WriteAllBytes(filePath, fileAsByteArray);
                AssetFileHelper.RegisterTempFilePath(filePath);
            }

            return filePath;
        }

        /// <summary>
        /// Both paths are resolved to full paths first, and a separator is appended to the base so
        /// that a sibling such as "/out2" cannot pass a prefix test against "/out". An entry such
        /// as "../x.mp4" resolves outside the directory and throws IOException. An empty directory
        /// means the current directory, and the comparison ignores case.
        /// </summary>
        private static void EnsureInsideDirectory(string directory, string filePath, string zipEntryName)
        {
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(directory) ? "." : directory);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }

            if (!Path.GetFullPath(filePath).StartsWith(basePath, System.StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException($"Zip entry {zipEntryName} points outside of {basePath}");
            }
        }

        /// <summary>
        /// Image entries add their frames, and the first frame's texture is named after the entry
        /// path. PDF entries add no frames. Any other extension leaves LoadedObject as it was.
        /// </summary>
        private IEnumerator LoadImageSequenceCoroutine(Stream stream, string path, IAssetImporter assetImporter)
        {
            // Continues the list built by earlier entries; if LoadedObject holds anything other
            // than a frame list, a new list is started and the old value is replaced.
            List<TextureFrame> textureFrames = LoadedObject as List<TextureFrame> ?? new List<TextureFrame>();
            List<TextureFrame> newTextureFrames = null;

            switch (Path.GetExtension(path).ToLower())
            {
                case ".jpg":
                case ".jpeg":
                case ".png":
                case ".webp":
                    newTextureFrames = assetImporter.ImportImage(stream, path);
                    newTextureFrames[0].Texture.name = path;
                    break;
                case ".pdf":
                    newTextureFrames = new List<TextureFrame>();
                    break;
                default:
                    yield break;
            }

            if (newTextureFrames != null && newTextureFrames.Count > 0)
            {
                textureFrames.AddRange(newTextureFrames);
            }

            LoadedObject = textureFrames;
        }

        /// <summary>
        /// Looks up the texture by GUID in m_ShallowAssets, which must be non-null whenever the
        /// material names a texture. If the asset is missing, has no object, or holds neither a
        /// Texture2D nor a TextureFrame, the material is returned without a main texture change.
        /// </summary>
        private Material CreateMaterialFromWBMaterial(WBMaterial wbMaterial)
        {
            Material material = wbMaterial.Material;

            if (!string.IsNullOrEmpty(wbMaterial.TextureAssetGuidAsString))
            {
                ShallowAsset wbMaterialTextureAsset = m_ShallowAssets.Find(x => x.Guid == wbMaterial.TextureAssetGuidAsString);
                
                if (wbMaterialTextureAsset == null)
                {
                    return material;
                }
                
                if (wbMaterialTextureAsset.Object == null)
                {
                    return material;
                }

                Texture2D texture = wbMaterialTextureAsset.Object as Texture2D;

                if (texture == null)
                {
                    TextureFrame textureFrame = wbMaterialTextureAsset.Object as TextureFrame;
                    if (textureFrame == null)
                    {
                        return material;
                    }

                    texture = textureFrame.Texture;
                }
                
                material.mainTexture = texture;
            }

            return material;
        }

        /// <summary>
        /// Returns null when there is no texture GUID, otherwise a one-element list holding it.
        /// </summary>
        private List<string> CreateDependantAssetsFromWBMaterial(WBMaterial wbMaterial)
        {
            if (string.IsNullOrEmpty(wbMaterial.TextureAssetGuidAsString))
            {
                return null;
            }

            var dependantAssets = new List<string>();
            dependantAssets.Add(wbMaterial.TextureAssetGuidAsString);

            return dependantAssets;
        }

        private void ApplyTextureAssetToMaterial(Material material, Asset textureAsset)
        {
            Texture2D texture = textureAsset.GetObject() as Texture2D;

            if (texture == null)
            {
                texture = (textureAsset.GetObject() as TextureFrame).Texture;
            }
            
            material.mainTexture = texture;
        }
    }
}
