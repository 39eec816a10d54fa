/*
 * Defines a value node that breaks a Vector4 input into four float outputs. MakeIO binds each
 * output to its own getter. Each getter pulls the full vector from the input again and returns one
 * component, so the outputs can be read independently and nothing is cached between reads.
 */
using System;
using System.Collections.Generic;
using WorldBuilder.Nodes.IO;
using Worldbuilder.Nodes.FileIO;

namespace WorldBuilder.Nodes
{
    public class SplitVector4Node : NodeBase, INodeBase
    {
        public static string NODE_GUID { get { return "b59c6f3c-2cf0-4f48-afbc-7940d4ce9aab"; } }
        public static string NODE_CLASS_NAME { get { return "Split (x,y,z,w)"; } }

        public override Guid NodeClassGuid { get { return Guid.Parse(NODE_GUID); } }
        public override string NodeClassName { get { return NODE_CLASS_NAME; } }

        private static List<NodeFactory.VarType> m_InputTypes;
        public static List<NodeFactory.VarType> InputTypes { get { return m_InputTypes; } }

        private static List<NodeFactory.VarType> m_OutputTypes;
        public static List<NodeFactory.VarType> OutputTypes { get { return m_OutputTypes; } }

        static SplitVector4Node()
        {
            m_InputTypes = new List<NodeFactory.VarType>()
            {
                NodeFactory.VarType.Vector4,
            };

            // Four Float outputs. MakeIO treats slots 0 to 3 as x, y, z and w, so their count and
            // order must stay matched with it.
            m_OutputTypes = new List<NodeFactory.VarType>()
            {
                NodeFactory.VarType.Float,
                NodeFactory.VarType.Float,
                NodeFactory.VarType.Float,
                NodeFactory.VarType.Float
            };
        }

        public SplitVector4Node(NodeTree nodeTree, Guid nodeInstanceGuid)
            : base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes, VarMode.notAVariable)
        {
            // default constructor
        }

        public SplitVector4Node(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry)
            : base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes, VarMode.notAVariable)
        {
            // Custom constructor
        }

        private InputBase m_ValueInput;
        private FloatOutput m_XValueOutput;
        private FloatOutput m_YValueOutput;
        private FloatOutput m_ZValueOutput;
        private FloatOutput m_WValueOutput;

        /// <summary>
        /// Each output slot is cast with as, which gives null if the slot is not a FloatOutput, and
        /// the following DisplayName assignment would then throw.
        /// </summary>
        protected override void MakeIO(NodeFileEntry nodeFileEntry)
        {
            // No attached I/O. Override Inputs and Outputs
            m_ValueInput = Inputs[0];
            m_ValueInput.DisplayName = "value";

            m_XValueOutput = Outputs[0] as FloatOutput;
            m_XValueOutput.DisplayName = "x";
            m_XValueOutput.SetGetValueFunc(GetXCoordinate);

            m_YValueOutput = Outputs[1] as FloatOutput;
            m_YValueOutput.DisplayName = "y";
            m_YValueOutput.SetGetValueFunc(GetYCoordinate);

            m_ZValueOutput = Outputs[2] as FloatOutput;
            m_ZValueOutput.DisplayName = "z";
            m_ZValueOutput.SetGetValueFunc(GetZCoordinate);
            
            m_WValueOutput = Outputs[3] as FloatOutput;
            m_WValueOutput.DisplayName = "w";
            m_WValueOutput.SetGetValueFunc(GetWCoordinate);
        }

        /// <summary>
        /// Fetches the input vector afresh: for (1, 2, 3, 4) this returns 1.
        /// </summary>
        private float GetXCoordinate()
        {
            return m_ValueInput.GetVector4().x;
        }

        /// <summary>
        /// For an input of (1, 2, 3, 4) this returns 2.
        /// </summary>
        private float GetYCoordinate()
        {
            return m_ValueInput.GetVector4().y;
        }

        /// <summary>
        /// For an input of (1, 2, 3, 4) this returns 3.
        /// </summary>
        private float GetZCoordinate()
        {
            return m_ValueInput.GetVector4().z;
        }

        /// <summary>
        /// For an input of (1, 2, 3, 4) this returns 4. Reading all four outputs fetches the input
        /// four times.
        /// </summary>
        private float GetWCoordinate()
        {
            return m_ValueInput.GetVector4().w;
        }
    }
}
