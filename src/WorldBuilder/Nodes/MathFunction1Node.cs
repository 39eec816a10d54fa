/*
 * Defines a graph node that applies one chosen single-argument float function to its input x and
 * offers the result on one float output. Both constructors create the operation dropdown: a new
 * node starts at "deg sin", and a node loaded from a file reads its operation from the file's
 * string table. MakeIO binds the single input and output and registers Calc as the output's value
 * function. Calc reads x, picks a case by the dropdown's current string, and returns 0 for unknown
 * strings or thrown exceptions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Worldbuilder.Nodes.FileIO;
using WorldBuilder.Nodes.Utils;

namespace WorldBuilder.Nodes
{
    /// <summary>
    /// Calculates f(x).
    /// Valid inputs are float.
    /// </summary>
    
    public class MathFunction1Node : NodeBase, INodeBase
    {
        /// <summary>
        /// The type lists are static and shared by every instance; they go to the base constructor,
        /// and their order fixes the indexes MakeIO reads from Inputs and Outputs.
        /// </summary>
        private static List<NodeFactory.VarType> m_InputTypes = new List<NodeFactory.VarType> { NodeFactory.VarType.Float };
        private static List<NodeFactory.VarType> m_OutputTypes = new List<NodeFactory.VarType> { NodeFactory.VarType.Float };

        #region Variables

        public static string NODE_GUID { get { return "af2d9796-e005-485d-b410-06c7db434f09"; } }
        public static string NODE_CLASS_NAME { get { return "f(x)"; } }
        public override Guid NodeClassGuid { get { return Guid.Parse(NODE_GUID); } }
        public override string NodeClassName { get { return NODE_CLASS_NAME; } }
        public static List<NodeFactory.VarType> InputTypes { get { return m_InputTypes; } }
        public static List<NodeFactory.VarType> OutputTypes { get { return m_OutputTypes; } }

        #endregion

        private IO.InputBase m_AInput;
        private IO.FloatOutput m_FloatOutput;

        private NodeOperationDropdown m_OperationHandler;
        /// <summary>
        /// Each entry must equal a case label in Calc character for character, because an entry
        /// without a matching case makes Calc return 0; all eighteen current entries have a case.
        /// </summary>
        private static List<string> m_OperationList = new List<string> { "rad sin", "rad cos", "rad tan", "rad asin", "rad acos", "rad atan",
                                                                         "deg sin", "deg cos", "deg tan", "deg asin", "deg acos", "deg atan",
                                                                         "deg to rad", "rad to deg", "log10", "ln", "* PI", "Abs" };


        public MathFunction1Node(NodeTree nodeTree, Guid nodeInstanceGuid)
                : base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes, NodeBase.VarMode.notAVariable)
        {
            m_OperationHandler = new NodeOperationDropdown("deg sin", null, "x", m_OperationList);
        }

        public MathFunction1Node(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry)
            : base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes, NodeBase.VarMode.notAVariable)
        {
            // A loaded node takes its operation from nodeFile.StringList at ExtraDataStringId, and
            // falls back to "deg sin" when that id equals INVALID_GUID.
            string operation = nodeFileEntry.ExtraDataStringId != NodeTree.INVALID_GUID ? nodeFile.StringList[nodeFileEntry.ExtraDataStringId] : "deg sin";
            m_OperationHandler = new NodeOperationDropdown(operation, null, "x", m_OperationList);
        }

        protected override void MakeIO(NodeFileEntry nodeFileEntry)
        {
            m_AInput = Inputs[0];
            m_AInput.DisplayName = "x";

            // The as cast relies on the base having built Outputs[0] as a FloatOutput from
            // m_OutputTypes; otherwise the next line throws. This class keeps no cached result,
            // because the output's value comes from Calc, which reads the input whenever it runs.
            m_FloatOutput = Outputs[0] as IO.FloatOutput;
            m_FloatOutput.DisplayName = "result";
            m_FloatOutput.SetGetValueFunc(Calc);
        }

        private float Calc()
        {
            // The input is read before the try block, so an exception from GetFloat is not caught
            // here.
            float valueA = m_AInput.GetFloat();

            try
            {
                switch (m_OperationHandler.Operation)
                {
                    case "rad sin":
                        return Mathf.Sin(valueA);
                    case "rad cos":
                        return Mathf.Cos(valueA);
                    case "rad tan":
                        return Mathf.Tan(valueA);

                    case "rad asin":
                        return Mathf.Asin(valueA);
                    case "rad acos":
                        return Mathf.Acos(valueA);
                    case "rad atan":
                        return Mathf.Atan(valueA);

                    // The degree variants convert the argument to radians first: 30 becomes about
                    // 0.5236, and Sin then returns 0.5.
                    case "deg sin":
                        return Mathf.Sin(Mathf.Deg2Rad * valueA);
                    case "deg cos":
                        return Mathf.Cos(Mathf.Deg2Rad * valueA);
                    case "deg tan":
                        return Mathf.Tan(Mathf.Deg2Rad * valueA);

                    // The inverse degree variants convert the result instead: Asin(0.5) is about
                    // 0.5236 radians, and times Rad2Deg that gives 30. Inputs outside -1 to 1
                    // return NaN, as System.Math does, rather than throwing.
                    case "deg asin":
                        return Mathf.Rad2Deg * Mathf.Asin(valueA);
                    case "deg acos":
                        return Mathf.Rad2Deg * Mathf.Acos(valueA);
                    case "deg atan":
                        return Mathf.Rad2Deg * Mathf.Atan(valueA);

                    case "deg to rad":
                        return Mathf.Deg2Rad * valueA;
                    case "rad to deg":
                        return Mathf.Rad2Deg * valueA;

                    // Both logarithms return negative infinity for 0 and NaN for negative input,
                    // so these cases hand back those values and do not reach the catch.
                    case "log10":
                        return Mathf.Log10(valueA);
                    case "ln":
                        return Mathf.Log(valueA);
                    case "* PI":
                        return Mathf.PI * valueA;
                    case "Abs":
                        return Mathf.Abs(valueA);

                    // Any operation string without a case falls through to the 0 return below.
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                // An exception is only logged by its message, and Calc then also returns 0.
                Debug.LogError(ex.Message);
            }

            return 0.0f;
        }

    }
}
