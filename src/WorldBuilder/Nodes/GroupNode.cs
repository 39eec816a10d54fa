/*
 * Represents a group of nodes as one node that has no connectors of its own. It holds a PatchSet
 * recording the connections routed through the group's input and output nodes, with connector
 * names and node positions. A new group takes the tree's current group as its parent. A loaded
 * group rebuilds its PatchSet from JSON kept in the file's string list. Destroying the group also
 * destroys every node in the tree whose GroupGuid is this group's instance GUID.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Worldbuilder.Nodes.FileIO;

namespace WorldBuilder.Nodes
{
    public class GroupNode : NodeBase
    {
        public static string NODE_GUID => "049fa8eb-977f-4908-96b3-93f9a3b1ac7d";
        public static string NODE_CLASS_NAME => "Group";

        /// <summary>
        /// One rerouted connection: the two endpoint GUIDs, the group connector it passes through
        /// and its value type. Public fields and a plain constructor let JsonConvert write and read
        /// it.
        /// </summary>
        [Serializable]
        public class PatchElement
        {
            public Guid From;
            public Guid To;
            public Guid GroupConnectorGuid;
            public NodeFactory.VarType Type;

            public PatchElement(Guid from, Guid to, Guid groupConnectorGuid, NodeFactory.VarType type)
            {
                From = from;
                To = to;
                GroupConnectorGuid = groupConnectorGuid;
                Type = type;
            }
        }
        /// <summary>
        /// The group's saved payload, serialized to JSON and stored in the node file's string list
        /// at the entry's ExtraDataStringId.
        /// </summary>
        [Serializable]
        public class PatchSet
        {
            public List<PatchElement> OutputToInputRefs = new List<PatchElement>();    // connected outputs to new input nodes
            public List<PatchElement> InputToOutputRefs = new List<PatchElement>();    // connected inputs to new output nodes
            public List<string> InputNames = new List<string>();    // Input connector names
            public List<string> OutputNames = new List<string>();   // Output connector names
            public List<UnityEngine.Vector2> InputNodePositions = new List<UnityEngine.Vector2>();    // InputGroup-NodePosition
            public List<UnityEngine.Vector2> OutputNodePositions = new List<UnityEngine.Vector2>();    // OutputGroup-NodePosition
        }

        /// <summary>
        /// Static, so one list is shared by every GroupNode; both stay empty, so the base
        /// constructor is given no input or output types.
        /// </summary>
        private static List<NodeFactory.VarType> m_InputTypes = new List<NodeFactory.VarType>();
        private static List<NodeFactory.VarType> m_OutputTypes = new List<NodeFactory.VarType>();
        private NodeTree m_NodeTree;
        private PatchSet m_PatchSet = new PatchSet();

        public GroupNode(NodeTree nodeTree, Guid nodeInstanceGuid) :
            base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes, VarMode.notAVariable)
        {
            m_NodeTree = nodeTree;
            VariableMode = VarMode.notAVariable;
            // A group created while another group is open becomes a child of that group.
            GroupGuid = nodeTree.CurrentGroupGuid;
        }

        public GroupNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry)
            : base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes, VarMode.notAVariable)
        {
            m_NodeTree = nodeTree;
            VariableMode = VarMode.notAVariable;

            // The file's string list must contain an element at ExtraDataStringId, or the indexer
            // throws.
            string json = nodeFile.StringList[nodeFileEntry.ExtraDataStringId];
            // Replaces the empty PatchSet from the field initializer with the deserialized one.
            m_PatchSet = JsonConvert.DeserializeObject<PatchSet>(json);
            Title = nodeFileEntry.Title;
        }

        public PatchSet GroupPatchSet { get => m_PatchSet; }
        public override Guid NodeClassGuid => Guid.Parse(NODE_GUID);

        public override string NodeClassName => NODE_CLASS_NAME;

        public static List<NodeFactory.VarType> InputTypes => m_InputTypes;  // no inputs

        public static List<NodeFactory.VarType> OutputTypes => m_OutputTypes;  // no outputs

        public static bool IsSearchable => true;

        public override void DestroyNode()
        {
            // delete all the child nodes
            base.DestroyNode();
            // Children are gathered first and destroyed in a second loop, because DestroyNode may
            // change NodeList, and changing a collection while enumerating it throws.
            List<NodeBase> toBeDestroyed = new List<NodeBase>();
            foreach (var item in m_NodeTree.NodeList)
            {
                if (item.Value.GroupGuid == NodeInstanceGuid)
                {
                    toBeDestroyed.Add(item.Value);
                }
            }
            foreach (var item in toBeDestroyed)
            {
                // A child that is itself a GroupNode runs this same override, so nested groups and
                // their members are removed depth-first.
                item.DestroyNode();
            }
        }
    }
}
