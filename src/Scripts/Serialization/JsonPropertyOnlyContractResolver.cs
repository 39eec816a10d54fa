/*
 * A Json.NET contract resolver that keeps, of the properties the default resolver finds, only
 * those carrying [JsonProperty].
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Scripts.Serialization
{
    /// <summary>
    /// Serializes only the members marked with [JsonProperty], private ones included.
    /// </summary>
    public class JsonPropertyOnlyContractResolver : DefaultContractResolver
    {
        protected override IList<JsonProperty> CreateProperties(System.Type type, MemberSerialization memberSerialization)
        {
            // Members without the attribute are dropped even when public; the true argument also
            // counts inherited attributes.
            return base.CreateProperties(type, memberSerialization)
                .Where(property => property.AttributeProvider.GetAttributes(typeof(JsonPropertyAttribute), true).Count > 0)
                .ToList();
        }
    }
}
