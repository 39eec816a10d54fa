/*
 * Defines a graph node that outputs the dot product of two Vector2 inputs as a Float. The base
 * constructs the ports from the static type lists. MakeIO labels them and registers Calc as the
 * output's value function, so the product is recomputed from the current inputs whenever the
 * output is evaluated. Unlike the comparison and distance nodes, it reads both inputs without
 * checking their connections first.
 */
using System.Collections.Generic;
using UnityEngine;
using Worldbuilder.Nodes.FileIO;

namespace WorldBuilder.Nodes {
    
    /// <summary>
    /// A = { ax, ay }
    /// B = { bx, by }
    /// DOT(A) = (( ax * bx ) + (ay * by))
    /// </summary>
    public class DotProductV2Node : NodeBase, INodeBase {

        /// <summary>
        /// Index 0 is bound to "a" and index 1 to "b" in MakeIO. The list is shared by every
        /// instance.
        /// </summary>
        static readonly List<NodeFactory.VarType> m_InputTypes = new List<NodeFactory.VarType>() { NodeFactory.VarType.Vector2, NodeFactory.VarType.Vector2 };
        static readonly List<NodeFactory.VarType> m_OutputTypes = new List<NodeFactory.VarType>() { NodeFactory.VarType.Float };

        WorldBuilder.Nodes.IO.InputBase m_AVector2;
        WorldBuilder.Nodes.IO.InputBase m_BVector2;
        WorldBuilder.Nodes.IO.FloatOutput m_ResultOutput;

        public static string NODE_GUID { get => "12d70369-d52a-4c4d-8ab2-6127394e3792"; }
        public static string NODE_CLASS_NAME { get => "(x,y)*(x,y)"; }

        public override System.Guid NodeClassGuid => System.Guid.Parse(NODE_GUID);
        public override string NodeClassName => NODE_CLASS_NAME;
        public static List<NodeFactory.VarType> InputTypes => m_InputTypes;
        public static List<NodeFactory.VarType> OutputTypes => m_OutputTypes;

        public DotProductV2Node(NodeTree nodeTree, System.Guid nodeInstanceGuid) : base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes) {
            
        }

        /// <summary>
        /// Loads a saved node, reusing the identity stored in the entry.
        /// </summary>
        public DotProductV2Node(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes) {

        }

        protected override void MakeIO(NodeFileEntry nodeFileEntry) {
            m_AVector2 = Inputs[0];
            m_AVector2.DisplayName = "a";
            m_BVector2 = Inputs[1];
            m_BVector2.DisplayName = "b";

            // Assumes the base made a FloatOutput for the Float entry; otherwise the cast gives
            // null and the next line throws.
            m_ResultOutput = Outputs[0] as IO.FloatOutput;
            m_ResultOutput.DisplayName = "result";
            m_ResultOutput.SetGetValueFunc(() => Calc());
        }

        /// <summary>
        /// With no connection check, an unconnected input contributes whatever GetVector2 returns
        /// for it.
        /// </summary>
        float Calc() {
            Vector2 vectorA = m_AVector2.GetVector2();
            Vector2 vectorB = m_BVector2.GetVector2();
            // Multiplies matching components and sums them: (1,2)·(3,4) = 1*3 + 2*4 = 11.
            // Perpendicular vectors such as (1,0) and (0,1) give 0.
            return Vector2.Dot(vectorA, vectorB);
        }
    }

}
