/*
 * Entry node with no inputs and a single flow output labeled "Start", from which a graph's flow
 * can be wired onward. Both the new-node and file-loading constructors pass its static connector
 * types to the base constructor. MakeIO only renames the output, and the class defines no run
 * action of its own.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Worldbuilder.Nodes.FileIO;
using WorldBuilder.Nodes.IO;

namespace WorldBuilder.Nodes
{
    public class StartNode : NodeBase, INodeBase
    {
        #region Node class definition

        public static string NODE_GUID { get { return "69853710-555c-4ab9-9893-916bc366bc93"; } }
        public static string NODE_CLASS_NAME { get { return "Start"; } }
        public override Guid NodeClassGuid { get { return Guid.Parse(NODE_GUID); } }
        public override string NodeClassName { get { return NODE_CLASS_NAME; } }

        private static List<NodeFactory.VarType> m_InputTypes;
        private static List<NodeFactory.VarType> m_OutputTypes;
        public static List<NodeFactory.VarType> InputTypes { get { return m_InputTypes; } }
        public static List<NodeFactory.VarType> OutputTypes { get { return m_OutputTypes; } }

        static StartNode()   // Static constructor => called once per type
        {
            // The input list is empty rather than null, so the base class gets zero input types.
            m_InputTypes = new List<NodeFactory.VarType>();
            List<NodeFactory.VarType> output = new List<NodeFactory.VarType>();
            output.Add(NodeFactory.VarType.Flow);
            m_OutputTypes = output;
        }

        #endregion Node class definition
        private OutputBase m_FlowOutput;        // Only used to display text

        public StartNode(NodeTree nodeTree, Guid nodeInstanceGuid) :
            base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes, VarMode.notAVariable)
        {
        }

        public StartNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) :
            base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes, VarMode.notAVariable)
        {
        }

        protected override void MakeIO(NodeFileEntry nodeFileEntry)
        {
            // Outputs[0] corresponds to the single Flow entry in the static output type list.
            m_FlowOutput = Outputs[0];
            m_FlowOutput.DisplayName = "Start";
        }
    }
}
