/*
 * Maps an AssetTypes value to the localization key of its display name and to an icon texture.
 */
using UnityEngine;

using WorldBuilder.AssetManagment;

namespace WorldBuilder.UI
{

    public interface IUIAssetDataProvider
    {
        string GetNameLocalizationKeyForAssetType(AssetTypes assetType);
        Texture2D GetIconByAssetType(AssetTypes assetType);
    }
}
