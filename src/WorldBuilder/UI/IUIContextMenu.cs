/*
 * Contract for a context menu: items and separators are added in order, then the menu is opened at
 * a rectangle or point.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace WorldBuilder.UI
{

    public interface IUIContextMenu
    {
        /// <summary>
        /// Open comes in two overloads, one anchored to a target Rect and one at a Vector2
        /// position.
        /// </summary>
        void Open(Rect target);
        void Open(Vector2 position);
        void AddMenuItem(string name, System.Action callback, DropdownMenuAction.Status status = DropdownMenuAction.Status.Normal);
        void AddSeperator();
    }
}
