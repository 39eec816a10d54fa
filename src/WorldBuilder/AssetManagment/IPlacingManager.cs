/*
 * Places an asset at a position or under a parent object, and saves placing slots.
 */
using UnityEngine;

namespace WorldBuilder.AssetManagment
{
    public interface IPlacingManager
    {
        void SavePlacingSlots();
        void TryPlacingAndTryApply(Asset asset, Vector3 position);
        void TryPlacingAndTryApply(Asset asset, GameObject parent);
    }
}
