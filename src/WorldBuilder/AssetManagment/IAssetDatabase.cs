/*
 * Asset registry that adds and removes assets and looks them up by Guid or by type list and search
 * term. The term can match names or origin creators, optionally limited to given providers; a
 * dirty flag is also exposed.
 */
using System;
using System.Collections.Generic;
using WorldBuilder.Plugins;

namespace WorldBuilder.AssetManagment
{
    public interface IAssetDatabase
    {
        enum SearchOptions: byte
        {
            Name = 0,
            OriginCreator = 1
        }

        void AddAsset(Asset asset);
        void RemoveAsset(Asset asset);
        Asset Search(Guid id);
        List<Asset> Search(List<AssetTypes> types, string searchTerm, List<IAssetsProvider> providers = null, SearchOptions options = SearchOptions.Name);
        bool IsDirty();
        void SetIsDirty(bool value);
    }
}
