using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Daltavio.Processes;
using Scripts.Interfaces.References;
using Scripts.Processes;
using UnityEngine;
using UnityEngine.SceneManagement;
using WorldBuilder.AssetManagment;
using WorldBuilder.Core;
using WorldBuilder.Core.Components;
using WorldBuilder.Signals;
using Xunit;

namespace WorldBuilder.Tests
{
    /// <summary>
    /// A location made in a test as the editor makes one, then saved and opened again as the player opens a world.
    /// Editing: the "LocationScene" is active, with AssetDatabase, ObjectManager and SignalsManager (as in the editor);
    /// <see cref="AddAsset"/> imports files as an asset of the project (.wbb + .wbm) and loads it into the AssetDatabase
    /// (so the components' setters find it, e.g. SetImage/SetAsset(id)), <see cref="AddSignal"/> adds a location
    /// signal (connect it with SignalConnector.AddIncoming/AddOutgoing(signal.Id)), <see cref="Place"/> makes an object
    /// (ObjectIdentifierData + TransformData) to put data components on.
    /// <see cref="Restore"/>: exports the location with its signals and assets as the editor does (SaveLocationProcess with
    /// assets: LocationData.json, location file, asset export list and archive, logic file), clears the engine world,
    /// creates the player's scene (PlayerScene.Create) and runs LoadLocationProcess with the archive's shallow assets
    /// (as the player does after unpacking a world).
    /// It fails when a data component throws while restored, and returns the restored objects by name;
    /// <see cref="Restored{T}"/> gives the restored signal of a saved one.
    /// </summary>
    public class SavedLocation
    {
        private const string LOCATION_SCENE_NAME = "LocationScene";

        private readonly string m_Folder;
        private readonly List<SignalBase> m_Signals = new List<SignalBase>();
        private readonly WorldBuilderEditor.EditorProject m_Project;
        private readonly WorldBuilderEditor.LocalAssetsProvider m_AssetsProvider;

        public SavedLocation(string folder)
        {
            // CreateDirectory also succeeds when the folder already exists. FullName makes every
            // later path absolute.
            m_Folder = Directory.CreateDirectory(Path.Combine(folder, "SavedLocation")).FullName;
            new GameObject("AssetDatabase").AddComponent<AssetDatabase>();
            m_Project = new WorldBuilderEditor.EditorProject(Path.Combine(m_Folder, "Project"));
            m_AssetsProvider = new WorldBuilderEditor.LocalAssetsProvider(m_Project, WorldBuilderEditor.Program.CreateReferenceProvider());
            new GameObject("ObjectManager").AddComponent<ObjectManager>();
            new GameObject("SignalsManager").AddComponent<SignalsManager>();
            // Additive keeps the current scene and the manager objects made above loaded.
            SceneManager.LoadScene(LOCATION_SCENE_NAME, LoadSceneMode.Additive);
            // New GameObjects go into the active scene, so objects made by Place land in the
            // location scene.
            SceneManager.SetActiveScene(SceneManager.GetSceneByName(LOCATION_SCENE_NAME));
        }

        /// <summary>An asset made of the given files (several files: an image sequence), imported into the project and
        /// loaded as the editor does; returns its id.</summary>
        public Guid AddAsset(AssetTypes type, params string[] files)
        {
            var metaData = new AssetMetaData();
            // The asset is named after the first file, so at least one file must be given. An
            // empty array throws here.
            metaData.ChangeValues(Guid.NewGuid(), type, Path.GetFileNameWithoutExtension(files[0]), "", null);
            string wbb = AssetFileHelper.GenerateAssetFilePath(m_Project, "Local", metaData);
            // A new project may not have the folder for the .wbb yet.
            Directory.CreateDirectory(Path.GetDirectoryName(wbb));
            // A single file is stored under its own file name. Several files go in together as one
            // sequence.
            if (files.Length == 1)
                AssetFileHelper.Create(wbb, files[0], Path.GetFileName(files[0]));
            else
                AssetFileHelper.Create(wbb, files);
            AssetMetaFileHelper.Save(AssetMetaFileHelper.GenerateAssetMetaFilePath(m_Project, "Local", metaData), metaData);
            // Runs after both the .wbb and the meta file are on disk, so the new asset can be
            // found by its id.
            m_AssetsProvider.Refresh();
            var asset = AssetDatabase.Instance.Search(metaData.Id);
            asset.Load();
            // Loading completes over frames, so frames are advanced for up to 60 s.
            Assert.True(FrameLoop.RunUntil(() => asset.IsLoaded, 60f), "asset not loaded: " + files[0]);
            return metaData.Id;
        }

        public T AddSignal<T>(T signal) where T : SignalBase
        {
            // Kept here because Restore puts these signals into the location data. They are also
            // registered with the manager so connectors set up while editing find them.
            m_Signals.Add(signal);
            SignalsManager.Instance.Add(signal);
            return signal;
        }

        /// <summary>A new location object, as the editor places one.</summary>
        public GameObject Place(string name, Vector3 position = default)
        {
            var placed = new GameObject(name);
            placed.transform.position = position;
            placed.AddComponent<ObjectIdentifierData>();
            placed.AddComponent<TransformData>();
            return placed;
        }

        /// <summary>Saves the world as the editor exports it, then opens it as the player does; returns the restored
        /// objects by name.</summary>
        public Dictionary<string, GameObject> Restore(string logicFile = null)
        {
            var location = LocationCreator.CreateNewLocation(m_Project.Path, "Saved");
            location.LocationData.Signals.AddRange(m_Signals);
            if (logicFile != null)
                File.Copy(logicFile, location.LogicPath, true);
            string world = Path.Combine(m_Folder, "World");
            Run(new SaveLocationProcess(new SaveProcessHooks(), location, world, true));
            // The file names of the saved parts are taken from this data after the engine world is
            // cleared.
            var data = location.LocationData;

            // Clearing the world keeps the editing objects from appearing among the restored ones.
            FrameLoop.Reset();
            Player.PlayerScene.Create();
            using (var log = new LogCapture())
            {
                Run(new LoadLocationProcess(new LoadProcessHooks(), Path.Combine(world, "LocationData.json"), Path.Combine(world, data.LocationFile),
                    Path.Combine(world, data.AssetExportListFile), Path.Combine(world, data.AssetArchiveFile),
                    Path.Combine(world, data.LocationLogicFile), deserializeWithAssets: true));
                // A restore failure is recognised only by a captured log line starting with
                // "componentType=".
                string failed = string.Join("\n", log.Lines.Where(line => line.StartsWith("componentType=")));
                Assert.True(failed == "", "a data component failed to restore: " + failed);
            }
            // ToDictionary throws on duplicate keys, so every restored object must have a distinct
            // name.
            return ObjectManager.Instance.Objects.ToDictionary(o => o.gameObject.name, o => o.gameObject);
        }

        /// <summary>The restored location signal with the id of the given saved one.</summary>
        public static T Restored<T>(T saved) where T : SignalBase
        {
            // The signal is looked up by the saved one's id. The cast throws if the restored
            // signal is of another type.
            return (T)SignalsManager.Instance.GetValueByGuid(saved.Id);
        }

        /// <summary>
        /// Two checks tell a timeout apart from a process that finished with another status. The
        /// captured log lines become the failure message.
        /// </summary>
        private static void Run(Process process)
        {
            using (var log = new LogCapture())
            {
                process.Start();
                Assert.True(FrameLoop.RunUntil(process.IsFinished, 60f), process.Name + " did not finish");
                Assert.True(process.Status == Process.ProcessStatus.Finished, process.Name + ": " + string.Join("\n", log.Lines));
            }
        }
    }
}
