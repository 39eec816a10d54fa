/*
 * A Process that collects the immediate subdirectories of a root folder as full paths, and sets an
 * error status when the root does not exist.
 */
using Daltavio.Processes;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace WorldBuilder.Core.Processes
{
    public class GetProjectTemplatePathProcess : Process
    {
        /// <summary>
        /// Returns a fresh array copy on each access, empty until the process has run.
        /// </summary>
        public string[] Paths => m_Paths.ToArray();

        protected string m_RootPath = "";
        protected List<string> m_Paths = new List<string>();


        public GetProjectTemplatePathProcess(string rootPath) : base(nameof(GetProjectTemplatePathProcess))
        {
            m_RootPath = rootPath;
        }

        protected override IEnumerator ProcessFunc()
        {
            if (!Directory.Exists(m_RootPath))
            {
                m_Status = ProcessStatus.Error;
                yield break;
            }

            // Top level only; nested folders are not searched, and each entry already includes the
            // root path.
            var directories = Directory.GetDirectories(m_RootPath);
            m_Paths.AddRange(directories);
            yield break;
        }
    }
}
