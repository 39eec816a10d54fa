/*
 * Defines a graph node that outputs the logical negation of its single boolean input. MakeIO names
 * the one Bool input and the one Bool output, then registers Invert as the output's value
 * function, so the result is worked out each time the output is read rather than stored.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Worldbuilder.Nodes.FileIO;

namespace WorldBuilder.Nodes
{
    public class InvertBoolNode : NodeBase
    {
        public static string NODE_GUID => "75a60f63-eba8-42bc-b852-158b995a2b47";
        public static string NODE_CLASS_NAME => "Invert Bool";
        public override Guid NodeClassGuid => Guid.Parse(NODE_GUID);
        public override string NodeClassName => NODE_CLASS_NAME;

        /// <summary>
        /// These lists are static and shared by every instance, and their order fixes the slot
        /// indices that MakeIO reads.
        /// </summary>
        private static List<NodeFactory.VarType> m_InputTypes = new() { NodeFactory.VarType.Bool };
        private static List<NodeFactory.VarType> m_OutputTypes = new() { NodeFactory.VarType.Bool };

        public static List<NodeFactory.VarType> InputTypes => m_InputTypes;
        public static List<NodeFactory.VarType> OutputTypes => m_OutputTypes;

        IO.InputBase m_ValueInput;
        IO.BoolOutput m_Result;

        public InvertBoolNode(NodeTree nodeTree, Guid nodeInstanceGuid) :
            base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes, VarMode.notAVariable)
        {
        }

        public InvertBoolNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) :
            base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes, VarMode.notAVariable)
        {
        }

        protected override void MakeIO(NodeFileEntry nodeFileEntry)
        {
            m_ValueInput = Inputs[0];
            m_ValueInput.DisplayName = "value";

            // The 'as' cast yields null if slot 0 is not a BoolOutput, and the next line would
            // then throw, so the output list must stay Bool.
            m_Result = Outputs[0] as IO.BoolOutput;
            m_Result.DisplayName = "result";
            m_Result.SetGetValueFunc(Invert);
        }

        private bool Invert()
        {
            // An unconnected input makes the node output false, not the inverse of a default, so a
            // dangling node reads as false downstream.
            if (!m_ValueInput.HasValidConnection())
                return false;

            return !m_ValueInput.GetBool();
        }
    }
}
