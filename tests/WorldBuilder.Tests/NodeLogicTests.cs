using System.IO;
using UnityEngine;
using WorldBuilder.Nodes;
using WorldBuilder.Nodes.IO;
using Xunit;

namespace WorldBuilder.Tests
{
    public class NodeLogicTests : EngineTest
    {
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
                Assert.Single(log.Lines, "hello");
                FrameLoop.Step();
                FrameLoop.Step();
                Assert.Equal(3, log.Lines.FindAll(line => line == "hello").Count);
            }
        }
    }
}
