/*
 * Builds a Vector2 node whose connectors depend on its variable mode. When IsSetter is true it
 * gets one Vector2 input, and when IsGetter is true it gets one Vector2 output holding a stored
 * vector. A new node is set to literal mode and passes a zero vector and fresh connector GUIDs. A
 * loaded node takes its mode, vector, connector ids, connection references and group from the file
 * entry. VariableMode is assigned before Initialize, which picks the connectors by testing
 * IsSetter and IsGetter.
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
    public class Vector2Node : NodeBase, INodeBase
    {
        private Vector2Output m_Vector2Output;
        private InputBase m_Vector2Input;

        public static string NODE_GUID { get { return "cb17a9aa-4a0a-45ff-8682-ebcbe2ea71f9"; } }
        public static string NODE_CLASS_NAME { get { return "Vector2"; } }
        public override System.Guid NodeClassGuid { get { return Guid.Parse(NODE_GUID); } }
        public override string NodeClassName { get { return NODE_CLASS_NAME; } }

        public Vector2Node(NodeTree nodeTree, Guid nodeInstanceGuid) : base(nodeTree, nodeInstanceGuid)
        {
            VariableMode = VarMode.literal;

            Initialize(nodeInstanceGuid, Vector2.zero, Guid.NewGuid(), NodeTree.INVALID_GUID, Guid.NewGuid(), NodeTree.INVALID_GUID);
        }

        public Vector2Node(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity)
        {
            VariableMode = nodeFileEntry.VarMode;

            // Only getters read a saved vector, found by the first output's identity, and only
            // setters take Inputs[0]. Any side not present gets INVALID_GUID. For example, a
            // getter-only entry yields no input and one output carrying the stored vector.
            Initialize(nodeFileEntry.Identity, IsGetter ? (Vector2)nodeFile.Vector2List[nodeFileEntry.Outputs[0].Identity] : Vector2.zero,
                IsSetter ? nodeFileEntry.Inputs[0].Identity : NodeTree.INVALID_GUID,
                IsSetter ? nodeFileEntry.Inputs[0].ConnectionGuid : NodeTree.INVALID_GUID,
                IsGetter ? nodeFileEntry.Outputs[0].Identity : NodeTree.INVALID_GUID,
                IsGetter ? nodeFileEntry.Outputs[0].ConnectionGuid : NodeTree.INVALID_GUID);

            GroupGuid = nodeFileEntry.GroupGuid;
        }

        private void Initialize(Guid nodeInstanceGuid, Vector2 vector2,
            Guid inputId, Guid inputRef, Guid outputId, Guid outputRef)
        {
            if (IsSetter)
            {
                // OutputReference restores the link saved for this input; INVALID_GUID means none.
                m_Vector2Input = new InputBase(NodeTree, nodeInstanceGuid, inputId, "Vector2", NodeFactory.VarType.Vector2, SYMBOL_CIRCLE_FILLED);
                m_Vector2Input.OutputReference = inputRef;
                Inputs.Add(m_Vector2Input);
            }
            if (IsGetter)
            {
                // The stored or zero vector is written after construction, and InputReference
                // restores the saved link, or INVALID_GUID for none.
                m_Vector2Output = new Vector2Output(NodeTree, nodeInstanceGuid, outputId, null, true, "Vector 2");
                m_Vector2Output.Vector2Value = vector2;
                m_Vector2Output.InputReference = outputRef;
                Outputs.Add(m_Vector2Output);
            }
        }
    }
}
