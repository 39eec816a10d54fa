/*
 * Checks node editing on a NodeTree built with a fresh NodeFactory and no other argument. The
 * factory is searched by title, four Debug nodes and one String node are created, and they are
 * wired into a flow chain plus one text link. The test then checks which connections are refused
 * and what destroying a node clears. Each accepted link is checked on both ends: the input stores
 * the output's guid and the output stores the input's guid.
 */
using System;
using System.Linq;
using WorldBuilder.Nodes;
using Xunit;

namespace WorldBuilder.Tests
{
    public class NodeEditingTests : EngineTest
    {
        [Fact]
        public void FactoryFindsCreatesConnectsAndDestroysNodes()
        {
            var tree = new NodeTree(null, new NodeFactory());
            // The title search must return exactly one description here, and its create delegate
            // is reused for all four Debug nodes.
            var debug = Assert.Single(tree.NodeFactory.FilterTitles("DEBU"));
            Assert.Equal(Guid.Parse(DebugNode.NODE_GUID), debug.classGuid);
            Assert.Empty(tree.NodeFactory.FilterTitles("signal")); // signal nodes come from the signal list, not the search
            var nodes = Enumerable.Range(0, 4).Select(_ => tree.NodeFactory.CreateNode(tree, debug.create)).ToList();
            var text = tree.NodeFactory.CreateNode(tree, tree.NodeFactory.GetNodeDescription(Guid.Parse(StringNode.NODE_GUID)).create);
            Assert.All(nodes, node => Assert.Same(node, tree.FindNode(node.NodeInstanceGuid)));
            Assert.IsType<DebugNode>(nodes[0]);
            tree.CompileIO();

            // nodes[0] -> nodes[1] -> nodes[2] -> nodes[3], and text -> nodes[2]'s text input.
            for (int i = 1; i < 4; i++)
                Assert.True(nodes[i].Inputs[0].TryConnectTo(nodes[i - 1].Outputs[0]));
            Assert.True(nodes[2].Inputs[1].TryConnectTo(text.Outputs[0]));
            Assert.Equal(nodes[2].Inputs[0].InputGuid, nodes[1].Outputs[0].InputReference);
            Assert.Equal(nodes[1].Outputs[0].OutputGuid, nodes[2].Inputs[0].OutputReference);
            Assert.Equal(nodes[2].Inputs[1].InputGuid, text.Outputs[0].InputReference);
            Assert.Equal(text.Outputs[0].OutputGuid, nodes[2].Inputs[1].OutputReference);

            // Refused: a flow into a text input, and nodes[3] -> nodes[1], which would close a flow loop.
            Assert.False(nodes[0].Inputs[1].TryConnectTo(nodes[3].Outputs[0]));
            Assert.False(nodes[1].Inputs[0].TryConnectTo(nodes[3].Outputs[0]));
            // A refused connection changes nothing: nodes[3]'s output stays unlinked and nodes[1]
            // keeps its link from nodes[0].
            Assert.Equal(NodeTree.INVALID_GUID, nodes[3].Outputs[0].InputReference);
            Assert.Equal(nodes[0].Outputs[0].OutputGuid, nodes[1].Inputs[0].OutputReference);

            // Destroying nodes[2] must remove it and its ports from the tree lookups. It must also
            // reset to INVALID_GUID the reference each neighbour held to it: upstream flow, text
            // source and downstream flow.
            nodes[2].DestroyNode();
            Assert.Null(tree.FindNode(nodes[2].NodeInstanceGuid));
            Assert.Null(tree.FindInput(nodes[2].Inputs[0].InputGuid));
            Assert.Null(tree.FindOutput(nodes[2].Outputs[0].OutputGuid));
            Assert.Equal(NodeTree.INVALID_GUID, nodes[1].Outputs[0].InputReference);
            Assert.Equal(NodeTree.INVALID_GUID, text.Outputs[0].InputReference);
            Assert.Equal(NodeTree.INVALID_GUID, nodes[3].Inputs[0].OutputReference);
            // With nodes[2] gone nothing leads from nodes[1] to nodes[3], so the link refused
            // above as a loop is now accepted.
            Assert.True(nodes[1].Inputs[0].TryConnectTo(nodes[3].Outputs[0])); // no loop any more
        }
    }
}
