/*
 * A loaded project: its name and its project, asset, export and temp directory paths, its
 * settings, and its locations. Also deletes exports, adds, deletes and saves publishing targets,
 * saves placing slots, and names the builder settings file.
 */
using System.IO;
using UnityEngine;
using WorldBuilder.Publishing;
using WorldBuilder.Settings;

namespace WorldBuilder.Core
{
    public interface IProject
    {
        string Name { get; }
        string Path { get; }
        string AssetPath { get; }
        string ExportsPath { get; }
        string TempDirectoryPath { get; }
        ISettingsSystem ProjectSettings { get; }
        void DeleteExport(Export export);
        void SavePublishingTargetList();
        void AddPublishingTarget(PublishingTarget target);
        void DeletePublishingTarget(PublishingTarget target);
        void SavePlacingSlots();
        ILocation[] ILocations { get; }
        string BuilderProjectSettingsFileName { get; }
    }
}
