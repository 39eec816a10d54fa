// Stand-in for Unity's engine: UnityEngine.Networking (UnityWebRequest, download/upload handlers) and the legacy WWW. Not Unity's code; only what World Builder calls.
// Transfers are real: http(s) through HttpClient on a background task, file:// urls and plain paths by reading the file.
// The outcome is applied on the main thread at the next frame (FrameLoop.Post), as Unity reports a finished request.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError,
        }

        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbPOST = "POST";
        public const string kHttpVerbPUT = "PUT";
        public const string kHttpVerbDELETE = "DELETE";

        static readonly HttpClient s_Client = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

        sealed class Outcome
        {
            public byte[] Body;
            public long Code;
            public string Error;
            public Result Result;
        }

        readonly Dictionary<string, string> m_RequestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        CancellationTokenSource m_Cancel;
        UnityWebRequestAsyncOperation m_Operation;
        volatile bool m_Aborted;
        volatile float m_DownloadProgress;
        bool m_Sent;

        public UnityWebRequest()
        {
            method = kHttpVerbGET;
        }

        public UnityWebRequest(string url) : this()
        {
            this.url = url;
        }

        public UnityWebRequest(Uri uri) : this(uri.OriginalString)
        {
        }

        public UnityWebRequest(string url, string method) : this(url)
        {
            this.method = method;
        }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(url, method)
        {
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        /// <summary>
        /// url and method can still be changed after SendWebRequest, which Unity refuses with an
        /// InvalidOperationException; the transfer reads both when it starts on the background
        /// task.
        /// </summary>
        public string url { get; set; }
        public Uri uri { get => new Uri(url); set => url = value.OriginalString; }
        public string method { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        /// <summary>
        /// The certificate handler is only disposed: its ValidateCertificate is never called and
        /// HttpClient's default certificate checks apply, unlike Unity, which asks a custom handler
        /// to accept each server certificate.
        /// </summary>
        public CertificateHandler certificateHandler { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeUploadHandlerOnDispose { get; set; } = true;
        public bool disposeCertificateHandlerOnDispose { get; set; } = true;
        public int timeout { get; set; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public bool isDone { get; private set; }
        public float downloadProgress => isDone ? 1f : (m_Sent ? m_DownloadProgress : -1f);

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        }

        public static UnityWebRequest Post(string uri, string postData, string contentType)
        {
            var upload = new UploadHandlerRaw(Encoding.UTF8.GetBytes(postData ?? "")) { contentType = contentType };
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), upload);
        }

        public static UnityWebRequest Put(string uri, byte[] bodyData)
        {
            var upload = new UploadHandlerRaw(bodyData) { contentType = "application/octet-stream" };
            return new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), upload);
        }

        public static UnityWebRequest Put(string uri, string bodyData)
        {
            return Put(uri, Encoding.UTF8.GetBytes(bodyData ?? ""));
        }

        public static UnityWebRequest Delete(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbDELETE);
        }

        /// <summary>
        /// Headers are stored without any check, so an empty name or a call after sending is
        /// accepted, unlike Unity, which throws an ArgumentException for an empty name and an
        /// InvalidOperationException once the request has been sent.
        /// </summary>
        public void SetRequestHeader(string name, string value)
        {
            m_RequestHeaders[name] = value;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Sent)
            {
                throw new InvalidOperationException("UnityWebRequest has already been sent; a request cannot be sent twice.");
            }
            m_Sent = true;
            m_Operation = new UnityWebRequestAsyncOperation { webRequest = this };
            m_Cancel = new CancellationTokenSource();
            Task.Run(() => TransferAsync(m_Cancel.Token)).ContinueWith(t => FrameLoop.Post(() => Finish(t.Result)));
            return m_Operation;
        }

        // Stand-in (not Unity's): runs the transfer on the calling thread and applies the outcome at once (for the legacy WWW).
        internal void SendNow()
        {
            m_Sent = true;
            m_Cancel = new CancellationTokenSource();
            Finish(TransferAsync(m_Cancel.Token).GetAwaiter().GetResult());
        }

        public void Abort()
        {
            if (m_Sent && !isDone)
            {
                m_Aborted = true;
                m_Cancel?.Cancel();
            }
        }

        public void Dispose()
        {
            Abort();
            if (disposeDownloadHandlerOnDispose)
            {
                downloadHandler?.Dispose();
            }
            if (disposeUploadHandlerOnDispose)
            {
                uploadHandler?.Dispose();
            }
            if (disposeCertificateHandlerOnDispose)
            {
                certificateHandler?.Dispose();
            }
        }

        async Task<Outcome> TransferAsync(CancellationToken token)
        {
            try
            {
                string localPath = LocalPath(url);
                if (localPath != null)
                {
                    if (!File.Exists(localPath))
                    {
                        return new Outcome { Result = Result.ConnectionError, Error = "Cannot connect to destination host" };
                    }
                    byte[] bytes = await File.ReadAllBytesAsync(localPath, token);
                    return new Outcome { Body = bytes, Code = 200, Result = Result.Success };
                }

                using var request = new HttpRequestMessage(new HttpMethod(method), url);
                if (uploadHandler?.data != null)
                {
                    request.Content = new ByteArrayContent(uploadHandler.data);
                    if (!string.IsNullOrEmpty(uploadHandler.contentType))
                    {
                        request.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType);
                    }
                }
                foreach (KeyValuePair<string, string> header in m_RequestHeaders)
                {
                    if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value))
                    {
                        request.Content ??= new ByteArrayContent(Array.Empty<byte>());
                        request.Content.Headers.Remove(header.Key);
                        request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                }

                using var timeoutCancel = CancellationTokenSource.CreateLinkedTokenSource(token);
                if (timeout > 0)
                {
                    timeoutCancel.CancelAfter(TimeSpan.FromSeconds(timeout));
                }
                using HttpResponseMessage response = await s_Client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, timeoutCancel.Token);
                long? length = response.Content.Headers.ContentLength;
                var body = new MemoryStream();
                using (Stream stream = await response.Content.ReadAsStreamAsync(timeoutCancel.Token))
                {
                    var buffer = new byte[81920];
                    int read;
                    while ((read = await stream.ReadAsync(buffer, 0, buffer.Length, timeoutCancel.Token)) > 0)
                    {
                        body.Write(buffer, 0, read);
                        m_DownloadProgress = length > 0 ? (float)body.Length / length.Value : 0.5f;
                    }
                }

                int code = (int)response.StatusCode;
                var outcome = new Outcome { Body = body.ToArray(), Code = code, Result = Result.Success };
                if (code >= 400)
                {
                    outcome.Result = Result.ProtocolError;
                    outcome.Error = "HTTP/1.1 " + code + " " + response.ReasonPhrase;
                }
                return outcome;
            }
            catch (OperationCanceledException)
            {
                return new Outcome { Result = Result.ConnectionError, Error = m_Aborted ? "Request aborted" : "Request timeout" };
            }
            catch (HttpRequestException e)
            {
                bool dns = e.InnerException is System.Net.Sockets.SocketException se && se.SocketErrorCode == System.Net.Sockets.SocketError.HostNotFound;
                return new Outcome { Result = Result.ConnectionError, Error = dns ? "Cannot resolve destination host" : "Cannot connect to destination host" };
            }
            catch (Exception e)
            {
                return new Outcome { Result = Result.ConnectionError, Error = e.Message };
            }
        }

        static string LocalPath(string url)
        {
            if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                string raw = url.Substring(7);
                if (File.Exists(raw))
                {
                    return raw;
                }
                return Uri.TryCreate(url, UriKind.Absolute, out Uri fileUri) ? fileUri.LocalPath : raw;
            }
            return url.Contains("://") ? null : url;
        }

        void Finish(Outcome outcome)
        {
            responseCode = outcome.Code;
            result = outcome.Result;
            error = outcome.Error;
            if (downloadHandler != null && outcome.Body != null)
            {
                string handlerError = downloadHandler.ReceiveContent(outcome.Body, this);
                if (handlerError != null && result == Result.Success)
                {
                    result = Result.DataProcessingError;
                    error = handlerError;
                }
            }
            isDone = true;
            m_Operation?.Complete();
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class CertificateHandler : IDisposable
    {
        protected virtual bool ValidateCertificate(byte[] certificateData)
        {
            return false;
        }

        public void Dispose()
        {
        }
    }

    public class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
        /// <summary>
        /// Always 1, even before sending, unlike Unity, where it reports how much of the upload
        /// body has been sent.
        /// </summary>
        public float progress => 1f;

        public virtual void Dispose()
        {
        }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            this.data = data;
        }
    }

    public class DownloadHandler : IDisposable
    {
        byte[] m_Data;

        public bool isDone { get; private set; }
        public string error { get; protected set; }
        public byte[] data => GetData();
        public string text => GetText();

        protected virtual byte[] GetData()
        {
            return m_Data;
        }

        protected virtual string GetText()
        {
            byte[] bytes = GetData();
            return bytes == null ? null : Encoding.UTF8.GetString(bytes);
        }

        // Stand-in (not Unity's): takes the whole body on the main thread; returns an error text if the content can't be processed.
        internal string ReceiveContent(byte[] bytes, UnityWebRequest request)
        {
            m_Data = bytes;
            error = ProcessContent(bytes, request);
            isDone = true;
            return error;
        }

        internal virtual string ProcessContent(byte[] bytes, UnityWebRequest request)
        {
            return null;
        }

        public virtual void Dispose()
        {
        }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        public static string GetContent(UnityWebRequest www)
        {
            return www.downloadHandler?.text;
        }
    }

    public sealed class DownloadHandlerFile : DownloadHandler
    {
        readonly string m_Path;

        public DownloadHandlerFile(string path)
        {
            m_Path = path;
        }

        public DownloadHandlerFile(string path, bool append) : this(path)
        {
            this.append = append;
        }

        public bool append { get; }

        protected override byte[] GetData()
        {
            return null;
        }

        /// <summary>
        /// The file is written only after the whole body has arrived, on the main thread, while
        /// Unity writes it as the data comes in.
        /// </summary>
        internal override string ProcessContent(byte[] bytes, UnityWebRequest request)
        {
            string directory = Path.GetDirectoryName(Path.GetFullPath(m_Path));
            Directory.CreateDirectory(directory);
            using (var file = new FileStream(m_Path, append ? FileMode.Append : FileMode.Create))
            {
                file.Write(bytes, 0, bytes.Length);
            }
            return null;
        }
    }

    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        readonly string m_Url;
        readonly AudioType m_AudioType;

        public DownloadHandlerAudioClip(string url, AudioType audioType)
        {
            m_Url = url;
            m_AudioType = audioType;
        }

        public DownloadHandlerAudioClip(Uri uri, AudioType audioType) : this(uri.OriginalString, audioType)
        {
        }

        public AudioClip audioClip { get; private set; }

        public static AudioClip GetContent(UnityWebRequest www)
        {
            return (www.downloadHandler as DownloadHandlerAudioClip)?.audioClip;
        }

        internal override string ProcessContent(byte[] bytes, UnityWebRequest request)
        {
            if (request.result != UnityWebRequest.Result.Success)
            {
                return null;
            }
            string name = Path.GetFileNameWithoutExtension(m_Url ?? "");
            audioClip = AudioDecoding.Decode(bytes, m_AudioType, name, out string decodeError);
            return decodeError;
        }
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType)
        {
            return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAudioClip(uri, audioType), null);
        }

        public static UnityWebRequest GetAudioClip(Uri uri, AudioType audioType)
        {
            return GetAudioClip(uri.OriginalString, audioType);
        }
    }
}

namespace UnityEngine
{
    // Legacy WWW (obsolete in Unity). Stand-in difference: the transfer completes inside the constructor.
    public class WWW : IDisposable
    {
        readonly UnityWebRequest m_Request;

        public WWW(string url)
        {
            this.url = url;
            m_Request = new UnityWebRequest(url, UnityWebRequest.kHttpVerbGET, new DownloadHandlerBuffer(), null);
            m_Request.SendNow();
        }

        public string url { get; }
        public bool isDone => m_Request.isDone;
        public float progress => m_Request.downloadProgress;
        public string error => m_Request.error;
        public byte[] bytes => m_Request.downloadHandler.data;
        public string text => m_Request.downloadHandler.text;

        public AudioClip GetAudioClip()
        {
            return GetAudioClip(true, false, AudioType.UNKNOWN);
        }

        public AudioClip GetAudioClip(bool threeD)
        {
            return GetAudioClip(threeD, false, AudioType.UNKNOWN);
        }

        public AudioClip GetAudioClip(bool threeD, bool stream)
        {
            return GetAudioClip(threeD, stream, AudioType.UNKNOWN);
        }

        /// <summary>
        /// threeD and stream are ignored and the clip is always decoded fully into memory, while in
        /// Unity stream asks for a clip that plays as its data arrives.
        /// </summary>
        public AudioClip GetAudioClip(bool threeD, bool stream, AudioType audioType)
        {
            if (bytes == null)
            {
                return null;
            }
            return AudioDecoding.Decode(bytes, audioType, Path.GetFileNameWithoutExtension(url), out _);
        }

        public void Dispose()
        {
            m_Request.Dispose();
        }
    }

    // Stand-in helper (not Unity's): decodes RIFF/WAVE PCM (8/16/24/32-bit integer, 32-bit float) into an AudioClip, and hands
    // MPEG audio on to NLayer and Ogg Vorbis to NVorbis (an UNKNOWN type is told by the data's first bytes).
    internal static class AudioDecoding
    {
        internal static AudioClip Decode(byte[] bytes, AudioType audioType, string name, out string error)
        {
            if (audioType == AudioType.UNKNOWN && bytes.Length >= 4)
            {
                audioType = Encoding.ASCII.GetString(bytes, 0, 4) == "OggS" ? AudioType.OGGVORBIS
                    : Encoding.ASCII.GetString(bytes, 0, 3) == "ID3" || (bytes[0] == 0xFF && (bytes[1] & 0xE0) == 0xE0) ? AudioType.MPEG : audioType;
            }
            try
            {
                if (audioType == AudioType.MPEG)
                {
                    using (var mpeg = new NLayer.MpegFile(new MemoryStream(bytes)))
                        return ReadAll(name, mpeg.Channels, mpeg.SampleRate, mpeg.ReadSamples, out error);
                }
                if (audioType == AudioType.OGGVORBIS)
                {
                    using (var vorbis = new NVorbis.VorbisReader(new MemoryStream(bytes), true))
                        return ReadAll(name, vorbis.Channels, vorbis.SampleRate, vorbis.ReadSamples, out error);
                }
            }
            catch (Exception)
            {
                error = "Unsupported or invalid " + audioType + " data";
                return null;
            }
            bool isWav = bytes.Length >= 12 && Encoding.ASCII.GetString(bytes, 0, 4) == "RIFF" && Encoding.ASCII.GetString(bytes, 8, 4) == "WAVE";
            if (!isWav)
            {
                error = "Unable to determine the audio type or the data is not valid WAV";
                return null;
            }

            int channels = 0, frequency = 0, bits = 0, format = 0, pos = 12;
            int dataOffset = -1, dataLength = 0;
            while (pos + 8 <= bytes.Length)
            {
                string id = Encoding.ASCII.GetString(bytes, pos, 4);
                int size = BitConverter.ToInt32(bytes, pos + 4);
                int body = pos + 8;
                if (id == "fmt " && body + 16 <= bytes.Length)
                {
                    format = BitConverter.ToInt16(bytes, body);
                    channels = BitConverter.ToInt16(bytes, body + 2);
                    frequency = BitConverter.ToInt32(bytes, body + 4);
                    bits = BitConverter.ToInt16(bytes, body + 14);
                    if (format == 0xFFFE && body + 26 <= bytes.Length)
                    {
                        format = BitConverter.ToInt16(bytes, body + 24);
                    }
                }
                else if (id == "data")
                {
                    dataOffset = body;
                    dataLength = Math.Min(size < 0 ? int.MaxValue : size, bytes.Length - body);
                    break;
                }
                pos = body + size + (size & 1);
            }

            int bytesPerSample = bits / 8;
            bool supported = (format == 1 && bytesPerSample >= 1 && bytesPerSample <= 4) || (format == 3 && bits == 32);
            if (dataOffset < 0 || channels <= 0 || frequency <= 0 || !supported || dataLength < bytesPerSample * channels)
            {
                error = "Unsupported or invalid WAV data";
                return null;
            }

            int count = dataLength / bytesPerSample;
            var samples = new float[count - count % channels];
            for (int i = 0; i < samples.Length; i++)
            {
                int at = dataOffset + i * bytesPerSample;
                switch (format == 3 ? 0 : bytesPerSample)
                {
                    case 0: samples[i] = BitConverter.ToSingle(bytes, at); break;
                    case 1: samples[i] = (bytes[at] - 128) / 128f; break;
                    case 2: samples[i] = BitConverter.ToInt16(bytes, at) / 32768f; break;
                    case 3: samples[i] = ((bytes[at] << 8 | bytes[at + 1] << 16 | bytes[at + 2] << 24) >> 8) / 8388608f; break;
                    default: samples[i] = BitConverter.ToInt32(bytes, at) / 2147483648f; break;
                }
            }

            AudioClip clip = AudioClip.Create(name, samples.Length / channels, channels, frequency, false);
            clip.SetData(samples, 0);
            error = null;
            return clip;
        }

        // Reads all interleaved samples of a decoder (its read call fills a buffer and returns the count, 0 at the end).
        static AudioClip ReadAll(string name, int channels, int frequency, Func<float[], int, int, int> read, out string error)
        {
            var samples = new List<float>();
            var buffer = new float[4096 * Math.Max(1, channels)];
            for (int count; (count = read(buffer, 0, buffer.Length)) > 0;)
            {
                samples.AddRange(new ArraySegment<float>(buffer, 0, count));
            }
            if (channels <= 0 || frequency <= 0 || samples.Count < channels)
            {
                error = "Unsupported or invalid audio data";
                return null;
            }
            AudioClip clip = AudioClip.Create(name, samples.Count / channels, channels, frequency, false);
            clip.SetData(samples.GetRange(0, samples.Count - samples.Count % channels).ToArray(), 0);
            error = null;
            return clip;
        }
    }
}
