/*
 * Defines a graph node that tests two Vector4 inputs for equality and outputs a Bool. The base
 * constructor builds ports from the static type lists. MakeIO labels them and registers Compare as
 * the output's value function. Each evaluation therefore reads both inputs afresh, and a missing
 * connection short-circuits to false.
 */
using System.Collections.Generic;
using UnityEngine;
using Worldbuilder.Nodes;
using Worldbuilder.Nodes.FileIO;
using UnityEngine.UIElements;

namespace WorldBuilder.Nodes {
    /// <summary>
    ///  Compare two Vector4 as if they are the same
    /// </summary>
    public class CompareV4Node : NodeBase, INodeBase {

        /// <summary>
        /// Two Vector4 inputs in a fixed order: index 0 is bound to "a" and index 1 to "b" below.
        /// The list is shared by every instance.
        /// </summary>
        static readonly List<NodeFactory.VarType> m_InputTypes = new List<NodeFactory.VarType>() { NodeFactory.VarType.Vector4, NodeFactory.VarType.Vector4 };
        static readonly List<NodeFactory.VarType> m_OutputTypes = new List<NodeFactory.VarType>() { NodeFactory.VarType.Bool };

        WorldBuilder.Nodes.IO.InputBase m_VectorAInput;
        WorldBuilder.Nodes.IO.InputBase m_VectorBInput;
        WorldBuilder.Nodes.IO.BoolOutput m_ResultOutput;

        public static string NODE_GUID { get => "1e219bd5-7ab5-40ba-8029-ef9235243d0a"; }
        public static string NODE_CLASS_NAME { get => "Compare (x,y,z,w) == (x,y,z,w)"; }

        public override System.Guid NodeClassGuid => System.Guid.Parse(NODE_GUID);
        public override string NodeClassName => NODE_CLASS_NAME;
        public static List<NodeFactory.VarType> InputTypes => m_InputTypes;
        public static List<NodeFactory.VarType> OutputTypes => m_OutputTypes;

        public CompareV4Node(NodeTree nodeTree, System.Guid nodeInstanceGuid) : base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes) {
            
        }

        /// <summary>
        /// Reconstructs a saved node, taking its identity from the file entry so stored links still
        /// point at it.
        /// </summary>
        public CompareV4Node(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes) {

        }

        protected override void MakeIO(NodeFileEntry nodeFileEntry) {
            m_VectorAInput = Inputs[0];
            m_VectorAInput.DisplayName = "a";
            m_VectorBInput = Inputs[1];
            m_VectorBInput.DisplayName = "b";
            // Assumes Outputs[0] is a BoolOutput; if not, "as" returns null and setting
            // DisplayName throws.
            m_ResultOutput = Outputs[0] as IO.BoolOutput;
            m_ResultOutput.DisplayName = "result";
            m_ResultOutput.SetGetValueFunc(() => Compare());
        }

        /// <summary>
        /// Returns false as soon as either side lacks a valid connection, which downstream nodes
        /// cannot tell apart from a real mismatch.
        /// </summary>
        bool Compare() {
            if (!m_VectorAInput.HasValidConnection() || !m_VectorBInput.HasValidConnection()) {
                return false;
            }
            Vector4 a = m_VectorAInput.GetVector4();
            Vector4 b = m_VectorBInput.GetVector4();
            // Unity's Vector4 == is approximate, so vectors differing only by tiny rounding error
            // compare equal, for example (1,0,0,0) and (1,0,0,0.0000001).
            return a == b;
        }
    }

}
