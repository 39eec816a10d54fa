/*
 * Holds an asset's id, file name and type together with an untyped object.
 */
using System;
using WorldBuilder.AssetManagment;

namespace WorldBuilder.Plugins.Serialization
{
    public class ShallowAsset
    {
        public string Guid;
        public string AssetFilename;
        public AssetTypes AssetType;
        public object Object;
    }
}
