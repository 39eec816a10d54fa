/*
 * Tests that drive the asset import handler the way the editor does and then check the files it
 * leaves, the asset type rules, thumbnails and the asset database. Each test builds a fresh
 * AssetDatabase object, a reference provider made by Program.CreateReferenceProvider, and a
 * project inside the base class's temporary folder whose Local asset folder exists before any
 * import. Import starts one import and pumps FrameLoop until either callback fires, so a test can
 * assert on the error text it returns. ImportedWbb wraps Import for imports that must succeed and
 * hands back the .wbb path. FileServer gives the video test a local HTTP source.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using GLTFast;
using UnityEngine;
using WorldBuilder.AssetManagment;
using WorldBuilder.Core.Components;
using WorldBuilderEditor;
using Xunit;

namespace WorldBuilder.Tests
{
    /// <summary>J7 asset import into a project's .wbb/.wbm files, the type rules, thumbnails, and J8 the asset database.</summary>
    public class AssetImportTests : EngineTest
    {
        /// <summary>
        /// Project rooted in the per-test temporary folder; GenerateAssetFilePath and
        /// GenerateAssetMetaFilePath derive every .wbb and .wbm path in these tests from it.
        /// </summary>
        private readonly EditorProject m_Project;
        /// <summary>
        /// Shared by every import, by the image and thumbnail helpers and by the
        /// LocalAssetsProvider built in the database test.
        /// </summary>
        private readonly Scripts.Serialization.DeserializationReferenceProvider m_References;

        public AssetImportTests()
        {
            // Created before anything reads AssetDatabase.Instance, so the database test and the
            // providers have an instance to use.
            new GameObject("AssetDatabase").AddComponent<AssetDatabase>();
            m_References = Program.CreateReferenceProvider();
            m_Project = new EditorProject(Path.Combine(m_TempFolder, "Project"));
            // Program's ImportAsset creates the asset folder before each import; here it is made
            // once for every test, which all use the Local folder.
            Directory.CreateDirectory(Path.Combine(m_Project.AssetPath, "Local"));
        }

        // ---- J7: import ----

        [Fact]
        public void SingleFileIsZippedAndItsMetaDataReadBackWithIconAndThumbnail()
        {
            string png = TestFiles.Png(m_TempFolder, "poster.png", 800, 200, Color.red);
            var metaData = NewMetaData(AssetTypes.Image, "poster");

            // Null means the success callback fired, because Import returns the reported error or
            // nothing.
            Assert.Null(Import(AssetTypes.Image, metaData, png));

            string wbb = AssetFileHelper.GenerateAssetFilePath(m_Project, "Local", metaData);
            // The .wbb is a zip that keeps the source bytes unchanged under the source file's own
            // name.
            Assert.Equal(File.ReadAllBytes(png), AssetFileHelper.GetDataFromZipFile(wbb, "poster.png"));
            var texture = m_References.AssetImporter.ImportImage(png)[0].Texture;
            // The icon and thumbnail are set by hand here, as the editor does after the import.
            // The 800 x 200 image is expected back at 400 x 100, which is half size with the
            // aspect kept.
            metaData.ChangeValues(metaData.Id, AssetTypes.Image, "poster", "A red poster", TestFiles.Texture(16, 16, Color.green),
                textureThumbnail: ThumbnailCreator.CreateDownSizedThumbnailFromTexture(texture).GetTextureThumbnail());
            string wbm = AssetMetaFileHelper.GenerateAssetMetaFilePath(m_Project, "Local", metaData);
            AssetMetaFileHelper.Save(wbm, metaData);

            var readBack = AssetMetaFileHelper.Load(wbm);
            // A meta file is named by the asset's Guid inside the asset folder, not by the asset's
            // name.
            Assert.Equal(Path.Combine(m_Project.AssetPath, "Local", metaData.Id + ".wbm"), wbm);
            Assert.Equal((metaData.Id, AssetTypes.Image, "poster", "A red poster"), (readBack.Id, readBack.AssetType, readBack.Name, readBack.Description));
            Assert.True(readBack.Validate());
            // The icon is only checked at its centre pixel (8, 8), which lies inside the 16 x 16
            // green texture.
            Assert.Equal((16, 16, Color.green), (readBack.Icon.width, readBack.Icon.height, readBack.Icon.GetPixel(8, 8)));
            var thumbnail = Assert.Single(readBack.Thumbnails).GetTextureThumbnail();
            Assert.Equal((400, 100, Color.red), (thumbnail.width, thumbnail.height, thumbnail.GetPixel(200, 50)));
        }

        /// <summary>
        /// A sequence made from three frames or from one frame stores each source under its own
        /// name and in the given order, and leaves the source files in place.
        /// </summary>
        [Fact]
        public void ImageSequenceFromSeveralImagesOrFromOneKeepsTheOriginals()
        {
            var frames = new[] { Color.red, Color.green, Color.blue }
                .Select((color, i) => TestFiles.Png(m_TempFolder, $"frame{i + 1}.png", 4, 4, color)).ToArray();

            string several = ImportedWbb(AssetTypes.ImageSequence, frames);
            string one = ImportedWbb(AssetTypes.ImageSequence, frames[1]);

            Assert.Equal(new[] { "frame1.png", "frame2.png", "frame3.png" }, Entries(several));
            Assert.Equal(new[] { "frame2.png" }, Entries(one));
            Assert.All(frames, frame => Assert.True(File.Exists(frame)));
        }

        [Fact]
        public void ImageSequenceOfOtherFilesFailsWithoutAWbb()
        {
            string png = TestFiles.Png(m_TempFolder, "frame.png", 4, 4, Color.red);
            string text = Path.Combine(m_TempFolder, "notes.txt");
            File.WriteAllText(text, "not an image");

            // Both the mixed list (one image and one text file) and the text-only list must fail
            // with the same message.
            foreach (var sources in new[] { new[] { png, text }, new[] { text } })
            {
                var metaData = NewMetaData(AssetTypes.ImageSequence, "sequence");
                Assert.Equal("Failed to load image sequence", Import(AssetTypes.ImageSequence, metaData, sources));
                // A failed import must leave no partial .wbb behind at the path the metadata
                // names.
                Assert.False(File.Exists(AssetFileHelper.GenerateAssetFilePath(m_Project, "Local", metaData)));
            }
        }

        [Fact]
        public void VideoIsDownloadedFromItsUrl()
        {
            // The content is 50000 bytes of i mod 256 (the cast drops the high bits), which is
            // enough data to spread over more than one read.
            byte[] video = Enumerable.Range(0, 50000).Select(i => (byte)i).ToArray();
            using (var server = new FileServer("clip.mp4", video))
            {
                // A URL source is downloaded and then zipped under the last segment of its path.
                string wbb = ImportedWbb(AssetTypes.Video, server.Url + "clip.mp4");
                Assert.Equal(video, AssetFileHelper.GetDataFromZipFile(wbb, "clip.mp4"));

                var missing = NewMetaData(AssetTypes.Video, "missing");
                // The server answers 404 for any other path, so this request fails and must leave
                // no .wbb.
                Assert.Equal("Failed to save local copy of video", Import(AssetTypes.Video, missing, server.Url + "missing.mp4"));
                Assert.False(File.Exists(AssetFileHelper.GenerateAssetFilePath(m_Project, "Local", missing)));
            }
        }

        [Fact]
        public void PdfPagesBecomeAnImageSequence()
        {
            string pdf = TestFiles.Pdf(m_TempFolder, "handout.pdf", Color.red, Color.blue);

            string wbb = ImportedWbb(AssetTypes.ImageSequence, pdf);

            // Each PDF page becomes an entry named after the PDF with a three-digit page number,
            // counting from 001.
            Assert.Equal(new[] { "handout_001.png", "handout_002.png" }, Entries(wbb));
            var pages = Entries(wbb).Select(entry => LoadPng(AssetFileHelper.GetDataFromZipFile(wbb, entry))).ToArray();
            Assert.Equal(new[] { Color.red, Color.blue }, pages.Select(page => page.GetPixel(page.width / 2, page.height / 2)));
            // The page image is expected to be twice as wide as it is high, checked to one decimal
            // place.
            Assert.Equal(2f, (float)pages[0].width / pages[0].height, 1);
            Assert.True(File.Exists(pdf));
            // The page images rendered into the cache folder named after the PDF must be gone once
            // the import ends.
            Assert.Empty(Directory.GetFiles(Path.Combine(Application.temporaryCachePath, "Temp", "handout"), "*.png"));

            // The sibling process gathers the images of a mixed selection, the pages of a PDF among them.
            string cover = TestFiles.Png(m_TempFolder, "cover.png", 4, 4, Color.red);
            var tempFiles = new CreateTempFilesForImageSequenceProcess(m_References, new List<string> { cover, pdf });
            tempFiles.Start();
            Assert.True(FrameLoop.RunUntil(tempFiles.IsFinished, 60f));
            // The result keeps the order of the selection, and each PDF in it is replaced by its
            // page images.
            Assert.Equal(new[] { "cover.png", "handout_001.png", "handout_002.png" }, tempFiles.Result.Select(Path.GetFileName));
            Assert.True(File.Exists(pdf));
        }

        [Fact]
        public void PowerPointSlidesBecomeAnImageSequence()
        {
            // Copies the converter program to Application.streamingAssetsPath, where the
            // PowerPoint import looks for it.
            StreamingAssets.Install();
            string pptx = TestFiles.Pptx(m_TempFolder, "slides.pptx", 2);

            string wbb = ImportedWbb(AssetTypes.ImageSequence, pptx);

            // Each slide becomes one entry, named Slide followed by its number, counting from 1.
            Assert.Equal(new[] { "Slide1.png", "Slide2.png" }, Entries(wbb));
            Assert.True(LoadPng(AssetFileHelper.GetDataFromZipFile(wbb, "Slide1.png")).width > 0);
            Assert.True(File.Exists(pptx));

            // Where the converter is missing, the import ends with an error.
            string root = Path.GetDirectoryName(Application.dataPath);
            // This path is worked out before the root changes, so it still points at the installed
            // converter that the wrapper script execs below.
            string converter = Path.Combine(Application.streamingAssetsPath, "PowerPointConverter", "PowerPointConverter.exe");
            // Moving the root to an empty folder moves streamingAssetsPath with it, so the
            // converter is not found there.
            Application.SetRoot(Path.Combine(m_TempFolder, "WithoutConverter"));
            try
            {
                Assert.Equal("Failed to load image sequence", Import(AssetTypes.ImageSequence, NewMetaData(AssetTypes.ImageSequence, "slides"), pptx));

                // A converter that prints much while it works is read as it runs, and its slides are taken.
                string verbose = Path.Combine(Application.streamingAssetsPath, "PowerPointConverter", "PowerPointConverter.exe");
                Directory.CreateDirectory(Path.GetDirectoryName(verbose));
                // The wrapper prints 100000 lines through seq and then runs the real converter
                // with the same two arguments, so the test needs a Unix shell.
                File.WriteAllText(verbose, $"#!/bin/sh\nseq 100000\nexec '{converter}' \"$1\" \"$2\"\n");
                // Without the execute bit the wrapper could not be started at all.
                File.SetUnixFileMode(verbose, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
                Assert.Equal(new[] { "Slide1.png", "Slide2.png" }, Entries(ImportedWbb(AssetTypes.ImageSequence, pptx)));
            }
            finally
            {
                // Restoring the root in finally keeps the installed converter where later tests
                // expect it, even when an assertion above fails.
                Application.SetRoot(root);
            }
        }

        [Fact]
        public void ImportDataRefusesEmptyOrMismatchedRequests()
        {
            string png = TestFiles.Png(m_TempFolder, "poster.png", 4, 4, Color.red);
            var valid = NewMetaData(AssetTypes.Image, "poster");
            var files = new[] { png };

            // A well-formed request keeps the metadata and file path it was given.
            var request = new AssetImportData("Local", valid, files, null);
            Assert.Equal((valid, png), (request.MetaData.Single(), request.FilePaths.Single()));

            // An empty asset folder name is refused with ArgumentNullException rather than
            // ArgumentException.
            Assert.Throws<ArgumentNullException>(() => new AssetImportData("", valid, files, null));
            // A fresh AssetMetaData has no Id, name or type, so it fails Validate, and the
            // constructor refuses it as invalid data.
            Assert.Throws<InvalidDataException>(() => new AssetImportData("Local", new AssetMetaData(), files, null));
            Assert.Throws<ArgumentException>(() => new AssetImportData("Local", valid, new string[0], null));
            // The source files must exist when the request is built, not just when the import
            // runs.
            Assert.Throws<FileNotFoundException>(() => new AssetImportData("Local", valid, new[] { png + ".missing" }, null));
            // Two metadata entries for one file count as mismatched, and so does having no
            // metadata at all.
            Assert.Throws<ArgumentException>(() => new AssetImportData("Local", new[] { valid, NewMetaData(AssetTypes.Audio, "tone") }, files, null));
            Assert.Throws<ArgumentException>(() => new AssetImportData("Local", new AssetMetaData[0], files, null));
        }

        // ---- rules ----

        [Fact]
        public void AssetTypeRulesAnswerForEveryType()
        {
            // Nothing is asserted in this loop; it passes as long as no rule throws for any value
            // of AssetTypes.
            foreach (AssetTypes type in Enum.GetValues(typeof(AssetTypes)))
            {
                AssetTypeUtilities.CanBeInASlot(type);
                AssetTypeUtilities.CanBeInAFixedSlot(type);
                AssetTypeUtilities.CanBeInADynamicSlot(type);
                AssetTypeUtilities.CanBePlaced(type);
                AssetTypeUtilities.CanBeApplied(type);
            }

            // An ending is matched with or without its dot and in any case. hdr maps to Undefined
            // here, even though a skybox accepts .HDR as an internal file type below.
            Assert.Equal(new[] { AssetTypes.Model3d, AssetTypes.Model3d, AssetTypes.Image, AssetTypes.Audio, AssetTypes.Video, AssetTypes.ImageSequence, AssetTypes.Text, AssetTypes.Undefined },
                new[] { "glb", ".FBX", "png", "wav", "mp4", "pptx", "txt", "hdr" }.Select(AssetTypeUtilities.GetAssetTypeByFileEnding));
            // glb is an internal model type and fbx is not; png counts for a sequence but webp not
            // for an image; an empty ending is never internal.
            Assert.Equal(new[] { true, false, true, true, false, false },
                new[] { (AssetTypes.Model3d, "glb"), (AssetTypes.Model3d, "fbx"), (AssetTypes.SkyBox, ".HDR"), (AssetTypes.ImageSequence, "png"), (AssetTypes.Image, "webp"), (AssetTypes.Model3d, "") }
                    .Select(check => AssetTypeUtilities.IsInternalFileType(check.Item1, check.Item2)));
            // The order matters: the expected list is compared element by element.
            Assert.Equal(new[] { "jpg", "jpeg", "png" }, AssetTypeUtilities.GetInternalFileTypesByAssetType(AssetTypes.ImageSequence));
            Assert.Contains("glb", AssetTypeUtilities.GetFileEndingsByAssetType(AssetTypes.Model3d)); // the import filter offers the model format itself

            Assert.True(AssetTypeUtilities.CanBePlaced(AssetTypes.Image) && AssetTypeUtilities.CanBeApplied(AssetTypes.Material));
            Assert.False(AssetTypeUtilities.CanBePlaced(AssetTypes.SkyBox) || AssetTypeUtilities.CanBeApplied(AssetTypes.Light));
            Assert.True(AssetTypeUtilities.CanBeInAFixedSlot(AssetTypes.Button) && AssetTypeUtilities.CanBeInADynamicSlot(AssetTypes.Light));
            Assert.False(AssetTypeUtilities.CanBeInAFixedSlot(AssetTypes.Light) || AssetTypeUtilities.CanBeInADynamicSlot(AssetTypes.Image));

            // Material gets VisualObjectData and Model3d gets no component; Program.PlaceAsset
            // stops at both because VisualObjectData is already on the placed object.
            Assert.Equal(new[] { typeof(ImageScreenData), typeof(ImageCollectionScreenData), typeof(AudioData), typeof(VideoScreenData), typeof(TextObjectData), typeof(VisualObjectData), null },
                new[] { AssetTypes.Image, AssetTypes.ImageSequence, AssetTypes.Audio, AssetTypes.Video, AssetTypes.Text, AssetTypes.Material, AssetTypes.Model3d }
                    .Select(AssetTypeUtilities.GetApplyComponentType));
            var speaker = new GameObject("Speaker");
            speaker.AddComponent<ObjectIdentifierData>();
            speaker.AddComponent<AudioData>();
            // Audio is satisfied by the AudioData component, and Model3d needs nothing beyond what
            // the speaker already has; Image is not satisfied because it needs ImageScreenData.
            Assert.True(AssetTypeUtilities.HasRequiredComponent(speaker, AssetTypes.Audio) && AssetTypeUtilities.HasRequiredComponent(speaker, AssetTypes.Model3d));
            Assert.False(AssetTypeUtilities.HasRequiredComponent(speaker, AssetTypes.Image));
        }

        [Fact]
        public void MetaDataIsValidatedAndUnreadableFilesGiveNothing()
        {
            // An empty Guid alone is enough to fail validation, as are an empty name and the
            // Undefined type checked below.
            var noId = new AssetMetaData();
            noId.ChangeValues(Guid.Empty, AssetTypes.Image, "poster", "", null);
            Assert.False(noId.Validate());
            Assert.False(NewMetaData(AssetTypes.Image, "").Validate());
            Assert.False(NewMetaData(AssetTypes.Undefined, "poster").Validate());

            string garbage = Path.Combine(m_TempFolder, "garbage.wbm");
            File.WriteAllText(garbage, "{ not json");
            // Unparsable JSON and a missing file both give null instead of throwing.
            Assert.Null(AssetMetaFileHelper.Load(garbage));
            Assert.Null(AssetMetaFileHelper.Load(Path.Combine(m_TempFolder, "missing.wbm")));

            string notWbb = Path.Combine(m_TempFolder, "asset.zip");
            // A target whose ending is not the asset file ending makes CreateWithBinary write
            // nothing.
            AssetFileHelper.CreateWithBinary(notWbb, new byte[] { 1 }, "data.bin");
            Assert.False(File.Exists(notWbb));
        }

        [Fact]
        public void ThumbnailsFromTextureSkyboxMaterialAndVideoPath()
        {
            // An 800 x 200 texture is halved to 400 x 100, while a 40 x 30 one is kept at its own
            // size.
            var large = ThumbnailCreator.CreateDownSizedThumbnailFromTexture(TestFiles.Texture(800, 200, Color.red)).GetTextureThumbnail();
            var small = ThumbnailCreator.CreateDownSizedThumbnailFromTexture(TestFiles.Texture(40, 30, Color.red)).GetTextureThumbnail();
            Assert.Equal((400, 100, 40, 30), (large.width, large.height, small.width, small.height));
            // A null texture gives a thumbnail of type Invalid rather than an exception.
            Assert.Equal(Thumbnail.ThumbnailType.Invalid, ThumbnailCreator.CreateDownSizedThumbnailFromTexture(null).Type);

            // A skybox thumbnail is one face, chosen by the layout: the front face of a horizontal cross (4 x 3 faces)
            // and the fifth face of a strip of six.
            Assert.Equal((8, 8, Color.green), Face(ThumbnailCreator.GenerateThumbnailFromSkyboxTexture(SkyboxTexture(4, 3, 1, 1))));
            Assert.Equal((8, 8, Color.green), Face(ThumbnailCreator.GenerateThumbnailFromSkyboxTexture(SkyboxTexture(6, 1, 4, 0))));

            var material = new Material(Shader.Find("Universal Render Pipeline/Lit")) { color = Color.blue };
            var skybox = new Material(Shader.Find("Skybox/Cubemap"));
            skybox.SetColor("_Tint", new Color(0.5f, 0.25f, 0f, 1f));
            skybox.SetFloat("_Exposure", 2f);
            var materialThumbnail = ThumbnailCreator.CreateSingleColorThumbnailFromMaterial(material).GetTextureThumbnail();
            // The skybox material has no main colour, so its thumbnail colour comes from _Tint and
            // _Exposure.
            var skyboxThumbnail = ThumbnailCreator.CreateSingleColorThumbnailFromMaterial(skybox).GetTextureThumbnail();
            Assert.Equal((400, 400, Color.blue), (materialThumbnail.width, materialThumbnail.height, materialThumbnail.GetPixel(7, 7)));
            // Tint times exposure is (0.5, 0.25, 0) x 2 = (1, 0.5, 0), which becomes Color32 (255,
            // 128, 0) since 0.5 x 255 = 127.5 rounds up.
            Assert.Equal(new Color32(255, 128, 0, 255), (Color32)skyboxThumbnail.GetPixel(7, 7));

            // The non-ASCII file name checks that the path survives the byte-array round trip
            // unchanged.
            string videoPath = Path.Combine(m_TempFolder, "Präsentation.mp4");
            var video = new Thumbnail(Thumbnail.ThumbnailType.VideoFilePath, videoPath);
            var videoReadBack = Thumbnail.ThumbnailDeserialized(video.Type, video.GetThumbnailAsByteArray());
            Assert.Equal((Thumbnail.ThumbnailType.VideoFilePath, videoPath), (videoReadBack.Type, videoReadBack.GetVideoFilePath()));
            // A VideoFilePath thumbnail built from a number instead of a path string gets the type
            // Invalid.
            Assert.Equal(Thumbnail.ThumbnailType.Invalid, new Thumbnail(Thumbnail.ThumbnailType.VideoFilePath, 42).Type);
        }

        // ---- J8: the database ----

        [Fact]
        public void ImportedAssetsAreFoundAndLoadedAsTheirKindOfObject()
        {
            // Eleven sources, one per kind of loaded object plus the failing model; the order of
            // this array is the order of ids and of the index-based asserts below.
            string text = Write("notes.txt", Encoding.UTF8.GetBytes("Welcome to the hall"));
            var sources = new (AssetTypes type, string name, string[] files)[]
            {
                (AssetTypes.Image, "Red Poster", new[] { TestFiles.Png(m_TempFolder, "poster.png", 8, 4, Color.red) }),
                (AssetTypes.ImageSequence, "Frames", new[] { TestFiles.Png(m_TempFolder, "a.png", 4, 4, Color.red), TestFiles.Png(m_TempFolder, "b.png", 4, 4, Color.blue) }),
                (AssetTypes.Audio, "Tone", new[] { TestFiles.Wav(m_TempFolder, "tone.wav") }),
                (AssetTypes.Text, "Notes", new[] { text }),
                (AssetTypes.Model3d, "Triangle", new[] { TestFiles.Glb(m_TempFolder, "triangle.glb") }),
                (AssetTypes.SkyBox, "Sky", new[] { TestFiles.Hdr(m_TempFolder, "sky.hdr", 32, 16, new Color(0.5f, 0.5f, 1f)) }),
                (AssetTypes.Video, "Clip", new[] { Write("clip.mp4", new byte[] { 1, 2, 3 }) }),
                (AssetTypes.Audio, "Song", new[] { Path.Combine(AppContext.BaseDirectory, "Resources", "song.mp3") }), // 0.5 s, stereo, 16 kHz
                (AssetTypes.Audio, "Hum", new[] { Path.Combine(AppContext.BaseDirectory, "Resources", "hum.ogg") }), // 0.75 s, mono, 22.05 kHz
                (AssetTypes.Audio, "Beep", new[] { TestFiles.Wav(m_TempFolder, "beep.wav", 4000) }), // loads beside Tone
                (AssetTypes.Model3d, "Broken", new[] { Write("broken.glb", Encoding.ASCII.GetBytes("glTF but no model")) }),
            };
            // Each asset is imported and its .wbm saved by hand, and only then does one Refresh
            // register them all.
            var ids = new List<Guid>();
            foreach (var source in sources)
            {
                var metaData = NewMetaData(source.type, source.name);
                Assert.Null(Import(source.type, metaData, source.files));
                AssetMetaFileHelper.Save(AssetMetaFileHelper.GenerateAssetMetaFilePath(m_Project, "Local", metaData), metaData);
                ids.Add(metaData.Id);
            }
            var provider = new LocalAssetsProvider(m_Project, m_References);
            provider.Refresh();

            var database = AssetDatabase.Instance;
            var poster = database.Search(ids[0]);
            // A search by Guid and a search by its string form give the same instance.
            Assert.Same(poster, database.Search(ids[0].ToString()));
            // A second Asset carrying the same metadata does not add a duplicate, so the name
            // search below still finds only the first one.
            database.AddAsset(new Asset(provider, poster.MetaData, poster.LocalAssetPath));
            // The name search ignores case, and the type list limits it to Image and Audio.
            Assert.Same(poster, Assert.Single(database.Search(new List<AssetTypes> { AssetTypes.Image, AssetTypes.Audio }, "POSTER")));
            Assert.Equal(new[] { "Frames", "Red Poster" },
                database.Search(new List<AssetTypes> { AssetTypes.Image, AssetTypes.ImageSequence }).Select(asset => asset.MetaData.Name).OrderBy(name => name));
            Assert.Empty(database.Search(new List<AssetTypes> { AssetTypes.Audio }, "poster"));

            var loaded = new List<Asset>();
            // Search gives the database's own instances, so handlers attached here see those
            // instances' loads.
            var assets = ids.Select(database.Search).ToList();
            foreach (var asset in assets)
            {
                // The handler is attached before Load, so a load that finishes at once is still
                // counted.
                asset.OnAssetLoaded += loaded.Add;
                asset.Load();
            }
            // The count includes the broken model, so its load event must fire too even though it
            // yields no object.
            Assert.True(FrameLoop.RunUntil(() => loaded.Count == assets.Count, 60f));

            // The object's type shows how each kind is loaded: a TextureFrame for an image, a list
            // of frames for a sequence, a clip for audio, a string for text and video, and a
            // Material for a skybox.
            Assert.Equal(8, Assert.IsType<TextureFrame>(assets[0].GetObject()).Texture.width);
            Assert.Equal(new[] { "a.png", "b.png" }, Assert.IsType<List<TextureFrame>>(assets[1].GetObject()).Select(frame => frame.Texture.name));
            Assert.Equal(800, Assert.IsType<AudioClip>(assets[2].GetObject()).samples);
            Assert.Equal("Welcome to the hall", assets[3].GetObject());
            Assert.IsType<GltfImport>(assets[4].GetObject());
            Assert.IsType<Cubemap>(Assert.IsType<Material>(assets[5].GetObject()).GetTexture("_Tex"));
            // A video loads as the path of a file holding the stored bytes, not as the bytes
            // themselves.
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Assert.IsType<string>(assets[6].GetObject())));
            var song = Assert.IsType<AudioClip>(assets[7].GetObject());
            Assert.Equal(new[] { 2, 16000 }, new[] { song.channels, song.frequency });
            Assert.InRange(song.length, 0.5f, 0.6f); // the encoder adds its delay and padding
            var hum = Assert.IsType<AudioClip>(assets[8].GetObject());
            Assert.Equal(new[] { 1, 22050 }, new[] { hum.channels, hum.frequency });
            Assert.Equal(0.75f, hum.length, 3);
            Assert.Equal(4000, Assert.IsType<AudioClip>(assets[9].GetObject()).samples);
            Assert.Null(assets[10].GetObject()); // a model that fails to load gives no object
        }

        // ---- helpers ----

        private static AssetMetaData NewMetaData(AssetTypes type, string name)
        {
            // Fresh Guid, empty description and no icon; this passes Validate as long as the name
            // is not empty and the type is not Undefined.
            var metaData = new AssetMetaData();
            metaData.ChangeValues(Guid.NewGuid(), type, name, "", null);
            return metaData;
        }

        /// <summary>Imports as the editor does; returns null when imported, else the error reported.</summary>
        private string Import(AssetTypes type, AssetMetaData metaData, params string[] sources)
        {
            // done is set by whichever callback fires; error stays null on success because the
            // success callback ignores the id it gets.
            bool done = false;
            string error = null;
            AssetImportHandler.ImportAsset(m_References, type, AssetFileHelper.GenerateAssetFilePath(m_Project, "Local", metaData), sources.ToList(), metaData.Id,
                id => done = true, message => { done = true; error = message; });
            // RunUntil returns false once the 120 s limit runs out, and the assertion turns that
            // into a failure with a message.
            Assert.True(FrameLoop.RunUntil(() => done, 120f), "import did not end");
            return error;
        }

        private string ImportedWbb(AssetTypes type, params string[] sources)
        {
            // The .wbb path depends only on the project, the folder and the metadata, so it can be
            // rebuilt after the import.
            var metaData = NewMetaData(type, "asset");
            Assert.Null(Import(type, metaData, sources));
            return AssetFileHelper.GenerateAssetFilePath(m_Project, "Local", metaData);
        }

        private static string[] Entries(string zipPath)
        {
            // FullName is read in archive order, which the sequence tests rely on.
            using (var archive = ZipFile.OpenRead(zipPath))
                return archive.Entries.Select(entry => entry.FullName).ToArray();
        }

        private static Texture2D LoadPng(byte[] data)
        {
            // The 2 x 2 size is only a placeholder; LoadImage resizes the texture to the PNG's own
            // size.
            var texture = new Texture2D(2, 2);
            Assert.True(texture.LoadImage(data));
            return texture;
        }

        private string Write(string name, byte[] data)
        {
            // Writes into the per-test temporary folder and returns the full path, ready to use as
            // an import source.
            string path = Path.Combine(m_TempFolder, name);
            File.WriteAllBytes(path, data);
            return path;
        }

        /// <summary>A skybox image of columns x rows faces of 8 pixels, white but for the face at (column, row) from the bottom left.</summary>
        private static Texture2D SkyboxTexture(int columns, int rows, int column, int row)
        {
            // Each face is 8 pixels square, so the texture is columns x 8 wide and rows x 8 high.
            var texture = TestFiles.Texture(columns * 8, rows * 8, Color.white);
            // SetPixels counts rows from the bottom, so for (6, 1, 4, 0) the green block is at x
            // 32 to 39 of a 48 x 8 texture.
            texture.SetPixels(column * 8, row * 8, 8, 8, Enumerable.Repeat(Color.green, 64).ToArray());
            return texture;
        }

        private static (int, int, Color) Face(Thumbnail thumbnail)
        {
            var texture = thumbnail.GetTextureThumbnail();
            // A face that mixes colours gives Color.clear, so a wrongly chosen face fails the
            // colour comparison as well as the size one.
            var colors = texture.GetPixels().Distinct().ToArray();
            return (texture.width, texture.height, colors.Length == 1 ? colors[0] : Color.clear);
        }

        /// <summary>Serves one file over HTTP on 127.0.0.1 (other paths get 404) until disposed.</summary>
        private sealed class FileServer : IDisposable
        {
            /// <summary>
            /// Closing the listener in Dispose is what ends the serving thread.
            /// </summary>
            private readonly HttpListener m_Listener = new HttpListener();
            /// <summary>
            /// Ends with a slash, as HttpListener prefixes must; request URLs are formed by
            /// appending the file name.
            /// </summary>
            public readonly string Url;

            public FileServer(string name, byte[] data)
            {
                // Binding to port 0 lets the system pick a free port, which is read and then
                // released for HttpListener to take.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                Url = $"http://127.0.0.1:{port}/";
                m_Listener.Prefixes.Add(Url);
                m_Listener.Start();
                // A background thread, so that a GetContext call that is still blocked cannot keep
                // the test process alive.
                new Thread(() =>
                {
                    try
                    {
                        // GetContext blocks until a request arrives, or throws once Dispose closes
                        // the listener; the catches below end the thread quietly in that case.
                        while (m_Listener.IsListening)
                        {
                            var context = m_Listener.GetContext();
                            // Only the exact path matches; AbsolutePath leaves out any query
                            // string.
                            bool found = context.Request.Url.AbsolutePath == "/" + name;
                            context.Response.StatusCode = found ? 200 : 404;
                            if (found)
                                context.Response.OutputStream.Write(data, 0, data.Length);
                            // Closing the response sends it, with a 404 status and no body when
                            // the path did not match.
                            context.Response.Close();
                        }
                    }
                    catch (HttpListenerException) { }
                    catch (ObjectDisposedException) { }
                    catch (InvalidOperationException) { }
                }) { IsBackground = true }.Start();
            }

            public void Dispose() => m_Listener.Close();
        }
    }
}
