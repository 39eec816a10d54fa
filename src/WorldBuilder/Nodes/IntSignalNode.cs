/*
 * Builds a graph node bound to an integer signal that SignalsManager holds under a variable GUID.
 * Triggering its Set flow input writes the int input's value into the signal and then calls Run.
 * Its Value output takes GetValue as its getter, which reads the signal's current value. Both
 * constructors give NodeBase the two static type lists, record the GUID and resolve the signal,
 * throwing when the GUID maps to no IntSignal.
 */
using System;
using System.Collections.Generic;

using NodeFactory = WorldBuilder.Nodes.NodeFactory;
using WBType = WorldBuilder.Nodes.NodeFactory.VarType;
using NodeFile = Worldbuilder.Nodes.FileIO.NodeFile;
using NodeFileEntry = Worldbuilder.Nodes.FileIO.NodeFileEntry;

using WorldBuilder.Nodes.IO;
using WorldBuilder.Signals;

using UnityEngine;

namespace WorldBuilder.Nodes
{
    public class IntSignalNode : NodeBase, INodeBase
    {
        /// <summary>
        /// Order matters: MakeIO treats index 0 of each list as the flow connector and index 1 as
        /// the int connector.
        /// </summary>
        private static List<NodeFactory.VarType> m_InputTypes = new List<NodeFactory.VarType>
        {
            NodeFactory.VarType.Flow,
            NodeFactory.VarType.Int,
        };

        private static List<NodeFactory.VarType> m_OutputTypes = new List<NodeFactory.VarType>
        {
            NodeFactory.VarType.Flow,
            NodeFactory.VarType.Int
        };


        public static string NODE_GUID { get { return "d10d6027-df06-4e6f-8190-4e6720ddf2b2"; } }
        public static string NODE_CLASS_NAME { get { return "Int Signal"; } }
        public override System.Guid NodeClassGuid { get { return Guid.Parse(NODE_GUID); } }
        public override string NodeClassName { get { return NODE_CLASS_NAME; } }
        public static bool IsSearchable { get { return false; } }

        public static List<NodeFactory.VarType> InputTypes { get { return m_InputTypes; } }
        public static List<NodeFactory.VarType> OutputTypes { get { return m_OutputTypes; } }

        private InputBase m_FlowInput;
        private InputBase m_IntInput;
        private OutputBase m_FlowOutput;
        private IntOutput m_IntOutput;

        private Guid m_VarGuid;
        private IntSignal m_IntSignal;

        public IntSignalNode(NodeTree nodeTree, Guid varGuid)
            : base(nodeTree, Guid.NewGuid(),
                  null,           // no NodeFileEntry
                  m_InputTypes,
                  m_OutputTypes,
                  VarMode.notAVariable)
        {
            m_VarGuid = varGuid;
            FindSignal();
        }

        public IntSignalNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry)
            : base(nodeTree, nodeFileEntry.Identity, nodeFileEntry,
                  m_InputTypes,
                  m_OutputTypes,
                  VarMode.notAVariable)
        {

            // With no stored extra string, the empty GUID is parsed instead, and FindSignal then
            // throws unless an IntSignal is registered under it. Guid.Parse also throws if the
            // stored string is not a GUID.
            string varguidstr = nodeFileEntry.ExtraDataStringId != NodeTree.INVALID_GUID ? nodeFile.StringList[nodeFileEntry.ExtraDataStringId] : Guid.Empty.ToString();
            m_VarGuid = Guid.Parse(varguidstr);

            FindSignal();
        }

        protected override void MakeIO(NodeFileEntry nodeFileEntry)
        {
            m_FlowInput = Inputs[0];
            m_FlowInput.DisplayName = "Set";
            m_FlowInput.RunAction = RunAction;

            m_IntInput = Inputs[1];
            m_IntInput.DisplayName = "value";

            m_FlowOutput = Outputs[0];
            // Outputs[1] must be an IntOutput; otherwise the as cast gives null and the next line
            // throws.
            m_IntOutput = Outputs[1] as IntOutput;
            m_IntOutput.DisplayName = "Value";
            // Hands GetValue to the output as its value getter, so the output follows the signal
            // rather than a stored number.
            m_IntOutput.SetGetValueFunc(GetValue);
        }

        private void FindSignal()
        {
            // The as cast also yields null when the GUID maps to a signal of another type, so that
            // case throws too.
            m_IntSignal = SignalsManager.Instance.GetValueByGuid(m_VarGuid) as IntSignal;
            if (m_IntSignal is null)
            {
                m_IsValid = false;
                throw new Exception(string.Format("SignalsManager.Instance.GetValueByGuid( {0} ) is null.", m_VarGuid));
            }
        }

        /// <summary>
        /// Looks the signal up again instead of relying on m_IntSignal, and reports the result
        /// through m_IsValid without throwing.
        /// </summary>
        public override bool Validate()
        {
            var signal = SignalsManager.Instance.GetValueByGuid(m_VarGuid) as IntSignal;
            m_IsValid = signal is not null;
            return m_IsValid;
        }

        private void RunAction()
        {
            // When no signal was resolved, the write is skipped but Run still continues the flow.
            m_IntSignal?.ChangeValue(m_IntInput.GetInt());
            Run();
        }

        /// <summary>
        /// Logs an error and returns 0 when no signal is resolved, so readers of the output still
        /// get a number.
        /// </summary>
        private int GetValue()
        {
            if (m_IntSignal is null)
            {
                UnityEngine.Debug.LogError("m_IntValue is null.");
                return 0;
            }

            return m_IntSignal.Value;
        }
    }
}
