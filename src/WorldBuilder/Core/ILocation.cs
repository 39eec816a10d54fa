/*
 * Read-only name and project, location and logic paths of a location.
 */
namespace WorldBuilder.Core
{
    public interface ILocation
    {
        string Name { get; }
        string ProjectPath { get; }
        string LocationPath { get; }
        string LogicPath { get; }
    }
}
