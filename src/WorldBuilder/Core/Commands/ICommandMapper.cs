/*
 * Registers a command map entry, with an option to override an existing one.
 */
namespace WorldBuilder.Core.Commands
{
    public interface ICommandMapper
    {
        void Register(CommandMapEntry entry, bool overrideExisting = false);
    }
}
