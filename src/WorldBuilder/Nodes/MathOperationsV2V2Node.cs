/*
 * Defines a graph node with two Vector2 inputs, a and b, and one Vector2 output whose value is a +
 * b or a − b, chosen by a dropdown. Both constructors create the dropdown: a new node starts at
 * "+", and a node loaded from a file reads its operation from the file's string table. MakeIO
 * binds the inputs by index and registers Calc as the output's value function. Calc reads both
 * inputs and applies the operation component by component.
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
    /// Calculates the math operations +, -
    /// Valid inputs are Vector2.
    /// </summary>
    
    public class MathOperationsV2V2Node : NodeBase, INodeBase
    {
        /// <summary>
        /// The two entries become Inputs[0] and Inputs[1] in MakeIO, in this order, so swapping
        /// them here would change which input is a and which is b.
        /// </summary>
        private static List<NodeFactory.VarType> m_InputTypes = new List<NodeFactory.VarType> { NodeFactory.VarType.Vector2, NodeFactory.VarType.Vector2 };
        private static List<NodeFactory.VarType> m_OutputTypes = new List<NodeFactory.VarType> { NodeFactory.VarType.Vector2 };

        #region Variables

        public static string NODE_GUID { get { return "189a0e86-fd4e-44e1-91f9-d23d34e4eb21"; } }
        public static string NODE_CLASS_NAME { get { return "(x,y)\u2014(x,y)"; } }
        public override Guid NodeClassGuid { get { return Guid.Parse(NODE_GUID); } }
        public override string NodeClassName { get { return NODE_CLASS_NAME; } }
        public static List<NodeFactory.VarType> InputTypes { get { return m_InputTypes; } }
        public static List<NodeFactory.VarType> OutputTypes { get { return m_OutputTypes; } }

        #endregion

        private IO.InputBase m_AVector;
        private IO.InputBase m_BVector;
        
        private IO.Vector2Output m_ResultOutput;

        private NodeOperationDropdown m_OperationHandler;
        /// <summary>
        /// Calc tests only for "+", so any other string, listed or not, subtracts.
        /// </summary>
        private static List<string> m_OperationList = new List<string> { "+", "-" };


        public MathOperationsV2V2Node(NodeTree nodeTree, Guid nodeInstanceGuid)
                : base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes, NodeBase.VarMode.notAVariable)
        {
            m_OperationHandler = new NodeOperationDropdown("+", "a", "b", m_OperationList);
        }

        public MathOperationsV2V2Node(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry)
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

            // The as cast relies on the base having built Outputs[0] as a Vector2Output from
            // m_OutputTypes; otherwise the next line throws.
            m_ResultOutput = Outputs[0] as IO.Vector2Output;
            m_ResultOutput.DisplayName = "result";
            m_ResultOutput.SetGetValueFunc(Calc);
        }

        private Vector2 Calc()
        {
            Vector2 valueA = m_AVector.GetVector2();
            Vector2 valueB = m_BVector.GetVector2();

            // Example: a = (1, 2) and b = (3, 5) give (4, 7) for "+" and (-2, -3) for every other
            // string.
            if(m_OperationHandler.Operation == "+")
            {
                return valueA + valueB;
            }

            // -
            return valueA - valueB;
        }

    }
}
