/*
 * Builds node graphs in a LogicFile as the editor would, saves them to a file, runs them with
 * LogicFile.Run and checks their effect on signals, scene objects, media components and a local
 * web server. Each test adds nodes through small helpers for literals, text, scene-object and
 * Debug nodes, then wires them with LogicFile.Connect by input and output index. Run saves and
 * loads the graph, so node outputs are then read from the runner's loaded copy by instance guid,
 * not from the nodes the test built. Debug nodes write to the log, which LogCapture gathers and
 * Logged filters. The constructor puts ObjectManager, AssetDatabase and SignalsManager objects in
 * the scene before any graph is built.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using GLTFast;
using Newtonsoft.Json;
using UnityEngine;
using WorldBuilder.AssetManagment;
using WorldBuilder.Core.Components;
using WorldBuilder.Nodes;
using WorldBuilder.Nodes.IO;
using WorldBuilder.Signals;
using Xunit;

namespace WorldBuilder.Tests
{
    /// <summary>
    /// Nodes that reach outside the node tree: signals, scene objects and their data components, media players,
    /// web requests, and the factory's round trip of every node class through a logic file.
    /// </summary>
    public class NodeComponentTests : EngineTest
    {
        /// <summary>
        /// The graph under test; every helper adds its nodes here, and Run saves it.
        /// </summary>
        private readonly LogicFile m_Logic = new LogicFile();
        /// <summary>
        /// Holds the signals a test registers with SetSignals; signal nodes refer to them by Id.
        /// </summary>
        private readonly SignalsManager m_Signals;

        /// <summary>
        /// xUnit makes a new instance for each test, so each test starts with fresh managers and an
        /// empty logic file. AssetDatabase must exist before AddAsset uses AssetDatabase.Instance.
        /// </summary>
        public NodeComponentTests()
        {
            new GameObject("Objects").AddComponent<ObjectManager>();
            new GameObject("Assets").AddComponent<AssetDatabase>();
            m_Signals = new GameObject("Signals").AddComponent<SignalsManager>();
        }

        [Fact]
        public void SignalNodesSetSignalsAndEventNodesFireOnChange()
        {
            var lamp = MakeObject("Lamp");
            var isOn = new BoolSignal("is on", false);
            var count = new IntSignal("count", false);
            var level = new FloatSignal("level", false);
            var label = new StringSignal("label", false);
            var target = new ObjectSignal("target", false);
            // The nodes below name the signals only by Id, so the signals must be registered
            // before the logic runs.
            m_Signals.SetSignals(new List<SignalBase> { isOn, count, level, label, target });

            // Start -> set bool -> set int -> set float -> set string -> set object; each event node logs its new value.
            NodeBase flow = m_Logic.Add<StartNode>();
            var setters = new (NodeBase setter, NodeBase value)[]
            {
                (m_Logic.AddSignalNode<BoolSignalNode>(isOn.Id), Literal<BoolNode>(o => ((BoolOutput)o).BoolValue = true)),
                (m_Logic.AddSignalNode<IntSignalNode>(count.Id), Literal<IntNode>(o => ((IntOutput)o).IntValue = 7)),
                (m_Logic.AddSignalNode<FloatSignalNode>(level.Id), Literal<FloatNode>(o => ((FloatOutput)o).FloatValue = 0.25f)),
                (m_Logic.AddSignalNode<StringSignalNode>(label.Id), Text("hello")),
                (m_Logic.AddSignalNode<ObjectSignalNode>(target.Id), ObjectNode(lamp)),
            };
            foreach (var (setter, value) in setters)
            {
                LogicFile.Connect(flow, 0, setter, 0);
                // A scene object node gives its object on output 1, while the literal nodes give
                // their value on output 0. Either one goes to the setter's value input 1.
                LogicFile.Connect(value, value is GameObjectNode ? 1 : 0, setter, 1);
                flow = setter;
            }
            // Each event node starts a Debug node from flow output 0 and logs its output 2, the
            // signal's new value.
            Log(m_Logic.AddSignalNode<BoolSignalEventNode>(isOn.Id), 0, 2);
            Log(m_Logic.AddSignalNode<IntSignalEventNode>(count.Id), 0, 2);
            Log(m_Logic.AddSignalNode<FloatSignalEventNode>(level.Id), 0, 2);
            // Kept so its output can be read later and its loaded copy deleted.
            var labelEvent = m_Logic.AddSignalNode<StringSignalEventNode>(label.Id);
            Log(labelEvent, 0, 2);
            Log(m_Logic.AddSignalNode<ObjectSignalEventNode>(target.Id), 0, 2);

            using (var log = new LogCapture())
            {
                // The start node runs during Run, so the chain has already logged before any frame
                // is stepped.
                var runner = Run();
                // Lines are logged in chain order, and the object signal logs the object's name.
                Assert.Equal(new[] { "True", "7", "0.25", "hello", "Lamp" }, Logged(log));
                Assert.True(isOn.Value);
                Assert.Equal(7, count.Value);
                Assert.Equal(0.25f, level.Value);
                Assert.Equal("hello", label.Value);
                Assert.Same(lamp, target.Value);
                // The int setter's output 1 holds the value it set.
                Assert.Equal(7, Output<IntOutput>(runner, setters[1].setter, 1).IntValue);

                // A change from outside the logic (a component, another tree) fires the event node too.
                label.ChangeValue("bye");
                // A ChangeValue from outside fires the event node at once, with no frame stepped.
                Assert.Equal("bye", Logged(log).Last());
                // Output 1 of the event node still holds 'hello' after the outside change, while
                // output 2 gave 'bye' to the log.
                Assert.Equal("hello", Output<StringOutput>(runner, labelEvent, 1).StringValue);

                // A deleted event node no longer runs its flow.
                runner.LocationNodeTree.FindNode(labelEvent.NodeInstanceGuid).DestroyNode();
                label.ChangeValue("again");
                // The last logged line is unchanged, so the deleted node ran nothing.
                Assert.Equal("bye", Logged(log).Last());
            }
        }

        [Fact]
        public void SceneObjectNodesMoveShowRotateWriteColourSpawnAndCompare()
        {
            // The crate has visibility and a renderer to colour, while the wheel and the sign lack
            // them, to exercise nodes meeting a missing component.
            var crate = MakeObject("Crate", typeof(VisibilityData), typeof(VisualObjectData));
            // The colour node writes into this material, and the result is checked through
            // Renderer.material.
            crate.GetComponent<VisualObjectData>().Renderer.sharedMaterial = new Material(Shader.Find("Universal Render Pipeline/Lit"));
            var wheel = MakeObject("Wheel");
            // The wheel starts off the origin at (1, 0, 0), so the orbit about the origin moves
            // it.
            wheel.transform.position = new Vector3(1, 0, 0);
            var sign = MakeObject("Sign", typeof(TextObjectData));
            var chairModel = new GltfImport();
            // Loads the test model from its binary bytes, blocking on Result, and registers it as
            // a 3D model asset for the spawn node.
            Assert.True(chairModel.LoadGltfBinary(File.ReadAllBytes(TestFiles.Glb(m_TempFolder, "chair.glb"))).Result);
            var chair = AddAsset("Chair", AssetTypes.Model3d, chairModel);

            // Start -> set crate (position, rotation, scale, hidden) -> rotate wheel about itself, then about the origin
            // -> display text on the sign -> colour the crate red, and the wheel, which has nothing to colour
            // -> a wheel setter handed the sign moves the sign (which has no visibility to set)
            // -> spawn a chair at (5, 0, 5) under the crate -> log "Is Identical".
            var setCrate = ObjectNode(crate, NodeBase.VarMode.setter);
            LogicFile.Connect(m_Logic.Add<StartNode>(), 0, setCrate, 0);
            LogicFile.Connect(Literal<Vector3Node>(o => ((Vector3Output)o).Vector3Value = new Vector3(1, 2, 3)), 0, setCrate, 2);
            // (0, 0.7071, 0, 0.7071) as x, y, z, w is a quaternion for 90 degrees about y, since
            // sin 45° = cos 45° ≈ 0.7071.
            LogicFile.Connect(Literal<Vector4Node>(o => ((Vector4Output)o).Vector4Value = new Vector4(0, 0.70710677f, 0, 0.70710677f)), 0, setCrate, 3);
            LogicFile.Connect(Literal<Vector3Node>(o => ((Vector3Output)o).Vector3Value = new Vector3(2, 2, 2)), 0, setCrate, 4);
            LogicFile.Connect(Literal<BoolNode>(o => ((BoolOutput)o).BoolValue = false), 0, setCrate, 7);

            var upAxis = Literal<Vector3Node>(o => ((Vector3Output)o).Vector3Value = Vector3.up);
            var quarterTurn = Literal<FloatNode>(o => ((FloatOutput)o).FloatValue = 90);
            // Rotate inputs are 0 flow, 1 object and 2 angle; an axis on input 3 turns the object
            // about itself.
            var spin = m_Logic.Add<RotateNode>();
            LogicFile.Connect(setCrate, 0, spin, 0);
            LogicFile.Connect(ObjectNode(wheel), 1, spin, 1);
            LogicFile.Connect(quarterTurn, 0, spin, 2);
            LogicFile.Connect(upAxis, 0, spin, 3);
            // The same node type with the axis on input 4 and a pivot on input 5 turns about that
            // point. Its object comes from spin's output 1, which passes the wheel on.
            var orbit = m_Logic.Add<RotateNode>();
            LogicFile.Connect(spin, 0, orbit, 0);
            LogicFile.Connect(spin, 1, orbit, 1);
            LogicFile.Connect(quarterTurn, 0, orbit, 2);
            LogicFile.Connect(upAxis, 0, orbit, 4);
            LogicFile.Connect(Literal<Vector3Node>(o => ((Vector3Output)o).Vector3Value = Vector3.zero), 0, orbit, 5);

            var display = m_Logic.Add<TextDisplayNode>();
            LogicFile.Connect(orbit, 0, display, 0);
            LogicFile.Connect(ObjectNode(sign), 1, display, 1);
            LogicFile.Connect(Text("Welcome"), 0, display, 2);

            var getCrate = ObjectNode(crate);
            var paint = m_Logic.Add<MaterialPropertiesNode>();
            LogicFile.Connect(display, 0, paint, 0);
            LogicFile.Connect(getCrate, 1, paint, 1);
            LogicFile.Connect(Literal<ColorNode>(o => ((ColorOutput)o).GetColorValue = Color.red), 0, paint, 2);

            // The wheel has no VisualObjectData, yet the chain must go on, as the later log lines
            // show.
            var paintWheel = m_Logic.Add<MaterialPropertiesNode>();
            LogicFile.Connect(paint, 0, paintWheel, 0);
            LogicFile.Connect(ObjectNode(wheel), 1, paintWheel, 1);

            // A setter made for the wheel, but the sign on input 1 takes its place. The position
            // goes to (0, 4, 0), and the sign has no VisibilityData for input 7 to act on.
            var setSign = ObjectNode(wheel, NodeBase.VarMode.setter);
            LogicFile.Connect(paintWheel, 0, setSign, 0);
            LogicFile.Connect(ObjectNode(sign), 1, setSign, 1);
            LogicFile.Connect(Literal<Vector3Node>(o => ((Vector3Output)o).Vector3Value = new Vector3(0, 4, 0)), 0, setSign, 2);
            LogicFile.Connect(Literal<BoolNode>(o => ((BoolOutput)o).BoolValue = false), 0, setSign, 7);

            // The chair asset's id is the node's extra data; input 1 is the position and input 3
            // the parent.
            var spawn = m_Logic.Add<SpawnObjectNode>(chair.MetaData.Id.ToString());
            LogicFile.Connect(setSign, 0, spawn, 0);
            LogicFile.Connect(Literal<Vector3Node>(o => ((Vector3Output)o).Vector3Value = new Vector3(5, 0, 5)), 0, spawn, 1);
            LogicFile.Connect(getCrate, 1, spawn, 3);

            // Two getters of the crate compare as the same object; the crate against the wheel
            // from spin's output 1 does not.
            var same = m_Logic.Add<CompareObjectsNode>();
            LogicFile.Connect(getCrate, 1, same, 0);
            LogicFile.Connect(ObjectNode(crate), 1, same, 1);
            var different = m_Logic.Add<CompareObjectsNode>();
            LogicFile.Connect(getCrate, 1, different, 0);
            LogicFile.Connect(spin, 1, different, 1);
            // Logs after the spawn; its flow output then starts a second Debug node, which has no
            // flow of its own until this Connect.
            var logSame = Log(spawn, 0, same, 0);
            LogicFile.Connect(logSame, 0, Log(null, 0, different, 0), 0);

            using (var log = new LogCapture())
            {
                var runner = Run();
                // The spawn node logs its own line first, then the two comparisons log True and
                // False.
                Assert.Equal(new[] { "Spawn Object: Chair | Parent: Crate", "True", "False" }, Logged(log));

                Assert.Equal(new Vector3(1, 2, 3), crate.transform.position);
                Assert.True(Quaternion.Angle(Quaternion.Euler(0, 90, 0), crate.transform.rotation) < 0.01f);
                Assert.Equal(new Vector3(2, 2, 2), crate.transform.localScale);
                Assert.False(crate.GetComponent<VisibilityData>().IsVisible);
                // Hiding sets the data component and also deactivates the object.
                Assert.False(crate.gameObject.activeSelf);
                // The getter node reads the object as it is now.
                Assert.Equal(new Vector3(1, 2, 3), Output<Vector3Output>(runner, getCrate, 2).Vector3Value);
                Assert.Equal(new Vector3(2, 2, 2), Output<Vector3Output>(runner, getCrate, 4).Vector3Value);
                Assert.False(Output<BoolOutput>(runner, getCrate, 7).BoolValue);

                // A quarter turn about its own up axis, then a quarter turn about the origin: (1,0,0) -> (0,0,-1).
                Assert.True(Quaternion.Angle(Quaternion.Euler(0, 180, 0), wheel.transform.rotation) < 0.01f);
                Assert.True(Vector3.Distance(new Vector3(0, 0, -1), wheel.transform.position) < 1e-4f);

                Assert.Equal("Welcome", sign.GetComponent<TextObjectData>().Text);
                Assert.Equal(new Vector3(0, 4, 0), sign.transform.position);
                Assert.Equal(new Vector3(0, 4, 0), Output<Vector3Output>(runner, setSign, 2).Vector3Value); // the setter's outputs follow the object handed in
                // The spawned object is a child of the crate, named after the asset, at world
                // position (5, 0, 5).
                var spawned = crate.transform.Find("Chair");
                Assert.True(Vector3.Distance(new Vector3(5, 0, 5), spawned.position) < 1e-4f);
                // The test model holds one mesh of 3 vertices, and the spawned copy keeps it.
                Assert.Equal(3, spawned.GetComponentsInChildren<MeshFilter>(true).Single().sharedMesh.vertexCount);
                // Read through material rather than sharedMaterial, the crate shows red.
                Assert.Equal(Color.red, crate.GetComponent<VisualObjectData>().Renderer.material.color);
            }
        }

        [Fact]
        public void MediaNodesPlaySeekAndStopTheirComponents()
        {
            // 44100 × 4 samples at 44100 Hz make a four-second mono clip, long enough to seek to
            // 1.5 s.
            var chime = AddAsset("Chime", AssetTypes.Audio, AudioClip.Create("chime", 44100 * 4, 1, 44100, false));
            // Three 4 × 3 textures, numbered 0 to 2, serve as the slides.
            var frames = Enumerable.Range(0, 3).Select(i => new TextureFrame { Texture = new Texture2D(4, 3), PageNumber = i }).ToList();
            var slides = AddAsset("Slides", AssetTypes.ImageSequence, frames);
            string videoPath = Path.Combine(m_TempFolder, "intro.mp4");
            // Only the path matters here: the test checks that the video player's url points at
            // this file.
            File.WriteAllBytes(videoPath, new byte[16]);
            var intro = AddAsset("Intro", AssetTypes.Video, videoPath);

            // The components get their assets as the editor applies them.
            var speaker = MakeObject("Speaker", typeof(AudioData));
            speaker.GetComponent<AudioData>().SetAsset(chime.MetaData.Id);
            var narrator = MakeObject("Narrator", typeof(AudioData));
            var subtitle = MakeObject("Subtitle", typeof(TextObjectData));
            var gallery = MakeObject("Gallery", typeof(ImageCollectionScreenData));
            gallery.GetComponent<ImageCollectionScreenData>().SetAsset(slides.MetaData.Id);
            var screen = MakeObject("Screen", typeof(VideoScreenData));
            // Sets the screen to play from an asset, which VideoPlayerNode then supplies.
            screen.GetComponent<VideoScreenData>().ChangeVideoSource(VideoScreenData.VideoScreenTypes.Asset);

            // Each action of a player node runs when its bool signal changes (as a button in the location would do).
            var commands = new Dictionary<string, BoolSignal>();
            foreach (var name in new[] { "play", "seek", "stop", "speak", "pause slides", "next", "previous", "play slides", "film", "film seek", "film stop" })
                commands[name] = new BoolSignal(name, true);
            m_Signals.SetSignals(commands.Values.Cast<SignalBase>().ToList());

            // Audio player inputs are 0 play, 1 stop, 2 seek, 3 seek time and 4 the object with
            // the AudioData; output 1 tells whether it is playing.
            var audio = m_Logic.Add<AudioPlayerNode>();
            LogicFile.Connect(ObjectNode(speaker), 1, audio, 4);
            LogicFile.Connect(Literal<FloatNode>(o => ((FloatOutput)o).FloatValue = 1.5f), 0, audio, 3);
            When(commands["play"], audio, 0);
            When(commands["seek"], audio, 2);
            When(commands["stop"], audio, 1);

            // The audio-and-text player takes its setup as JSON: the clip asset, the source
            // object, the text display object and the text to show.
            var audioText = m_Logic.Add<AudioTextPlayerNode>(JsonConvert.SerializeObject(new
            {
                AudioAssetId = chime.MetaData.Id.ToString(), AudioSourceId = narrator.GuidString, TextDisplayId = subtitle.GuidString, Text = "Welcome aboard"
            }));
            When(commands["speak"], audioText, 0);

            // Image sequence inputs are 0 play, 1 pause, 2 next, 3 previous and 4 the gallery
            // object.
            var images = m_Logic.Add<ImageSequenceNode>();
            LogicFile.Connect(ObjectNode(gallery), 1, images, 4);
            When(commands["pause slides"], images, 1);
            When(commands["next"], images, 2);
            When(commands["previous"], images, 3);
            When(commands["play slides"], images, 0);

            // The video player's extra data names the video asset, and input 3 is a seek time of 4
            // seconds.
            var video = m_Logic.Add<VideoPlayerNode>(JsonConvert.SerializeObject(new VideoPlayerNode.VideoSourceData { AssetGuidString = intro.MetaData.Id.ToString() }));
            LogicFile.Connect(ObjectNode(screen), 1, video, 4);
            LogicFile.Connect(Literal<FloatNode>(o => ((FloatOutput)o).FloatValue = 4), 0, video, 3);
            When(commands["film"], video, 0);
            When(commands["film seek"], video, 2);
            When(commands["film stop"], video, 1);

            var runner = Run();
            // Output 1 of each player node tells whether it is playing, read from the loaded copy.
            Func<NodeBase, bool> isPlaying = node => Output<BoolOutput>(runner, node, 1).BoolValue;
            // ChangeValue(true) fires the event node again even when the signal is already true:
            // two presses of 'next' move two images.
            void Press(string command) => commands[command].ChangeValue(true);

            var source = speaker.GetComponent<AudioSource>();
            Press("play");
            // 0.2 s of frames moves the playback clock to 0.2 s, checked to three decimals.
            FrameLoop.Run(0.2f);
            Assert.True(source.isPlaying);
            Assert.True(isPlaying(audio));
            Assert.Equal(0.2f, source.time, 3);
            Press("seek");
            // Seeking takes effect at once, with no frame stepped.
            Assert.Equal(1.5f, source.time, 3);
            Press("stop");
            Assert.False(source.isPlaying);
            Assert.False(isPlaying(audio));
            // The clip the speaker plays is the asset's object, which SetAsset gave it.
            Assert.Same(chime.GetObject(), source.clip);

            Press("speak");
            Assert.True(narrator.GetComponent<AudioSource>().isPlaying);
            Assert.True(isPlaying(audioText));
            Assert.Equal("Welcome aboard", subtitle.GetComponent<TextObjectData>().Text);

            var slideShow = gallery.GetComponent<ImageCollectionScreenData>();
            // The slide on show is the main texture of the gallery's material.
            var shown = (Func<Texture>)(() => gallery.GetComponent<MeshRenderer>().material.mainTexture);
            Press("pause slides");
            Assert.False(isPlaying(images));
            Press("next");
            // From the first image, 'next' shows the second.
            Assert.Same(frames[1].Texture, shown());
            Press("next");
            Press("next"); // the last image stays while not auto-playing
            Assert.Same(frames[2].Texture, shown());
            Press("previous");
            // 'previous' from the last image goes back to the second.
            Assert.Same(frames[1].Texture, shown());
            Press("play slides");
            Assert.True(isPlaying(images));
            Assert.Equal(slides.MetaData.Id, slideShow.AssetGuid);
            // One display interval plus 0.1 s of frames moves auto-play from the second image to
            // the third.
            FrameLoop.Run(slideShow.DisplayInterval + 0.1f); // auto-play moves on
            Assert.Same(frames[2].Texture, shown());

            var player = screen.GetComponent<UnityEngine.Video.VideoPlayer>();
            Press("film");
            FrameLoop.Run(0.1f);
            Assert.True(player.isPlaying);
            Assert.True(isPlaying(video));
            // Compared as local paths so that a file url and a plain path to the same file match.
            Assert.Equal(new Uri(videoPath).LocalPath, new Uri(player.url).LocalPath);
            Press("film seek");
            // Seeks to the 4 seconds given on input 3.
            Assert.Equal(4.0, player.time, 3);
            Press("film stop");
            Assert.False(player.isPlaying);
            Assert.False(isPlaying(video));
        }

        [Fact]
        public void WebRequestNodeRunsSuccessAndErrorFlowsWithTheResultText()
        {
            var requests = new List<string>();
            // The server records each request and listens on a free local port.
            var listener = StartServer(requests, out string url);
            try
            {
                // Start -> GET /greeting (with a token) -> POST /echo (with a payload) -> GET /missing -> POST to an invalid url.
                // Each request logs "ok <result>" on success and "error <result>" on error.
                NodeBase flow = m_Logic.Add<StartNode>();
                // The last call has an invalid url, which fails at once; the other three wait on
                // the server.
                var calls = new[] { ("GET", url + "greeting"), ("POST", url + "echo"), ("GET", url + "missing"), ("POST", "not a url") };
                var nodes = new List<NodeBase>();
                foreach (var (method, address) in calls)
                {
                    // The method and the url go in as the node's JSON parameters.
                    var request = m_Logic.Add<WebRequestNode>(JsonConvert.SerializeObject(new WebRequestNode.Params { MessageType = method, Url = address }));
                    LogicFile.Connect(flow, 0, request, 0);
                    // Output 1 is the success flow and output 2 the error flow; both log the
                    // result text from output 3 with their own prefix.
                    Log(request, 1, Combine("ok ", request), 0);
                    Log(request, 2, Combine("error ", request), 0);
                    // The next request hangs off flow output 0, so all four start during Run
                    // without waiting for answers.
                    nodes.Add(flow = request);
                }
                // Input 1 carries the token, sent as a Bearer Authorization header, and input 2
                // carries the body of the POST.
                LogicFile.Connect(Text("secret"), 0, nodes[0], 1);
                LogicFile.Connect(Text("{\"n\":1}"), 0, nodes[1], 2);

                using (var log = new LogCapture())
                {
                    var runner = Run();
                    Func<List<string>> results = () => Logged(log).Where(line => line.StartsWith("ok ") || line.StartsWith("error ")).ToList();
                    // Right after Run, only the invalid url has answered.
                    Assert.Equal(new[] { "error invalid URL!! (not a url)" }, results());
                    Assert.True(FrameLoop.RunUntil(() => results().Count == 4, 30));
                    // Answers come back in any order, so they are sorted; the 404 takes the error
                    // flow, with the page's text as its result.
                    Assert.Equal(new[] { "error no such page", "ok echo {\"n\":1}", "ok hello" }, results().Skip(1).OrderBy(line => line));
                    Assert.Equal("hello", Output<StringOutput>(runner, nodes[0], 3).StringValue);
                    // The server task writes the list, so it is read under the same lock. Each
                    // record joins method, path, Authorization and body with spaces, so empty
                    // fields leave double spaces.
                    lock (requests)
                        Assert.Equal(new[] { "GET /greeting Bearer secret ", "GET /missing  ", "POST /echo  {\"n\":1}" }, requests.OrderBy(r => r));
                }
            }
            finally
            {
                // Closing stops GetContextAsync, which ends the server loop.
                listener.Close();
            }
        }

        [Fact]
        public void FactoryCreatesEveryNodeClassAndTheLogicFileLoadsItBack()
        {
            // Player nodes need Hopper's IHopperReference through the tree's reference provider, which the editor-side
            // tree here has none of: Hand, Head and Rig read the rig while making their outputs, Params reads
            // HopperParameters as soon as its output is saved.
            var excluded = new[] { typeof(HandNode), typeof(HeadNode), typeof(RigNode), typeof(ParamsNode) };
            // Extra data the editor writes with these nodes; their load constructors require it.
            var extraData = new Dictionary<Type, string>
            {
                [typeof(GroupNode)] = "{}",
                [typeof(VideoPlayerNode)] = "{}",
                [typeof(ReplaceTextNode)] = "",
                [typeof(ChangeLocationNode)] = "world.vrml",
                [typeof(SpawnObjectNode)] = Guid.NewGuid().ToString(),
            };
            // One signal per value type, keyed by the word that a signal node's class name starts
            // with.
            var signalsByName = new Dictionary<string, SignalBase>
            {
                ["Bool"] = new BoolSignal("b", true), ["Int"] = new IntSignal("i", true), ["Float"] = new FloatSignal("f", true),
                ["String"] = new StringSignal("s", true), ["Object"] = new ObjectSignal("o", true),
            };
            m_Signals.SetSignals(signalsByName.Values.ToList());
            var sceneObject = MakeObject("Thing");

            // Every concrete NodeBase subclass in the node assembly, minus the four excluded ones.
            var nodeClasses = typeof(NodeBase).Assembly.GetTypes()
                .Where(type => type.IsClass && !type.IsAbstract && type.IsSubclassOf(typeof(NodeBase)) && !excluded.Contains(type)).ToList();
            // A floor on the count, so a search that finds few classes fails instead of passing
            // with little checked.
            Assert.True(nodeClasses.Count > 80);
            foreach (var type in nodeClasses)
            {
                // Each class's guid comes from its static NODE_GUID, and the factory must know
                // every one.
                Guid classGuid = ClassGuid(type);
                Assert.True(m_Logic.Tree.NodeFactory.GetNodeDescription(classGuid) != null, type.Name + " is unknown to the factory");
                NodeBase node;
                // GameObjectNode needs a scene object's id, so it is built through ObjectNode.
                if (type == typeof(GameObjectNode))
                    node = ObjectNode(sceneObject);
                else if (NodeFactory.IsSignalNode(classGuid) || NodeFactory.IsSignalEventNode(classGuid))
                {
                    // Strips the class name down to its key: both BoolSignalEventNode and
                    // BoolSignalNode give 'Bool'.
                    var signal = signalsByName[type.Name.Replace("SignalEventNode", "").Replace("SignalNode", "")];
                    // The class is known only at run time, so the generic AddSignalNode and Add
                    // are called through MakeGenericMethod.
                    node = (NodeBase)typeof(LogicFile).GetMethod(nameof(LogicFile.AddSignalNode)).MakeGenericMethod(type).Invoke(m_Logic, new object[] { signal.Id });
                }
                else
                    node = (NodeBase)typeof(LogicFile).GetMethod(nameof(LogicFile.Add)).MakeGenericMethod(type).Invoke(m_Logic, new object[] { extraData.GetValueOrDefault(type) });
                Assert.True(node != null, type.Name + " was not created");
            }

            // Saves and loads the graph, then gathers the class guids of the loaded nodes.
            var loaded = Run().LocationNodeTree.NodeList.Values.Select(node => node.NodeClassGuid).ToHashSet();
            // Lists the names of the classes that did not come back, so a failure shows them.
            Assert.Empty(nodeClasses.Where(type => !loaded.Contains(ClassGuid(type))).Select(type => type.Name));
        }

        // ---- helpers ----

        /// <summary>A scene object as the program places it: ObjectIdentifierData (id, registered on load) plus data components.</summary>
        private static ObjectIdentifierData MakeObject(string name, params Type[] components)
        {
            // The identifier gets a new guid and then runs its load step, so the object is set up
            // as if it had been loaded. The returned identifier is what nodes and object signals
            // refer to.
            var gameObject = new GameObject(name);
            var identifier = gameObject.AddComponent<ObjectIdentifierData>();
            foreach (var component in components)
                gameObject.AddComponent(component);
            identifier.ChangeGuid(Guid.NewGuid());
            identifier.AfterDeserialization();
            return identifier;
        }

        private static Asset AddAsset(string name, AssetTypes type, object assetObject)
        {
            // Builds meta data with a fresh id, type and name. The asset object is set directly,
            // so nothing is read from disk, and the asset is registered in AssetDatabase.Instance
            // so nodes and components can find it by id.
            var metaData = new AssetMetaData();
            metaData.ChangeValues(Guid.NewGuid(), type, name, "", null);
            var asset = new Asset(metaData);
            asset.SetAssetObject(assetObject);
            AssetDatabase.Instance.AddAsset(asset);
            return asset;
        }

        /// <summary>The "Scene Object" node the editor makes when an object is dragged into the logic.</summary>
        private NodeBase ObjectNode(ObjectIdentifierData sceneObject, NodeBase.VarMode mode = NodeBase.VarMode.getter)
        {
            // Built directly rather than through Add, since it needs the object's guid and the
            // getter or setter mode; the object comes out on output 1.
            var node = new GameObjectNode(m_Logic.Tree, Guid.NewGuid(), sceneObject.Guid, mode);
            m_Logic.Tree.AddNode(node);
            m_Logic.Tree.CompileIO();
            return node;
        }

        private NodeBase Literal<T>(Action<OutputBase> setValue) where T : NodeBase
        {
            // The value goes into output 0 before the logic is saved, so it is stored with the
            // node.
            var node = m_Logic.Add<T>();
            setValue(node.Outputs[0]);
            return node;
        }

        private NodeBase Text(string value) => Literal<StringNode>(o => ((StringOutput)o).StringValue = value);

        private NodeBase Combine(string prefix, NodeBase request)
        {
            // Input 0 takes the prefix and input 1 the web request's result text from its output
            // 3.
            var combine = m_Logic.Add<CombineTextNode>();
            LogicFile.Connect(Text(prefix), 0, combine, 0);
            LogicFile.Connect(request, 3, combine, 1);
            return combine;
        }

        /// <summary>A Debug node that logs the text output; it runs from the given flow output when there is one.</summary>
        private NodeBase Log(NodeBase flow, int flowOutput, NodeBase text, int textOutput)
        {
            // Debug input 0 is the flow and input 1 the text.
            var debug = m_Logic.Add<DebugNode>();
            if (flow != null)
                LogicFile.Connect(flow, flowOutput, debug, 0);
            LogicFile.Connect(text, textOutput, debug, 1);
            return debug;
        }

        /// <summary>
        /// For an event node that supplies both the flow and the value.
        /// </summary>
        private void Log(NodeBase eventNode, int flowOutput, int valueOutput) => Log(eventNode, flowOutput, eventNode, valueOutput);

        private void When(BoolSignal signal, NodeBase target, int flowInput)
        {
            // Makes a new bool event node on each call, so each call drives one flow input.
            LogicFile.Connect(m_Logic.AddSignalNode<BoolSignalEventNode>(signal.Id), 0, target, flowInput);
        }

        /// <summary>
        /// Saves to logic.wbl in the temp folder, overwriting the previous save, and runs it.
        /// </summary>
        private LogicRunner Run() => LogicFile.Run(m_Logic.Save(Path.Combine(m_TempFolder, "logic.wbl")));

        /// <summary>
        /// Drops the lines that start with 'successfully loaded', so only the nodes' own lines are
        /// compared.
        /// </summary>
        private static List<string> Logged(LogCapture log) => log.Lines.Where(line => !line.StartsWith("successfully loaded")).ToList();

        /// <summary>An output of the node as the logic runner loaded it.</summary>
        private static T Output<T>(LogicRunner runner, NodeBase node, int index) where T : OutputBase
        {
            // Looks the node up in the runner's loaded tree by instance guid.
            return (T)runner.LocationNodeTree.FindNode(node.NodeInstanceGuid).Outputs[index];
        }

        /// <summary>
        /// NODE_GUID is a static string property on each node class.
        /// </summary>
        private static Guid ClassGuid(Type nodeClass) => Guid.Parse((string)nodeClass.GetProperty("NODE_GUID").GetValue(null));

        /// <summary>A local web server: /greeting answers "hello", /echo answers "echo " + body, anything else is 404.</summary>
        private static HttpListener StartServer(List<string> requests, out string url)
        {
            // Binds port 0 to get a free port, then releases it for HttpListener.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            url = $"http://127.0.0.1:{port}/";
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            // Serves one request at a time until the listener closes.
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    // Closing the listener makes GetContextAsync throw, which ends the loop.
                    try { context = await listener.GetContextAsync(); }
                    catch (Exception) { return; }
                    string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    string path = context.Request.Url.AbsolutePath;
                    lock (requests)
                        requests.Add($"{context.Request.HttpMethod} {path} {context.Request.Headers["Authorization"]} {body}");
                    // /greeting answers 'hello', /echo answers 'echo ' plus the body, and any
                    // other path gets 'no such page' with status 404.
                    string answer = path == "/greeting" ? "hello" : path == "/echo" ? "echo " + body : "no such page";
                    context.Response.StatusCode = answer == "no such page" ? 404 : 200;
                    byte[] bytes = System.Text.Encoding.UTF8.GetBytes(answer);
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    // Close sends the response and ends it.
                    context.Response.Close();
                }
            });
            return listener;
        }
    }
}
