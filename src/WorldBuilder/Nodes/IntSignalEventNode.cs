/*
 * Turns each change of one IntSignal into graph flow. The node subscribes to the signal's
 * OnValueChanged, records the old and new values, and runs its flow output. The two value outputs
 * read those recorded fields through delegates, so they report the latest change and 0 before any
 * change. MakeIO throws if the signal id does not resolve, so construction fails for a missing
 * signal, and DestroyNode removes the subscription.
 */
using Newtonsoft.Json;
using System;
using UnityEngine;
using Worldbuilder.Nodes.FileIO;
using WorldBuilder.Core;
using WorldBuilder.Core.Components;
using WorldBuilder.Nodes.IO;
using WorldBuilder.Signals;

namespace WorldBuilder.Nodes
{
    public class IntSignalEventNode : NodeBase, INodeBase
    {
        public static string NODE_GUID { get { return "107d35e7-2884-476c-9ecf-583e5e4645e2"; } }

        public static string NODE_CLASS_NAME { get { return "Int Signal Event"; } }

        public override Guid NodeClassGuid { get { return Guid.Parse(NODE_GUID); } }

        public override string NodeClassName { get { return NODE_CLASS_NAME; } }

        /// Can be found in the array of node creation in the FilterContextMenu
        public static bool IsSearchable { get { return false; } }

        OutputBase m_FlowOutput;

        IntOutput m_OldValueOutput;
        IntOutput m_NewValueOutput;

        Guid m_VarGuid;
        int m_OldValue;
        int m_NewValue;

        /// <summary>
        /// Creates a new node for the given signal id, with a fresh node identity and unconnected
        /// pins.
        /// </summary>
        public IntSignalEventNode(NodeTree nodeTree, Guid varGuid)
            : base(nodeTree, Guid.NewGuid())
        {
            // Assigned before MakeIO because the exception message there formats m_VarGuid.
            m_VarGuid = varGuid;
            MakeIO( NodeInstanceGuid,
                    varGuid,
                    Guid.NewGuid(), NodeTree.INVALID_GUID,
                    Guid.NewGuid(), NodeTree.INVALID_GUID,
                    Guid.NewGuid(), NodeTree.INVALID_GUID);
        }

        public IntSignalEventNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry)
            : base(nodeTree, nodeFileEntry.Identity)
        {
            // The signal id is stored as a string in nodeFile.StringList. When ExtraDataStringId
            // is INVALID_GUID, INVALID_GUID_STRING is parsed instead, and MakeIO looks that id up
            // like any other.
            string varGuid = (nodeFileEntry.ExtraDataStringId != NodeTree.INVALID_GUID) ? nodeFile.StringList[nodeFileEntry.ExtraDataStringId] : NodeTree.INVALID_GUID_STRING;
            m_VarGuid = Guid.Parse(varGuid);
            MakeIO(nodeFileEntry.Identity, 
                m_VarGuid, 
                nodeFileEntry.Outputs[0].Identity, nodeFileEntry.Outputs[0].ConnectionGuid, 
                nodeFileEntry.Outputs[1].Identity, nodeFileEntry.Outputs[1].ConnectionGuid, 
                nodeFileEntry.Outputs[2].Identity, nodeFileEntry.Outputs[2].ConnectionGuid);

            GroupGuid = nodeFileEntry.GroupGuid;
        }

        private void MakeIO(Guid nodeInstanceGuid, Guid varGuid, 
            Guid flowOutputId, Guid flowOutputRef,
            Guid oldValueOutputId, Guid oldValueOutputRef,
            Guid newValueOutputId, Guid newValueOutputRef)
        {
            // Outputs are added in saved-index order (0 flow, 1 old value, 2 new value), which is
            // the order the file constructor reads them back.
            m_FlowOutput = new OutputBase(NodeTree, nodeInstanceGuid, flowOutputId, "On Value Changed", NodeFactory.VarType.Flow, SYMBOL_FLOW);
            m_FlowOutput.InputReference = flowOutputRef;
            Outputs.Add(m_FlowOutput);

            m_OldValueOutput = new IntOutput(NodeTree, nodeInstanceGuid, oldValueOutputId, GetOldValue, false, "Number");
            m_OldValueOutput.InputReference = oldValueOutputRef;
            m_OldValueOutput.DisplayName = "Old Value";
            Outputs.Add(m_OldValueOutput);

            m_NewValueOutput = new IntOutput(NodeTree, nodeInstanceGuid, newValueOutputId, GetNewValue, false, "Number");
            m_NewValueOutput.InputReference = newValueOutputRef;
            m_NewValueOutput.DisplayName = "New Value";
            Outputs.Add(m_NewValueOutput);

            // The pins are created before this check, so the throw leaves a node that has outputs
            // but no subscription.
            IntSignal intSignal = SignalsManager.Instance.GetValueByGuid(varGuid) as IntSignal;
            if (intSignal != null)
            {
                intSignal.OnValueChanged += OnValueChanged;
            }
            else
            {
                m_IsValid = false;
                throw new Exception(string.Format("SignalsManager.Instance.GetValueByGuid( {0} ) is null.", m_VarGuid));
            }
        }

        /// <summary>
        /// Unlike construction, a missing signal here only marks the node invalid; it does not
        /// throw.
        /// </summary>
        public override bool Validate()
        {
            IntSignal intSignal = SignalsManager.Instance.GetValueByGuid(m_VarGuid) as IntSignal;
            m_IsValid = intSignal != null;
            return m_IsValid;
        }

        public override void DestroyNode()
        {
            IntSignal intSignal = SignalsManager.Instance.GetValueByGuid(m_VarGuid) as IntSignal;
            if (intSignal != null)
            {
                intSignal.OnValueChanged -= OnValueChanged; // a deleted node no longer listens
            }
            base.DestroyNode();
        }

        public void RunAction()
        {
            Run();
        }

        int GetOldValue()
        {
            return m_OldValue;
        }

        int GetNewValue()
        {
            return m_NewValue;
        }

        /// <summary>
        /// Stores both values before calling RunAction, so downstream nodes that read the old-value
        /// and new-value outputs during Run see this change.
        /// </summary>
        void OnValueChanged(int oldValue, int newValue)
        {
            m_OldValue = oldValue;
            m_NewValue = newValue;
            RunAction();
        }
    }
}
