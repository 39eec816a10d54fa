/*
 * Implements a timer node that adds the frame time each time flow reaches it and offers the
 * running total as a float output. Flow entering the first input adds Time.deltaTime and then
 * continues through the flow output via Run. Flow entering the reset input only sets the total to
 * zero and does not continue the flow. The total is kept in m_Result, read on demand by the float
 * output, and starts at zero again when a node is loaded from a file.
 */
using System;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Newtonsoft.Json;
using static WorldBuilder.Nodes.NodeFactory;
using Worldbuilder.Nodes.FileIO;
using WorldBuilder.Nodes.IO;

namespace WorldBuilder.Nodes
{
    public class TimerNode : NodeBase, INodeBase
    {
        public static string NODE_GUID { get { return "4685ffe9-90a8-4d26-8c8b-3054bb0e718a"; } }
        public static string NODE_CLASS_NAME { get { return "Timer"; } }


        public override Guid NodeClassGuid { get { return Guid.Parse(NODE_GUID); } }
        public override string NodeClassName { get { return NODE_CLASS_NAME; } }


        private float m_Result = 0;

        private InputBase m_ResetInput;

        public TimerNode(NodeTree nodeTree, Guid nodeInstanceGuid) : base(nodeTree, nodeInstanceGuid)
        {
            AddIO(nodeInstanceGuid, Guid.NewGuid(), NodeTree.INVALID_GUID, Guid.NewGuid(), NodeTree.INVALID_GUID, Guid.NewGuid(), NodeTree.INVALID_GUID, Guid.NewGuid(), NodeTree.INVALID_GUID);
        }

        public TimerNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity)
        {
            // Reads inputs 0 and 1 and outputs 0 and 1 from the file entry, and these must match
            // the order in which AddIO adds them: flow in, reset, flow out, total.
            AddIO(nodeFileEntry.Identity, nodeFileEntry.Inputs[0].Identity, nodeFileEntry.Inputs[0].ConnectionGuid, nodeFileEntry.Inputs[1].Identity, nodeFileEntry.Inputs[1].ConnectionGuid, nodeFileEntry.Outputs[0].Identity, nodeFileEntry.Outputs[0].ConnectionGuid, nodeFileEntry.Outputs[1].Identity, nodeFileEntry.Outputs[1].ConnectionGuid);
            GroupGuid = nodeFileEntry.GroupGuid;
        }

        private void AddIO(Guid owner, Guid flowInId, Guid flowInConnectId, 
            Guid resetInId, Guid resetInConnectId,
            Guid flowOutId, Guid flowOutConnectId,
            Guid timeTotalOutId, Guid timeTotalConnectionId)
        {
            //input1
            var input1 = new InputBase(NodeTree, owner, flowInId, "", VarType.Flow, SYMBOL_FLOW);
            input1.OutputReference = flowInConnectId;
            input1.RunAction = RunAction;
            Inputs.Add(input1);

            m_ResetInput = new InputBase(NodeTree, owner, resetInId, "reset", VarType.Flow, SYMBOL_FLOW);
            m_ResetInput.OutputReference = resetInConnectId;
            m_ResetInput.RunAction = ResetAction;
            Inputs.Add(m_ResetInput);

            //output1
            var output = new OutputBase(NodeTree, owner, flowOutId, "Start", VarType.Flow, SYMBOL_FLOW);
            output.InputReference = flowOutConnectId;
            Outputs.Add(output);

            // The getter reads the field each time it is called, so every read returns the current
            // total rather than the value at creation.
            var output2 = new FloatOutput(NodeTree, owner, timeTotalOutId,
                () =>
                {
                    return m_Result;
                }, canEdit: false, "Decimal Number");
            output2.InputReference = timeTotalConnectionId;
            output2.DisplayName = "total Seconds";
            Outputs.Add(output2);
        }

        public void RunAction()
        {
            // Adds one frame's delta on every call, so three calls at 0.02 seconds give 0.06 even
            // when all three happen in the same frame.
            m_Result += Time.deltaTime;
            Run();
        }

        private void ResetAction()
        {
            m_Result = 0;
        }
    }
}
