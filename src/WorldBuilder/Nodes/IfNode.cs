/*
 * Branching node that, when flow reaches it, reads a bool condition and passes flow on through
 * either its true or its false output. It creates its flow input, condition input and two flow
 * outputs itself in a private MakeIO. MakeIO is fed fresh ids for a new node, or the ids and
 * connections stored in a file entry. RunAction is bound to the flow input; it looks up the
 * connected downstream input in the node tree and runs it.
 */
using System;
using Newtonsoft.Json;
using Worldbuilder.Nodes.FileIO;
using WorldBuilder.Nodes.IO;

namespace WorldBuilder.Nodes
{
    public class IfNode : NodeBase, INodeBase
    {
        #region Node class definition

        public static string NODE_GUID { get { return "724156c8-3521-49f3-ab62-2db197ed6660"; } }
        public static string NODE_CLASS_NAME { get { return "If"; } }
        public override Guid NodeClassGuid { get { return Guid.Parse(NODE_GUID); } }
        public override string NodeClassName { get { return NODE_CLASS_NAME; } }

        #endregion Node class definition
        private InputBase m_BoolInput;
        private OutputBase m_IfTrueOutput;
        private OutputBase m_IfFalseOutput;

        public IfNode(NodeTree nodeTree, Guid nodeInstanceGuid) :
            base(nodeTree, nodeInstanceGuid)
        {
            // A new node gets fresh connector ids, and every connection is INVALID_GUID, meaning
            // nothing is linked yet.
            MakeIO(nodeInstanceGuid,
                Guid.NewGuid(), NodeTree.INVALID_GUID,
                Guid.NewGuid(), NodeTree.INVALID_GUID,
                Guid.NewGuid(), NodeTree.INVALID_GUID,
                Guid.NewGuid(), NodeTree.INVALID_GUID);
        }

        public IfNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) :
            base(nodeTree, nodeFileEntry.Identity)
        {
            // The file entry must hold at least two inputs and two outputs, taken in the same
            // order MakeIO adds them: flow, condition, true, false.
            MakeIO(
                nodeFileEntry.Identity,
                nodeFileEntry.Inputs[0].Identity,
                nodeFileEntry.Inputs[0].ConnectionGuid,
                nodeFileEntry.Inputs[1].Identity,
                nodeFileEntry.Inputs[1].ConnectionGuid,
                nodeFileEntry.Outputs[0].Identity,
                nodeFileEntry.Outputs[0].ConnectionGuid,
                nodeFileEntry.Outputs[1].Identity,
                nodeFileEntry.Outputs[1].ConnectionGuid);

            GroupGuid = nodeFileEntry.GroupGuid;
        }

        private void MakeIO(
                Guid nodeInstanceGuid,
                Guid flowInputId,
                Guid flowInputRef,
                Guid boolInputId,
                Guid boolInputRef,
                Guid ifTrueOutputId,
                Guid ifTrueOutRef,
                Guid ifFalseOutputId,
                Guid ifFalseOutputRef)
        {
            InputBase flow = new InputBase(NodeTree, nodeInstanceGuid, flowInputId, "", NodeFactory.VarType.Flow, NodeBase.SYMBOL_FLOW);
            flow.OutputReference = flowInputRef;
            // Other nodes trigger this node by invoking this input's RunAction, just as RunAction
            // below does for the next node.
            flow.RunAction = RunAction;
            Inputs.Add(flow);
            m_BoolInput = new InputBase(NodeTree, nodeInstanceGuid, boolInputId, "condition", NodeFactory.VarType.Bool, NodeBase.SYMBOL_CIRCLE_FILLED);
            m_BoolInput.OutputReference = boolInputRef;
            Inputs.Add(m_BoolInput);
            m_IfTrueOutput = new OutputBase(NodeTree, nodeInstanceGuid, ifTrueOutputId, "true", NodeFactory.VarType.Flow, NodeBase.SYMBOL_FLOW);
            m_IfTrueOutput.InputReference = ifTrueOutRef;
            Outputs.Add(m_IfTrueOutput);
            m_IfFalseOutput = new OutputBase(NodeTree, nodeInstanceGuid, ifFalseOutputId, "false", NodeFactory.VarType.Flow, NodeBase.SYMBOL_FLOW);
            m_IfFalseOutput.InputReference = ifFalseOutputRef;
            Outputs.Add(m_IfFalseOutput);
        }

        public void RunAction()
        {
            bool res = m_BoolInput.GetBool();
            // The else-if also tests res, so a true condition with an unconnected true output runs
            // nothing rather than falling through to the false branch.
            if (res && m_IfTrueOutput.InputReference != NodeTree.INVALID_GUID)
            {
                // A reference that finds no input in the tree is skipped without running anything.
                InputBase next = NodeTree.FindInput(m_IfTrueOutput.InputReference);
                if (next != null)
                    next.RunAction.Invoke();
            }
            else if (!res && m_IfFalseOutput.InputReference != NodeTree.INVALID_GUID)
            {
                InputBase next = NodeTree.FindInput(m_IfFalseOutput.InputReference);
                if (next != null)
                    next.RunAction.Invoke();
            }
        }
    }
}
