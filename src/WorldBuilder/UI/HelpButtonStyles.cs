/*
 * Plain enum, not flags, picking one help button look: Default, Flow and Subpage are 0 to 2, and
 * Window is 4.
 */
namespace WorldBuilder.UI
{

    public enum HelpButtonStyles
    {
        Default,
        Flow,
        Subpage,
        Window = 4
    }
}
