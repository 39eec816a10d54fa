/*
 * Defines a value node that spherically interpolates between two rotations passed as Vector4
 * values. Calc copies each Vector4 into a Unity Quaternion component by component, clamps the
 * blend factor, calls Quaternion.Slerp, and copies the result back into a Vector4 for the output.
 * MakeIO must run first, since it stores the three inputs and binds Calc to the output.
 */
using System;
using System.Collections.Generic;
using WorldBuilder.Nodes.IO;
using Worldbuilder.Nodes.FileIO;

namespace WorldBuilder.Nodes
{
    public class SlerpVector4 : NodeBase, INodeBase
    {
        public static string NODE_GUID { get { return "86794180-418e-4dca-b9c4-87299433c505"; } }
        public static string NODE_CLASS_NAME { get { return "Slerp(R1,R2,t)"; } }

        public override Guid NodeClassGuid { get { return Guid.Parse(NODE_GUID); } }
        public override string NodeClassName { get { return NODE_CLASS_NAME; } }

        private static List<NodeFactory.VarType> m_InputTypes;
        public static List<NodeFactory.VarType> InputTypes { get { return m_InputTypes; } }

        private static List<NodeFactory.VarType> m_OutputTypes;
        public static List<NodeFactory.VarType> OutputTypes { get { return m_OutputTypes; } }

        private InputBase m_AVector4;
        private InputBase m_BVector4;
        private InputBase m_Scalar;
        private Vector4Output m_ResultOutput;

        /// <summary>
        /// Slots 0 and 1 are the two rotations and slot 2 is the blend factor. MakeIO indexes
        /// Inputs in this order.
        /// </summary>
        static SlerpVector4()
        {
            m_InputTypes = new List<NodeFactory.VarType>()
            {
                NodeFactory.VarType.Vector4,
                NodeFactory.VarType.Vector4,
                NodeFactory.VarType.Float,
            };

            m_OutputTypes = new List<NodeFactory.VarType>()
            {
                NodeFactory.VarType.Vector4,
            };
        }

        public SlerpVector4(NodeTree nodeTree, Guid nodeInstanceGuid)
            : base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes, VarMode.notAVariable)
        {
            // default constructor
        }

        public SlerpVector4(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry)
            : base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes, VarMode.notAVariable)
        {
            // Custom constructor
        }

        protected override void MakeIO(NodeFileEntry nodeFileEntry)
        {
            // No attached I/O. Override Inputs and Outputs
            m_AVector4 = Inputs[0];
            m_AVector4.DisplayName = "a";

            m_BVector4 = Inputs[1];
            m_BVector4.DisplayName = "b";

            m_Scalar = Inputs[2];
            m_Scalar.DisplayName = "t";

            m_ResultOutput = Outputs[0] as Vector4Output;
            m_ResultOutput.DisplayName = "result";
            m_ResultOutput.SetGetValueFunc(Calc);
        }

        /// <summary>
        /// Runs on every read of the output, so changes to any of the three inputs show up on the
        /// next read.
        /// </summary>
        private UnityEngine.Vector4 Calc()
        {
            var vect4a = m_AVector4.GetVector4();
            var vect4b = m_BVector4.GetVector4();

            // Components map one to one, x to x and w to w, so an input of (0, 0, 0, 1) is the
            // identity rotation.
            var quaterniona = new UnityEngine.Quaternion(
                vect4a.x,
                vect4a.y,
                vect4a.z,
                vect4a.w
            );
            var quaternionb = new UnityEngine.Quaternion(
                vect4b.x,
                vect4b.y,
                vect4b.z,
                vect4b.w
            );
            // Keeps t within [0, 1]. For example, 1.5 becomes 1, the b end of the blend, and -0.2
            // becomes 0, the a end.
            var t = System.Math.Clamp(m_Scalar.GetFloat(), 0f, 1f);

            var quaternionr = UnityEngine.Quaternion.Slerp(
                quaterniona,
                quaternionb,
                t
            );

            // Copied back in the same x, y, z, w order, so the output can be fed into another
            // Vector4 input of this node.
            return new UnityEngine.Vector4(
                quaternionr.x,
                quaternionr.y,
                quaternionr.z,
                quaternionr.w
            );
        }
    }
}
