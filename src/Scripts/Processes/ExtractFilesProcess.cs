/*
 * Unpacks a zip archive into a destination folder as a coroutine process, extracting one entry per
 * frame and reporting progress as the ratio of handled entries. The destination is deleted and
 * recreated first, so afterwards it holds only the archive's contents.
 */
using Daltavio.Processes;
using System.Collections;
using System.IO;
using System.IO.Compression;

namespace Scripts.Processes
{
    public class ExtractFilesProcess : Process
    {
        private readonly string m_SourcePath;
        private readonly string m_DestinationPath;

        public ExtractFilesProcess(string sourcePath, string destinationPath)
            : base("Extract Files from: " + sourcePath + " to: " + destinationPath, null)
        {
            m_SourcePath = sourcePath;
            m_DestinationPath = destinationPath;
        }

        protected override IEnumerator ProcessFunc()
        {
            if (string.IsNullOrEmpty(m_DestinationPath))
                throw new System.ArgumentException("Destination path cannot be null or empty.", nameof(m_DestinationPath));

            string extractPath = m_DestinationPath;

            if (Directory.Exists(extractPath))
                Directory.Delete(extractPath, true);

            Directory.CreateDirectory(extractPath);

            // The trailing separator makes the prefix test match whole folder names: with root
            // "/data/out/", an entry that resolves to "/data/out2/a.txt" is rejected, while one
            // inside "/data/out/" is kept.
            string extractRoot = Path.GetFullPath(extractPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;

            using (var zipArchive = ZipFile.OpenRead(m_SourcePath))
            {
                int totalEntries = zipArchive.Entries.Count;
                int extractedEntries = 0;

                foreach (var entry in zipArchive.Entries)
                {
                    string fullPath = Path.GetFullPath(Path.Combine(extractPath, entry.FullName));
                    // Entries whose resolved path would lie outside the destination, such as names
                    // containing "..", are skipped and do not advance the progress count.
                    if (!fullPath.StartsWith(extractRoot, System.StringComparison.OrdinalIgnoreCase))
                        continue;

                    string parentDir = Path.GetDirectoryName(fullPath);

                    if (!Directory.Exists(parentDir))
                        Directory.CreateDirectory(parentDir);

                    // Folder entries have an empty Name, so for them only the directory is
                    // created.
                    if (!string.IsNullOrEmpty(entry.Name))
                        entry.ExtractToFile(fullPath, true);
                    extractedEntries++;
                    // With 4 entries, progress goes 0.25, 0.5, 0.75 and then 1; an empty archive
                    // never reaches this line.
                    ChangeProgress((float)extractedEntries / totalEntries);

                    yield return null;
                }
            }
            // Marks completion even when skipped entries kept the ratio below 1 or the archive was
            // empty.
            ChangeProgress(1);
        }
    }
}
