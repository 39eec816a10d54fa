/*
 * Defines a graph node that builds a Vector4 from four float inputs, x, y, z and w, and offers it
 * on one Vector4 output. It has no operation to choose and keeps no state of its own, so both
 * constructors only pass the shared type lists to the base. MakeIO binds the four inputs by index
 * and registers CreateVector as the output's value function, which reads every input each time it
 * runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Worldbuilder.Nodes.FileIO;

namespace WorldBuilder.Nodes
{
    /// <summary>
    /// Creates Vector4 by the operation MV = (X, Y, Z, W).
    /// Valid inputs are float, double, int.
    /// </summary>
    
    public class MergeVector4Node : NodeBase, INodeBase
    {
        /// <summary>
        /// The order of the four entries fixes which input becomes x, y, z and w, at Inputs[0]
        /// through Inputs[3].
        /// </summary>
        private static List<NodeFactory.VarType> m_InputTypes = new List<NodeFactory.VarType> { NodeFactory.VarType.Float, NodeFactory.VarType.Float, NodeFactory.VarType.Float, NodeFactory.VarType.Float };
        private static List<NodeFactory.VarType> m_OutputTypes = new List<NodeFactory.VarType> { NodeFactory.VarType.Vector4 };

        #region Variables

        public static string NODE_GUID { get { return "a6d2b48b-0c50-41a2-b716-1ced43c6eaa8"; } }
        public static string NODE_CLASS_NAME { get { return "Merge (x,y,z,w)"; } }
        public override Guid NodeClassGuid { get { return Guid.Parse(NODE_GUID); } }
        public override string NodeClassName { get { return NODE_CLASS_NAME; } }
        public static List<NodeFactory.VarType> InputTypes { get { return m_InputTypes; } }
        public static List<NodeFactory.VarType> OutputTypes { get { return m_OutputTypes; } }

        #endregion

        private IO.InputBase m_XValueInput;
        private IO.InputBase m_YValueInput;
        private IO.InputBase m_ZValueInput;
        private IO.InputBase m_WValueInput;

        private IO.Vector4Output m_Result;

        public MergeVector4Node(NodeTree nodeTree, Guid nodeInstanceGuid)
                : base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes, NodeBase.VarMode.notAVariable)
        {
        }

        /// <summary>
        /// This node stores no extra data, so the file constructor does not read nodeFile.
        /// </summary>
        public MergeVector4Node(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry)
            : base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes, NodeBase.VarMode.notAVariable)
        {
        }

        protected override void MakeIO(NodeFileEntry nodeFileEntry)
        {
            m_XValueInput = Inputs[0];
            m_XValueInput.DisplayName = "x";

            m_YValueInput = Inputs[1];
            m_YValueInput.DisplayName = "y";

            m_ZValueInput = Inputs[2];
            m_ZValueInput.DisplayName = "z";

            m_WValueInput = Inputs[3];
            m_WValueInput.DisplayName = "w";

            // The as cast relies on the base having built Outputs[0] as a Vector4Output; otherwise
            // the next line throws.
            m_Result = Outputs[0] as IO.Vector4Output;
            m_Result.DisplayName = "result";
            m_Result.SetGetValueFunc(CreateVector);
        }

        private Vector4 CreateVector()
        {
            // The components are taken in input order: x = 1, y = 2, z = 3 and w = 4 give (1, 2,
            // 3, 4).
            return new Vector4(m_XValueInput.GetFloat(), m_YValueInput.GetFloat(), m_ZValueInput.GetFloat(), m_WValueInput.GetFloat());
        }
    }
}
