/*
 * Shows a list of TextureFrame assets one at a time on the inherited screen mesh. Frames advance
 * on a timer in Update when auto-play is on, or through three signal connectors for auto-play,
 * next and previous. The asset GUID is kept as a string for JSON; AfterDeserialization resolves it
 * to frames and wires the connectors. Setting frames shows the start frame and starts a coroutine
 * that waits for real texture dimensions before computing the aspect ratio and resizing the
 * screen.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;
using WorldBuilder.AssetManagment;
using WorldBuilder.Signals;

namespace WorldBuilder.Core.Components
{
    public class ImageCollectionScreenData : ScreenData 
    {
        [JsonProperty("IsLooping")]
        private bool m_IsLooping = true;

        [JsonProperty("DisplayInterval")]
        private float m_DisplayInterval = 3;

        [JsonProperty("AutoPlay")]
        private bool m_AutoPlay = true;

        [JsonProperty("AutoPlaySignalConnector")]
        private SignalConnector m_AutoPlaySignalConnector = new SignalConnector(SignalTypes.Boolean, SignalTypes.Unknown);

        [JsonProperty("NextImageSignalConnector")]
        private SignalConnector m_NextImageSignalConnector = new SignalConnector(SignalTypes.Boolean, SignalTypes.Unknown);

        [JsonProperty("PreviousImageSignalConnector")]
        private SignalConnector m_PreviousImageSignalConnector = new SignalConnector(SignalTypes.Boolean, SignalTypes.Unknown);

        [JsonProperty("AssetGuidAsString")]
        private string m_AssetGuidAsString;

        /// <summary>
        /// Runtime copy of m_AssetGuidAsString, rebuilt on load since it is not serialized.
        /// </summary>
        [JsonIgnore] private Guid m_AssetGuid;
        [JsonIgnore] private List<TextureFrame> m_TextureFrames;

        [JsonIgnore] private int m_Index;
        [JsonIgnore] private Coroutine m_InitialAdjustScreenCoroutine;
        /// <summary>
        /// Time at which Update next advances. For example, an interval of 3 set at time 10 gives
        /// 13.
        /// </summary>
        [JsonIgnore] private float m_NextUpdate = 0f;

        [JsonIgnore]
        public bool IsLooping { get { return m_IsLooping; } }

        [JsonIgnore]
        public float DisplayInterval { get { return m_DisplayInterval; } }

        [JsonIgnore]
        public Guid AssetGuid { get { return m_AssetGuid; } }

        [JsonIgnore]
        public bool AutoPlay { get { return m_AutoPlay; } }

        [JsonIgnore]
        public SignalConnector AutoPlaySignalConnector { get { return m_AutoPlaySignalConnector; } }

        [JsonIgnore]
        public SignalConnector NextImageSignalConnector { get { return m_NextImageSignalConnector; } }

        [JsonIgnore]
        public SignalConnector PreviousImageSignalConnector { get { return m_PreviousImageSignalConnector; } }

        void Update()
        {
            // Nothing plays until SetImages has stored a non-empty list.
            if (m_TextureFrames == null || m_TextureFrames.Count == 0)
                return;

            if (m_AutoPlay)
            {
                if (m_NextUpdate <= Time.time)
                {
                    m_NextUpdate = Time.time + m_DisplayInterval;
                    NextImage();
                }
            }
        }

        public void SetAsset(Guid guid)
        {
            m_AssetGuid = guid;
            ChangeImageCollectionAsset(m_AssetGuid, 0);
        }

        public override void AfterDeserialization()
        {
            base.AfterDeserialization();


            // An empty string leaves the screen blank and the GUID at its default.
            if (!string.IsNullOrEmpty(m_AssetGuidAsString))
            {
                var imageFrames = GetObjectFromAssetGuid<List<TextureFrame>>(m_AssetGuidAsString);
                SetImages(imageFrames, 0);

                // Guid.Parse throws FormatException on a malformed string, after the frames have
                // already been set.
                m_AssetGuid = Guid.Parse(m_AssetGuidAsString);
            }

            // Removing before adding keeps repeated deserialization from registering handlers
            // twice.
            m_AutoPlaySignalConnector.IncomingBoolActions -= SetAutoPlay;
            m_AutoPlaySignalConnector.IncomingBoolActions += SetAutoPlay;
            m_AutoPlaySignalConnector.Setup();

            m_NextImageSignalConnector.IncomingBoolActions -= NextImage;
            m_NextImageSignalConnector.IncomingBoolActions += NextImage;
            m_NextImageSignalConnector.Setup();
            
            m_PreviousImageSignalConnector.IncomingBoolActions -= PreviousImage;
            m_PreviousImageSignalConnector.IncomingBoolActions += PreviousImage;
            m_PreviousImageSignalConnector.Setup();
        }

        public override List<string> GetAssetReferences()
        {
            var references = new List<string>();
            if (!string.IsNullOrEmpty(m_AssetGuidAsString))
                references.Add(m_AssetGuidAsString);
            return references;
        }

        public void ChangeImageCollectionAsset(Guid assetGuid, int startIndex)
        {
            // The GUID is recorded below even when this lookup returns null and SetImages ignores
            // it.
            var imageFrames = GetObjectFromAssetGuid<List<TextureFrame>>(assetGuid);
            SetImages(imageFrames, startIndex);
            m_AssetGuid = assetGuid;
            m_AssetGuidAsString = assetGuid.ToString();
        }

        public void SetImages(List<TextureFrame> textureFrames, int startIndex)
        {
            if (textureFrames == null)
                return;

            m_TextureFrames = textureFrames;
            m_Index = startIndex;

            // An out-of-range start index stores the list and index but shows nothing; with 3
            // frames, startIndex 3 returns here.
            if (m_TextureFrames.Count < startIndex + 1)
                return;

            if (m_TextureFrames[startIndex] == null)
                return;

            m_MeshRenderer.material.mainTexture = m_TextureFrames[m_Index].Texture;
            m_MeshRenderer.material.mainTexture.wrapMode = TextureWrapMode.Clamp;

            // A pending resize is not restarted; it keeps the texture it captured.
            if (m_InitialAdjustScreenCoroutine == null)
                m_InitialAdjustScreenCoroutine = StartCoroutine(InitialAdjustScreenCoroutine());

            // The first frame stays a full interval before auto-play advances.
            m_NextUpdate = Time.time + m_DisplayInterval;
        }

        public void NextImage()
        {
            if (m_TextureFrames == null || m_TextureFrames.Count == 0)
                return;

            // Wrapping happens only with both auto-play and looping. With 5 frames, index 4 goes
            // to 0; otherwise the last frame is final.
            if (m_AutoPlay && IsLooping)
            {
                m_Index = (m_Index + 1) % m_TextureFrames.Count;
            }
            else
            {
                if (m_Index >= m_TextureFrames.Count - 1)
                    return;

                m_Index += 1;
            }

            UpdateImage();
        }

        public void PreviousImage()
        {
            // Never wraps; index 0 stays put.
            if (m_Index <= 0)
                return;

            m_Index -= 1;

            UpdateImage();
        }

        public void ChangeIsLooping(bool isLooping)
        {
            m_IsLooping = isLooping;
        }

        public void ChangeDisplayInterval(float displayInterval)
        {
            m_DisplayInterval = displayInterval;
        }

        public void SetAutoPlay(bool autoPlay)
        {
            m_AutoPlay = autoPlay;
            // Switching auto-play on waits a full interval before the first advance.
            m_NextUpdate = Time.time + m_DisplayInterval;
        }

        System.Collections.IEnumerator InitialAdjustScreenCoroutine()
        {
            var texture = m_TextureFrames[m_Index].Texture;

            // Polls each frame until the texture reports non-zero size.
            yield return new WaitUntil(() => texture.width != 0 && texture.height != 0);

            UpdateContentRatio();
            AdjustSize();

            // Clearing the handle lets a later SetImages start a new resize.
            m_InitialAdjustScreenCoroutine = null;
        }

        void UpdateContentRatio()
        {
            var texture = m_TextureFrames[m_Index].Texture;
            if (texture.width == 0 || texture.height == 0)
                return;

            // For example, 1920x1080 gives about 1.78. Zero sizes keep the previous ratio.
            m_ContentRatio = (float)texture.width / texture.height;
        }

        void UpdateImage()
        {
            if (m_TextureFrames == null || (m_Index < 0 || m_Index >= m_TextureFrames.Count))
                return;

            var textureFrame = m_TextureFrames[m_Index];

            if (textureFrame == null)
                return;

            float oldContentRatio = m_ContentRatio;
            UpdateContentRatio();

            // Resizing happens only when the new frame's aspect ratio differs.
            if (oldContentRatio != m_ContentRatio)
                AdjustSize();

            m_MeshRenderer.material.mainTexture = textureFrame.Texture;
            m_MeshRenderer.material.mainTexture.wrapMode = TextureWrapMode.Clamp;
        }

        /// <summary>
        /// Signal handlers act only when the new value is true, so each rising edge steps once.
        /// </summary>
        private void PreviousImage(bool oldValue, bool newValue)
        {
            if (newValue)
                PreviousImage();
        }

        private void NextImage(bool oldValue, bool newValue)
        {
            if (newValue)
                NextImage();
        }

        /// <summary>
        /// Unlike the step handlers, both true and false values pass through.
        /// </summary>
        private void SetAutoPlay(bool oldValue, bool newValue)
        {
            SetAutoPlay(newValue);
        }
    }
}
