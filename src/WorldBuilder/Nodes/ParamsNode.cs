/*
 * Lets a graph read and write one named entry in NodeTree.ReferenceProvider.HopperParameters. A
 * loaded node parses its saved extra data as JSON with a key and a default value. When the flow
 * input runs, a connected Value input is written under that key, and then the flow continues. The
 * Value output looks the key up each time it is read and falls back to the default when no entry
 * exists. A new node starts with an empty key and an empty default.
 */
using System;
using Worldbuilder.Nodes.FileIO;
using UnityEngine;

namespace WorldBuilder.Nodes
{
    public class ParamsNode : NodeBase
    {
        IO.OutputBase m_FlowOutput;
        IO.StringOutput m_StringOutput;
        IO.InputBase m_StringInput;

        public static string NODE_GUID { get => "f1d853ad-4fec-47e2-956e-bc0980c6dc60"; }
        public static string NODE_CLASS_NAME { get => "System Parameter"; }

        public override Guid NodeClassGuid { get { return Guid.Parse(NODE_GUID); } }
        public override string NodeClassName { get => NODE_CLASS_NAME; }

        UnityEngine.UIElements.TextField m_KeyTextField;
        UnityEngine.UIElements.TextField m_DefaultTextField;

        private string m_KeyString = "";
        private string m_DefaultString = "";

        public ParamsNode(NodeTree nodeTree, System.Guid varGuid) : base(nodeTree, Guid.NewGuid())
        {
            MakeIO(NodeInstanceGuid, Guid.NewGuid(), NodeTree.INVALID_GUID, Guid.NewGuid(), NodeTree.INVALID_GUID, Guid.NewGuid(), NodeTree.INVALID_GUID, Guid.NewGuid(), NodeTree.INVALID_GUID);
        }

        public ParamsNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity)
        {
            // Without extra data, INVALID_GUID_STRING is what the JSON parse below gets as its
            // text.
            m_KeyString = nodeFileEntry.ExtraDataStringId != NodeTree.INVALID_GUID ? nodeFile.StringList[nodeFileEntry.ExtraDataStringId] : NodeTree.INVALID_GUID_STRING;
            try
            {
                // If parsing throws, m_KeyString keeps the raw saved text as the key and the
                // default becomes empty.
                Parameter p = JsonUtility.FromJson<Parameter>(m_KeyString);
                m_KeyString = p.Key;
                m_DefaultString = p.DefaultValue;
            }
            catch
            {
                m_DefaultString = "";
            }

            // Saved ports are read by index in MakeIO's order: inputs 0 flow, 1 string; outputs 0
            // flow, 1 string.
            MakeIO(nodeFileEntry.Identity, nodeFileEntry.Inputs[0].Identity, nodeFileEntry.Inputs[0].ConnectionGuid, nodeFileEntry.Inputs[1].Identity, nodeFileEntry.Inputs[1].ConnectionGuid,nodeFileEntry.Outputs[0].Identity, nodeFileEntry.Outputs[0].ConnectionGuid, nodeFileEntry.Outputs[1].Identity, nodeFileEntry.Outputs[1].ConnectionGuid);
            GroupGuid = nodeFileEntry.GroupGuid;
        }

        private void MakeIO(Guid nodeInstanceGuid, Guid flowInputId, Guid flowInputRef, Guid stringInputId, Guid stringInputRef, Guid flowOutputId, Guid flowOutputRef, Guid stringOutputId, Guid stringOutputRef)
        {
            IO.InputBase flowInput = new IO.InputBase(NodeTree, nodeInstanceGuid, flowInputId, "", NodeFactory.VarType.Flow, SYMBOL_FLOW);
            flowInput.OutputReference = flowInputRef;
            flowInput.RunAction = RunAction;
            Inputs.Add(flowInput);

            m_StringInput = new IO.InputBase(NodeTree, nodeInstanceGuid, stringInputId, "Value", NodeFactory.VarType.String, SYMBOL_CIRCLE_FILLED);
            m_StringInput.OutputReference = stringInputRef;
            Inputs.Add(m_StringInput);

            m_FlowOutput = new IO.OutputBase(NodeTree, nodeInstanceGuid, flowOutputId, "", NodeFactory.VarType.Flow, SYMBOL_FLOW);
            m_FlowOutput.InputReference = flowOutputRef;
            Outputs.Add(m_FlowOutput);

            m_StringOutput = new IO.StringOutput(NodeTree, nodeInstanceGuid, stringOutputId, this.GetValue, false, "Text"); 
            m_StringOutput.InputReference = stringOutputRef;
            m_StringOutput.DisplayName = "Value";
            Outputs.Add(m_StringOutput);
        }

        private void RunAction()
        {
            // When Value is not connected, the stored entry is left as it was, but the flow still
            // continues below.
            if (m_StringInput.HasValidConnection())
            {
                string s = m_StringInput.GetString();
                // Assigning through the indexer overwrites any earlier value under the same key.
                NodeTree.ReferenceProvider.HopperParameters[m_KeyString] = s;
            }

            this.Run();
        }

        string GetValue()
        {
            string returnValue;
            // For example, if "speed" was stored as "5", reading gives "5". Before anything is
            // stored, reading gives m_DefaultString.
            if (NodeTree.ReferenceProvider.HopperParameters.TryGetValue(m_KeyString, out returnValue))
            {
                return returnValue;
            }
            else
            {
                return m_DefaultString;
            }
        }
        
        /// <summary>
        /// JsonUtility fills these public fields from JSON keys of the same names.
        /// </summary>
        private class Parameter
        {
            public string Key;
            public string DefaultValue;
        }
    }
}
