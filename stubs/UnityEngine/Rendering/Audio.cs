// Stand-in for Unity's engine: AudioClip, AudioSource and audio enums. Not Unity's code; only what World Builder calls.
// No sound is output: a clip keeps its samples, a source keeps its playing state and position, advanced each frame.
using System;

namespace UnityEngine
{
    public enum AudioType
    {
        UNKNOWN = 0,
        MPEG = 13,
        OGGVORBIS = 14,
        WAV = 20,
    }

    public enum AudioDataLoadState
    {
        Loading = 1,
        Loaded = 2,
    }

    public sealed class AudioClip : Object
    {
        private float[] m_Data;

        private AudioClip()
        {
        }

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? samples / (float)frequency : 0f;
        public AudioDataLoadState loadState => AudioDataLoadState.Loaded;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples <= 0 || channels <= 0 || frequency <= 0)
            {
                throw new ArgumentException("AudioClip.Create: lengthSamples, channels and frequency must be greater than zero");
            }
            return new AudioClip
            {
                name = name,
                samples = lengthSamples,
                channels = channels,
                frequency = frequency,
                m_Data = new float[(long)lengthSamples * channels],
            };
        }

        // Interleaved samples; offsetSamples counts sample frames. Writing wraps around the end of the clip.
        public bool SetData(float[] data, int offsetSamples)
        {
            if (data == null || offsetSamples < 0 || offsetSamples >= samples)
            {
                return false;
            }
            long start = (long)offsetSamples * channels;
            for (long i = 0; i < data.Length; i++)
            {
                m_Data[(start + i) % m_Data.Length] = data[i];
            }
            return true;
        }
    }

    public sealed class AudioSource : Behaviour
    {
        private AudioClip m_Clip;
        private float m_Time;
        private bool m_Playing;
        private bool m_Paused;

        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public float dopplerLevel { get; set; } = 1f;
        public float minDistance { get; set; } = 1f;

        public AudioClip clip
        {
            get { return m_Clip; }
            set
            {
                if (!ReferenceEquals(m_Clip, value))
                {
                    m_Clip = value;
                    m_Playing = false;
                    m_Paused = false;
                    m_Time = 0f;
                }
            }
        }

        public bool isPlaying => m_Playing && !m_Paused && m_Clip != null;

        public float time
        {
            get { return m_Clip != null ? m_Time : 0f; }
            set
            {
                if (m_Clip != null)
                {
                    m_Time = Math.Max(0f, Math.Min(m_Clip.length, value));
                }
            }
        }

        public void Play()
        {
            if (m_Clip == null)
            {
                return;
            }
            m_Time = 0f;
            m_Playing = true;
            m_Paused = false;
        }

        public void Stop()
        {
            m_Playing = false;
            m_Paused = false;
            m_Time = 0f;
        }

        public void Pause()
        {
            if (m_Playing)
            {
                m_Paused = true;
            }
        }

        public void UnPause()
        {
            m_Paused = false;
        }

        private void OnEnable()
        {
            if (playOnAwake && m_Clip != null)
            {
                Play();
            }
        }

        private void OnDisable()
        {
            Stop();
        }

        private void Update()
        {
            if (!isPlaying)
            {
                return;
            }
            float length = m_Clip.length;
            // Playback here advances only by Time.deltaTime, frame by frame, not by the audio
            // clock that drives a playing source in Unity. For example, with a 2 s looping clip at
            // 1.9 s and a 0.3 s frame, the time passes the length and wraps to 0.2 s; without loop
            // the source stops and its time resets to 0.
            m_Time += Time.deltaTime;
            if (m_Time >= length)
            {
                if (loop && length > 0f)
                {
                    m_Time %= length;
                }
                else
                {
                    Stop();
                }
            }
        }
    }
}
