/*
 * Copies the logic file to the destination, overwriting it; a missing source only logs a warning,
 * and the process still finishes without error.
 */
using System.Collections;
using System.IO;
using Daltavio.Processes;
using UnityEngine;

namespace Scripts.Processes
{
    /// <summary>
    /// Copies a location's logic file into the export folder.
    /// </summary>
    public class SaveLogicFileProcess : Process
    {
        private readonly string m_SourcePath;
        private readonly string m_DestinationPath;

        public SaveLogicFileProcess(string sourcePath, string destinationPath) : base($"Save Logic File to: {destinationPath}")
        {
            m_SourcePath = sourcePath;
            m_DestinationPath = destinationPath;
        }

        protected override IEnumerator ProcessFunc()
        {
            if (File.Exists(m_SourcePath))
            {
                // Copying a file onto itself throws, so equal full paths skip the copy; example:
                // "a/../x.txt" and "x.txt" resolve alike.
                if (Path.GetFullPath(m_SourcePath) != Path.GetFullPath(m_DestinationPath))
                    File.Copy(m_SourcePath, m_DestinationPath, true);
            }
            else
                Debug.LogWarning($"Logic file not found at {m_SourcePath}.");
            yield return null;
        }
    }
}
