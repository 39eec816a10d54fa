/*
 * Keeps a string-keyed store of values, each held in its string form, with change events per key.
 * The first Write* call (or GetEventHandle) that creates a key fixes its type as string, bool, int
 * or float. Later writes of the same type update the text and raise events, while writes of
 * another type are ignored. Reads parse the stored text back, so any key can be read as any type
 * with a fallback default. TryParseAndWrite picks the type from the text itself.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace WorldBuilder.Parameter
{
    public class ParameterSystem : IParameterSystem
    {
        /// <summary>
        /// Untyped base so one dictionary can hold parameters of every type; Value is the stored
        /// text that every Read* method uses.
        /// </summary>
        private class Parameter
        {
            public string Value;
        }

        /// <summary>
        /// Adds the type and its events; the parse function turns the stored text back into T to
        /// report the old value.
        /// </summary>
        private class InvocableParameter<T> : Parameter, IParameter<T>
        {
            private Func<string, T> m_ParseFunc;
            public event Action<T> OnValueChanged;
            public event Action<T, T> OnValueChangedOldAndNew;

            public InvocableParameter(string value, Func<string, T> parseFunc)
            {
                Value = value;
                m_ParseFunc = parseFunc;
            }

            public void ChangeValue(T value)
            {
                try
                {
                    // The old value is taken from the text before it is overwritten; with no parse
                    // function (the string case), the text is cast straight to T.
                    T oldValue = (m_ParseFunc is null) ? (T)(object)Value : m_ParseFunc(Value);
                    // Stored via ToString; both events fire even when the new value equals the old
                    // one.
                    Value = value.ToString();
                    OnValueChanged?.Invoke(value);
                    OnValueChangedOldAndNew?.Invoke(oldValue, value);
                }
                catch (Exception ex)
                {
                    // Any exception, whether from parsing the old value or from a handler, is
                    // logged instead of reaching the writer; by then Value may already hold the
                    // new text.
                    Debug.LogError(ex);
                }
            }
        }

        /// <summary>
        /// Each key holds one parameter whose type never changes until Clear.
        /// </summary>
        Dictionary<string, Parameter> m_Parameters = new Dictionary<string, Parameter>();

        /// <summary>
        /// Returns the existing parameter if its type is T, or null if the key holds another type.
        /// A missing key is created with a zero default (empty string, false, 0, 0.0) for the four
        /// supported types. For any other T, nothing is created and null is returned.
        /// </summary>
        public IParameter<T> GetEventHandle<T>(string key)
        {
            if (m_Parameters.TryGetValue(key, out var parameter))
                return parameter as IParameter<T>;

            if(typeof(T) == typeof(string))
                WriteString(key, "");
            else if (typeof(T) == typeof(bool))
                WriteBool(key, false);
            else if (typeof(T) == typeof(int))
                WriteInt(key, 0);
            else if (typeof(T) == typeof(float))
                WriteFloat(key, 0.0f);

            // Looked up again because the Write* calls above add to the dictionary; this lookup
            // misses only when T is unsupported.
            if (m_Parameters.TryGetValue(key, out var newParameter))
                return newParameter as IParameter<T>;

            return null;
        }

        /// <summary>
        /// Snapshot of keys and stored text, in the dictionary's enumeration order.
        /// </summary>
        public List<KeyValuePair<string, string>> ParameterList()
        {
            var result = new List<KeyValuePair<string, string>>();

            foreach(var entry in m_Parameters)
            {
                result.Add(new KeyValuePair<string, string>(entry.Key, entry.Value.Value));
            }

            return result;
        }

        public List<Tuple<KeyValuePair<string, string>, Type>> ParameterListWithTypes()
        {
            var result = new List<Tuple<KeyValuePair<string, string>, Type>>();

            foreach (var entry in m_Parameters)
            {
                var pair = new KeyValuePair<string, string>(entry.Key, entry.Value.Value);
                // The type is recovered from the concrete generic class; only the four typed
                // parameters are ever stored.
                var type = GetParameterType(entry.Value);
                var tuple=new Tuple<KeyValuePair<string, string>, Type>(pair, type);
                result.Add(tuple);
            }

            return result;
        }

        /// <summary>
        /// Drops every parameter together with its subscribed handlers. A handle obtained earlier
        /// from GetEventHandle no longer receives writes to its key.
        /// </summary>
        public void Clear()
        {
            m_Parameters.Clear();
        }

        /// <summary>
        /// Creates the key as a string parameter if it is absent; if present, it is updated only
        /// when it already is a string parameter. The other Write* methods follow the same pattern.
        /// </summary>
        public void WriteString(string key, string value)
        {
            if (m_Parameters.TryGetValue(key, out var parameter))
            {
                if (parameter is InvocableParameter<string> stringParameter)
                    stringParameter.ChangeValue(value);
            }
            else
            {
                m_Parameters[key] = new InvocableParameter<string>(value, null);
            }
        }
        public void WriteBool(string key, bool value)
        {
            if (m_Parameters.TryGetValue(key, out var parameter))
            {
                if (parameter is InvocableParameter<bool> boolParameter)
                    boolParameter.ChangeValue(value);
            }
            else
            {
                // The stored parse function lets ChangeValue rebuild the old value from text.
                m_Parameters[key] = new InvocableParameter<bool>(value.ToString(), bool.Parse);
            }

        }
        public void WriteInt(string key, int value)
        {
            if (m_Parameters.TryGetValue(key, out var parameter))
            {
                if (parameter is InvocableParameter<int> intParameter)
                    intParameter.ChangeValue(value);
            }
            else
            {
                m_Parameters[key] = new InvocableParameter<int>(value.ToString(), int.Parse);
            }
        }
        public void WriteFloat(string key, float value)
        {
            if (m_Parameters.TryGetValue(key, out var parameter))
            {
                if (parameter is InvocableParameter<float> floatParameter)
                    floatParameter.ChangeValue(value);
            }
            else
            {
                m_Parameters[key] = new InvocableParameter<float>(value.ToString(), float.Parse);
            }
        }

        /// <summary>
        /// Tries bool, then int, then float: "true" becomes bool, "42" fails bool but parses as
        /// int, "3.5" fails int and becomes float, and "abc" stays a string. If the key already
        /// exists with another type, the chosen Write* leaves it unchanged.
        /// </summary>
        public void TryParseAndWrite(string key, string value)
        {
            if(bool.TryParse(value, out var b))
            {
                WriteBool(key, b);
            }
            else if(int.TryParse(value, out var i))
            {
                WriteInt(key, i);
            }
            else if(float.TryParse(value, out var f))
            {
                WriteFloat(key, f);
            }
            else
            {
                WriteString(key, value);
            }
        }

        /// <summary>
        /// Returns the stored text of any parameter type, for example "42" for an int written as
        /// 42.
        /// </summary>
        public string ReadString(string key, string defaultValue = "")
        {
            if (m_Parameters.TryGetValue(key, out var parameter))
                return parameter.Value;

            return defaultValue;
        }
        /// <summary>
        /// Parses the stored text, so keys of other types work too; an int key holding "1" returns
        /// the default rather than true.
        /// </summary>
        public bool ReadBool(string key, bool defaultValue = false)
        {
            if (m_Parameters.TryGetValue(key, out var parameter))
            {
                if (bool.TryParse(parameter.Value, out var result))
                    return result;

                return defaultValue;
            }

            return defaultValue;
        }
        public int ReadInt(string key, int defaultValue = 0)
        {
            if (m_Parameters.TryGetValue(key, out var parameter))
            {
                if (int.TryParse(parameter.Value, out var result))
                    return result;

                return defaultValue;
            }

            return defaultValue;
        }
        /// <summary>
        /// An int key holding "42" reads as 42.0 here; a missing key or unparsable text gives the
        /// default.
        /// </summary>
        public float ReadFloat(string key, float defaultValue = 0.0f)

        {
            if (m_Parameters.TryGetValue(key, out var parameter))
            {
                if (float.TryParse(parameter.Value, out var result))
                    return result;

                return defaultValue;
            }

            return defaultValue;
        }

        private Type GetParameterType(Parameter parameter)
        {
            if (parameter is InvocableParameter<string>)
                return typeof(string);
            if (parameter is InvocableParameter<bool>)
                return typeof(bool);
            if (parameter is InvocableParameter<int>)
                return typeof(int);
            if (parameter is InvocableParameter<float>)
                return typeof(float);

            return null;
        }
    }
}
