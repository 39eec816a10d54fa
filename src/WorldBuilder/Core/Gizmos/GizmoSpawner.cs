/*
 * Scene singleton that maps data component types to gizmo prefabs configured in the inspector. It
 * instantiates the matching prefab as a child of a given component.
 */
using System.Collections.Generic;
using UnityEngine;
using WorldBuilder.Core.Components;

namespace WorldBuilder.Core.Gizmos
{
    public class GizmoSpawner : MonoBehaviour
    {
        [System.Serializable]
        public class GizmoData
        {
            public string DataComponentType;
            public GameObject Prefab;
        }

        [SerializeField]
        private List<GizmoData> m_GizmoData = new List<GizmoData>();

        public static GizmoSpawner Instance { get; private set; }

        /// <summary>
        /// The first instance to wake becomes Instance and later ones leave it unchanged; OnDestroy
        /// clears it only if it is still this one.
        /// </summary>
        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        public void SpawnGizmo(DataComponentBase dataComponent)
        {
            if (dataComponent == null)
                return;

            // Type.ToString gives the namespace-qualified name, so inspector entries must use that
            // full name; List.Find returns the first matching entry.
            var dataComponentType = dataComponent.GetType().ToString();
            var gizmoData = m_GizmoData.Find(x => x.DataComponentType == dataComponentType);

            if (gizmoData != null && gizmoData.Prefab != null)
            {
                // Parenting to the component's transform makes the gizmo follow it; each call adds
                // a new instance.
                GameObject.Instantiate(gizmoData.Prefab, dataComponent.transform);
            }
            else
            {
                Debug.LogError("Couldn't find entry for: " + dataComponentType);
            }
        }
    }
}
