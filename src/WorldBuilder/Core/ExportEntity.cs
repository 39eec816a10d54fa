/*
 * One entity as Newtonsoft.Json reads and writes it: only the two private fields marked
 * JsonProperty go into the JSON, under those names. The scene object built from the entity is
 * attached later through SetInstantiatedGameObject.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using WorldBuilder.Core.Components;

namespace WorldBuilder.Core
{
    /// <summary>
    /// One scene object of a location file: its name and its data components.
    /// </summary>
    [Serializable]
    public class ExportEntity
    {
        [JsonProperty("EntityIdentifier")] private string m_EntityIdentifier;
        [JsonProperty("DataComponents")] private List<DataComponentBase> m_DataComponents = new List<DataComponentBase>();

        /// <summary>
        /// This has no JsonProperty, so as a private field it is neither written nor read.
        /// </summary>
        private GameObject m_InstantiatedGameObject;

        [JsonIgnore] public GameObject InstantiatedGameObject => m_InstantiatedGameObject;

        public ExportEntity()
        {
        }

        public ExportEntity(string entityIdentifier, List<DataComponentBase> dataComponents)
        {
            m_EntityIdentifier = entityIdentifier;
            // Stores the caller's list itself, so later changes to that list show up here.
            m_DataComponents = dataComponents;
        }

        public string GetEntityIdentifier()
        {
            return m_EntityIdentifier;
        }

        public List<DataComponentBase> GetDataComponents()
        {
            // Returns the live list, not a copy.
            return m_DataComponents;
        }

        public void SetInstantiatedGameObject(GameObject gameObject)
        {
            m_InstantiatedGameObject = gameObject;
        }
    }
}
