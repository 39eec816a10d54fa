using System;

using UnityEngine.UIElements;

using WorldBuilder.Core.Components;

namespace WorldBuilder.UI
{

    /// <summary>
    /// Same shape as IUIAssetSelectionDropdownField, but it selects by object Guid and reports
    /// ObjectIdentifierData. SetValue takes an index, and SetValueWithoutNotify takes a Guid.
    /// </summary>
    public interface IUIObjectSelectionDropdownField
    {

        DropdownField DropdownField { get; }


        /// <summary>
        /// Set the value by the selection index.
        /// </summary>
        /// <param name="index"></param>
        void SetValue(int index);


        /// <summary>
        /// Set the value without notifying the callback by the distance guid.
        /// </summary>
        /// <param name="selectedObjectGuid"></param>
        void SetValueWithoutNotify(Guid selectedObjectGuid);


        /// <summary>
        /// Add a new callback for when an entry got selected.
        /// </summary>
        /// <param name="onSelectedCallback"></param>
        void AddOnSelectedCallback(Action<ObjectIdentifierData> onSelectedCallback);


        /// <summary>
        /// Get the selected index.
        /// </summary>
        /// <returns></returns>
        int GetIndex();

    }
}
