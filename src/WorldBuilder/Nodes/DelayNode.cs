/*
 * A flow node that adds up frame time while its start input keeps firing and triggers an "On
 * Delay" flow once that time reaches a duration input. A static constructor declares the port
 * layout once: inputs are flow, flow and float, and outputs are flow, flow and float. Both
 * constructors pass this layout to the base and have empty bodies. The MakeIO override binds the
 * ports by index. Each RunAction call adds Time.deltaTime, calls Run, and fires On Delay when the
 * threshold is met and it is connected. A reset input sets the timer back to zero, and a float
 * output reports the time left.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Worldbuilder.Nodes.FileIO;
using WorldBuilder.Nodes.IO;

namespace WorldBuilder.Nodes
{
    public class DelayNode : NodeBase, INodeBase
    {
        /// <summary>
        /// These lists are shared by all instances; their positions must match the indexes that
        /// MakeIO reads.
        /// </summary>
        private static List<NodeFactory.VarType> m_InputTypes;
        private static List<NodeFactory.VarType> m_OutputTypes;
        public static string NODE_GUID => "479524f2-0d89-40c5-a5df-d599106d562b";
        public static string NODE_CLASS_NAME => "Delay";
        public override Guid NodeClassGuid => Guid.Parse(NODE_GUID);
        public override string NodeClassName => NODE_CLASS_NAME;

        public static List<NodeFactory.VarType> InputTypes => m_InputTypes;
        public static List<NodeFactory.VarType> OutputTypes => m_OutputTypes;

        private float m_PassedTime;

        private InputBase m_StartInput;
        private InputBase m_ResetInput;
        private InputBase m_DurationInput;

        private OutputBase m_FlowOutput;
        private OutputBase m_OnDelayOutput;
        private FloatOutput m_RemainingDurationOutput;

        static DelayNode()
        {
            List<NodeFactory.VarType> inputs = new List<NodeFactory.VarType>();
            inputs.Add(NodeFactory.VarType.Flow);
            inputs.Add(NodeFactory.VarType.Flow);
            inputs.Add(NodeFactory.VarType.Float);
            m_InputTypes = inputs;

            List<NodeFactory.VarType> outputs = new List<NodeFactory.VarType>();
            outputs.Add(NodeFactory.VarType.Flow);
            outputs.Add(NodeFactory.VarType.Flow);
            outputs.Add(NodeFactory.VarType.Float);
            m_OutputTypes = outputs;
        }

        public DelayNode(NodeTree nodeTree, Guid nodeInstanceGuid) : base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes, VarMode.notAVariable)
        {
        }

        public DelayNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes, VarMode.notAVariable)
        {
        }

        /// <summary>
        /// Index order follows the static type lists: Inputs[0] is start, [1] is reset and [2] is
        /// duration; Outputs[1] is On Delay and Outputs[2] is the remaining time.
        /// </summary>
        protected override void MakeIO(NodeFileEntry nodeFileEntry)
        {
            m_StartInput = Inputs[0];
            m_StartInput.RunAction = RunAction;

            m_ResetInput = Inputs[1];
            m_ResetInput.DisplayName = "Reset";
            m_ResetInput.RunAction = ResetTimer;

            m_DurationInput = Inputs[2];
            m_DurationInput.DisplayName = "duration";

            m_OnDelayOutput = Outputs[1];
            m_OnDelayOutput.DisplayName = "On Delay";

            m_RemainingDurationOutput = Outputs[2] as FloatOutput;
            m_RemainingDurationOutput.DisplayName = "remaining";
            // The remaining output gets its value from CalcRemaining, so it reflects the timer
            // whenever it is read.
            m_RemainingDurationOutput.SetGetValueFunc(CalcRemaining);
        }

        public void RunAction()
        {
            // Time only builds up while start keeps firing. If start fires once per frame at 60
            // fps with a duration of 1, On Delay triggers on about the 60th call.
            m_PassedTime += Time.deltaTime;
            Run();

            // The timer has no upper limit, so after the threshold every later call fires On Delay
            // again until the reset input zeroes the timer.
            if (m_PassedTime >= m_DurationInput.GetFloat() && m_OnDelayOutput.InputReference != WorldBuilder.Nodes.NodeTree.INVALID_GUID)
            {
                NodeTree.Inputs[m_OnDelayOutput.InputReference].ExecuteRunAction();
            }
        }

        private void ResetTimer()
        {
            m_PassedTime = 0;
        }

        /// <summary>
        /// Keeps the result between 0 and the duration: with a duration of 5, 2 seconds passed
        /// gives 3, and 7 seconds passed gives -2, which is clamped to 0.
        /// </summary>
        private float CalcRemaining()
        {
            return Mathf.Clamp(m_DurationInput.GetFloat() - m_PassedTime, 0, m_DurationInput.GetFloat());
        }
    }
}
