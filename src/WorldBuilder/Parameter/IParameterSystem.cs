/*
 * A key-based store of string, bool, int and float values with write and read calls; reads take a
 * default value. GetEventHandle returns an IParameter handle for a key and type, whose event
 * reports value changes.
 */
using Debug = UnityEngine.Debug;
using UnityEngine.Scripting.APIUpdating;
using UnityEngine;
using Unity.Mathematics;

namespace WorldBuilder.Parameter
{
    public interface IParameterSystem
    {
        IParameter<T> GetEventHandle<T>(string key);

        void WriteString(string key, string value);
        void WriteBool(string key, bool value);
        void WriteInt(string key, int value);
        void WriteFloat(string key, float value);

        string ReadString(string key, string defaultValue = "");
        bool ReadBool(string key, bool defaultValue = false);
        int ReadInt(string key, int defaultValue = 0);
        float ReadFloat(string key, float defaultValue = 0);
    }
}
