// Stand-in for Unity's engine: Component, Behaviour, MonoBehaviour. Not Unity's code; only what World Builder calls.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        [ThreadStatic] internal static GameObject s_Constructing;
        internal GameObject m_GameObject;

        /// <summary>
        /// A component built with new while s_Constructing is null gets no game object, so IsAlive
        /// is false and transform is null, unlike Unity, where components come only from
        /// AddComponent. Because the field is cleared here, only the first component built after it
        /// is set gets that game object.
        /// </summary>
        public Component()
        {
            m_GameObject = s_Constructing;
            s_Constructing = null;
        }

        internal override bool IsAlive { get { return !m_Destroyed && m_GameObject != null; } }

        public GameObject gameObject { get { return m_GameObject; } }
        public Transform transform { get { return m_GameObject?.m_Transform; } }
        public override string name { get { return m_GameObject?.name; } set { m_GameObject.name = value; } }
        public string tag { get { return m_GameObject.tag; } set { m_GameObject.tag = value; } }

        public bool CompareTag(string tag) { return m_GameObject.CompareTag(tag); }

        public Component GetComponent(Type type) { return m_GameObject.GetComponent(type); }
        public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
        public Component[] GetComponents(Type type) { return m_GameObject.GetComponents(type); }
        public T[] GetComponents<T>() { return m_GameObject.GetComponents<T>(); }
        public void GetComponents<T>(List<T> results) { m_GameObject.GetComponents(results); }
        public Component GetComponentInChildren(Type type, bool includeInactive = false) { return m_GameObject.GetComponentInChildren(type, includeInactive); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return m_GameObject.GetComponentInChildren<T>(includeInactive); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return m_GameObject.GetComponentsInChildren(type, includeInactive); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }
        public Component GetComponentInParent(Type type, bool includeInactive = false) { return m_GameObject.GetComponentInParent(type, includeInactive); }
        public T GetComponentInParent<T>(bool includeInactive = false) { return m_GameObject.GetComponentInParent<T>(includeInactive); }
        public Component[] GetComponentsInParent(Type type, bool includeInactive = false) { return m_GameObject.GetComponentsInParent(type, includeInactive); }
        public T[] GetComponentsInParent<T>(bool includeInactive = false) { return m_GameObject.GetComponentsInParent<T>(includeInactive); }
        public bool TryGetComponent<T>(out T component) { return m_GameObject.TryGetComponent(out component); }
        public bool TryGetComponent(Type type, out Component component) { return m_GameObject.TryGetComponent(type, out component); }

        internal void DestroyComponent()
        {
            if (m_Destroyed)
            {
                return;
            }
            if (this is Behaviour b)
            {
                Lifecycle.Disable(b);
                if (b.m_Awoken)
                {
                    Lifecycle.Call(b, Lifecycle.OnDestroy);
                }
            }
            m_GameObject?.m_Components.Remove(this);
            m_Destroyed = true;
        }
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;
        internal bool m_Awoken;
        internal bool m_Started;
        internal bool m_EnabledActive; // OnEnable ran and OnDisable has not yet

        public bool enabled
        {
            get
            {
                return m_Enabled;
            }
            set
            {
                if (m_Enabled == value)
                {
                    return;
                }
                m_Enabled = value;
                if (m_GameObject == null || !m_GameObject.activeInHierarchy || !m_Awoken || m_Destroyed)
                {
                    return;
                }
                if (value && !m_EnabledActive)
                {
                    m_EnabledActive = true;
                    Lifecycle.Call(this, Lifecycle.OnEnable);
                }
                else if (!value && m_EnabledActive)
                {
                    m_EnabledActive = false;
                    Lifecycle.Call(this, Lifecycle.OnDisable);
                }
            }
        }

        public bool isActiveAndEnabled { get { return m_Enabled && m_GameObject != null && !m_Destroyed && m_GameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (m_GameObject == null || m_Destroyed || !m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine);
            m_Coroutines.Add(c);
            FrameLoop.AddCoroutine(c);
            c.Resume();
            return c;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.m_Owner == this)
            {
                routine.Stop();
            }
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in m_Coroutines.ToArray())
            {
                if (c.m_Root == routine)
                {
                    c.Stop();
                }
            }
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in m_Coroutines.ToArray())
            {
                c.Stop();
            }
        }
    }
}
