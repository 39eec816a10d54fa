/*
 * Exposes an event that hands subscribers an IUIMenuPage, on which they can register menu items.
 */
using System;

namespace WorldBuilder.UI
{

    public interface ISubMenu
    {
        event Action<IUIMenuPage> OnMenuBuild;
    }
}
