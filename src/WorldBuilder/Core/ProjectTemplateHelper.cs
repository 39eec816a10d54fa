using System;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace WorldBuilder.Core
{
    public static class ProjectTemplateHelper
    {
        public static string BANNER_FILENAME = "Template_Banner.png";
        public static string DESCRIPTION_FILENAME = "Description.txt";
        public static string PROJECT_FOLDER_NAME = "Project";
        public static string PROJECT_SETTINGS_FILE_NAME = "projectSettings.json";

        /// <summary>
        /// Unzips the template project zip file, checking if already unpacked.
        /// </summary>
        /// <param name="templatePath">The path to the template project file.</param>
        /// <param name="filePath">The path to the zip file.</param>
        public static void UnzipAndDeleteTemplateProjectZip(string templatePath, string filePath)
        {
            //if the zip file doesn't exist, exit early
            if (!File.Exists(filePath))
                return;

            // Decides whether the archive already has a top-level project folder.
            bool alreadyContainsUnpackedTemplate = false;
            using (ZipArchive archive = ZipFile.Open(filePath, ZipArchiveMode.Read))
            {
                foreach (var entry in archive.Entries)
                {
                    // Case-insensitive prefix test: "project/Assets/a.png" counts, but
                    // "Project/projectSettings.json" alone does not, so such an archive extracts
                    // into a new project folder.
                    if (entry.FullName.ToLower().StartsWith(PROJECT_FOLDER_NAME.ToLower()) && !entry.FullName.Contains(PROJECT_SETTINGS_FILE_NAME))
                    {
                        alreadyContainsUnpackedTemplate = true;
                        break;
                    }
                }
            }

            //if the archive already holds the project folder, unpack it in same directory, otherwise into the project folder
            var unpackTargetPath = alreadyContainsUnpackedTemplate ? templatePath : Path.Combine(templatePath, PROJECT_FOLDER_NAME);
            // ExtractToDirectory throws if a target file already exists; the zip is then kept.
            ZipFile.ExtractToDirectory(filePath, unpackTargetPath);
            // Reached only after extraction succeeds.
            File.Delete(filePath);
        }

    }
}
