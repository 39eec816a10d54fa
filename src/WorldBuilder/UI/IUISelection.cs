/*
 * Contract for a selection bar: buttons are added with selected and unselected callbacks, and the
 * entry to select is chosen by index.
 */
using System;

using UnityEngine;
using UnityEngine.UIElements;

namespace WorldBuilder.UI
{

    public interface IUISelection
    {

        VisualElement Root { get; }

        /// <summary>
        /// Text overload: an optional border and a double-click callback. Both overloads return the
        /// created Button.
        /// </summary>
        Button Add(string label, Action onSelected, Action onUnselected = null, bool hasBorder = false, Action onDoubleClick = null);
        /// <summary>
        /// Icon overload: the first string is a tooltip key, and the icon size is Standard or
        /// Large.
        /// </summary>
        Button Add(string tooltipKey, Texture2D icon, Action onSelected, Action onUnselected = null, SelectionIconSize iconSize = SelectionIconSize.Standard);

        void Clear();
        void Select(int index);
        /// <summary>
        /// Takes the same index as Select; the name marks it as the call that does not notify.
        /// </summary>
        void SelectNoNotify(int index);

    }
}
