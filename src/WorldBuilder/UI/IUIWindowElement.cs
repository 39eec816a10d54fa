/*
 * Contract for a window with window, header, content and footer elements and show, hide and remove
 * calls.
 */
using UnityEngine.UIElements;

namespace WorldBuilder.UI
{
    public interface IUIWindowElement
    {
        VisualElement Window { get; }
        VisualElement Content { get; }
        VisualElement Header { get; }
        VisualElement Footer { get; }
        bool IsShowing { get; }

        void Show();
        void Hide();
        /// <summary>
        /// IsShowing reports the state that this toggle flips between shown and hidden.
        /// </summary>
        void ToggleVisibility();
        void Remove();
    }
}
