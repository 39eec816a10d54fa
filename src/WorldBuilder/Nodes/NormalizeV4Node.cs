/*
 * Defines a graph node that scales one Vector4 input to unit length on its single output. The
 * static type lists give the base constructor a one-in, one-out layout. MakeIO names the ports and
 * registers Normalize as the output's value function, so each call reads the input's current
 * value.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Worldbuilder.Nodes.FileIO;
using WorldBuilder.Nodes.IO;

namespace WorldBuilder.Nodes
{
    public class NormalizeV4Node : NodeBase, INodeBase
    {
        /// <summary>
        /// Shared by every instance and handed to each base constructor call, so editing it affects
        /// all nodes of this class.
        /// </summary>
        private static List<NodeFactory.VarType> m_InputTypes;
        private static List<NodeFactory.VarType> m_OutputTypes;

        private InputBase m_ValueInput;
        private Vector4Output m_ResultOutput;

        public static string NODE_GUID
        { get { return "fd1da3da-18b5-4b6f-875b-298ac7ce0e59"; } }

        public static string NODE_CLASS_NAME
        { get { return "Normalize (x,y,z,w)"; } }

        public override Guid NodeClassGuid
        { get { return Guid.Parse(NODE_GUID); } }

        public override string NodeClassName
        { get { return NODE_CLASS_NAME; } }
        public static List<NodeFactory.VarType> InputTypes
        { get { return m_InputTypes; } }
        public static List<NodeFactory.VarType> OutputTypes
        { get { return m_OutputTypes; } }

        /// <summary>
        /// Runs before the first instance exists, so both lists are ready when the instance
        /// constructors pass them to the base.
        /// </summary>
        static NormalizeV4Node()
        {
            m_InputTypes = new List<NodeFactory.VarType>() { NodeFactory.VarType.Vector4 };
            m_OutputTypes = new List<NodeFactory.VarType>() { NodeFactory.VarType.Vector4 };
        }

        public NormalizeV4Node(NodeTree nodeTree, Guid nodeInstanceGuid)
            : base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes, VarMode.notAVariable)
        {
        }

        public NormalizeV4Node(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry)
             : base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes, VarMode.notAVariable)
        {
        }

        protected override void MakeIO(NodeFileEntry nodeFileEntry){

            m_ValueInput = Inputs[0];
            m_ValueInput.DisplayName = "value";   

            // Outputs[0] must be a Vector4Output, or the cast gives null and the next line throws.
            m_ResultOutput = Outputs[0] as Vector4Output;
            m_ResultOutput.DisplayName = "result";
            m_ResultOutput.SetGetValueFunc(Normalize);
        }

        /// <summary>
        /// All four components are scaled. For example, (2,0,0,2) becomes about (0.707,0,0,0.707).
        /// A vector too short to normalize returns (0,0,0,0).
        /// </summary>
        private Vector4 Normalize(){
            return m_ValueInput.GetVector4().normalized;
        }
    }
}
