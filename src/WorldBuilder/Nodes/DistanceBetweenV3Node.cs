/*
 * Defines a graph node that computes the Euclidean distance between two Vector3 inputs and outputs
 * it as a Float. The base builds the ports from the static type lists. MakeIO names them and
 * registers CalcDistance as the value function, so the distance is recomputed from current inputs
 * on every call. An unconnected input short-circuits to zero.
 */
using System.Collections.Generic;
using UnityEngine;
using Worldbuilder.Nodes;
using Worldbuilder.Nodes.FileIO;
using UnityEngine.UIElements;

namespace WorldBuilder.Nodes {
    /// <summary>
    ///  Calculate distance between two vector3 types
    /// </summary>
    public class DistanceBetweenV3Node : NodeBase, INodeBase {

        /// <summary>
        /// Shared by every instance. Index 0 maps to input "a" and index 1 to input "b" in MakeIO.
        /// </summary>
        static readonly List<NodeFactory.VarType> m_InputTypes = new List<NodeFactory.VarType>() { NodeFactory.VarType.Vector3, NodeFactory.VarType.Vector3 };
        static readonly List<NodeFactory.VarType> m_OutputTypes = new List<NodeFactory.VarType>() { NodeFactory.VarType.Float };

        WorldBuilder.Nodes.IO.InputBase m_VectorAInput;
        WorldBuilder.Nodes.IO.InputBase m_VectorBInput;
        WorldBuilder.Nodes.IO.FloatOutput m_DistanceOutput;

        public static string NODE_GUID { get => "4a863ced-d611-49fc-8489-eceb8589a5e1"; }
        public static string NODE_CLASS_NAME { get => "Distance (x,y,z) to (x,y,z)"; }

        public override System.Guid NodeClassGuid => System.Guid.Parse(NODE_GUID);
        public override string NodeClassName => NODE_CLASS_NAME;
        public static List<NodeFactory.VarType> InputTypes => m_InputTypes;
        public static List<NodeFactory.VarType> OutputTypes => m_OutputTypes;

        public DistanceBetweenV3Node(NodeTree nodeTree, System.Guid nodeInstanceGuid) : base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes) {
            
        }

        /// <summary>
        /// Used when loading a tree from file; the node keeps the identity recorded in the entry so
        /// its connections resolve.
        /// </summary>
        public DistanceBetweenV3Node(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes) {

        }

        protected override void MakeIO(NodeFileEntry nodeFileEntry) {
            m_VectorAInput = Inputs[0];
            m_VectorAInput.DisplayName = "a";
            m_VectorBInput = Inputs[1];
            m_VectorBInput.DisplayName = "b";
            // The "as" cast gives null unless the base created a FloatOutput for the Float type;
            // the next line would then throw.
            m_DistanceOutput = Outputs[0] as IO.FloatOutput;
            m_DistanceOutput.DisplayName = "distance";
            m_DistanceOutput.SetGetValueFunc(() => CalcDistance());
        }

        /// <summary>
        /// Returns 0 when either side is unconnected, so a zero result can mean "no input" as well
        /// as "same point".
        /// </summary>
        float CalcDistance() {
            if (!m_VectorAInput.HasValidConnection() || !m_VectorBInput.HasValidConnection()) {
                return 0.0f;
            }
            Vector3 a = m_VectorAInput.GetVector3();
            Vector3 b = m_VectorBInput.GetVector3();
            // Distance is the length of a - b: a = (1,2,3), b = (4,6,3) gives sqrt(9 + 16 + 0) =
            // 5.
            return Vector3.Distance(a, b);
        }
    }

}
