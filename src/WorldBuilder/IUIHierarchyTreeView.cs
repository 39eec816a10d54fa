/*
 * A hierarchy tree view around a TreeView that refreshes, selects objects by identifier data, and
 * raises an event with the new selection list.
 */
using System;
using System.Collections.Generic;
using UnityEngine.UIElements;
using WorldBuilder.Core.Components;

namespace WorldBuilder
{
    public interface IUIHierarchyTreeView
    {
        TreeView TreeView { get; }

        void Refresh();
        void Select(List<ObjectIdentifierData> selectedObjects);
        event Action<List<ObjectIdentifierData>> OnSelectionChanged;
    }
}
