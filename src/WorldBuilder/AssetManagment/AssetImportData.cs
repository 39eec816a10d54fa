/*
 * Holds the checked inputs for an asset import: the target folder name, one or more metadata
 * records, the source file paths and a callback that receives the imported asset's ID. Both
 * constructors throw on the first bad input instead of building a partial object. Any instance
 * therefore has a non-empty folder name, valid metadata, and source files that existed when it was
 * built. The values cannot be changed after construction.
 */
using System;
using System.IO;

namespace WorldBuilder.AssetManagment
{
    public class AssetImportData
    {
        private string m_AssetFolderName;
        private AssetMetaData[] m_MetaData;
        private string[] m_FilePaths;
        private Action<Guid> m_OnImportFinishedCallback;

        public string AssetFolderName => m_AssetFolderName;

        public AssetMetaData[] MetaData => m_MetaData;

        public string[] FilePaths => m_FilePaths;

        public Action<Guid> OnImportFinishedCallback => m_OnImportFinishedCallback;

        /// <summary>
        /// In the single-record form the metadata is wrapped into a one-element array, and
        /// filePaths may hold any number of files for that one record.
        /// </summary>
        public AssetImportData(string assetFolderName, AssetMetaData metaData, string[] filePaths, Action<Guid> onImportFinishedCallback)
        {
            if (string.IsNullOrEmpty(assetFolderName))
            {
                throw new ArgumentNullException(nameof(assetFolderName));
            }

            if (metaData == null)
            {
                throw new ArgumentNullException(nameof(metaData));
            }

            // Validate requires a non-empty ID, a non-empty name and a type other than Invalid.
            if (!metaData.Validate())
            {
                throw new InvalidDataException("metaData is invalid.");
            }

            if (filePaths == null)
            {
                throw new ArgumentNullException(nameof(filePaths));
            }

            if (filePaths.Length == 0)
            {
                throw new ArgumentException("filePaths needs at least one file path entry.");
            }

            for (int i = 0; i < filePaths.Length; i++)
            {
                var path = filePaths[i];
                if (string.IsNullOrEmpty(path))
                {
                    throw new NullReferenceException($"Entry at index {i} of {nameof(filePaths)} is null or empty.");
                }
                // Existence is checked only at construction, so a file deleted later is not
                // detected by this class.
                if (!File.Exists(path))
                {
                    throw new FileNotFoundException($"File at index {i} of {nameof(filePaths)} could not be found. File path = {path}");
                }
            }

            m_AssetFolderName = assetFolderName;
            m_MetaData = new AssetMetaData[] { metaData };
            // The caller's array is stored as is, so later changes to it show through FilePaths.
            m_FilePaths = filePaths;
            // The callback is not checked and may be null.
            m_OnImportFinishedCallback = onImportFinishedCallback;
        }

        /// <summary>
        /// The array form pairs each metadata entry with the file at the same index, so both arrays
        /// must have the same length; for example, three records need exactly three paths.
        /// </summary>
        public AssetImportData(string assetFolderName, AssetMetaData[] metaDataArray, string[] filePaths, Action<Guid> onImportFinishedCallback)
        {
            if (string.IsNullOrEmpty(assetFolderName))
            {
                throw new ArgumentNullException(nameof(assetFolderName));
            }

            if (metaDataArray == null)
            {
                throw new ArgumentNullException(nameof(metaDataArray));
            }

            if (metaDataArray.Length == 0)
            {
                throw new ArgumentException($"{nameof(metaDataArray)} needs at least one entry.");
            }

            for (int i = 0; i < metaDataArray.Length; i++)
            {
                var metaData = metaDataArray[i];
                if (metaData == null)
                {
                    throw new NullReferenceException($"Entry at index {i} of {nameof(metaDataArray)} is null.");
                }

                if (!metaData.Validate())
                {
                    throw new InvalidDataException($"Entry at index {i} of {nameof(metaDataArray)} invalid.");
                }
            }

            if (filePaths == null)
            {
                throw new ArgumentNullException(nameof(filePaths));
            }

            if (filePaths.Length == 0)
            {
                throw new ArgumentException($"{nameof(filePaths)} needs at least one file path entry.");
            }

            // This runs after both arrays are known to be non-empty, so a length mismatch reports
            // this message and not the empty-array one.
            if (metaDataArray.Length != filePaths.Length)
            {
                throw new ArgumentException($"{nameof(metaDataArray)} and {nameof(filePaths)} must have the identical length");
            }

            for (int i = 0; i < filePaths.Length; i++)
            {
                var path = filePaths[i];

                if (string.IsNullOrEmpty(path))
                {
                    throw new NullReferenceException($"Entry at index {i} of {nameof(filePaths)} is null or empty.");
                }
                if (!File.Exists(path))
                {
                    throw new FileNotFoundException($"File at index {i} of {nameof(filePaths)} could not be found. File path = {path}");
                }
            }

            m_AssetFolderName = assetFolderName;
            m_MetaData = metaDataArray;
            m_FilePaths = filePaths;
            m_OnImportFinishedCallback = onImportFinishedCallback;
        }
    }
}
