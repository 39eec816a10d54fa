/*
 * Builds an event node that fires when a string signal changes. Construction creates three outputs
 * in a fixed order: a flow output, then old-value and new-value text outputs. It then subscribes
 * OnValueChanged to the signal SignalsManager holds under the variable GUID. Each change stores
 * the old and new strings in fields that the text outputs read through their getters, then calls
 * Run to continue the flow. DestroyNode removes the subscription before the base teardown.
 */
using System;

using NodeFactory = WorldBuilder.Nodes.NodeFactory;
using WBType = WorldBuilder.Nodes.NodeFactory.VarType;
using NodeFile = Worldbuilder.Nodes.FileIO.NodeFile;
using NodeFileEntry = Worldbuilder.Nodes.FileIO.NodeFileEntry;

using WorldBuilder.Nodes.IO;
using WorldBuilder.Signals;

namespace WorldBuilder.Nodes
{
    public class StringSignalEventNode : NodeBase, INodeBase
    {
        public static string NODE_GUID { get { return "8fb93140-9498-4a15-93c1-67bee769d811"; } }
        public static string NODE_CLASS_NAME { get { return "String Signal Event"; } }
        public override System.Guid NodeClassGuid { get { return Guid.Parse(NODE_GUID); } }
        public override string NodeClassName { get { return NODE_CLASS_NAME; } }
        public static bool IsSearchable { get { return false; } }

        private OutputBase m_FlowOutput;
        private StringOutput m_OldValueOutput;
        private StringOutput m_NewValueOutput;

        private Guid m_VarGuid;

        /// <summary>
        /// Both start empty, so the text outputs return empty strings until the signal first
        /// changes.
        /// </summary>
        private string m_OldValue = "";
        private string m_NewValue = "";


        public StringSignalEventNode(NodeTree nodeTree, Guid varGuid) : base(nodeTree, Guid.NewGuid())
        {
            m_VarGuid = varGuid;
            // New connectors get fresh GUIDs, with INVALID_GUID as their reference meaning not yet
            // connected.
            MakeIO(NodeInstanceGuid, varGuid, Guid.NewGuid(), NodeTree.INVALID_GUID, Guid.NewGuid(), NodeTree.INVALID_GUID, 
                Guid.NewGuid(), NodeTree.INVALID_GUID);
        }

        public StringSignalEventNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity)
        {
            // A missing ExtraDataStringId falls back to the empty GUID, which MakeIO then looks up
            // like any other.
            string varguidstr = nodeFileEntry.ExtraDataStringId != NodeTree.INVALID_GUID ? nodeFile.StringList[nodeFileEntry.ExtraDataStringId] : Guid.Empty.ToString();
            m_VarGuid = Guid.Parse(varguidstr);

            // The saved entry needs at least three outputs, in the order MakeIO creates them:
            // flow, old value, new value.
            MakeIO(nodeFileEntry.Identity, m_VarGuid, nodeFileEntry.Outputs[0].Identity, nodeFileEntry.Outputs[0].ConnectionGuid,
                nodeFileEntry.Outputs[1].Identity, nodeFileEntry.Outputs[1].ConnectionGuid, 
                nodeFileEntry.Outputs[2].Identity, nodeFileEntry.Outputs[2].ConnectionGuid);

            GroupGuid = nodeFileEntry.GroupGuid;
        }

        private void MakeIO(Guid nodeInstanceGuid, Guid varGuid, 
            Guid flowOutputId, Guid flowOutputRef,
            Guid oldValueOutputId, Guid oldValueOutputRef,
            Guid newValueOutputId, Guid newValueOutputRef)
        {
            // Outputs are appended, so their positions follow creation order, and loading reads
            // indexes 0, 1 and 2 in that same order.
            m_FlowOutput = new OutputBase(NodeTree, nodeInstanceGuid, flowOutputId, "On Value Changed", NodeFactory.VarType.Flow, SYMBOL_FLOW);
            m_FlowOutput.InputReference = flowOutputRef;
            Outputs.Add(m_FlowOutput);
            
            // Passing GetOldValue as the getter makes the output report the field at read time
            // rather than a value captured now.
            m_OldValueOutput = new StringOutput(NodeTree, nodeInstanceGuid, oldValueOutputId, GetOldValue, false, "Text");
            m_OldValueOutput.InputReference = oldValueOutputRef;
            m_OldValueOutput.DisplayName = "Old Value";
            Outputs.Add(m_OldValueOutput);

            m_NewValueOutput = new StringOutput(NodeTree, nodeInstanceGuid, newValueOutputId, GetNewValue, false, "Text");
            m_NewValueOutput.InputReference = newValueOutputRef;
            m_NewValueOutput.DisplayName = "New Value";
            Outputs.Add(m_NewValueOutput);

            // If the lookup fails or the signal is not a StringSignal, m_IsValid is cleared and
            // the constructor throws, with the three outputs already added to Outputs.
            var signal = SignalsManager.Instance.GetValueByGuid(varGuid) as StringSignal;
            if (signal is not null)
            {
                signal.OnValueChanged += OnValueChanged;
            }
            else
            {
                m_IsValid = false;
                throw new Exception(string.Format("SignalsManager.Instance.GetValueByGuid( {0} ) is null.", m_VarGuid));
            }
        }

        /// <summary>
        /// Checks the manager again on each call and reports the result without throwing.
        /// </summary>
        public override bool Validate()
        {
            var signal = SignalsManager.Instance.GetValueByGuid(m_VarGuid) as StringSignal;
            m_IsValid = signal is not null;
            return m_IsValid;
        }

        public override void DestroyNode()
        {
            // If the signal no longer resolves, nothing is unsubscribed and the base teardown
            // still runs.
            var signal = SignalsManager.Instance.GetValueByGuid(m_VarGuid) as StringSignal;
            if (signal is not null)
            {
                signal.OnValueChanged -= OnValueChanged; // a deleted node no longer listens
            }
            base.DestroyNode();
        }

        public void RunAction()
        {
            Run();
        }

        private string GetOldValue()
        {
            return m_OldValue;
        }

        private string GetNewValue()
        {
            return m_NewValue;
        }

        /// <summary>
        /// The fields are written before RunAction, so any reads of the outputs made during Run
        /// return this change's strings.
        /// </summary>
        private void OnValueChanged(string oldValue, string newValue)
        {
            m_OldValue = oldValue;
            m_NewValue = newValue;
            RunAction();
        }
    }
}
