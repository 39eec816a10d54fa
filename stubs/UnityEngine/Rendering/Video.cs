// Stand-in for Unity's engine: UnityEngine.Video (VideoPlayer, VideoClip, VideoSource). Not Unity's code; only what World Builder calls.
// Nothing is decoded: a URL or file gets a stand-in 1920x1080, 30 fps, 10 s video once prepared (one frame after
// Prepare/Play, like an asynchronous prepare); playing advances the time each frame and raises loopPointReached at the end.
using System;
using System.IO;

namespace UnityEngine.Video
{
    public enum VideoSource
    {
        VideoClip = 0,
        Url = 1,
    }

    public sealed class VideoClip : Object
    {
        /// <summary>
        /// Every clip made here reports 1920x1080, 30 fps and 10 s unless internal code sets other
        /// values; a Unity VideoClip takes these from the imported video.
        /// </summary>
        public uint width { get; internal set; } = 1920;
        public uint height { get; internal set; } = 1080;
        public double frameRate { get; internal set; } = 30.0;
        public double length { get; internal set; } = 10.0;
        public ulong frameCount => (ulong)Math.Round(length * frameRate);
    }

    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        public const uint StandInWidth = 1920;
        public const uint StandInHeight = 1080;
        public const float StandInFrameRate = 30f;
        public const double StandInLength = 10.0;

        private string m_Url;
        private VideoClip m_Clip;
        private bool m_Preparing;
        private bool m_Prepared;
        private bool m_PlayRequested;
        private double m_Time;
        private double m_Length;
        private float m_FrameRate;
        private uint m_Width;
        private uint m_Height;

        public event EventHandler prepareCompleted;
        public event EventHandler started;
        public event EventHandler loopPointReached;
        public event ErrorEventHandler errorReceived;

        public VideoSource source { get; set; } = VideoSource.VideoClip;
        public bool playOnAwake { get; set; } = true;
        public bool isLooping { get; set; }
        public float playbackSpeed { get; set; } = 1f;

        public string url
        {
            get { return m_Url; }
            set
            {
                if (m_Url != value)
                {
                    m_Url = value;
                    if (source == VideoSource.Url)
                    {
                        Unload();
                    }
                }
            }
        }

        public VideoClip clip
        {
            get { return m_Clip; }
            set
            {
                if (!ReferenceEquals(m_Clip, value))
                {
                    m_Clip = value;
                    if (source == VideoSource.VideoClip)
                    {
                        Unload();
                    }
                }
            }
        }

        public bool isPlaying => m_PlayRequested;
        public uint width => m_Prepared ? m_Width : 0u;
        public uint height => m_Prepared ? m_Height : 0u;
        public float frameRate => m_Prepared ? m_FrameRate : 0f;
        public double length => m_Prepared ? m_Length : 0.0;
        public ulong frameCount => m_Prepared ? (ulong)Math.Round(m_Length * m_FrameRate) : 0ul;

        public double time
        {
            get { return m_Time; }
            set { m_Time = Math.Max(0.0, m_Prepared ? Math.Min(m_Length, value) : value); }
        }

        public long frame
        {
            get
            {
                if (!m_Prepared)
                {
                    return -1;
                }
                long count = (long)frameCount;
                return Math.Max(0L, Math.Min(count - 1, (long)Math.Floor(m_Time * m_FrameRate)));
            }
            set { time = m_FrameRate > 0f ? value / (double)m_FrameRate : 0.0; }
        }

        private void Unload()
        {
            m_Preparing = false;
            m_Prepared = false;
            m_PlayRequested = false;
            m_Time = 0.0;
        }

        public void Prepare()
        {
            if (m_Prepared || m_Preparing)
            {
                return;
            }
            if (source == VideoSource.Url)
            {
                if (string.IsNullOrEmpty(m_Url))
                {
                    Fail("VideoPlayer cannot play url: empty");
                    return;
                }
                string path = LocalPath(m_Url);
                // Only the existence of a local file is checked here; a non-file URL prepares
                // without any download, while Unity fetches and decodes the media and can report
                // failure later through errorReceived.
                if (path != null && !File.Exists(path))
                {
                    Fail("VideoPlayer cannot play url: " + m_Url);
                    return;
                }
            }
            else if (m_Clip == null)
            {
                Fail("VideoPlayer has no clip to play");
                return;
            }
            m_Preparing = true;
        }

        private static string LocalPath(string url)
        {
            if (Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
            {
                return uri.IsFile ? uri.LocalPath : null;
            }
            return url;
        }

        private void Fail(string message)
        {
            m_PlayRequested = false;
            if (errorReceived != null)
            {
                errorReceived(this, message);
            }
            else
            {
                Debug.LogError(message);
            }
        }

        public void Play()
        {
            if (m_PlayRequested)
            {
                return;
            }
            Prepare();
            if (!m_Prepared && !m_Preparing)
            {
                return;
            }
            if (m_Prepared && m_Time >= m_Length)
            {
                m_Time = 0.0;
            }
            m_PlayRequested = true;
            if (m_Prepared)
            {
                started?.Invoke(this);
            }
        }

        public void Pause()
        {
            Prepare();
            m_PlayRequested = false;
        }

        public void Stop()
        {
            Unload();
        }

        private void OnEnable()
        {
            if (playOnAwake)
            {
                if (source == VideoSource.Url ? !string.IsNullOrEmpty(m_Url) : m_Clip != null)
                {
                    Play();
                }
            }
        }

        private void OnDisable()
        {
            Unload();
        }

        private void Update()
        {
            if (m_Preparing)
            {
                m_Preparing = false;
                m_Prepared = true;
                if (source == VideoSource.VideoClip && m_Clip != null)
                {
                    m_Width = m_Clip.width;
                    m_Height = m_Clip.height;
                    m_FrameRate = (float)m_Clip.frameRate;
                    m_Length = m_Clip.length;
                }
                else
                {
                    m_Width = StandInWidth;
                    m_Height = StandInHeight;
                    m_FrameRate = StandInFrameRate;
                    m_Length = StandInLength;
                }
                m_Time = Math.Min(m_Time, m_Length);
                prepareCompleted?.Invoke(this);
                if (m_PlayRequested)
                {
                    started?.Invoke(this);
                }
                return;
            }
            if (!m_Prepared || !m_PlayRequested)
            {
                return;
            }
            m_Time += Time.deltaTime * playbackSpeed;
            if (m_Time >= m_Length)
            {
                if (isLooping && m_Length > 0.0)
                {
                    m_Time %= m_Length;
                }
                else
                {
                    m_Time = m_Length;
                    m_PlayRequested = false;
                }
                loopPointReached?.Invoke(this);
            }
        }
    }
}
