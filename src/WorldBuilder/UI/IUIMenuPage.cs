/*
 * Contract for a menu page whose items are registered, deregistered and opened by a string name.
 */
using System;

using UnityEngine.UIElements;

namespace WorldBuilder.UI
{

    public interface IUIMenuPage
    {
        /// <summary>
        /// The callback receives a bool for the open or closed state and the VisualElement of the
        /// item.
        /// </summary>
        void RegisterMenuItem(string name, string buttonLabel, string tooltip, Action<bool, VisualElement> onOpenCloseItem = null);
        void RegisterMenuItemLocalized(string name, string buttonLabelKey, string tooltip, Action<bool, VisualElement> onOpenCloseItem = null);
        void DeregisterMenuItem(string name);
        /// <summary>
        /// Returns a bool reporting whether an item with that name was opened.
        /// </summary>
        bool OpenMenuItem(string name);
    }
}
