/*
 * Answers whether the entry at a given index is currently selected in a multi-selection.
 */
namespace WorldBuilder.UI
{

    public interface IUIMultiSelection
    {
        bool IsSelectedByIndex(int index);
    }
}
