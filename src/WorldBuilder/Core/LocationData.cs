/*
 * Every property maps to a JSON key through JsonProperty; the keys "StartPoint", "Sun" and
 * "AmbientAudio" differ from the property names. The property initializers give a default start
 * point, sun, audio settings and an empty signal list. So a file that leaves out a section still
 * loads with those defaults, and StartPointComponent and SunComponent then apply them.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using WorldBuilder.Signals;

namespace WorldBuilder.Core
{
    /// <summary>
    /// The description of a location, saved as LocationData.json: the names of its files (relative to the
    /// location's folder), its signals and its global settings (skybox, sun, start point, ambient audio).
    /// </summary>
    [Serializable]
    public class LocationData
    {
        [JsonProperty("LocationName")] public string LocationName { get; set; }
        [JsonProperty("LocationFile")] public string LocationFile { get; set; }
        [JsonProperty("LocationLogicFile")] public string LocationLogicFile { get; set; }
        [JsonProperty("AssetExportListFile")] public string AssetExportListFile { get; set; }
        [JsonProperty("AssetArchiveFile")] public string AssetArchiveFile { get; set; }
        [JsonProperty("SkyboxAssetId")] public string SkyboxAssetId { get; set; }
        [JsonProperty("Signals")] public List<SignalBase> Signals { get; set; } = new List<SignalBase>();
        [JsonProperty("StartPoint")] public StartPointData StartPointData { get; set; } = new StartPointData();
        [JsonProperty("Sun")] public SunData SunData { get; set; } = new SunData();
        [JsonProperty("AmbientAudio")] public AmbientAudioData AmbientAudioData { get; set; } = new AmbientAudioData();

        public LocationData()
        {
        }

        /// <summary>
        /// Sets only the name and the four file names; SkyboxAssetId stays null and the rest keep
        /// their defaults.
        /// </summary>
        public LocationData(string locationName, string locationFile, string locationLogicFile,
            string assetExportListFile, string assetArchiveFile)
        {
            LocationName = locationName;
            LocationFile = locationFile;
            LocationLogicFile = locationLogicFile;
            AssetExportListFile = assetExportListFile;
            AssetArchiveFile = assetArchiveFile;
        }
    }

    [Serializable]
    public class StartPointData
    {
        /// <summary>
        /// Rotation holds Euler angles in degrees; StartPointComponent turns it into a Quaternion
        /// with Quaternion.Euler.
        /// </summary>
        [JsonProperty("Position")] public Vector3 Position { get; set; } = Vector3.zero;
        [JsonProperty("Rotation")] public Vector3 Rotation { get; set; } = Vector3.zero;
    }

    [Serializable]
    public class SunData
    {
        /// <summary>
        /// Default sun: pitched 50° down and turned -30° about the vertical axis, applied by
        /// SunComponent through Quaternion.Euler, with white light at intensity 1.
        /// </summary>
        [JsonProperty("Rotation")] public Vector3 Rotation { get; set; } = new Vector3(50f, -30f, 0f);
        [JsonProperty("Color")] public Color Color { get; set; } = Color.white;
        [JsonProperty("Intensity")] public float Intensity { get; set; } = 1f;
    }

    [Serializable]
    public class AmbientAudioData
    {
        /// <summary>
        /// The asset id is kept as text; its default is Guid.Empty written out.
        /// </summary>
        [JsonProperty("AssetGuid")] public string AssetGuidString { get; set; } = Guid.Empty.ToString();
        [JsonProperty("Volume")] public float Volume { get; set; } = 1f;
    }
}
