/*
 * Exposes a search box's container, text field and button, plus an event that passes the search
 * string.
 */
using System;

using UnityEngine.UIElements;

namespace WorldBuilder.UI
{

    public interface IUISearchField
    {
        VisualElement Container { get; }
        TextField TextField { get; }
        Button Button { get; }

        event Action<string> OnSearch;
    }
}
