/*
 * Provides linear interpolation nodes for float, Vector2, Vector3 and Vector4 values. Each node
 * takes two endpoints of one type plus a float weight t, and its single output's value function
 * blends them as a + (b - a) * t. MakeIO binds the three input slots and the one output slot by
 * index, so the type lists and those indices must stay in step. Calc reads all three inputs
 * directly, with no connection check of its own, and clamps t before blending.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Worldbuilder.Nodes.FileIO;
using WorldBuilder.Nodes.IO;

namespace WorldBuilder.Nodes
{

#region Float

    public class LerpFloat : NodeBase
    {
        public static string NODE_GUID => "228adec7-fc5e-48c6-b1fb-587bbb8711f6";
        public static string NODE_CLASS_NAME => "Lerp (x,y,t)";
        public override Guid NodeClassGuid => Guid.Parse(NODE_GUID);
        public override string NodeClassName => NODE_CLASS_NAME;

        /// <summary>
        /// Three Float slots: index 0 is x, 1 is y and 2 is the weight t, matching the bindings in
        /// MakeIO.
        /// </summary>
        private static List<NodeFactory.VarType> m_InputTypes = new() { NodeFactory.VarType.Float, NodeFactory.VarType.Float, NodeFactory.VarType.Float };
        private static List<NodeFactory.VarType> m_OutputTypes = new() { NodeFactory.VarType.Float };

        public new static List<NodeFactory.VarType> InputTypes => m_InputTypes;
        public new static List<NodeFactory.VarType> OutputTypes => m_OutputTypes;

        InputBase m_ValueA;
        InputBase m_ValueB;
        InputBase m_Scalar;

        FloatOutput m_ResultOutput;

        public LerpFloat(NodeTree nodeTree, Guid nodeInstanceGuid) :
            base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes, VarMode.notAVariable)
        {
        }

        /// <summary>
        /// Restores a saved node, taking its identity from the file entry rather than generating
        /// one.
        /// </summary>
        public LerpFloat(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) :
            base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes, VarMode.notAVariable)
        {
        }

        protected override void MakeIO(NodeFileEntry nodeFileEntry)
        {
            m_ValueA = Inputs[0];
            m_ValueA.DisplayName = "x";

            m_ValueB = Inputs[1];
            m_ValueB.DisplayName = "y";

            m_Scalar = Inputs[2];
            m_Scalar.DisplayName = "t";

            // If slot 0 is not a FloatOutput the cast gives null and the following assignment
            // throws, so the output list must stay Float.
            m_ResultOutput = Outputs[0] as FloatOutput;
            m_ResultOutput.DisplayName = "result";
            m_ResultOutput.SetGetValueFunc(Calc);
        }

        private float Calc()
        {
            // t is clamped to [0, 1] first, so the result never leaves the span between x and y.
            // With x = 2 and y = 6, t = 0.25 gives 3, t = 1.5 clamps to 1 and gives 6, and t = -2
            // clamps to 0 and gives 2.
            float t = Math.Clamp(m_Scalar.GetFloat(), 0, 1);
            float a = m_ValueA.GetFloat();
            float b = m_ValueB.GetFloat();

            return Mathf.Lerp(a, b, t);
        }
    }

#endregion

#region Vector2

    public class LerpVector2 : NodeBase
    {
        public static string NODE_GUID => "4414e3fe-3ab8-43ae-ad49-cca604beadd8";
        public static string NODE_CLASS_NAME => "Lerp V2(a,b,t)";
        public override Guid NodeClassGuid => Guid.Parse(NODE_GUID);
        public override string NodeClassName => NODE_CLASS_NAME;

        /// <summary>
        /// The weight stays a Float even though the endpoints are Vector2, which is why slot 2 is
        /// read with GetFloat.
        /// </summary>
        private static List<NodeFactory.VarType> m_InputTypes = new() { NodeFactory.VarType.Vector2, NodeFactory.VarType.Vector2, NodeFactory.VarType.Float };
        private static List<NodeFactory.VarType> m_OutputTypes = new() { NodeFactory.VarType.Vector2 };

        public new static List<NodeFactory.VarType> InputTypes => m_InputTypes;
        public new static List<NodeFactory.VarType> OutputTypes => m_OutputTypes;

        InputBase m_AVector;
        InputBase m_BVector;
        InputBase m_Scalar;
        Vector2Output m_ResultOutput;

        public LerpVector2(NodeTree nodeTree, Guid nodeInstanceGuid) :
            base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes, VarMode.notAVariable)
        {
        }

        public LerpVector2(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) :
            base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes, VarMode.notAVariable)
        {
        }

        protected override void MakeIO(NodeFileEntry nodeFileEntry)
        {
            m_AVector = Inputs[0];
            m_AVector.DisplayName = "a";

            m_BVector = Inputs[1];
            m_BVector.DisplayName = "b";

            m_Scalar = Inputs[2];
            m_Scalar.DisplayName = "t";

            // The output must be a Vector2Output for the Vector2 value function registered below
            // to fit; any other type gives null here.
            m_ResultOutput = Outputs[0] as Vector2Output;
            m_ResultOutput.DisplayName = "result";
            m_ResultOutput.SetGetValueFunc(Calc);
        }

        private Vector2 Calc()
        {
            // The same clamped weight scales every component: a = (0, 0), b = (10, 20) and t = 0.5
            // give (5, 10), while t = 3 clamps to 1 and returns b.
            float t = Math.Clamp(m_Scalar.GetFloat(), 0, 1);
            Vector2 a = m_AVector.GetVector2();
            Vector2 b = m_BVector.GetVector2();

            return Vector2.Lerp(a, b, t);
        }
    }

#endregion

#region Vector3

    public class LerpVector3 : NodeBase
    {
        public static string NODE_GUID => "f8d24fc2-2ebd-426a-8a89-cf235d2a4f13";
        public static string NODE_CLASS_NAME => "Lerp V3(a,b,t)";
        public override Guid NodeClassGuid => Guid.Parse(NODE_GUID);
        public override string NodeClassName => NODE_CLASS_NAME;

        /// <summary>
        /// Two Vector3 endpoints followed by a Float weight; slot order matches the a, b, t
        /// bindings in MakeIO.
        /// </summary>
        private static List<NodeFactory.VarType> m_InputTypes = new() { NodeFactory.VarType.Vector3, NodeFactory.VarType.Vector3, NodeFactory.VarType.Float };
        private static List<NodeFactory.VarType> m_OutputTypes = new() { NodeFactory.VarType.Vector3 };

        public new static List<NodeFactory.VarType> InputTypes => m_InputTypes;
        public new static List<NodeFactory.VarType> OutputTypes => m_OutputTypes;

        InputBase m_AVector;
        InputBase m_BVector;
        InputBase m_Scalar;
        Vector3Output m_ResultOutput;

        public LerpVector3(NodeTree nodeTree, Guid nodeInstanceGuid) :
            base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes, VarMode.notAVariable)
        {
        }

        public LerpVector3(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) :
            base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes, VarMode.notAVariable)
        {
        }

        protected override void MakeIO(NodeFileEntry nodeFileEntry)
        {
            m_AVector = Inputs[0];
            m_AVector.DisplayName = "a";

            m_BVector = Inputs[1];
            m_BVector.DisplayName = "b";

            m_Scalar = Inputs[2];
            m_Scalar.DisplayName = "t";

            m_ResultOutput = Outputs[0] as Vector3Output;
            m_ResultOutput.DisplayName = "result";
            m_ResultOutput.SetGetValueFunc(Calc);
        }

        private Vector3 Calc()
        {
            // Same clamped blend on each axis: a = (0, 0, 0), b = (4, 8, 12) and t = 0.25 give (1,
            // 2, 3).
            float t = Math.Clamp(m_Scalar.GetFloat(), 0, 1);
            Vector3 a = m_AVector.GetVector3();
            Vector3 b = m_BVector.GetVector3();

            return Vector3.Lerp(a, b, t);
        }
    }

#endregion

#region Vector4

    public class LerpVector4 : NodeBase
    {
        public static string NODE_GUID => "e43bb84b-b264-480b-87b6-25ec6083d18c";
        public static string NODE_CLASS_NAME => "Lerp V4(a,b,t)";
        public override Guid NodeClassGuid => Guid.Parse(NODE_GUID);
        public override string NodeClassName => NODE_CLASS_NAME;

        /// <summary>
        /// Vector4 endpoints with a scalar weight, so all four components, including w, are blended
        /// by the same t.
        /// </summary>
        private static List<NodeFactory.VarType> m_InputTypes = new() { NodeFactory.VarType.Vector4, NodeFactory.VarType.Vector4, NodeFactory.VarType.Float };
        private static List<NodeFactory.VarType> m_OutputTypes = new() { NodeFactory.VarType.Vector4 };

        public new static List<NodeFactory.VarType> InputTypes => m_InputTypes;
        public new static List<NodeFactory.VarType> OutputTypes => m_OutputTypes;

        InputBase m_AVector;
        InputBase m_BVector;
        InputBase m_Scalar;
        Vector4Output m_ResultOutput;

        public LerpVector4(NodeTree nodeTree, Guid nodeInstanceGuid) :
            base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes, VarMode.notAVariable)
        {
        }

        public LerpVector4(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) :
            base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes, VarMode.notAVariable)
        {
        }

        protected override void MakeIO(NodeFileEntry nodeFileEntry)
        {
            m_AVector = Inputs[0];
            m_AVector.DisplayName = "a";

            m_BVector = Inputs[1];
            m_BVector.DisplayName = "b";

            m_Scalar = Inputs[2];
            m_Scalar.DisplayName = "t";

            m_ResultOutput = Outputs[0] as Vector4Output;
            m_ResultOutput.DisplayName = "result";
            m_ResultOutput.SetGetValueFunc(Calc);
        }

        private Vector4 Calc()
        {
            // With a = (0, 0, 0, 0), b = (2, 4, 6, 8) and t = 0.5 the result is (1, 2, 3, 4); t
            // outside [0, 1] returns a or b unchanged.
            float t = Math.Clamp(m_Scalar.GetFloat(), 0, 1);
            Vector4 a = m_AVector.GetVector4();
            Vector4 b = m_BVector.GetVector4();

            return Vector4.Lerp(a, b, t);
        }
    }

#endregion

}
