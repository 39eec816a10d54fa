using System;

using UnityEngine.UIElements;

using WorldBuilder.AssetManagment;

namespace WorldBuilder.UI
{
    /// <summary>
    /// SetValue picks an entry by list index, while SetValueWithoutNotify picks one by asset Guid.
    /// Only the second is the silent one. GetIndex returns the same kind of index that SetValue
    /// takes. More selection callbacks can be added after creation.
    /// </summary>
    public interface IUIAssetSelectionDropdownField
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
        /// <param name="selectedAssetId"></param>
        void SetValueWithoutNotify(Guid selectedAssetId);


        /// <summary>
        /// Add a new callback for when an entry got selected.
        /// </summary>
        /// <param name="onSelectedCallback"></param>
        void AddOnSelectedCallback(Action<Asset> onSelectedCallback);


        /// <summary>
        /// Get the selected index.
        /// </summary>
        /// <returns></returns>
        int GetIndex();

    }
}
