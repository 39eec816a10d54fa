/*
 * Reports whether the mouse is in the location view or its work space.
 */
namespace WorldBuilder.Core
{
    public interface IMouseHandler
    {
        bool IsInLocationViewWorkSpace { get; }
        bool IsInLocationView { get; }
    }
}
