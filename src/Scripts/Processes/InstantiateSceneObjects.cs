/*
 * Rebuilds a loaded location in the scene once earlier load processes have produced their data. It
 * takes location settings from the LoadLocationDataProcess and entity records from the
 * LoadLocationFileProcess, then applies the skybox, sun, start point and ambient audio. Next it
 * creates one inactive GameObject per entity from that entity's visual asset. Only after every
 * entity has an object are the data components added and the objects activated, and then parent
 * links are restored. In shallow mode the assets come from the LoadAssetArchiveProcess's
 * LoadedAssets dictionary; otherwise they come from AssetDatabase and are loaded on demand.
 */
using GLTFast;
using Daltavio.Processes;
using Scripts.Interfaces.References;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using WorldBuilder.AssetManagment;
using WorldBuilder.Core;
using WorldBuilder.Core.Components;
using WorldBuilder.Plugins.Serialization;

namespace Scripts.Processes
{
    public class InstantiateSceneObjects : Process
    {

        private LoadLocationProcess m_LoadLocationProcess;
        private LoadLocationFileProcess m_LoadLocationFileProcess;
        private LoadLocationDataProcess m_LoadLocationDataProcess;
        private LoadAssetArchiveProcess m_LoadAssetArchiveProcess;
        /// <summary>
        /// Chooses the asset source for the whole run: true reads prebuilt assets from
        /// m_LoadAssetArchiveProcess, false looks them up in AssetDatabase.
        /// </summary>
        private bool m_UseShallowAssets;

        private string m_LogicFilePath;

        public InstantiateSceneObjects(string logicFilePath, LoadLocationProcess loadLocationProcess,
            LoadLocationFileProcess loadLocationFileProcess, LoadLocationDataProcess loadLocationDataProcess, LoadAssetArchiveProcess loadAssetArchiveProcess, bool useShallowAssets) : base("Load Logic File", null)
        {
            m_LogicFilePath = logicFilePath;
            m_LoadLocationProcess = loadLocationProcess;
            m_LoadLocationFileProcess = loadLocationFileProcess;
            m_LoadLocationDataProcess = loadLocationDataProcess;
            m_UseShallowAssets = useShallowAssets;
            m_LoadAssetArchiveProcess = loadAssetArchiveProcess;
        }

        //When LoadLocationProcess finishes, we need to:
        // - Set starter components position
        // - Instantiate visual objects
        // - Reattach Visual objects to the components
        protected override IEnumerator ProcessFunc()
        {
            m_LoadLocationProcess.FinalizeLocationLoad();

            LocationData locationData = m_LoadLocationDataProcess.LocationData;

            //Instantiate all the assets
            List<ExportEntity> results = m_LoadLocationFileProcess.ExportEntities;

            //Clearing the objects so we don't have duplication
            ObjectManager.Instance.ClearAllObjects();

            // The choice is stored in static state on DataComponentBase before any component is
            // added; in non-shallow mode the shallow asset set is cleared to null.
            if (m_UseShallowAssets)
            {
                DataComponentBase.SetLoadShallowAssets(true);
                DataComponentBase.SetShallowAssets(m_LoadAssetArchiveProcess.LoadedAssets);
            }
            else
            {
                DataComponentBase.SetLoadShallowAssets(false);
                DataComponentBase.SetShallowAssets(null);
            }

            if (!string.IsNullOrEmpty(locationData.SkyboxAssetId))
            {

                if (m_UseShallowAssets)
                {
                    // A missing entry, or one that is not a Material, leaves the skybox null.
                    RenderSettings.skybox = m_LoadAssetArchiveProcess.LoadedAssets.GetValueOrDefault(locationData.SkyboxAssetId)?.Object as Material;
                }
                else
                {
                    // Guid.Parse throws on a malformed id, and an id that is not found leaves the
                    // skybox null. Otherwise loading starts, and the coroutine waits frame by
                    // frame until the asset reports loaded.
                    var skybox = AssetDatabase.Instance.Search(System.Guid.Parse(locationData.SkyboxAssetId));
                    if (skybox != null && !skybox.IsLoaded)
                    {
                        skybox.Load();
                        yield return new WaitUntil(() => skybox.IsLoaded);
                    }
                    RenderSettings.skybox = skybox?.GetObject() as Material;
                }
            }

            Object.FindAnyObjectByType<SunComponent>()?.ApplyLocationSunData(locationData.SunData);

            Object.FindAnyObjectByType<StartPointComponent>()?.SetStartPoint(locationData.StartPointData);

            // Ambient audio is applied only in shallow mode, and only when its asset is present in
            // LoadedAssets.
            if (m_UseShallowAssets && m_LoadAssetArchiveProcess.LoadedAssets.TryGetValue(locationData.AmbientAudioData.AssetGuidString, out var ambientAudio))
                Object.FindAnyObjectByType<AmbientAudioComponent>()?.ApplyLocationAmbientAudioData(locationData.AmbientAudioData, ambientAudio.Object as AudioClip);

            if (m_UseShallowAssets)
            {
                // For each entity, the first VisualObjectData component decides the object. A
                // prefab GameObject is cloned; a GltfImport gets an empty root with every glTF
                // scene instantiated under it; anything else produces no object. The inner loop
                // stops at that component in every case.
                foreach (ExportEntity gameObjectData in results)
                {
                    GameObject newGameObject = null;
                    foreach (DataComponentBase component in gameObjectData.GetDataComponents())
                    {
                        if (component.GetType() == typeof(VisualObjectData))
                        {
                            VisualObjectData dataComponent = (VisualObjectData)component;

                            // The visual's asset id must be a key of LoadedAssets, because the
                            // indexer throws otherwise.
                            var shallowAsset = m_LoadAssetArchiveProcess.LoadedAssets[dataComponent.AssetGuid];

                            if (shallowAsset.Object is GameObject go)
                            {
                                newGameObject = GameObject.Instantiate(go);
                                break;
                            }

                            if (shallowAsset.Object is GltfImport gltfImport)
                            {
                                newGameObject = new GameObject();
                                // Scenes are instantiated one at a time, and each is awaited
                                // before the next index, so they are added under the root in index
                                // order.
                                for (int sceneIndex = 0; sceneIndex < gltfImport.SceneCount;)
                                {
                                    var loadTask = gltfImport.InstantiateSceneAsync(newGameObject.transform, sceneIndex);
                                    yield return new WaitUntil(() => loadTask.IsCompleted);
                                    sceneIndex++;
                                }
                                Model3DHelper.AdjustInstantiatedGltfImport(newGameObject);
                                break;
                            }

                            break;
                        }
                    }

                    // Entities without a usable visual still get an empty GameObject here.
                    InitializeGameObject(newGameObject, gameObjectData);
                }

                // Components are added only in a second pass after every entity has its object, so
                // objects stay inactive and bare during instantiation.
                yield return null;
                AddDataComponents(results);
            }
            else
            {
                foreach (ExportEntity gameObjectData in results)
                {
                    GameObject newGameObject = null;
                    foreach (DataComponentBase component in gameObjectData.GetDataComponents())
                    {
                        // Non-shallow mode first loads every asset a component references and
                        // waits on each one that is not loaded yet. Unknown ids are logged and
                        // skipped, while malformed ids make Guid.Parse throw. Only components
                        // visited before the loop breaks at a found visual are handled this way.
                        var listOfAssetIds = component.GetAssetReferences();
                        if (listOfAssetIds != null)
                        {
                            foreach (string assetGuid in listOfAssetIds)
                            {
                                var asset = AssetDatabase.Instance.Search(System.Guid.Parse(assetGuid));
                                if (asset == null)
                                {
                                    Debug.LogError("Couldn't find asset with id: " + assetGuid);
                                    continue;
                                }

                                if (!asset.IsLoaded)
                                {
                                    asset.Load();
                                    yield return new WaitUntil(() => asset.IsLoaded);
                                }
                            }
                        }

                        if (component.GetType() == typeof(VisualObjectData))
                        {
                            VisualObjectData dataComponent = (VisualObjectData)component;

                            var asset = AssetDatabase.Instance.Search(System.Guid.Parse(dataComponent.AssetGuid));

                            // Unlike the shallow branch, a visual whose asset is not found does
                            // not stop the loop, so later components still have their references
                            // loaded.
                            if (asset != null)
                            {
                                if (asset.GetObject() is GameObject go)
                                {
                                    newGameObject = GameObject.Instantiate(go);
                                    break;
                                }

                                if (asset.GetObject() is GltfImport gltfImport)
                                {
                                    newGameObject = new GameObject();
                                    for (int sceneIndex = 0; sceneIndex < gltfImport.SceneCount;)
                                    {
                                        var loadTask = gltfImport.InstantiateSceneAsync(newGameObject.transform, sceneIndex);
                                        yield return new WaitUntil(() => loadTask.IsCompleted);
                                        sceneIndex++;
                                    }
                                    Model3DHelper.AdjustInstantiatedGltfImport(newGameObject);
                                    break;
                                }

                                break;
                            }
                        }
                    }

                    InitializeGameObject(newGameObject, gameObjectData);
                }

                yield return null;
                AddDataComponents(results);
            }

            // Parent links are restored in a pass of their own, after all entities have objects
            // and components.
            foreach (ObjectIdentifierData objectIdentifierData in ObjectManager.Instance.Objects)
            {
                objectIdentifierData.ReconstructParent();
            }

            if (m_UseShallowAssets)
            {
                // Object.Destroy takes effect at the end of the frame, so the following yields let
                // the hidden parent be removed before the process completes.
                Object.Destroy(m_LoadAssetArchiveProcess.HiddenParent);
                yield return null;
                yield return null;
                yield return null;
            }


            yield return null;
        }

        /// <summary>
        /// Gives the entity its object, names it after the entity identifier and leaves it inactive
        /// until AddDataComponents runs.
        /// </summary>
        private void InitializeGameObject(GameObject newGameObject, ExportEntity exportEntity)
        {
            if (newGameObject == null)
                newGameObject = new GameObject();
            newGameObject.name = exportEntity.GetEntityIdentifier();
            exportEntity.SetInstantiatedGameObject(newGameObject);
            newGameObject.SetActive(false);
        }

        private void AddDataComponents(List<ExportEntity> exportEntities)
        {
            foreach (ExportEntity gameObjectData in exportEntities)
            {
                // Activating first means Unity runs each new component's Awake during
                // AddComponent, before CopyFrom copies the deserialized data into it and
                // AfterDeserialization runs.
                gameObjectData.InstantiatedGameObject.SetActive(true);
                foreach (DataComponentBase component in gameObjectData.GetDataComponents())
                {
                    var type = component.GetType();
                    try
                    {
                        // A new component of the deserialized component's type is added and filled
                        // from it. A failure on one component is logged, and the remaining
                        // components are still added.
                        var newComponent = gameObjectData.InstantiatedGameObject.AddComponent(type) as DataComponentBase;

                        if (newComponent is not null)
                            newComponent.CopyFrom(component);

                        newComponent?.AfterDeserialization();
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogError($"componentType={type}, Error: {e}");
                    }
                }
            }
        }
    }
}
