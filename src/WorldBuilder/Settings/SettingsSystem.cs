/*
 * Persists typed key/value settings. Values live in a ParameterSystem and are written through
 * Unity's JsonUtility as a JSON list of key, text value and type tag. Load must run before Save,
 * since Load sets the file path; it clears the current values and, if the file exists, rebuilds
 * them by parsing each text value by its tag. Each Write method updates one value and, unless told
 * not to, rewrites the whole file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using WorldBuilder.Parameter;

namespace WorldBuilder.Settings
{
    public class SettingsSystem : ISettingsSystem
    {
        /// <summary>
        /// A missing tag in the file reads back as 0, which is Unknown; it and any other unmatched
        /// number take the fallback branch in Load.
        /// </summary>
        private enum SettingType : byte
        {
            Unknown = 0,
            String = 1,
            Bool = 2,
            Int = 3,
            Float = 4
        }
        
        [Serializable]
        private class SettingsContainer
        {
            /// <summary>
            /// Wrapper object, because JsonUtility serializes an object's fields, not a bare list.
            /// </summary>
            public List<Setting> settings;
        }
        
        [Serializable]
        private class Setting
        {
            public string key;
            public string value;
            public SettingType settingType;
        }
        
        private ParameterSystem m_ParameterSystem = new ParameterSystem();
        private string m_Filepath;
        
        public void Save()
        {
            // The list is rebuilt from the parameter store on every call, so the file holds every
            // storable value; any other type is logged and left out of the file.
            List<Setting> allSettings = new List<Setting>();
            var parameterListWithTypes = m_ParameterSystem.ParameterListWithTypes();
            foreach (var (setting, type) in parameterListWithTypes)
            {
                var settingType = GetSettingTypeFromType(type);
                if (settingType == SettingType.Unknown)
                {
                    Debug.LogError("Couldn't save setting with Key = " + setting.Key + " and Value = " + setting.Value + " because SettingType is Unknown");
                    continue;
                }
                
                allSettings.Add(new Setting()
                {
                    key = setting.Key,
                    value = setting.Value,
                    settingType = settingType
                });
            }
            
            // The second argument pretty-prints the JSON; the write replaces the whole file.
            string json = JsonUtility.ToJson(new SettingsContainer { settings = allSettings }, true);
            File.WriteAllText(m_Filepath, json);
        }
        
        public void Load(string filepath)
        {
            // Clearing first means keys absent from the new file do not survive from an earlier
            // load; with no file the store stays empty, but the path is kept so the next Save
            // creates the file.
            m_ParameterSystem.Clear();
            m_Filepath = filepath;
            if (!File.Exists(m_Filepath))
            {
                return;
            }
            
            SettingsContainer allSettings = JsonUtility.FromJson<SettingsContainer>(File.ReadAllText(m_Filepath));
            bool saveResultingTypes = false;
            
            foreach (var setting in allSettings.settings)
            {
                if (setting.settingType == SettingType.String)
                {
                    m_ParameterSystem.WriteString(setting.key, setting.value);
                }
                else if (setting.settingType == SettingType.Bool)
                {
                    // A malformed value makes bool.Parse, int.Parse or float.Parse throw, which
                    // stops the loop and leaves only the settings read before it.
                    m_ParameterSystem.WriteBool(setting.key, bool.Parse(setting.value));
                }
                else if (setting.settingType == SettingType.Int)
                {
                    m_ParameterSystem.WriteInt(setting.key, int.Parse(setting.value));
                }
                else if (setting.settingType == SettingType.Float)
                {
                    m_ParameterSystem.WriteFloat(setting.key, float.Parse(setting.value));
                }
                else
                {
                    Debug.LogWarning("Unknown settingType detected while loading setting with " +
                                                 "key = " + setting.key + " and " +
                                                 "value = " + setting.value + ". " +
                                                 "Trying to parse and save with resulting settingType.");
                    // The value's type is inferred here, and the later Save writes the tag for
                    // whatever type ended up stored.
                    m_ParameterSystem.TryParseAndWrite(setting.key, setting.value);
                    saveResultingTypes = true;
                }
            }

            // Saved once all settings are read, so that the file keeps the ones after the unknown one.
            if (saveResultingTypes)
            {
                Save();
            }
        }
        
        /// <summary>
        /// Pass save as false to set several values and then call Save once; the other Write
        /// methods follow the same pattern.
        /// </summary>
        public void WriteString(string key, string value, bool save = true)
        {
            m_ParameterSystem.WriteString(key, value);
            if (save)
            {
                Save();
            }
        }
        
        public void WriteBool(string key, bool value, bool save = true)
        {
            m_ParameterSystem.WriteBool(key, value);
            if (save)
            {
                Save();
            }
        }
        
        public void WriteInt(string key, int value, bool save = true)
        {
            m_ParameterSystem.WriteInt(key, value);
            if (save)
            {
                Save();
            }
        }
        
        public void WriteFloat(string key, float value, bool save = true)
        {
            m_ParameterSystem.WriteFloat(key, value);
            if (save)
            {
                Save();
            }
        }
        
        /// <summary>
        /// Reads only query the in-memory store; defaultValue is handed to ParameterSystem, which
        /// decides when it applies.
        /// </summary>
        public string ReadString(string key, string defaultValue = "")
        {
            return m_ParameterSystem.ReadString(key, defaultValue);
        }
        
        public bool ReadBool(string key, bool defaultValue = false)
        {
            return m_ParameterSystem.ReadBool(key, defaultValue);
        }
        
        public int ReadInt(string key, int defaultValue = 0)
        {
            return m_ParameterSystem.ReadInt(key, defaultValue);
        }
        
        public float ReadFloat(string key, float defaultValue = 0.0f)
        {
            return m_ParameterSystem.ReadFloat(key, defaultValue);
        }
        
        /// <summary>
        /// Maps the type reported by ParameterSystem to the tag written in the file; only an exact
        /// match counts, so double or long give Unknown and Save skips that entry.
        /// </summary>
        private SettingType GetSettingTypeFromType(Type type)
        {
            if (type == typeof(string))
            {
                return SettingType.String;
            }
            else if (type == typeof(bool))
            {
                return SettingType.Bool;
            }
            else if (type == typeof(int))
            {
                return SettingType.Int;
            }
            else if (type == typeof(float))
            {
                return SettingType.Float;
            }
            
            return SettingType.Unknown;
        }
    }
}
