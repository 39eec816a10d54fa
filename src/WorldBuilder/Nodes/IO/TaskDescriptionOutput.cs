/*
 * Exposes a TaskNode.TaskDescription as a node output, read through a supplied delegate or through
 * the default getter, which forwards a connected linked input's description and otherwise returns
 * the stored one. StringOutput supplies only the shared connector state, and the type is reset to
 * TaskDescription after the base constructor.
 */
namespace WorldBuilder.Nodes.IO
{
    using System;

    public class TaskDescriptionOutput : StringOutput
    {
        private TaskNode.TaskDescription m_TaskDescription;
        private Func<TaskNode.TaskDescription> GetTaskDescription;
        public TaskNode.TaskDescription TaskDescriptionValue
        {
            get { return GetTaskDescription(); }
            set
            {
                m_TaskDescription = value;
            }
        }
        /// <summary>
        /// The result can be null: the stored field starts null, and an input's GetTaskDescription
        /// returns null when unconnected or wired to another output kind.
        /// </summary>
        private TaskNode.TaskDescription InternalGetTaskDescription()
        {
            if (LinkedInputReference != NodeTree.INVALID_GUID)
            {
                var linkedInput = NodeTree.FindInput(LinkedInputReference);
                if (linkedInput.HasValidConnection())
                {
                    return linkedInput.GetTaskDescription();
                }
            }

            return m_TaskDescription;
        }
        public TaskDescriptionOutput(NodeTree nodeTree, Guid ownerGuid, Guid outputGuid, Func<TaskNode.TaskDescription> getValue, string displayName = "Task Description") : base(nodeTree, ownerGuid, outputGuid, null, canEditValue:false, displayName)
        {
            if (getValue != null)
            {
                GetTaskDescription = getValue;
            }
            else
            {
                GetTaskDescription = InternalGetTaskDescription;
            }

            Type = NodeFactory.VarType.TaskDescription;
        }
    }
}
