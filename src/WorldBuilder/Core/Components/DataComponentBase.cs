using System;
using System.Collections.Generic;
using UnityEngine;
using WorldBuilder.AssetManagment;
using WorldBuilder.Plugins.Serialization;

namespace WorldBuilder.Core.Components
{
    /// <summary>
    /// Base class that is used to serialize and deserialize objects placed into a World.
    /// 
    /// This component will house the serializable properties and then instantiate Components Types 
    /// that are needed for the object to function.
    /// This could be a collider, light, mesh, etc.
    /// 
    /// </summary>
    public abstract class DataComponentBase : MonoBehaviour {
        public const int DEFAULT_LAYER = 0;
        public const int TELEPORT_LAYER = 31;
        public const int INTERACTABLE_LAYER = 28;
        public const int INTERACTION_DEFAULT_LAYER = 0;
        public const int PLAYER_LAYER = 30;
        public const int HAND_LAYER = 27;
        public const int GIZMO_LAYER = 10;

        /// <summary>
        /// Static state shared by every data component. While shallow loading is on, asset lookups
        /// read only the dictionary passed to SetShallowAssets, which must be set first.
        /// </summary>
        private static bool s_LoadShallowAssets = false;
        private static Dictionary<string, ShallowAsset> s_ShallowAssets = null;

        public static void SetLoadShallowAssets(bool loadShallowAssets) {
            s_LoadShallowAssets = loadShallowAssets;
        }

        public static bool LoadShallowAssets => s_LoadShallowAssets;

        public static void SetShallowAssets(Dictionary<string, ShallowAsset> shallowAssets) {
            s_ShallowAssets = shallowAssets;
        }

        public abstract List<string> GetAssetReferences();
        
        public abstract void AfterDeserialization();

        /// <summary>
        /// Reuses an existing component, so Awake and AfterDeserialization can both call this
        /// without adding a duplicate.
        /// </summary>
        protected T AddOrGetComponent<T>() where T : Component {
            if(!gameObject.TryGetComponent(out T component)) {
                return gameObject.AddComponent<T>();
            }
            return component;
        }

        /// <summary>
        /// With shallow loading, an unknown guid yields null. Without it, the string must parse as
        /// a Guid, or the constructor throws FormatException.
        /// </summary>
        protected T GetObjectFromAssetGuid<T>(string assetGuid) where T : class {
            if(s_LoadShallowAssets) {
                if(!s_ShallowAssets.ContainsKey(assetGuid))
                    return null;
                return s_ShallowAssets[assetGuid].Object as T;
            }
            return GetObjectFromAssetGuid<T>(new Guid(assetGuid));
        }

        protected T GetObjectFromAssetGuid<T>(Guid assetGuid) where T : class {
            // Goes through the string overload so shallow keys must use Guid.ToString() format,
            // e.g. lowercase with hyphens.
            if(s_LoadShallowAssets)
                return GetObjectFromAssetGuid<T>(assetGuid.ToString());
            var asset = AssetDatabase.Instance.Search(assetGuid);
            return asset?.GetObject() as T;
        }
        
        /// <summary>
        /// Takes over the saved values (every [JsonProperty] field, inherited ones too) of a deserialized instance.
        /// </summary>
        public void CopyFrom(DataComponentBase other) {
            // Walks from the runtime type up to, but excluding, MonoBehaviour. DeclaredOnly plus
            // NonPublic is needed because GetFields skips private fields of base types. This must
            // be the same type as other (or derive from it), or SetValue throws. Reference-type
            // fields end up shared between the two instances.
            for (var type = other.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
                foreach (var field in type.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
                    if (field.IsDefined(typeof(Newtonsoft.Json.JsonPropertyAttribute), false))
                        field.SetValue(this, field.GetValue(other));
        }

        public virtual void OnInspectorClosed() {}
        public virtual void OnInspectorOpened() {}
    }
}
