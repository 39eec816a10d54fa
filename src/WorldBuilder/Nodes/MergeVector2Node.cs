/*
 * Defines a graph node that builds a Vector2 from two float inputs, x and y, and offers it on one
 * Vector2 output. It has no operation to choose and keeps no state of its own, so both
 * constructors only pass the shared type lists to the base. MakeIO binds the inputs by index and
 * registers CreateVector as the output's value function, which reads both inputs each time it
 * runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Worldbuilder.Nodes.FileIO;

namespace WorldBuilder.Nodes
{
    /// <summary>
    /// Creates Vector2 by the operation MV = (X, Y).
    /// Valid inputs are float, double, int.
    /// </summary>
    
    public class MergeVector2Node : NodeBase, INodeBase
    {
        /// <summary>
        /// The order of these entries fixes which input becomes x, at Inputs[0], and which becomes
        /// y, at Inputs[1].
        /// </summary>
        private static List<NodeFactory.VarType> m_InputTypes = new List<NodeFactory.VarType> { NodeFactory.VarType.Float, NodeFactory.VarType.Float };
        private static List<NodeFactory.VarType> m_OutputTypes = new List<NodeFactory.VarType> { NodeFactory.VarType.Vector2 };

        #region Variables

        public static string NODE_GUID { get { return "621cd183-948f-4165-85cc-dad435ed4e91"; } }
        public static string NODE_CLASS_NAME { get { return "Merge (x,y)"; } }
        public override Guid NodeClassGuid { get { return Guid.Parse(NODE_GUID); } }
        public override string NodeClassName { get { return NODE_CLASS_NAME; } }
        public static List<NodeFactory.VarType> InputTypes { get { return m_InputTypes; } }
        public static List<NodeFactory.VarType> OutputTypes { get { return m_OutputTypes; } }

        #endregion

        private IO.InputBase m_XValueInput;
        private IO.InputBase m_YValueInput;

        private IO.Vector2Output m_Result;

        public MergeVector2Node(NodeTree nodeTree, Guid nodeInstanceGuid)
                : base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes, NodeBase.VarMode.notAVariable)
        {
        }

        /// <summary>
        /// This node stores no extra data, so the file constructor does not read nodeFile.
        /// </summary>
        public MergeVector2Node(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry)
            : base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes, NodeBase.VarMode.notAVariable)
        {
        }

        protected override void MakeIO(NodeFileEntry nodeFileEntry)
        {
            m_XValueInput = Inputs[0];
            m_XValueInput.DisplayName = "x";

            m_YValueInput = Inputs[1];
            m_YValueInput.DisplayName = "y";

            // The as cast relies on the base having built Outputs[0] as a Vector2Output; otherwise
            // the next line throws.
            m_Result = Outputs[0] as IO.Vector2Output;
            m_Result.DisplayName = "result";
            m_Result.SetGetValueFunc(CreateVector);
        }

        private Vector2 CreateVector()
        {
            // Example: x = 3 and y = 4 give (3, 4).
            return new Vector2(m_XValueInput.GetFloat(), m_YValueInput.GetFloat());
        }
    }
}
