/*
 * Location view toolbar with a root element and events raised as the toolbar and its dropdown
 * menus are set up.
 */
using System;
using WorldBuilder.UI;
using UnityEngine;
using UnityEngine.UIElements;

namespace WorldBuilder.Plugins
{
    public interface ILocationViewToolbar
    {
        public event Action<VisualElement> OnToolbarSetup;
        public VisualElement ToolbarRoot { get; }
        public event Action<IUIDropdownMenu> OnMenuSetup;
    }
}
