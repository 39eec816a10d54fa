/*
 * Reads a text resource embedded in an assembly into one string.
 */
using System.IO;
using System.Reflection;

namespace WorldBuilder.Misc
{
    public static class DllFileLoader
    {
        /// <summary>
        /// fileName must be the full manifest resource name; if nothing matches, the stream is null
        /// and the StreamReader constructor throws.
        /// </summary>
        public static string LoadTextFile(Assembly assembly, string fileName)
        {
            string textFile = "";

            //get an input stream for a known file
            using (Stream resource = assembly.GetManifestResourceStream(fileName))
            {
                using (StreamReader sr = new StreamReader(resource))
                {
                    textFile = sr.ReadToEnd();
                }
            }

            return textFile;
        }
    }
    
}
