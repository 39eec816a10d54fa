/*
 * Serializable enum of three asset sources: built-in, local and remote.
 */
using WorldBuilder.Settings;
using WorldBuilder.Plugins;

namespace WorldBuilder.AssetManagment
{
    [System.Serializable]
    public enum AssetSourceTypes
    {
        BuiltIn,
        Local,
        Remote,
    }
}
