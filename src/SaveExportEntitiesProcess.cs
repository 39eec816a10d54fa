/*
 * Serializes the LocationScene's objects into a JSON list of ExportEntity records, one for each
 * object that carries data components. ProcessFunc gathers every object under the scene roots with
 * a pre-order walk, then filters and wraps them. It yields, then writes the list to
 * m_LocationFilePath, replacing any existing file.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Daltavio.Processes;
using Scripts.Serialization;
using UnityEngine;
using UnityEngine.SceneManagement;
using WorldBuilder.Core;
using WorldBuilder.Core.Components;

public class SaveExportEntitiesProcess : Process
{
    private readonly string m_LocationFilePath;
    
    private readonly LocationData m_LocationData;
    
    private const string LOCATION_SCENE_NAME = "LocationScene";

    public SaveExportEntitiesProcess(string locationFilePath, LocationData locationData) : base(
        $"Save Export Entities to: {locationFilePath}")
    {
        m_LocationFilePath = locationFilePath;
        m_LocationData = locationData;
    }

    /// <summary>
    /// Traversal and list building both run before the first yield, so the whole scene is processed
    /// in one step.
    /// </summary>
    protected override IEnumerator ProcessFunc()
    {
        Scene scene = SceneManager.GetSceneByName(LOCATION_SCENE_NAME);
        GameObject[] rootGameObjects = scene.GetRootGameObjects();

        List<GameObject> gameObjects = new List<GameObject>();
        foreach (GameObject rootGameObject in rootGameObjects)
        {
            AddGameObjectsRecursively(rootGameObject, gameObjects);
        }
        
        List<ExportEntity> exportEntities = GenerateExportEntityList(gameObjects);
        yield return null;

        JsonSerializerSettings jsonSerializerSettings =
            JsonSerializationHelper.CreateJsonSerializerSettings();
        WriteObjectAsJsonIntoFile(m_LocationFilePath, exportEntities, jsonSerializerSettings);
        yield return null;
    }

    /// <summary>
    /// Objects with no DataComponentBase are left out, as is any object whose ObjectIdentifierData
    /// flags it as an exposed child. Output follows traversal order: a root, its descendants, then
    /// the next root. Each entity keeps the object's name and all of its data components.
    /// </summary>
    private List<ExportEntity> GenerateExportEntityList(List<GameObject> gameObjects)
    {
        List<ExportEntity> exportEntities = new List<ExportEntity>();

        foreach (GameObject gameObject in gameObjects)
        {
            List<DataComponentBase> objectDataComponents = gameObject.GetComponents<DataComponentBase>().ToList();
            
            if (objectDataComponents.Count > 0) 
            {
                bool isExposedChild = false;
                foreach (DataComponentBase dataComponent in objectDataComponents)
                {
                    // One flagged identifier is enough to exclude the object, so the loop stops at
                    // the first match.
                    if (dataComponent is ObjectIdentifierData idData && idData.IsExposedChild)
                    {
                        isExposedChild = true;
                        break;
                    }
                }

                if (!isExposedChild)
                {
                    exportEntities.Add(new ExportEntity(gameObject.name, objectDataComponents));
                }
            }
        }

        return exportEntities;
    }

    /// <summary>
    /// Any existing file is deleted before serializing, so a serialization failure leaves no file
    /// at the path.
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

    private void AddGameObjectsRecursively(GameObject go, List<GameObject> gameObjects)
    {
        gameObjects.Add(go);
        foreach (Transform child in go.transform)
        {
            AddGameObjectsRecursively(child.gameObject, gameObjects);
        }
    }
}
