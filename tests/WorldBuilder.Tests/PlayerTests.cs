/*
 * End-to-end tests that build worlds with the editor's Program.BuildWorld, then play or load them
 * in the player scene and check the objects, signals, assets and logic output that come out. Each
 * test makes its inputs in m_TempFolder: assets through TestFiles, and logic graphs through
 * LogicFile with the Log, Literal and Param helpers, which wire nodes by input and output index.
 * BuildWorld returns a world path, and its .wbz archive sits beside that path. FrameLoop.Reset
 * separates building from playing. Play drives ChangeLocation and FrameLoop until the load process
 * ends, and LogCapture gathers log lines so Debug node output can be asserted.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using GLTFast;
using Newtonsoft.Json;
using Player;
using Scripts.Processes;
using Scripts.Serialization;
using UnityEngine;
using VRWeb;
using WorldBuilder.AssetManagment;
using WorldBuilder.Core;
using WorldBuilder.Core.Components;
using WorldBuilder.Nodes;
using WorldBuilder.Nodes.IO;
using WorldBuilder.Plugins;
using WorldBuilder.Plugins.Serialization;
using WorldBuilder.Signals;
using Xunit;
using Object = UnityEngine.Object;

namespace WorldBuilder.Tests
{
    public class PlayerTests : EngineTest
    {
        /// <summary>
        /// A built-in asset: the asset export list names it with no file name and the archive holds
        /// no entry for it, yet it loads and is placed as a 24-vertex cube.
        /// </summary>
        private const string CUBE_GUID = "016527b4-f3ef-47b2-a459-55d697665d1c"; // the Cube of the built-in asset list

        [Fact]
        public void SavedWorldPlaysWithItsObjectsSignalsAndLogic()
        {
            string project = Path.Combine(m_TempFolder, "Project");
            var location = LocationCreator.CreateNewLocation(project, "Hall");
            var settings = JsonSerializationHelper.CreateJsonSerializerSettings();
            var locationData = JsonConvert.DeserializeObject<LocationData>(File.ReadAllText(location.LocationDataFile), settings);
            // The location signal is added to LocationData.json between creating the location and
            // building it, so the built world carries it and the player restores it with the same
            // id.
            var signal = new BoolSignal("Door open", false);
            locationData.Signals.Add(signal);
            File.WriteAllText(location.LocationDataFile, JsonConvert.SerializeObject(locationData, settings));
            var logic = new LogicFile();
            // The Start node's flow runs a Debug node that logs the literal; Assert.Single below
            // checks that it ran once.
            Log(logic, logic.Add<StartNode>(), Literal(logic, "world started"));
            // BuildWorld takes the project folder, the location name, the saved logic file and the
            // asset files to place, and returns the world path that is played below.
            string vrml = WorldBuilderEditor.Program.BuildWorld(project, "Hall", logic.Save(Path.Combine(m_TempFolder, "logic.wbl")),
                new List<string> { TestFiles.Png(m_TempFolder, "picture.png", 4, 2, Color.red), TestFiles.Glb(m_TempFolder, "triangle.glb") });
            // Clears the engine world between building and playing, so ObjectManager counts only
            // the objects the player restores.
            FrameLoop.Reset();

            using (var log = new LogCapture())
            {
                Play(PlayerScene.Create(), vrml);

                var picture = Placed("picture");
                Assert.NotNull(picture.GetComponent<ObjectIdentifierData>());
                Assert.NotNull(picture.GetComponent<VisualObjectData>());
                Assert.Equal(new Vector3(0f, 1f, 3f), picture.GetComponent<TransformData>().transform.position);
                Assert.NotNull(picture.GetComponent<ImageScreenData>());
                // The material's texture is the 4 x 2 PNG made above, so its width is 4.
                Assert.Equal(4, picture.GetComponent<MeshRenderer>().material.mainTexture.width);
                var triangle = Placed("triangle");
                Assert.Equal(new Vector3(2f, 1f, 3f), triangle.GetComponent<TransformData>().transform.position);
                // Single picks the one MeshFilter that has a mesh; the glTF triangle has 3
                // vertices.
                Assert.Equal(3, triangle.GetComponentsInChildren<MeshFilter>().Single(filter => filter.sharedMesh != null).sharedMesh.vertexCount);
                // The names are sorted, so this checks the set of placed objects and not their
                // order.
                Assert.Equal(new[] { "picture", "triangle" }, ObjectManager.Instance.Objects.Select(o => o.gameObject.name).OrderBy(n => n));
                Assert.Equal(signal.Id, Assert.Single(SignalsManager.Instance.Signals).Id);
                // Exactly one line equals the text, so the Start logic ran once.
                Assert.Single(log.Lines, "world started");
            }
        }

        [Fact]
        public void EachAssetTypeOfTheArchiveLoadsIntoItsObject()
        {
            var settings = JsonSerializationHelper.CreateJsonSerializerSettings();
            string wav = TestFiles.Wav(m_TempFolder, "beep.wav", 4000, 8000);
            string text = Path.Combine(m_TempFolder, "note.txt");
            File.WriteAllText(text, "hello world");
            string video = Path.Combine(m_TempFolder, "clip.mp4");
            File.WriteAllBytes(video, new byte[] { 1, 2, 3 });
            // The material asset is the JSON of a green WBMaterial, turned into bytes by
            // AssetFileHelper.EncodeString and stored as green.wbm.
            var material = new WBMaterial(new Material(Shader.Find("Universal Render Pipeline/Lit")) { color = Color.green }, MaterialHelper.SurfaceType.Opaque);
            var assets = new Dictionary<AssetTypes, string>
            {
                [AssetTypes.Image] = Wbb("picture.png", TestFiles.Png(m_TempFolder, "picture.png", 4, 2, Color.red)),
                [AssetTypes.Model3d] = Wbb("triangle.glb", TestFiles.Glb(m_TempFolder, "triangle.glb")),
                [AssetTypes.Audio] = Wbb("beep.wav", wav),
                [AssetTypes.Text] = Wbb("note.txt", text),
                [AssetTypes.Material] = WbbBinary("green.wbm", AssetFileHelper.EncodeString(JsonConvert.SerializeObject(material, settings))),
                [AssetTypes.SkyBox] = Wbb("sky.png", TestFiles.Png(m_TempFolder, "sky.png", 8, 6, Color.blue)),
                [AssetTypes.Video] = Wbb("clip.mp4", video),
                [AssetTypes.ImageSequence] = Wbb("frames.png", TestFiles.Png(m_TempFolder, "a.png", 2, 2, Color.white),
                    TestFiles.Png(m_TempFolder, "b.png", 2, 2, Color.black), TestFiles.Png(m_TempFolder, "c.png", 2, 2, Color.gray)),
            };
            var exportList = new AssetExportList();
            string archive = Path.Combine(m_TempFolder, "AssetArchive.zip");
            using (var zip = ZipFile.Open(archive, ZipArchiveMode.Create))
                foreach (var asset in assets)
                {
                    // Each asset gets a fresh guid, and its zip entry is named by its .wbb file
                    // name, which matches the export entry's AssetFilename.
                    exportList.Assets.Add(new AssetExport { Guid = System.Guid.NewGuid().ToString(), AssetType = asset.Key, AssetFilename = Path.GetFileName(asset.Value) });
                    zip.CreateEntryFromFile(asset.Value, Path.GetFileName(asset.Value));
                }
            // The Cube entry has no file in the zip; the load resolves it by CUBE_GUID from the
            // built-in asset list.
            exportList.Assets.Add(new AssetExport { Guid = CUBE_GUID, AssetType = AssetTypes.GameObject, AssetFilename = "Cube.wbb" });
            string exportListPath = Path.Combine(m_TempFolder, "AssetExportList.json");
            File.WriteAllText(exportListPath, JsonConvert.SerializeObject(exportList, settings));
            PlayerScene.Create();
            // This folder is handed to the load process for video assets; the video check below
            // reads the loaded path back and expects the original three bytes.
            string videoFolder = Directory.CreateDirectory(Path.Combine(m_TempFolder, "Videos")).FullName;

            var load = new LoadAssetArchiveProcess(archive, exportListPath, videoFolder);
            load.Start();
            // RunUntil is true only when the process finished within 30 seconds of frames.
            Assert.True(FrameLoop.RunUntil(load.IsFinished, 30f));

            // Single finds the export entry of a type, and each type appears once in the
            // dictionary, so there is one match. Object is the loaded result, and its runtime type
            // depends on the asset type.
            object Loaded(AssetTypes type) => load.LoadedAssets[exportList.Assets.Single(asset => asset.AssetType == type).Guid].Object;
            Assert.Equal(new[] { 4, 2 }, new[] { ((TextureFrame)Loaded(AssetTypes.Image)).Texture.width, ((TextureFrame)Loaded(AssetTypes.Image)).Texture.height });
            var model = new GameObject("model");
            ((GltfImport)Loaded(AssetTypes.Model3d)).InstantiateSceneAsync(model.transform, 0);
            Assert.Equal(3, model.GetComponentInChildren<MeshFilter>().sharedMesh.vertexCount);
            // 4000 samples at 8000 Hz from TestFiles.Wav give 0.5 seconds, compared to 3 decimals.
            Assert.Equal(0.5f, ((AudioClip)Loaded(AssetTypes.Audio)).length, 3);
            Assert.Equal("hello world", Loaded(AssetTypes.Text));
            Assert.Equal(Color.green, ((Material)Loaded(AssetTypes.Material)).color);
            var sky = (Material)Loaded(AssetTypes.SkyBox);
            Assert.Equal("Skybox/Cubemap", sky.shader.name);
            // The 8 x 6 sky PNG is expected as a Skybox/Cubemap material whose _Tex cubemap is 2
            // wide.
            Assert.Equal(2, Assert.IsType<Cubemap>(sky.GetTexture("_Tex")).width);
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes((string)Loaded(AssetTypes.Video)));
            // The image sequence keeps its frames in file order, and each texture is named after
            // its source file.
            Assert.Equal(new[] { "a.png", "b.png", "c.png" }, ((List<TextureFrame>)Loaded(AssetTypes.ImageSequence)).Select(frame => frame.Texture.name));
            var cube = (GameObject)load.LoadedAssets[CUBE_GUID].Object;
            Assert.Equal("Cube", cube.name);
            Assert.Equal(24, cube.GetComponent<MeshFilter>().sharedMesh.vertexCount);
            // The built-in Cube is placed under the load's HiddenParent.
            Assert.Same(load.HiddenParent.transform, cube.transform.parent);
        }

        [Fact]
        public void PlayerNodesReadTheRigTeleportAnswerAPopupKeepParamsAndChangeLocation()
        {
            // The next world logs the parameter "score" when it starts, then "missing", which has only its default.
            var next = LogicWith(WorldBuilderEditor.Program.CreateReferenceProvider());
            // The inner Log runs after Start and logs output 1 of the "score" Params node. The
            // outer Log then logs output 1 of "missing", whose only value is its default "dflt".
            Log(next, Log(next, next.Add<StartNode>(), Param(next, "score"), valueOutput: 1), Param(next, "missing", "dflt"), valueOutput: 1);
            string nextVrml = WorldBuilderEditor.Program.BuildWorld(Path.Combine(m_TempFolder, "Project"), "Next",
                next.Save(Path.Combine(m_TempFolder, "next.wbl")), new List<string>());
            FrameLoop.Reset();
            var hopper = PlayerScene.Create();
            // The player scene's reference provider is given to the logic tree and used for the
            // run, so the Head, Hand, Rig and Params nodes act on this scene's rig and parameters.
            var referenceProvider = Object.FindAnyObjectByType<DeserializationReferenceProvider>();

            // Start -> log head and left hand -> teleport the rig -> log its position -> set "score" -> warning popup:
            // Ok logs "ok", Cancel changes location to the next world.
            var logic = LogicWith(referenceProvider);
            // The flow runs Start, logs the Head node, then logs the LeftHand node; the returned
            // node is the second Debug node.
            var hand = Log(logic, Log(logic, logic.Add<StartNode>(), logic.Add<HeadNode>()), logic.Add<HandNode>("LeftHand"));
            var rig = logic.Add<RigNode>();
            // Rig inputs: 0 is the flow, 1 is the teleport position (5, 0, 5) and 2 is the forward
            // direction (1, 0, 0).
            LogicFile.Connect(hand, 0, rig, 0);
            LogicFile.Connect(Literal(logic, new Vector3(5f, 0f, 5f)), 0, rig, 1);
            LogicFile.Connect(Literal(logic, new Vector3(1f, 0f, 0f)), 0, rig, 2);
            var setScore = Param(logic, "score");
            // After the rig runs, this logs the rig's value output 1, which is the rig position.
            // The score Params node then runs with input 1 set to "42".
            LogicFile.Connect(Log(logic, rig, rig, valueOutput: 1), 0, setScore, 0);
            LogicFile.Connect(Literal(logic, "42"), 0, setScore, 1);
            // Popup inputs: 0 is the flow, 1 the title and 2 the text. Its flow output 0 is Ok and
            // logs "ok"; output 1 is Cancel and changes location to the next world.
            var popup = logic.Add<PopupWarningNode>();
            LogicFile.Connect(setScore, 0, popup, 0);
            LogicFile.Connect(Literal(logic, "Door"), 0, popup, 1);
            LogicFile.Connect(Literal(logic, "Open it?"), 0, popup, 2);
            Log(logic, popup, Literal(logic, "ok"));
            LogicFile.Connect(popup, 1, logic.Add<ChangeLocationNode>(nextVrml), 0);

            using (var log = new LogCapture())
            {
                LogicFile.Run(logic.Save(Path.Combine(m_TempFolder, "logic.wbl")), referenceProvider);
                // Expected lines: the head at height 1.7, the left hand at (-0.3, 1.2, 0.3), the
                // rig at (5, 0, 5), then the popup text with its two buttons.
                Assert.Equal(new[] { "(0.00, 1.70, 0.00)", "(-0.30, 1.20, 0.30)", "(5.00, 0.00, 5.00)", "Warning popup: Door: Open it? [1] Ok [2] Cancel" },
                    log.Lines.Skip(1)); // after "successfully loaded NodeTree file"
                Assert.True(hopper.Rig.GetForward() == new Vector3(1f, 0f, 0f), hopper.Rig.GetForward().ToString()); // == is approximate
                // The teleport moves the rig so the head keeps its 1.7 height above the new
                // position (5, 0, 5).
                Assert.True(hopper.Rig.GetHeadPosition() == new Vector3(5f, 1.7f, 5f), hopper.Rig.GetHeadPosition().ToString());
                Assert.Equal("42", referenceProvider.HopperParameters["score"]);
                // Cleared so the assertions below see only lines logged by the next world.
                log.Lines.Clear();

                // Button 2 is Cancel, whose flow runs ChangeLocation to nextVrml.
                Assert.True(hopper.PressPopupButton(2));
                Assert.True(FrameLoop.RunUntil(hopper.LoadProcess.IsFinished, 60f));
                Assert.Equal(Daltavio.Processes.Process.ProcessStatus.Finished, hopper.LoadProcess.Status);
                // The next world's Start logs the "score" value set here, so parameters outlast
                // the location change; "missing" falls back to "dflt".
                Assert.Contains("42", log.Lines);
                Assert.Contains("dflt", log.Lines);
                // Ok was not pressed, so its Debug node never ran.
                Assert.DoesNotContain("ok", log.Lines);
            }
        }

        [Fact]
        public void ReopenedLocationIsSavedAgainWithItsEntities()
        {
            string project = Path.Combine(m_TempFolder, "Project");
            // The first build places a picture, the glTF triangle and the built-in "Cube"; only
            // its Location.json entity list is kept, for comparison.
            string firstEntities = LocationJson(WorldBuilderEditor.Program.BuildWorld(project, "Hall", null,
                new List<string> { TestFiles.Png(m_TempFolder, "picture.png", 4, 2, Color.red), TestFiles.Glb(m_TempFolder, "triangle.glb"), "Cube" }));
            FrameLoop.Reset();
            // A skybox that is no longer in the project leaves the location without one.
            string locationDataFile = Path.Combine(project, "Locations", "Hall", "LocationData.json");
            // Points SkyboxAssetId at a new guid that no asset has. The replace works only if the
            // saved JSON holds the exact text "SkyboxAssetId": null.
            File.WriteAllText(locationDataFile, File.ReadAllText(locationDataFile).Replace("\"SkyboxAssetId\": null", $"\"SkyboxAssetId\": \"{System.Guid.NewGuid()}\""));

            // The rebuild passes no assets, so the entities must come from reopening the saved
            // location.
            string vrml = WorldBuilderEditor.Program.BuildWorld(project, "Hall", null, new List<string>());
            string entities = LocationJson(vrml);

            // The unknown skybox id leaves the saved entity list unchanged.
            Assert.Equal(firstEntities, entities);
            var settings = JsonSerializationHelper.CreateJsonSerializerSettings();
            var loaded = JsonConvert.DeserializeObject<List<ExportEntity>>(entities, settings);
            Assert.Equal(new[] { "picture", "triangle", "Cube" }, loaded.Select(entity => entity.GetEntityIdentifier()));
            // These are the picture's data components, in saved order.
            Assert.Equal(new[] { "ObjectIdentifierData", "TransformData", "VisualObjectData", "ImageScreenData" },
                loaded[0].GetDataComponents().Select(component => component.GetType().Name));
            var exportList = JsonConvert.DeserializeObject<AssetExportList>(LocationJson(vrml, "AssetExportList.json"), settings);
            Assert.Equal(3, exportList.Assets.Count); // the built-in Cube is listed, not archived
            // The Cube entry is found by CUBE_GUID and carries a null AssetFilename.
            Assert.Null(exportList.Assets.Single(asset => asset.Guid == CUBE_GUID).AssetFilename);
            // Reset again before playing, as in the other tests.
            FrameLoop.Reset();

            Play(PlayerScene.Create(), vrml);
            // The built-in Cube mesh has 24 vertices.
            Assert.Equal(24, Placed("Cube").GetComponent<MeshFilter>().sharedMesh.vertexCount);
        }

        [Fact]
        public void WorldWhoseLocationFailsToLoadEndsWithAnError()
        {
            var logic = new LogicFile();
            logic.Add<StartNode>();
            string vrml = WorldBuilderEditor.Program.BuildWorld(Path.Combine(m_TempFolder, "Project"), "Hall",
                logic.Save(Path.Combine(m_TempFolder, "logic.wbl")), new List<string>());
            FrameLoop.Reset();
            // Opens the built archive in Update mode and writes text into the Hall.wbl entry, so
            // the location's logic no longer reads as a logic file.
            using (var archive = ZipFile.Open(Path.ChangeExtension(vrml, ".wbz"), ZipArchiveMode.Update))
            using (var writer = new StreamWriter(archive.GetEntry("Hall.wbl").Open()))
                writer.Write("not a logic file");

            var hopper = PlayerScene.Create();
            using (new LogCapture())
            {
                hopper.ChangeLocation(vrml);
                // The load still ends, so RunUntil is true, but its status is Error rather than
                // Finished.
                Assert.True(FrameLoop.RunUntil(hopper.LoadProcess.IsFinished, 60f));
            }
            Assert.Equal(Daltavio.Processes.Process.ProcessStatus.Error, hopper.LoadProcess.Status);
        }

        /// <summary>
        /// Reads one entry, as text, from the .wbz archive beside the world path. A missing entry
        /// makes GetEntry return null, and the read then throws.
        /// </summary>
        private static string LocationJson(string vrml, string entry = "Location.json")
        {
            using (var archive = ZipFile.OpenRead(Path.ChangeExtension(vrml, ".wbz")))
            using (var reader = new StreamReader(archive.GetEntry(entry).Open()))
                return reader.ReadToEnd();
        }

        /// <summary>The object ObjectManager knows by that name.</summary>
        private static GameObject Placed(string name)
        {
            // Single throws when no object, or more than one, has the name.
            return ObjectManager.Instance.Objects.Single(o => o.gameObject.name == name).gameObject;
        }

        /// <summary>
        /// Plays a built world: starts the location change, waits up to 60 seconds of frames for
        /// the load, requires the Finished status, then runs 0.1 more seconds of frames before the
        /// caller asserts.
        /// </summary>
        private static void Play(HopperReference hopper, string vrml)
        {
            hopper.ChangeLocation(vrml);
            Assert.True(FrameLoop.RunUntil(hopper.LoadProcess.IsFinished, 60f));
            Assert.Equal(Daltavio.Processes.Process.ProcessStatus.Finished, hopper.LoadProcess.Status);
            FrameLoop.Run(0.1f);
        }

        /// <summary>An asset file (.wbb): a zip of the asset's payload files.</summary>
        private string Wbb(string name, params string[] files)
        {
            // The .wbb is named after the stem of the name, so picture.png becomes picture.wbb,
            // and two names with the same stem write to the same path. A single file is stored
            // under the given name; several files go in as they are, as for an image sequence.
            string path = Path.Combine(m_TempFolder, Path.GetFileNameWithoutExtension(name) + ".wbb");
            if (files.Length == 1)
                AssetFileHelper.Create(path, files[0], name);
            else
                AssetFileHelper.Create(path, files);
            return path;
        }

        private string WbbBinary(string name, byte[] data)
        {
            string path = Path.Combine(m_TempFolder, Path.GetFileNameWithoutExtension(name) + ".wbb");
            // Uses the same naming as Wbb, with the payload given as bytes.
            AssetFileHelper.CreateWithBinary(path, data, name);
            return path;
        }

        /// <summary>A Debug node logging the value, run after the flow output of the node given.</summary>
        private static NodeBase Log(LogicFile logic, NodeBase after, NodeBase value, int flowOutput = 0, int valueOutput = 0)
        {
            // Debug input 0 takes the flow from the flowOutput of after, and input 1 takes the
            // value from the valueOutput of value. Returning the Debug node lets calls chain into
            // a sequence.
            var debug = logic.Add<DebugNode>();
            LogicFile.Connect(after, flowOutput, debug, 0);
            LogicFile.Connect(value, valueOutput, debug, 1);
            return debug;
        }

        /// <summary>A logic file whose tree has a reference provider, as the node editor's tree has: Head, Hand and Rig
        /// nodes read the rig when made, a Params node reads the parameters when saved.</summary>
        private static LogicFile LogicWith(IReferenceProvider referenceProvider)
        {
            var logic = new LogicFile();
            // Sets the tree's private m_ReferenceProvider by reflection; if the field is renamed,
            // GetField returns null and the SetValue call throws.
            typeof(NodeTree).GetField("m_ReferenceProvider", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(logic.Tree, referenceProvider);
            return logic;
        }

        private static NodeBase Param(LogicFile logic, string key, string defaultValue = "")
        {
            // The ParamsNode is configured with a JSON object of Key and DefaultValue; the default
            // is empty when none is given.
            return logic.Add<ParamsNode>(JsonConvert.SerializeObject(new { Key = key, DefaultValue = defaultValue }));
        }

        private static NodeBase Literal(LogicFile logic, string text)
        {
            // The literal value is set on output 0, the output that callers connect.
            var node = logic.Add<StringNode>();
            ((StringOutput)node.Outputs[0]).StringValue = text;
            return node;
        }

        private static NodeBase Literal(LogicFile logic, Vector3 vector)
        {
            var node = logic.Add<Vector3Node>();
            ((Vector3Output)node.Outputs[0]).Vector3Value = vector;
            return node;
        }
    }
}
