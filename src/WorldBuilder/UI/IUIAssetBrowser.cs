/*
 * Contract for an asset browser view: Setup places it under a parent element, ApplyFiltering
 * applies filtering, and GetAssetByVisualElement maps an element back to an Asset.
 */
using WorldBuilder.AssetManagment;

using UnityEngine.UIElements;

namespace WorldBuilder.UI
{
    public interface IUIAssetBrowser
    {

        void Setup(VisualElement parent);
        void ApplyFiltering();

        Asset GetAssetByVisualElement(VisualElement element);

    }
}
