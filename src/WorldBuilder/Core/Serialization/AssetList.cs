using System;
using System.Collections.Generic;
using WorldBuilder.AssetManagment;

namespace WorldBuilder.Core.Serialization
{
    /// <summary>
    /// A list of asset descriptions, as the built-in asset list (Resources/BuiltInAssets/BuiltInAssets) holds them.
    /// </summary>
    [Serializable]
    public class AssetList
    {
        /// <summary>
        /// A public field, so its name m_Assets is the key the list is read by.
        /// </summary>
        public List<AssetMetaData> m_Assets = new List<AssetMetaData>();
    }
}
