/*
 * Holds one boolean literal as a node. A fresh node gets new socket ids and no connections. A
 * loaded node rebuilds from its file entry and reads the stored value from the file's bool list,
 * keyed by the output socket's id. Both paths go through MakeIO. MakeIO adds an input socket only
 * when the node is a setter, and an output socket only when it is a getter.
 */
using System;
using WorldBuilder.Nodes.IO;
using Worldbuilder.Nodes.FileIO;

namespace WorldBuilder.Nodes
{
    public class BoolNode : NodeBase
    {
        public static string NODE_GUID => "2fbfaade-e116-4c28-9999-1c24e8fdfb2b";
        public static string NODE_CLASS_NAME => "Boolean";
        public override Guid NodeClassGuid => Guid.Parse(NODE_GUID);
        public override string NodeClassName => NODE_CLASS_NAME;

        BoolOutput m_BoolOutput;
        InputBase m_BoolInput;

        public BoolNode(NodeTree nodeTree, Guid nodeInstanceGuid) : base(nodeTree, nodeInstanceGuid)
        {
            // VariableMode has to be set before MakeIO runs, because the IsSetter and IsGetter
            // checks there decide which sockets get built.
            VariableMode = VarMode.literal;

            MakeIO(nodeInstanceGuid, false,
                Guid.NewGuid(), NodeTree.INVALID_GUID,
                Guid.NewGuid(), NodeTree.INVALID_GUID);
        }

        public BoolNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity)
        {
            VariableMode = VarMode.literal;

            // Each id and connection is read from the entry only when its role is active;
            // otherwise INVALID_GUID is passed. The stored value is looked up in nodeFile.BoolList
            // by the output's identity, so that key must match what was saved.
            MakeIO(nodeFileEntry.Identity, IsGetter ? nodeFile.BoolList[nodeFileEntry.Outputs[0].Identity] : false,
                IsSetter ? nodeFileEntry.Inputs[0].Identity : NodeTree.INVALID_GUID, IsSetter ? nodeFileEntry.Inputs[0].ConnectionGuid : NodeTree.INVALID_GUID,
                IsGetter ? nodeFileEntry.Outputs[0].Identity : NodeTree.INVALID_GUID, IsGetter ? nodeFileEntry.Outputs[0].ConnectionGuid : NodeTree.INVALID_GUID);

            GroupGuid = nodeFileEntry.GroupGuid;

        }

        /// <summary>
        /// Each socket takes its own id and a ref, which is the id of the socket on the other end
        /// of its link. The creation constructor passes INVALID_GUID as the ref for an unconnected
        /// socket.
        /// </summary>
        void MakeIO(Guid nodeInstanceGuid, bool boolValue, Guid inputId, Guid inputRef, Guid outputId, Guid outputRef)
        {
            if (IsSetter)
            {
                m_BoolInput = new InputBase(NodeTree, nodeInstanceGuid, inputId, "Boolean", NodeFactory.VarType.Bool, SYMBOL_CIRCLE_FILLED);
                m_BoolInput.OutputReference = inputRef;
                Inputs.Add(m_BoolInput);
            }
            if (IsGetter)
            {
                // No value function is passed here; the value is supplied through BoolValue,
                // assigned below.
                m_BoolOutput = new BoolOutput(NodeTree, nodeInstanceGuid, outputId, null, true, "Boolean");
                m_BoolOutput.BoolValue = boolValue;
                m_BoolOutput.InputReference = outputRef;
                Outputs.Add(m_BoolOutput);
            }
        }

    }
}
