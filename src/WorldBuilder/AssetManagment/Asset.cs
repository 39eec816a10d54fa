/*
 * Holds an asset's metadata, provider, local path and loaded object, and runs its loading and
 * downloading through process objects. Load and Download start their process only when the asset
 * is not yet loaded or downloaded, a process is set and that process is not running. A one-shot
 * handler on the process's onFinished then records the result on success and raises OnAssetLoaded
 * or OnAssetDownloaded. Unload drops the object and installs the process that the next Load will
 * run. Delete and OpenEditWindow call optional callbacks, and the capability checks report either
 * whether those callbacks exist or what AssetTypeUtilities allows for the metadata's asset type.
 */
using System;
using System.Collections.Generic;
using Daltavio.Processes;
using WorldBuilder.Plugins;

namespace WorldBuilder.AssetManagment
{
    public class Asset
    {
        public event Action<Asset> OnAssetLoaded;
        public event Action<Asset> OnAssetDownloaded;
        private AssetMetaData m_MetaData = new AssetMetaData();
        private IAssetsProvider m_Provider;
        private bool m_IsLoaded;
        private string m_LocalAssetPath;
        private bool m_IsDownloaded;
        /// <summary>
        /// The loaded object: set by a successful Load or by SetAssetObject, and cleared by Unload.
        /// </summary>
        private object m_Object;
        private List<string> m_DependantAssets = new List<string>();
        private Action<Asset> m_DeleteFunction;
        private Action<Asset> m_OpenEditWindowFunction;
        private DownloadAssetProcessBase m_DownloadProcess;
        private LoadAssetProcessBase m_LoadProcess;
        public IAssetsProvider Provider => m_Provider;
        public AssetMetaData MetaData => m_MetaData;
        public string LocalAssetPath => m_LocalAssetPath;
        public object GetObject() { return m_Object; }
        public bool IsLoaded => m_IsLoaded;
        public bool IsDownloaded => m_IsDownloaded;
        public bool CanBeInASlot() { return AssetTypeUtilities.CanBeInASlot(m_MetaData.AssetType); }
        public bool CanBeInAFixedSlot() { return AssetTypeUtilities.CanBeInAFixedSlot(m_MetaData.AssetType); }
        public bool CanBeInADynamicSlot() { return AssetTypeUtilities.CanBeInADynamicSlot(m_MetaData.AssetType); }
        public bool CanBePlaced() { return AssetTypeUtilities.CanBePlaced(m_MetaData.AssetType); }
        public bool CanBeApplied() { return AssetTypeUtilities.CanBeApplied(m_MetaData.AssetType); }
        public bool CanBeDeleted() { return m_DeleteFunction != null; }
        public bool CanBeEdited() { return m_OpenEditWindowFunction != null; }
        public List<string> DependantAssets => m_DependantAssets;
        /// <summary>
        /// Sets no processes or callbacks, so with the default flags the asset counts as already
        /// loaded and downloaded, and Load, Download, Delete and OpenEditWindow do nothing.
        /// </summary>
        public Asset(AssetMetaData metaData, IAssetsProvider assetsProvider = null, string localAssetPath = null, bool isLoaded = true, bool isDownloaded = true)
        {
            m_MetaData = metaData;
            m_Provider = assetsProvider;
            m_LocalAssetPath = localAssetPath;
            m_IsLoaded = isLoaded;
            m_IsDownloaded = isDownloaded;
        }
        /// <summary>
        /// Leaves both flags false and falls back to a LoadAssetProcessBase for the metadata when
        /// no load process is given; without a download process, Download never runs.
        /// </summary>
        public Asset(IAssetsProvider provider, 
            AssetMetaData metaData, string localAssetPath, 
            Action<Asset> deleteFunction = null, 
            Action<Asset> openEditWindowFunction = null, 
            DownloadAssetProcessBase downloadProcess = null, 
            LoadAssetProcessBase loadAssetProcess = null)
        {
            m_Provider = provider;
            m_MetaData = metaData;
            m_LocalAssetPath = localAssetPath;
            m_DeleteFunction = deleteFunction;
            m_OpenEditWindowFunction = openEditWindowFunction;
            m_DownloadProcess = downloadProcess;
            m_LoadProcess = loadAssetProcess != null ? loadAssetProcess : new LoadAssetProcessBase(metaData);
        }
        public void Delete() {
            m_DeleteFunction?.Invoke(this);
        }
        public void OpenEditWindow() {
            m_OpenEditWindowFunction?.Invoke(this);
        }
        public void Load() {
            if (m_IsLoaded)
                return;
            if (m_LoadProcess == null)
                return;
            if (m_LoadProcess.Status == Daltavio.Processes.Process.ProcessStatus.Running)
                return;
            m_LoadProcess.SetAsset(this);
            // Declared before assignment so the lambda can unsubscribe itself.
            Action<Daltavio.Processes.Process.ProcessStatus> onLoadFinished = null;
            onLoadFinished = (status) =>
            {
                m_LoadProcess.onFinished -= onLoadFinished; // each Load listens to its own run only
                // On any other status nothing changes and no event fires, so m_IsLoaded stays
                // false and a later Load call starts the process again.
                if (status == Daltavio.Processes.Process.ProcessStatus.Success)
                {
                    m_Object = m_LoadProcess.LoadedObject;
                    // Replaces the dependency list with the process's own list.
                    m_DependantAssets = m_LoadProcess.DependantAssets;
                    m_IsLoaded = true;
                    OnAssetLoaded?.Invoke(this);
                }
            };
            m_LoadProcess.onFinished += onLoadFinished;
            m_LoadProcess.Start();
        }
        /// <summary>
        /// The given process is the one the next Load starts; passing null makes Load return early
        /// until another process is set.
        /// </summary>
        public void Unload(LoadLocalAssetProcess loadProcess)
        {
            m_Object = null;
            m_IsLoaded = false;
            m_LoadProcess = loadProcess;
        }
        public void Download()
        {
            if (m_IsDownloaded)
                return;
            if (m_DownloadProcess == null)
                return;
            if (m_DownloadProcess.Status == Daltavio.Processes.Process.ProcessStatus.Running)
                return;
            Action<Daltavio.Processes.Process.ProcessStatus> onDownloadFinished = null;
            onDownloadFinished = (status) =>
            {
                m_DownloadProcess.onFinished -= onDownloadFinished; // each Download listens to its own run only
                // A failed download leaves m_IsDownloaded false, so Download can be called again.
                if (status == Daltavio.Processes.Process.ProcessStatus.Success)
                {
                    m_IsDownloaded = true;
                    OnAssetDownloaded?.Invoke(this);
                }
            };
            m_DownloadProcess.onFinished += onDownloadFinished;
            m_DownloadProcess.Start();
        }
        public void SetAssetObject(object assetObject)
        {
            m_Object = assetObject;
        }
    }
}
