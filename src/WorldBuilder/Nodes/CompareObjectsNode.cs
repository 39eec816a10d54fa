/*
 * Defines a graph node that takes two GameObject inputs and exposes one Bool output telling
 * whether both inputs resolve to the same object id. The static type lists tell the base class
 * which inputs and outputs to build. MakeIO then binds them to fields and registers IsEqual as the
 * output's value function, so the comparison runs whenever that function is invoked.
 */
using System.Collections.Generic;
using UnityEngine;
using Worldbuilder.Nodes;
using Worldbuilder.Nodes.FileIO;
using UnityEngine.UIElements;

namespace WorldBuilder.Nodes {
    /// <summary>
    ///  Compare if two objects are the same
    /// </summary>
    public class CompareObjectsNode : NodeBase, INodeBase {

        /// <summary>
        /// Order matters: index 0 becomes input "a" and index 1 becomes input "b" in MakeIO. The
        /// list is shared by every instance.
        /// </summary>
        static readonly List<NodeFactory.VarType> m_InputTypes = new List<NodeFactory.VarType>() { NodeFactory.VarType.GameObject, NodeFactory.VarType.GameObject };
        static readonly List<NodeFactory.VarType> m_OutputTypes = new List<NodeFactory.VarType>() { NodeFactory.VarType.Bool };

        WorldBuilder.Nodes.IO.InputBase m_AInput;
        WorldBuilder.Nodes.IO.InputBase m_BInput;
        WorldBuilder.Nodes.IO.BoolOutput m_BoolOutput;

        public static string NODE_GUID { get => "e6ddc5a8-4edc-4f35-9961-183fe5f3320d"; }
        public static string NODE_CLASS_NAME { get => "Is Identical (objA, objB)"; }

        public override System.Guid NodeClassGuid => System.Guid.Parse(NODE_GUID);
        public override string NodeClassName => NODE_CLASS_NAME;
        public static List<NodeFactory.VarType> InputTypes => m_InputTypes;
        public static List<NodeFactory.VarType> OutputTypes => m_OutputTypes;

        public CompareObjectsNode(NodeTree nodeTree, System.Guid nodeInstanceGuid) : base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes) {
            
        }

        /// <summary>
        /// Used when restoring from a saved file; the instance identity comes from the stored entry
        /// rather than a new Guid.
        /// </summary>
        public CompareObjectsNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes) {

        }

        protected override void MakeIO(NodeFileEntry nodeFileEntry) {
            m_AInput = Inputs[0];
            m_AInput.DisplayName = "a";
            m_BInput = Inputs[1];
            m_BInput.DisplayName = "b";
            // The "as" cast yields null if Outputs[0] is not a BoolOutput, and the next line would
            // then throw. This relies on the base building a BoolOutput for the Bool type listed
            // above.
            m_BoolOutput = Outputs[0] as IO.BoolOutput;
            m_BoolOutput.DisplayName = "result";
            m_BoolOutput.SetGetValueFunc(() => IsEqual());
        }

        /// <summary>
        /// Compares the two Guids by value. There is no connection check here, so an unconnected
        /// input gives whatever GetGameObjectId returns for it.
        /// </summary>
        bool IsEqual() {
            System.Guid b = m_BInput.GetGameObjectId();
            System.Guid a = m_AInput.GetGameObjectId();
            return a == b;
        }
    }

}
