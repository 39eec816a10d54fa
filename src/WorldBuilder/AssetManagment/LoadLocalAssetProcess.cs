/*
 * Loads a locally stored asset from its zip archive by copying every file entry into a memory
 * stream, keyed by file name. A LoadAssetFromMemoryStreamProcess is then built from those streams,
 * the asset type and the reference provider, and started. ProcessFunc waits each frame until it
 * finishes and copies out its loaded object and dependant assets.
 */
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.IO.Compression;
using System;
using UnityEngine;

using WorldBuilder.Plugins;
using Debug = UnityEngine.Debug;

namespace WorldBuilder.AssetManagment
{
    public class LoadLocalAssetProcess : LoadAssetProcessBase
    {
        private readonly IReferenceProvider m_ReferenceProvider;

        public LoadLocalAssetProcess(AssetMetaData metaData, IReferenceProvider referenceProvider) : base(metaData)
        {
            m_ReferenceProvider = referenceProvider;
        }

        protected override IEnumerator ProcessFunc()
        {
            if (m_Asset.MetaData.AssetType == AssetTypes.Script)
            {
                throw new NotImplementedException();
            }

            Dictionary<string, MemoryStream> fileStreams;
            using (ZipArchive externalZipArchive = ZipFile.OpenRead(m_Asset.LocalAssetPath))
            {
                fileStreams = new Dictionary<string, MemoryStream>();
                foreach (ZipArchiveEntry entry in externalZipArchive.Entries)
                {
                    if (string.IsNullOrEmpty(entry.Name))
                        continue; // a folder

                    using (Stream entryStream = entry.Open())
                    {
                        MemoryStream memoryStream = new MemoryStream();
                        entryStream.CopyTo(memoryStream);
                        // CopyTo leaves the stream at its end; rewinding lets the consumer read
                        // from the first byte.
                        memoryStream.Position = 0;
                        // Bare file names are the usual key; a name already taken falls back to
                        // the full path inside the archive, e.g. a second "tex.png" stored at
                        // "sub/tex.png" is keyed "sub/tex.png".
                        fileStreams.Add(fileStreams.ContainsKey(entry.Name) ? entry.FullName : entry.Name, memoryStream);
                    }
                }
                
                LoadAssetFromMemoryStreamProcess loadAssetFromMemoryStreamProcess = new LoadAssetFromMemoryStreamProcess(fileStreams, m_Asset.MetaData.AssetType, m_ReferenceProvider, m_Asset.LocalAssetPath);
                loadAssetFromMemoryStreamProcess.Start();
                // WaitUntil re-checks IsFinished every frame, so the coroutine does not resume
                // before the inner process is done.
                yield return new WaitUntil(()=> loadAssetFromMemoryStreamProcess.IsFinished());

                // Read only after the wait, when the inner process has set its results.
                m_LoadedObject = loadAssetFromMemoryStreamProcess.LoadedObject;
                m_DependantAssets = loadAssetFromMemoryStreamProcess.DependantAssets;
            }
        }

    }
}
