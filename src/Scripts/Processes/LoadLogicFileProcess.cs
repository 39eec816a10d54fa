/*
 * Loads the logic file into a new LogicRunner GameObject and turns its tree on, using the first
 * DeserializationReferenceProvider found in the scene. A missing file only logs a warning and
 * creates no runner, and the step still completes.
 */
using System.Collections;
using Daltavio.Processes;
using Scripts.Serialization;
using UnityEngine;
using WorldBuilder.Nodes;

namespace Scripts.Processes
{
    public class LoadLogicFileProcess : Process
    {
        private readonly string m_LogicFilePath;

        public LoadLogicFileProcess(string logicFilePath) : base("Load Logic File")
        {
            m_LogicFilePath = logicFilePath;
        }

        protected override IEnumerator ProcessFunc()
        {
            if (System.IO.File.Exists(m_LogicFilePath))
            {
                var logicRunner = new GameObject("LogicRunner").AddComponent<LogicRunner>();
                // Null when no provider exists. It is passed to LoadLogicFileLocal unchanged.
                var referenceProvider = Object.FindFirstObjectByType<DeserializationReferenceProvider>();
                logicRunner.LoadLogicFileLocal(m_LogicFilePath, referenceProvider, out var loadedEvents);
                logicRunner.SetRunTree(true);
            }
            else
            {
                Debug.LogWarning($"Logic file not found at {m_LogicFilePath}.");
            }

            ChangeProgress(1f);
            yield return null;
        }
    }
}
