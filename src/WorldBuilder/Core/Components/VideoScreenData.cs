/*
 * Plays video on a screen through a Unity VideoPlayer, from either an absolute URL or a URL looked
 * up from an asset GUID, and draws a control bar of a timeline strip and a moving time indicator
 * beneath it. AfterDeserialization restores the saved source type, URL or GUID, looping and
 * play-on-start settings, then wires incoming Boolean and string signals to Play, Stop, Pause,
 * PlayStop and URL changes. Every frame, Update sends changes of the playing state out on a signal
 * and moves the indicator while playing. After a source is set, a coroutine waits for the video's
 * pixel size, then updates the content ratio and resizes the screen; only one such coroutine runs
 * at a time.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Video;
using WorldBuilder.Signals;

namespace WorldBuilder.Core.Components
{
    public class VideoScreenData : ScreenData
    {
        #region Serialized

        /// <summary>
        /// Chooses whether playback comes from m_VideoUrl or from m_AssetGuid; both paths end up
        /// feeding a URL to the player.
        /// </summary>
        public enum VideoScreenTypes : byte
        {
            Url,
            Asset
        }

        #region GUID

        /// <summary>
        /// Holds the GUID as text, and an empty string means no asset; SetAsset writes it and
        /// GetAssetReferences reports it.
        /// </summary>
        [JsonProperty("AssetGuid")]
        private string m_AssetGuid = "";
        [JsonIgnore]
        public string AssetGuid
        {
            get
            {
                return m_AssetGuid;
            }
        }
        #endregion

        #region Video

        [JsonProperty("VideoScreenType")]
        private VideoScreenTypes m_VideoScreenType;
        [JsonIgnore]
        public VideoScreenTypes VideoScreenType
        {
            get
            {
                return m_VideoScreenType;
            }
        }

        #region URL

        [JsonProperty("VideoUrl")]
        private string m_VideoUrl;
        [JsonIgnore]
        public string VideoUrl
        {
            get { return m_VideoUrl; }
        }

        #endregion

        [JsonProperty("IsLooping")]
        private bool m_IsLooping;
        [JsonIgnore]
        public bool IsLooping
        {
            get
            {
                return m_IsLooping;
            }
        }

        [JsonProperty("PlayOnStart")]
        private bool m_PlayOnStart;
        [JsonIgnore]
        public bool PlayOnStart
        {
            get
            {
                return m_PlayOnStart;
            }
        }

        #endregion
        #region Signals

        /// <summary>
        /// Reads the live player state, so m_VideoPlayer must already exist, which Awake and
        /// AfterDeserialization ensure.
        /// </summary>
        [JsonIgnore]
        public bool IsPlaying
        {
            get
            {
                return m_VideoPlayer.isPlaying;
            }
        }
        [JsonIgnore]
        public SignalConnector IsPlayingSignalConnector
        {
            get
            {
                return m_IsPlayingSignalConnector;
            }
        }
        /// <summary>
        /// Outgoing Boolean connector; DetectIsPlayingChanges pushes each change of the playing
        /// state to it.
        /// </summary>
        [JsonProperty("IsPlayingSignalConnector")]
        private SignalConnector m_IsPlayingSignalConnector = new SignalConnector(SignalTypes.Unknown, SignalTypes.Boolean);

        [JsonIgnore]
        public SignalConnector PlaySignalConnector
        {
            get
            {
                return m_PlaySignalConnector;
            }
        }
        /// <summary>
        /// Incoming Boolean connector; a true value calls Play and a false value is ignored, as are
        /// Stop and Pause below.
        /// </summary>
        [JsonProperty("PlaySignalConnector")]
        private SignalConnector m_PlaySignalConnector = new SignalConnector(SignalTypes.Boolean, SignalTypes.Unknown);

        [JsonIgnore]
        public SignalConnector StopSignalConnector
        {
            get
            {
                return m_StopSignalConnector;
            }
        }
        [JsonProperty("StopSignalConnector")]
        private SignalConnector m_StopSignalConnector = new SignalConnector(SignalTypes.Boolean, SignalTypes.Unknown);

        [JsonIgnore]
        public SignalConnector PauseSignalConnector
        {
            get
            {
                return m_PauseSignalConnector;
            }
        }
        [JsonProperty("PauseSignalConnector")]
        private SignalConnector m_PauseSignalConnector = new SignalConnector(SignalTypes.Boolean, SignalTypes.Unknown);

        [JsonIgnore]
        public SignalConnector PlayStopSignalConnector
        {
            get
            {
                return m_PlayStopSignalConnector;
            }
        }
        /// <summary>
        /// Incoming Boolean connector where true plays and false stops.
        /// </summary>
        [JsonProperty("PlayStopSignalConnector")]
        private SignalConnector m_PlayStopSignalConnector = new SignalConnector(SignalTypes.Boolean, SignalTypes.Unknown);

        [JsonIgnore]
        public SignalConnector SetUrlSignalConnector
        {
            get
            {
                return m_SetUrlSignalConnector;
            }
        }
        /// <summary>
        /// Incoming string connector routed to ChangeVideoUrl, so it has an effect only in Url
        /// mode.
        /// </summary>
        [JsonProperty("SetUrlSignalConnector")]
        private SignalConnector m_SetUrlSignalConnector = new SignalConnector(SignalTypes.String, SignalTypes.Unknown);


        #endregion
        #endregion
        #region Unserialized
        #region Components

        [JsonIgnore]
        private VideoPlayer m_VideoPlayer;

        #endregion

        [JsonIgnore]
        private UnityEngine.GameObject m_Timeline;
        [JsonIgnore]
        private UnityEngine.GameObject m_TimeIndicator;
        [JsonIgnore]
        private MeshFilter m_MeshFilterTimeline;
        [JsonIgnore]
        private MeshFilter m_MeshFilterTimeIndicator;
        [JsonIgnore]
        private MeshRenderer m_MeshRendererTimeline;
        [JsonIgnore]
        private MeshRenderer m_MeshRendererTimeIndicator;

        /// <summary>
        /// Non-null while a size adjustment is waiting for the video's dimensions, which stops a
        /// second coroutine from starting; the coroutine sets it back to null when done.
        /// </summary>
        private Coroutine m_InitialAdjustScreenCoroutine;
        /// <summary>
        /// Width of the time indicator as a fraction of screen width (a 2-unit screen gets a
        /// 0.02-unit indicator); ScaleCollider also uses it as the collider depth.
        /// </summary>
        private const float TIME_INDICATOR_RELATIVE_WIDTH = 0.01f;
        #endregion

        /// <summary>
        /// Height of the control bar, recomputed as 10% of m_Height in SetupControlBar and
        /// ChangeHeight.
        /// </summary>
        [JsonIgnore]
        private float m_HeightControlBar = 0.06f;
        /// <summary>
        /// Last playing state seen, so a change can be detected between frames.
        /// </summary>
        [JsonIgnore]
        private bool m_VideoPlayerIsPlayingLastValue;

        /// <summary>
        /// SetupVideoPlayer must come first because UpdateContentRatio reads the player's
        /// dimensions and SetupControlBar positions the indicator from the player's frame.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            SetupVideoPlayer();
            UpdateContentRatio();
            SetupControlBar();
        }

        // Update is called once per frame
        void Update()
        {
            DetectIsPlayingChanges();
            if (m_VideoPlayer != null && m_VideoPlayer.isPlaying)
            {
                SetPositionTimeIndicator();
            }
        }

        /// <summary>
        /// Can be called more than once: each handler is removed before it is added, so signals
        /// never trigger the same handler twice.
        /// </summary>
        public override void AfterDeserialization()
        {
            base.AfterDeserialization();
            SetupVideoPlayer();

            // A GUID that is empty or does not parse becomes Guid.Empty, which clears the player's
            // URL.
            if (m_VideoScreenType == VideoScreenTypes.Asset)
            {
                if (Guid.TryParse(m_AssetGuid, out Guid guid))
                {
                    SetAsset(guid);
                }
                else
                {
                    SetAsset(Guid.Empty);
                }
            }
            else
            {
                SetVideoUrl(m_VideoUrl);
            }
            m_IsPlayingSignalConnector.Setup();
            // Records the current state so the first Update does not report a change that did not
            // happen.
            if (m_VideoPlayer != null)
            {
                m_VideoPlayerIsPlayingLastValue = m_VideoPlayer.isPlaying;
            }
            else
            {
                m_VideoPlayerIsPlayingLastValue = false;
            }

            m_PlaySignalConnector.Setup();
            m_PlaySignalConnector.IncomingBoolActions -= Play;
            m_PlaySignalConnector.IncomingBoolActions += Play;

            m_StopSignalConnector.Setup();
            m_StopSignalConnector.IncomingBoolActions -= Stop;
            m_StopSignalConnector.IncomingBoolActions += Stop;

            m_PauseSignalConnector.Setup();
            m_PauseSignalConnector.IncomingBoolActions -= Pause;
            m_PauseSignalConnector.IncomingBoolActions += Pause;

            m_PlayStopSignalConnector.Setup();
            m_PlayStopSignalConnector.IncomingBoolActions -= PlayStop;
            m_PlayStopSignalConnector.IncomingBoolActions += PlayStop;

            m_SetUrlSignalConnector.IncomingStringActions -= SetUrlFromSignal;
            m_SetUrlSignalConnector.IncomingStringActions += SetUrlFromSignal;
            m_SetUrlSignalConnector.Setup();
        }

        /// <summary>
        /// Clears any clip first; Guid.Empty also clears the stored GUID and player URL and returns
        /// without starting the resize coroutine. Otherwise the GUID is resolved through
        /// GetObjectFromAssetGuid, and a result that is not a string leaves the player URL null.
        /// Looping and play-on-start are then applied as for a URL source.
        /// </summary>
        public void SetAsset(Guid guid)
        {
            m_VideoPlayer.clip = null;
            if (guid == Guid.Empty)
            {
                m_AssetGuid = "";
                m_VideoPlayer.url = null;
                return;
            }

            m_AssetGuid = guid.ToString();

            string url = GetObjectFromAssetGuid<object>(m_AssetGuid) as string;
            m_VideoPlayer.url = url;
            m_VideoPlayer.isLooping = m_IsLooping;
            if (m_PlayOnStart)
            {
                m_VideoPlayer.Play();
            }
            if (m_InitialAdjustScreenCoroutine == null)
            {
                m_InitialAdjustScreenCoroutine = StartCoroutine(InitialAdjustScreenCoroutine());
            }
        }

        /// <summary>
        /// Returns null rather than an empty list when no GUID is stored; a stored GUID is reported
        /// even while the source type is Url.
        /// </summary>
        public override List<string> GetAssetReferences()
        {
            if (string.IsNullOrEmpty(m_AssetGuid))
            {
                return null;
            }
            List<string> assetReferences = new List<string>();
            assetReferences.Add(m_AssetGuid);

            return assetReferences;
        }

        #region Serialization

        [System.Runtime.Serialization.OnSerializing]
        internal void OnSerializingMethod(System.Runtime.Serialization.StreamingContext context)
        {

        }

        #endregion

        #region Change Values

        public void ChangeVideoUrl(string url)
        {
            // Only possible if Source was set to Video Url
            if (m_VideoScreenType != VideoScreenTypes.Url)
            {
                return;
            }

            // Same url as before. Nothing happens.
            if (url == m_VideoUrl)
            {
                return;
            }
            SetVideoUrl(url);
        }

        /// <summary>
        /// Switching modes reapplies the value saved for the new mode and does not clear the other
        /// mode's value. The coroutine is started here as well because SetVideoUrl and SetAsset can
        /// return before starting it.
        /// </summary>
        public void ChangeVideoSource(VideoScreenTypes source)
        {
            m_VideoScreenType = source;
            if (source == VideoScreenTypes.Url)
            {
                SetVideoUrl(m_VideoUrl);
            }
            else
            {
                if (Guid.TryParse(m_AssetGuid, out Guid guid))
                {
                    SetAsset(guid);
                }
                else
                {
                    SetAsset(Guid.Empty);
                }
            }

            if (m_InitialAdjustScreenCoroutine == null)
            {
                m_InitialAdjustScreenCoroutine = StartCoroutine(InitialAdjustScreenCoroutine());
            }
        }

        public override void ChangeHeight(float height, bool ignoreScreenType=false)
        {
            base.ChangeHeight(height, ignoreScreenType);
            // For example, a height of 1.5 gives a bar 0.15 high; the timeline and indicator
            // meshes are then rebuilt to match.
            m_HeightControlBar = 0.1f * m_Height;
            TransformTimeline();
            ScaleTimeIndicator();
        }

        public override void ChangeWidth(float width, bool ignoreScreenType = false)
        {
            base.ChangeWidth(width, ignoreScreenType);
            TransformTimeline();
            ScaleTimeIndicator();
        }

        /// <summary>
        /// Mirrors the shadow setting onto the control bar renderers; either renderer may be absent
        /// if its child object was not found.
        /// </summary>
        public override void ChangeHasShadow(bool value)
        {
            base.ChangeHasShadow(value);

            if (!value)
            {
                if (m_MeshRendererTimeline != null)
                {
                    m_MeshRendererTimeline.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                }
                if (m_MeshRendererTimeIndicator != null)
                {
                    m_MeshRendererTimeIndicator.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                }
            }
            else
            {
                if (m_MeshRendererTimeline != null)
                {
                    m_MeshRendererTimeline.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
                }
                if (m_MeshRendererTimeIndicator != null)
                {
                    m_MeshRendererTimeIndicator.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
                }
            }
        }

        /// <summary>
        /// Switches between playing and paused according to the player's current state.
        /// </summary>
        public void PlayPause()
        {
            if(m_VideoPlayer == null)
            {
                return;
            }
            if (m_VideoPlayer.isPlaying)
            {
                Pause();
            }
            else
            {
                Play();
            }
        }
        public void Play()
        {
            if (m_VideoPlayer == null)
            {
                return;
            }
            m_VideoPlayer.Play();
        }

        public void Pause()
        {
            if (m_VideoPlayer == null)
            {
                return;
            }
            m_VideoPlayer.Pause();
            // Update moves the indicator only while playing, so it is repositioned here to show
            // the paused frame.
            SetPositionTimeIndicator();
        }

        public void Stop()
        {
            if (m_VideoPlayer == null)
            {
                return;
            }
            m_VideoPlayer.Stop();
            // Same reason as Pause: after stopping, Update no longer moves the indicator.
            SetPositionTimeIndicator();
        }

        /// <summary>
        /// Without a player the value is not stored at all, not only left unapplied.
        /// </summary>
        public void ChangeIsLooping(bool value)
        {
            if (m_VideoPlayer == null)
            {
                return;
            }

            m_IsLooping = value;
            m_VideoPlayer.isLooping = value;
        }

        /// <summary>
        /// When not playing, it briefly plays, seeks and pauses again, so the player ends paused at
        /// the new time instead of starting.
        /// </summary>
        public void ChangeTime(float value)
        {
            if (IsPlaying)
            {
                m_VideoPlayer.time = value;
            }
            else
            {
                m_VideoPlayer.Play();
                m_VideoPlayer.time = value;
                m_VideoPlayer.Pause();
            }
        }

        /// <summary>
        /// Turning it on also starts playback at once; turning it off does not stop playback.
        /// </summary>
        public void ChangePlayOnStart(bool value)
        {
            m_PlayOnStart = value;
            if (m_PlayOnStart)
            {
                Play();
            }
        }

        #endregion

        /// <summary>
        /// Extends the box down by the control bar height so it also covers the bar. With width 2,
        /// height 1 and a bar of 0.1: size (2, 1.1, 0.01) and center (1, 0.45), so the box spans y
        /// from -0.1 to 1.0.
        /// </summary>
        protected override void ScaleCollider(float width, float height)
        {
            BoxCollider boxCollider = this.AddOrGetComponent<BoxCollider>(); // get the collider if it has one - add one if not.
            height += m_HeightControlBar;
            boxCollider.size = new Vector3(width, height, TIME_INDICATOR_RELATIVE_WIDTH);
            boxCollider.center = new Vector3(width / 2, height / 2 - m_HeightControlBar, boxCollider.center.z);
        }

        #region Signal Handling

        /// <summary>
        /// Acts on any true value and ignores false.
        /// </summary>
        private void Play(bool oldValue, bool newValue)
        {
            if (newValue)
            {
                Play();
            }
        }

        private void Pause(bool oldValue, bool newValue)
        {
            if (newValue)
            {
                Pause();
            }
        }

        private void Stop(bool oldValue, bool newValue)
        {
            if (newValue)
            {
                Stop();
            }
        }

        /// <summary>
        /// Maps the Boolean directly: true plays and false stops.
        /// </summary>
        private void PlayStop(bool oldValue, bool newValue)
        {
            if (newValue)
            {
                Play();
            }
            else
            {
                Stop();
            }
        }

        /// <summary>
        /// The old value is ignored; the new URL goes through the same mode and duplicate checks as
        /// a direct call.
        /// </summary>
        private void SetUrlFromSignal(string oldValue, string newValue)
        {
            ChangeVideoUrl(newValue);
        }

        #endregion

        #region Video Utility

        /// <summary>
        /// Reuses an existing VideoPlayer if present. The source is forced to Url because both
        /// modes hand the player a URL, and playOnAwake is off so playback starts only through
        /// PlayOnStart, calls or signals.
        /// </summary>
        private void SetupVideoPlayer()
        {
            m_VideoPlayer = this.AddOrGetComponent<VideoPlayer>();

            // Ensure default settings - Render Texture Material (Used for World Screen)
            m_VideoPlayer.source = VideoSource.Url;
            m_VideoPlayer.playOnAwake = false;
            m_VideoPlayer.loopPointReached -= OnLoopPointReached; // avoid duplicates
            m_VideoPlayer.loopPointReached += OnLoopPointReached;
        }

        /// <summary>
        /// Only adopts existing children named exactly "Timeline" and "TimeIndicator" and never
        /// creates them. If one is missing its fields stay null, and the timeline and indicator
        /// methods return early. Missing mesh components are added, and the renderers are enabled.
        /// </summary>
        private void SetupControlBar()
        {
            m_HeightControlBar = 0.1f * m_Height;
            // Check if there are timeline parts already and assign them
            foreach (Transform child in this.gameObject.transform)
            {
                if (child.name == "Timeline")
                {
                    m_Timeline = child.gameObject;
                    m_MeshFilterTimeline = m_Timeline.GetComponent<MeshFilter>();
                    if (m_MeshFilterTimeline == null)
                    {
                        m_MeshFilterTimeline = m_Timeline.AddComponent<MeshFilter>();
                    }
                    m_MeshRendererTimeline = m_Timeline.GetComponent<MeshRenderer>();
                    if (m_MeshRendererTimeline == null)
                    {
                        m_MeshRendererTimeline = m_Timeline.AddComponent<MeshRenderer>();
                    }
                    m_MeshRendererTimeline.enabled = true;
                    TransformTimeline();
                }
                else if (child.name == "TimeIndicator")
                {
                    m_TimeIndicator = child.gameObject;
                    m_MeshFilterTimeIndicator = m_TimeIndicator.GetComponent<MeshFilter>();
                    if (m_MeshFilterTimeIndicator == null)
                    {
                        m_MeshFilterTimeIndicator = m_TimeIndicator.AddComponent<MeshFilter>();
                    }
                    m_MeshRendererTimeIndicator = m_TimeIndicator.GetComponent<MeshRenderer>();
                    if (m_MeshRendererTimeIndicator == null)
                    {
                        m_MeshRendererTimeIndicator = m_TimeIndicator.AddComponent<MeshRenderer>();
                    }
                    m_MeshRendererTimeIndicator.enabled = true;
                    ScaleTimeIndicator();
                    SetPositionTimeIndicator();
                }
            }
        }

        /// <summary>
        /// Rebuilds the strip at screen width by bar height and places it one bar height below the
        /// screen origin, nudged 0.001 along world forward; the offsets use world axes, not the
        /// object's rotation.
        /// </summary>
        private void TransformTimeline()
        {
            if (m_Timeline == null || m_MeshFilterTimeline == null)
            {
                return;
            }
            GenerateMesh(m_Width, m_HeightControlBar, m_IsDoubleSided, m_ScreenType, m_MeshFilterTimeline);
            m_Timeline.transform.position = gameObject.transform.position + Vector3.down * m_HeightControlBar;
            m_Timeline.transform.position += Vector3.forward * 0.001f;
        }

        /// <summary>
        /// Indicator mesh is the screen width times TIME_INDICATOR_RELATIVE_WIDTH wide and the bar
        /// height tall.
        /// </summary>
        private void ScaleTimeIndicator()
        {
            if (m_TimeIndicator == null || m_MeshFilterTimeIndicator == null)
            {
                return;
            }
            GenerateMesh(m_Width * TIME_INDICATOR_RELATIVE_WIDTH, m_HeightControlBar, m_IsDoubleSided, m_ScreenType, m_MeshFilterTimeIndicator);
        }

        /// <summary>
        /// Starts one indicator width right of the bar origin and stays there while no frame is
        /// known (frame -1) or the frame count is 0. Otherwise it moves right by frame/frameCount
        /// of the width left after two indicator widths. For width 2 at frame 150 of 300: available
        /// 1.96, ratio 0.5, so the extra offset is 0.98 and the total is 1.0.
        /// </summary>
        private void SetPositionTimeIndicator()
        {
            if (m_TimeIndicator == null || m_VideoPlayer == null)
            {
                return;
            }

            m_TimeIndicator.transform.position = gameObject.transform.position + Vector3.down * m_HeightControlBar;
            m_TimeIndicator.transform.position += Vector3.right * m_Width * TIME_INDICATOR_RELATIVE_WIDTH;

            if(m_VideoPlayer.frame == -1 || m_VideoPlayer.frameCount == 0)
            {
                return;
            }

            float frameRatio = m_VideoPlayer.frame / (float)m_VideoPlayer.frameCount;
            float availableTimelineWidth = m_Width - m_Width * TIME_INDICATOR_RELATIVE_WIDTH * 2f;
            m_TimeIndicator.transform.position += Vector3.right * frameRatio * availableTimelineWidth;
        }
        #endregion

        #region Video Callbacks
        /// Callback when the end of the video is reached.
        void OnLoopPointReached(UnityEngine.Video.VideoPlayer videoPlayer)
        {
            // Probably nothing has to be done here
        }

        #endregion
        /// <summary>
        /// For example, 1920×1080 gives about 1.778; a zero width or height leaves the previous
        /// ratio untouched.
        /// </summary>
        private void UpdateContentRatio()
        {
            // No video loaded
            if (m_VideoPlayer.width == 0 || m_VideoPlayer.height == 0)
            {
                return;
            }

            m_ContentRatio = m_VideoPlayer.width / (float)m_VideoPlayer.height;
        }

        /// <summary>
        /// Signals only on a change, not every frame.
        /// </summary>
        private void DetectIsPlayingChanges()
        {
            if (m_VideoPlayer == null)
            {
                return;
            }

            if (m_VideoPlayer.isPlaying != m_VideoPlayerIsPlayingLastValue)
            {
                m_VideoPlayerIsPlayingLastValue = m_VideoPlayer.isPlaying;
                m_IsPlayingSignalConnector.SetBool(m_VideoPlayer.isPlaying, true);
            }
        }

        /// <summary>
        /// A null, empty or non-absolute URL clears the stored URL but leaves the player's current
        /// URL in place. A valid URL is normalized by Uri and then applied with looping and
        /// play-on-start. The source type is not checked here.
        /// </summary>
        private void SetVideoUrl(string url)
        {
            // Don't set url to empty if it's null
            // This can cause errors at the start of the application 
            if (string.IsNullOrEmpty(url))
            {
                m_VideoUrl = null;
                return;
            }

            if (!System.Uri.TryCreate(url, System.UriKind.Absolute, out System.Uri uri))
            {
                Debug.LogWarning("Not a video URL: " + url);
                m_VideoUrl = null;
                return;
            }

            m_VideoUrl = uri.ToString();
            m_VideoPlayer.clip = null;
            m_VideoPlayer.url = m_VideoUrl;
            m_VideoPlayer.source = VideoSource.Url;
            m_VideoPlayer.isLooping = m_IsLooping;
            if (m_PlayOnStart)
            {
                m_VideoPlayer.Play();
            }
            if (m_InitialAdjustScreenCoroutine == null)
            {
                m_InitialAdjustScreenCoroutine = StartCoroutine(InitialAdjustScreenCoroutine());
            }
        }

        /// <summary>
        /// While the video has no dimensions the coroutine keeps waiting and the handle stays set,
        /// so later source changes do not start another one.
        /// </summary>
        private IEnumerator InitialAdjustScreenCoroutine()
        {
            yield return new WaitUntil(() => m_VideoPlayer.width != 0 && m_VideoPlayer.height != 0);
            UpdateContentRatio();
            AdjustSize();
            m_InitialAdjustScreenCoroutine = null;
        }
    }
}
