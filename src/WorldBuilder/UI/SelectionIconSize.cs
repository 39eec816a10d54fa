/*
 * Plain enum choosing the standard or large icon in IUISelection's icon Add overload.
 */
namespace WorldBuilder.UI
{
    public enum SelectionIconSize
    {
        Standard,
        Large
    }
}
