/*
 * Records one export of a project as a directory named by time stamp and export name. The first
 * constructor builds that name from the current local time, creates the directory if needed and
 * keeps the parts; the second parses an existing directory path back into the same parts.
 */
using System;
using System.Globalization;
using System.IO;

namespace WorldBuilder.Publishing
{
    public class Export
    {
        private const string DATE_FORMAT_PATTERN = "yyyy-MM-dd HH-mm-ss";
        private string m_ExportPath;
        public string ExportPath => m_ExportPath;
        private DateTime m_ExportTimeStamp;
        public DateTime ExportTimeStamp => m_ExportTimeStamp;
        private string m_Name;
        public string Name => m_Name;
        private string m_ProjectName;
        public string ProjectName => m_ProjectName;

        public Export(Core.IProject project, string name)
        {
            m_Name = name;
            m_ProjectName = project.Name;
            m_ExportTimeStamp = System.DateTime.Now;
            var dateString = m_ExportTimeStamp.ToString(DATE_FORMAT_PATTERN);
            var directoryName = dateString + " " + name;
            m_ExportPath = Path.Combine(project.ExportsPath, directoryName);
            if (!Directory.Exists(m_ExportPath))
            {
                Directory.CreateDirectory(m_ExportPath);
            }
        }

        public Export(string exportPath)
        {
            m_ExportPath = exportPath;
            DirectoryInfo directoryInfo = new DirectoryInfo(exportPath);
            // The export directory is expected two levels below the project's folder, so the
            // grandparent directory's name is taken as the project name.
            m_ProjectName = directoryInfo.Parent.Parent.Name;
            var dirInfoName = directoryInfo.Name;
            // The time stamp has exactly one space, between date and time, so the second space
            // ends it and an export name like "Level A test" keeps its own spaces. With fewer than
            // two spaces, index is -1 and Substring throws.
            int index = dirInfoName.IndexOf(' ', dirInfoName.IndexOf(' ') + 1);
            if (!DateTime.TryParseExact(dirInfoName.Substring(0, index), DATE_FORMAT_PATTERN, CultureInfo.InvariantCulture, DateTimeStyles.None, out m_ExportTimeStamp))
            {
                throw new Exception("Parsing of export path for a time stamp failed: " + exportPath);
            }
            m_Name = dirInfoName.Substring(index + 1);
        }
    }
}
