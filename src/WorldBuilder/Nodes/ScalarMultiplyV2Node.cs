/*
 * Defines a graph node that multiplies a 2D vector by a scalar and outputs the scaled vector. The
 * static type lists give the base constructor a Float input, a Vector2 input and a Vector2 output.
 * MakeIO names the ports, lets the scalar also take Int connections, and registers Calc as the
 * output's value function. Calc reads both inputs afresh on each call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Worldbuilder.Nodes.FileIO;
using WorldBuilder.Nodes.IO;

namespace WorldBuilder.Nodes
{
    public class ScalarMultiplyV2Node : NodeBase, INodeBase
    {
        private static List<NodeFactory.VarType> m_InputTypes;
        private static List<NodeFactory.VarType> m_OutputTypes;

        private InputBase m_ScalarFloat;
        private InputBase m_Vector2;
        private Vector2Output m_Vector2Output;

        public static string NODE_GUID
        { get { return "27e275e5-d043-4d6f-b82a-b6800bffb0a8"; } }

        public static string NODE_CLASS_NAME
        { get { return "x*(x,y)"; } }

        public override Guid NodeClassGuid
        { get { return Guid.Parse(NODE_GUID); } }

        public override string NodeClassName
        { get { return NODE_CLASS_NAME; } }

        public static List<NodeFactory.VarType> InputTypes
        { get { return m_InputTypes; } }
        public static List<NodeFactory.VarType> OutputTypes
        { get { return m_OutputTypes; } }

        static ScalarMultiplyV2Node()
        {
            // MakeIO relies on this order: index 0 is the scalar and index 1 is the vector.
            m_InputTypes = new List<NodeFactory.VarType>() { NodeFactory.VarType.Float, NodeFactory.VarType.Vector2 };
            m_OutputTypes = new List<NodeFactory.VarType>() { NodeFactory.VarType.Vector2 };
        }

        public ScalarMultiplyV2Node(NodeTree nodeTree, Guid nodeInstanceGuid)
            : base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes, VarMode.notAVariable)
        {
        }

        public ScalarMultiplyV2Node(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry)
             : base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes, VarMode.notAVariable)
        {
            
        }

        protected override void MakeIO(NodeFileEntry nodeFileEntry) {

            m_ScalarFloat = Inputs[0];
            // Int sources can feed the scalar as well as Float ones.
            m_ScalarFloat.CompatibleTypes = new List<NodeFactory.VarType>() { NodeFactory.VarType.Int };
            m_ScalarFloat.DisplayName = "x";

            m_Vector2 = Inputs[1];
            m_Vector2.DisplayName = "(x,y)";

            // Outputs[0] must be a Vector2Output, or the cast gives null and the next line throws.
            m_Vector2Output = Outputs[0] as Vector2Output;
            m_Vector2Output.DisplayName = "result";
            m_Vector2Output.SetGetValueFunc(Calc);        

        }

        private Vector2 Calc(){
            float val = m_ScalarFloat.GetFloat();
            Vector2 vec = m_Vector2.GetVector2();
            // Each component is scaled. For example, 2 times (1.5,-3) gives (3,-6), and a scalar
            // of 0 gives (0,0).
            return val * vec;
        }
    }
}
