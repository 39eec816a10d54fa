/*
 * Defines a node with no inputs whose single float output is a named constant picked from a
 * dropdown. The chosen name is held by a NodeOperationDropdown, set to the first list entry for
 * new nodes or to a string stored in the node file on load, and Get switches on that name each
 * time the output is read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Worldbuilder.Nodes.FileIO;
using WorldBuilder.Nodes.Utils;

namespace WorldBuilder.Nodes
{
    public class MathConstantsNode : NodeBase
    {
        public static string NODE_GUID => "07ad7f2e-a0f3-4117-a5ff-e4848e8e7fb0";
        public static string NODE_CLASS_NAME => "Constants";
        public override Guid NodeClassGuid => Guid.Parse(NODE_GUID);
        public override string NodeClassName => NODE_CLASS_NAME;

        private static List<NodeFactory.VarType> m_InputTypes = new();
        private static List<NodeFactory.VarType> m_OutputTypes = new() { NodeFactory.VarType.Float };

        public new static List<NodeFactory.VarType> InputTypes => m_InputTypes;
        public new static List<NodeFactory.VarType> OutputTypes => m_OutputTypes;


        private IO.FloatOutput m_ResultOutput;

        private NodeOperationDropdown m_OperationHandler;
        /// <summary>
        /// These display strings double as the switch keys in Get, so editing one here without its
        /// matching case makes that choice return 0.
        /// </summary>
        private static List<string> m_OperationList = new ()
        {
            "Pi",
            "e",
            "Phi (Golden Ratio)",
            "g (Gravitational Acceleration)",
            "c (Speed of Light)"
        };
        public MathConstantsNode(NodeTree nodeTree, Guid nodeInstanceGuid) :
            base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes, VarMode.notAVariable)
        {
            m_OperationHandler = new NodeOperationDropdown(m_OperationList[0], null, null, m_OperationList);
        }

        public MathConstantsNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) :
            base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes, VarMode.notAVariable)
        {
            // A saved choice is looked up by string id in the file's string list, and an invalid
            // id falls back to "Pi", the first entry.
            string operation = nodeFileEntry.ExtraDataStringId != NodeTree.INVALID_GUID ? nodeFile.StringList[nodeFileEntry.ExtraDataStringId] : m_OperationList[0];
            m_OperationHandler = new NodeOperationDropdown(operation, null, null, m_OperationList);
        }

        protected override void MakeIO(NodeFileEntry nodeFileEntry)
        {
            m_ResultOutput = Outputs[0] as IO.FloatOutput;
            m_ResultOutput.DisplayName = "value";
            m_ResultOutput.SetGetValueFunc(Get);
        }

        private float Get()
        {
            switch(m_OperationHandler.Operation)
            {
                case "Pi":
                    return Mathf.PI;
                case "e":
                    return 2.71828182845f;
                case "Phi (Golden Ratio)":
                    return 1.618033988749f;
                case "g (Gravitational Acceleration)":
                    // Standard gravity in metres per second squared, rounded to 9.81.
                    return 9.81f;
                case "c (Speed of Light)":
                    // Metres per second; as a 32-bit float this is stored as 299792448, the
                    // nearest value the type can hold.
                    return 299792458f;
            }
            // Any name that matches no case, such as an unrecognised stored string, yields 0.
            return 0;
        }
    }
}
