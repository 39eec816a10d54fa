/*
 * Describes one location on disk and derives its file paths from the project path and location
 * name. Its files live under projectPath/Locations/name. The location, export list and archive
 * file names come from the current LocationData, while the logic file name is always the name plus
 * '.wbl'. LocationCreator creates the folder and writes an initial LocationData.json and an empty
 * location file.
 */
using System.IO;
using Newtonsoft.Json;
using UnityEngine;
using WorldBuilder.AssetManagment;
using WorldBuilder.Plugins;
using WorldBuilder.Plugins.Serialization;
using Scripts.Serialization;

namespace WorldBuilder.Core
{
    public class Location : ILocation
    {
        public const string LOCATION_FILE_ENDING = ".json";
        public const string LOCATION_EXPORT_FILE_ENDING = ".wbz";
        public const string LOCATION_LOGIC_FILE_ENDING = ".wbl";

        private const string LOCATIONS_FOLDER_NAME = "Locations";
        private string projectPath;
        private string name;
        private LocationData m_LocationData;
        public string Name => name;
        public string ProjectPath => projectPath;
        public string LocationFolderName => name;
        public string LocationExportFileName => name + LOCATION_EXPORT_FILE_ENDING;
        /// <summary>
        /// Example: projectPath '/proj' and name 'Forest' give '/proj/Locations/Forest', and
        /// LogicPath then is '/proj/Locations/Forest/Forest.wbl'.
        /// </summary>
        public string LocationPath => System.IO.Path.Combine(System.IO.Path.Combine(projectPath, LOCATIONS_FOLDER_NAME), name);
        public string LogicFileName => name + LOCATION_LOGIC_FILE_ENDING;
        public string LogicPath => System.IO.Path.Combine(LocationPath, LogicFileName);
        /// <summary>
        /// These three paths follow LocationData, so they change after SetLocationData. LogicPath
        /// and LocationLogicFile depend only on the name.
        /// </summary>
        public string LocationFile => System.IO.Path.Combine(LocationPath, this.LocationData.LocationFile);
        public string AssetExportListFile => System.IO.Path.Combine(LocationPath, this.LocationData.AssetExportListFile);
        public string LocationDataFile => System.IO.Path.Combine(LocationPath, "LocationData.json");
        public string LocationAssetArchiveFile => System.IO.Path.Combine(LocationPath, this.LocationData.AssetArchiveFile);
        public string LocationLogicFile => System.IO.Path.Combine(LocationPath, LogicFileName);

        /// <summary>
        /// Creates the per-location folder under the temporary cache path on the first call and
        /// returns that same path on every call.
        /// </summary>
        public string GetTempPath()
        {
            var tempPath = System.IO.Path.Combine(Application.temporaryCachePath, Name);
            if (!System.IO.Directory.Exists(tempPath))
            {
                System.IO.Directory.CreateDirectory(tempPath);
            }
            return tempPath;
        }

        public LocationData LocationData => m_LocationData;

        public Location(string projectPath, string name)
        {
            this.projectPath = projectPath;
            this.name = name;
            // Default file names, used until SetLocationData replaces the data. The logic file
            // name follows the location name.
            m_LocationData = new LocationData(name, "Location.json", LogicFileName, "AssetExportList.json", "AssetArchive.zip");
        }

        public void SetLocationData(LocationData locationData)
        {
            m_LocationData = locationData;
        }
    }

    public static class LocationCreator
    {
        public static Location CreateNewLocation(string projectPath, string name)
        {
            var location = new Location(projectPath, name);
            var locationPath = location.LocationPath;

            if (!Directory.Exists(locationPath))
            {
                Directory.CreateDirectory(locationPath);
            }

            var locationDataPath = System.IO.Path.Combine(locationPath, "LocationData.json");
            // Uses the same serializer settings that the load steps use for reading.
            string locationDataJson = JsonConvert.SerializeObject(location.LocationData, Newtonsoft.Json.Formatting.Indented,
                JsonSerializationHelper.CreateJsonSerializerSettings());
            File.WriteAllText(locationDataPath, locationDataJson);

            // Create Location.json
            var locationJsonPath = System.IO.Path.Combine(locationPath, location.LocationData.LocationFile);
            // Writes an empty JSON array, which the location file loader reads as an empty entity
            // list. Both files are overwritten if they already exist.
            File.WriteAllText(locationJsonPath, "[]");

            return location;
        }
    }
}
