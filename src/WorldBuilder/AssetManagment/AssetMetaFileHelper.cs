/*
 * Reads and writes an asset's metadata as a JSON text file with the "wbm" ending under the
 * project's AssetPath. Failures are logged rather than thrown: Load returns null and Save just
 * returns.
 */
using Newtonsoft.Json;
using System.IO;
using UnityEngine;
using WorldBuilder.Core;

namespace WorldBuilder.AssetManagment
{
    public static class AssetMetaFileHelper
    {
        public const string META_FILE_ENDING = "wbm";

        public static string GenerateAssetMetaFilePath(IProject project, string folder, AssetMetaData metaData)
        {
            return Path.Combine(project.AssetPath, folder, metaData.Id.ToString() + "." + META_FILE_ENDING);
        }

        public static string GenerateAssetMetaFilePathFromId(IProject project, string folder, string id)
        {
            return Path.Combine(project.AssetPath, folder, id + "." + META_FILE_ENDING);
        }

        /// <summary>
        /// Returns null for an empty or missing path and for text that cannot be parsed.
        /// Deserialising runs AssetMetaData's OnDeserialized hook, so the ID and textures are
        /// restored here.
        /// </summary>
        public static AssetMetaData Load(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                Debug.LogError("Failed to load meta file path is not valid!");
                return null;
            }

            try
            {
                string text = File.ReadAllText(path);
                return JsonConvert.DeserializeObject<AssetMetaData>(text);
            }
            catch
            {
                Debug.LogError($"Failed to load meta file from path: {path}");
            }

            return null;
        }

        public static void Save(string path, AssetMetaData metaData)
        {
            if (string.IsNullOrEmpty(path) || metaData == null)
            {
                Debug.LogError("Failed to save meta file data is not valid!");
                return;
            }

            try
            {
                // Serialising runs the OnSerializing hook first, which fills in the string ID and
                // the image bytes.
                string json = JsonConvert.SerializeObject(metaData);
                File.WriteAllText(path, json);
            }
            catch
            {
                Debug.LogError($"Failed to load meta file from path: {path}");
            }
        }
    }
}
