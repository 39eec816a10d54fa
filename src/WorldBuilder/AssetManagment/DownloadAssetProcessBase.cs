/*
 * Base for download processes: stores the metadata and names the process after its Name, with an
 * empty name part when the metadata is null.
 */
using Daltavio.Processes;

namespace WorldBuilder.AssetManagment
{
    public abstract class DownloadAssetProcessBase : Process
    {
        protected AssetMetaData m_MetaData;
        
        public DownloadAssetProcessBase(AssetMetaData metaData) : base($"Download asset: {metaData?.Name}", null)
        {
            m_MetaData = metaData;
        }
    }
}
