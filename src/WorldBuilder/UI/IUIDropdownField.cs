/*
 * Contract for a custom dropdown: Root is its element, and entries are added or removed by index.
 */
using System;

using UnityEngine;
using UnityEngine.UIElements;

namespace WorldBuilder.UI
{

    public interface IUIDropdownField
    {

        VisualElement Root { get; }

        /// <summary>
        /// An entry may carry an object payload and its own select callback. isSelected marks it
        /// chosen when it is added.
        /// </summary>
        void AddEntry(string name, bool isSelected = false, object data = null, Action onSelect = null);
        void RemoveEntry(int index);

    }
}
