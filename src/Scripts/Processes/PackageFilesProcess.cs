/*
 * Zips every file under a source folder, including subfolders, into one archive with paths
 * relative to that folder, then deletes the source folder. It yields once per file, so progress
 * advances file by file across frames.
 */
using System.Collections;
using System.IO;
using System.IO.Compression;
using Daltavio.Processes;
using UnityEngine;

namespace Scripts.Processes
{
    public class PackageFilesProcess : Process
    {
        private readonly string m_SourceFolderPath;
        private readonly string m_OutputZipPath;

        public PackageFilesProcess(string sourceFolderPath, string outputZipPath)
            : base($"Package Files from: {sourceFolderPath} to: {outputZipPath}")
        {
            m_SourceFolderPath = sourceFolderPath;
            m_OutputZipPath = outputZipPath;
        }

        protected override IEnumerator ProcessFunc()
        {
            // A missing source folder throws an exception instead of setting an Error status.
            if (!Directory.Exists(m_SourceFolderPath))
            {
                throw new DirectoryNotFoundException($"Source folder not found: {m_SourceFolderPath}");
            }

            // The output zip must lie outside the source folder, because that folder is deleted
            // recursively once the archive is closed.
            var outputDirectory = Path.GetDirectoryName(m_OutputZipPath);
            if (!string.IsNullOrEmpty(outputDirectory) && !Directory.Exists(outputDirectory))
            {
                Directory.CreateDirectory(outputDirectory);
            }

            // Example: with 4 files, progress reports 0.25, 0.5, 0.75 and 1. An empty folder skips
            // the loop, so no division takes place.
            var totalFiles = Directory.GetFiles(m_SourceFolderPath, "*", SearchOption.AllDirectories).Length;
            var processedFiles = 0;

            // FileMode.Create overwrites any existing zip at the output path.
            using (var zipToCreate = new FileStream(m_OutputZipPath, FileMode.Create))
            using (var archive = new ZipArchive(zipToCreate, ZipArchiveMode.Create))
            {
                foreach (var filePath in Directory.GetFiles(m_SourceFolderPath, "*", SearchOption.AllDirectories))
                {
                    // Adjust the entry name to avoid including the folder structure from root
                    var entryName = Path.GetRelativePath(m_SourceFolderPath, filePath);
                    // Example: source '/out/export' and file '/out/export/sub/a.json' give the
                    // entry name 'sub/a.json'.
                    archive.CreateEntryFromFile(filePath, entryName);

                    processedFiles++;
                    ChangeProgress((float)processedFiles / totalFiles);
                    yield return null; // Yield after each file to update progress
                }
            }

            // Delete the original directory files after zipping
            Directory.Delete(m_SourceFolderPath, true);

            ChangeProgress(1f);
        }
    }
}
