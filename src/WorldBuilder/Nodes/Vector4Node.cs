/*
 * Builds a Vector4 node whose connector set follows its variable mode: IsSetter adds a Vector4
 * input, and IsGetter adds a Vector4 output that stores a vector. Created from scratch, the node
 * is put in literal mode and passes a zero vector and fresh connector GUIDs. Loaded from a file,
 * it copies mode, vector, connector ids, connection references and group from the entry.
 * Initialize tests IsSetter and IsGetter, so VariableMode is set first.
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
    public class Vector4Node : NodeBase, INodeBase
    {
        private Vector4Output m_Vector4Output;
        private InputBase m_Vector4Input;

        public static string NODE_GUID { get { return "75574241-e508-47ae-a01b-c32754925e52"; } }
        public static string NODE_CLASS_NAME { get { return "Vector4"; } }
        public override System.Guid NodeClassGuid { get { return Guid.Parse(NODE_GUID); } }
        public override string NodeClassName { get { return NODE_CLASS_NAME; } }

        public Vector4Node(NodeTree nodeTree, Guid nodeInstanceGuid) : base(nodeTree, nodeInstanceGuid)
        {
            VariableMode = VarMode.literal;

            Initialize(nodeInstanceGuid, Vector4.zero, Guid.NewGuid(), NodeTree.INVALID_GUID, Guid.NewGuid(), NodeTree.INVALID_GUID);
        }

        public Vector4Node(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity)
        {
            VariableMode = nodeFileEntry.VarMode;

            // A saved vector is fetched from Vector4List by the first output's identity only for
            // getters, and Inputs[0] is used only for setters. Any absent side gets INVALID_GUID.
            // For example, an entry that is both setter and getter yields one input and one
            // output.
            Initialize(nodeFileEntry.Identity, IsGetter ? (Vector4)nodeFile.Vector4List[nodeFileEntry.Outputs[0].Identity] : Vector4.zero,
                IsSetter ? nodeFileEntry.Inputs[0].Identity : NodeTree.INVALID_GUID,
                IsSetter ? nodeFileEntry.Inputs[0].ConnectionGuid : NodeTree.INVALID_GUID,
                IsGetter ? nodeFileEntry.Outputs[0].Identity : NodeTree.INVALID_GUID,
                IsGetter ? nodeFileEntry.Outputs[0].ConnectionGuid : NodeTree.INVALID_GUID);

            GroupGuid = nodeFileEntry.GroupGuid;
        }

        private void Initialize(Guid nodeInstanceGuid, Vector4 vector4Value, 
            Guid inputId, Guid inputRef, Guid outputId, Guid outputRef)
        {
            if (IsSetter)
            {
                // OutputReference restores this input's saved connection, with INVALID_GUID
                // meaning none.
                m_Vector4Input = new InputBase(NodeTree, nodeInstanceGuid, inputId, "Vector4", NodeFactory.VarType.Vector4, SYMBOL_CIRCLE_FILLED);
                m_Vector4Input.OutputReference = inputRef;
                Inputs.Add(m_Vector4Input);
            }
            if (IsGetter)
            {
                // After the output is built, it receives the stored or zero vector, and
                // InputReference restores the saved link or INVALID_GUID.
                m_Vector4Output = new Vector4Output(NodeTree, nodeInstanceGuid, outputId, null, true, "Vector 4");
                m_Vector4Output.Vector4Value = vector4Value;
                m_Vector4Output.InputReference = outputRef;
                Outputs.Add(m_Vector4Output);
            }
        }
    }
}
