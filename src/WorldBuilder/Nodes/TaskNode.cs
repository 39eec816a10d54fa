/*
 * Node that holds an ordered list of named tasks, each tied to one flow output, and tracks which
 * task is current. When flow reaches its input, RunAction fires the current task's output without
 * advancing the task. SetNextTask and SetCurrentTask move the current task and maintain each
 * entry's Done flag. A task-list output hands out the live description. Loading restores the extra
 * flow outputs and the task list from JSON, then makes the first task current and pending.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Worldbuilder.Nodes.FileIO;
using WorldBuilder.Nodes.IO;
using UnityEngine.UIElements;
using UnityEngine;

namespace WorldBuilder.Nodes
{
    public class TaskNode : NodeBase, INodeBase
    {
        #region Node class definition

        public static string NODE_GUID { get { return "3835b89e-fb77-4bb7-b2d8-37bd97e380ff"; } }
        public static string NODE_CLASS_NAME { get { return "Tasks"; } }
        public override Guid NodeClassGuid { get { return Guid.Parse(NODE_GUID); } }
        public override string NodeClassName { get { return NODE_CLASS_NAME; } }

        #endregion Node class definition

        [Serializable]
        public class TaskEntry
        {
            /// <summary>
            /// This is the identity of the task's flow output among the node's Outputs; RunAction
            /// finds the output by it.
            /// </summary>
            public Guid OutputGuid;
            public string TaskName;
            /// <summary>
            /// Set once the task has been current and was moved past; cleared again on load and
            /// when the whole list completes.
            /// </summary>
            public bool Done;
        }

        public class TaskDescription
        {
            public List<TaskEntry> TaskList = new List<TaskEntry>();
            public string CurrentTask = "";
            /// <summary>
            /// Builds a new list of task names, in list order, on each call.
            /// </summary>
            public List<string> StringList()
            {
                List<string> stringList = new List<string>();

                foreach (var task in TaskList)
                {
                    stringList.Add(task.TaskName);
                }
                return stringList;
            }
        }

        private Dictionary<Guid, string> m_ConnectorList = new Dictionary<Guid, string>();

        private InputBase m_FlowInput;
        private OutputBase m_TaskEntryListOutput;

        private TaskDescription m_TaskDescription = new TaskDescription();
        private TextField m_TextField;
        private VisualElement m_TextBackground;
        private Button m_PlusButton;
        StyleColor m_TextDefaultColor;
        string m_TaskNameInInputField;

        StyleColor TextWarningColor
        {
            get
            {
                return new Color(0.98046875f, 0.6875f, 0.6875f);
            }
        }

        public TaskDescription GetTaskDescription {  get { return m_TaskDescription; } }

        public TaskNode(NodeTree nodeTree, Guid nodeInstanceGuid) :
            base(nodeTree, nodeInstanceGuid)
        {
            // A new node starts with one flow input, the task-list output, no task outputs, an
            // empty task list and an empty current task.
            m_FlowInput = new InputBase(NodeTree, nodeInstanceGuid, Guid.NewGuid(), "", NodeFactory.VarType.Flow, NodeBase.SYMBOL_FLOW);
            m_FlowInput.RunAction = RunAction;
            Inputs.Add(m_FlowInput);
            // The lambda returns the node's description when the output is read, so readers see
            // later changes to its task list.
            m_TaskEntryListOutput =
                new TaskDescriptionOutput(
                    NodeTree,
                    nodeInstanceGuid,
                    Guid.NewGuid(),
                    new Func<TaskDescription>(() => {  return GetTaskDescription; }),
                    "Task Description");
            m_TaskEntryListOutput.DisplayName = "Task List";
            Outputs.Add(m_TaskEntryListOutput);
        }

        public TaskNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) :
            base(nodeTree, nodeFileEntry.Identity)
        {
            m_FlowInput = new InputBase(NodeTree, nodeFileEntry.Identity, nodeFileEntry.Inputs[0].Identity, "", NodeFactory.VarType.Flow, NodeBase.SYMBOL_FLOW);
            m_FlowInput.OutputReference = nodeFileEntry.Inputs[0].ConnectionGuid;
            m_FlowInput.RunAction = RunAction;
            Inputs.Add(m_FlowInput);
            m_TaskEntryListOutput =
                new TaskDescriptionOutput(
                    NodeTree,
                    nodeFileEntry.Identity,
                    nodeFileEntry.Outputs[0].Identity,
                    new Func<TaskDescription>(() => { return GetTaskDescription; }),
                    "Task Description");
            m_TaskEntryListOutput.InputReference = nodeFileEntry.Outputs[0].ConnectionGuid;
            m_TaskEntryListOutput.DisplayName = "Task List";
            Outputs.Add(m_TaskEntryListOutput);
            Title = nodeFileEntry.Title;

            // Additional Task outputs
            for (int i = 1; i < nodeFileEntry.Outputs.Count; i++)
            {
                // The loop starts at 1 because output 0 is the task-list output. Each later entry
                // restores a task flow output with its stored id and connection.
                var element = nodeFileEntry.Outputs[i];
                OutputBase output = new OutputBase(NodeTree, NodeInstanceGuid, element.Identity, "", NodeFactory.VarType.Flow, SYMBOL_CIRCLE_FILLED);
                output.InputReference = element.ConnectionGuid;
                Outputs.Add(output);
            }

            string serializedData;
            if (nodeFileEntry.ExtraDataStringId != NodeTree.INVALID_GUID)
            {
                serializedData = nodeFile.StringList[nodeFileEntry.ExtraDataStringId];
                // The extra-data string holds the task entries as JSON, with their output ids,
                // names and Done flags.
                m_TaskDescription.TaskList = JsonConvert.DeserializeObject<List<TaskEntry>>(serializedData);
                foreach (TaskEntry task in m_TaskDescription.TaskList)
                {
                    // Saved progress is discarded, so every task starts not done.
                    task.Done = false;
                }
                // With tasks A and B, the current task becomes A. SetCurrentTask then marks A done
                // and clears it again as the new task, leaving A current and pending. An empty
                // list leaves the current task empty.
                m_TaskDescription.CurrentTask = m_TaskDescription.TaskList.Count > 0 ? m_TaskDescription.TaskList[0].TaskName : "";
                SetCurrentTask(m_TaskDescription.CurrentTask);
            }
            GroupGuid = nodeFileEntry.GroupGuid;
        }

        public void SetNextTask()
        {
            // If the task list is empty, no tasks
            if (m_TaskDescription.TaskList.Count == 0)
            {
                m_TaskDescription.CurrentTask = "";
                return;
            }

            // Move the current task to true
            TaskEntry currentTask = FindTask(m_TaskDescription.CurrentTask);
            // An empty current name makes FindTask return the first task, so that task is the one
            // marked done.
            if (currentTask != null)
                currentTask.Done = true;

            // Check if there is tasks that has not been done
            foreach (var task in m_TaskDescription.TaskList)
            {
                // The scan picks the first pending task in list order, not the one after the
                // current task. For example, with A, B and C, after jumping from A to C, finishing
                // C moves to B.
                if (!task.Done)
                {
                    // Move current task
                    m_TaskDescription.CurrentTask = task.TaskName;
                    return;
                }
            }

            // All is done, reset the list to all false
            foreach (var task in m_TaskDescription.TaskList)
            {
                task.Done = false;
            }
            // When all tasks are done the list wraps back to the first. With A, B and C and C
            // current, C is marked done, none is pending, all are reset and A becomes current.
            m_TaskDescription.CurrentTask = m_TaskDescription.TaskList[0].TaskName;
        }

        public void SetCurrentTask(int index)
        {
            // An index outside the list is ignored without changing anything.
            if (index >= 0 && m_TaskDescription.TaskList.Count > index)
            {
                SetCurrentTask(
                    m_TaskDescription.TaskList[index].TaskName);
            }
        }

        public void SetCurrentTask(string taskName)
        {
            // If the task list is empty, no tasks
            if (m_TaskDescription.TaskList.Count == 0)
            {
                // With no tasks, the name is stored as given, even though no entry can match it.
                m_TaskDescription.CurrentTask = taskName;
                return;
            }

            // Mark the current task as done
            TaskEntry currentTask = FindTask(m_TaskDescription.CurrentTask);
            if (currentTask != null)
                currentTask.Done = true;
            
            // If the name matches no entry, the current task stays as it was but is left marked
            // done.
            TaskEntry newTask = FindTask(taskName);
            if (newTask != null)
            {
                newTask.Done = false;
                m_TaskDescription.CurrentTask = taskName;
            }
        }

        private TaskEntry FindTask(string taskName)
        {
            // A null or empty name stands for the first task when the list has entries.
            if (string.IsNullOrEmpty(taskName) && m_TaskDescription.TaskList.Count > 0)
                return m_TaskDescription.TaskList[0];
            // Matching ignores case by lowering both sides; with duplicate names, the first match
            // in list order wins.
            string name = taskName.ToLower();
            foreach (TaskEntry task in m_TaskDescription.TaskList)
            {
                if (task.TaskName.ToLower() == name)
                    return task;
            }
            return null;
        }

        int TaskNameToIndex(string name)
        {
            name = name.ToLower();
            for (int i = 0; i < m_TaskDescription.TaskList.Count; i++)
            {
                if (name ==  m_TaskDescription.TaskList[i].TaskName.ToLower())
                    return i;
            }
            if (name == "next")
                return -2;
            return -1;
        }

        public void RunAction()
        {
            // Only the current task's output fires; moving to another task is left to SetNextTask
            // and SetCurrentTask.
            TaskEntry task = FindTask(m_TaskDescription.CurrentTask);
            if (task == null)
                return;
            OutputBase output = FindOutput(task.OutputGuid);
            InputBase input = NodeTree.FindInput(output.InputReference);
            // When FindInput returns null, nothing runs.
            input?.RunAction();
        }
    }
}
