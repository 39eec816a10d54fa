/*
 * Deserializes the location data JSON into LocationData and passes its Signals to the
 * SignalsManager singleton. A missing file logs a warning and yields a fresh LocationData, and the
 * signals manager is left untouched.
 */
using System.Collections;
using Newtonsoft.Json;
using Daltavio.Processes;
using Scripts.Serialization;
using UnityEngine;
using WorldBuilder.Core;
using WorldBuilder.Signals;

namespace Scripts.Processes
{
    public class LoadLocationDataProcess : Process
    {
        private readonly string m_LocationDataPath;

        public LocationData LocationData { get; private set; }

        public LoadLocationDataProcess(string locationDataPath) : base("Load Location Data")
        {
            m_LocationDataPath = locationDataPath;
        }

        protected override IEnumerator ProcessFunc()
        {
            if (System.IO.File.Exists(m_LocationDataPath))
            {
                var json = System.IO.File.ReadAllText(m_LocationDataPath);
                LocationData =
                    JsonConvert.DeserializeObject<LocationData>(json,
                        JsonSerializationHelper.CreateJsonSerializerSettings());

                // Replaces the global signal set with the one stored in the file. This step is
                // skipped when the file is missing.
                SignalsManager.Instance.SetSignals(LocationData.Signals);
            }
            else
            {
                Debug.LogWarning(
                    $"Location data file not found at {m_LocationDataPath}. Creating new LocationData.");
                LocationData = new LocationData();
            }

            ChangeProgress(1f);
            yield return null;
        }
    }
}
