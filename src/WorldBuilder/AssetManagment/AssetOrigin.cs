/*
 * Wraps the credit details of an asset: its source type, creator name, creator icon, several links
 * and its license. The creator icon is a Texture2D, which cannot be stored as JSON directly, so
 * OnBeforeSerialize encodes it to PNG bytes in m_CreatorIconRaw and OnAfterDeserialize decodes
 * those bytes back into a texture. ChangeValues overwrites every field at once and is the only way
 * to set them after construction.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace WorldBuilder.AssetManagment
{
    [Serializable]
    public class AssetOrigin : ISerializationCallbackReceiver
    {
        [JsonProperty]
        private AssetSourceTypes m_SourceType;
        
        [JsonProperty]
        private string m_Creator;
        [JsonProperty]
        private string m_CreatorUrl;
        [JsonProperty]
        private string m_WbmUrl;
        [JsonProperty]
        private string m_WbbUrl;
        [JsonProperty]
        private string m_License;
        /// <summary>
        /// PNG-encoded copy of m_CreatorIcon; it is refreshed only in OnBeforeSerialize, so after
        /// ChangeValues it stays stale until the next serialization.
        /// </summary>
        [JsonProperty]
        private byte[] m_CreatorIconRaw;
        private Texture2D m_CreatorIcon;

        [JsonIgnore]
        public AssetSourceTypes SourceType => m_SourceType;

        [JsonIgnore]
        public string Creator => m_Creator;

        [JsonIgnore]
        public Texture2D CreatorIcon => m_CreatorIcon;

        [JsonIgnore]
        public string CreatorUrl => m_CreatorUrl;

        [JsonIgnore]
        public string WbmUrl => m_WbmUrl;

        [JsonIgnore]
        public string WbbUrl => m_WbbUrl;

        [JsonIgnore]
        public string License => m_License;

        public void OnBeforeSerialize()
        {
            m_CreatorIconRaw = m_CreatorIcon == null ? null : m_CreatorIcon.EncodeToPNG();
        }

        public void OnAfterDeserialize()
        {
            if (m_CreatorIconRaw != null && m_CreatorIconRaw.Length > 0)
            {
                // The 2x2 size is only a placeholder, because LoadImage resizes the texture to the
                // decoded image's dimensions.
                m_CreatorIcon = new Texture2D(2, 2);
                m_CreatorIcon.LoadImage(m_CreatorIconRaw);
            }
            else
            {
                m_CreatorIcon = null;
            }
        }

        /// <summary>
        /// Replaces every value, including the icon; passing null for creatorIcon makes the next
        /// serialization store null bytes.
        /// </summary>
        public void ChangeValues(AssetSourceTypes sourceType, string creator, Texture2D creatorIcon, string creatorUrl, string wbmUrl, string wbbUrl, string license)
        {
            m_SourceType = sourceType;
            m_Creator = creator;
            m_CreatorIcon = creatorIcon;
            m_CreatorUrl = creatorUrl;
            m_WbmUrl = wbmUrl;
            m_WbbUrl = wbbUrl;
            m_License = license;
        }
    }
}
