/*
 * A flow node that picks which outgoing flow to follow by matching a text input against a list of
 * named branch entries. When the flow input fires, RunAction reads the text input and falls back
 * to the base Run if the input is unconnected, the text is empty, or no entry matches. When an
 * entry matches, it finds the output whose guid the entry stores and fires the input linked to
 * that output directly. The loading constructor rebuilds the fixed ports by position (flow input,
 * text input, default output), adds one extra flow output for each remaining file output, and
 * restores the branch list from a JSON string.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.Nodes.IO;

namespace WorldBuilder.Nodes
{
    public class BranchOnTextNode : NodeBase, INodeBase
    {
        /// <summary>
        /// Stored as JSON in the file's string list; OutputGuid ties the entry to one of the extra
        /// outputs that the loading constructor rebuilds.
        /// </summary>
        [Serializable]
        public class BranchEntry
        {
            public Guid OutputGuid;
            public string BranchName;
        }

        public static string NODE_GUID => "493d95c8-89e1-4508-8945-288cbb938934";
        public static string NODE_CLASS_NAME => "Branch On Text";
        public override Guid NodeClassGuid => Guid.Parse(NODE_GUID);
        public override string NodeClassName => NODE_CLASS_NAME;
        /// <summary>
        /// Filled from JSON when a node is loaded; if the file entry has no extra data, it stays as
        /// this empty list.
        /// </summary>
        public List<BranchEntry> m_BranchList = new List<BranchEntry>();

        private Dictionary<Guid, string> m_ConnectorList = new Dictionary<Guid, string>();

        private InputBase m_FlowInput;
        private InputBase m_KeyInput;
        private OutputBase m_DefaultFlowOutput;

        private TextField m_TextField;
        private VisualElement m_TextBackground;
        private Button m_PlusButton;
        private StyleColor m_TextDefaultColor;
        private StyleColor TextWarningColor => new Color(0.98046875f, 0.6875f, 0.6875f);
        private string m_TaskNameInInputField;

        public BranchOnTextNode(NodeTree nodeTree, Guid nodeInstanceGuid) : base(nodeTree, nodeInstanceGuid)
        {
            // The flow input must be added first and the text input second, because the loading
            // constructor reads file inputs back by index 0 and 1.
            m_FlowInput = new InputBase(NodeTree, nodeInstanceGuid, Guid.NewGuid(), "", NodeFactory.VarType.Flow, SYMBOL_FLOW);
            m_FlowInput.RunAction = RunAction;
            Inputs.Add(m_FlowInput);

            m_KeyInput = new InputBase(NodeTree, nodeInstanceGuid, Guid.NewGuid(), "text", NodeFactory.VarType.String, SYMBOL_CIRCLE);
            // Starts unconnected; RunAction checks HasValidConnection before it reads the string.
            m_KeyInput.OutputReference = NodeTree.INVALID_GUID;
            Inputs.Add(m_KeyInput);

            m_DefaultFlowOutput = new OutputBase(NodeTree, nodeInstanceGuid, Guid.NewGuid(), "Default", NodeFactory.VarType.Flow, SYMBOL_FLOW);
            // The default output is always Outputs[0]; any branch outputs come after it.
            m_DefaultFlowOutput.InputReference = NodeTree.INVALID_GUID;
            Outputs.Add(m_DefaultFlowOutput);
        }

        public BranchOnTextNode(NodeTree nodeTree, Worldbuilder.Nodes.FileIO.NodeFile nodeFile, Worldbuilder.Nodes.FileIO.NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity)
        {
            m_FlowInput = new InputBase(NodeTree, nodeFileEntry.Identity, nodeFileEntry.Inputs[0].Identity, "", NodeFactory.VarType.Flow, SYMBOL_FLOW);
            m_FlowInput.OutputReference = nodeFileEntry.Inputs[0].ConnectionGuid;
            m_FlowInput.RunAction = RunAction;
            Inputs.Add(m_FlowInput);

            m_KeyInput = new InputBase(NodeTree, nodeFileEntry.Identity, nodeFileEntry.Inputs[1].Identity, "text", NodeFactory.VarType.String, SYMBOL_CIRCLE);
            m_KeyInput.OutputReference = nodeFileEntry.Inputs[1].ConnectionGuid;
            Inputs.Add(m_KeyInput);

            m_DefaultFlowOutput = new OutputBase(NodeTree, nodeFileEntry.Identity, nodeFileEntry.Outputs[0].Identity, "Default", NodeFactory.VarType.Flow, SYMBOL_FLOW);
            m_DefaultFlowOutput.InputReference = nodeFileEntry.Outputs[0].ConnectionGuid;
            Outputs.Add(m_DefaultFlowOutput);

            Title = nodeFileEntry.Title;
            // Starting at 1 skips the default output already built from Outputs[0], so a file
            // entry with three outputs gives two branch outputs.
            for (int i = 1; i < nodeFileEntry.Outputs.Count; i++)
            {
                var output = new OutputBase(NodeTree, NodeInstanceGuid, nodeFileEntry.Outputs[i].Identity, "", NodeFactory.VarType.Flow, SYMBOL_CIRCLE_FILLED);
                output.InputReference = nodeFileEntry.Outputs[i].ConnectionGuid;
                Outputs.Add(output);
            }

            GroupGuid = nodeFileEntry.GroupGuid;
            // Without extra data there are no branch entries, so every key falls through to Run.
            if (nodeFileEntry.ExtraDataStringId == NodeTree.INVALID_GUID)
                return;

            var jsonString = nodeFile.StringList[nodeFileEntry.ExtraDataStringId];
            m_BranchList = JsonConvert.DeserializeObject<List<BranchEntry>>(jsonString);
        }

        /// <summary>
        /// Compares case-insensitively and returns the index of the first matching entry. A name of
        /// "next" gives -2 only when no entry is called "next"; any other miss gives -1. For
        /// entries ["Yes","No"], "NO" gives 1.
        /// </summary>
        private int BranchNameToIndex(string name)
        {
            name = name.ToLower();
            for (int i = 0; i < m_BranchList.Count; i++)
            {
                if (name == m_BranchList[i].BranchName.ToLower())
                {
                    return i;
                }
            }

            if (name == "next")
            {
                return -2;
            }

            return -1;
        }

        /// <summary>
        /// Uses an exact, case-sensitive comparison and returns the first match, so with duplicate
        /// names the earlier entry wins; returns null when nothing matches.
        /// </summary>
        private BranchEntry FindBranch(string keyString)
        {
            foreach (var branchEntry in m_BranchList)
            {
                if (branchEntry.BranchName == keyString)
                {
                    return branchEntry;
                }
            }

            return null;
        }

        public void RunAction()
        {
            if (!m_KeyInput.HasValidConnection())
            {
                Run();
                return;
            }
            else
            {
                var keyString = m_KeyInput.GetString();

                if (string.IsNullOrEmpty(keyString))
                {
                    Run();
                    return;
                }

                // The match is case-sensitive here, so a key of "yes" does not select an entry
                // named "Yes".
                var branchEntry = FindBranch(keyString);

                if (branchEntry == null)
                {
                    Run();
                    return;
                }

                // Fires the input connected to the matched output instead of calling Run. If
                // nothing is connected, the null-conditional call does nothing and execution stops
                // at this node.
                var output = FindOutput(branchEntry.OutputGuid);
                var input = NodeTree.FindInput(output.InputReference);

                input?.RunAction();
            }
        }
    }
}
