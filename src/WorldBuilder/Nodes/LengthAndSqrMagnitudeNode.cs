/*
 * Provides two graph nodes that report the Euclidean length and the squared length of a connected
 * vector, one for Vector2 inputs and one for Vector3. Each node declares one vector input and two
 * float outputs, and MakeIO names the slots and gives each output its own value function. Those
 * functions read the input afresh on every evaluation and fall back to 0 when nothing valid is
 * connected, so the two outputs share no cached state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Worldbuilder.Nodes.FileIO;
using WorldBuilder.Nodes.IO;

namespace WorldBuilder.Nodes
{

#region Vector2

    public class LengthAndSqrMagnitudeV2Node : NodeBase
    {
        public static string NODE_GUID => "073ba14f-5e1f-4e10-ba3d-2ed254427aa4";
        public static string NODE_CLASS_NAME => "Length/SqrMagnitude (x,y)";
        public override Guid NodeClassGuid => Guid.Parse(NODE_GUID);
        public override string NodeClassName => NODE_CLASS_NAME;

        private static List<NodeFactory.VarType> m_InputTypes = new() { NodeFactory.VarType.Vector2 };
        /// <summary>
        /// Two Float entries produce two output slots, and MakeIO makes index 0 the length and
        /// index 1 the sqrMagnitude, so reordering either place changes which value each slot
        /// carries.
        /// </summary>
        private static List<NodeFactory.VarType> m_OutputTypes = new() { NodeFactory.VarType.Float, NodeFactory.VarType.Float };

        public new static List<NodeFactory.VarType> InputTypes => m_InputTypes;
        public new static List<NodeFactory.VarType> OutputTypes => m_OutputTypes;

        InputBase m_VectorInput;

        FloatOutput m_LengthOutput;
        FloatOutput m_SqrMagnitudeOutput;

        /// <summary>
        /// Creates a fresh node with a new instance identity and no file entry.
        /// </summary>
        public LengthAndSqrMagnitudeV2Node(NodeTree nodeTree, Guid nodeInstanceGuid) :
            base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes, VarMode.notAVariable)
        {
        }

        /// <summary>
        /// Rebuilds a saved node: the instance identity comes from the file entry instead of a new
        /// Guid, and the entry is passed on to the base constructor.
        /// </summary>
        public LengthAndSqrMagnitudeV2Node(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) :
            base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes, VarMode.notAVariable)
        {
        }

        protected override void MakeIO(NodeFileEntry nodeFileEntry)
        {
            m_VectorInput = Inputs[0];
            m_VectorInput.DisplayName = "value";

            m_LengthOutput = Outputs[0] as FloatOutput;
            m_LengthOutput.DisplayName = "length";
            m_LengthOutput.SetGetValueFunc(CalcLength);

            m_SqrMagnitudeOutput = Outputs[1] as FloatOutput;
            m_SqrMagnitudeOutput.DisplayName = "sqrMagnitude";
            m_SqrMagnitudeOutput.SetGetValueFunc(CalcSqrMagnitude);
        }

        /// <summary>
        /// Length is sqrt(x*x + y*y), so (3, 4) returns 5. An unconnected input gives 0, the same
        /// as a zero vector.
        /// </summary>
        private float CalcLength()
        {
            if (!m_VectorInput.HasValidConnection())
                return 0;

            return m_VectorInput.GetVector2().magnitude;
        }

        /// <summary>
        /// Skips the square root, so (3, 4) gives 25. Squared lengths keep the same order as
        /// lengths, which makes them usable for comparisons.
        /// </summary>
        private float CalcSqrMagnitude()
        {
            if (!m_VectorInput.HasValidConnection())
                return 0;

            return m_VectorInput.GetVector2().sqrMagnitude;
        }
    }

#endregion

#region Vector3

    public class LengthAndSqrMagnitudeV3Node : NodeBase
    {
        public static string NODE_GUID => "bfc55086-cbc1-4bf6-b8e6-7b5b324c59e1";
        public static string NODE_CLASS_NAME => "Length/SqrMagnitude (x,y,z)";
        public override Guid NodeClassGuid => Guid.Parse(NODE_GUID);
        public override string NodeClassName => NODE_CLASS_NAME;

        private static List<NodeFactory.VarType> m_InputTypes = new() { NodeFactory.VarType.Vector3 };
        private static List<NodeFactory.VarType> m_OutputTypes = new() { NodeFactory.VarType.Float, NodeFactory.VarType.Float };

        public new static List<NodeFactory.VarType> InputTypes => m_InputTypes;
        public new static List<NodeFactory.VarType> OutputTypes => m_OutputTypes;

        InputBase m_VectorInput;

        FloatOutput m_LengthOutput;
        FloatOutput m_SqrMagnitudeOutput;

        public LengthAndSqrMagnitudeV3Node(NodeTree nodeTree, Guid nodeInstanceGuid) :
            base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes, VarMode.notAVariable)
        {
        }

        public LengthAndSqrMagnitudeV3Node(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) :
            base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes, VarMode.notAVariable)
        {
        }

        protected override void MakeIO(NodeFileEntry nodeFileEntry)
        {
            m_VectorInput = Inputs[0];
            m_VectorInput.DisplayName = "value";

            // Slot 0 is the length and slot 1 the squared length, matching the Vector2 node so
            // both read alike.
            m_LengthOutput = Outputs[0] as FloatOutput;
            m_LengthOutput.DisplayName = "length";
            m_LengthOutput.SetGetValueFunc(CalcLength);

            m_SqrMagnitudeOutput = Outputs[1] as FloatOutput;
            m_SqrMagnitudeOutput.DisplayName = "sqrMagnitude";
            m_SqrMagnitudeOutput.SetGetValueFunc(CalcSqrMagnitude);
        }

        /// <summary>
        /// Same rule in three dimensions: (1, 2, 2) has length sqrt(1 + 4 + 4) = 3.
        /// </summary>
        private float CalcLength()
        {
            if (!m_VectorInput.HasValidConnection())
                return 0;

            return m_VectorInput.GetVector3().magnitude;
        }

        /// <summary>
        /// Returns x*x + y*y + z*z, which is 9 for (1, 2, 2), and 0 when the input is unconnected.
        /// </summary>
        private float CalcSqrMagnitude()
        {
            if (!m_VectorInput.HasValidConnection())
                return 0;

            return m_VectorInput.GetVector3().sqrMagnitude;
        }
    }

#endregion

}
