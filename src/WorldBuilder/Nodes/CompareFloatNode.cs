/*
 * Node that compares two float inputs, x and y, with an operator picked from a dropdown and
 * exposes the outcome as one bool output. Connector types and operator names are static and shared
 * by every instance. Each constructor builds the dropdown, defaulting to ">" unless a saved file
 * entry names another operator. MakeIO binds the output to Compare, which reads both inputs and
 * the current operator whenever the output is read.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Worldbuilder.Nodes.FileIO;
using WorldBuilder.Nodes.IO;
using UnityEngine.UIElements;
using WorldBuilder.Nodes.Utils;

namespace WorldBuilder.Nodes
{
    public class CompareFloatNode : NodeBase, INodeBase
    {
        #region Node class definition

        public static string NODE_GUID { get { return "f91e2624-745c-4ac5-bc99-3c9429bf8d1a"; } }
        public static string NODE_CLASS_NAME { get { return "Compare x ? y"; } }
        public override Guid NodeClassGuid { get { return Guid.Parse(NODE_GUID); } }
        public override string NodeClassName { get { return NODE_CLASS_NAME; } }

        private static List<NodeFactory.VarType> m_InputTypes;
        private static List<NodeFactory.VarType> m_OutputTypes;
        public static List<NodeFactory.VarType> InputTypes { get { return m_InputTypes; } }
        public static List<NodeFactory.VarType> OutputTypes { get { return m_OutputTypes; } }

        static CompareFloatNode()   // Static constructor => called once per type
        {
            List<NodeFactory.VarType> input = new List<NodeFactory.VarType>();
            input.Add(NodeFactory.VarType.Float);
            input.Add(NodeFactory.VarType.Float);
            m_InputTypes = input;
            List<NodeFactory.VarType> output = new List<NodeFactory.VarType>();
            output.Add(NodeFactory.VarType.Bool);
            m_OutputTypes = output;
            // The operator symbols are both the dropdown choices and the exact cases Compare
            // matches.
            m_ComparisonList = new List<string> { "<", ">", "<=", ">=", "==" };
        }

        #endregion Node class definition
        InputBase m_AInput;
        InputBase m_BInput;
        BoolOutput m_BoolOutput;
        NodeOperationDropdown m_OperationHandler;
        static List<string> m_ComparisonList;

        public CompareFloatNode(NodeTree nodeTree, Guid nodeInstanceGuid) :
            base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes, VarMode.notAVariable)
        {
            m_OperationHandler = new NodeOperationDropdown(">", "x", "y", m_ComparisonList);
        }

        public CompareFloatNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) :
            base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes, VarMode.notAVariable)
        {
            // A saved node restores its operator from the file's string list; an invalid id means
            // the default ">".
            string operationStr =
                (nodeFileEntry.ExtraDataStringId != NodeTree.INVALID_GUID) ?
                nodeFile.StringList[nodeFileEntry.ExtraDataStringId] :
                ">";
            m_OperationHandler = new NodeOperationDropdown(operationStr, "x", "y", m_ComparisonList);
        }

        protected override void MakeIO(NodeFileEntry nodeFileEntry)
        {
            m_AInput = Inputs[0];
            m_AInput.DisplayName = "x";
            m_BInput = Inputs[1];
            m_BInput.DisplayName = "y";
            m_BoolOutput = Outputs[0] as BoolOutput;
            m_BoolOutput.DisplayName = "result";
            m_BoolOutput.SetGetValueFunc(Compare);
        }

        public bool Compare()
        {
            // Both inputs are read before the switch, so each is evaluated on every call whatever
            // the operator.
            float ain = m_AInput.GetFloat();
            float bin = m_BInput.GetFloat();
            switch (m_OperationHandler.Operation)
            {
                case "<":  return ain < bin;
                case "<=": return ain <= bin;
                // This is exact float equality with no tolerance, so values that differ in the
                // last bit compare unequal.
                case "==": return ain == bin;
                case ">=": return ain >= bin;
                // With the default ">", x=3 and y=2 give true, while x=y=2 gives false. Any
                // comparison involving NaN is false.
                case ">":  return ain > bin;
            }
            // An operator name that matches no case yields false.
            return false;
        }
    }
}
