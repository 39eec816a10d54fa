/*
 * Loads a location delivered as a zip. It downloads the zip, extracts it, reads LocationData.json
 * from the extraction folder, and then runs a full LoadLocationProcess on the extracted files.
 * Each sub-process is added with the previous one as its dependency, so they form one chain. The
 * names of the location, export list, archive and logic files live inside LocationData, so the
 * last step is a nested process that reads them from the finished data step at run time.
 */
using System;
using System.Collections;
using System.IO;
using Daltavio.Processes;
using Scripts.Interfaces.References;
using Scripts.Processes;
using UnityEngine;
using WorldBuilder.Core;

namespace Scripts.Processes
{
    public class LoadLocationFromZipProcess : ContainerProcess
    {
        private LoadProcessHooks m_LoadProcessHooks;
        private readonly string m_ZipUrl;
        private readonly string m_ZipFilePath;
        private readonly string m_ExtractionPath;
        private readonly bool m_LoadActiveScene;

        /// <summary>
        /// Shared with the continuation step, which reads its LocationData once this step has
        /// finished.
        /// </summary>
        private LoadLocationDataProcess m_LoadLocationDataProcess;

        public LoadLocationDataProcess LoadLocationDataProcess => m_LoadLocationDataProcess;

        public LoadLocationFromZipProcess(LoadProcessHooks loadProcessHooks, string zipUrl, string zipFilePath,
            string extractionPath, bool loadActiveScene = true)
            : base($"Load Location from zip: {zipFilePath}")
        {
            m_LoadProcessHooks = loadProcessHooks;
            m_ZipUrl = zipUrl;
            m_ZipFilePath = zipFilePath;
            m_ExtractionPath = extractionPath;
            m_LoadActiveScene = loadActiveScene;

            // All sub-processes are created in the constructor, so every path is fixed when the
            // process is built.
            SetupSubProcesses();
        }

        private void SetupSubProcesses()
        {
            var downloadFileProcess = new DownloadFileProcess(m_ZipUrl, m_ZipFilePath);
            Add(downloadFileProcess);

            var extractFilesProcess = new ExtractFilesProcess(m_ZipFilePath, m_ExtractionPath);
            Add(extractFilesProcess, downloadFileProcess);

            m_LoadLocationDataProcess =
                new LoadLocationDataProcess(Path.Combine(m_ExtractionPath, "LocationData.json"));
            Add(m_LoadLocationDataProcess, extractFilesProcess);

            // After LoadLocationDataProcess finishes, set up the rest of the processes
            var loadLocationAfterDataProcess =
                new LoadLocationAfterDataProcess(m_LoadProcessHooks, m_LoadLocationDataProcess, m_ExtractionPath,
                    m_LoadActiveScene);
            Add(loadLocationAfterDataProcess, m_LoadLocationDataProcess);
        }

        /// <summary>
        /// Turns the loaded LocationData into a standalone LoadLocationProcess and reports that
        /// process's Error status back.
        /// </summary>
        private class LoadLocationAfterDataProcess : Process
        {
            private LoadProcessHooks m_LoadProcessHooks;
            private readonly LoadLocationDataProcess m_LoadLocationDataProcess;
            private readonly string m_ExtractionPath;
            private readonly bool m_LoadActiveScene;

            public LoadLocationAfterDataProcess(LoadProcessHooks loadProcessHooks,
                LoadLocationDataProcess loadLocationDataProcess, string extractionPath, bool loadActiveScene)
                : base("Continue Loading Location")
            {
                m_LoadProcessHooks = loadProcessHooks;
                m_LoadLocationDataProcess = loadLocationDataProcess;
                m_ExtractionPath = extractionPath;
                m_LoadActiveScene = loadActiveScene;
            }

            protected override IEnumerator ProcessFunc()
            {
                var locationData = m_LoadLocationDataProcess.LocationData;
                // Each referenced file name is resolved and checked in turn. The first name that
                // escapes the extraction folder stops the load with Error.
                if (!TryCombineInExtractionPath(locationData.LocationFile, out var locationFilePath) ||
                    !TryCombineInExtractionPath(locationData.AssetExportListFile, out var assetExportListPath) ||
                    !TryCombineInExtractionPath(locationData.AssetArchiveFile, out var assetArchivePath) ||
                    !TryCombineInExtractionPath(locationData.LocationLogicFile, out var logicFilePath))
                {
                    Debug.LogError("Location data references a file outside the extraction folder.");
                    m_Status = ProcessStatus.Error;
                    yield break;
                }

                Debug.Log(locationFilePath);
                Debug.Log(assetExportListPath);
                Debug.Log(assetArchivePath);
                Debug.Log(logicFilePath);

                // LocationData.json is read a second time by this process, and assets are always
                // deserialized on this path.
                var loadLocationProcess = new LoadLocationProcess(
                    m_LoadProcessHooks,
                    Path.Combine(m_ExtractionPath, "LocationData.json"),
                    locationFilePath,
                    assetExportListPath,
                    assetArchivePath,
                    logicFilePath, deserializeWithAssets: true, loadActiveScene: m_LoadActiveScene);
                // Started on its own rather than added as a child, so this step polls it and
                // copies its result.
                loadLocationProcess.Start();

                while (!loadLocationProcess.IsFinished())
                {
                    // Progress holds at 0.5 for every frame the inner load runs.
                    ChangeProgress(0.5f);
                    yield return null;
                }

                if (loadLocationProcess.Status == ProcessStatus.Error)
                    m_Status = ProcessStatus.Error;
                ChangeProgress(1f);
            }

            /// <summary>
            /// Example: with m_ExtractionPath '/tmp/x', 'Location.json' resolves to
            /// '/tmp/x/Location.json' and passes, while '../y.json' resolves to '/tmp/y.json' and
            /// fails. A rooted fileName replaces the base in Path.Combine and goes through the same
            /// check.
            /// </summary>
            private bool TryCombineInExtractionPath(string fileName, out string path)
            {
                path = Path.Combine(m_ExtractionPath, fileName);
                // The trailing separator stops a sibling folder such as '/tmp/xy' from matching
                // the base '/tmp/x'. An empty extraction path stands for the current directory.
                var baseFullPath = Path.GetFullPath(string.IsNullOrEmpty(m_ExtractionPath) ? "." : m_ExtractionPath)
                    .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                var fullPath = Path.GetFullPath(path);
                // Ordinal comparison is case-sensitive, so a path that differs from the base only
                // in letter case is rejected.
                return fullPath.StartsWith(baseFullPath, StringComparison.Ordinal);
            }
        }
    }
}
