/*
 * Central lookup of what each asset type may do and which file endings belong to it. A flag table
 * per AssetTypes answers the placement, slot and apply questions through HasSetting, and
 * GetApplyComponentType names the component a GameObject needs before an asset of that type can be
 * applied to it. The file-ending methods map in both directions between extensions and asset
 * types, with a separate, narrower set of internal file types per asset type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using WorldBuilder.Core.Components;

namespace WorldBuilder.AssetManagment
{
    public static class AssetTypeUtilities
    {
        /// <summary>
        /// Each asset type's capability flags. HasSetting tests single bits, so for example
        /// TextObject has Placable, DynamicSlot and FixedSlot and passes all three slot checks,
        /// while Prototype has slot flags but not Placable and fails CanBeInASlot. A type missing
        /// from this map makes every Can* query throw KeyNotFoundException from the dictionary
        /// indexer.
        /// </summary>
        private static Dictionary<AssetTypes, AssetTypeSettings> m_SettingsByAssetType = new ()
        {
            {AssetTypes.Undefined, AssetTypeSettings.None},
            {AssetTypes.Empty, AssetTypeSettings.Placable | AssetTypeSettings.DynamicSlot},
            {AssetTypes.GameObject, AssetTypeSettings.Placable | AssetTypeSettings.Appliable},
            {AssetTypes.Animation, AssetTypeSettings.Appliable},
            {AssetTypes.Image, AssetTypeSettings.Placable | AssetTypeSettings.Appliable},
            {AssetTypes.ImageSequence, AssetTypeSettings.Placable | AssetTypeSettings.Appliable},
            {AssetTypes.Video, AssetTypeSettings.Placable |  AssetTypeSettings.Appliable},
            {AssetTypes.Audio, AssetTypeSettings.Placable |  AssetTypeSettings.Appliable},
            {AssetTypes.Text, AssetTypeSettings.Placable |  AssetTypeSettings.Appliable},
            {AssetTypes.Model3d, AssetTypeSettings.Placable | AssetTypeSettings.Appliable},
            {AssetTypes.Material, AssetTypeSettings.Placable | AssetTypeSettings.Appliable},
            {AssetTypes.Texture, AssetTypeSettings.Placable | AssetTypeSettings.Appliable},
            {AssetTypes.Light, AssetTypeSettings.Placable | AssetTypeSettings.DynamicSlot},
            {AssetTypes.ReflectionProbe, AssetTypeSettings.Placable | AssetTypeSettings.DynamicSlot},
            {AssetTypes.Granular, AssetTypeSettings.Placable | AssetTypeSettings.DynamicSlot},
            {AssetTypes.TextObject, AssetTypeSettings.Placable | AssetTypeSettings.DynamicSlot | AssetTypeSettings.FixedSlot},
            {AssetTypes.TriggerZone, AssetTypeSettings.Placable | AssetTypeSettings.DynamicSlot | AssetTypeSettings.FixedSlot},
            {AssetTypes.SnapField, AssetTypeSettings.Placable | AssetTypeSettings.DynamicSlot | AssetTypeSettings.FixedSlot},
            {AssetTypes.Slider, AssetTypeSettings.Placable | AssetTypeSettings.DynamicSlot | AssetTypeSettings.FixedSlot},
            {AssetTypes.Button, AssetTypeSettings.Placable | AssetTypeSettings.DynamicSlot | AssetTypeSettings.FixedSlot},
            {AssetTypes.Knob, AssetTypeSettings.Placable | AssetTypeSettings.DynamicSlot | AssetTypeSettings.FixedSlot},
            {AssetTypes.Prototype, AssetTypeSettings.DynamicSlot | AssetTypeSettings.FixedSlot},
            {AssetTypes.SkyBox, AssetTypeSettings.Globals | AssetTypeSettings.Hidden},
            {AssetTypes.Script, AssetTypeSettings.Globals | AssetTypeSettings.Hidden},
            {AssetTypes.Avatar, AssetTypeSettings.Globals | AssetTypeSettings.Hidden},
        };

        /// <summary>
        /// The internal lists are narrower than the endings returned by GetFileEndingsByAssetType:
        /// webp maps to Image by ending but is not an internal image type, and the skybox list has
        /// no jpeg.
        /// </summary>
        private static string[] m_InternalAudioFileTypes = new[]
        {
            "mp3",
            "wav",
            "ogg"
        };
        
        private static string[] m_InternalVideoFileTypes = new[]
        {
            "asf",
            "avi",
            "dv",
            "m4v",
            "mp4",
            "mov",
            "mpg",
            "mpeg",
            "ogv",
            "vp8",
            "webm",
            "wmv"
        };
        
        private static string[] m_InternalImageFileTypes = new[]
        {
            "jpg",
            "jpeg",
            "png"
        };
        
        private static string[] m_InternalModel3DFileTypes = new[]
        {
            "glb"
        };
        
        private static string[] m_InternalSkyboxTypes = new[]
        {
            "jpg",
            "png",
            "hdr"
        };

        /// <summary>
        /// Tests the Placable flag, the same check as CanBePlaced, so the two always agree.
        /// </summary>
        public static bool CanBeInASlot(AssetTypes assetType)
        {
            return HasSetting(AssetTypeSettings.Placable, m_SettingsByAssetType[assetType]);
        }
        
        public static bool CanBeInAFixedSlot(AssetTypes assetType)
        {
            return HasSetting(AssetTypeSettings.FixedSlot, m_SettingsByAssetType[assetType]);
        }
        
        public static bool CanBeInADynamicSlot(AssetTypes assetType)
        {
            return HasSetting(AssetTypeSettings.DynamicSlot, m_SettingsByAssetType[assetType]);
        }
        
        public static bool CanBePlaced(AssetTypes assetType)
        {
            return HasSetting(AssetTypeSettings.Placable, m_SettingsByAssetType[assetType]);
        }
        
        public static bool CanBeApplied(AssetTypes assetType)
        {
            return HasSetting(AssetTypeSettings.Appliable, m_SettingsByAssetType[assetType]);
        }

        /// <summary>
        /// Returns null when no component is required. Text and TextObject both need
        /// TextObjectData. Types with the Appliable flag but no case here, such as GameObject,
        /// Animation, Model3d or Texture, also return null, so HasRequiredComponent accepts any
        /// GameObject for them.
        /// </summary>
        public static Type GetApplyComponentType(AssetTypes assetType)
        {
            if (assetType == AssetTypes.Material)
            {
                return typeof(VisualObjectData);
            }
            if (assetType == AssetTypes.Image)
            {
                return typeof(ImageScreenData);
            }
            if (assetType == AssetTypes.ImageSequence)
            {
                return typeof(ImageCollectionScreenData);
            }
            if (assetType == AssetTypes.Text)
            {
                return typeof(TextObjectData);
            }
            if (assetType == AssetTypes.TextObject)
            {
                return typeof(TextObjectData);
            }
            if (assetType == AssetTypes.TriggerZone)
            {
                return typeof(TriggerZoneData);
            }
            if (assetType == AssetTypes.SnapField)
            {
                return typeof(SnapFieldData);
            }
            if (assetType == AssetTypes.Button)
            {
                return typeof(ButtonData);
            }
            if (assetType == AssetTypes.Slider)
            {
                return typeof(SliderData);
            }
            if (assetType == AssetTypes.Knob)
            {
                return typeof(KnobData);
            }
            if (assetType == AssetTypes.Audio)
            {
                return typeof(AudioData);
            }
            if (assetType == AssetTypes.Script)
            {
                return null;
            }
            if (assetType == AssetTypes.Video)
            {
                return typeof(VideoScreenData);
            }

            return null;
        }

        /// <summary>
        /// True when the type needs no component, otherwise true only if the GameObject carries the
        /// required component type.
        /// </summary>
        public static bool HasRequiredComponent(GameObject gameObject, AssetTypes assetType)
        {
            var requiredComponent = GetApplyComponentType(assetType);
            if (requiredComponent == null)
            {
                return true;
            }

            return gameObject.GetComponent(requiredComponent) != null;
        }

        /// <summary>
        /// Lowercases the ending and strips one leading dot before matching, so ".PNG" becomes
        /// "png" and yields Image. Null or empty gives Undefined, and so does a lone "." because it
        /// becomes an empty string that hits the default case. The hdr skybox ending is not listed,
        /// so it also yields Undefined.
        /// </summary>
        public static AssetTypes GetAssetTypeByFileEnding(string fileEnding)
        {
            if (string.IsNullOrEmpty(fileEnding))
            {
                return AssetTypes.Undefined;
            }
            fileEnding = fileEnding.ToLower();
            if (fileEnding[0] == '.')
            {
                fileEnding = fileEnding.Substring(1, fileEnding.Length - 1);
            }
            switch (fileEnding)
            {
                case "glb":
                case "fbx":
                case "obj":
                case "ifc":
                   return AssetTypes.Model3d;
                case "jpg":
                case "jpeg":
                case "png":
                case "webp":
                   return AssetTypes.Image;
                case "mp3":
                case "wav":
                case "ogg":
                   return AssetTypes.Audio;
                case "asf":
                case "avi":
                case "dv":
                case "m4v":
                case "mp4":
                case "mov":
                case "mpg":
                case "mpeg":
                case "ogv":
                case "vp8":
                case "webm":
                case "wmv":
                   return AssetTypes.Video;
                case "pdf":
                case "ppt":
                case "pptx":
                   return AssetTypes.ImageSequence;
                case "csv":
                case "txt":
                case "odt":
                   return AssetTypes.Text;
                default:
                    return AssetTypes.Undefined;
            }
        }

        /// <summary>
        /// Returns a new array on each call, so callers may change it freely. Types without a case,
        /// including Text even though csv, txt and odt map to Text above, return null.
        /// </summary>
        public static string[] GetFileEndingsByAssetType(AssetTypes assetType)
        {
            switch (assetType)
            {
                case AssetTypes.Audio:
                   return new [] {
                       "mp3",
                       "wav",
                       "ogg"
                   };
                case AssetTypes.Video:
                    return new [] {
                        "asf",
                        "avi",
                        "dv",
                        "m4v",
                        "mp4",
                        "mov",
                        "mpg",
                        "mpeg",
                        "ogv",
                        "vp8",
                        "webm",
                        "wmv"
                    };
                case AssetTypes.Image:
                    return new[]
                    {
                        "jpg",
                        "jpeg",
                        "png",
                        "webp"
                    };
                case AssetTypes.ImageSequence:
                    return new[] {
                        "pdf",
                        "ppt",
                        "pptx"
                    };
                case AssetTypes.Model3d:
                    return new[] {
                        "glb",
                        "fbx",
                        "obj",
                        "ifc"
                    };
                case AssetTypes.SkyBox:
                    return new[] {
                        "jpg",
                        "png",
                        "hdr"
                    };
                default:
                    return null;
            }
        }
        
        /// <summary>
        /// Normalises the ending the same way as GetAssetTypeByFileEnding, but has no null or empty
        /// guard, so a null ending throws on ToLower. Image and ImageSequence are checked against
        /// the same list, so "webp" returns false for both.
        /// </summary>
        public static bool IsInternalFileType(AssetTypes assetType, string fileEnding)
        {
            fileEnding = fileEnding.ToLower();
            if (fileEnding.StartsWith("."))
            {
                fileEnding = fileEnding.Substring(1, fileEnding.Length - 1);
            }

            switch (assetType)
            {
                case AssetTypes.Audio:
                    return m_InternalAudioFileTypes.Contains(fileEnding);
                case AssetTypes.Video:
                    return m_InternalVideoFileTypes.Contains(fileEnding);
                case AssetTypes.Image:
                case AssetTypes.ImageSequence:
                    return m_InternalImageFileTypes.Contains(fileEnding);
                case AssetTypes.Model3d:
                    return m_InternalModel3DFileTypes.Contains(fileEnding);
                case AssetTypes.SkyBox:
                    return m_InternalSkyboxTypes.Contains(fileEnding);
                default:
                    return false;
            }
        }
        
        /// <summary>
        /// Returns the shared static arrays themselves, not copies, so changing an element here
        /// also changes the result of IsInternalFileType. Unlisted types give null.
        /// </summary>
        public static string[] GetInternalFileTypesByAssetType(AssetTypes assetType)
        {
            switch (assetType)
            {
                case AssetTypes.Audio:
                    return m_InternalAudioFileTypes;
                case AssetTypes.Video:
                    return m_InternalVideoFileTypes;
                case AssetTypes.Image:
                case AssetTypes.ImageSequence:
                    return m_InternalImageFileTypes;
                case AssetTypes.Model3d:
                    return m_InternalModel3DFileTypes;
                case AssetTypes.SkyBox:
                    return m_InternalSkyboxTypes;
                default:
                    return null;
            }
        }
        
        /// <summary>
        /// True when any bit of checkSetting is set in settings; with AssetTypeSettings.None every
        /// check fails.
        /// </summary>
        private static bool HasSetting(AssetTypeSettings checkSetting, AssetTypeSettings settings)
        {
            return (settings & checkSetting) != 0;
        }
    }
}
