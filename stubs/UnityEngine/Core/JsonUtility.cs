// Stand-in for Unity's engine: JsonUtility with Unity's serialization rules, over System.Text.Json. Not Unity's code; only what World Builder calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;
using UnityEngine.Serialization;

namespace UnityEngine
{
    // Public fields and [SerializeField] fields of [Serializable] types (and Unity structs), List<T> and arrays of them,
    // enums as numbers; no properties, dictionaries or null class values (written as default objects), as Unity.
    public static class JsonUtility
    {
        public static string ToJson(object obj)
        {
            return ToJson(obj, false);
        }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
            {
                return "";
            }
            var stream = new MemoryStream();
            using (var w = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = prettyPrint, IndentSize = 4, SkipValidation = true, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
            {
                Type t = obj.GetType();
                if (t.IsPrimitive || t.IsEnum || obj is string || t.IsArray || obj is IList)
                {
                    w.WriteStartObject();
                    w.WriteEndObject();
                }
                else
                {
                    WriteObject(w, obj, t, 0);
                }
            }
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        public static T FromJson<T>(string json)
        {
            return (T)FromJson(json, typeof(T));
        }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type.IsArray || type.IsAbstract || typeof(IList).IsAssignableFrom(type) || typeof(Object).IsAssignableFrom(type))
            {
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            }
            object obj = Object.NewInstance(type);
            Read(json, root => ReadObject(root, obj, type, 0));
            return obj;
        }

        static void Read(string json, Action<JsonElement> read)
        {
            JsonDocument doc;
            try
            {
                doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
            using (doc)
            {
                if (doc.RootElement.ValueKind != JsonValueKind.Object)
                {
                    throw new ArgumentException("JSON must represent an object type.");
                }
                read(doc.RootElement);
            }
        }

        // ---- writing ----

        static void WriteObject(Utf8JsonWriter w, object obj, Type type, int depth)
        {
            (obj as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            w.WriteStartObject();
            foreach (FieldInfo f in Object.SerializedFields(type))
            {
                w.WritePropertyName(f.Name);
                WriteValue(w, f.GetValue(obj), f.FieldType, depth + 1);
            }
            w.WriteEndObject();
        }

        static void WriteValue(Utf8JsonWriter w, object v, Type type, int depth)
        {
            if (typeof(Object).IsAssignableFrom(type))
            {
                w.WriteStartObject();
                w.WriteNumber("instanceID", v is Object o && o != null ? o.GetInstanceID() : 0);
                w.WriteEndObject();
            }
            else if (type == typeof(string))
            {
                w.WriteStringValue((string)v ?? "");
            }
            else if (type == typeof(bool))
            {
                w.WriteBooleanValue((bool)v);
            }
            else if (type.IsEnum)
            {
                w.WriteRawValue(Convert.ToInt64(v).ToString(CultureInfo.InvariantCulture));
            }
            else if (type == typeof(float) || type == typeof(double))
            {
                double d = Convert.ToDouble(v);
                if (double.IsNaN(d) || double.IsInfinity(d))
                {
                    w.WriteStringValue(d.ToString(CultureInfo.InvariantCulture));
                }
                else
                {
                    string s = type == typeof(float) ? ((float)v).ToString("R", CultureInfo.InvariantCulture) : d.ToString("R", CultureInfo.InvariantCulture);
                    w.WriteRawValue(s.Contains('.') || s.Contains('E') ? s : s + ".0");
                }
            }
            else if (type == typeof(char))
            {
                w.WriteNumberValue((int)(char)v);
            }
            else if (type.IsPrimitive)
            {
                w.WriteRawValue(Convert.ToString(v, CultureInfo.InvariantCulture));
            }
            else if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
            {
                Type elem = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                w.WriteStartArray();
                if (v != null)
                {
                    foreach (object item in (IEnumerable)v)
                    {
                        WriteValue(w, item, elem, depth);
                    }
                }
                w.WriteEndArray();
            }
            else if (depth <= 10)
            {
                WriteObject(w, v ?? Object.NewInstance(type), type, depth);
            }
            else
            {
                w.WriteStartObject();
                w.WriteEndObject();
            }
        }

        // ---- reading ----

        static void ReadObject(JsonElement e, object obj, Type type, int depth)
        {
            foreach (FieldInfo f in Object.SerializedFields(type))
            {
                if (!e.TryGetProperty(f.Name, out JsonElement value))
                {
                    bool found = false;
                    foreach (FormerlySerializedAsAttribute old in f.GetCustomAttributes(typeof(FormerlySerializedAsAttribute), false))
                    {
                        if (e.TryGetProperty(old.oldName, out value))
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        continue;
                    }
                }
                if (ReadValue(value, f.FieldType, f.GetValue(obj), depth + 1, out object result))
                {
                    f.SetValue(obj, result);
                }
            }
            (obj as ISerializationCallbackReceiver)?.OnAfterDeserialize();
        }

        static bool ReadValue(JsonElement e, Type type, object existing, int depth, out object result)
        {
            result = null;
            try
            {
                if (typeof(Object).IsAssignableFrom(type))
                {
                    return false;
                }
                if (type == typeof(string))
                {
                    if (e.ValueKind == JsonValueKind.String)
                    {
                        result = e.GetString();
                        return true;
                    }
                    return false;
                }
                if (type == typeof(bool))
                {
                    if (e.ValueKind == JsonValueKind.True || e.ValueKind == JsonValueKind.False)
                    {
                        result = e.GetBoolean();
                        return true;
                    }
                    if (e.ValueKind == JsonValueKind.Number)
                    {
                        result = e.GetDouble() != 0;
                        return true;
                    }
                    return false;
                }
                if (type.IsEnum || type.IsPrimitive)
                {
                    double d;
                    if (e.ValueKind == JsonValueKind.Number)
                    {
                        d = e.GetDouble();
                    }
                    else if (e.ValueKind != JsonValueKind.String || !double.TryParse(e.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                    {
                        return false;
                    }
                    if (type.IsEnum)
                    {
                        result = Enum.ToObject(type, e.ValueKind == JsonValueKind.Number && e.TryGetInt64(out long l) ? l : (long)d);
                    }
                    else if (type == typeof(float) || type == typeof(double))
                    {
                        result = Convert.ChangeType(d, type, CultureInfo.InvariantCulture);
                    }
                    else if (type == typeof(char))
                    {
                        result = (char)(int)d;
                    }
                    else
                    {
                        result = e.ValueKind == JsonValueKind.Number && e.TryGetInt64(out long l) ? Convert.ChangeType(l, type, CultureInfo.InvariantCulture)
                            : e.ValueKind == JsonValueKind.Number && e.TryGetUInt64(out ulong u) ? Convert.ChangeType(u, type, CultureInfo.InvariantCulture)
                            : Convert.ChangeType(Math.Truncate(d), type, CultureInfo.InvariantCulture);
                    }
                    return true;
                }
                if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
                {
                    if (e.ValueKind != JsonValueKind.Array)
                    {
                        return false;
                    }
                    Type elem = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                    var items = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elem));
                    foreach (JsonElement item in e.EnumerateArray())
                    {
                        items.Add(ReadValue(item, elem, null, depth, out object r) ? r : DefaultOf(elem));
                    }
                    if (type.IsArray)
                    {
                        Array a = Array.CreateInstance(elem, items.Count);
                        items.CopyTo(a, 0);
                        result = a;
                    }
                    else
                    {
                        result = items;
                    }
                    return true;
                }
                if (Object.IsCustomSerializable(type) && e.ValueKind == JsonValueKind.Object && depth <= 10)
                {
                    object target = existing ?? Object.NewInstance(type);
                    ReadObject(e, target, type, depth);
                    result = target;
                    return true;
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is InvalidCastException)
            {
            }
            return false;
        }

        static object DefaultOf(Type t)
        {
            return t == typeof(string) ? "" : t.IsValueType ? Activator.CreateInstance(t) : Object.IsCustomSerializable(t) ? Object.NewInstance(t) : null;
        }
    }
}
