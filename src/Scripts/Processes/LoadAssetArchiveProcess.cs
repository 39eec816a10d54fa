/*
 * Rebuilds a location's assets from an export list and a zip archive and stores each result in
 * LoadedAssets under its GUID. The export list gives each asset's GUID, file name and type. The
 * outer zip is read fully into memory streams keyed by entry name. An asset whose GUID matches a
 * built-in asset id is loaded through LoadBuiltInAssetProcess. Any other asset is opened as a
 * nested zip from its stream and loaded through LoadAssetFromMemoryStreamProcess. Assets load one
 * at a time in list order, and loaded GameObjects are placed under an inactive HiddenParent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.Compression;
using Newtonsoft.Json;
using Daltavio.Processes;
using Scripts.Serialization;
using UnityEngine;
using WorldBuilder.AssetManagment;
using WorldBuilder.Core;
using WorldBuilder.Core.Components;
using WorldBuilder.Core.Serialization;
using WorldBuilder.Plugins;
using WorldBuilder.Plugins.Serialization;
using Object = UnityEngine.Object;

namespace Scripts.Processes
{
    public class LoadAssetArchiveProcess : Process
    {
        private readonly string m_AssetArchivePath;
        private readonly string m_AssetExportListPath;
        private readonly string m_VideoExtractionDirectory;
        private const string BUILTIN_ASSET_PROVIDER_NAME = "DaltavioWorldBuilderPlugins.AssetManagment.BuiltInAssetsProvider";

        /// <summary>
        /// Filled only by ProcessFunc. An asset is added even when its loaded Object is null, so
        /// consumers must check Object.
        /// </summary>
        public Dictionary<string, ShallowAsset> LoadedAssets { get; private set; }

        /// <summary>
        /// Kept inactive, so every GameObject parented here is inactive in the hierarchy until it
        /// is moved elsewhere. A new one is created on each run.
        /// </summary>
        private GameObject m_HiddenParent;
        public GameObject HiddenParent => m_HiddenParent;

        public LoadAssetArchiveProcess(string assetArchivePath, string assetExportListPath,
            string videoExtractionDirectory) : base("Load Asset Archive")
        {
            m_AssetArchivePath = assetArchivePath;
            m_AssetExportListPath = assetExportListPath;
            m_VideoExtractionDirectory = videoExtractionDirectory;
        }

        protected override IEnumerator ProcessFunc()
        {
            // Created before the file check, so a run that ends in Error still leaves an empty,
            // non-null dictionary.
            LoadedAssets = new Dictionary<string, ShallowAsset>();

            // Both files are required here. Unlike the other load steps, a missing file ends this
            // one with Error rather than an empty result.
            if (!System.IO.File.Exists(m_AssetExportListPath) || !System.IO.File.Exists(m_AssetArchivePath))
            {
                Debug.LogError("Asset export list or asset archive file not found.");
                m_Status = ProcessStatus.Error;
                yield break;
            }

            Debug.Log("Loading asset archive...");

            // A new ObjectManager host is created on every run, before any asset is loaded.
            var objectManager = new GameObject("ObjectManager");
            objectManager.AddComponent<ObjectManager>();

            var json = System.IO.File.ReadAllText(m_AssetExportListPath);
            var assetExportList =
                JsonConvert.DeserializeObject<AssetExportList>(json, JsonSerializationHelper.CreateJsonSerializerSettings());

            // ShallowAsset copies only the identity fields. Object stays null until the asset is
            // loaded further down.
            var shallowAssets = new List<ShallowAsset>();
            foreach (var assetExport in assetExportList.Assets)
            {
                var shallowAsset = new ShallowAsset();
                shallowAsset.Guid = assetExport.Guid;
                shallowAsset.AssetFilename = assetExport.AssetFilename;
                shallowAsset.AssetType = assetExport.AssetType;
                shallowAssets.Add(shallowAsset);
            }

            var fileMemoryStreams = new Dictionary<string, System.IO.MemoryStream>();
            // Every entry is buffered under its bare Name, so two entries with the same file name
            // in different folders make Add throw. The streams outlive the archive, which closes
            // at the end of the using block.
            using (var archive = System.IO.Compression.ZipFile.OpenRead(m_AssetArchivePath))
            {
                foreach (var entry in archive.Entries)
                {
                    using (var stream = entry.Open())
                    {
                        var memoryStream = new System.IO.MemoryStream();
                        stream.CopyTo(memoryStream);
                        // Rewound so the nested ZipArchive below reads from the start.
                        memoryStream.Position = 0;
                        fileMemoryStreams.Add(entry.Name, memoryStream);
                    }
                }
            }


            // The BuiltInAssets text resource must exist, because .text is read directly from the
            // Load result.
            var builtInAssetJson = Resources.Load<TextAsset>("BuiltInAssets/BuiltInAssets")
                .text;
            var builtInAssetList = JsonConvert.DeserializeObject<AssetList>(builtInAssetJson);

            var builtInAssets = new List<AssetMetaData>();
            foreach (var asset in builtInAssetList.m_Assets)
            {
                builtInAssets.Add(asset);
            }

            // Null when the scene has no DeserializationReferenceProvider. It is passed as is to
            // every archive-based asset load.
            var referenceProvider = Object.FindAnyObjectByType<DeserializationReferenceProvider>();

            m_HiddenParent = new GameObject();
            m_HiddenParent.SetActive(false);
            foreach (var shallowAsset in shallowAssets)
            {
                var isBuiltInAsset = false;
                AssetMetaData assetMetaData = null;
                // Linear scan comparing the asset GUID with each built-in id's string form. The
                // first match decides which loader is used.
                foreach (var builtInAsset in builtInAssets)
                {
                    if (builtInAsset.Id.ToString() == shallowAsset.Guid)
                    {
                        isBuiltInAsset = true;
                        assetMetaData = builtInAsset;
                        break;
                    }
                }

                if (isBuiltInAsset)
                {
                    var loadBuiltInAssetProcess = new LoadBuiltInAssetProcess(assetMetaData);
                    loadBuiltInAssetProcess.Start();
                    // The coroutine pauses here until the sub-process finishes, so assets load
                    // strictly one after another.
                    yield return new WaitUntil(() => loadBuiltInAssetProcess.IsFinished());
                    shallowAsset.Object = loadBuiltInAssetProcess.LoadedObject;
                    if (shallowAsset.AssetType == AssetTypes.GameObject)
                    {
                        var loadedGameObject = shallowAsset.Object as GameObject;
                        // Any exception from reparenting is swallowed, so a built-in object that
                        // cannot be moved is still recorded.
                        try
                        {
                            loadedGameObject?.transform.SetParent(m_HiddenParent.transform);
                        }
                        catch
                        {
                            // ignored
                        }
                    }

                    // GUIDs must be unique across the export list, because Dictionary.Add throws
                    // on a repeat.
                    LoadedAssets.Add(shallowAsset.Guid, shallowAsset);
                }
                else
                {
                    // AssetFilename must name an entry of the outer archive, or the indexer throws
                    // KeyNotFoundException. ZipArchive closes its stream when disposed, so each
                    // buffered stream can serve one asset.
                    using (var zipArchive =
                           new System.IO.Compression.ZipArchive(fileMemoryStreams[shallowAsset.AssetFilename]))
                    {
                        var singleAssetMemoryStreams = new Dictionary<string, System.IO.MemoryStream>();
                        foreach (var entry in zipArchive.Entries)
                        {
                            if (string.IsNullOrEmpty(entry.Name))
                                continue; // a folder

                            using (var stream = entry.Open())
                            {
                                var memoryStream = new System.IO.MemoryStream();
                                stream.CopyTo(memoryStream);
                                memoryStream.Position = 0;
                                // Nested entries are keyed by Name, or by FullName when that Name
                                // is already taken. For example, 'a/tex.png' then 'b/tex.png' give
                                // the keys 'tex.png' and 'b/tex.png'.
                                singleAssetMemoryStreams.Add(singleAssetMemoryStreams.ContainsKey(entry.Name) ? entry.FullName : entry.Name, memoryStream);
                            }
                        }

                        // Receives the whole shallowAssets list. At this point only assets earlier
                        // in the list have their Object set.
                        var loadAssetFromMemoryStreamProcess = new LoadAssetFromMemoryStreamProcess(
                            singleAssetMemoryStreams,
                            shallowAsset.AssetType,
                            referenceProvider,
                            shallowAsset.AssetFilename,
                            m_VideoExtractionDirectory, true, shallowAssets
                        );
                        loadAssetFromMemoryStreamProcess.Start();

                        yield return new WaitUntil(() => loadAssetFromMemoryStreamProcess.IsFinished());

                        shallowAsset.Object = loadAssetFromMemoryStreamProcess.LoadedObject;
                        if (shallowAsset.AssetType == AssetTypes.GameObject)
                        {
                            (shallowAsset.Object as GameObject)?.transform.SetParent(m_HiddenParent.transform);
                        }
                    }

                    LoadedAssets.Add(shallowAsset.Guid, shallowAsset);
                }
            }
        }
    }
}
