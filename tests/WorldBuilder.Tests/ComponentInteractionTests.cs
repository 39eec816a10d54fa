/*
 * Drives each interactive component through a full save-and-restore round trip: a SavedLocation is
 * filled with placed objects, signals, assets and optional logic, then Restore rebuilds the scene
 * and returns the objects by name. Each test subscribes to the restored copies of its signals with
 * Record, then fakes physics or XR input, such as trigger messages sent by reflection, grab enter
 * and exit calls, or direct slider and knob values. FrameLoop then advances frames or seconds so
 * that one-frame pulses, hold timers, fly-back delays and deferred visuals can settle. Model and
 * MaterialFile write the asset files the location loads, into the temporary folder shared with
 * EngineTest.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Scripts.Serialization;
using UnityEngine;
using UnityEngine.XR.Content.Interaction;
using UnityEngine.XR.Interaction.Toolkit.Interactables;
using WorldBuilder.AssetManagment;
using WorldBuilder.Core.Components;
using WorldBuilder.Nodes;
using WorldBuilder.Signals;
using Xunit;

namespace WorldBuilder.Tests
{
    /// <summary>
    /// Buttons, sliders and knobs, trigger zones, grabbable objects, transforms and object identifiers, each restored
    /// from a saved location (<see cref="SavedLocation"/>) and driven through its signals, as the physics or XR engine
    /// would report a touch, a grab or a move.
    /// </summary>
    public class ComponentInteractionTests : EngineTest
    {
        /// <summary>
        /// A click pulses true and then false on the next frame, a toggle flips on each tap, and a
        /// hold stays true for as long as the finger stays in.
        /// </summary>
        [Fact]
        public void ButtonsClickToggleAndHoldTheirSignals()
        {
            var location = new SavedLocation(m_TempFolder);
            var clicked = location.AddSignal(new BoolSignal("Clicked", true));
            var toggled = location.AddSignal(new BoolSignal("Toggled", true));
            var held = location.AddSignal(new BoolSignal("Held", true));
            // modes and signals are matched by index, so button i sends to signals[i]; each button
            // is named after its mode, which is how restored["Click"] and the others find it
            // later.
            var modes = new[] { ButtonPhysics.PushMode.Click, ButtonPhysics.PushMode.Toggle, ButtonPhysics.PushMode.Hold };
            var signals = new[] { clicked, toggled, held };
            for (int i = 0; i < modes.Length; i++)
            {
                // Buttons stand 2 m apart on x (0, 2 and 4) so that their trigger volumes cannot
                // overlap.
                var button = Place<ButtonData>(location, modes[i].ToString(), new Vector3(2f * i, 1f, 2f));
                button.ChangePushMode(modes[i]);
                button.ClickedSignalConnector.AddOutgoing(signals[i].Id);
            }

            // Assertions use the restored objects and SavedLocation.Restored signals, not the ones
            // built above, so they test what survived saving.
            var restored = location.Restore();

            // Recording starts after Restore, so values set while loading are not counted.
            var clicks = Record(SavedLocation.Restored(clicked));
            Tap(restored["Click"]);
            Assert.Equal(new[] { true }, clicks);
            // Stepping once clears the click pulse: the list grows from [true] to [true, false].
            FrameLoop.Step(); // a click is true for one frame
            Assert.Equal(new[] { true, false }, clicks);
            // A push made without a finger goes through the same click path and gives another true
            // followed by false on the next step.
            restored["Click"].GetComponent<ButtonData>().InvokeTestPush(true); // the editor's mouse push
            FrameLoop.Step();
            Assert.Equal(new[] { true, false, true, false }, clicks);

            var toggles = Record(SavedLocation.Restored(toggled));
            // Each Tap is a full enter, stay and exit, so the release between the two taps must
            // not reset a toggle.
            Tap(restored["Toggle"]);
            Assert.Equal(new[] { true }, toggles);
            Tap(restored["Toggle"]);
            Assert.Equal(new[] { true, false }, toggles);

            var holds = Record(SavedLocation.Restored(held));
            // Press returns the release action, so the finger stays inside while 0.1 s of frames
            // run and the signal must not drop back to false.
            var release = Press(restored["Hold"]);
            FrameLoop.Run(0.1f);
            Assert.Equal(new[] { true }, holds);
            release();
            Assert.Equal(new[] { true, false }, holds);
        }

        /// <summary>
        /// A hand move sends the new value once and moves the handle along its track; an incoming
        /// signal sets the knob, and the knob passes that value on through its outgoing signal.
        /// </summary>
        [Fact]
        public void SliderAndKnobSendEachMoveOnceAndFollowTheirSignal()
        {
            var location = new SavedLocation(m_TempFolder);
            var volume = location.AddSignal(new FloatSignal("Volume", true));
            var turned = location.AddSignal(new FloatSignal("Knob turned", true));
            var turn = location.AddSignal(new FloatSignal("Turn knob", true));
            var slider = Place<SliderData>(location, "Volume slider", new Vector3(0f, 1f, 2f));
            // Only the minimum position is changed; the asserts below take the maximum as 1, so
            // value 0.3 puts the handle at Lerp(-0.5, 1, 0.3) = -0.05 on x.
            slider.ChangeMinPosition(-0.5f);
            slider.ChangeValue(0.3f);
            slider.ValueSignalConnector.AddOutgoing(volume.Id);
            var knob = Place<KnobData>(location, "Knob", new Vector3(1f, 1f, 2f));
            knob.ChangeMaxAngle(180f);
            knob.ValueSignalConnector.AddOutgoing(turned.Id);
            // The knob both listens to "Turn knob" and reports to "Knob turned", so a
            // signal-driven turn must show up on the outgoing side too.
            knob.ValueSignalConnector.AddIncoming(turn.Id);

            var restored = location.Restore();

            var xrSlider = restored["Volume slider"].GetComponent<XRSlider>();
            // The saved value of 0.3 must reach the XR slider and its handle without any hand
            // input.
            Assert.Equal(0.3f, xrSlider.value, 4);
            Assert.Equal(Mathf.Lerp(-0.5f, 1f, 0.3f), xrSlider.handle.localPosition.x, 4);
            var volumes = Record(SavedLocation.Restored(volume));
            xrSlider.value = 0.8f; // the hand moves the slider
            // Exactly one value is recorded; a second entry would mean the change was sent twice,
            // once from the XR side and once from SliderData.
            Assert.Equal(new[] { 0.8f }, volumes);
            Assert.Equal(0.8f, restored["Volume slider"].GetComponent<SliderData>().Value);
            // With the minimum at -0.5, the value 0.8 puts the handle at -0.5 + 1.5 * 0.8 = 0.7.
            Assert.Equal(Mathf.Lerp(-0.5f, 1f, 0.8f), xrSlider.handle.localPosition.x, 4);

            var xrKnob = restored["Knob"].GetComponent<XRKnob>();
            var turns = Record(SavedLocation.Restored(turned));
            xrKnob.value = 0.25f;
            Assert.Equal(new[] { 0.25f }, turns);
            // The maximum angle was set to 180 and the expected minimum is -90, so the value 0.25
            // gives -90 + 270 * 0.25 = -22.5 degrees about y; the comparison allows 0.01 degrees.
            Assert.True(Quaternion.Angle(Quaternion.Euler(0f, Mathf.Lerp(-90f, 180f, 0.25f), 0f), xrKnob.handle.localRotation) < 0.01f);
            SavedLocation.Restored(turn).ChangeValue(1f); // a signal turns the knob to its end
            Assert.Equal(1f, restored["Knob"].GetComponent<KnobData>().Value);
            Assert.Equal(1f, xrKnob.value);
            // Only the last recorded value is checked, so the test accepts the turn reaching "Knob
            // turned" as the final entry after earlier ones.
            Assert.Equal(1f, turns.Last());
        }

        /// <summary>
        /// Both components report the ObjectIdentifierData of the object that entered, and a zone
        /// reports null for a collider that belongs to no location object.
        /// </summary>
        [Fact]
        public void TriggerZoneAndSnapFieldReportTheObjectThatEntered()
        {
            var location = new SavedLocation(m_TempFolder);
            var entered = location.AddSignal(new ObjectSignal("Entered zone", true));
            var snapped = location.AddSignal(new ObjectSignal("Snapped", true));
            // The zone is placed and run for 0.1 s before its size is changed, as in the editor.
            var zone = location.Place("Zone", new Vector3(0f, 0f, 5f)).AddComponent<TriggerZoneData>();
            zone.OnPlace();
            FrameLoop.Run(0.1f);
            zone.ChangeSize(new Vector3(2f, 1f, 3f));
            zone.ObjectSignalConnector.AddOutgoing(entered.Id);
            location.Place("Snap field").AddComponent<SnapFieldData>().ObjectSignalConnector.AddOutgoing(snapped.Id);
            location.Place("Ball");

            var restored = location.Restore();
            // The zone's collider is looked up only after these frames.
            FrameLoop.Run(0.1f); // the zone builds its visual

            var zoneCollider = restored["Zone"].GetComponentInChildren<BoxCollider>();
            Assert.True(zoneCollider.isTrigger);
            Assert.Equal(new Vector3(2f, 1f, 3f), zoneCollider.size);
            // The ball's collider sits on a child, so the zone must find the identifier on the
            // Ball object above it.
            var ballCollider = new GameObject("Ball collider").AddComponent<SphereCollider>();
            ballCollider.transform.SetParent(restored["Ball"].transform);
            var ball = restored["Ball"].GetComponent<ObjectIdentifierData>();
            var restoredZone = restored["Zone"].GetComponent<TriggerZoneData>();
            var reports = Record(SavedLocation.Restored(entered));
            Enter(restoredZone, ballCollider);
            // Assert.Single also proves that one entry gives one report.
            Assert.Same(ball, Assert.Single(reports));
            // IsTriggered holds only for the frame of the entry; one Step clears it.
            Assert.True(restoredZone.IsTriggered());
            FrameLoop.Step();
            Assert.False(restoredZone.IsTriggered());
            var player = new GameObject("Player body") { layer = 30 }.AddComponent<CapsuleCollider>();
            Enter(restoredZone, player); // the player, who is no location object
            // The player collider is a new GameObject outside the location, so its entry is
            // reported as null after the ball.
            Assert.Equal(new[] { ball, null }, reports);

            // SnapFieldData goes through the same Enter helper, so it has a trigger zone's
            // OnTriggerEnter; the snapped signal keeps the ball as its current value.
            Enter(restored["Snap field"].GetComponent<SnapFieldData>(), ballCollider);
            Assert.Same(ball, SavedLocation.Restored(snapped).Value);
        }

        /// <summary>
        /// The ball and the grabbable poster both report their grab and a null release, and both
        /// fly back to their start after the delay and flight time.
        /// </summary>
        [Fact]
        public void GrabbedObjectReportsItsGrabFollowsGravityAndFliesBack()
        {
            var location = new SavedLocation(m_TempFolder);
            var model = location.AddAsset(AssetTypes.Model3d, Model("ball.glb"));
            var green = location.AddAsset(AssetTypes.Material, MaterialFile("green.wbm", Color.green));
            var grabbed = location.AddSignal(new ObjectSignal("Grabbed", true));
            var gravity = location.AddSignal(new BoolSignal("Gravity", true));
            var start = new Vector3(0f, 1f, 2f);
            var visual = location.Place("Ball", start).AddComponent<VisualObjectData>();
            visual.SetGuid(model);
            visual.ChangeObjectType(VisualObjectTypes.Grabbable);
            visual.ChangeMaterial(green);
            // A delay of 0.1 s and a flight of 0.2 s mean the ball is still at the drop point
            // after 0.06 s and home well within the 1 s limit.
            visual.SetFlyBack(true);
            visual.ChangeFlyBackDelay(0.1f);
            visual.ChangeFlyBackTime(0.2f);
            visual.OnGrabSignalConnector.AddOutgoing(grabbed.Id);
            visual.HasGravitySignalConnector.AddIncoming(gravity.Id);
            var posterStart = new Vector3(0f, 2f, 2f);
            var screen = location.Place("Poster", posterStart).AddComponent<ImageScreenData>(); // a grabbable image screen
            screen.SetImage(location.AddAsset(AssetTypes.Image, TestFiles.Png(m_TempFolder, "poster.png", 4, 2, Color.red)));
            screen.ChangeScreenDataType(ScreenDataTypes.Grabbable);
            screen.SetFlyBack(true);
            screen.ChangeFlyBackDelay(0.1f);
            screen.ChangeFlyBackTime(0.2f);
            screen.OnGrabSignalConnector.AddOutgoing(grabbed.Id);

            var restored = location.Restore();
            var ball = restored["Ball"];

            var restoredVisual = ball.GetComponent<VisualObjectData>();
            // "A" is one of the model's three triangles, which the player lifts to the ball's
            // root, so the material can be checked on a single mesh.
            var part = ball.transform.Find("A").GetComponent<MeshRenderer>();
            Assert.Equal(Color.green, part.sharedMaterial.color);
            // A random Guid names no loaded material, so ChangeMaterial returns false and leaves
            // the green colour in place.
            Assert.False(restoredVisual.ChangeMaterial(Guid.NewGuid())); // a material that is not loaded changes nothing
            Assert.Equal(Color.green, part.sharedMaterial.color);
            Assert.True(restoredVisual.ChangeMaterial(green));

            var body = ball.GetComponent<Rigidbody>();
            var grab = ball.GetComponent<XRGrabInteractable>();
            Assert.True(body.useGravity);
            // A grabbable object is expected to be on layer 28.
            Assert.Equal(28, ball.layer);
            var grabs = Record(SavedLocation.Restored(grabbed));
            grab.StandInSelectEnter();
            Assert.Same(ball.GetComponent<ObjectIdentifierData>(), Assert.Single(grabs));
            // Gravity is switched off through the incoming signal while the ball is held, and it
            // must stay off after release.
            SavedLocation.Restored(gravity).ChangeValue(false);
            Assert.False(body.useGravity);
            Assert.False(restoredVisual.HasGravity);
            var dropped = new Vector3(3f, 1f, 0f);
            ball.transform.position = dropped; // carried away by the hand
            // Release sends null on the grab signal and must leave the body non-kinematic without
            // turning gravity back on.
            grab.StandInSelectExit();
            Assert.Null(grabs.Last());
            Assert.False(body.isKinematic);
            Assert.False(body.useGravity);

            FrameLoop.Run(0.06f); // still waiting for the fly-back delay
            Assert.Equal(dropped, ball.transform.position);
            // RunUntil runs frames until the ball sits exactly at its start, failing after 1 s.
            Assert.True(FrameLoop.RunUntil(() => ball.transform.position == start, 1f));
            // One more frame after arrival, the body must be dynamic again and every collider
            // enabled.
            FrameLoop.Step();
            Assert.False(body.isKinematic);
            Assert.All(ball.GetComponentsInChildren<Collider>(), collider => Assert.True(collider.enabled));

            // The poster shares the "Grabbed" signal, so its grab replaces the ball's as the last
            // entry.
            var poster = restored["Poster"];
            poster.GetComponent<XRGrabInteractable>().StandInSelectEnter();
            Assert.Same(poster.GetComponent<ObjectIdentifierData>(), grabs.Last());
            poster.transform.position = dropped;
            poster.GetComponent<XRGrabInteractable>().StandInSelectExit();
            Assert.Null(grabs.Last());
            Assert.True(FrameLoop.RunUntil(() => poster.transform.position == posterStart, 1f));
        }

        /// <summary>
        /// A saved transform, a parent link between two objects, and exposed model parts with
        /// stable ids all survive a restore, and a logic tree can address a part by its id.
        /// </summary>
        [Fact]
        public void TransformsParentsAndExposedChildrenAreRestoredWithTheirIds()
        {
            var location = new SavedLocation(m_TempFolder);
            var model = location.AddAsset(AssetTypes.Model3d, Model("robot.glb"));
            var show = location.AddSignal(new BoolSignal("Show C", true));
            var robot = location.Place("Robot", new Vector3(1f, 2f, 3f));
            robot.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
            robot.transform.localScale = new Vector3(2f, 2f, 2f);
            foreach (string part in new[] { "A", "B", "C" }) // the model's parts, as the editor shows them
                new GameObject(part).transform.SetParent(robot.transform, false);
            robot.AddComponent<VisualObjectData>().SetGuid(model);
            // Each index path leads from the model root through its first child to part 0, 1 or 2,
            // so ids[0], ids[1] and ids[2] belong to A, B and C in that order.
            robot.GetComponent<VisualObjectData>().SetExposedChildrenIndexPaths(new List<int[]> { new[] { 0, 0 }, new[] { 0, 1 }, new[] { 0, 2 } });
            var identifier = robot.GetComponent<ObjectIdentifierData>();
            // The ids are copied before A is removed, so ids[2] still names C.
            var ids = identifier.ExposedChildGuids.ToList();
            robot.transform.Find("C").GetComponent<VisibilityData>().ChangeVisibility(false);
            identifier.RemoveExposedChildPath(new List<int> { 0 }); // the inspector hides A again
            var lamp = location.Place("Lamp", new Vector3(1f, 3f, 3f));
            lamp.transform.localScale = new Vector3(3f, 3f, 3f);
            // The lamp is parented while its world scale is 3 and the robot's is 2, so its local
            // scale must become 1.5 to keep its size.
            lamp.GetComponent<ObjectIdentifierData>().SetParent(identifier);
            var logic = new LogicFile(); // when "Show C" changes, the Scene Object node of C sets its visibility
            // The setter node is bound to C's id, not to a GameObject, so it works only if the
            // restored C takes back that id.
            var setC = new GameObjectNode(logic.Tree, Guid.NewGuid(), Guid.Parse(ids[2]), NodeBase.VarMode.setter);
            logic.Tree.AddNode(setC);
            // CompileIO comes before AddSignalNode and Connect, as they work on the node's
            // compiled ports.
            logic.Tree.CompileIO();
            var whenShown = logic.AddSignalNode<BoolSignalEventNode>(show.Id);
            LogicFile.Connect(whenShown, 0, setC, 0);
            // The event node's outputs 0 and 2 go to the setter's inputs 0 and 7; the test only
            // checks the result, that C becomes visible when "Show C" turns true.
            LogicFile.Connect(whenShown, 2, setC, 7);

            // The logic is saved to a .wbl file and restored along with the location, so the
            // node's target is resolved after loading.
            var restored = location.Restore(logic.Save(Path.Combine(m_TempFolder, "logic.wbl")));

            var restoredRobot = restored["Robot"].transform;
            Assert.Equal(new Vector3(1f, 2f, 3f), restoredRobot.position);
            Assert.True(Quaternion.Angle(Quaternion.Euler(0f, 90f, 0f), restoredRobot.rotation) < 0.01f);
            Assert.Equal(new Vector3(2f, 2f, 2f), restoredRobot.localScale);
            Assert.Same(restoredRobot, restored["Lamp"].transform.parent);
            Assert.Equal(new Vector3(1f, 3f, 3f), restored["Lamp"].transform.position);
            // Local scale is compared within 1e-4 rather than exactly, since it comes from
            // dividing by the parent's scale.
            Assert.True(Vector3.Distance(new Vector3(1.5f, 1.5f, 1.5f), restored["Lamp"].transform.localScale) < 1e-4f); // world scale 3 kept

            // A was removed from the exposed children, so it comes back without an identifier.
            Assert.Null(restoredRobot.Find("A").GetComponent<ObjectIdentifierData>());
            foreach (var (part, id, visible) in new[] { ("B", ids[1], true), ("C", ids[2], false) })
            {
                var child = restored[part].GetComponent<ObjectIdentifierData>();
                Assert.Same(restoredRobot, child.transform.parent);
                Assert.Equal(id, child.GuidString);
                // The id must also be registered with ObjectManager, since that lookup is how
                // nodes and signals find the part.
                Assert.Same(child, ObjectManager.Instance.GetObjectIdentifierData(id));
                Assert.True(child.IsExposedChild);
                Assert.Equal(identifier.GuidString, child.ParentGuidAsString);
                Assert.Equal(visible, child.GetComponent<VisibilityData>().IsVisible);
                // C was hidden before saving, so it must come back both marked invisible and
                // inactive.
                Assert.Equal(visible, child.gameObject.activeSelf);
                Assert.NotNull(child.GetComponent<TransformData>());
            }
            SavedLocation.Restored(show).ChangeValue(true);
            Assert.True(restored["C"].activeSelf);
            Assert.True(restored["C"].GetComponent<VisibilityData>().IsVisible);
        }

        // ---- helpers ----

        /// <summary>
        /// A location object with a component that renames its GameObject ("ButtonParent", "Slider", "Knob"): the
        /// ObjectIdentifierData comes after it, so that the restored object takes back its saved name.
        /// </summary>
        private static T Place<T>(SavedLocation location, string name, Vector3 position) where T : DataComponentBase
        {
            // The position is set before the components are added, so they start from the placed
            // transform.
            var placed = new GameObject(name);
            placed.transform.position = position;
            var component = placed.AddComponent<T>();
            // The identifier is added after T because T renames the GameObject; ChangeName then
            // saves the test's own name, which Restore uses to look the object up.
            placed.AddComponent<ObjectIdentifierData>().ChangeName(name);
            placed.AddComponent<TransformData>();
            return component;
        }

        /// <summary>The values a restored signal takes from now on.</summary>
        private static List<T> Record<T>(GenericSignal<T> signal)
        {
            // Only changes after subscription are recorded, so the signal's value at that moment
            // is not in the list.
            var values = new List<T>();
            signal.OnValueChanged += (oldValue, newValue) => values.Add(newValue);
            return values;
        }

        /// <summary>
        /// A finger enters the button from the front and reaches its bottom, with the trigger messages the physics engine
        /// would send; returns the finger leaving the button.
        /// </summary>
        private static Action Press(GameObject button)
        {
            // ButtonPhysics may sit on a child of the button, so the finger is placed in that
            // child's local space.
            var physics = button.GetComponentInChildren<ButtonPhysics>();
            var finger = new GameObject("Finger").AddComponent<SphereCollider>();
            // The finger starts 3 units in front of the button along its local z, then moves to z
            // = 1 for the stay message, where the button counts as fully pushed.
            finger.transform.position = physics.transform.TransformPoint(new Vector3(0f, 0f, -3f));
            Send(physics, "OnTriggerEnter", finger);
            finger.transform.position = physics.transform.TransformPoint(Vector3.forward); // the bottom plane
            Send(physics, "OnTriggerStay", finger);
            return () => Send(physics, "OnTriggerExit", finger);
        }

        /// <summary>
        /// A press released at once, with no frames run in between.
        /// </summary>
        private static void Tap(GameObject button) => Press(button)();

        private static void Enter(TriggerZoneData zone, Collider other) => Send(zone, "OnTriggerEnter", other);

        private static void Send(Component receiver, string message, Collider other)
        {
            // Unity's trigger messages are usually private, so the lookup includes non-public
            // methods and calls the one with a single Collider argument.
            receiver.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                .Invoke(receiver, new object[] { other });
        }

        /// <summary>A binary glTF whose root "Body" holds three triangles "A", "B" and "C" (the player lifts them to the object's root).</summary>
        private string Model(string name)
        {
            // The test triangle file is read as a binary glTF: the JSON chunk length is the int at
            // byte 12, and the JSON starts at byte 20, after the 12-byte header and the 8-byte
            // chunk header.
            byte[] triangle = File.ReadAllBytes(TestFiles.Glb(m_TempFolder, name));
            int jsonLength = BitConverter.ToInt32(triangle, 12);
            // TrimEnd removes the old space padding before the single "Triangle" node is replaced
            // by a "Body" node whose children are three nodes named A, B and C, all on mesh 0.
            string json = Encoding.ASCII.GetString(triangle, 20, jsonLength).TrimEnd().Replace("{\"mesh\":0,\"name\":\"Triangle\"}",
                "{\"name\":\"Body\",\"children\":[1,2,3]},{\"mesh\":0,\"name\":\"A\"},{\"mesh\":0,\"name\":\"B\"},{\"mesh\":0,\"name\":\"C\"}");
            // The JSON chunk must be a multiple of 4 bytes long; for example 401 characters become
            // (401 + 3) / 4 * 4 = 404, padded with spaces.
            json = json.PadRight((json.Length + 3) / 4 * 4);
            // Everything after the old JSON is kept unchanged, including the binary chunk's own
            // 8-byte header.
            byte[] binaryChunk = triangle.Skip(20 + jsonLength).ToArray();
            var glb = new List<byte>();
            // The new file header (magic, version 2, total length) and JSON chunk header (length,
            // type) are written anew; the total is 20 header bytes plus the padded JSON plus the
            // kept tail.
            foreach (int word in new[] { 0x46546C67, 2, 20 + json.Length + binaryChunk.Length, json.Length, 0x4E4F534A })
                glb.AddRange(BitConverter.GetBytes(word));
            glb.AddRange(Encoding.ASCII.GetBytes(json));
            glb.AddRange(binaryChunk);
            string path = Path.Combine(m_TempFolder, name);
            File.WriteAllBytes(path, glb.ToArray());
            return path;
        }

        /// <summary>A material asset file (.wbm) as the editor writes one.</summary>
        private string MaterialFile(string name, Color color)
        {
            // The material uses the URP Lit shader with the given colour and an opaque surface
            // type.
            var material = new WBMaterial(new Material(Shader.Find("Universal Render Pipeline/Lit")) { color = color }, MaterialHelper.SurfaceType.Opaque);
            string path = Path.Combine(m_TempFolder, name);
            // The JSON is made with the project's own serializer settings and run through
            // AssetFileHelper.EncodeString, so the loader reads it like an editor-written file.
            File.WriteAllBytes(path, AssetFileHelper.EncodeString(JsonConvert.SerializeObject(material, JsonSerializationHelper.CreateJsonSerializerSettings())));
            return path;
        }
    }
}
