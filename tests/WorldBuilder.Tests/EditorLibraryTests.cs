/*
 * Checks two editor library paths: creating an empty location and building a packed world.
 * LocationCreator.CreateNewLocation must give a folder under Locations, a LocationData JSON naming
 * the location and its .wbl logic file, and an empty JSON array as the location file.
 * Program.BuildWorld takes a project folder, a location name, a saved logic file and asset paths.
 * The .wbz beside the file it returns is then opened as a zip to check its entries, the entity
 * order and components, and that the inner asset archive matches the export list.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Newtonsoft.Json;
using Scripts.Serialization;
using UnityEngine;
using WorldBuilder.Core;
using WorldBuilder.Plugins.Serialization;
using Xunit;

namespace WorldBuilder.Tests
{
    public class EditorLibraryTests : EngineTest
    {
        [Fact]
        public void NewLocationHasItsFolderDataAndEmptyLocationFile()
        {
            var location = LocationCreator.CreateNewLocation(m_TempFolder, "Hall");

            Assert.Equal(Path.Combine(m_TempFolder, "Locations", "Hall"), location.LocationPath);
            var locationData = JsonConvert.DeserializeObject<LocationData>(File.ReadAllText(location.LocationDataFile),
                JsonSerializationHelper.CreateJsonSerializerSettings());
            Assert.Equal("Hall", locationData.LocationName);
            Assert.Equal("Hall.wbl", locationData.LocationLogicFile);
            // A new location holds no entities, so its file is an empty JSON array.
            Assert.Equal("[]", File.ReadAllText(location.LocationFile));
        }

        [Fact]
        public void SavedWorldIsPackedWithEntitiesAssetsAndLogic()
        {
            string png = TestFiles.Png(m_TempFolder, "picture.png", 4, 2, Color.red);
            string glb = TestFiles.Glb(m_TempFolder, "triangle.glb");
            string logic = new LogicFile().Save(Path.Combine(m_TempFolder, "logic.wbl"));

            string vrmlPath = WorldBuilderEditor.Program.BuildWorld(Path.Combine(m_TempFolder, "Project"), "Hall", logic, new List<string> { png, glb });

            // The package sits in the same folder as the returned file and is named after the
            // location.
            string package = Path.Combine(Path.GetDirectoryName(vrmlPath), "Hall.wbz");
            using (var archive = ZipFile.OpenRead(package))
            {
                Assert.Equal(new[] { "AssetArchive.zip", "AssetExportList.json", "Hall.wbl", "Location.json", "LocationData.json" },
                    archive.Entries.Select(entry => entry.FullName).OrderBy(name => name).ToArray());
                var settings = JsonSerializationHelper.CreateJsonSerializerSettings();
                var entities = JsonConvert.DeserializeObject<List<ExportEntity>>(Read(archive, "Location.json"), settings);
                // Entities are named after their asset files without extension, in the order the
                // assets were passed.
                Assert.Equal(new[] { "picture", "triangle" }, entities.Select(entity => entity.GetEntityIdentifier()).ToArray());
                Assert.Equal(new[] { "ObjectIdentifierData", "TransformData", "VisualObjectData", "ImageScreenData" },
                    entities[0].GetDataComponents().Select(component => component.GetType().Name).ToArray());
                var exportList = JsonConvert.DeserializeObject<AssetExportList>(Read(archive, "AssetExportList.json"), settings);
                // The inner zip is read straight from the entry stream without extracting it.
                using (var assetArchive = new ZipArchive(archive.GetEntry("AssetArchive.zip").Open()))
                    Assert.Equal(exportList.Assets.Select(asset => asset.AssetFilename).OrderBy(name => name),
                        assetArchive.Entries.Select(entry => entry.Name).OrderBy(name => name));
                Assert.Equal(2, exportList.Assets.Count);
            }
            // The returned file refers to the package by its file name.
            Assert.Contains("Hall.wbz</locationPath>", File.ReadAllText(vrmlPath));
        }

        /// <summary>
        /// GetEntry returns null for a name not in the archive, so a missing entry fails the test
        /// with an exception here.
        /// </summary>
        private static string Read(ZipArchive archive, string name)
        {
            using (var reader = new StreamReader(archive.GetEntry(name).Open()))
                return reader.ReadToEnd();
        }
    }
}
