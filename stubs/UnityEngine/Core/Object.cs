// Stand-in for Unity's engine: Object (fake-null, Destroy, Instantiate, Find...). Not Unity's code; only what World Builder calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61
    }

    public enum FindObjectsSortMode
    {
        None = 0,
        InstanceID = 1
    }

    public enum FindObjectsInactive
    {
        Exclude = 0,
        Include = 1
    }

    public class Object
    {
        static int s_NextId;
        int m_InstanceId = Interlocked.Increment(ref s_NextId);
        string m_Name = "";
        internal bool m_Destroyed;

        public virtual string name { get { return m_Name; } set { m_Name = value; } }
        public HideFlags hideFlags { get; set; }

        public int GetInstanceID()
        {
            return m_InstanceId;
        }

        // A destroyed object, or a component never attached to a GameObject (created with new), compares equal to null.
        internal virtual bool IsAlive { get { return !m_Destroyed; } }

        static bool Same(Object a, Object b)
        {
            bool aNull = a is null || !a.IsAlive, bNull = b is null || !b.IsAlive;
            if (a is null || b is null)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator ==(Object a, Object b) { return Same(a, b); }
        public static bool operator !=(Object a, Object b) { return !Same(a, b); }
        public static implicit operator bool(Object o) { return !(o is null) && o.IsAlive; }

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object))
            {
                return false;
            }
            return Same(this, other as Object);
        }

        public override int GetHashCode()
        {
            return m_InstanceId;
        }

        public override string ToString()
        {
            return IsAlive ? name + " (" + GetType().FullName + ")" : "null";
        }

        // ---- Destroy ----

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if (obj is null || obj.m_Destroyed)
            {
                return;
            }
            FrameLoop.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            DestroyNow(obj);
        }

        /// <summary>
        /// The flag is ignored and the object is destroyed at once; Unity refuses to destroy an
        /// asset when the flag is false.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            DestroyNow(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.m_Destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                go.DestroyTree();
            }
            else if (obj is Transform tr)
            {
                if (tr.m_GameObject != null && tr.m_GameObject.m_Transform == tr)
                {
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    return;
                }
                tr.m_Destroyed = true;
            }
            else if (obj is Component c)
            {
                c.DestroyComponent();
            }
            else
            {
                obj.m_Destroyed = true;
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null)
            {
                return;
            }
            if (go.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            go.SetSceneRecursive(SceneManagement.SceneManager.DontDestroyHandle);
        }

        // ---- Find ----

        internal static IEnumerable<Object> LiveObjects(Type type, bool includeInactive)
        {
            foreach (GameObject go in GameObject.s_All.ToArray())
            {
                if (go.m_Destroyed || (!includeInactive && !go.activeInHierarchy))
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    yield return go;
                }
                foreach (Component c in go.m_Components.ToArray())
                {
                    if (!c.m_Destroyed && type.IsInstanceOfType(c))
                    {
                        yield return c;
                    }
                }
            }
        }

        public static T FindFirstObjectByType<T>() where T : Object { return (T)LiveObjects(typeof(T), false).FirstOrDefault(); }
        public static T FindFirstObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object { return (T)LiveObjects(typeof(T), findObjectsInactive == FindObjectsInactive.Include).FirstOrDefault(); }
        public static T FindAnyObjectByType<T>() where T : Object { return FindFirstObjectByType<T>(); }
        public static T FindAnyObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object { return FindFirstObjectByType<T>(findObjectsInactive); }
        public static T FindObjectOfType<T>() where T : Object { return FindFirstObjectByType<T>(); }
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object { return (T)LiveObjects(typeof(T), includeInactive).FirstOrDefault(); }
        public static Object FindObjectOfType(Type type) { return LiveObjects(type, false).FirstOrDefault(); }
        public static T[] FindObjectsOfType<T>() where T : Object { return LiveObjects(typeof(T), false).Cast<T>().ToArray(); }
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object { return LiveObjects(typeof(T), includeInactive).Cast<T>().ToArray(); }
        /// <summary>
        /// The sort mode is ignored: objects come in the order of GameObject.s_All and then each
        /// GameObject's component list, whereas Unity sorts by instance ID when InstanceID is
        /// given; the FindFirst and FindAny methods likewise take the first object in that order.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object { return FindObjectsOfType<T>(false); }
        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object { return FindObjectsOfType<T>(findObjectsInactive == FindObjectsInactive.Include); }

        // ---- Instantiate ----

        public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, null, false, null, null); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Clone(original, parent, false, null, null); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Clone(original, parent, worldPositionStays, null, null); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Clone(original, null, false, position, rotation); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Clone(original, parent, false, position, rotation); }
        public static Object Instantiate(Object original) { return Clone(original, null, false, null, null); }
        public static Object Instantiate(Object original, Transform parent) { return Clone(original, parent, false, null, null); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Clone(original, null, false, position, rotation); }

        static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                // Objects other than GameObjects and components are copied field by field,
                // non-serialized and readonly fields included, with arrays and generic collections
                // copied through CopyValue without remapping; Unity instead builds the copy from
                // the object's serialized data.
                Object copy = (Object)original.MemberwiseClone();
                copy.m_InstanceId = Interlocked.Increment(ref s_NextId);
                copy.name = original.name + "(Clone)";
                for (Type t = original.GetType(); t != typeof(Object); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        object v = f.GetValue(original);
                        if (v is Array || (v is ICollection && v.GetType().IsGenericType))
                        {
                            f.SetValue(copy, CopyValue(v, null, false, 0));
                        }
                    }
                }
                return copy;
            }
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<KeyValuePair<Component, Component>>();
            GameObject clone = CloneTree(source, map, pairs);
            clone.name = source.name + "(Clone)";
            foreach (var pair in pairs)
            {
                CopyComponentFields(pair.Key, pair.Value, map);
            }
            Transform ct = clone.transform;
            if (parent != null)
            {
                ct.SetParent(parent, worldPositionStays);
            }
            if (position.HasValue)
            {
                ct.position = position.Value;
                ct.rotation = rotation.Value;
            }
            if (clone.activeInHierarchy)
            {
                clone.ActivateTree();
            }
            return map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var go = new GameObject(src.name, src.transform.GetType());
            go.m_ActiveSelf = src.m_ActiveSelf;
            go.layer = src.layer;
            go.tag = src.tag;
            go.hideFlags = src.hideFlags;
            map[src] = go;
            map[src.transform] = go.transform;
            go.transform.CopyLocalFrom(src.transform);
            foreach (Component c in src.m_Components.ToArray())
            {
                if (c is Transform || c.m_Destroyed)
                {
                    continue;
                }
                Component n = go.CreateComponent(c.GetType());
                map[c] = n;
                pairs.Add(new KeyValuePair<Component, Component>(c, n));
            }
            foreach (Transform child in src.transform.m_Children.ToArray())
            {
                if (child.m_GameObject.m_Destroyed)
                {
                    continue;
                }
                GameObject cc = CloneTree(child.m_GameObject, map, pairs);
                cc.transform.AttachTo(go.transform);
            }
            return go;
        }

        static readonly Type[] s_BaseTypes = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour) };

        static void CopyComponentFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            if (src is Behaviour sb)
            {
                ((Behaviour)dst).m_Enabled = sb.m_Enabled;
            }
            dst.hideFlags = src.hideFlags;
            for (Type t = src.GetType(); Array.IndexOf(s_BaseTypes, t) < 0; t = t.BaseType)
            {
                // Engine stand-in components clone their whole state (Unity copies the native side);
                // scripts get their serialized fields copied, as Unity's Instantiate does.
                bool engine = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (engine ? !f.IsLiteral : IsSerializedField(f))
                    {
                        f.SetValue(dst, CopyValue(f.GetValue(src), map, !engine, 0));
                    }
                }
            }
        }

        internal static bool IsSerializedField(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized)
            {
                return false;
            }
            // A [SerializeReference] field whose type is an interface or abstract class fails
            // IsCustomSerializable below, so Instantiate leaves it at the clone's own initial
            // value; Unity copies such references with their runtime type.
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false) && !f.IsDefined(typeof(SerializeReference), false))
            {
                return false;
            }
            return IsSerializableType(f.FieldType, true);
        }

        internal static bool IsSerializableType(Type t, bool allowCollection)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }
            if (allowCollection && t.IsArray && t.GetArrayRank() == 1)
            {
                return IsSerializableType(t.GetElementType(), false);
            }
            if (allowCollection && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsSerializableType(t.GetGenericArguments()[0], false);
            }
            return IsCustomSerializable(t);
        }

        internal static bool IsCustomSerializable(Type t)
        {
            if (t.IsAbstract || t.IsInterface || t.IsArray || t.IsPrimitive || t.IsEnum || t.IsGenericTypeDefinition)
            {
                return false;
            }
            if (t.Namespace != null && t.Namespace.StartsWith("System", StringComparison.Ordinal))
            {
                return false;
            }
            if (typeof(Delegate).IsAssignableFrom(t) || typeof(Object).IsAssignableFrom(t))
            {
                return false;
            }
            return t.IsDefined(typeof(SerializableAttribute), false) || (t.IsValueType && t.Namespace == "UnityEngine");
        }

        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            var chain = new List<Type>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                chain.Insert(0, t);
            }
            foreach (Type t in chain)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (IsSerializedField(f))
                    {
                        yield return f;
                    }
                }
            }
        }

        internal static object NewInstance(Type t)
        {
            if (t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                return Activator.CreateInstance(t, true);
            }
            return RuntimeHelpers.GetUninitializedObject(t);
        }

        // Copies a field value for Instantiate: Object references are remapped into the clone,
        // collections are copied, [Serializable] values are deep-copied (serialized fields only).
        static object CopyValue(object v, Dictionary<Object, Object> map, bool serializedOnly, int depth)
        {
            if (v == null)
            {
                return null;
            }
            if (v is Object o)
            {
                return map != null && map.TryGetValue(o, out Object m) ? m : o;
            }
            Type t = v.GetType();
            if (t.IsValueType || v is string || depth > 10)
            {
                return v;
            }
            if (v is Array a)
            {
                Array copy = (Array)a.Clone();
                if (!t.GetElementType().IsPrimitive)
                {
                    for (int i = 0; i < copy.Length; i++)
                    {
                        copy.SetValue(CopyValue(a.GetValue(i), map, serializedOnly, depth + 1), i);
                    }
                }
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)v)
                {
                    list.Add(CopyValue(item, map, serializedOnly, depth + 1));
                }
                return list;
            }
            if (IsCustomSerializable(t))
            {
                object copy = NewInstance(t);
                foreach (FieldInfo f in SerializedFields(t))
                {
                    f.SetValue(copy, CopyValue(f.GetValue(v), map, true, depth + 1));
                }
                return copy;
            }
            if (!serializedOnly && v is ICollection && t.IsGenericType)
            {
                try
                {
                    return Activator.CreateInstance(t, v);
                }
                catch (Exception)
                {
                    return v;
                }
            }
            return v;
        }
    }
}
