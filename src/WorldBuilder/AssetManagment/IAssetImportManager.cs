/*
 * Imports assets from import data, optionally into a given project, and lists file endings.
 */
using WorldBuilder.Core;

namespace WorldBuilder.AssetManagment
{
    public interface IAssetImportManager
    {
        void ImportAssets(AssetImportData importData, IProject project = null);
        string[] GetAllFileEndingsForAssetTypes(AssetTypes[] assetTypes);
    }
}
