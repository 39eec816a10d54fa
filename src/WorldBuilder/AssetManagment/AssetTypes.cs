using UnityEngine;

namespace WorldBuilder.AssetManagment
{
    /// <summary>
    /// Values are bit flags meant to be combined with |. Every member except Nothing holds exactly
    /// one bit, so all eight fit in the byte.
    /// </summary>
    [System.Flags]
    public enum AssetTypeSettings : byte
    {
        Nothing = 0,                        // Won't be use for the slot system but is there to serialize and show content
        None = Nothing,

        NoSlot = 1,                         // Can't be placed but might be Applied
        FixedSlot = 2,                      // Can be placed and applied
        DynamicSlot = 4,                    // Can be placed and applied
        Placable = 8,                       // Can be placed only

        Appliable = 16,                     // Can be Applied as material or feature

        AppliableViaSpecialFeature = 32,    // Can be Applied via special Features like clone or copy or paste
        Globals = 64,                       // Belongs to the location as a whole (skybox, scripts, avatar)
        Hidden = 128,                       // Not shown among the placeable assets
    }

    /// <summary>
    /// Stored as a byte. Undefined and Invalid share 0, so a zero byte reads back as either name.
    /// </summary>
    public enum AssetTypes : byte
    {
        Undefined = 0,                              // Not defined yet
        /// <summary>
        /// Alias of Undefined, so a comparison with Invalid also matches an unset value.
        /// </summary>
        Invalid = Undefined,
        Empty = 1,                                  // Empty
        Light = 2,
        TextObject = 3,
        TriggerZone = 4,
        SnapField = 5,
        Button = 6,
        Slider = 7,
        Knob = 8,
        GameObject = 9,
        Model3d = 10,                               // PlacableSingleAssetSlot, 
        Avatar = 11,                                // PlacableSingleAssetSlot, 
        Prototype = 12,                             // PlacableSingleAssetSlot, 
        ReflectionProbe = 13,
        Granular = 14,
        Image = 50,                                 // PlacableSingleAssetSlot, 
        Text = 51,                                  // CanOpenHoloDocument, DataAsset
        Audio = 52,                                 // Audio, DataAsset
        Video = 53,                                 // Video, DataAsset
        Script = 54,
        ImageSequence = 55,                         // CanOpenHoloDocument, DataAsset
        Material = 80,                              // Appliable, 
        SkyBox = 120,                               // Appliable, 
        Texture = 121,                              // Appliable, 
        Animation = 122
    }
}
