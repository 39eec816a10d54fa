/*
 * A theme name, and a loader call that turns off theme selection.
 */
namespace WorldBuilder.Plugins
{
    public interface ITheme
    {
        string ThemeName { get; }
    }
}

namespace WorldBuilder.Plugins.Themes
{
    public interface IUIThemeLoader
    {
        void DontAllowThemeSelection();
    }
}
