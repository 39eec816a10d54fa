/*
 * Contract for filling a dropdown menu with separators, single items and lists of DropdownItem
 * entries.
 */
using System;
using System.Collections.Generic;

using UnityEngine.UIElements;

namespace WorldBuilder.UI
{

    public interface IUIDropdownMenu
    {
        /// <summary>
        /// A null subMenuPath is the default for the separator's location.
        /// </summary>
        void AddSeparator(string subMenuPath = null);
        void AddMenuItem(string itemName, Action<DropdownMenuAction> action, bool isActive = true);
        void AddMenuItemsList(List<DropdownItem> menuItems);
        /// <summary>
        /// clearMenu defaults to true, so a plain call replaces the existing items;
        /// AddMenuItemsList has no such flag.
        /// </summary>
        void AddMenuItems(List<DropdownItem> menuItems, bool clearMenu = true);
    }
}
