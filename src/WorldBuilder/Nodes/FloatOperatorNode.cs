/*
 * Defines a graph node that applies a user-chosen arithmetic operator to two Float inputs and
 * outputs the Float result. The chosen operator lives in a NodeOperationDropdown built by either
 * constructor, from "+" for a new node or from the file's string table for a loaded one. MakeIO
 * binds the ports and registers Calc, which reads the dropdown's current Operation on every
 * evaluation. A change of operator therefore affects later results without rebuilding the node.
 */
using System.Collections.Generic;
using UnityEngine;
using Worldbuilder.Nodes;
using Worldbuilder.Nodes.FileIO;
using WorldBuilder.Nodes.Utils;
using UnityEngine.UIElements;

namespace WorldBuilder.Nodes {
    /// <summary>
    /// result = a ? b
    /// default = a + b
    /// ?: operator, +, -, *, /, %
    /// </summary>
    public class FloatOperatorNode : NodeBase, INodeBase {

        /// <summary>
        /// Index 0 becomes "x" and index 1 becomes "y" in MakeIO. The list is shared by every
        /// instance.
        /// </summary>
        static readonly List<NodeFactory.VarType> m_InputTypes = new List<NodeFactory.VarType>() {NodeFactory.VarType.Float, NodeFactory.VarType.Float };
        static readonly List<NodeFactory.VarType> m_OutputTypes = new List<NodeFactory.VarType>() { NodeFactory.VarType.Float };

        WorldBuilder.Nodes.IO.InputBase m_AInput;
        WorldBuilder.Nodes.IO.InputBase m_BInput;
        WorldBuilder.Nodes.IO.FloatOutput m_ResultOutput;

        /// <summary>
        /// Holds the selected operator string; Calc reads its Operation each time, so this must be
        /// set before the output is evaluated.
        /// </summary>
        NodeOperationDropdown m_OperationHandler;

        /// <summary>
        /// These strings must match the switch cases in Calc exactly. Any string without a case
        /// makes Calc return 0.
        /// </summary>
        static readonly List<string> m_OperationList = new List<string>() { "+", "-", "*", "/", "%" };

        public static string NODE_GUID { get => "14f87779-934c-467d-ae93-2dec09ca6107"; }
        public static string NODE_CLASS_NAME { get => "x?y"; }

        public override System.Guid NodeClassGuid => System.Guid.Parse(NODE_GUID);
        public override string NodeClassName => NODE_CLASS_NAME;
        public static List<NodeFactory.VarType> InputTypes => m_InputTypes;
        public static List<NodeFactory.VarType> OutputTypes => m_OutputTypes;

        public FloatOperatorNode(NodeTree nodeTree, System.Guid nodeInstanceGuid) : base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes) { 
            // A newly placed node starts with addition; "x" and "y" match the input labels set in
            // MakeIO.
            m_OperationHandler = new NodeOperationDropdown("+", "x", "y", m_OperationList);
        }

        public FloatOperatorNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes) {
            // The entry stores the operator as an index into the file's StringList. When the index
            // equals NodeTree.INVALID_GUID, no operator was saved and "+" is used.
            string operationStr = (nodeFileEntry.ExtraDataStringId != WorldBuilder.Nodes.NodeTree.INVALID_GUID) ? nodeFile.StringList[nodeFileEntry.ExtraDataStringId] : "+";
            m_OperationHandler = new NodeOperationDropdown(operationStr, "x", "y", m_OperationList);
        }

        protected override void MakeIO(NodeFileEntry nodeFileEntry) {
            m_AInput = Inputs[0];
            m_AInput.DisplayName = "x";
            m_BInput = Inputs[1];
            m_BInput.DisplayName = "y";
            // Relies on the base creating a FloatOutput for the Float type; otherwise the cast
            // yields null and the next line throws.
            m_ResultOutput = Outputs[0] as IO.FloatOutput;
            m_ResultOutput.DisplayName = "result";
            m_ResultOutput.SetGetValueFunc(() => Calc());
        }

        /// <summary>
        /// Both inputs are read before the operator is examined, and neither connection is checked.
        /// </summary>
        float Calc() {
            float a = m_AInput.GetFloat();
            float b = m_BInput.GetFloat();
            string op = m_OperationHandler.Operation;
            // Dispatch on the stored string: with x = 7 and y = 2, "+" gives 9, "-" gives 5, "*"
            // gives 14 and "/" gives 3.5.
            switch (op) {
                case "+":
                    return a + b;
                case "-":
                    return a - b;
                case "*":
                    return a * b;
                case "/":
                    float val;
                    try {
                        val = a / b;
                    } catch {
                        val = Mathf.Infinity;
                    }
                    return val;
                case "%":
                    // Float remainder keeps the sign of the dividend: 7.5 % 2 = 1.5 and -7 % 3 =
                    // -1.
                    return a % b;
                default:
                    // Reached when Operation holds a string outside the list, for example one read
                    // from a file.
                    return 0.0f;
            }
        }
    }
}
