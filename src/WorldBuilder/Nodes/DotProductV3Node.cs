/*
 * Defines a graph node that returns the dot product of two Vector3 inputs on a Float output. The
 * base builds the ports from the static type lists. MakeIO binds and names them, then registers
 * Calc as the value function, so each evaluation re-reads both vectors. No connection check is
 * made before the inputs are read.
 */
using System.Collections.Generic;
using UnityEngine;
using Worldbuilder.Nodes.FileIO;

namespace WorldBuilder.Nodes {
    
    /// <summary>
    /// A = { ax, ay, az }
    /// B = { bx, by, bz }
    /// DOT(A) = (( ax * bx ) + (ay * by) + (az * bz))
    /// </summary>
    public class DotProductV3Node : NodeBase, INodeBase {

        /// <summary>
        /// Position in this list decides the binding: index 0 becomes "a" and index 1 becomes "b".
        /// The list is shared by every instance.
        /// </summary>
        static readonly List<NodeFactory.VarType> m_InputTypes = new List<NodeFactory.VarType>() { NodeFactory.VarType.Vector3, NodeFactory.VarType.Vector3 };
        static readonly List<NodeFactory.VarType> m_OutputTypes = new List<NodeFactory.VarType>() { NodeFactory.VarType.Float };

        WorldBuilder.Nodes.IO.InputBase m_AVector3;
        WorldBuilder.Nodes.IO.InputBase m_BVector3;
        WorldBuilder.Nodes.IO.FloatOutput m_ResultOutput;

        public static string NODE_GUID { get => "cfa95a84-9927-45d4-af84-46ca01ff172d"; }
        public static string NODE_CLASS_NAME { get => "(x,y,z)*(x,y,z)"; }

        public override System.Guid NodeClassGuid => System.Guid.Parse(NODE_GUID);
        public override string NodeClassName => NODE_CLASS_NAME;
        public static List<NodeFactory.VarType> InputTypes => m_InputTypes;
        public static List<NodeFactory.VarType> OutputTypes => m_OutputTypes;

        public DotProductV3Node(NodeTree nodeTree, System.Guid nodeInstanceGuid) : base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes) {
            
        }

        /// <summary>
        /// Restores a node from file with the identity saved in its entry.
        /// </summary>
        public DotProductV3Node(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes) {

        }

        protected override void MakeIO(NodeFileEntry nodeFileEntry) {
            m_AVector3 = Inputs[0];
            m_AVector3.DisplayName = "a";
            m_BVector3 = Inputs[1];
            m_BVector3.DisplayName = "b";

            // A non-FloatOutput at index 0 makes this cast null, and the DisplayName assignment
            // then throws.
            m_ResultOutput = Outputs[0] as IO.FloatOutput;
            m_ResultOutput.DisplayName = "result";
            m_ResultOutput.SetGetValueFunc(() => Calc());
        }

        /// <summary>
        /// Unconnected inputs are not checked for; the result then depends on what GetVector3
        /// returns.
        /// </summary>
        float Calc() {
            Vector3 vectorA = m_AVector3.GetVector3();
            Vector3 vectorB = m_BVector3.GetVector3();
            // Component-wise products summed: (1,2,3)·(4,5,6) = 4 + 10 + 18 = 32.
            return Vector3.Dot(vectorA, vectorB);
        }
    }

}
