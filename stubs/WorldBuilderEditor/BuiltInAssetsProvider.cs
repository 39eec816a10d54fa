// Stand-in for the editor's built-in asset-provider plugin (DaltavioWorldBuilderPlugins.AssetManagment.BuiltInAssetsProvider,
// the name SaveAssetExportListProcess and LoadAssetArchiveProcess know): registers each asset of the built-in asset list in
// the AssetDatabase, loaded on demand into the primitive that LoadBuiltInAssetProcess makes, kept hidden as the editor's asset.
using System.Collections;
using Newtonsoft.Json;
using Scripts.Processes;
using UnityEngine;
using WorldBuilder.AssetManagment;
using WorldBuilder.Core.Serialization;
using WorldBuilder.Plugins;

namespace DaltavioWorldBuilderPlugins.AssetManagment
{
    public class BuiltInAssetsProvider : PluginBase, IAssetsProvider
    {
        public override PluginFeatureFlags Features => PluginFeatureFlags.AssetsProvider;

        public BuiltInAssetsProvider(IReferenceProvider referenceProvider)
        {
            SetReferenceProvider(referenceProvider);
        }

        public void Refresh()
        {
            var builtInAssetList = JsonConvert.DeserializeObject<AssetList>(Resources.Load<TextAsset>("BuiltInAssets/BuiltInAssets").text);
            foreach (var metaData in builtInAssetList.m_Assets)
            {
                if (AssetDatabase.Instance.Search(metaData.Id) == null)
                    AssetDatabase.Instance.AddAsset(new Asset(this, metaData, null, loadAssetProcess: new LoadProcess(metaData)));
            }
        }

        private class LoadProcess : LoadAssetProcessBase
        {
            private readonly AssetMetaData m_MetaData;

            public LoadProcess(AssetMetaData metaData) : base(metaData)
            {
                m_MetaData = metaData;
            }

            protected override IEnumerator ProcessFunc()
            {
                var loadBuiltInAssetProcess = new LoadBuiltInAssetProcess(m_MetaData);
                loadBuiltInAssetProcess.Start();
                yield return new WaitUntil(loadBuiltInAssetProcess.IsFinished);
                m_LoadedObject = loadBuiltInAssetProcess.LoadedObject;
                (m_LoadedObject as GameObject)?.SetActive(false);
            }
        }
    }
}
