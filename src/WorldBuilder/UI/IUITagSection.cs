/*
 * Declares three empty interfaces in two namespaces whose names differ only in capitalization.
 */
namespace WorldBuilder.UI
{
    public interface IUITagSection
    {
    }

    public interface IUITag
    {
    }
}

namespace Worldbuilder.UI
{
    public interface IUITableDragAndDropManipulator
    {
    }
}
