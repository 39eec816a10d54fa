/*
 * Runs as a flow step. When its Show input fires, it asks the hopper reference to show a warning
 * popup with Ok and Cancel buttons, taking the title and message from two string inputs. The
 * button pressed decides which of two flow outputs fires. The static type lists give the base
 * constructor one flow input, two string inputs and two flow outputs. MakeIO assumes Inputs and
 * Outputs already hold connectors in that order; it names them and wires the Show callback.
 */
using System;
using System.Collections.Generic;
using Worldbuilder.Nodes.FileIO;
using WorldBuilder.Nodes.IO;

namespace WorldBuilder.Nodes
{
    public class PopupWarningNode : NodeBase
    {
        public static string NODE_GUID => "c0435aba-11cd-4df5-b49f-cdc5b99195ee";
        public static string NODE_CLASS_NAME => "Popup (Warning)";

        static List<NodeFactory.VarType> m_InputTypes;
        static List<NodeFactory.VarType> m_OutputTypes;
        InputBase m_ShowPopup;
        InputBase m_TitleInput;
        InputBase m_MessageInput;
        OutputBase m_OkFlowOut;
        OutputBase m_CancelFlowOut;

        /// <summary>
        /// List order sets connector indices: inputs are Show, title, message; output 0 is Ok and
        /// output 1 is Cancel.
        /// </summary>
        static PopupWarningNode()
        {
            m_InputTypes = new List<NodeFactory.VarType>();
            m_InputTypes.Add(NodeFactory.VarType.Flow);
            m_InputTypes.Add(NodeFactory.VarType.String);
            m_InputTypes.Add(NodeFactory.VarType.String);

            m_OutputTypes = new List<NodeFactory.VarType>();
            m_OutputTypes.Add(NodeFactory.VarType.Flow);
            m_OutputTypes.Add(NodeFactory.VarType.Flow);
        }

        public PopupWarningNode(NodeTree nodeTree, Guid nodeInstanceGuid) : base(nodeTree, nodeInstanceGuid, null,
            m_InputTypes, m_OutputTypes, VarMode.notAVariable)
        {

        }

        public PopupWarningNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity,
    nodeFileEntry, m_InputTypes, m_OutputTypes, VarMode.notAVariable)
        {

        }

        protected override void MakeIO(NodeFileEntry nodeFileEntry)
        {
            m_ShowPopup = Inputs[0];
            m_ShowPopup.DisplayName = "Show";
            // Firing the Show flow input calls ShowPopup.
            m_ShowPopup.RunAction = () => { ShowPopup(); };

            m_TitleInput = Inputs[1];
            m_TitleInput.DisplayName = "title";

            m_MessageInput = Inputs[2];
            m_MessageInput.DisplayName = "message";

            m_OkFlowOut = Outputs[0];
            m_OkFlowOut.DisplayName = "Ok";
            m_CancelFlowOut = Outputs[1];
            m_CancelFlowOut.DisplayName = "Cancel";
        }

        private void ShowPopup()
        {
            // Title and message are read when Show fires; each button is passed as a label and
            // callback pair.
            NodeTree.ReferenceProvider.HopperReference.ShowWarningPopup(m_TitleInput.GetString(), m_MessageInput.GetString(),
                ("Ok", () => { OnClickOK(); }), ("Cancel", () => { OnClickCancel(); }));
        }

        private void OnClickOK()
        {
            // Fires only from the Ok button callback.
            RunFlowOutput(m_OkFlowOut);
        }

        private void OnClickCancel()
        {
            // Fires only from the Cancel button callback, so flow continues on one branch per
            // click.
            RunFlowOutput(m_CancelFlowOut);
        }


        public override Guid NodeClassGuid => Guid.Parse(NODE_GUID);

        public override string NodeClassName => NODE_CLASS_NAME;

        public static List<NodeFactory.VarType> InputTypes => m_InputTypes;

        public static List<NodeFactory.VarType> OutputTypes => m_OutputTypes;
    }
}
