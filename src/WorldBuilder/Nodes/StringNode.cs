/*
 * Defines a literal text node with no inputs and one String output carrying a stored string. A new
 * node starts from an empty string. A node loaded from a file takes its text from the file's
 * string list, keyed by the identity of the entry's first output. MakeIO captures that output, and
 * the file constructor then writes the starting text into it.
 */
using System;
using System.Collections.Generic;

using NodeFactory = WorldBuilder.Nodes.NodeFactory;
using WBType = WorldBuilder.Nodes.NodeFactory.VarType;
using NodeFile = Worldbuilder.Nodes.FileIO.NodeFile;
using NodeFileEntry = Worldbuilder.Nodes.FileIO.NodeFileEntry;

using WorldBuilder.Nodes.IO;

namespace WorldBuilder.Nodes
{
    public class StringNode : NodeBase, INodeBase
    {
        private string m_InitialStringValue = string.Empty;
        /// <summary>
        /// The empty input list and single String output fix the connector layout, and MakeIO
        /// expects the String output at index 0.
        /// </summary>
        private static List<NodeFactory.VarType> m_InputTypes = new List<NodeFactory.VarType>
        {
        };

        private static List<NodeFactory.VarType> m_OutputTypes = new List<NodeFactory.VarType>
        {
            NodeFactory.VarType.String
        };


        public static string NODE_GUID { get { return "d54e2397-533d-4772-9cd1-ae8339f270f1"; } }
        public static string NODE_CLASS_NAME { get { return "Text"; } }
        public override System.Guid NodeClassGuid { get { return Guid.Parse(NODE_GUID); } }
        public override string NodeClassName { get { return NODE_CLASS_NAME; } }
        public static List<NodeFactory.VarType> InputTypes { get { return m_InputTypes; } }
        public static List<NodeFactory.VarType> OutputTypes { get { return m_OutputTypes; } }

        private StringOutput m_StringOutput;

        public StringNode(NodeTree nodeTree, Guid nodeInstanceGuid)
            : base(nodeTree, nodeInstanceGuid,
                  null,           // no NodeFileEntry
                  m_InputTypes,
                  m_OutputTypes,
                  VarMode.literal)
        {
        }

        public StringNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry)
            : base(nodeTree, nodeFileEntry.Identity, nodeFileEntry,
                  m_InputTypes,
                  m_OutputTypes,
                  VarMode.literal
                  )
        {
            // With a null nodeFile the output is still assigned the empty starting string.
            if (nodeFile is not null)
            {
                // The text is looked up by the output's identity GUID, so it must have been saved
                // under that same id.
                m_InitialStringValue = nodeFile.StringList[nodeFileEntry.Outputs[0].Identity];
            }

            m_StringOutput.StringValue = m_InitialStringValue;
        }

        protected override void MakeIO(NodeFileEntry nodeFileEntry)
        {
            // Outputs[0] must be a StringOutput; otherwise the field is null and the assignment in
            // the file constructor throws.
            m_StringOutput = Outputs[0] as StringOutput;
        }
    }
}
