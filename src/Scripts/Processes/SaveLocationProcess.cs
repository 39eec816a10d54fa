/*
 * Saves a Location into an export folder as separate files by chaining save steps. The order is:
 * pre-save hooks, LocationData.json, post-data hooks, the location file, post-location hooks, the
 * asset export list, the optional asset archive, the logic file, and post-save hooks. File names
 * come from the location's LocationData, which matches the names the load chain reads back.
 * LocationData.json always uses that fixed name. The export folder is created and the whole chain
 * is built in the constructor.
 */
using System;
using System.Collections.Generic;
using Daltavio.Processes;
using Scripts.Interfaces.References;
using UnityEngine;
using WorldBuilder.Core;
using WorldBuilder.Core.Processes;
using Object = UnityEngine.Object;

namespace Scripts.Processes
{
    public class SaveLocationProcess : ContainerProcess
    {
        private readonly SaveProcessHooks m_SaveProcessHooks;
        private readonly Location m_Location;
        private readonly string m_ExportFolderPath;
        private readonly bool m_SerializeWithAssets;

        /// <summary>
        /// saveProcessHooks and location must be non-null, because their members are read without
        /// null checks, unlike the load chain's hooks.
        /// </summary>
        public SaveLocationProcess(
            SaveProcessHooks saveProcessHooks,
            Location location,
            string exportFolderPath,
            bool serializeWithAssets = false)
            : base($"Save World {location.LocationData.LocationName} to: {exportFolderPath}")
        {
            m_SaveProcessHooks = saveProcessHooks;
            m_Location = location;
            m_ExportFolderPath = exportFolderPath;
            m_SerializeWithAssets = serializeWithAssets;

            // Created eagerly, so the folder exists as soon as the process is constructed, before
            // any step runs.
            if (!System.IO.Directory.Exists(m_ExportFolderPath))
            {
                System.IO.Directory.CreateDirectory(m_ExportFolderPath);
            }

            // Setup hook processes if they exist
            Process lastProcess = null;
            lastProcess = AddProcessesFromHooksList(m_SaveProcessHooks.PreSaveProcessHooks, lastProcess);

            // Setup the location process
            var saveLocationDataFileProcess = CreateSaveLocationDataFileProcess();
            Add(saveLocationDataFileProcess, lastProcess);
            lastProcess = saveLocationDataFileProcess;
            
            lastProcess = AddProcessesFromHooksList(m_SaveProcessHooks.PostSaveLocationDataProcessHooks,
                lastProcess);

            var saveLocationFileProcess = CreateSaveLocationFileProcess();
            Add(saveLocationFileProcess, lastProcess);
            lastProcess = saveLocationFileProcess;

            lastProcess = AddProcessesFromHooksList(m_SaveProcessHooks.PostSaveLocationProcessHooks, lastProcess);


            var saveAssetExportListFileProcess = CreateSaveAssetExportListFileProcess();
            Add(saveAssetExportListFileProcess, lastProcess);
            lastProcess = saveAssetExportListFileProcess;

            // The archive step follows the export list step because it is given the path of the
            // list that step writes.
            if (m_SerializeWithAssets)
            {
                var serializeAssetArchiveProcess = CreateSerializeAssetArchiveProcess();
                Add(serializeAssetArchiveProcess, lastProcess);
                lastProcess = serializeAssetArchiveProcess;
            }

            var saveLogicFileProcess = CreateSaveLogicFileProcess();
            Add(saveLogicFileProcess, lastProcess);
            lastProcess = saveLogicFileProcess;

            // Setup Post Save Hooks
            AddProcessesFromHooksList(m_SaveProcessHooks.PostSaveProcessHooks, lastProcess);
        }

        /// <summary>
        /// LocationData.json is the fixed name that the load side combines with its folder.
        /// </summary>
        private Process CreateSaveLocationDataFileProcess()
        {
            return new SaveLocationDataProcess(
                System.IO.Path.Combine(m_ExportFolderPath, "LocationData.json"),
                m_Location.LocationData
            );
        }

        private Process CreateSaveLocationFileProcess()
        {
            return new SaveExportEntitiesProcess(
                System.IO.Path.Combine(m_ExportFolderPath, m_Location.LocationData.LocationFile),
                m_Location.LocationData
            );
        }

        private Process CreateSaveAssetExportListFileProcess()
        {
            return new SaveAssetExportListProcess(
                System.IO.Path.Combine(m_ExportFolderPath, m_Location.LocationData.AssetExportListFile),
                m_Location.LocationData
            );
        }

        private Process CreateSerializeAssetArchiveProcess()
        {
            var assetArchivePath =
                System.IO.Path.Combine(m_ExportFolderPath, m_Location.LocationData.AssetArchiveFile);
            var assetExportListPath =
                System.IO.Path.Combine(m_ExportFolderPath, m_Location.LocationData.AssetExportListFile);
            return new SaveAssetArchiveProcess(assetArchivePath, assetExportListPath);
        }

        /// <summary>
        /// The source is m_Location.LogicPath, which is built from the location name. The target
        /// name comes from LocationData.LocationLogicFile, so the two can differ after
        /// SetLocationData.
        /// </summary>
        private Process CreateSaveLogicFileProcess()
        {
            var logicFileFileName = m_Location.LocationData.LocationLogicFile;
            var locationSavePath = System.IO.Path.Combine(m_ExportFolderPath, logicFileFileName);
            return new SaveLogicFileProcess(
                m_Location.LogicPath, 
                locationSavePath
            );
        }

        /// <summary>
        /// Calls each hook factory once during construction and chains the returned processes in
        /// list order. It returns the last one so the next fixed step follows it. A null list
        /// returns dependentProcess unchanged.
        /// </summary>
        private Process AddProcessesFromHooksList(List<Func<Process>> hooksList, Process dependentProcess)
        {
            Process lastProcess = dependentProcess;
            if (hooksList != null)
            {
                foreach (var hook in hooksList)
                {
                    var process = hook();
                    Add(process, lastProcess);
                    lastProcess = process;
                }
            }

            return lastProcess;
        }
    }
}
