/*
 * Supplies Json.NET converters and a settings factory for reading and writing project and location
 * data. Vector and colour structs are written as plain objects with one named property per
 * component. Data components are written with their concrete type name plus the fields marked
 * [JsonProperty]. Materials are reduced to colour, two shader floats, shader name and surface
 * type. CreateJsonSerializerSettings registers all of the converters together, so nested values
 * such as the Color inside a Material, or the Material inside a WBMaterial, go through the
 * matching converter via the serializer passed in.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System.Linq;
using System.Runtime.Serialization;
using Unity.Mathematics;
using UnityEngine;
using WorldBuilder.AssetManagment;
using WorldBuilder.Core;
using WorldBuilder.Core.Components;

namespace Scripts.Serialization
{
    /// <summary>
    /// Writes a float3 as a three-property object; for example, (1, 2, 3) becomes
    /// {"x":1.0,"y":2.0,"z":3.0}.
    /// </summary>
    public class Float3Converter : JsonConverter<float3>
    {
        public override void WriteJson(JsonWriter writer, float3 value, JsonSerializer serializer)
        {
            writer.WriteStartObject();

            writer.WritePropertyName("x");
            serializer.Serialize(writer, value.x);

            writer.WritePropertyName("y");
            serializer.Serialize(writer, value.y);

            writer.WritePropertyName("z");
            serializer.Serialize(writer, value.z);

            writer.WriteEndObject();
        }

        public override float3 ReadJson(JsonReader reader, System.Type objectType, float3 existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // A null token or an empty object such as {} reads as default, which is (0, 0, 0).
            JObject jObject = serializer.Deserialize<JObject>(reader);

            if (jObject == null || !jObject.HasValues)
            {
                return default;
            }

            return new float3((float)jObject["x"], (float)jObject["y"], (float)jObject["z"]);
        }
    }

    public class ColorConverter : JsonConverter<Color>
    {
        public override void WriteJson(JsonWriter writer, Color value, JsonSerializer serializer)
        {
            writer.WriteStartObject();

            writer.WritePropertyName("r");
            serializer.Serialize(writer, value.r);

            writer.WritePropertyName("g");
            serializer.Serialize(writer, value.g);

            writer.WritePropertyName("b");
            serializer.Serialize(writer, value.b);

            writer.WritePropertyName("a");
            serializer.Serialize(writer, value.a);

            writer.WriteEndObject();
        }

        public override Color ReadJson(JsonReader reader, System.Type objectType, Color existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var jObject = serializer.Deserialize<JObject>(reader);

            return new Color((float)jObject["r"], (float)jObject["g"], (float)jObject["b"], (float)jObject["a"]);
        }
    }

    public class Vector4Converter : JsonConverter<Vector4>
    {
        public override void WriteJson(JsonWriter writer, Vector4 value, JsonSerializer serializer)
        {
            writer.WriteStartObject();

            writer.WritePropertyName("x");
            serializer.Serialize(writer, value.x);

            writer.WritePropertyName("y");
            serializer.Serialize(writer, value.y);

            writer.WritePropertyName("w");
            serializer.Serialize(writer, value.w);

            writer.WritePropertyName("z");
            serializer.Serialize(writer, value.z);

            writer.WriteEndObject();
        }

        public override Vector4 ReadJson(JsonReader reader, System.Type objectType, Vector4 existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var jObject = serializer.Deserialize<JObject>(reader);

            // Properties are read by name, so the x, y, w, z order written above still rebuilds
            // the vector correctly; for example, {"x":1,"y":2,"w":4,"z":3} gives (1, 2, 3, 4).
            return new Vector4((float)jObject["x"], (float)jObject["y"], (float)jObject["z"], (float)jObject["w"]);
        }
    }

    public class Vector3Converter : JsonConverter<Vector3>
    {
        public override void WriteJson(JsonWriter writer, Vector3 value, JsonSerializer serializer)
        {
            writer.WriteStartObject();

            writer.WritePropertyName("x");
            serializer.Serialize(writer, value.x);

            writer.WritePropertyName("y");
            serializer.Serialize(writer, value.y);

            writer.WritePropertyName("z");
            serializer.Serialize(writer, value.z);

            writer.WriteEndObject();
        }

        public override Vector3 ReadJson(JsonReader reader, System.Type objectType, Vector3 existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var jObject = serializer.Deserialize<JObject>(reader);
            return new Vector3((float)jObject["x"], (float)jObject["y"], (float)jObject["z"]);
        }
    }

    public class DataComponentBaseConverter : JsonConverter<DataComponentBase>
    {
        public override void WriteJson(JsonWriter writer, DataComponentBase value, JsonSerializer serializer)
        {
            //Call OnSerializing
            var methods = value.GetType().GetMethods(System.Reflection.BindingFlags.Public |
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            // Json.NET does not run serialization callbacks when a converter writes the object
            // itself, so the [OnSerializing] method is found by reflection and invoked here. Only
            // the first one found is called, with a StreamingContext for all states.
            var onSerializingMethod = methods.FirstOrDefault(m => m.GetCustomAttributes(typeof(OnSerializingAttribute), true).Any());
            onSerializingMethod?.Invoke(value, new object[] { new System.Runtime.Serialization.StreamingContext(System.Runtime.Serialization.StreamingContextStates.All) });

            writer.WriteStartObject();

            // Write the type information
            writer.WritePropertyName("$type");
            // The assembly-qualified name lets ReadJson recreate the concrete subclass, for
            // example a VisualObjectData held in a DataComponentBase slot.
            writer.WriteValue(value.GetType().AssemblyQualifiedName);

            // Serialize only fields with the JsonProperty attribute
            foreach (var field in value.GetType().GetFields(System.Reflection.BindingFlags.Public |
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance))
            {
                if (field.GetCustomAttributes(typeof(JsonPropertyAttribute), false).Length > 0)
                {
                    writer.WritePropertyName(field.Name);
                    serializer.Serialize(writer, field.GetValue(value));
                }
            }

            writer.WriteEndObject();
        }

        public override DataComponentBase ReadJson(JsonReader reader, System.Type objectType, DataComponentBase existingValue,
            bool hasExistingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;
            // JObject.Load reads the whole object first, so $type may appear at any position in
            // it.
            var jObject = JObject.Load(reader);
            // An unresolvable name gives a null type, which fails the IsAssignableFrom check and
            // raises the exception below, the same as a type that is not a component.
            var componentType = System.Type.GetType((string)jObject["$type"]);
            if (!typeof(DataComponentBase).IsAssignableFrom(componentType))
                throw new JsonSerializationException($"Not a data component type: {jObject["$type"]}");
            // The component type needs a public parameterless constructor.
            var component = (DataComponentBase)System.Activator.CreateInstance(componentType);

            // Populate only fields with the JsonProperty attribute
            foreach (var field in componentType.GetFields(System.Reflection.BindingFlags.Public |
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance))
            {
                // A field that is missing from the JSON or fails conversion throws inside the try
                // and is skipped, so it keeps the value the constructor gave it; for example, JSON
                // that lacks a newer field still loads.
                try
                {
                    if (field.GetCustomAttributes(typeof(JsonPropertyAttribute), false).Length > 0)
                    {
                        var fieldValue = jObject[field.Name].ToObject(field.FieldType, serializer);
                        field.SetValue(component, fieldValue);
                    }
                }
                catch { }
            }

            return component;
        }
    }

    public class MaterialConverter : JsonConverter<Material>
    {
        public override void WriteJson(JsonWriter writer, Material material, JsonSerializer serializer)
        {
            writer.WriteStartObject();

            writer.WritePropertyName("Color");
            serializer.Serialize(writer, material.color);
            writer.WritePropertyName("Metallicity");
            // Metallic and smoothness are read from the shader properties _Metallic and
            // _Smoothness, and the colour goes through ColorConverter.
            serializer.Serialize(writer, material.GetFloat("_Metallic"));
            writer.WritePropertyName("Smoothness");
            serializer.Serialize(writer, material.GetFloat("_Smoothness"));

            writer.WritePropertyName("ShaderName");
            serializer.Serialize(writer, material.shader.name);

            writer.WritePropertyName("SurfaceType");
            // These settings have no enum converter, so the surface type is written as its integer
            // value, which ReadJson casts back.
            serializer.Serialize(writer, MaterialHelper.GetSurfaceType(material));

            writer.WriteEndObject();
        }

        public override Material ReadJson(JsonReader reader, System.Type objectType, Material existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var jObject = serializer.Deserialize<JObject>(reader);

            string shaderName = (string)jObject["ShaderName"];
            var color = jObject["Color"].ToObject<Color>(serializer);
            float metallic = (float)jObject["Metallicity"];
            float smoothness = (float)jObject["Smoothness"];
            MaterialHelper.SurfaceType surfaceType = (MaterialHelper.SurfaceType)((int)jObject["SurfaceType"]);

            // The shader is looked up by name at load time, so it must be available to Shader.Find
            // in the running build. The surface type is applied last, after the colour and floats
            // are set.
            Material material = new Material(Shader.Find(shaderName)) { color = color };
            material.SetFloat("_Metallic", metallic);
            material.SetFloat("_Smoothness", smoothness);
            MaterialHelper.SetSurfaceType(material, surfaceType);

            return material;
        }
    }

    public class WBMaterialConverter : JsonConverter<WBMaterial>
    {
        public override void WriteJson(JsonWriter writer, WBMaterial wbMaterial, JsonSerializer serializer)
        {
            writer.WriteStartObject();

            writer.WritePropertyName("Material");
            // The nested Material is written through MaterialConverter via the serializer.
            serializer.Serialize(writer, wbMaterial.Material);
            writer.WritePropertyName("TextureAssetGuid");
            serializer.Serialize(writer, wbMaterial.TextureAssetGuidAsString);
            writer.WritePropertyName("MaterialSurfaceType");
            serializer.Serialize(writer, wbMaterial.SurfaceType);

            writer.WriteEndObject();
        }

        public override WBMaterial ReadJson(JsonReader reader, System.Type objectType, WBMaterial existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var jObject = serializer.Deserialize<JObject>(reader);

            var material = jObject["Material"].ToObject<Material>(serializer);

            string textureAssetGuid = (string)jObject["TextureAssetGuid"];
            MaterialHelper.SurfaceType surfaceType = (MaterialHelper.SurfaceType)((int)jObject["MaterialSurfaceType"]);

            WBMaterial wbMaterial;

            // An empty texture id and an unparsable one both yield Guid.Empty; for example, "" and
            // "not-a-guid" give the same WBMaterial.
            if (string.IsNullOrEmpty(textureAssetGuid))
            {
                wbMaterial = new WBMaterial(material, surfaceType, System.Guid.Empty);
            }
            else
            {
                if(System.Guid.TryParse(textureAssetGuid, out var guid))
                {
                    wbMaterial = new WBMaterial(material, surfaceType, guid);
                }else
                {
                    wbMaterial = new WBMaterial(material, surfaceType, System.Guid.Empty);
                }
            }

            return wbMaterial;
        }
    }

    // The type names in project and location files name types of World Builder itself, and only those are made.
    public class WorldBuilderSerializationBinder : DefaultSerializationBinder
    {
        /// <summary>
        /// Only types from the assembly that defines DataComponentBase are accepted. Any other
        /// assembly name, including a null one, throws before the base binder resolves the type.
        /// </summary>
        public override System.Type BindToType(string assemblyName, string typeName)
        {
            if (assemblyName != typeof(DataComponentBase).Assembly.GetName().Name)
                throw new JsonSerializationException($"Not a World Builder type: {typeName}, {assemblyName}");
            return base.BindToType(assemblyName, typeName);
        }
    }

    public static class JsonSerializationHelper
    {
        /// <summary>
        /// Builds a fresh settings object with new converter instances on every call, so one
        /// caller's changes do not reach another.
        /// </summary>
        public static JsonSerializerSettings CreateJsonSerializerSettings()
        {
            // TypeNameHandling.Auto writes $type only where a value's runtime type differs from
            // its declared type. Type names that Json.NET itself reads are resolved through
            // WorldBuilderSerializationBinder, while DataComponentBaseConverter resolves its own
            // $type.
            var settings = new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.Auto,
                ObjectCreationHandling = ObjectCreationHandling.Auto,
                ContractResolver = new JsonPropertyOnlyContractResolver(),
                SerializationBinder = new WorldBuilderSerializationBinder(),
                Formatting = Formatting.Indented
            };
            // JsonConverter<T> accepts T and any subtype, so DataComponentBaseConverter handles
            // every data component class, while the struct converters match only their own types.
            settings.Converters.Add(new Float3Converter());
            settings.Converters.Add(new Vector4Converter());
            settings.Converters.Add(new Vector3Converter());
            settings.Converters.Add(new DataComponentBaseConverter());
            settings.Converters.Add(new WBMaterialConverter());
            settings.Converters.Add(new MaterialConverter());
            settings.Converters.Add(new ColorConverter());
            return settings;
        }
    }
}
