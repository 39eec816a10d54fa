/*
 * Execute hands the command to the current CommandSystemBase, doing nothing when there is none.
 */
using WorldBuilder.Plugins;

namespace WorldBuilder.Core.Commands
{
    public abstract class Command
    {
        public void Execute()
        {
            CommandSystemBase.Instance?.ExecuteCommand(this);
        }

        public abstract bool Do(IReferenceProvider referenceProvider);
    }
}
