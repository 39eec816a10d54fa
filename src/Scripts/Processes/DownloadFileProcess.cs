/*
 * Fetches a URL with a GET request and writes the response bytes to a local path, creating the
 * folder first. A failed request logs an error and ends with Error, writing nothing.
 */
using System.Collections;
using Daltavio.Processes;
using UnityEngine;
using UnityEngine.Networking;

namespace Scripts.Processes
{
    /// <summary>
    /// Downloads a file (http(s) or file URL) to a local path.
    /// </summary>
    public class DownloadFileProcess : Process
    {
        private readonly string m_Url;
        private readonly string m_FilePath;

        public DownloadFileProcess(string url, string filePath) : base($"Download File: {url}")
        {
            m_Url = url;
            m_FilePath = filePath;
        }

        protected override IEnumerator ProcessFunc()
        {
            // The full path gives a bare file name a folder; GetDirectoryName of "a.bin" alone is
            // empty, which CreateDirectory rejects.
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(m_FilePath)));
            using (var request = UnityWebRequest.Get(m_Url))
            {
                yield return request.SendWebRequest();
                if (request.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogError($"Failed to download {m_Url}: {request.error}");
                    m_Status = ProcessStatus.Error;
                    yield break;
                }
                // Overwrites any file already at the path.
                System.IO.File.WriteAllBytes(m_FilePath, request.downloadHandler.data);
            }
            ChangeProgress(1f);
        }
    }
}
