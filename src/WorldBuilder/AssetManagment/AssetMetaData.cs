/*
 * Holds an asset's identity and descriptive data (ID, type, origin, name, description, icon and
 * thumbnails) and turns it into JSON-ready fields and back. Before serialising, the Guid becomes a
 * string, the icon becomes PNG bytes, and each thumbnail becomes a byte array plus a type at the
 * same index in two parallel lists. After deserialising, the Guid is parsed and the textures are
 * rebuilt by LoadIconAndThumbnails. Unity's serialization callbacks and Newtonsoft's OnSerializing
 * and OnDeserialized hooks both route into the same two methods.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using WorldBuilder.Core;

namespace WorldBuilder.AssetManagment
{
    [Serializable]
    public class AssetMetaData : ISerializationCallbackReceiver
    {
        /// <summary>
        /// Only fields marked JsonProperty are written by Newtonsoft, and the Guid and texture
        /// fields below carry no such mark, so they are rebuilt from these fields after loading.
        /// </summary>
        [JsonProperty]
        private string m_IdString;
        [JsonProperty]
        private AssetTypes m_AssetType;
        [JsonProperty]
        private AssetOrigin m_Origin = new AssetOrigin();
        [JsonProperty]
        private string m_Name;
        [JsonProperty]
        private string m_Description;
        [JsonProperty]
        private byte[] m_IconRaw; // serialized raw icon
        /// <summary>
        /// Entry i of this list pairs with entry i of the type list below, and OnBeforeSerialize
        /// fills both lists together.
        /// </summary>
        [JsonProperty]
        private List<byte[]> m_ThumbnailsSerialized = new List<byte[]>(); // serialized raw thumbnails
        [JsonProperty]
        private List<Thumbnail.ThumbnailType> m_ThumbnailTypesSerialized = new List<Thumbnail.ThumbnailType>();

        private Guid m_Id;
        [JsonIgnore] public Guid Id { get => m_Id; }
        [JsonIgnore] public AssetTypes AssetType { get => m_AssetType;  }
        [JsonIgnore] public AssetOrigin Origin { get => m_Origin; }
        [JsonIgnore] public string Name { get => m_Name;  }
        [JsonIgnore] public string Description { get => m_Description; }

        private Texture2D m_Icon;
        private List<Thumbnail> m_Thumbnails;

        [JsonIgnore] public Texture2D Icon { get => m_Icon; }
        [JsonIgnore] public List<Thumbnail> Thumbnails { get => m_Thumbnails; }

        public void OnBeforeSerialize()
        {
            m_IdString = m_Id.ToString();

            m_IconRaw = m_Icon == null ? null : m_Icon.EncodeToPNG();

            m_ThumbnailsSerialized.Clear();
            m_ThumbnailTypesSerialized.Clear();
            if(m_Thumbnails != null)
            {
                foreach (var thumbnail in m_Thumbnails)
                {
                    m_ThumbnailsSerialized.Add(thumbnail.GetThumbnailAsByteArray());
                    m_ThumbnailTypesSerialized.Add(thumbnail.Type);
                }
            }
        }

        [System.Runtime.Serialization.OnSerializing]
        internal void OnSerializingMethod(System.Runtime.Serialization.StreamingContext context)
        {
            OnBeforeSerialize();
        }

        public void OnAfterDeserialize()
        {
            // The Guid constructor throws when m_IdString is null or not a valid GUID, so data
            // without an ID fails to load here.
            m_Id = new Guid(m_IdString);

            LoadIconAndThumbnails();
        }

        [System.Runtime.Serialization.OnDeserialized]
        internal void OnDeserializedMethod(System.Runtime.Serialization.StreamingContext context)
        {
            OnAfterDeserialize();
        }

        /// <summary>
        /// Overwrites every descriptive field except origin. The thumbnails list is kept by
        /// reference and textureThumbnail is appended to it, so the caller's list gains that entry
        /// too.
        /// </summary>
        public void ChangeValues(Guid id, AssetTypes assetType, string name, string description, Texture2D icon,
            List<Thumbnail> thumbnails = null, Texture2D textureThumbnail =  null)
        {
            m_Id = id;
            m_AssetType = assetType;
            m_Name = name;
            m_Description = description;
            m_Icon = icon;
            m_Thumbnails = thumbnails;

            if(textureThumbnail != null)
            {

                Thumbnail thumbnail = new Thumbnail(Thumbnail.ThumbnailType.Texture, textureThumbnail);

                if (m_Thumbnails == null)
                {
                    m_Thumbnails = new List<Thumbnail>() { thumbnail };
                }
                else
                {
                    m_Thumbnails.Add(thumbnail);
                }
                
            }
        }

        public void SetAssetType(AssetTypes assetType)
        {
            m_AssetType = assetType;
        }

        public void ChangeName(string name)
        {
            m_Name = name;
        }

        public void ChangeDescription(string description)
        {
            m_Description = description;
        }

        public void LoadIconAndThumbnails()
        {
            if (m_IconRaw == null || m_IconRaw.Length == 0)
            {
                m_Icon = null;
            }
            else
            {
                // LoadImage replaces the 2x2 size with the size of the decoded image.
                m_Icon = new Texture2D(2, 2);
                m_Icon.LoadImage(m_IconRaw);
            }

            // Existing thumbnails are discarded before the rebuild, so calling this twice does not
            // duplicate them.
            if(m_Thumbnails != null)
            {
                m_Thumbnails.Clear();
                m_Thumbnails = null;
            }

            if(m_ThumbnailTypesSerialized != null && m_ThumbnailTypesSerialized.Count > 0)
            {
                m_Thumbnails = new List<Thumbnail>();
                for (int i = 0; i < m_ThumbnailTypesSerialized.Count; i++)
                {
                    Thumbnail.ThumbnailType type = m_ThumbnailTypesSerialized[i];
                    // When the byte list is shorter than the type list, the rebuild stops at the
                    // shorter one; for example, three types and two byte arrays give two
                    // thumbnails.
                    if(m_ThumbnailsSerialized.Count-1 < i)
                    {
                        break;
                    }
                    Thumbnail deserializedThumbnail = Thumbnail.ThumbnailDeserialized(type, m_ThumbnailsSerialized[i]);
                    m_Thumbnails.Add(deserializedThumbnail);
                }
            }
        }

        /// <summary>
        /// A null thumbnail is ignored, and the list is created on the first thumbnail added.
        /// </summary>
        public void AddThumbnail(Thumbnail thumbnail)
        {
            if(thumbnail == null)
            {
                return;
            }

            if (m_Thumbnails == null)
            {
                m_Thumbnails = new List<Thumbnail>() { thumbnail };
            }
            else
            {
                m_Thumbnails.Add(thumbnail);
            }
        }

        /// <summary>
        /// Origin, description, icon and thumbnails are not checked.
        /// </summary>
        public bool Validate()
        {
            if(Id == Guid.Empty)
            {
                return false;
            }

            if(string.IsNullOrEmpty(Name))
            {
                return false;
            }

            if(AssetType == AssetTypes.Invalid)
            {
                return false;
            }

            return true;
        }
    }
}
