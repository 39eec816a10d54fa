/*
 * Describes one dropdown entry: either a separator, optionally under a submenu path, or an action
 * item with a callback and a status.
 */
using System;
using UnityEngine.UIElements;

namespace WorldBuilder.UI
{
    public class DropdownItem
    {
        /// <summary>
        /// True by default so the path-only constructor yields a separator; the action constructor
        /// sets it to false.
        /// </summary>
        private bool m_IsSeperator = true;
        private string m_MenuName;
        private Action<DropdownMenuAction> m_Callback;
        private DropdownMenuAction.Status m_Status;

        public bool IsSeperator => m_IsSeperator;
        public string MenuName => m_MenuName;
        public Action<DropdownMenuAction> Callback => m_Callback;
        public DropdownMenuAction.Status Status => m_Status;

        /// <summary>
        /// Builds a separator; subMenuPath is stored as MenuName and may be null.
        /// </summary>
        public DropdownItem(string subMenuPath = null)
        {
            m_MenuName = subMenuPath;
        }

        public DropdownItem(string menuName, Action<DropdownMenuAction> callback, DropdownMenuAction.Status status = DropdownMenuAction.Status.Normal)
        {
            m_IsSeperator = false;
            m_MenuName = menuName;
            m_Callback = callback;
            m_Status = status;
        }
    }
}
