/*
 * Defines a flow node that writes a text input to the Unity console when flow reaches it, then
 * carries on. MakeIO hooks this node's RunAction onto the first input, which is a Flow port, and
 * keeps the second input for the message. No value output is bound; the only output declared is
 * Flow.
 */
using System;
using System.Collections.Generic;
using WorldBuilder.Nodes.IO;
using Worldbuilder.Nodes.FileIO;

namespace WorldBuilder.Nodes
{
    public class DebugNode : NodeBase, INodeBase
    {
        public static string NODE_GUID { get { return "a3a75ccb-ebd1-46a7-934d-d4243280a056"; } }
        public static string NODE_CLASS_NAME { get { return "Debug"; } }

        public override Guid NodeClassGuid { get { return Guid.Parse(NODE_GUID); } }
        public override string NodeClassName { get { return NODE_CLASS_NAME; } }

        private static List<NodeFactory.VarType> m_InputTypes;
        public static List<NodeFactory.VarType> InputTypes { get { return m_InputTypes; } }

        private static List<NodeFactory.VarType> m_OutputTypes;
        public static List<NodeFactory.VarType> OutputTypes { get { return m_OutputTypes; } }

        /// <summary>
        /// Input order is fixed here: slot 0 is Flow and slot 1 is String, which MakeIO relies on.
        /// </summary>
        static DebugNode()
        {
            m_InputTypes = new List<NodeFactory.VarType>()
            {
                NodeFactory.VarType.Flow,
                NodeFactory.VarType.String,
            };

            m_OutputTypes = new List<NodeFactory.VarType>()
            {
                NodeFactory.VarType.Flow
            };
        }

        public DebugNode(NodeTree nodeTree, Guid nodeInstanceGuid)
            : base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes, VarMode.notAVariable)
        {
            // default constructor
        }

        public DebugNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry)
            : base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes, VarMode.notAVariable)
        {
            // Custom constructor
        }

        private InputBase m_StringInput;

        /// <summary>
        /// Assigns RunAction to the Flow input so that flow arriving there calls it, and stores the
        /// String input for RunAction to read later.
        /// </summary>
        protected override void MakeIO(NodeFileEntry nodeFileEntry)
        {
            // No attached I/O. Override Inputs and Outputs
            Inputs[0].RunAction = RunAction;

            m_StringInput = Inputs[1];
        }

        public void RunAction()
        {
            // The string is read when flow arrives, not when the node is built, so it reflects the
            // input as it is at that moment.
            UnityEngine.Debug.Log(m_StringInput.GetString());
            // Called after logging, so the message is written before anything Run sets going.
            Run();
        }
    }
}
