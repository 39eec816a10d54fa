/*
 * Defines a graph node with two Vector4 inputs, a and b, and one Vector4 output whose value is a +
 * b or a − b, chosen by a dropdown. Both constructors create the dropdown: a new node starts at
 * "+", and a loaded node reads its operation from the file's string table. MakeIO binds the inputs
 * by index and registers Calc as the output's value function. Calc reads both inputs and applies
 * the operation to all four components.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Worldbuilder.Nodes.FileIO;
using WorldBuilder.Nodes.IO;
using WorldBuilder.Nodes.Utils;

namespace WorldBuilder.Nodes
{
    /// <summary>
    /// Calculates the math operations +, -.
    /// Valid inputs are Vector4.
    /// </summary>
    
    public class MathOperationsV4V4Node : NodeBase, INodeBase
    {
        /// <summary>
        /// The two entries become Inputs[0] and Inputs[1] in MakeIO, in this order, so reordering
        /// them would swap a and b for subtraction.
        /// </summary>
        private static List<NodeFactory.VarType> m_InputTypes = new List<NodeFactory.VarType> { NodeFactory.VarType.Vector4, NodeFactory.VarType.Vector4 };
        private static List<NodeFactory.VarType> m_OutputTypes = new List<NodeFactory.VarType> { NodeFactory.VarType.Vector4 };

        #region Variables

        public static string NODE_GUID { get { return "c388539d-8ce1-4785-849e-0a836d77e999"; } }
        public static string NODE_CLASS_NAME { get { return "(x,y,z,w)\u2014(x,y,z,w)"; } }
        public override Guid NodeClassGuid { get { return Guid.Parse(NODE_GUID); } }
        public override string NodeClassName { get { return NODE_CLASS_NAME; } }
        public static List<NodeFactory.VarType> InputTypes { get { return m_InputTypes; } }
        public static List<NodeFactory.VarType> OutputTypes { get { return m_OutputTypes; } }

        #endregion

        private IO.InputBase m_AVector;
        private IO.InputBase m_BVector;
        
        private IO.Vector4Output m_ResultOutput;

        private NodeOperationDropdown m_OperationHandler;
        /// <summary>
        /// Calc tests only for "+", so any other string, listed or not, subtracts.
        /// </summary>
        private static List<string> m_OperationList = new List<string> { "+", "-" };


        public MathOperationsV4V4Node(NodeTree nodeTree, Guid nodeInstanceGuid)
                : base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes, NodeBase.VarMode.notAVariable)
        {
            m_OperationHandler = new NodeOperationDropdown("+", "a", "b", m_OperationList);
        }

        public MathOperationsV4V4Node(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry)
            : base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes, NodeBase.VarMode.notAVariable)
        {
            // A loaded node uses the string at ExtraDataStringId, and falls back to "+" when that
            // id equals INVALID_GUID.
            string operation = nodeFileEntry.ExtraDataStringId != NodeTree.INVALID_GUID ? nodeFile.StringList[nodeFileEntry.ExtraDataStringId] : "+";
            m_OperationHandler = new NodeOperationDropdown(operation, "a", "b", m_OperationList);
        }

        protected override void MakeIO(NodeFileEntry nodeFileEntry)
        {
            m_AVector = Inputs[0];
            m_AVector.DisplayName = "a";

            m_BVector = Inputs[1];
            m_BVector.DisplayName = "b";

            // The as cast relies on the base having built Outputs[0] as a Vector4Output from
            // m_OutputTypes; otherwise the next line throws.
            m_ResultOutput = Outputs[0] as IO.Vector4Output;
            m_ResultOutput.DisplayName = "result";
            m_ResultOutput.SetGetValueFunc(Calc);
        }

        private Vector4 Calc()
        {
            Vector4 valueA = m_AVector.GetVector4();
            Vector4 valueB = m_BVector.GetVector4();

            // Example: a = (1, 2, 3, 4) and b = (1, 1, 1, 1) give (2, 3, 4, 5) for "+" and (0, 1,
            // 2, 3) for every other string.
            if(m_OperationHandler.Operation == "+")
            {
                return valueA + valueB;
            }

            // -
            return valueA - valueB;
        }

    }
}
