/*
 * Builds the ordered chain of steps that loads a saved location from its separate files. The steps
 * run in this order: pre-load hooks, the optional location scene load, location data, post-data
 * hooks, the location file, post-location hooks, the asset export list, post-export-list hooks,
 * the optional asset archive, scene object instantiation, the logic file, and post-load hooks.
 * Each step is added with the previous one as its dependency. After the chain finishes,
 * FinalizeLocationLoad copies the loaded LocationData and its StartPointData into the public
 * results.
 */
using System;
using System.Collections.Generic;
using Daltavio.Processes;
using Scripts.Interfaces.References;
using UnityEngine;
using WorldBuilder.Core;
using WorldBuilder.Nodes;
using Object = UnityEngine.Object;

namespace Scripts.Processes
{
    public class LoadLocationProcess : ContainerProcess
    {
        /// <summary>
        /// The scene loaded additively and made active when m_LoadActiveScene is set.
        /// </summary>
        private const string LOCATION_SCENE_NAME = "LocationScene";

        private readonly string m_LocationDataPath;
        private readonly string m_LocationFilePath;
        private readonly string m_AssetExportListPath;
        private readonly string m_AssetArchivePath;
        private readonly string m_LogicFilePath;

        private StartPointData m_StartPointData;
        private readonly bool m_DeserializeWithAssets = false;
        private LocationData m_LocationDataResult;
        private LoadLocationDataProcess m_LoadLocationDataProcess;
        private LoadProcessHooks m_LoadProcessHooks;
        private readonly bool m_LoadActiveScene;

        public LocationData LocationDataResult => m_LocationDataResult;
        public StartPointData StartPointData => m_StartPointData;

        public LoadLocationProcess(LoadProcessHooks loadProcessHooks, string locationDataPath, string locationFilePath,
            string assetExportListPath, string assetArchivePath, string logicFilePath,
            bool deserializeWithAssets = false, bool loadActiveScene = true)
            : base($"Load World from: {locationDataPath}")
        {
            m_LoadProcessHooks = loadProcessHooks;
            m_LocationDataPath = locationDataPath;
            m_LocationFilePath = locationFilePath;
            m_AssetExportListPath = assetExportListPath;
            m_AssetArchivePath = assetArchivePath;
            m_LogicFilePath = logicFilePath;
            m_DeserializeWithAssets = deserializeWithAssets;
            m_LoadActiveScene = loadActiveScene;

            SetupSubProcesses();
        }

        private void SetupSubProcesses()
        {
            // Starts as null, so the first step added receives no dependency.
            Process previousProcess = null;

            // Hooks are null-safe here. A null hooks object or a null list adds nothing and leaves
            // previousProcess unchanged.
            previousProcess = AddProcessesFromHooksList(m_LoadProcessHooks?.PreLoadProcessHooks, previousProcess);

            LoadSceneProcess loadSceneProcess = null;
            if (m_LoadActiveScene)
            {
                // Load the location scene
                loadSceneProcess = new LoadSceneProcess(LOCATION_SCENE_NAME);
                Add(loadSceneProcess, previousProcess);
                previousProcess = loadSceneProcess;
            }

            // Then load the rest in order
            m_LoadLocationDataProcess = new LoadLocationDataProcess(m_LocationDataPath);
            Add(m_LoadLocationDataProcess, previousProcess);
            previousProcess = m_LoadLocationDataProcess;


            previousProcess =
                AddProcessesFromHooksList(m_LoadProcessHooks?.PostLoadLocationDataProcessHooks, previousProcess);


            var loadLocationFileProcess = new LoadLocationFileProcess(m_LocationFilePath);
            Add(loadLocationFileProcess, previousProcess);
            previousProcess = loadLocationFileProcess;

            previousProcess =
                AddProcessesFromHooksList(m_LoadProcessHooks?.PostLoadLocationProcessHooks, previousProcess);

            var loadAssetExportListProcess = new LoadAssetExportListProcess(m_AssetExportListPath);
            Add(loadAssetExportListProcess, previousProcess);
            previousProcess = loadAssetExportListProcess;

            previousProcess = AddProcessesFromHooksList(m_LoadProcessHooks?.PostLoadAssetExportListProcessHooks,
                previousProcess);

            // Stays null when assets are not deserialized. InstantiateSceneObjects then receives
            // that null together with the false flag.
            LoadAssetArchiveProcess loadAssetArchiveProcess = null;
            if (m_DeserializeWithAssets)
            {
                loadAssetArchiveProcess =
                    new LoadAssetArchiveProcess(m_AssetArchivePath, m_AssetExportListPath,
                        Application.temporaryCachePath);
                Add(loadAssetArchiveProcess, previousProcess);
                previousProcess = loadAssetArchiveProcess;
            }

            // Receives this container and the earlier step objects themselves, so it can read
            // their results after they have run.
            var instantiateSceneObjects = new InstantiateSceneObjects(m_LogicFilePath, this, loadLocationFileProcess,
                m_LoadLocationDataProcess, loadAssetArchiveProcess, m_DeserializeWithAssets);
            Add(instantiateSceneObjects, previousProcess);
            previousProcess = instantiateSceneObjects;

            var loadLogicFileProcess = new LoadLogicFileProcess(m_LogicFilePath);
            Add(loadLogicFileProcess, previousProcess);
            previousProcess = loadLogicFileProcess;

            AddProcessesFromHooksList(m_LoadProcessHooks?.PostLoadProcessHooks, previousProcess);
        }

        /// <summary>
        /// Invokes each hook factory at setup time, not when the chain runs, and links the returned
        /// processes one after another. It returns the last one so the next fixed step depends on
        /// it. Example: hooks A and B after step S give the order S, A, B and return B.
        /// </summary>
        private Process AddProcessesFromHooksList(List<Func<Process>> hooksList, Process dependentProcess)
        {
            var prevProcess = dependentProcess;
            if (hooksList != null)
            {
                foreach (var hook in hooksList)
                {
                    var process = hook();
                    Add(process, prevProcess);
                    prevProcess = process;
                }
            }

            return prevProcess;
        }

        // Retrieves the LocationData and StartPointData after loading is complete
        public void FinalizeLocationLoad()
        {
            // Call this only after the location data step has finished. Before that, LocationData
            // is null and reading StartPointData throws NullReferenceException.
            m_LocationDataResult = m_LoadLocationDataProcess.LocationData;
            m_StartPointData = m_LocationDataResult.StartPointData;
        }
    }
}
