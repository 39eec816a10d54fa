/*
 * Defines a graph node that rounds one float input to the nearest integer and exposes it as an int
 * output. The static type lists set up one Float input and one Int output through the base
 * constructor. MakeIO names the ports and registers Round as the output's value function.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Worldbuilder.Nodes.FileIO;
using WorldBuilder.Nodes.IO;

namespace WorldBuilder.Nodes
{
    public class RoundNode : NodeBase
    {
        private static List<NodeFactory.VarType> m_InputTypes;
        private static List<NodeFactory.VarType> m_OutputTypes;

        private InputBase m_ValueInput;
        private IntOutput m_ResultOutput;

        public static string NODE_GUID
        { get { return "32ddd854-f024-4269-b8e8-1e06d70ba35a"; } }

        public static string NODE_CLASS_NAME
        { get { return "Round"; } }

        public override Guid NodeClassGuid
        { get { return Guid.Parse(NODE_GUID); } }

        public override string NodeClassName
        { get { return NODE_CLASS_NAME; } }
        public static List<NodeFactory.VarType> InputTypes
        { get { return m_InputTypes; } }
        public static List<NodeFactory.VarType> OutputTypes
        { get { return m_OutputTypes; } }

        /// <summary>
        /// Runs before any instance is built, so the lists are set before the constructors pass
        /// them to the base.
        /// </summary>
        static RoundNode()
        {
            m_InputTypes = new List<NodeFactory.VarType>() { NodeFactory.VarType.Float };
            m_OutputTypes = new List<NodeFactory.VarType>() { NodeFactory.VarType.Int };
        }

        public RoundNode(NodeTree nodeTree, Guid nodeInstanceGuid)
            : base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes, VarMode.notAVariable)
        {
        }

        public RoundNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry)
             : base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes, VarMode.notAVariable)
        {
        }

        protected override void MakeIO(NodeFileEntry nodeFileEntry)
        {

            m_ValueInput = Inputs[0];
            m_ValueInput.DisplayName = "Value";

            // Outputs[0] must be an IntOutput, or the cast gives null and the next line throws.
            m_ResultOutput = Outputs[0] as IntOutput;
            m_ResultOutput.DisplayName = "Rounded Value";
            m_ResultOutput.SetGetValueFunc(Round);
        }

        private int Round()
        {
            // Mathf.Round sends halves to the even neighbour. For example, 2.5 gives 2, 3.5 gives
            // 4 and -1.5 gives -2, while 2.6 gives 3. The cast then only drops the already-zero
            // fraction.
            return (int)Mathf.Round(m_ValueInput.GetFloat());
        }
    }
}
