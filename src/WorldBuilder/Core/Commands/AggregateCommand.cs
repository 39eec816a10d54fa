/*
 * Undoable command that may merge another command via TryCombine; MarkAsCompleted sets IsComplete,
 * which nothing here resets.
 */
using WorldBuilder.Plugins;

namespace WorldBuilder.Core.Commands
{
    public abstract class AggregateCommand : UndoableCommand
    {
        private bool m_IsComplete;
        public bool IsComplete => m_IsComplete;

        public void MarkAsCompleted()
        {
            m_IsComplete = true;
        }
        public abstract bool TryCombine(IReferenceProvider referenceProvider, AggregateCommand command);
    }
}
