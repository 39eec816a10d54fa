/*
 * Adds no loading behaviour to LoadAssetProcessBase; it passes the metadata upward and exposes a
 * null constant typed as itself.
 */
using System.Collections.Concurrent;
using UnityEngine;
using WorldBuilder.Plugins;

namespace WorldBuilder.AssetManagment
{
    public class LoadAssetFromDriveProcess : LoadAssetProcessBase
    {
        public const LoadAssetFromDriveProcess DEFAULT_LOAD_PROCESS = null;

        public LoadAssetFromDriveProcess(AssetMetaData metaData) : base(metaData)
        {
        }
    }
}
