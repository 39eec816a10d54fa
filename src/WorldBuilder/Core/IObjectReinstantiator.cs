/*
 * Rebuilds a visual object from its data, or every object using an asset Guid, with a completion
 * event carrying object data.
 */
using System;
using WorldBuilder.Core.Components;
using WorldBuilder.Plugins;
using UnityEngine;
namespace WorldBuilder.Core
{
    public interface IObjectReinstantiator
    {
        void Reinstantiate(VisualObjectData visualObject);
        event Action<VisualObjectData> OnReinstantiationComplete;
        void ReinstantiateObjectsThatUseAsset(Guid assetGuid);
    }
}
