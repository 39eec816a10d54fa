/*
 * Holds a single registry that maps GUIDs to ObjectIdentifierData components and announces changes
 * to it. Objects add and remove themselves through RegisterObject and DeregisterObject, each of
 * which raises OnLocationObjectsChanged with a fresh list. Callers look up entries by GUID, or
 * filter them by a component they carry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace WorldBuilder.Core.Components
{
    public class ObjectManager : MonoBehaviour
    {
        private Dictionary<Guid, ObjectIdentifierData> m_Objects = new Dictionary<Guid, ObjectIdentifierData>();

        public static ObjectManager Instance { get; private set; }
        /// <summary>
        /// Builds a new list on each access, so a caller's copy does not follow later
        /// registrations.
        /// </summary>
        public List<ObjectIdentifierData> Objects => m_Objects.Values.ToList();
        public event Action<List<ObjectIdentifierData>> OnLocationObjectsChanged;

        private void Awake()
        {
            // The first manager to wake becomes Instance, and later ones do not replace it.
            if (Instance == null)
            {
                Instance = this;
            }
        }

        private void OnDestroy()
        {
            // Only the current instance clears the static reference.
            if (Instance == this)
            {
                Instance = null;
            }
        }

        public void RegisterObject(ObjectIdentifierData objectIdentifier)
        {
            if (objectIdentifier == null)
            {
                return;
            }

            // Dictionary.Add throws ArgumentException if the GUID is already registered, so a
            // duplicate fails here instead of overwriting the entry.
            m_Objects.Add(objectIdentifier.Guid, objectIdentifier);
            OnLocationObjectsChanged?.Invoke(Objects);
        }

        public void DeregisterObject(ObjectIdentifierData objectIdentifier) 
        {
            if (objectIdentifier == null)
            {
                return;
            }

            m_Objects.Remove(objectIdentifier.Guid);
            OnLocationObjectsChanged?.Invoke(Objects);
        }

        public ObjectIdentifierData GetObjectIdentifierData(Guid guid)
        {
            m_Objects.TryGetValue(guid, out ObjectIdentifierData objectIdentifierData);
            return objectIdentifierData;
        }

        public ObjectIdentifierData GetObjectIdentifierData(string guid)
        {
            // A string that is not a valid GUID returns null instead of throwing.
            if (!Guid.TryParse(guid, out var objectGuid))
            {
                return null;
            }
            return GetObjectIdentifierData(objectGuid);
        }

        /// <summary>
        /// Returns the live dictionary, so changes made through it raise no event.
        /// </summary>
        public Dictionary<Guid, ObjectIdentifierData> GetObjectIdentifierDict()
        {
            return m_Objects;
        }

        public List<ObjectIdentifierData> GetList(Type filterType = null)
        {
            if (filterType == null)
            {
                return Objects;
            }
            // Keeps objects whose GameObject carries a component of the given type.
            return Objects.Where(x => x.GetComponent(filterType) != null).ToList();
        }

        public void InvokeOnLocationObjectsChanged()
        {
            OnLocationObjectsChanged?.Invoke(Objects);
        }

        public void ClearAllObjects()
        {
            // Raises no change event, unlike RegisterObject and DeregisterObject.
            m_Objects.Clear();
        }
    }
}
