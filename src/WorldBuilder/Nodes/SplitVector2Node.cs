/*
 * Defines a value node that breaks a Vector2 input into two float outputs. MakeIO binds each
 * output to its own getter. Each getter reads the whole vector from the input again and returns
 * one component, so nothing is cached between reads, and the two outputs may be read
 * independently.
 */
using System;
using System.Collections.Generic;
using WorldBuilder.Nodes.IO;
using Worldbuilder.Nodes.FileIO;

namespace WorldBuilder.Nodes
{
    public class SplitVector2Node : NodeBase, INodeBase
    {
        public static string NODE_GUID { get { return "6d1b82af-7d66-4d2b-88a9-11b2077d4778"; } }
        public static string NODE_CLASS_NAME { get { return "Split (x,y)"; } }

        public override Guid NodeClassGuid { get { return Guid.Parse(NODE_GUID); } }
        public override string NodeClassName { get { return NODE_CLASS_NAME; } }

        private static List<NodeFactory.VarType> m_InputTypes;
        public static List<NodeFactory.VarType> InputTypes { get { return m_InputTypes; } }

        private static List<NodeFactory.VarType> m_OutputTypes;
        public static List<NodeFactory.VarType> OutputTypes { get { return m_OutputTypes; } }

        /// <summary>
        /// One Vector2 input and two Float outputs. MakeIO treats Outputs[0] as x and Outputs[1] as
        /// y, so this order must stay matched.
        /// </summary>
        static SplitVector2Node()
        {
            m_InputTypes = new List<NodeFactory.VarType>()
            {
                NodeFactory.VarType.Vector2,
            };

            m_OutputTypes = new List<NodeFactory.VarType>()
            {
                NodeFactory.VarType.Float,
                NodeFactory.VarType.Float
            };
        }

        public SplitVector2Node(NodeTree nodeTree, Guid nodeInstanceGuid)
            : base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes, VarMode.notAVariable)
        {
            // default constructor
        }

        public SplitVector2Node(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry)
            : base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes, VarMode.notAVariable)
        {
            // Custom constructor
        }

        private InputBase m_ValueInput;
        private FloatOutput m_XValueOutput;
        private FloatOutput m_YValueOutput;

        protected override void MakeIO(NodeFileEntry nodeFileEntry)
        {
            // No attached I/O. Override Inputs and Outputs
            m_ValueInput = Inputs[0];
            m_ValueInput.DisplayName = "value";

            // as gives null if this slot is not a FloatOutput, and the next line would then throw.
            // The same holds for Outputs[1] below.
            m_XValueOutput = Outputs[0] as FloatOutput;
            m_XValueOutput.DisplayName = "x";
            m_XValueOutput.SetGetValueFunc(GetXCoordinate);

            m_YValueOutput = Outputs[1] as FloatOutput;
            m_YValueOutput.DisplayName = "y";
            m_YValueOutput.SetGetValueFunc(GetYCoordinate);
        }

        /// <summary>
        /// Fetches the input vector afresh: for an input of (3, 4) this returns 3.
        /// </summary>
        private float GetXCoordinate()
        {
            return m_ValueInput.GetVector2().x;
        }

        /// <summary>
        /// For an input of (3, 4) this returns 4. Reading both outputs fetches the input twice.
        /// </summary>
        private float GetYCoordinate()
        {
            return m_ValueInput.GetVector2().y;
        }
    }
}
