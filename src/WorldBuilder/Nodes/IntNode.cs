/*
 * Provides a constant integer node. In getter mode it exposes a stored number on a single output,
 * and in setter mode it has a single integer input. Both constructors go through MakeIO, which
 * creates only the pins that the current mode calls for.
 */
using Newtonsoft.Json;
using System;
using UnityEngine;
using Worldbuilder.Nodes.FileIO;
using WorldBuilder.Core;
using WorldBuilder.Core.Components;
using WorldBuilder.Nodes.IO;

namespace WorldBuilder.Nodes
{
    public class IntNode : NodeBase, INodeBase
    {
        public static string NODE_GUID { get { return "e8e4f211-b920-40d0-b946-684ca29b84e9"; } }

        public static string NODE_CLASS_NAME { get { return "Number"; } }

        public override Guid NodeClassGuid { get { return Guid.Parse(NODE_GUID); } }

        public override string NodeClassName { get { return NODE_CLASS_NAME; } }

        IntOutput m_IntOutput;
        InputBase m_IntInput;


        public IntNode(NodeTree nodeTree, System.Guid nodeInstanceGuid) : base(nodeTree, nodeInstanceGuid)
        {
            VariableMode = VarMode.literal;
            // A new node starts with the value 0 and fresh, unconnected pin ids.
            MakeIO(nodeInstanceGuid, 0, Guid.NewGuid(), NodeTree.INVALID_GUID, Guid.NewGuid(), NodeTree.INVALID_GUID);
        }

        public IntNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry)
            : base(nodeTree, nodeFileEntry.Identity)
        {
            VariableMode = VarMode.literal;
            // The value is read from nodeFile.IntList under the saved output's identity, so the
            // entry needs Outputs[0] when IsGetter and Inputs[0] when IsSetter. A pin the mode
            // lacks gets INVALID_GUID for both its id and its connection.
            MakeIO(nodeFileEntry.Identity, IsGetter? nodeFile.IntList[nodeFileEntry.Outputs[0].Identity] : 0, 
                IsSetter? nodeFileEntry.Inputs[0].Identity : NodeTree.INVALID_GUID, 
                IsSetter? nodeFileEntry.Inputs[0].ConnectionGuid : NodeTree.INVALID_GUID, 
                IsGetter? nodeFileEntry.Outputs[0].Identity : NodeTree.INVALID_GUID, 
                IsGetter? nodeFileEntry.Outputs[0].ConnectionGuid : NodeTree.INVALID_GUID);

            GroupGuid = nodeFileEntry.GroupGuid;
        }

        private void MakeIO(Guid nodeInstanceGuid, int intValue, Guid intInputId, Guid intInputRef, Guid intOutputId, Guid intOutputRef)
        {
            if (IsSetter)
            {
                m_IntInput = new InputBase(NodeTree, nodeInstanceGuid, intInputId, "Integer", NodeFactory.VarType.Int, SYMBOL_CIRCLE_FILLED);
                m_IntInput.OutputReference = intInputRef;
                Inputs.Add(m_IntInput);
            }

            if (IsGetter)
            {
                // No value delegate is passed; the number is held in IntValue, which the next line
                // sets.
                m_IntOutput = new IntOutput(NodeTree, nodeInstanceGuid, intOutputId, null, true, "Number");
                m_IntOutput.IntValue = intValue;
                m_IntOutput.InputReference = intOutputRef;
                Outputs.Add(m_IntOutput);
            }
        }
    }
}
