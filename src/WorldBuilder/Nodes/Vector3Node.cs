/*
 * Builds a Vector3 node with one Vector3 input when IsSetter holds and one Vector3 output holding
 * a stored vector when IsGetter holds. A freshly created node is put in literal mode and receives
 * a zero vector plus new connector GUIDs. A node read from a file copies its mode, vector,
 * connector identities, connection references and group from the entry. Because Initialize decides
 * which connectors exist from IsSetter and IsGetter, VariableMode is assigned before it is called.
 */
using System;

using NodeFactory = WorldBuilder.Nodes.NodeFactory;
using WBType = WorldBuilder.Nodes.NodeFactory.VarType;
using NodeFile = Worldbuilder.Nodes.FileIO.NodeFile;
using NodeFileEntry = Worldbuilder.Nodes.FileIO.NodeFileEntry;

using WorldBuilder.Nodes.IO;

using UnityEngine;

namespace WorldBuilder.Nodes
{
    public class Vector3Node : NodeBase, INodeBase
    {
        private Vector3Output m_Vector3Output;
        private InputBase m_Vector3Input;

        public static string NODE_GUID { get { return "f17dddda-7c5f-4aac-8582-626a62900ab5"; } }
        public static string NODE_CLASS_NAME { get { return "Vector3"; } }
        public override System.Guid NodeClassGuid { get { return Guid.Parse(NODE_GUID); } }
        public override string NodeClassName { get { return NODE_CLASS_NAME; } }

        public Vector3Node(NodeTree nodeTree, Guid nodeInstanceGuid) : base(nodeTree, nodeInstanceGuid)
        {
            VariableMode = VarMode.literal;

            Initialize(nodeInstanceGuid, Vector3.zero, Guid.NewGuid(),
                NodeTree.INVALID_GUID, Guid.NewGuid(), NodeTree.INVALID_GUID);
        }

        public Vector3Node(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity)
        {
            VariableMode = nodeFileEntry.VarMode;

            // The Vector3List lookup, by the first output's identity, happens only for getters,
            // and Inputs[0] is read only for setters. Missing sides receive INVALID_GUID. For
            // example, a setter-only entry gives one input and no output, and the zero vector goes
            // unused.
            Initialize(nodeFileEntry.Identity, IsGetter ? (Vector3)nodeFile.Vector3List[nodeFileEntry.Outputs[0].Identity] : Vector3.zero,
                IsSetter ? nodeFileEntry.Inputs[0].Identity : NodeTree.INVALID_GUID,
                IsSetter ? nodeFileEntry.Inputs[0].ConnectionGuid : NodeTree.INVALID_GUID,
                IsGetter ? nodeFileEntry.Outputs[0].Identity : NodeTree.INVALID_GUID,
                IsGetter ? nodeFileEntry.Outputs[0].ConnectionGuid : NodeTree.INVALID_GUID);

            GroupGuid = nodeFileEntry.GroupGuid;
        }

        private void Initialize(Guid nodeInstanceGuid, Vector3 vector3,
            Guid inputId, Guid inputRef, Guid outputId, Guid outputRef)
        {
            if (IsSetter)
            {
                // The input's OutputReference carries the saved connection; INVALID_GUID means it
                // is unconnected.
                m_Vector3Input = new InputBase(NodeTree, nodeInstanceGuid, inputId, "Vector3", NodeFactory.VarType.Vector3, SYMBOL_CIRCLE_FILLED);
                m_Vector3Input.OutputReference = inputRef;
                Inputs.Add(m_Vector3Input);
            }
            if (IsGetter)
            {
                // The vector is assigned after the output is created, and InputReference restores
                // the saved link or INVALID_GUID.
                m_Vector3Output = new Vector3Output(NodeTree, nodeInstanceGuid, outputId, null, true, "Vector 3");
                m_Vector3Output.Vector3Value = vector3;
                m_Vector3Output.InputReference = outputRef;
                Outputs.Add(m_Vector3Output);
            }
        }
    }
}
