/*
 * Builds the paths of asset packages under a project's AssetPath, and writes and reads those
 * packages, which are zip archives with the "wbb" ending. Create and CreateWithBinary write a new
 * archive either from files on disk or from a byte array. GetDataFromZipFile and
 * GetDataFromZipStream read one named entry back as bytes. The string helpers use UTF-8, and a
 * static list records temporary files until ClearTempFiles deletes them in one pass.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using UnityEngine;
using WorldBuilder.Core;

namespace WorldBuilder.AssetManagment
{
    public static class AssetFileHelper
    {
        public const string FILE_ENDING = "wbb";

        private static readonly List<string> tempFiles = new List<string>();

        /// <summary>
        /// Example: an ID and the folder "Models" give AssetPath/Models/&lt;id&gt;.wbb.
        /// </summary>
        public static string GenerateAssetFilePath(IProject project, string folderName, AssetMetaData metaData)
        {
            return Path.Combine(project.AssetPath, folderName, metaData.Id.ToString() + "." + FILE_ENDING);
        }

        /// <summary>
        /// Unlike the file path, this folder path has no extension.
        /// </summary>
        public static string GenerateAssetFolderPath(IProject project, string folderName, System.Guid id)
        {
            return Path.Combine(project.AssetPath, folderName, id.ToString());
        }

        public static string GenerateAssetFilePathFromId(IProject project, string folderName, string id)
        {
            return Path.Combine(project.AssetPath, folderName, id + "." + FILE_ENDING);
        }

        // create new asset file (including data as well)
        public static void Create(string path, string filePath, string name = null)
        {
            // Returns silently, writing nothing, when the source file is missing or the target
            // path does not end in the package ending. The ending check is a plain suffix test, so
            // it does not require a dot.
            if (!File.Exists(filePath) || !path.EndsWith(FILE_ENDING))
            {
                return;
            }

            // The entry name falls back to the source file's name, so an archive made from
            // ".../tree.png" holds an entry named "tree.png".
            if (string.IsNullOrEmpty(name))
            {
                name = Path.GetFileName(filePath);
            }

            // ZipArchiveMode.Create makes a new archive, and ZipFile.Open throws if a file already
            // exists at path.
            using (var zipArchive = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                zipArchive.CreateEntryFromFile(filePath, name);
            }
        }

        public static void Create(string path, string[] filePaths)
        {
            // All source files are checked before the archive is opened, so a single missing file
            // means no archive is created.
            if (!path.EndsWith(FILE_ENDING) || System.Array.Exists(filePaths, filePath => !File.Exists(filePath)))
            {
                return;
            }

            using (var zipArchive = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                foreach (var filePath in filePaths)
                {
                    if (!File.Exists(filePath) || !path.EndsWith(FILE_ENDING))
                    {
                        return;
                    }

                    // Entries are named by file name only, so two sources with the same name in
                    // different folders give two entries that share one name.
                    zipArchive.CreateEntryFromFile(filePath, Path.GetFileName(filePath));
                }
            }
        }

        /// <summary>
        /// Stores data as the single entry called name in a new archive, so no source file on disk
        /// is needed.
        /// </summary>
        public static void CreateWithBinary(string path, byte[] data, string name)
        {
            if (!path.EndsWith(FILE_ENDING))
            {
                return;
            }

            using (var zipArchive = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                var entry = zipArchive.CreateEntry(name);

                using (var ms = new MemoryStream(data))
                using (var stream = entry.Open())
                {
                    ms.CopyTo(stream);
                }
            }
        }

        /// <summary>
        /// Returns null with a warning when the entry is not in the archive, while a missing
        /// archive file makes ZipFile.OpenRead throw.
        /// </summary>
        public static byte[] GetDataFromZipFile(string path, string entryName)
        {
            // Open the zip file for reading
            using (ZipArchive archive = ZipFile.OpenRead(path))
            {
                // Get the entry with the specified name
                ZipArchiveEntry entry = archive.GetEntry(entryName);

                // Check if the entry exists
                if (entry != null)
                {
                    // Read the bytes from the entry using a MemoryStream
                    using (Stream entryStream = entry.Open())
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        entryStream.CopyTo(memoryStream);
                        return memoryStream.ToArray();
                    }
                }
                else
                {
                    Debug.LogWarning("Entry '" + entryName + "' not found in the zip archive.");
                    return null;
                }
            }
        }

        public static byte[] GetDataFromZipStream(Stream zipStream, string entryName)
        {
            // Disposing the ZipArchive also closes zipStream, so the caller cannot reuse the
            // stream after this call.
            using (ZipArchive archive = new ZipArchive(zipStream, ZipArchiveMode.Read))
            {
                ZipArchiveEntry entry = archive.GetEntry(entryName);

                // Check if the entry exists
                if (entry != null)
                {
                    // Read the bytes from the entry using a MemoryStream
                    using (Stream entryStream = entry.Open())
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        entryStream.CopyTo(memoryStream);
                        return memoryStream.ToArray();
                    }
                }
                else
                {
                    Debug.LogWarning("Entry '" + entryName + "' not found in the zip archive.");
                    return null;
                }
            }
        }

        public static byte[] EncodeString(string str)
        {
            return Encoding.UTF8.GetBytes(str);
        }

        public static string DecodeString(byte[] data)
        {
            return Encoding.UTF8.GetString(data);
        }

        /// <summary>
        /// Paths are only recorded here, and nothing is deleted until ClearTempFiles runs. The same
        /// path registered twice is kept twice.
        /// </summary>
        public static void RegisterTempFilePath(string filePath)
        {
            tempFiles.Add(filePath);
        }

        public static void ClearTempFiles()
        {
            foreach (var tempFile in tempFiles)
            {
                if (File.Exists(tempFile))
                {
                    File.Delete(tempFile);
                }
                else
                {
                    Debug.LogWarning($"File with filePath = {tempFile} couldn't be deleted, because it didn't exist ");
                }
            }
            // The list is emptied even for paths that were missing, so each registered path is
            // tried only once.
            tempFiles.Clear();
        }
    }
}
