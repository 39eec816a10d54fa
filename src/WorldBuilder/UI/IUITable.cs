/*
 * Contract for a table of rows inside a scroll view: rows are added from strings or elements with
 * an optional data object, selected or unselected, and queried for selected data. Widths holds the
 * column widths, and the event reports a row element with its new selection state.
 */
using System;
using System.Collections.Generic;

using UnityEngine.UIElements;

namespace WorldBuilder.UI
{

    public interface IUITable
    {
        event Action<VisualElement, IUITableEntry.SelectedStates> onSelectionStatusChanged;

        VisualElement Root { get; }
        ScrollView ScrollView { get; }
        int[] Widths { get; }

        /// <summary>
        /// Each Add overload returns the row element, which is the handle passed to Remove,
        /// SelectLine and SelectSingleLine.
        /// </summary>
        VisualElement Add(string[] entryData, object data = null);
        VisualElement Add(List<string> entryData, object data = null);
        /// <summary>
        /// useStandardStyleForLabels defaults to true for rows made from caller-built elements.
        /// </summary>
        VisualElement Add(VisualElement[] entryData, object data = null, bool useStandardStyleForLabels = true);
        void Remove(VisualElement element);

        /// <summary>
        /// These two setters take a bool for blocking unselecting and selecting rows.
        /// </summary>
        void SetBlockUnselect(bool value);
        void SetBlockSelect(bool value);

        void Clear();
        void UpdateLineColors();
        void UnselectAll();
        void SelectSingleLine(VisualElement selectOnlyThisLine);
        void SelectLine(VisualElement line);
        /// <summary>
        /// Returns the data objects of selected rows cast to T. The class constraint lets the cast
        /// yield null instead of throwing.
        /// </summary>
        T[] GetAllSelectedDataAs<T>() where T : class;

        /// <summary>
        /// Chosen per table at creation: no selection, one row at a time, or several rows.
        /// </summary>
        public enum Selectability
        {
            None,
            SingleLines,
            MultipleLines
        }
    }
}
