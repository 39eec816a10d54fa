/*
 * Builds a JSON list of the assets a saved location depends on, and packs those assets' files into
 * a location zip through a static helper. ProcessFunc runs three stages with a yield after each.
 * First it collects asset ids from the LocationScene hierarchy and the location settings. Then it
 * resolves them into AssetExport records, and finally it writes the records to disk.
 * AddAssetsToLocationFile takes such a list and copies each local asset file into a ZipArchive
 * entry.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Newtonsoft.Json;
using Daltavio.Processes;
using Scripts.Serialization;
using UnityEngine;
using UnityEngine.SceneManagement;
using WorldBuilder.AssetManagment;
using WorldBuilder.Core;
using WorldBuilder.Core.Components;
using WorldBuilder.Plugins;
using WorldBuilder.Plugins.Serialization;

public class SaveAssetExportListProcess : Process
{
    private readonly string m_AssetExportListFilePath;
    private readonly LocationData m_LocationData;
    private const string LOCATION_SCENE_NAME = "LocationScene";

    public SaveAssetExportListProcess(string assetExportListFilePath, LocationData locationData) : base(
        $"Save Asset Export List to: {assetExportListFilePath}")
    {
        m_AssetExportListFilePath = assetExportListFilePath;
        m_LocationData = locationData;
    }

    protected override IEnumerator ProcessFunc()
    {
        HashSet<string> assetIds = GenerateAssetIdHashSet();
        yield return null;
        
        AssetExportList assetExportList = GenerateAssetExportList(assetIds);
        yield return null;

        JsonSerializerSettings jsonSerializerSettings =
            JsonSerializationHelper.CreateJsonSerializerSettings();
        WriteObjectAsJsonIntoFile(m_AssetExportListFilePath, assetExportList, jsonSerializerSettings);
        yield return null;
    }

    /// <summary>
    /// Returns a deduplicated set of asset id strings. It holds each reference reported by any
    /// DataComponentBase in the scene, plus that asset's direct DependantAssets, plus the skybox
    /// and ambient-audio assets from the location data. Dependants are taken one level deep and are
    /// not followed further.
    /// </summary>
    private HashSet<string> GenerateAssetIdHashSet()
    {
        HashSet<string> assetIds = new HashSet<string>();

        Scene scene = SceneManager.GetSceneByName(LOCATION_SCENE_NAME);
        GameObject[] rootGameObjects = scene.GetRootGameObjects();

        List<GameObject> gameObjects = new List<GameObject>();
        foreach (GameObject rootGameObject in rootGameObjects)
        {
            AddGameObjectsRecursively(rootGameObject, gameObjects);
        }

        foreach (GameObject gameObject in gameObjects)
        {
            List<DataComponentBase> objectDataComponents = gameObject.GetComponents<DataComponentBase>().ToList();
            foreach (DataComponentBase dataComponent in objectDataComponents)
            {
                List<string> assetReferences = dataComponent.GetAssetReferences();
                if (assetReferences is not null)
                {
                    foreach (string assetReference in assetReferences)
                    {
                        Asset asset = AssetDatabase.Instance.Search(assetReference);
                        // References the database cannot find are still added below.
                        // GenerateAssetExportList later logs them and drops them.
                        if (asset != null && asset.DependantAssets != null)
                        {
                            foreach (string dependantAsset in asset.DependantAssets)
                            {
                                assetIds.Add(dependantAsset);
                            }
                        }

                        assetIds.Add(assetReference);
                    }
                }
            }
        }

        if (!string.IsNullOrEmpty(m_LocationData.SkyboxAssetId))
        {
            assetIds.Add(m_LocationData.SkyboxAssetId);
        }

        // Ambient audio is skipped when its GUID string is empty or matches the text of
        // Guid.Empty. This fits the component, which treats Guid.Empty as no clip.
        if (!string.IsNullOrEmpty(m_LocationData.AmbientAudioData.AssetGuidString) &&
            m_LocationData.AmbientAudioData.AssetGuidString != System.Guid.Empty.ToString())
        {
            assetIds.Add(m_LocationData.AmbientAudioData.AssetGuidString);
        }

        return assetIds;
    }

    /// <summary>
    /// Each id must be a string Guid.Parse accepts, or it throws and the process stops. Ids that
    /// parse but match no asset are logged and left out, so the list can be shorter than the set.
    /// Each export records the asset type, the bare file name of the local path, and the metadata
    /// id.
    /// </summary>
    private AssetExportList GenerateAssetExportList(HashSet<string> assetIds)
    {
        AssetExportList assetExportList = new AssetExportList();

        List<Asset> assets = new List<Asset>();
        foreach (string assetId in assetIds)
        {
            Asset asset = AssetDatabase.Instance.Search(System.Guid.Parse(assetId));
            if (asset != null)
            {
                assets.Add(asset);
            }
            else
            {
                Debug.LogError($"Tried to add asset with guid \"{assetId}\" to asset export list");
            }
        }

        foreach (Asset asset in assets)
        {
            AssetExport assetExport = new AssetExport
            {
                AssetType = asset.MetaData.AssetType,
                AssetFilename = Path.GetFileName(asset.LocalAssetPath),
                Guid = asset.MetaData.Id.ToString()
            };
            assetExportList.Assets.Add(assetExport);
        }

        return assetExportList;
    }

    /// <summary>
    /// The existing file is deleted before serialization, so if SerializeObject throws, the old
    /// file is already gone.
    /// </summary>
    private void WriteObjectAsJsonIntoFile(string path, object obj, JsonSerializerSettings jsonSerializerSettings)
    {
        if (File.Exists(path))
        {
            Debug.LogWarning($"Location Serialization: file already exists and will be overwritten at path: {path}");
            File.Delete(path);
        }

        string locationJsonText = JsonConvert.SerializeObject(obj, Formatting.Indented, jsonSerializerSettings);
        File.WriteAllText(path, locationJsonText);
    }

    /// <summary>
    /// Copies each listed asset's bytes into a new entry named by its file name alone, which
    /// matches AssetFilename in the export list. Assets that are not found, have no local path, or
    /// come from the built-in provider are skipped.
    /// </summary>
    public static void AddAssetsToLocationFile(AssetExportList assetExportList, ZipArchive zipArchive)
    {
        foreach (AssetExport assetExport in assetExportList.Assets)
        {
            Asset asset = AssetDatabase.Instance.Search(System.Guid.Parse(assetExport.Guid));
            if (asset is null || string.IsNullOrEmpty(asset.LocalAssetPath) ||
                ((PluginBase)asset.Provider).Name() == "DaltavioWorldBuilderPlugins.AssetManagment.BuiltInAssetsProvider")
            {
                continue;
            }

            ZipArchiveEntry zipEntry = zipArchive.CreateEntry(Path.GetFileName(asset.LocalAssetPath));
            // The whole file is read into memory before it is copied into the entry.
            using (MemoryStream inputStream = new MemoryStream(File.ReadAllBytes(asset.LocalAssetPath)))
            {
                using (Stream entryStream = zipEntry.Open())
                {
                    inputStream.CopyTo(entryStream);
                }
            }
        }
    }

    /// <summary>
    /// Pre-order walk: each parent is added before its children, so the list covers every object
    /// under the root.
    /// </summary>
    private void AddGameObjectsRecursively(GameObject go, List<GameObject> gameObjects)
    {
        gameObjects.Add(go);
        foreach (Transform child in go.transform)
        {
            AddGameObjectsRecursively(child.gameObject, gameObjects);
        }
    }
}
