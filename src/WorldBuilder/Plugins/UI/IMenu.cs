/*
 * A menu that rebuilds itself, optionally with a named item opened.
 */
namespace WorldBuilder.Plugins.UI
{
    public interface IMenu
    {
        void Rebuild(string openItem = "");
    }
}
