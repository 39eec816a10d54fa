/*
 * Turns changes of a FloatSignal into a flow event. The node subscribes to the signal that
 * SignalsManager finds by its variable guid, and each change stores the old and new values before
 * running the node. Two float outputs expose those stored values through callbacks, so downstream
 * nodes read the values of the latest change. The subscription is made in MakeIO and removed in
 * DestroyNode, and Validate rechecks that the signal still exists.
 */
using System;
using WorldBuilder.Nodes.IO;
using WorldBuilder.Signals;
using Worldbuilder.Nodes.FileIO;

namespace WorldBuilder.Nodes
{
    public class FloatSignalEventNode : NodeBase, INodeBase
    {
        OutputBase m_FlowOutput;
        FloatOutput m_OldValueOutput;
        FloatOutput m_NewValueOutput;

        /// <summary>
        /// Guid of the FloatSignal this node listens to; Validate and DestroyNode use it to look
        /// the signal up again.
        /// </summary>
        Guid m_VarGuid;
        /// <summary>
        /// Both values stay 0 until the first change arrives.
        /// </summary>
        float m_OldValue = 0.0f;
        float m_NewValue = 0.0f;

        public static string NODE_GUID => "1664cfc9-0c43-4d45-99f1-9aef1c46a61a";
        public static string NODE_CLASS_NAME => "Float Signal Event";

        public override Guid NodeClassGuid => Guid.Parse( NODE_GUID );
        public override string NodeClassName => NODE_CLASS_NAME;

        public static bool IsSearchable => false;

        public FloatSignalEventNode( NodeTree nodeTree, Guid varGuid )
            : base( nodeTree, Guid.NewGuid() )
        {
            m_VarGuid = varGuid;

            MakeIO( NodeInstanceGuid, varGuid, Guid.NewGuid(), NodeTree.INVALID_GUID, Guid.NewGuid(), NodeTree.INVALID_GUID, Guid.NewGuid(), NodeTree.INVALID_GUID );
        }

        public FloatSignalEventNode( NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry )
            : base( nodeTree, nodeFileEntry.Identity )
        {
            // The variable guid is stored as an extra string. When no string id is set, the
            // invalid guid string is parsed instead, and Guid.Parse throws on any string that is
            // not a guid.
            var nodeFileEntryExtraDataString = nodeFileEntry.ExtraDataStringId != NodeTree.INVALID_GUID ? nodeFile.StringList[ nodeFileEntry.ExtraDataStringId ] : NodeTree.INVALID_GUID_STRING;
            m_VarGuid = Guid.Parse(nodeFileEntryExtraDataString);

            // Output positions 0, 1 and 2 match the order in which MakeIO adds flow, old value and
            // new value.
            MakeIO( nodeFileEntry.Identity, m_VarGuid, nodeFileEntry.Outputs[ 0 ].Identity, nodeFileEntry.Outputs[ 0 ].ConnectionGuid,
                                                nodeFileEntry.Outputs[ 1 ].Identity, nodeFileEntry.Outputs[ 1 ].ConnectionGuid,
                                                nodeFileEntry.Outputs[ 2 ].Identity, nodeFileEntry.Outputs[ 2 ].ConnectionGuid );

            GroupGuid = nodeFileEntry.GroupGuid;
        }

        void MakeIO( Guid nodeInstanceGuid, Guid varGuid, Guid flowOutputId, Guid flowOutputRef, Guid oldValueOutputId, Guid oldValueOutputRef, Guid newValueOutputId, Guid newValueOutputRef )
        {
            m_FlowOutput = new OutputBase( NodeTree, nodeInstanceGuid, flowOutputId, "On Value Changed", NodeFactory.VarType.Flow, SYMBOL_FLOW );
            m_FlowOutput.InputReference = flowOutputRef;

            Outputs.Add( m_FlowOutput );

            m_OldValueOutput = new FloatOutput( NodeTree, nodeInstanceGuid, oldValueOutputId, GetOldValue, false, "Decimal Number" );
            m_OldValueOutput.InputReference = oldValueOutputRef;
            m_OldValueOutput.DisplayName = "Old Value";

            Outputs.Add( m_OldValueOutput );

            m_NewValueOutput = new FloatOutput( NodeTree, nodeInstanceGuid, newValueOutputId, GetNewValue, false, "Decimal Number" );
            m_NewValueOutput.InputReference = newValueOutputRef;
            m_NewValueOutput.DisplayName = "New Value";

            Outputs.Add( m_NewValueOutput );

            // A missing signal marks the node invalid and throws, so construction fails after the
            // outputs have already been added.
            var floatSignal = SignalsManager.Instance.GetValueByGuid( varGuid ) as FloatSignal;
            if( floatSignal != null )
            {
                floatSignal.OnValueChanged += OnValueChanged;
            }
            else
            {
                m_IsValid = false;
                throw new Exception( $"SignalsManager.Instance.GetValueByGuid( {m_VarGuid} ) is null." );
            }
        }

        public override bool Validate()
        {
            var floatSignal = SignalsManager.Instance.GetValueByGuid( m_VarGuid ) as FloatSignal;
            m_IsValid = floatSignal != null;

            return m_IsValid;
        }

        public override void DestroyNode()
        {
            var floatSignal = SignalsManager.Instance.GetValueByGuid( m_VarGuid ) as FloatSignal;
            if( floatSignal != null )
            {
                floatSignal.OnValueChanged -= OnValueChanged; // a deleted node no longer listens
            }
            base.DestroyNode();
        }

        public void RunAction()
        {
            base.Run();
        }

        float GetOldValue()
        {
            return m_OldValue;
        }

        float GetNewValue()
        {
            return m_NewValue;
        }

        /// <summary>
        /// Example: for a change from 2.5 to 4.0, both values are stored first, so during the run
        /// Old Value yields 2.5 and New Value yields 4.0.
        /// </summary>
        void OnValueChanged( float oldValue, float newValue )
        {
            m_OldValue = oldValue;
            m_NewValue = newValue;

            RunAction();
        }
    }
}
