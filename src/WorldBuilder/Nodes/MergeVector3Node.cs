/*
 * Defines a graph node that builds a Vector3 from three float inputs, x, y and z, and offers it on
 * one Vector3 output. It has no operation to choose and keeps no state of its own, so both
 * constructors only pass the shared type lists to the base. MakeIO binds the inputs by index and
 * registers CreateVector as the output's value function, which reads all three inputs each time it
 * runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Worldbuilder.Nodes.FileIO;

namespace WorldBuilder.Nodes
{
    /// <summary>
    /// Creates Vector3 by the operation MV = (X, Y, Z).
    /// Valid inputs are float, double, int.
    /// </summary>
    
    public class MergeVector3Node : NodeBase, INodeBase
    {
        /// <summary>
        /// The order of the three entries fixes which input becomes x, y and z, at Inputs[0],
        /// Inputs[1] and Inputs[2].
        /// </summary>
        private static List<NodeFactory.VarType> m_InputTypes = new List<NodeFactory.VarType> { NodeFactory.VarType.Float, NodeFactory.VarType.Float, NodeFactory.VarType.Float };
        private static List<NodeFactory.VarType> m_OutputTypes = new List<NodeFactory.VarType> { NodeFactory.VarType.Vector3 };

        #region Variables

        public static string NODE_GUID { get { return "be11f862-bfa3-4c85-9863-714cabb71a19"; } }
        public static string NODE_CLASS_NAME { get { return "Merge (x,y,z)"; } }
        public override Guid NodeClassGuid { get { return Guid.Parse(NODE_GUID); } }
        public override string NodeClassName { get { return NODE_CLASS_NAME; } }
        public static List<NodeFactory.VarType> InputTypes { get { return m_InputTypes; } }
        public static List<NodeFactory.VarType> OutputTypes { get { return m_OutputTypes; } }

        #endregion

        private IO.InputBase m_XValueInput;
        private IO.InputBase m_YValueInput;
        private IO.InputBase m_ZValueInput;

        private IO.Vector3Output m_Result;

        public MergeVector3Node(NodeTree nodeTree, Guid nodeInstanceGuid)
                : base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes, NodeBase.VarMode.notAVariable)
        {
        }

        /// <summary>
        /// This node stores no extra data, so the file constructor does not read nodeFile.
        /// </summary>
        public MergeVector3Node(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry)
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

            // The as cast relies on the base having built Outputs[0] as a Vector3Output; otherwise
            // the next line throws.
            m_Result = Outputs[0] as IO.Vector3Output;
            m_Result.DisplayName = "result";
            m_Result.SetGetValueFunc(CreateVector);
        }

        private Vector3 CreateVector()
        {
            // The components are taken in input order: x = 1, y = 2 and z = 3 give (1, 2, 3).
            return new Vector3(m_XValueInput.GetFloat(), m_YValueInput.GetFloat(), m_ZValueInput.GetFloat());
        }
    }
}
