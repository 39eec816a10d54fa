/*
 * Defines a graph node with two Vector3 inputs, a and b, and one Vector3 output whose value is a +
 * b, a − b or the cross product a × b, chosen by a dropdown. Both constructors create the
 * dropdown: a new node starts at "+", and a loaded node reads its operation from the file's string
 * table. MakeIO binds the inputs by index and registers Calc as the output's value function. Calc
 * reads both inputs and tests the operation string in order, so anything other than + or - gives
 * the cross product.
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
    /// Calculates the math operations +, -, X
    /// Valid inputs are Vector3.
    /// </summary>
    
    public class MathOperationsV3V3Node : NodeBase, INodeBase
    {
        /// <summary>
        /// The two entries become Inputs[0] and Inputs[1] in MakeIO, in this order; their order
        /// matters for "-" and "X", which are not symmetric.
        /// </summary>
        private static List<NodeFactory.VarType> m_InputTypes = new List<NodeFactory.VarType> { NodeFactory.VarType.Vector3, NodeFactory.VarType.Vector3 };
        private static List<NodeFactory.VarType> m_OutputTypes = new List<NodeFactory.VarType> { NodeFactory.VarType.Vector3 };

        #region Variables

        public static string NODE_GUID { get { return "56b22f10-c34f-43c6-be58-452dd9315592"; } }
        public static string NODE_CLASS_NAME { get { return "(x,y,z)\u2014(x,y,z)"; } }
        public override Guid NodeClassGuid { get { return Guid.Parse(NODE_GUID); } }
        public override string NodeClassName { get { return NODE_CLASS_NAME; } }
        public static List<NodeFactory.VarType> InputTypes { get { return m_InputTypes; } }
        public static List<NodeFactory.VarType> OutputTypes { get { return m_OutputTypes; } }

        #endregion

        private IO.InputBase m_AVector;
        private IO.InputBase m_BVector;
        
        private IO.Vector3Output m_ResultOutput;

        private NodeOperationDropdown m_OperationHandler;
        /// <summary>
        /// Calc checks only "+" and "-" by name, so "X" and any unlisted string both give the cross
        /// product.
        /// </summary>
        private static List<string> m_OperationList = new List<string> { "+", "-", "X" };


        public MathOperationsV3V3Node(NodeTree nodeTree, Guid nodeInstanceGuid)
                : base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes, NodeBase.VarMode.notAVariable)
        {
            m_OperationHandler = new NodeOperationDropdown("+", "a", "b", m_OperationList);
        }

        public MathOperationsV3V3Node(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry)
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

            // The as cast relies on the base having built Outputs[0] as a Vector3Output; otherwise
            // the next line throws.
            m_ResultOutput = Outputs[0] as IO.Vector3Output;
            m_ResultOutput.DisplayName = "result";
            m_ResultOutput.SetGetValueFunc(Calc);
        }

        private Vector3 Calc()
        {
            Vector3 valueA = m_AVector.GetVector3();
            Vector3 valueB = m_BVector.GetVector3();

            if(m_OperationHandler.Operation == "+")
            {
                return valueA + valueB;
            }
            // Strings that pass both tests reach the cross product: a = (1, 0, 0) and b = (0, 1,
            // 0) give (0, 0, 1), and swapping a and b gives (0, 0, -1).
            if(m_OperationHandler.Operation == "-")
            {
                return valueA - valueB;
            }

            // x
            return Vector3.Cross(valueA, valueB);
        }

    }
}
