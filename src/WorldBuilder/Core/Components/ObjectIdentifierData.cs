/*
 * Gives a scene object a persistent identity: a GUID, a name, tags, a stored parent GUID and
 * exposed children, which are descendants addressed by child-index paths. Identities are
 * registered with ObjectManager under their GUID. AfterDeserialization swaps the random
 * construction-time GUID for the saved one before registering, and OnDestroy removes the entry.
 * Exposing a child attaches its own identity, visibility and transform components and registers it
 * under a GUID kept in a list parallel to the paths.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using UnityEngine;

namespace WorldBuilder.Core.Components
{
    public class ObjectIdentifierData : DataComponentBase
    {
        [JsonProperty("GuidString")]
        private string m_GuidString = "";
        [JsonProperty("ObjectName")]
        private string m_ObjectName = "";
        [JsonProperty("IsExposedChildren")]
        private bool m_IsExposedChild;
        /// <summary>
        /// Paths and GUIDs are parallel lists, with entry i of each describing the same child, and
        /// they are always changed together; the visibility list is rebuilt from them on
        /// serialization.
        /// </summary>
        [JsonProperty("ExposedChildPaths")]
        private List<List<int>> m_ExposedChildPaths = new List<List<int>>();
        [JsonProperty("ExposedChildGuids")]
        private List<string> m_ExposedChildGuids = new List<string>();
        [JsonProperty("ExposedChildrenVisibilities")]
        private List<bool> m_ExposedChildrenVisibilities = new List<bool>();
        [JsonProperty("Tags")]
        private HashSet<string> m_Tags = new HashSet<string>();
        /// <summary>
        /// Written by SetParent and read by ReconstructParent after loading; exposed children never
        /// set it.
        /// </summary>
        [JsonProperty("ParentGuid")]
        private string m_ParentGuid = null;
        [JsonProperty("ReconstructParent")]
        private bool m_ReconstructParent = true;

        /// <summary>
        /// A fresh random GUID for each instance, replaced by AfterDeserialization or
        /// SetGuidAndParentAndRegister; it is saved as m_GuidString.
        /// </summary>
        [JsonIgnore]
        private Guid m_Guid = Guid.NewGuid();
        [JsonIgnore]
        public Guid Guid { get { return m_Guid; } }
        [JsonIgnore]
        public string GuidString { get { return m_Guid.ToString(); } }
        [JsonIgnore]
        public string Name { get { return m_ObjectName; } }
        [JsonIgnore]
        public List<List<int>> ExposedChildPaths => m_ExposedChildPaths;
        [JsonIgnore]
        public List<string> ExposedChildGuids => m_ExposedChildGuids;
        [JsonIgnore]
        public bool IsExposedChild => m_IsExposedChild;
        [JsonIgnore]
        public bool HasExposedChild => m_ExposedChildPaths.Count > 0;
        [JsonIgnore]
        public string ParentGuidAsString => m_IsExposedChild ? m_ExposedChildParentGuid : m_ParentGuid;
        [JsonIgnore]
        private string m_ExposedChildParentGuid = null;
        [JsonIgnore]
        public HashSet<string> Tags { get { return m_Tags; } }

        private void OnDestroy()
        {
            ObjectManager.Instance?.DeregisterObject(this);
        }

        /// <summary>
        /// Json.NET calls this before writing, so the GUID string, a default name and the
        /// visibility list are brought up to date first.
        /// </summary>
        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            m_GuidString = m_Guid.ToString();

            // The this != null test uses Unity's overloaded check, which is false for a destroyed
            // component, so a destroyed object keeps its stored name.
            if (this != null && this.gameObject != null && string.IsNullOrEmpty(m_ObjectName))
            {
                m_ObjectName = this.gameObject.name;
            }

            // Rebuilt from scratch each time, with one entry per exposed path, reading IsVisible
            // from the child found by its GUID.
            m_ExposedChildrenVisibilities = new List<bool>();
            for (int i = 0; i < ExposedChildPaths.Count; i++)
            {
                GameObject child = GetExposedChildById(m_ExposedChildGuids[i]);
                if (child != null && child.GetComponent<VisibilityData>() != null)
                {
                    m_ExposedChildrenVisibilities.Add(child.GetComponent<VisibilityData>().IsVisible);
                }
                else
                {
                    m_ExposedChildrenVisibilities.Add(true); // keeps each later child at its own index
                }
            }
        }

        public override void AfterDeserialization()
        {
            // Deregistering first removes any entry under the construction-time GUID, so the
            // manager ends up keyed by the saved GUID.
            ObjectManager.Instance?.DeregisterObject(this);
            m_Guid = new Guid(m_GuidString);
            ObjectManager.Instance?.RegisterObject(this);


            if (string.IsNullOrEmpty(m_ObjectName))
            {
                m_ObjectName = gameObject.name;
            }
            else
            {
                gameObject.name = m_ObjectName;
            }

            if (m_ExposedChildPaths == null)
            {
                m_ExposedChildPaths = new List<List<int>>();
            }

            // A visibility list that is null or shorter than the paths leaves the missing children
            // visible.
            for (int j = 0; j < m_ExposedChildPaths.Count; j++)
            {
                List<int> childPath = m_ExposedChildPaths[j];
                string guid = m_ExposedChildGuids[j];
                bool isVisible = true;
                if (m_ExposedChildrenVisibilities != null && m_ExposedChildrenVisibilities.Count > j)
                {
                    isVisible = m_ExposedChildrenVisibilities[j];
                }
                AddDataComponentsToExposedChild(childPath, guid, isVisible);
            }
        }

        /// <summary>
        /// Null or empty names are ignored; a real change renames the GameObject and raises the
        /// manager's change event.
        /// </summary>
        public void ChangeName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return;
            }
            m_ObjectName = name;
            gameObject.name = name;
            ObjectManager.Instance.InvokeOnLocationObjectsChanged();
        }

        /// <summary>
        /// The first index is dropped and the caller's list is changed in place: [0, 2, 1] becomes
        /// [2, 1], which is read from this transform as child 2, then its child 1. A path that is
        /// already present, or empty after the drop, is not added.
        /// </summary>
        public void AddExposedChildPath(List<int> path)
        {
            path.RemoveAt(0);

            if (ContainsChildPath(path))
            {
                return;
            }

            if (path != null && path.Count > 0)
            {
                string guid = Guid.NewGuid().ToString();

                m_ExposedChildPaths.Add(path);
                m_ExposedChildGuids.Add(guid);

                AddDataComponentsToExposedChild(path, guid);
            }
        }

        /// <summary>
        /// Keeps only stored paths of equal length, then removes those that differ at each
        /// position; the result is true only if exactly one stored path remains, so [2, 1] matches
        /// [2, 1] but not [2, 3] or [2, 1, 0].
        /// </summary>
        public bool ContainsChildPath(List<int> childPath)
        {
            List<List<int>> paths = m_ExposedChildPaths.FindAll(x => childPath.Count == x.Count);

            for(int i= 0; i < childPath.Count; i++) 
            {
                // RemoveAll runs immediately, so the lambda reads the current value of i.
                paths.RemoveAll(x => x[i] != childPath[i]);
            }

            return paths.Count == 1;
        }

        /// <summary>
        /// The path and GUID at the found index are removed together, while components already
        /// added to the child stay on it.
        /// </summary>
        public void RemoveExposedChildPath(List<int> path)
        {
            int index = m_ExposedChildPaths.FindIndex(x => x.SequenceEqual(path));
            if (index >= 0)
            {
                m_ExposedChildPaths.RemoveAt(index);
                m_ExposedChildGuids.RemoveAt(index);
            }
        }

        public void ClearExposedChildPaths()
        {
            m_ExposedChildPaths.Clear();
            m_ExposedChildGuids.Clear();
        }

        public void AddTag(string tag)
        {
            m_Tags.Add(tag);
        }

        public void RemoveTag(string tag)
        {
            if (!m_Tags.Remove(tag))
            {
                Debug.LogWarning($"Tag {tag} couldn't be removed, because Object doesn't has this tag");
            }
        }

        /// <summary>
        /// Exposed children keep their place under their owner and ignore this call. A null parent
        /// clears the stored GUID and moves the object to the scene root.
        /// </summary>
        public void SetParent(ObjectIdentifierData parent)
        {
            if (m_IsExposedChild)
            {
                return;
            }

            if (parent == null)
            {
                m_ParentGuid = null;
                transform.SetParent(null);
                return;
            }

            m_ParentGuid = parent.GuidString;
            transform.SetParent(parent.transform);
        }

        public override List<string> GetAssetReferences()
        {
            return null;
        }

        /// <summary>
        /// Call this after the parent is registered. If no object matches the stored GUID, or no
        /// manager exists, SetParent(null) runs, which clears the stored GUID and moves this object
        /// to the root.
        /// </summary>
        public void ReconstructParent()
        {
            if (string.IsNullOrEmpty(m_ParentGuid) || !m_ReconstructParent || m_IsExposedChild)
            {
                return;
            }

            ObjectIdentifierData parentIdentifierData = ObjectManager.Instance?.GetObjectIdentifierData(m_ParentGuid);
            SetParent(parentIdentifierData);
        }

        /// <summary>
        /// Keeps the live and serialized GUIDs in step; the ObjectManager entry is not re-keyed
        /// here.
        /// </summary>
        public void ChangeGuid(Guid guid)
        {
            m_Guid = guid;
            m_GuidString = guid.ToString();
        }

        public void SetReconstructParent(bool value)
        {
            m_ReconstructParent = value;
        }

        /// <summary>
        /// Takes one child index per step, and an index outside 0..childCount-1 logs a warning and
        /// returns null. An empty path returns this object itself.
        /// </summary>
        private GameObject GetChildByPath(List<int> path)
        {
            Transform current = transform;
            foreach (int index in path)
            {
                if (index < 0 || index >= current.childCount)
                {
                    Debug.LogWarning($"Invalid path index {index} for object {this.gameObject.name}");
                    return null;
                }
                current = current.GetChild(index);
            }
            return current.gameObject;
        }

        /// <summary>
        /// Searches this object and all of its descendants, including inactive ones; a string that
        /// is not a valid GUID returns null without searching.
        /// </summary>
        private GameObject GetExposedChildById(string exposedChildGuidString)
        {
            if (!Guid.TryParse(exposedChildGuidString, out var exposedChildGuid))
            {
                return null;
            }

            foreach (ObjectIdentifierData exposedChildIdentifierData in GetComponentsInChildren<ObjectIdentifierData>(true))
            {
                if (exposedChildIdentifierData.Guid == exposedChildGuid)
                {
                    return exposedChildIdentifierData.gameObject;
                }
            }
            return null;
        }

        /// <summary>
        /// Does nothing when the path no longer resolves. The child is given its GUID and
        /// registered before ChangeName raises the manager's change event.
        /// </summary>
        private void AddDataComponentsToExposedChild(List<int> path, string guid, bool isVisible = true)
        {
            GameObject gameObject = GetChildByPath(path);
            if (gameObject != null)
            {
                ObjectIdentifierData objectIdentifierData = gameObject.AddComponent<ObjectIdentifierData>();
                objectIdentifierData.SetGuidAndParentAndRegister(m_Guid.ToString(), guid);
                objectIdentifierData.ChangeName(gameObject.name);
                VisibilityData visibilityData = gameObject.AddComponent<VisibilityData>();
                visibilityData.ChangeVisibility(isVisible);
                gameObject.AddComponent<TransformData>();
            }
        }

        /// <summary>
        /// Private, but called on the child's instance, which C# allows within the same class. The
        /// GUID is set before registering because the manager keys its dictionary by it.
        /// </summary>
        private void SetGuidAndParentAndRegister(string parentGuid, string childGuid)
        {
            m_ExposedChildParentGuid = parentGuid;
            m_Guid = new Guid(childGuid);
            m_IsExposedChild = true;
            ObjectManager.Instance?.RegisterObject(this);
        }
    }
}
