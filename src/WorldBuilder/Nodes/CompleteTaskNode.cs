/*
 * A flow node that moves the task state of a connected TaskNode forward and then continues its
 * flow. Its inputs are a flow input (index 0) and a task-description input (index 1), and it has
 * one flow output. When flow arrives, RunAction follows the task-description connection to a
 * TaskDescriptionOutput, finds the TaskNode that owns it, and either calls SetNextTask or jumps to
 * a stored index with SetCurrentTask before calling Run. The choice and the index are restored
 * from a JSON TaskExtraData record; without one they default to advancing and index 0.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine.UIElements;
using Worldbuilder.Nodes.FileIO;
using WorldBuilder.Nodes.IO;

namespace WorldBuilder.Nodes
{
    public class CompleteTaskNode : NodeBase, INodeBase
    {
        public static string NODE_GUID => "2ff75ea5-7493-4c1d-91cf-bda27c408c6e";
        public static string NODE_CLASS_NAME => "Complete Task";
        public override Guid NodeClassGuid => Guid.Parse(NODE_GUID);
        public override string NodeClassName => NODE_CLASS_NAME;

        private InputBase m_FlowInput;
        private InputBase m_TaskDescriptionInput;
        private OutputBase m_FlowOutput;
        /// <summary>
        /// When true, RunAction advances to the next task; when false, it jumps to m_SelectedIndex.
        /// </summary>
        private bool m_GoNextIsChecked;
        private int m_SelectedIndex;
        private Toggle m_GoNextToggle;
        private DropdownField m_NextStateDropDown;

        public CompleteTaskNode(NodeTree nodeTree, Guid nodeInstanceGuid) : base(nodeTree, nodeInstanceGuid)
        {
            m_FlowInput = new InputBase(NodeTree, nodeInstanceGuid, Guid.NewGuid(), "", NodeFactory.VarType.Flow, SYMBOL_FLOW);
            m_FlowInput.OutputReference = WorldBuilder.Nodes.NodeTree.INVALID_GUID;
            m_FlowInput.RunAction = RunAction;
            Inputs.Add(m_FlowInput);

            m_TaskDescriptionInput = new InputBase(NodeTree, nodeInstanceGuid, Guid.NewGuid(), "Task Entry List", NodeFactory.VarType.TaskDescription, SYMBOL_CIRCLE_FILLED);
            m_TaskDescriptionInput.OutputReference = WorldBuilder.Nodes.NodeTree.INVALID_GUID;
            Inputs.Add(m_TaskDescriptionInput);

            m_FlowOutput = new OutputBase(NodeTree, nodeInstanceGuid, Guid.NewGuid(), "Task", NodeFactory.VarType.Flow, SYMBOL_FLOW);
            m_FlowOutput.InputReference = WorldBuilder.Nodes.NodeTree.INVALID_GUID;
            Outputs.Add(m_FlowOutput);

            // A new node advances to the next task by default; m_SelectedIndex keeps its default
            // value of 0.
            m_GoNextIsChecked = true;
        }

        public CompleteTaskNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity)
        {
            m_FlowInput = new InputBase(NodeTree, nodeFileEntry.Identity, nodeFileEntry.Inputs[0].Identity, "", NodeFactory.VarType.Flow, SYMBOL_FLOW);
            m_FlowInput.OutputReference = nodeFileEntry.Inputs[0].ConnectionGuid;
            m_FlowInput.RunAction = RunAction;
            Inputs.Add(m_FlowInput);

            m_TaskDescriptionInput = new InputBase(NodeTree, nodeFileEntry.Identity, nodeFileEntry.Inputs[1].Identity, "Task", NodeFactory.VarType.TaskDescription, SYMBOL_CIRCLE_FILLED);
            m_TaskDescriptionInput.OutputReference = nodeFileEntry.Inputs[1].ConnectionGuid;
            Inputs.Add(m_TaskDescriptionInput);

            m_FlowOutput = new OutputBase(NodeTree, nodeFileEntry.Identity, nodeFileEntry.Outputs[0].Identity, "", NodeFactory.VarType.Flow, SYMBOL_FLOW);
            m_FlowOutput.InputReference = nodeFileEntry.Outputs[0].ConnectionGuid;
            Outputs.Add(m_FlowOutput);

            // The JSON record supplies both settings; an entry without extra data gets the same
            // defaults as a new node.
            if (nodeFileEntry.ExtraDataStringId != WorldBuilder.Nodes.NodeTree.INVALID_GUID)
            {
                var jsonString = nodeFile.StringList[nodeFileEntry.ExtraDataStringId];
                var jsonData = JsonConvert.DeserializeObject<TaskExtraData>(jsonString);
                m_GoNextIsChecked = jsonData.NextIsChecked;
                m_SelectedIndex = jsonData.SelectedIndex;
            }
            else
            {
                m_SelectedIndex = 0;
                m_GoNextIsChecked = true;
            }
            GroupGuid = nodeFileEntry.GroupGuid;
        }

        public void RunAction()
        {
            // With no task-description connection, the task step is skipped but flow still
            // continues through Run.
            if (!m_TaskDescriptionInput.HasValidConnection())
            {
                Run();
                return;
            }
            else
            {
                var taskDescriptionOutput = NodeTree.FindOutput(m_TaskDescriptionInput.OutputReference) as TaskDescriptionOutput;
                // If the connection does not lead to a TaskDescriptionOutput, or its owner is not
                // a TaskNode, the method returns without calling Run, so flow stops here.
                if (taskDescriptionOutput == null) return;
                var taskNode = NodeTree.FindNode(taskDescriptionOutput.OwnerGuid) as TaskNode;
                if (taskNode == null) return;

                if(m_GoNextIsChecked)
                {
                    taskNode.SetNextTask();
                }
                else
                {
                    taskNode.SetCurrentTask(m_SelectedIndex);
                }

                // Run is called only after the task state has changed, so nodes further along see
                // the new task.
                Run();
            }
        }

        /// <summary>
        /// The field names are the JSON keys in stored files, so renaming them would stop saved
        /// settings from loading.
        /// </summary>
        [Serializable]
        private class TaskExtraData
        {
            public bool NextIsChecked;
            public int SelectedIndex;
        }
    }
}
