/*
 * Builds logic graphs in a LogicFile, saves each one to the temp folder and runs it. The lines
 * that Debug nodes write to a LogCapture are compared with expected values. Helpers add literal
 * nodes, wire a node's inputs in order and hang Debug nodes off a flow, so most tests read as an
 * ordered list of values to log. Frames are advanced with FrameLoop.Step or FrameLoop.Run, which
 * drives flows started by Update nodes. The Run helper returns a delegate, so each call re-reads
 * the log and sees only lines after the loader's success message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Newtonsoft.Json;
using UnityEngine;
using WorldBuilder.Nodes;
using WorldBuilder.Nodes.IO;
using Xunit;

namespace WorldBuilder.Tests
{
    public class NodeLogicTests : EngineTest
    {
        /// <summary>
        /// Built in the constructor, which xUnit calls once per test, so each test fills a fresh
        /// file; every helper adds to it.
        /// </summary>
        private readonly LogicFile m_Logic;

        public NodeLogicTests()
        {
            m_Logic = new LogicFile();
        }

        [Fact]
        public void StartFlowRunsOnceAndUpdateFlowEveryFrame()
        {
            var logic = new LogicFile();
            var start = logic.Add<StartNode>();
            var update = logic.Add<UpdateNode>();
            var startDebug = logic.Add<DebugNode>();
            var updateDebug = logic.Add<DebugNode>();
            var text = logic.Add<StringNode>();
            ((StringOutput)text.Outputs[0]).StringValue = "hello";
            LogicFile.Connect(start, 0, startDebug, 0);
            LogicFile.Connect(text, 0, startDebug, 1);
            LogicFile.Connect(update, 0, updateDebug, 0);
            LogicFile.Connect(text, 0, updateDebug, 1);
            string path = logic.Save(Path.Combine(m_TempFolder, "logic.wbl"));

            using (var log = new LogCapture())
            {
                LogicFile.Run(path);
                // Assert.Single with a value requires exactly one line equal to "hello": only the
                // start flow has fired so far. The two frames below each add one more through the
                // update flow, giving 3.
                Assert.Single(log.Lines, "hello");
                FrameLoop.Step();
                FrameLoop.Step();
                Assert.Equal(3, log.Lines.FindAll(line => line == "hello").Count);
            }
        }

        [Fact]
        public void FlowNodesBranchWaitCountAndWalkTasks()
        {
            // Start: If(true) -> Branch On Text("b") -> branch "b" -> If(false) -> false flow.
            var firstIf = Node<IfNode>(null, null, Bool(true));
            LogicFile.Connect(m_Logic.Add<StartNode>(), 0, firstIf, 0);
            // The expected log has no "wrong if", so flow output 1 must not fire for true. The
            // second If below logs from the same output with false, and that line does appear.
            Log(Text("wrong if"), firstIf, 1);
            // The named branches are appended after output 0, making "a" output 1 and "b" output
            // 2. Text "b" must therefore run only output 2, with neither "default" nor "branch a"
            // logged.
            var branch = WithFlowOutputs<BranchOnTextNode>((id, name) => new BranchOnTextNode.BranchEntry { OutputGuid = id, BranchName = name }, "a", "b");
            LogicFile.Connect(firstIf, 0, branch, 0);
            LogicFile.Connect(Text("b"), 0, branch, 1);
            Log(Text("default"), branch, 0);
            Log(Text("branch a"), branch, 1);
            var secondIf = Node<IfNode>(null, null, Bool(false));
            // Log returns its Debug node, whose flow output 0 carries on into the second If.
            LogicFile.Connect(Log(Text("branch b"), branch, 2), 0, secondIf, 0);
            Log(Text("if false"), secondIf, 1);

            // Update -> Timer -> Delay(0.09 s) -"On Delay"-> Tasks: task one -> Complete Task (next),
            // task two -> Complete Task (index 0).
            var timer = m_Logic.Add<TimerNode>();
            LogicFile.Connect(m_Logic.Add<UpdateNode>(), 0, timer, 0);
            // The two nulls leave inputs 0 and 1 free, putting the 0.09 s duration on input 2;
            // input 0 is wired from the timer next.
            var delay = Node<DelayNode>(null, null, null, Float(0.09f));
            LogicFile.Connect(timer, 0, delay, 0);
            var tasks = WithFlowOutputs<TaskNode>((id, name) => new TaskNode.TaskEntry { OutputGuid = id, TaskName = name }, "one", "two");
            LogicFile.Connect(delay, 1, tasks, 0);
            // Task one's Debug node logs output 1 of the timer, then runs a Complete Task node
            // whose input 1 is the Task node, with no extra data.
            LogicFile.Connect(Log(timer, tasks, 1, 1), 0, Node<CompleteTaskNode>(null, null, tasks), 0);
            LogicFile.Connect(Log(Text("task two"), tasks, 2), 0, Node<CompleteTaskNode>("{\"NextIsChecked\":false,\"SelectedIndex\":0}", null, tasks), 0);
            // A branch with no branches yet, saved in a group, stays in its group.
            var emptyBranch = m_Logic.Add<BranchOnTextNode>();
            emptyBranch.GroupGuid = Guid.NewGuid();

            using (var log = new LogCapture())
            {
                var logged = Run(log, out var runner);
                Assert.Equal(emptyBranch.GroupGuid, runner.LocationNodeTree.FindNode(emptyBranch.NodeInstanceGuid).GroupGuid);
                Assert.Equal(new[] { "branch b", "if false" }, logged());
                // Five frames give a timer of 0.1 and seven give 0.14, so each frame adds 0.02 s
                // here.
                FrameLoop.Run(4 * Time.deltaTime); // 0.08 s: the delay has not run out
                Assert.Equal(2, logged().Count);
                FrameLoop.Step(); // from now on "On Delay" fires on every pulse; task one logs the timer
                // At 0.1 s the 0.09 s delay is over, and task one logs the timer value.
                Assert.Equal(0.1f, float.Parse(logged()[2]), 4);
                FrameLoop.Step(); // Complete Task (next) made task two current
                Assert.Equal("task two", logged()[3]);
                FrameLoop.Step(); // Complete Task (index 0) made task one current again
                // Two frames after the previous timer line: the frame between them logged "task
                // two" instead.
                Assert.Equal(0.14f, float.Parse(logged()[4]), 4);
                Assert.Equal(5, logged().Count);
            }
        }

        [Fact]
        public void ScalarMathNodesChainIntoOneResult()
        {
            // 2π through rad to deg is 360; 360 / 11 = 32.727 rounds to 33, and 33 % 7 = 5, the
            // first two expected lines.
            var twoPi = Node<FloatOperatorNode>("*", m_Logic.Add<MathConstantsNode>("Pi"), Float(2));
            var degrees = Node<MathFunction1Node>("rad to deg", twoPi);
            var rounded = Node<RoundNode>(null, Node<FloatOperatorNode>("/", degrees, Float(11))); // 32.73 -> 33
            var rest = Node<FloatOperatorNode>("%", rounded, Float(7));
            var clampedLerp = Node<LerpFloat>(null, Float(0), Float(10), Float(2));
            // The lerp gives 20, or 10 if t is clamped to 1; either way 5 <= it holds, so
            // inverting gives "False".
            var notBelow = Node<InvertBoolNode>(null, Node<CompareFloatNode>("<=", rest, clampedLerp));
            // With no extra data the function must turn 30 into 0.5.
            var degreeSine = Node<MathFunction1Node>(null, Float(30));
            var random = Node<RandomFloatNode>(null, Int(42), Float(5), Float(6));
            var dice = Node<RandomIntNode>(null, Int(7), Int(1), Int(7));
            LogChain(rounded, rest, notBelow, degreeSine, random, dice);

            using (var log = new LogCapture())
            {
                var logged = Run(log)();
                Assert.Equal(new[] { "33", "5", "False" }, logged.Take(3));
                Assert.Equal(0.5f, float.Parse(logged[3]), 5);
                // The expected values come from System.Random with the same seeds, so each node
                // must draw one value from a generator seeded by its first input.
                Assert.Equal(Mathf.Lerp(5, 6, (float)new System.Random(42).NextDouble()), float.Parse(logged[4]));
                Assert.Equal(new System.Random(7).Next(1, 7).ToString(), logged[5]);
                Assert.Equal(6, logged.Count);
            }
        }

        [Fact]
        public void VectorMathNodesMergeScaleMeasureAndSlerp()
        {
            var merged = Node<MergeVector3Node>(null, Float(3), Float(0), Float(4));
            var unit = Node<NormalizeV3Node>(null, merged);
            // (3, 0, 4) normalises to (0.6, 0, 0.8), and times 3 is (1.8, 0, 2.4); its distance to
            // (3, 0, 4) is sqrt(1.44 + 2.56) = 2.
            var tripled = Node<ScalarMultiplyV3Node>(null, Int(3), unit); // (1.8000001, 0, 2.4)
            var cross = Node<MathOperationsV3V3Node>("X", V3(1, 0, 0), V3(0, 1, 0));
            var distance = Node<DistanceBetweenV3Node>(null, merged, tripled);
            var signedAngle = Node<AngleV2Node>("Degree signed", V2(0, 2), V2(1, 0));
            // The float error in 1.8000001 must still compare as equal, giving "True".
            var nearlyEqual = Node<CompareV3Node>(null, tripled, V3(1.8f, 0, 2.4f));
            var quarterWay = Node<SlerpVector4>(null, V4(0, 0, 0, 1), V4(0, 0, 1, 0), Float(0.25f));
            var split = Node<SplitVector4Node>(null, quarterWay);
            // After the chain's last Debug node, logs output 2 of the split, the z of the slerp
            // result.
            Log(split, LogChain(unit, cross, distance, signedAngle, nearlyEqual), 0, 2);

            using (var log = new LogCapture())
            {
                var logged = Run(log)();
                Assert.Equal(new[] { "(0.60, 0.00, 0.80)", "(0.00, 0.00, 1.00)" }, logged.Take(2));
                Assert.Equal(2f, float.Parse(logged[2]), 5);
                Assert.Equal(new[] { "-90", "True" }, logged.Skip(3).Take(2));
                Assert.Equal(Mathf.Sin(Mathf.PI / 8), float.Parse(logged[5]), 5); // 1/4 of a 90 degree arc, not of the chord
                Assert.Equal(6, logged.Count);
            }
        }

        [Fact]
        public void LiteralNodesKeepTheirValuesThroughTheFile()
        {
            var color = m_Logic.Add<ColorNode>();
            ((ColorOutput)color.Outputs[0]).GetColorValue = new Color(0.1f, 0.2f, 0.3f, 0.4f);
            LogChain(Int(7), Float(2.5f), Text("words"), Bool(true), V2(1, 2), V3(1, 2, 3), V4(1, 2, 3, 4));

            using (var log = new LogCapture())
            {
                var logged = Run(log, out var runner)();
                // The float line is compared with 2.5f.ToString(), so the decimal separator
                // follows the current culture on both sides.
                Assert.Equal(new[] { "7", 2.5f.ToString(), "words", "True", "(1.00, 2.00)", "(1.00, 2.00, 3.00)", "(1.00, 2.00, 3.00, 4.00)" }, logged);
                // The colour is not logged; it is read back from the tree the runner loaded.
                var loadedColor = (ColorOutput)runner.LocationNodeTree.FindNode(color.NodeInstanceGuid).Outputs[0];
                Assert.Equal(new Color(0.1f, 0.2f, 0.3f, 0.4f), loadedColor.GetColorValue);
            }
        }

        [Fact]
        public void TextNodesCombineParseReplaceAndFormat()
        {
            // Output 1 yields the value at ".user.name", which is fed into the greeting; output 0,
            // logged later, must give back the unchanged JSON text.
            var json = Node<ParseJSonNode>(".user.name", Text("{\"user\":{\"name\":\"Ada\"}}"));
            var greeting = Node<CombineTextNode>(null, Text("Hello "));
            LogicFile.Connect(json, 1, greeting, 1);
            // "Hello " plus "Ada" is "Hello Ada"; replacing "Ada" (the extra data) with "Grace"
            // gives "Hello Grace".
            var replaced = Node<ReplaceTextNode>("Ada", greeting, Text("Grace"));
            var duration = Node<CombineTextNode>(null, Text("took "), Node<SecondsToISO8601>(null, Float(90)));
            var guid = m_Logic.Add<GUIDGeneratorNode>();
            // The GUID node is logged twice and the two results must differ, so each read yields a
            // new guid.
            LogChain(replaced, duration, json, guid, guid, m_Logic.Add<IsoDateTimeNode>());

            using (var log = new LogCapture())
            {
                var logged = Run(log)();
                Assert.Equal(new[] { "Hello Grace", "took PT1M30S", "{\"user\":{\"name\":\"Ada\"}}" }, logged.Take(3));
                Assert.True(Guid.TryParse(logged[3], out _) && Guid.TryParse(logged[4], out _));
                Assert.NotEqual(logged[3], logged[4]);
                var now = XmlConvert.ToDateTime(logged[5], XmlDateTimeSerializationMode.Local);
                // The date line must parse as an XML date-time within the last minute of local
                // time.
                Assert.InRange(now, DateTime.Now.AddMinutes(-1), DateTime.Now);
                Assert.Equal(6, logged.Count);
            }
        }

        // Adds a node and connects output 0 of each given node to its inputs in order (null leaves an input free).
        private NodeBase Node<T>(string extraData, params NodeBase[] inputs) where T : NodeBase
        {
            // Input i of the new node takes output 0 of inputs[i].
            var node = m_Logic.Add<T>(extraData);
            for (int i = 0; i < inputs.Length; i++)
                if (inputs[i] != null)
                    LogicFile.Connect(inputs[i], 0, node, i);
            return node;
        }

        // A Debug node printing value[valueOutput], run from after[flowOutput].
        private NodeBase Log(NodeBase value, NodeBase after, int flowOutput = 0, int valueOutput = 0)
        {
            var debug = m_Logic.Add<DebugNode>();
            LogicFile.Connect(after, flowOutput, debug, 0);
            LogicFile.Connect(value, valueOutput, debug, 1);
            return debug;
        }

        // Start -> one Debug node per value, in order; gives the last Debug node.
        private NodeBase LogChain(params NodeBase[] values)
        {
            NodeBase previous = m_Logic.Add<StartNode>();
            foreach (var value in values)
                previous = Log(value, previous);
            return previous;
        }

        // A node with one extra flow output per name (added as the editor's plus button does), listed in its extra data.
        private NodeBase WithFlowOutputs<T>(Func<Guid, string, object> entry, params string[] names) where T : NodeBase
        {
            // Each guid is written into the extra-data entry and reused as the guid of the
            // matching new output; this is what ties a name to an output.
            var ids = names.Select(_ => Guid.NewGuid()).ToList();
            var node = m_Logic.Add<T>(JsonConvert.SerializeObject(names.Select((name, i) => entry(ids[i], name))));
            foreach (var id in ids)
                node.Outputs.Add(new OutputBase(m_Logic.Tree, node.NodeInstanceGuid, id, "", NodeFactory.VarType.Flow, NodeBase.SYMBOL_FLOW));
            // The tree is compiled again after outputs are appended, before any of them are
            // connected.
            m_Logic.Tree.CompileIO();
            return node;
        }

        private Func<List<string>> Run(LogCapture log)
        {
            return Run(log, out _);
        }

        // Saves and runs the logic file; the result lists the lines logged after loading.
        private Func<List<string>> Run(LogCapture log, out LogicRunner runner)
        {
            runner = LogicFile.Run(m_Logic.Save(Path.Combine(m_TempFolder, "logic.wbl")));
            // SkipWhile stops at the first loader message and Skip(1) drops that line; if no such
            // line was logged, the list is empty.
            return () => log.Lines.SkipWhile(line => !line.StartsWith("successfully loaded NodeTree")).Skip(1).ToList();
        }

        private NodeBase Float(float value) => Literal<FloatNode>(output => ((FloatOutput)output).FloatValue = value);
        private NodeBase Int(int value) => Literal<IntNode>(output => ((IntOutput)output).IntValue = value);
        private NodeBase Text(string value) => Literal<StringNode>(output => ((StringOutput)output).StringValue = value);
        private NodeBase Bool(bool value) => Literal<BoolNode>(output => ((BoolOutput)output).BoolValue = value);
        private NodeBase V2(float x, float y) => Literal<Vector2Node>(output => ((Vector2Output)output).Vector2Value = new Vector2(x, y));
        private NodeBase V3(float x, float y, float z) => Literal<Vector3Node>(output => ((Vector3Output)output).Vector3Value = new Vector3(x, y, z));
        private NodeBase V4(float x, float y, float z, float w) => Literal<Vector4Node>(output => ((Vector4Output)output).Vector4Value = new Vector4(x, y, z, w));

        private NodeBase Literal<T>(Action<OutputBase> setValue) where T : NodeBase
        {
            var node = m_Logic.Add<T>();
            // Literal nodes carry their value on output 0, set here before the file is saved.
            setValue(node.Outputs[0]);
            return node;
        }
    }
}
