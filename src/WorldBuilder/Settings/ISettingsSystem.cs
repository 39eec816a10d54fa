/*
 * Declares a settings store of string keys with typed read and write methods for strings, bools,
 * ints and floats. Each read takes a fallback value whose default is an empty string, false or
 * zero.
 */
using Newtonsoft.Json.Linq;


namespace WorldBuilder.Settings
{
    public interface ISettingsSystem
    {

        void Save();
        /// <summary>
        /// The save flag defaults to true, so a caller writing several keys can pass false on each
        /// write and then call Save once.
        /// </summary>
        void WriteString(string key, string value, bool save = true);
        void WriteBool(string key, bool value, bool save = true);
        void WriteInt(string key, int value, bool save = true);
        void WriteFloat(string key, float value, bool save = true);

        string ReadString(string key, string defaultValue = "");
        bool ReadBool(string key, bool defaultValue = false);
        int ReadInt(string key, int defaultValue = 0);
        float ReadFloat(string key, float defaultValue = 0f);

    }
}
