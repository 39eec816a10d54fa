// Stand-in for the World Builder editor's project: a project folder with its Assets and Exports folders.
using System;
using System.IO;
using WorldBuilder.Core;
using WorldBuilder.Publishing;
using WorldBuilder.Settings;

namespace WorldBuilderEditor
{
    /// <summary>
    /// A project rooted at the full form of the given path, named after its last folder;
    /// constructing it creates Assets and Exports and loads projectSettings.json, while the
    /// publishing and placing-slot methods do nothing.
    /// </summary>
    public class EditorProject : IProject
    {
        private readonly SettingsSystem m_ProjectSettings = new SettingsSystem();

        public string Name { get; }
        public string Path { get; }
        public string AssetPath => System.IO.Path.Combine(Path, "Assets");
        public string ExportsPath => System.IO.Path.Combine(Path, "Exports");
        public string TempDirectoryPath => System.IO.Path.Combine(Path, "Temp");
        public ISettingsSystem ProjectSettings => m_ProjectSettings;
        public string BuilderProjectSettingsFileName => "projectSettings.json";
        public ILocation[] ILocations => Array.Empty<ILocation>();

        public EditorProject(string path)
        {
            Path = System.IO.Path.GetFullPath(path);
            Name = new DirectoryInfo(Path).Name;
            Directory.CreateDirectory(AssetPath);
            Directory.CreateDirectory(ExportsPath);
            m_ProjectSettings.Load(System.IO.Path.Combine(Path, BuilderProjectSettingsFileName));
        }

        public void DeleteExport(Export export) => Directory.Delete(export.ExportPath, true);
        public void SavePublishingTargetList() { }
        public void AddPublishingTarget(PublishingTarget target) { }
        public void DeletePublishingTarget(PublishingTarget target) { }
        public void SavePlacingSlots() { }
    }
}
