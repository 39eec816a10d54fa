/*
 * Builds a node that writes to and reads from a string signal kept by SignalsManager under a
 * variable GUID. Triggering the Set flow input copies the string from the value input into the
 * signal and then calls Run. The Value output fetches the signal's current string through GetValue
 * each time it is read. MakeIO relies on the order of the two static type lists, and both
 * constructors end by resolving the signal, throwing if the GUID does not map to a StringSignal.
 */
using System;
using System.Collections.Generic;

using Worldbuilder.Nodes;
using NodeFactory = WorldBuilder.Nodes.NodeFactory;
using WBType = WorldBuilder.Nodes.NodeFactory.VarType;
using NodeFile = Worldbuilder.Nodes.FileIO.NodeFile;
using NodeFileEntry = Worldbuilder.Nodes.FileIO.NodeFileEntry;

using WorldBuilder.Nodes.IO;
using WorldBuilder.Signals;

using UnityEngine;

namespace WorldBuilder.Nodes
{
    public class StringSignalNode : NodeBase, INodeBase
    {
        /// <summary>
        /// Index 0 is the flow connector and index 1 the string connector in each list, matching
        /// the positions MakeIO reads.
        /// </summary>
        private static List<NodeFactory.VarType> m_InputTypes = new List<NodeFactory.VarType>
        {
            NodeFactory.VarType.Flow,
            NodeFactory.VarType.String
        };

        private static List<NodeFactory.VarType> m_OutputTypes = new List<NodeFactory.VarType>
        {
            NodeFactory.VarType.Flow,
            NodeFactory.VarType.String
        };


        public static string NODE_GUID { get { return "81ed2705-b96d-49f1-bf9e-f134ead387c5"; } }
        public static string NODE_CLASS_NAME { get { return "String Signal"; } }
        public override System.Guid NodeClassGuid { get { return Guid.Parse(NODE_GUID); } }
        public override string NodeClassName { get { return NODE_CLASS_NAME; } }
        public static bool IsSearchable { get { return false; } }

        public static List<NodeFactory.VarType> InputTypes { get { return m_InputTypes; } }
        public static List<NodeFactory.VarType> OutputTypes { get { return m_OutputTypes; } }

        private InputBase m_FlowInput;
        private OutputBase m_FlowOutput;
        private InputBase m_StringInput;
        private StringOutput m_StringOutput;

        private Guid m_VarGuid;
        private StringSignal m_StringSignal;

        public StringSignalNode(NodeTree nodeTree, Guid varGuid)
            : base(nodeTree, Guid.NewGuid(),
                  null,           // no NodeFileEntry
                  m_InputTypes,
                  m_OutputTypes,
                  VarMode.notAVariable)
        {
            m_VarGuid = varGuid;

            FindSignal();
        }

        public StringSignalNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry)
            : base(nodeTree, nodeFileEntry.Identity, nodeFileEntry,
                  m_InputTypes,
                  m_OutputTypes,
                  VarMode.notAVariable)
        {

            // When the entry stores no extra string, the empty GUID is parsed, and FindSignal
            // throws unless a StringSignal is registered under it. A stored string that is not a
            // GUID makes Guid.Parse throw.
            string varguidstr = nodeFileEntry.ExtraDataStringId != NodeTree.INVALID_GUID ? nodeFile.StringList[nodeFileEntry.ExtraDataStringId] : Guid.Empty.ToString();
            m_VarGuid = Guid.Parse(varguidstr);
            FindSignal();
        }

        protected override void MakeIO(NodeFileEntry nodeFileEntry)
        {
            m_FlowInput = Inputs[0];
            m_FlowInput.DisplayName = "Set";
            m_FlowInput.RunAction = RunAction;

            m_StringInput = Inputs[1];
            m_StringInput.DisplayName = "value";
            
            m_FlowOutput = Outputs[0];
            
            // Outputs[1] must be a StringOutput; otherwise the cast yields null and the next line
            // throws.
            m_StringOutput = Outputs[1] as StringOutput;
            m_StringOutput.DisplayName = "Value";
            // Hands GetValue to the output as its value getter, tying the output to the signal.
            m_StringOutput.SetGetValueFunc(GetValue);
        }

        private void FindSignal()
        {
            // A signal registered under this GUID with another type also casts to null and throws.
            m_StringSignal = SignalsManager.Instance.GetValueByGuid(m_VarGuid) as StringSignal;
            if (m_StringSignal is null)
            {
                m_IsValid = false;
                throw new Exception(string.Format("SignalsManager.Instance.GetValueByGuid( {0} ) is null.", m_VarGuid));
            }
        }

        /// <summary>
        /// Re-resolves on each call and updates only m_IsValid; m_StringSignal itself is not
        /// refreshed.
        /// </summary>
        public override bool Validate()
        {
            var signal = SignalsManager.Instance.GetValueByGuid(m_VarGuid) as StringSignal;
            m_IsValid = signal is not null;
            return m_IsValid;
        }

        private void RunAction()
        {
            // If no signal was resolved, the write is skipped, yet Run still continues the flow.
            m_StringSignal?.ChangeValue(m_StringInput.GetString());
            Run();
        }

        /// <summary>
        /// Logs an error and returns an empty string when no signal is resolved.
        /// </summary>
        private string GetValue()
        {
            if (m_StringSignal is null)
            {
                UnityEngine.Debug.LogError("m_StringValue is null.");
                return "";
            }

            return m_StringSignal.Value;
        }
    }
}
