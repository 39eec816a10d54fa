// Stand-in for the World Builder editor application. It does the editor's part for the editor-side library,
// in its plainest form: create (or open) a location, import asset files (or take built-in assets by name), place one
// object per asset, then save, pack and describe the world (.wbz + .vrml) in a new Export folder of the project.
// What the editor's own checks refuse (the location name, each import request) is refused before the location is touched.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Daltavio.Processes;
using DaltavioWorldBuilderPlugins.AssetManagment;
using Scripts.Interfaces.References;
using Scripts.Processes;
using Scripts.Serialization;
using UnityEngine;
using UnityEngine.SceneManagement;
using WorldBuilder.AssetManagment;
using WorldBuilder.Core;
using WorldBuilder.Core.Components;
using WorldBuilder.Core.Vrml;
using WorldBuilder.Misc;
using WorldBuilder.Plugins;
using WorldBuilder.Publishing;
using WorldBuilder.Signals;

namespace WorldBuilderEditor
{
    public static class Program
    {
        private const string LOCATION_SCENE_NAME = "LocationScene";
        private const string ASSET_FOLDER = "Local";

        public static int Main(string[] args)
        {
            if (args.Length > 0 && args[0] == "--plugins")
                return PluginsMode.Run(args);
            if (args.Length < 2)
            {
                Console.WriteLine("usage: WorldBuilderEditor <project folder> <location name> [logic.wbl] [asset files...] [--domain URL]" +
                    " [--sequence image1,image2,...] [--skybox image] [--multiuser host:port]");
                return 1;
            }
            var arguments = new List<string>(args);
            string domain = TakeOption(arguments, "--domain");
            string multiUser = TakeOption(arguments, "--multiuser");
            string sequence = TakeOption(arguments, "--sequence");
            string skybox = TakeOption(arguments, "--skybox");
            string logicFile = arguments.Count > 2 && arguments[2].EndsWith(".wbl") ? arguments[2] : null;
            var assetFiles = arguments.GetRange(logicFile == null ? 2 : 3, arguments.Count - (logicFile == null ? 2 : 3));
            return BuildWorld(arguments[0], arguments[1], logicFile, assetFiles, domain, sequence?.Split(',').ToList(), skybox, multiUser) != null ? 0 : 1;
        }

        /// <summary>Builds the world; returns the path of its .vrml, or null when a step failed. Each asset file is imported
        /// as the type of its ending, a built-in asset's name (Cube, Sphere) places that asset; sequenceFiles (images) become
        /// one image sequence, skyboxFile the location's skybox.</summary>
        public static string BuildWorld(string projectFolder, string locationName, string logicFile, List<string> assetFiles, string domain = null,
            List<string> sequenceFiles = null, string skyboxFile = null, string multiUser = null)
        {
            if (!Validator.IsNotNullAndEmpty(locationName) || !Validator.IsValidFolderName(locationName))
            {
                Debug.LogError($"Not a valid location name: '{locationName}'");
                return null;
            }
            StreamingAssets.Install();
            var project = new EditorProject(projectFolder);
            new GameObject("AssetDatabase").AddComponent<AssetDatabase>();
            new GameObject("ObjectManager").AddComponent<ObjectManager>();
            new GameObject("SignalsManager").AddComponent<SignalsManager>();
            var referenceProvider = CreateReferenceProvider();
            var assetsProvider = new LocalAssetsProvider(project, referenceProvider);
            assetsProvider.Refresh();
            var builtInAssetsProvider = new BuiltInAssetsProvider(referenceProvider);
            builtInAssetsProvider.Refresh();

            var imports = assetFiles.ConvertAll(file => new List<string> { file });
            if (sequenceFiles != null)
                imports.Add(sequenceFiles);
            var placedAssets = new List<object>(); // a built-in Asset or the AssetImportData of a file to import
            foreach (var files in imports)
            {
                var builtInAsset = File.Exists(files[0]) ? null : AssetDatabase.Instance.Search(new List<AssetTypes> { AssetTypes.GameObject }, files[0],
                    new List<IAssetsProvider> { builtInAssetsProvider }).FirstOrDefault(asset => asset.MetaData.Name == files[0]);
                var placed = (object)builtInAsset ?? CreateImportRequest(files, files == sequenceFiles ? AssetTypes.ImageSequence
                    : AssetTypeUtilities.GetAssetTypeByFileEnding(Path.GetExtension(files[0])));
                if (placed == null)
                    return null;
                placedAssets.Add(placed);
            }
            var skyboxRequest = skyboxFile != null ? CreateImportRequest(new List<string> { skyboxFile }, AssetTypes.SkyBox) : null;
            if (skyboxFile != null && skyboxRequest == null)
                return null;

            var location = new Location(project.Path, locationName);
            if (Directory.Exists(location.LocationPath))
            {
                var loadLocationProcess = new LoadLocationProcess(new LoadProcessHooks(), location.LocationDataFile, location.LocationFile,
                    location.AssetExportListFile, location.LocationAssetArchiveFile, location.LogicPath);
                if (!Run(loadLocationProcess))
                    return null;
                location.SetLocationData(loadLocationProcess.LocationDataResult);
                Console.WriteLine($"Opened location: {location.LocationPath}");
            }
            else
            {
                SceneManager.LoadScene(LOCATION_SCENE_NAME, LoadSceneMode.Additive);
                SceneManager.SetActiveScene(SceneManager.GetSceneByName(LOCATION_SCENE_NAME));
                location = LocationCreator.CreateNewLocation(project.Path, locationName);
                Console.WriteLine($"Created location: {location.LocationPath}");
            }

            for (int i = 0; i < placedAssets.Count; i++)
            {
                var asset = placedAssets[i] as Asset ?? ImportAsset(project, referenceProvider, assetsProvider, (AssetImportData)placedAssets[i]);
                if (asset == null)
                    return null;
                PlaceAsset(asset, new Vector3(2f * i, 1f, 3f));
            }
            if (skyboxRequest != null)
            {
                var skybox = ImportAsset(project, referenceProvider, assetsProvider, skyboxRequest);
                if (skybox == null)
                    return null;
                location.LocationData.SkyboxAssetId = skybox.MetaData.Id.ToString();
            }

            if (logicFile != null)
                File.Copy(logicFile, location.LogicPath, true);

            if (!Run(new SaveLocationProcess(new SaveProcessHooks(), location, location.LocationPath)))
                return null;
            var export = new Export(project, locationName);
            string worldFolder = Path.Combine(export.ExportPath, locationName);
            if (!Run(new SaveLocationProcess(new SaveProcessHooks(), location, worldFolder, true)))
                return null;
            string packagePath = Path.Combine(export.ExportPath, location.LocationExportFileName);
            if (!Run(new PackageFilesProcess(worldFolder, packagePath)))
                return null;
            Console.WriteLine($"World package: {packagePath}");

            string vrml = VrmlGenerator.VRML_ORIGINAL;
            vrml = VrmlGenerator.InsertData(vrml, VrmlGenerator.DOMAIN_KEY, domain ?? new Uri(export.ExportPath + "/").AbsoluteUri);
            vrml = VrmlGenerator.InsertData(vrml, VrmlGenerator.LOCATION_FILE_NAME, Uri.EscapeDataString(location.LocationExportFileName));
            vrml = VrmlGenerator.InsertData(vrml, VrmlGenerator.CREATOR_NAME, Environment.UserName);
            vrml = VrmlGenerator.InsertData(vrml, VrmlGenerator.CREATOR_LEGAL_NOTICE_KEY, "");
            vrml = VrmlGenerator.InsertData(vrml, VrmlGenerator.CREATOR_COPYRIGHT_KEY, "");
            string multiUserProtocol = "";
            if (multiUser != null)
            {
                int colon = multiUser.LastIndexOf(':');
                multiUserProtocol = VrmlGenerator.InsertData(VrmlGenerator.VRML_MULTIUSER_PROTOCOL, VrmlGenerator.MULTIUSER_ADDRESS, multiUser.Substring(0, colon));
                multiUserProtocol = VrmlGenerator.InsertData(multiUserProtocol, VrmlGenerator.MULTIUSER_PORT, multiUser.Substring(colon + 1));
            }
            vrml = VrmlGenerator.InsertData(vrml, VrmlGenerator.MULTIUSER_PROTOCOL, multiUserProtocol);
            vrml = VrmlGenerator.InsertData(vrml, VrmlGenerator.NAME, locationName);
            vrml = VrmlGenerator.InsertData(vrml, VrmlGenerator.DESCRIPTION, "");
            string vrmlPath = Path.Combine(export.ExportPath, locationName + VrmlGenerator.VRML_FILE_ENDING);
            File.WriteAllText(vrmlPath, vrml);
            Console.WriteLine($"World description: {vrmlPath}");
            return vrmlPath;
        }

        /// <summary>The import request as the editor builds it, or null (with the reason) where the editor refuses it.</summary>
        private static AssetImportData CreateImportRequest(List<string> filePaths, AssetTypes assetType)
        {
            if (assetType == AssetTypes.Undefined)
            {
                Debug.LogError($"Not an importable file: {filePaths[0]}");
                return null;
            }
            var metaData = new AssetMetaData();
            metaData.ChangeValues(Guid.NewGuid(), assetType, Path.GetFileNameWithoutExtension(filePaths[0]), "", null);
            try
            {
                return new AssetImportData(ASSET_FOLDER, metaData, filePaths.ConvertAll(Path.GetFullPath).ToArray(), null);
            }
            catch (Exception e)
            {
                Debug.LogError($"Cannot import {filePaths[0]}: {e.Message}");
                return null;
            }
        }

        private static Asset ImportAsset(EditorProject project, DeserializationReferenceProvider referenceProvider,
            LocalAssetsProvider assetsProvider, AssetImportData request)
        {
            string filePath = request.FilePaths[0];
            var metaData = request.MetaData[0];
            var assetType = metaData.AssetType;
            string assetFilePath = AssetFileHelper.GenerateAssetFilePath(project, request.AssetFolderName, metaData);
            Directory.CreateDirectory(Path.GetDirectoryName(assetFilePath));

            bool done = false, imported = false;
            AssetImportHandler.ImportAsset(referenceProvider, assetType, assetFilePath, request.FilePaths.ToList(), metaData.Id,
                id => { done = true; imported = true; },
                error => { done = true; Debug.LogError(error); });
            FrameLoop.RunUntil(() => done, 120f);
            if (!imported)
            {
                Debug.LogError($"Could not import {filePath}");
                return null;
            }
            string metaFilePath = AssetMetaFileHelper.GenerateAssetMetaFilePath(project, request.AssetFolderName, metaData);
            AssetMetaFileHelper.Save(metaFilePath, metaData);
            Console.WriteLine($"Imported {assetType}: {assetFilePath}");

            assetsProvider.Refresh();
            var asset = AssetDatabase.Instance.Search(metaData.Id);
            asset.Load();
            FrameLoop.RunUntil(() => asset.IsLoaded, 60f);
            asset.MetaData.AddThumbnail(CreateThumbnail(asset, referenceProvider, filePath));
            AssetMetaFileHelper.Save(metaFilePath, asset.MetaData);
            return asset;
        }

        /// <summary>The asset's thumbnail as the editor makes it, where its type has one.</summary>
        private static Thumbnail CreateThumbnail(Asset asset, DeserializationReferenceProvider referenceProvider, string filePath)
        {
            switch (asset.GetObject())
            {
                case TextureFrame frame:
                    return ThumbnailCreator.CreateDownSizedThumbnailFromTexture(frame.Texture);
                case List<TextureFrame> frames when frames.Count > 0:
                    return ThumbnailCreator.CreateDownSizedThumbnailFromTexture(frames[0].Texture);
                case Material when asset.MetaData.AssetType == AssetTypes.SkyBox:
                    return ThumbnailCreator.GenerateThumbnailFromSkyboxTexture(referenceProvider.AssetImporter.ImportImage(filePath)[0].Texture);
                case Material material:
                    return ThumbnailCreator.CreateSingleColorThumbnailFromMaterial(material);
                case string videoPath when asset.MetaData.AssetType == AssetTypes.Video:
                    return new Thumbnail(Thumbnail.ThumbnailType.VideoFilePath, videoPath);
                default:
                    return null;
            }
        }

        private static void PlaceAsset(Asset asset, Vector3 position)
        {
            var placed = new GameObject(asset.MetaData.Name);
            placed.transform.position = position;
            placed.AddComponent<ObjectIdentifierData>();
            placed.AddComponent<TransformData>();
            placed.AddComponent<VisualObjectData>().SetGuid(asset.MetaData.Id);
            var componentType = AssetTypeUtilities.GetApplyComponentType(asset.MetaData.AssetType);
            if (componentType == null || componentType == typeof(VisualObjectData))
                return;
            switch (placed.AddComponent(componentType))
            {
                case ImageScreenData image: image.SetImage(asset.MetaData.Id); break;
                case ImageCollectionScreenData imageCollection: imageCollection.SetAsset(asset.MetaData.Id); break;
                case AudioData audio: audio.SetAsset(asset.MetaData.Id); break;
                case VideoScreenData video: video.ChangeVideoSource(VideoScreenData.VideoScreenTypes.Asset); video.SetAsset(asset.MetaData.Id); break;
                case TextObjectData text: text.SetAsset(asset.MetaData.Id); text.SetDefaultAssetText(); break;
            }
        }

        /// <summary>The reference provider as a scene holds it: its serialized Hopper object is set before it wakes.</summary>
        public static DeserializationReferenceProvider CreateReferenceProvider(GameObject hopperObject = null)
        {
            var providerObject = new GameObject("ReferenceProvider");
            providerObject.SetActive(false);
            var provider = providerObject.AddComponent<DeserializationReferenceProvider>();
            typeof(DeserializationReferenceProvider).GetField("m_HopperReferenceGO", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(provider, hopperObject != null ? hopperObject : providerObject);
            providerObject.SetActive(true);
            return provider;
        }

        private static bool Run(Process process)
        {
            process.Start();
            FrameLoop.RunUntil(process.IsFinished, 300f);
            return process.Status == Process.ProcessStatus.Finished;
        }

        private static string TakeOption(List<string> arguments, string name)
        {
            int index = arguments.IndexOf(name);
            if (index < 0 || index + 1 >= arguments.Count)
                return null;
            string value = arguments[index + 1];
            arguments.RemoveRange(index, 2);
            return value;
        }
    }
}
