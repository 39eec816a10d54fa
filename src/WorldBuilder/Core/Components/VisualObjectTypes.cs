/*
 * Two serializable enums of object interaction kinds; ScreenDataTypes lacks Ghost, so Grabbable is
 * 3 in one but 2 in the other.
 */
using Newtonsoft.Json;
using System;
using UnityEngine;
using WorldBuilder.AssetManagment;
using WorldBuilder.Plugins;

namespace WorldBuilder.Core.Components
{
    [Serializable]
    public enum VisualObjectTypes
    {
        Solid,
        SolidAndTeleport,
        Ghost,
        Grabbable
    }
    [Serializable]
    public enum ScreenDataTypes
    {
        Solid,
        SolidAndTeleport,
        Grabbable
    }
}
