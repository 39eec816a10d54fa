/*
 * Abstract base of all signals: each has a Guid identity, a name, an AlwaysInvoke flag and a type
 * tag that subclasses supply. The Guid is serialized as a string copy, which Json.NET's
 * serialization callbacks fill before writing and parse back after reading.
 */
using System;
using System.Runtime.Serialization;
using UnityEngine;

namespace WorldBuilder.Signals
{
    [Serializable]
    public abstract class SignalBase
    {
        [Newtonsoft.Json.JsonIgnore] public abstract SignalTypes SignalType { get; }
        
        [Newtonsoft.Json.JsonIgnore] public Guid Id => m_Id;
        /// <summary>
        /// A new signal gets a fresh id; for a deserialized one, OnDeserializedMethod replaces it.
        /// </summary>
        private Guid m_Id = Guid.NewGuid();
        [Newtonsoft.Json.JsonProperty("Guid")] private string m_IdAsString;

        [Newtonsoft.Json.JsonIgnore] public string IdAsString => m_Id.ToString();
        
        [Newtonsoft.Json.JsonIgnore] public string Name => m_Name;
        [Newtonsoft.Json.JsonProperty("Name")]
        private string m_Name = "";
        
        [Newtonsoft.Json.JsonIgnore] public bool AlwaysInvoke => m_AlwaysInvoke;
        [Newtonsoft.Json.JsonProperty("AlwaysInvoke")]
        protected bool m_AlwaysInvoke = true;
        
        public SignalBase()
        {
        }

        public SignalBase(string name, bool alwaysInvoke)
        {
            m_Name = name;
            m_AlwaysInvoke = alwaysInvoke;
        }

        public void SetName(string name)
        {
            m_Name = name;
        }

        public void SetAlwaysInvoke(bool alwaysInvoke)
        {
            m_AlwaysInvoke = alwaysInvoke;
        }
        
        public abstract void SetToDefaultValue();

        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            m_IdAsString = m_Id.ToString();
        }
        
        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            // If the JSON has no Guid entry, the string is null and Guid.Parse throws.
            m_Id = Guid.Parse(m_IdAsString);
        }
    }
}
