/*
 * Reads and writes a FloatSignal from a node graph. The base class receives the static Flow and
 * Float type lists for inputs and outputs. The MakeIO override takes the resulting ports by
 * position, names them, and hooks the Set flow input to RunAction and the value output to
 * GetValue. The signal is looked up once by guid through SignalsManager and cached in
 * m_FloatSignal.
 */
using System;
using System.Collections.Generic;
using WorldBuilder.Nodes.IO;
using WorldBuilder.Signals;
using Worldbuilder.Nodes.FileIO;

namespace WorldBuilder.Nodes
{
    public class FloatSignalNode : NodeBase, INodeBase
    {
        /// <summary>
        /// Order matters: in both lists MakeIO reads position 0 as the flow port and position 1 as
        /// the float port.
        /// </summary>
        static List<NodeFactory.VarType> m_InputTypes = new List<NodeFactory.VarType>()
            {
                NodeFactory.VarType.Flow,
                NodeFactory.VarType.Float
            };
        static List<NodeFactory.VarType> m_OutputTypes = new List<NodeFactory.VarType>()
            {
                NodeFactory.VarType.Flow,
                NodeFactory.VarType.Float
            };

        InputBase m_FlowInput;
        InputBase m_FloatInput;

        OutputBase m_FlowOutput;
        FloatOutput m_FloatOutput;

        Guid m_VarGuid;
        FloatSignal m_FloatSignal;

        public static string NODE_GUID => "58703b0a-6a45-4f9b-aeb1-9cd8612c5762";
        public static string NODE_CLASS_NAME => "Float Signal";

        public override Guid NodeClassGuid => Guid.Parse( NODE_GUID );
        public override string NodeClassName => NODE_CLASS_NAME;

        public static bool IsSearchable => false;

        public static List<NodeFactory.VarType> InputTypes => m_InputTypes;
        public static List<NodeFactory.VarType> OutputTypes => m_OutputTypes;

        public FloatSignalNode( NodeTree nodeTree, Guid varGuid )
            : base( nodeTree, Guid.NewGuid(), null, m_InputTypes, m_OutputTypes, VarMode.notAVariable )
        {
            m_VarGuid = varGuid;

            FindSignal();
        }

        public FloatSignalNode( NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry )
            : base( nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes, VarMode.notAVariable )
        {
            var nodeFileEntryExtraDataString = nodeFileEntry.ExtraDataStringId != NodeTree.INVALID_GUID ? nodeFile.StringList[ nodeFileEntry.ExtraDataStringId ] : NodeTree.INVALID_GUID_STRING;
            // With no extra string id, the invalid guid string is parsed; any string that is not a
            // guid makes Guid.Parse throw before FindSignal runs.
            m_VarGuid = Guid.Parse(nodeFileEntryExtraDataString);
            FindSignal();
        }

        protected override void MakeIO( NodeFileEntry nodeFileEntry )
        {
            m_FlowInput = Inputs[ 0 ];
            m_FlowInput.DisplayName = "Set";
            m_FlowInput.RunAction = RunAction;

            m_FloatInput = Inputs[ 1 ];
            m_FloatInput.DisplayName = "value";

            m_FlowOutput = Outputs[ 0 ];

            m_FloatOutput = Outputs[ 1 ] as FloatOutput;
            m_FloatOutput.DisplayName = "Value";
            m_FloatOutput.SetGetValueFunc( GetValue );
        }

        void FindSignal()
        {
            m_FloatSignal = SignalsManager.Instance.GetValueByGuid( m_VarGuid ) as FloatSignal;
            if( m_FloatSignal == null )
            {
                m_IsValid = false;
                throw new Exception( $"SignalsManager.Instance.GetValueByGuid( {m_VarGuid} ) is null." );
            }
        }

        /// <summary>
        /// Looks the signal up afresh and updates only m_IsValid; m_FloatSignal keeps the instance
        /// that FindSignal cached.
        /// </summary>
        public override bool Validate()
        {
            var floatSignal = SignalsManager.Instance.GetValueByGuid( m_VarGuid ) as FloatSignal;
            m_IsValid = floatSignal != null;

            return m_IsValid;
        }

        /// <summary>
        /// Pushes the float input's current value into the signal, then continues the flow. With no
        /// cached signal the write is skipped, but Run still happens.
        /// </summary>
        void RunAction()
        {
            m_FloatSignal?.ChangeValue( m_FloatInput.GetFloat() );
            Run();
        }

        /// <summary>
        /// Reads the signal live, so the output reflects its latest value; a missing signal logs an
        /// error and yields 0.
        /// </summary>
        float GetValue()
        {
            if( m_FloatSignal == null )
            {
                UnityEngine.Debug.LogError( "m_FloatSignal is null." );
                return 0.0f;
            }

            return m_FloatSignal.Value;
        }
    }
}
