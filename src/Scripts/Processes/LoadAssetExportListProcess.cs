/*
 * Reads the asset export list JSON into AssetExportList using the shared serializer settings. A
 * missing file is not an error: the process logs a warning and exposes an empty AssetExportList,
 * so later steps get a non-null list.
 */
using System.Collections;
using Newtonsoft.Json;
using Daltavio.Processes;
using Scripts.Serialization;
using UnityEngine;
using WorldBuilder.Plugins.Serialization;

namespace Scripts.Processes
{
    public class LoadAssetExportListProcess : Process
    {
        private readonly string m_AssetExportListPath;

        public AssetExportList AssetExportList { get; private set; }

        public LoadAssetExportListProcess(string assetExportListPath) : base("Load Asset Export List")
        {
            m_AssetExportListPath = assetExportListPath;
        }

        protected override IEnumerator ProcessFunc()
        {
            if (System.IO.File.Exists(m_AssetExportListPath))
            {
                var json = System.IO.File.ReadAllText(m_AssetExportListPath);
                AssetExportList =
                    JsonConvert.DeserializeObject<AssetExportList>(json,
                        JsonSerializationHelper.CreateJsonSerializerSettings());
            }
            else
            {
                Debug.LogWarning(
                    $"Asset export list file not found at {m_AssetExportListPath}. Creating empty AssetExportList.");
                AssetExportList = new AssetExportList();
            }

            // Progress goes straight to complete. The whole read happens before the single yield,
            // within one frame.
            ChangeProgress(1f);
            yield return null;
        }
    }
}
