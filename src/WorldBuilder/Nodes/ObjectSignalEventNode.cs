/*
 * Turns changes of an object-valued signal into graph flow. Each constructor finds an ObjectSignal
 * in SignalsManager by a variable GUID and subscribes OnValueChanged to it. When the signal fires,
 * the handler stores the old and new identifiers and then starts the "On Value Changed" flow. Two
 * object outputs expose the stored identifiers' Guids whenever they are read. A new node gets
 * fresh port GUIDs with no connections. A loaded node reads its variable GUID and port identities
 * from the saved entry. DestroyNode removes the subscription.
 */
using System;
using Worldbuilder.Nodes.FileIO;
using WorldBuilder.Signals;
using WorldBuilder.Core.Components;

namespace WorldBuilder.Nodes
{
    public class ObjectSignalEventNode : NodeBase
    {
        IO.OutputBase m_FlowOutput;
        IO.GameObjectOutput m_OldValueOutput;
        IO.GameObjectOutput m_NewValueOutput;

        private System.Guid m_VarGuid;
        private ObjectIdentifierData m_OldValue;
        private ObjectIdentifierData m_NewValue;



        public static string NODE_GUID { get => "ba1602b1-1741-4f05-8852-cc6a7281f220"; }
        public static string NODE_CLASS_NAME { get => "Object Signal Event"; }

        public override Guid NodeClassGuid { get { return Guid.Parse(NODE_GUID); } }
        public override string NodeClassName { get => NODE_CLASS_NAME; }

        public static bool IsSearchable { get => false; }


        public ObjectSignalEventNode(NodeTree nodeTree, System.Guid varGuid) : base(nodeTree, Guid.NewGuid())
        {
            m_VarGuid = varGuid;
            MakeIO(this.NodeInstanceGuid, varGuid, Guid.NewGuid(), NodeTree.INVALID_GUID, Guid.NewGuid(), NodeTree.INVALID_GUID, Guid.NewGuid(), NodeTree.INVALID_GUID);
        }

        //Typed override constructor
        public ObjectSignalEventNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity)
        {
            // With no extra data the string of Guid.Empty is used, so the Guid.Parse below still
            // succeeds and MakeIO then looks up Guid.Empty.
            var varGuidString = (nodeFileEntry.ExtraDataStringId != NodeTree.INVALID_GUID) ? nodeFile.StringList[nodeFileEntry.ExtraDataStringId] : Guid.Empty.ToString();
            m_VarGuid = Guid.Parse(varGuidString);
            // Saved outputs are read by index in the order MakeIO adds them: 0 flow, 1 old value,
            // 2 new value.
            MakeIO(nodeFileEntry.Identity, m_VarGuid, nodeFileEntry.Outputs[0].Identity, nodeFileEntry.Outputs[0].ConnectionGuid, nodeFileEntry.Outputs[1].Identity, nodeFileEntry.Outputs[1].ConnectionGuid, nodeFileEntry.Outputs[2].Identity, nodeFileEntry.Outputs[2].ConnectionGuid);
            GroupGuid = nodeFileEntry.GroupGuid;
        }

        private void MakeIO(Guid nodeInstanceGuid,Guid varGuid, Guid flowOutputId, Guid flowOutputRef, Guid oldValueOutputId, Guid oldValueOutputRef, Guid newValueOutputId, Guid newValueOutputRef)
        {

            // Output
            m_FlowOutput = new IO.OutputBase(this.NodeTree, nodeInstanceGuid, flowOutputId, "On Value Changed", NodeFactory.VarType.Flow, SYMBOL_FLOW);
            m_FlowOutput.InputReference = flowOutputRef;
            Outputs.Add(m_FlowOutput);

            m_OldValueOutput = new IO.GameObjectOutput(NodeTree, nodeInstanceGuid, oldValueOutputId, GetOldValue, "Object");
            m_OldValueOutput.InputReference = oldValueOutputRef;
            m_OldValueOutput.DisplayName = "Old Value";
            Outputs.Add(m_OldValueOutput);

            m_NewValueOutput = new IO.GameObjectOutput(NodeTree, nodeInstanceGuid, newValueOutputId, GetNewValue, "Object");
            m_NewValueOutput.InputReference = newValueOutputRef;
            m_NewValueOutput.DisplayName = "New Value";
            Outputs.Add(m_NewValueOutput);

            // The subscription is made only after all three outputs are added. If no ObjectSignal
            // exists for the GUID, m_IsValid is cleared and the exception leaves the constructor.
            var signal = SignalsManager.Instance.GetValueByGuid(varGuid) as ObjectSignal;
            if (signal != null)
            {
                signal.OnValueChanged += OnValueChanged;
            } 
            else
            {
                this.m_IsValid = false;
                throw new Exception($"SignalsManager.Instance.GetValueByGuid( {m_VarGuid} ) is null.");
            }

        }

        public override bool Validate()
        {
            var signal = SignalsManager.Instance.GetValueByGuid(m_VarGuid) as ObjectSignal;
            // The assignment inside the return updates the cached validity and returns it in one
            // step.
            return m_IsValid = (signal != null);

        }

        public override void DestroyNode()
        {
            // The node keeps no reference to the signal, so it looks the signal up again by the
            // same GUID before unsubscribing.
            var signal = SignalsManager.Instance.GetValueByGuid(m_VarGuid) as ObjectSignal;
            if (signal != null)
            {
                signal.OnValueChanged -= OnValueChanged; // a deleted node no longer listens
            }
            base.DestroyNode();
        }

        public void RunAction()
        {
            Run();
        }

        private Guid GetOldValue()
        {
            // Before the first change event, or if the signal passes null, the output reports
            // Guid.Empty.
            if(m_OldValue == null)
            {
                return Guid.Empty;
            }
            return m_OldValue.Guid;
        }

        private Guid GetNewValue()
        {
            if(m_NewValue == null)
            {
                return Guid.Empty;
            }

            return m_NewValue.Guid;
        }

        private void OnValueChanged(ObjectIdentifierData oldValue, ObjectIdentifierData newValue)
        {
            // Both values are stored before the flow runs, so nodes that read Old Value or New
            // Value during this run see this event's pair.
            m_OldValue = oldValue;
            m_NewValue = newValue;
            RunAction();
        }

    }
}
