using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine stand-in is one process-wide world: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WorldBuilder.Tests
{
    /// <summary>Starts each test on an empty engine world and a fresh temporary folder.</summary>
    public abstract class EngineTest : IDisposable
    {
        protected readonly string m_TempFolder;

        protected EngineTest()
        {
            FrameLoop.Reset();
            // Shallow-asset settings are static and would otherwise carry over from the previous
            // test.
            WorldBuilder.Core.Components.DataComponentBase.SetLoadShallowAssets(false);
            WorldBuilder.Core.Components.DataComponentBase.SetShallowAssets(null);
            m_TempFolder = Path.Combine(Path.GetTempPath(), "WorldBuilderTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(m_TempFolder);
        }

        public void Dispose()
        {
            FrameLoop.Reset();
            // A folder still in use must not fail the test; only IOException is swallowed.
            try { Directory.Delete(m_TempFolder, true); } catch (IOException) { }
        }
    }
}
