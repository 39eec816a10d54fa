/*
 * Reads the asset export list JSON, replaces any archive at the target path with a new zip, and
 * has SaveAssetExportListProcess.AddAssetsToLocationFile write the assets into it. All of this
 * runs in the first step; an exception there ends the process with Error through Process.Run.
 */
using System.Collections;
using System.IO;
using System.IO.Compression;
using Daltavio.Processes;
using Newtonsoft.Json;
using Scripts.Serialization;
using UnityEngine;
using WorldBuilder.Plugins.Serialization;

namespace Scripts.Processes
{
    /// <summary>
    /// Writes the asset archive of a location: the .wbb file of each asset of the export list.
    /// </summary>
    public class SaveAssetArchiveProcess : Process
    {
        private readonly string m_AssetArchivePath;
        private readonly string m_AssetExportListPath;

        public SaveAssetArchiveProcess(string assetArchivePath, string assetExportListPath) : base($"Save Asset Archive to: {assetArchivePath}")
        {
            m_AssetArchivePath = assetArchivePath;
            m_AssetExportListPath = assetExportListPath;
        }

        protected override IEnumerator ProcessFunc()
        {
            var assetExportList = JsonConvert.DeserializeObject<AssetExportList>(File.ReadAllText(m_AssetExportListPath),
                JsonSerializationHelper.CreateJsonSerializerSettings());
            // ZipArchiveMode.Create opens the file as a new file and throws if it exists.
            if (File.Exists(m_AssetArchivePath))
                File.Delete(m_AssetArchivePath);
            // The zip is complete only once it is disposed at the end of this block.
            using (var zipArchive = ZipFile.Open(m_AssetArchivePath, ZipArchiveMode.Create))
            {
                SaveAssetExportListProcess.AddAssetsToLocationFile(assetExportList, zipArchive);
            }
            Debug.Log($"Saved asset archive: {m_AssetArchivePath}");
            yield return null;
        }
    }
}
