/*
 * Base for asset loading processes: subclasses fill the protected asset, loaded object and
 * dependency fields, and callers read them through the read-only properties. The metadata is used
 * only for the process name.
 */
using System.Collections.Generic;
using Daltavio.Processes;
using WorldBuilder.Plugins;

namespace WorldBuilder.AssetManagment
{
    public class LoadAssetProcessBase : Process
    {
        protected Asset m_Asset;
        protected object m_LoadedObject;
        protected List<string> m_DependantAssets;
        
        public object LoadedObject => m_LoadedObject;
        public List<string> DependantAssets => m_DependantAssets;

        public LoadAssetProcessBase(AssetMetaData metaData) : base($"Load asset: {metaData?.Name}", null)
        {
        }

        public void SetAsset(Asset asset)
        {
            m_Asset = asset;
        }
    }
}
