/*
 * Asset source that can be refreshed; IAssetDatabase.Search can filter results by provider.
 */
using WorldBuilder.AssetManagment;

namespace WorldBuilder.Plugins
{
    public interface IAssetsProvider
    {
        void Refresh();
    }
}
