/*
 * Reads and writes one boolean signal from SignalsManager. The base constructor creates the
 * sockets from the static type lists. The MakeIO override then picks them out by index and wires
 * them up. Triggering the "Set" flow input runs RunAction, which pushes the connected bool into
 * the signal through ChangeValue and then continues the flow. The "Value" output reads the
 * signal's current Value through GetValue. FindSignal caches the signal after the base constructor
 * has finished, and it throws if the signal is missing.
 */
using System;
using System.Collections.Generic;
using WorldBuilder.Nodes.IO;
using Worldbuilder.Nodes.FileIO;
using UnityEngine;
using WorldBuilder.Signals;

namespace WorldBuilder.Nodes
{
    public class BoolSignalNode : NodeBase
    {
        public static string NODE_GUID => "95cc31a3-f076-4af5-a8d9-b7b9cdb0fca4";
        public static string NODE_CLASS_NAME => "Bool Signal";
        public override Guid NodeClassGuid => Guid.Parse(NODE_GUID);
        public override string NodeClassName => NODE_CLASS_NAME;

        InputBase m_FlowInput;
        InputBase m_BoolInput;

        OutputBase m_FlowOutput;
        BoolOutput m_BoolOutput;

        Guid m_VarGuid;

        BoolSignal m_BoolSignal = null;

        public static bool IsSearchable => false;

        /// <summary>
        /// The order of these types fixes the socket indices used in MakeIO. Inputs[0] and
        /// Outputs[0] are flow, and Inputs[1] and Outputs[1] are bool.
        /// </summary>
        static List<NodeFactory.VarType> m_InputTypes = new List<NodeFactory.VarType>()
            {
                NodeFactory.VarType.Flow,
                NodeFactory.VarType.Bool
            };

        static List<NodeFactory.VarType> m_OutputTypes = new List<NodeFactory.VarType>()
        {
            NodeFactory.VarType.Flow,
            NodeFactory.VarType.Bool
        };

        public static List<NodeFactory.VarType> InputTypes => m_InputTypes;
        public static List<NodeFactory.VarType> OutputTypes => m_OutputTypes;

        public BoolSignalNode(NodeTree nodeTree, Guid varGuid) : base(nodeTree, Guid.NewGuid(), null, m_InputTypes, m_OutputTypes, VarMode.notAVariable)
        {
            m_VarGuid = varGuid;

            FindSignal();
        }
        public BoolSignalNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes, VarMode.notAVariable)
        {
            // The signal guid is stored as text in the file's string list. When ExtraDataStringId
            // is INVALID_GUID, INVALID_GUID_STRING is parsed instead.
            string guidStr = nodeFileEntry.ExtraDataStringId != NodeTree.INVALID_GUID ? nodeFile.StringList[nodeFileEntry.ExtraDataStringId] : NodeTree.INVALID_GUID_STRING;
            m_VarGuid = Guid.Parse(guidStr);

            FindSignal();
        }
        /// <summary>
        /// Expects Inputs and Outputs to already hold their sockets in the order of m_InputTypes
        /// and m_OutputTypes, because it indexes them directly.
        /// </summary>
        protected override void MakeIO(NodeFileEntry nodeFileEntry)
        {
            m_FlowInput = Inputs[0];
            m_FlowInput.DisplayName = "Set";
            m_FlowInput.RunAction = RunAction;

            m_BoolInput = Inputs[1];
            m_BoolInput.DisplayName = "value";

            m_FlowOutput = Outputs[0];
            m_BoolOutput = Outputs[1] as BoolOutput;
            m_BoolOutput.DisplayName = "Value";
            m_BoolOutput.SetGetValueFunc(GetValue);
        }
        /// <summary>
        /// Caches the signal in m_BoolSignal so that RunAction and GetValue skip the lookup.
        /// m_VarGuid must be set before this is called.
        /// </summary>
        void FindSignal()
        {
            m_BoolSignal = SignalsManager.Instance.GetValueByGuid(m_VarGuid) as BoolSignal;

            if (m_BoolSignal == null)
            {
                m_IsValid = false;
                throw new Exception($"SignalsManager.Instance.GetValueByGuid( {m_VarGuid} ) is null.");
            }
        }

        /// <summary>
        /// Only refreshes m_IsValid; the cached m_BoolSignal is left unchanged.
        /// </summary>
        public override bool Validate()
        {
            BoolSignal sig = SignalsManager.Instance.GetValueByGuid(m_VarGuid) as BoolSignal;
            m_IsValid = sig != null;
            return m_IsValid;
        }

        void RunAction()
        {
            // When no signal is cached, ChangeValue is skipped, but Run still continues the flow.
            m_BoolSignal?.ChangeValue(m_BoolInput.GetBool());
            Run();
        }
        bool GetValue()
        {
            // Logs the problem and reports false instead of throwing.
            if (m_BoolSignal == null)
            {
                Debug.LogError("m_BoolSignal is null.");
                return false;
            }
            return m_BoolSignal.Value;
        }

    }
}
