/*
 * Defines a value node that scales a Vector4 by a float. MakeIO stores the two inputs and the
 * Vector4 output, names them, and binds the output to Calc. Calc reads both inputs again every
 * time the result is requested and returns their product, so nothing is cached between reads.
 */
using System;
using System.Collections.Generic;
using WorldBuilder.Nodes.IO;
using Worldbuilder.Nodes.FileIO;

namespace WorldBuilder.Nodes
{
    public class ScalarMultiplyV4Node : NodeBase, INodeBase
    {
        public static string NODE_GUID { get { return "ca2e9e9e-62e2-4776-a515-02760171df87"; } }
        public static string NODE_CLASS_NAME { get { return "x*(x,y,z,w)"; } }

        public override Guid NodeClassGuid { get { return Guid.Parse(NODE_GUID); } }
        public override string NodeClassName { get { return NODE_CLASS_NAME; } }

        private static List<NodeFactory.VarType> m_InputTypes;
        public static List<NodeFactory.VarType> InputTypes { get { return m_InputTypes; } }

        private static List<NodeFactory.VarType> m_OutputTypes;
        public static List<NodeFactory.VarType> OutputTypes { get { return m_OutputTypes; } }

        /// <summary>
        /// These are set only in MakeIO, so Calc depends on MakeIO having run first.
        /// </summary>
        private InputBase m_ScalarFloat;
        private InputBase m_Vector4;
        private Vector4Output m_Vector4Output;

        /// <summary>
        /// Slot 0 is the Float factor and slot 1 is the Vector4. MakeIO indexes Inputs in this
        /// order.
        /// </summary>
        static ScalarMultiplyV4Node()
        {
            m_InputTypes = new List<NodeFactory.VarType>()
            {
                NodeFactory.VarType.Float,
                NodeFactory.VarType.Vector4
            };

            m_OutputTypes = new List<NodeFactory.VarType>()
            {
                NodeFactory.VarType.Vector4,
            };
        }

        public ScalarMultiplyV4Node(NodeTree nodeTree, Guid nodeInstanceGuid)
            : base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes, VarMode.notAVariable)
        {
            // default constructor
        }

        public ScalarMultiplyV4Node(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry)
            : base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes, VarMode.notAVariable)
        {
            // Custom constructor
        }

        protected override void MakeIO(NodeFileEntry nodeFileEntry)
        {
            // No attached I/O. Override Inputs and Outputs
            m_ScalarFloat = Inputs[0];
            // Each instance gets a new list holding Int alone, rather than a list shared with
            // other nodes.
            m_ScalarFloat.CompatibleTypes = new List<NodeFactory.VarType>() { NodeFactory.VarType.Int };
            m_ScalarFloat.DisplayName = "x";

            m_Vector4 = Inputs[1];
            m_Vector4.DisplayName = "(x,y)";

            // as gives null if this slot is not a Vector4Output, and the next line would then
            // throw.
            m_Vector4Output = Outputs[0] as Vector4Output;
            m_Vector4Output.DisplayName = "result";
            m_Vector4Output.SetGetValueFunc(Calc);
        }

        private UnityEngine.Vector4 Calc()
        {
            float factor = m_ScalarFloat.GetFloat();
            UnityEngine.Vector4 vect4 = m_Vector4.GetVector4();
            // All four components are multiplied by the factor: 0.5 and (2, 4, 6, 8) give (1, 2,
            // 3, 4). A factor of 0 gives the zero vector.
            return factor * vect4;
        }
    }
}
