/*
 * Builds a UnityWebRequest from the method, URL, optional UTF-8 payload and headers, and yields
 * its send, which Process.Run passes to Unity, so the process resumes once the response arrives.
 * Result then holds the body; a failed request logs a warning, sets Error and keeps the body, or
 * the error text when the body is empty.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

namespace Daltavio.Processes
{
    /// <summary>
    /// Sends one web request; Result holds the response text, or the error when the request failed.
    /// </summary>
    public class WebRequestProcess : Process
    {
        public enum MethodTypes
        {
            POST,
            GET,
            PUT,
            DELETE
        }

        private readonly MethodTypes m_Method;
        private readonly string m_Url;
        private readonly string m_Payload;
        private readonly Dictionary<string, string> m_Headers;
        private string m_Result = "";

        public string Result => m_Result;

        public WebRequestProcess(MethodTypes method, string name, string url, string payload,
            Dictionary<string, string> headers, Process parentProcess = null) : base(name, parentProcess)
        {
            m_Method = method;
            m_Url = url;
            m_Payload = payload;
            m_Headers = headers;
        }

        protected override IEnumerator ProcessFunc()
        {
            // The enum name is the HTTP verb, so POST sends "POST".
            using (var request = new UnityWebRequest(m_Url, m_Method.ToString()))
            {
                request.downloadHandler = new DownloadHandlerBuffer();
                // Without a payload no upload handler is set and no body is sent.
                if (m_Payload != null)
                    request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(m_Payload));
                if (m_Headers != null)
                {
                    foreach (var header in m_Headers)
                        request.SetRequestHeader(header.Key, header.Value);
                }

                yield return request.SendWebRequest();

                // Read before the using block disposes the request.
                m_Result = request.downloadHandler.text;
                if (request.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogWarning($"Web request {m_Method} {m_Url} failed: {request.error}");
                    // Example: an error status that comes with a body keeps that body as Result.
                    if (string.IsNullOrEmpty(m_Result))
                        m_Result = request.error;
                    m_Status = ProcessStatus.Error;
                }
            }
        }
    }
}
