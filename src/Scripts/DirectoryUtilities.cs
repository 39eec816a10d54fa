/*
 * Copies a directory tree recursively: the files in the source folder are copied first and
 * overwrite any same-named files in the target, then the method calls itself on each subfolder.
 */
using System.IO;
using UnityEngine;

namespace Scripts
{
    public static class DirectoryUtilities
    {
        public static void CopyFiles(string sourceDir, string targetDir)
        {
            // A missing source is logged, and the method returns without creating the target.
            if (!Directory.Exists(sourceDir))
            {
                Debug.LogError($"Source directory not found: {sourceDir}");
                return;
            }

            Directory.CreateDirectory(targetDir);

            foreach (string file in Directory.GetFiles(sourceDir))
            {
                string fileName = Path.GetFileName(file);
                string destFile = Path.Combine(targetDir, fileName);
                File.Copy(file, destFile, true);
            }

            foreach (string subDir in Directory.GetDirectories(sourceDir))
            {
                string destSubDir = Path.Combine(targetDir, Path.GetFileName(subDir));
                CopyFiles(subDir, destSubDir);
            }
        }
    }
}
