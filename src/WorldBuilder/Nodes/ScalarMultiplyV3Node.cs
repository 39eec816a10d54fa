/*
 * Defines a value node that scales a Vector3 by a float. MakeIO stores the two inputs and the
 * Vector3 output, names them, and binds the output to Calc. Calc reads both inputs again every
 * time the result is requested and multiplies them. Nothing is cached between reads.
 */
using System;
using System.Collections.Generic;
using WorldBuilder.Nodes.IO;
using Worldbuilder.Nodes.FileIO;

namespace WorldBuilder.Nodes
{
    public class ScalarMultiplyV3Node : NodeBase, INodeBase
    {
        public static string NODE_GUID { get { return "3211df23-0dca-437a-92a6-ca6824456c72"; } }
        public static string NODE_CLASS_NAME { get { return "x*(x,y,z)"; } }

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
        private InputBase m_Vector3;
        private Vector3Output m_Vector3Output;

        /// <summary>
        /// Slot 0 is the Float factor and slot 1 is the Vector3. MakeIO indexes Inputs in this
        /// order.
        /// </summary>
        static ScalarMultiplyV3Node()
        {
            m_InputTypes = new List<NodeFactory.VarType>()
            {
                NodeFactory.VarType.Float,
                NodeFactory.VarType.Vector3
            };

            m_OutputTypes = new List<NodeFactory.VarType>()
            {
                NodeFactory.VarType.Vector3,
            };
        }

        public ScalarMultiplyV3Node(NodeTree nodeTree, Guid nodeInstanceGuid)
            : base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes, VarMode.notAVariable)
        {
            // default constructor
        }

        public ScalarMultiplyV3Node(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry)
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

            m_Vector3 = Inputs[1];
            m_Vector3.DisplayName = "(x,y)";

            // as gives null if this slot is not a Vector3Output, and the next line would then
            // throw.
            m_Vector3Output = Outputs[0] as Vector3Output;
            m_Vector3Output.DisplayName = "result";
            m_Vector3Output.SetGetValueFunc(Calc);
        }

        private UnityEngine.Vector3 Calc()
        {
            float factor = m_ScalarFloat.GetFloat();
            UnityEngine.Vector3 vect3 = m_Vector3.GetVector3();
            // Every component is multiplied by the factor: 2 and (1, 2, 3) give (2, 4, 6). A
            // factor of 0 gives the zero vector, and a negative factor flips its direction.
            return factor * vect3;
        }
    }
}
