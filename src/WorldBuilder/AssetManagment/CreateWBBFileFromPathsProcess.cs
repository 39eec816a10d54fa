/*
 * Coroutine process that packs the given paths into one asset file and then deletes every source
 * path, so it is meant for temporary files. All work happens in one step before the coroutine
 * ends, and if AssetFileHelper.Create throws, the sources are left on disk.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Daltavio.Processes;
using UnityEngine;
using WorldBuilder.Plugins;

namespace WorldBuilder.AssetManagment
{
    public class CreateWBBFileFromPathsProcess : Process
    {
        private string m_AssetFilePath;
        private List<string> m_Paths;
        
        
        public CreateWBBFileFromPathsProcess(string assetFilePath, List<string> paths) : base("CreateWBBFileFromPaths", null)
        {
            m_AssetFilePath = assetFilePath;
            m_Paths = paths;

        }

        protected override IEnumerator ProcessFunc()
        {
            AssetFileHelper.Create(m_AssetFilePath, m_Paths.ToArray());
            foreach (string path in m_Paths) File.Delete(path);

            yield break;
        }
        
    }
}
