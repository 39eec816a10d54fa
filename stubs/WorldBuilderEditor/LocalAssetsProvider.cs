// Stand-in for the editor's asset-provider plugin: registers a project's imported assets (.wbm + .wbb) in the AssetDatabase.
using System.IO;
using WorldBuilder.AssetManagment;
using WorldBuilder.Core;
using WorldBuilder.Plugins;

namespace WorldBuilderEditor
{
    public class LocalAssetsProvider : PluginBase, IAssetsProvider
    {
        private readonly IProject m_Project;

        public override PluginFeatureFlags Features => PluginFeatureFlags.AssetsProvider;

        public LocalAssetsProvider(IProject project, IReferenceProvider referenceProvider)
        {
            m_Project = project;
            SetReferenceProvider(referenceProvider);
        }

        public void Refresh()
        {
            foreach (var metaFilePath in Directory.GetFiles(m_Project.AssetPath, "*." + AssetMetaFileHelper.META_FILE_ENDING, SearchOption.AllDirectories))
            {
                var metaData = AssetMetaFileHelper.Load(metaFilePath);
                if (metaData == null || AssetDatabase.Instance.Search(metaData.Id) != null)
                    continue;
                var assetFilePath = Path.ChangeExtension(metaFilePath, AssetFileHelper.FILE_ENDING);
                AssetDatabase.Instance.AddAsset(new Asset(this, metaData, assetFilePath,
                    loadAssetProcess: new LoadLocalAssetProcess(metaData, ReferenceProvider)));
            }
        }
    }
}
