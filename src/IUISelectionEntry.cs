/*
 * A selectable UI entry exposing its top VisualElement, selection state, select and unselect
 * events, and select, unselect and toggle calls.
 */
using System;
using UnityEngine.UIElements;

public interface IUISelectionEntry
{
    event Action<IUISelectionEntry> OnSelect;
    event Action<IUISelectionEntry> OnUnselect;

    VisualElement TopElement { get; }
    bool IsSelected { get; }

    void Select(bool invoke = true);
    void Unselect(bool invoke = true);
    void ToggleSelection();
}
