/*
 * Exposes the asset manager's menu container element and an event named for UI rebuilds.
 */
using System;

using UnityEngine.UIElements;

namespace WorldBuilder.UI
{
    public interface IUIAssetManagerController
    {

        event Action OnRebuildUI;

        VisualElement MenuContainer { get; }

    }
}
