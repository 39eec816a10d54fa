/*
 * Turns a change of a boolean signal held by SignalsManager into a run of the graph. Building the
 * sockets also subscribes OnValueChanged to that signal. If the signal can't be found, the node is
 * marked invalid and construction throws. On each change the old and new values are stored in
 * fields before Run is called. The Old Value and New Value outputs read those fields back through
 * their value functions. DestroyNode removes the subscription, and Validate looks the signal up
 * again to refresh m_IsValid.
 */
using System;
using WorldBuilder.Nodes.IO;
using Worldbuilder.Nodes.FileIO;
using WorldBuilder.Signals;

namespace WorldBuilder.Nodes
{
    public class BoolSignalEventNode : NodeBase
    {
        public static string NODE_GUID => "c6eae7fa-1bd8-44c1-a64d-7acf9c484950";
        public static string NODE_CLASS_NAME => "Bool Signal Event";
        public override Guid NodeClassGuid => Guid.Parse(NODE_GUID);
        public override string NodeClassName => NODE_CLASS_NAME;

        OutputBase m_FlowOutput;
        BoolOutput m_OldValueOutput;
        BoolOutput m_NewValueOutput;

        /// <summary>
        /// Key of the signal in SignalsManager. It is kept so that Validate and DestroyNode can
        /// look the signal up again.
        /// </summary>
        Guid m_VarGuid;
        /// <summary>
        /// Values from the most recent change. Both stay false until the signal first changes.
        /// </summary>
        bool m_OldValue;
        bool m_NewValue;

        public static bool IsSearchable => false;
        /// <summary>
        /// A new node gets a fresh instance guid, three fresh output ids and no connections.
        /// </summary>
        public BoolSignalEventNode(NodeTree nodeTree, Guid varGuid) : base(nodeTree, Guid.NewGuid())
        {
            m_VarGuid = varGuid;

            MakeIO(NodeInstanceGuid, varGuid,
                Guid.NewGuid(), NodeTree.INVALID_GUID,
                Guid.NewGuid(), NodeTree.INVALID_GUID,
                Guid.NewGuid(), NodeTree.INVALID_GUID);

        }
        public BoolSignalEventNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity)
        {
            // The signal guid is saved as text in the file's string list, indexed by
            // ExtraDataStringId. When that id is INVALID_GUID, INVALID_GUID_STRING is parsed
            // instead, which gives INVALID_GUID.
            string guidStr = nodeFileEntry.ExtraDataStringId != NodeTree.INVALID_GUID ? nodeFile.StringList[nodeFileEntry.ExtraDataStringId] : NodeTree.INVALID_GUID_STRING;
            m_VarGuid = Guid.Parse(guidStr);

            // Outputs are read by position: 0 is flow, 1 is the old value and 2 is the new value.
            // This is the same order in which MakeIO adds them, so reordering either breaks
            // loading of saved graphs.
            MakeIO(nodeFileEntry.Identity, m_VarGuid,
                nodeFileEntry.Outputs[0].Identity, nodeFileEntry.Outputs[0].ConnectionGuid,
                nodeFileEntry.Outputs[1].Identity, nodeFileEntry.Outputs[1].ConnectionGuid,
                nodeFileEntry.Outputs[2].Identity, nodeFileEntry.Outputs[2].ConnectionGuid);

            GroupGuid = nodeFileEntry.GroupGuid;
        }

        void MakeIO(Guid nodeInstanceGuid, Guid varGuid, Guid flowOutputId, Guid flowOutputRef, Guid oldValueOutputId, Guid oldValueOutputRef, Guid newValueOutputId, Guid newValueOutputRef)
        {
            m_FlowOutput = new OutputBase(NodeTree, nodeInstanceGuid, flowOutputId, "On Value Changed", NodeFactory.VarType.Flow, SYMBOL_FLOW);
            m_FlowOutput.InputReference = flowOutputRef;
            Outputs.Add(m_FlowOutput);

            // GetOldValue is passed as the value function, so the output returns m_OldValue at the
            // moment it is read.
            m_OldValueOutput = new BoolOutput(NodeTree, nodeInstanceGuid, oldValueOutputId, GetOldValue, false, "Boolean");
            m_OldValueOutput.InputReference = oldValueOutputRef;
            m_OldValueOutput.DisplayName = "Old Value";
            Outputs.Add(m_OldValueOutput);

            m_NewValueOutput = new BoolOutput(NodeTree, nodeInstanceGuid, newValueOutputId, GetNewValue, false, "Boolean");
            m_NewValueOutput.InputReference = newValueOutputRef;
            m_NewValueOutput.DisplayName = "New Value";
            Outputs.Add(m_NewValueOutput);

            // Subscribing here means both constructors subscribe. The exception message uses
            // m_VarGuid, so the field has to be set before MakeIO is called.
            BoolSignal sig = SignalsManager.Instance.GetValueByGuid(varGuid) as BoolSignal;
            if (sig != null)
                sig.OnValueChanged += OnValueChanged; // when create a new node, we will be listening on changed values to call our function.
            else
            {
                m_IsValid = false;
                throw new Exception($"SignalsManager.Instance.GetValueByGuid( {m_VarGuid} ) is null.");
            }

        }

        public override bool Validate()
        {
            BoolSignal sig = SignalsManager.Instance.GetValueByGuid(m_VarGuid) as BoolSignal;
            m_IsValid = sig != null;

            return m_IsValid;
        }

        /// <summary>
        /// Unsubscribing first stops the signal from keeping a delegate to a deleted node, which
        /// would otherwise still run on later changes.
        /// </summary>
        public override void DestroyNode()
        {
            BoolSignal sig = SignalsManager.Instance.GetValueByGuid(m_VarGuid) as BoolSignal;
            if (sig != null)
                sig.OnValueChanged -= OnValueChanged; // a deleted node no longer listens
            base.DestroyNode();
        }

        /// <summary>
        /// The values are stored before RunAction so that nodes downstream which read Old Value or
        /// New Value during the run see this change.
        /// </summary>
        void OnValueChanged(bool oldValue, bool newValue)
        {
            m_OldValue = oldValue;
            m_NewValue = newValue;

            RunAction();
        }

        public void RunAction()
        {
            Run();
        }

        bool GetOldValue()
        {
            return m_OldValue;
        }
        bool GetNewValue()
        {
            return m_NewValue;
        }

    }
}
