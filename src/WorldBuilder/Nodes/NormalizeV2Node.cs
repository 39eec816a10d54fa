/*
 * Defines a graph node that scales a Vector2 input to length 1 and offers the result on one
 * Vector2 output. It has no options and keeps no state of its own, so both constructors only pass
 * the shared type lists to the base. MakeIO binds the single input and output and registers
 * Normalize as the output's value function, which reads the input each time it runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Worldbuilder.Nodes.FileIO;

namespace WorldBuilder.Nodes
{
    /// <summary>
    /// Normalize a Vector2 to length 1.
    /// Valid inputs are Vector2.
    /// </summary>
    
    public class NormalizeV2Node : NodeBase, INodeBase
    {
        private static List<NodeFactory.VarType> m_InputTypes = new List<NodeFactory.VarType> { NodeFactory.VarType.Vector2 };
        private static List<NodeFactory.VarType> m_OutputTypes = new List<NodeFactory.VarType> { NodeFactory.VarType.Vector2 };

        #region Variables

        public static string NODE_GUID { get { return "d205c03c-1987-49f8-bab6-43c74f565c51"; } }
        public static string NODE_CLASS_NAME { get { return "Normalize (x,y)"; } }
        public override Guid NodeClassGuid { get { return Guid.Parse(NODE_GUID); } }
        public override string NodeClassName { get { return NODE_CLASS_NAME; } }
        public static List<NodeFactory.VarType> InputTypes { get { return m_InputTypes; } }
        public static List<NodeFactory.VarType> OutputTypes { get { return m_OutputTypes; } }

        #endregion

        private IO.InputBase m_ValueInput;
        private IO.Vector2Output m_ResultOutput;

        public NormalizeV2Node(NodeTree nodeTree, Guid nodeInstanceGuid)
                : base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes, NodeBase.VarMode.notAVariable)
        {
        }

        /// <summary>
        /// This node stores no extra data, so the file constructor does not read nodeFile.
        /// </summary>
        public NormalizeV2Node(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry)
            : base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes, NodeBase.VarMode.notAVariable)
        {
        }

        protected override void MakeIO(NodeFileEntry nodeFileEntry)
        { 
            m_ValueInput = Inputs[0];
            m_ValueInput.DisplayName = "value";

            // The as cast relies on the base having built Outputs[0] as a Vector2Output; otherwise
            // the next line throws.
            m_ResultOutput = Outputs[0] as IO.Vector2Output;
            m_ResultOutput.DisplayName = "result";
            m_ResultOutput.SetGetValueFunc(Normalize);
        }

        private Vector2 Normalize()
        {
            // Unity's normalized divides by the magnitude, so (3, 4) becomes (0.6, 0.8). An input
            // too small to normalize, such as (0, 0), yields (0, 0) rather than NaN.
            return m_ValueInput.GetVector2().normalized;
        }
    }
}
