/*
 * Fetches the bytes at a URL with UnityWebRequest inside the Process coroutine. On success
 * ResultData holds the response body. On failure it logs the error, sets the status to Error and
 * leaves ResultData null.
 */
using System.Collections;
using Daltavio.Processes;
using UnityEngine;
using UnityEngine.Networking;

namespace WorldBuilder.Core.Processes
{
    public class DownloadVideoWebRequestProcess : Process
    {
        private readonly string m_Url;
        private byte[] m_ResultData;

        public byte[] ResultData => m_ResultData;

        public DownloadVideoWebRequestProcess(string name, string url) : base(name)
        {
            m_Url = url;
        }

        protected override IEnumerator ProcessFunc()
        {
            using (UnityWebRequest request = UnityWebRequest.Get(m_Url))
            {
                // Suspends the coroutine until the request finishes or fails.
                yield return request.SendWebRequest();
                if (request.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogError($"Failed to download video from {m_Url}: {request.error}");
                    m_Status = ProcessStatus.Error;
                    yield break;
                }
                m_ResultData = request.downloadHandler.data;
            }
        }
    }
}
