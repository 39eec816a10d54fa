/*
 * Adds Undo, taking the same reference provider as Do.
 */
using WorldBuilder.Plugins;

namespace WorldBuilder.Core.Commands
{
    public abstract class UndoableCommand : Command
    {
        public abstract bool Undo(IReferenceProvider referenceProvider);
    }
}
