/*
 * JSON records for exported assets: each entry carries an asset's id, file name and type. The list
 * wrapper starts empty rather than null.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using WorldBuilder.AssetManagment;

namespace WorldBuilder.Plugins.Serialization
{
    [Serializable]
    public class AssetExport
    {

        [JsonProperty]
        public string Guid;
        [JsonProperty]
        public string AssetFilename;
        [JsonProperty]
        public AssetTypes AssetType;

    }
    [Serializable]
    public class AssetExportList
    {
        [JsonProperty]
        public List<AssetExport> Assets = new List<AssetExport>();
    }
}
