/*
 * Reads the location file, a JSON array of ExportEntity records, into ExportEntities. When the
 * file is absent, the process logs a warning and exposes an empty list, so a missing file does not
 * fail the step. The work finishes in one frame with progress set to 1.
 */
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using Daltavio.Processes;
using Scripts.Serialization;
using UnityEngine;
using WorldBuilder.Core;

namespace Scripts.Processes
{
    public class LoadLocationFileProcess : Process
    {
        private readonly string m_LocationFilePath;

        public List<ExportEntity> ExportEntities { get; private set; }

        public LoadLocationFileProcess(string locationFilePath) : base("Load Location File")
        {
            m_LocationFilePath = locationFilePath;
        }

        protected override IEnumerator ProcessFunc()
        {
            if (System.IO.File.Exists(m_LocationFilePath))
            {
                var json = System.IO.File.ReadAllText(m_LocationFilePath);
                // An empty array, such as the '[]' that LocationCreator writes for a new location,
                // gives an empty list.
                ExportEntities =
                    JsonConvert.DeserializeObject<List<ExportEntity>>(json,
                        JsonSerializationHelper.CreateJsonSerializerSettings());
            }
            else
            {
                Debug.LogWarning(
                    $"Location file not found at {m_LocationFilePath}. Creating empty ExportEntities list.");
                ExportEntities = new List<ExportEntity>();
            }

            ChangeProgress(1f);
            yield return null;
        }
    }
}
