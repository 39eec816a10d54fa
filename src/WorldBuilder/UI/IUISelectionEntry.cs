/*
 * Exposes the root VisualElement of one selection entry.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace WorldBuilder.UI
{
    public interface IUISelectionEntry
    {

        VisualElement Root { get; }
    }
}
