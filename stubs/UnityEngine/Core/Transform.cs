// Stand-in for Unity's engine: Transform hierarchy and RectTransform. Not Unity's code; only what World Builder calls.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space
    {
        World = 0,
        Self = 1
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();
        Vector3 m_LocalPosition = Vector3.zero;
        Quaternion m_LocalRotation = Quaternion.identity;
        Vector3 m_LocalScale = Vector3.one;

        protected Transform()
        {
        }

        public Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; } }
        public Quaternion localRotation { get { return m_LocalRotation; } set { m_LocalRotation = value; } }
        public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; } }
        public Vector3 localEulerAngles { get { return m_LocalRotation.eulerAngles; } set { m_LocalRotation = Quaternion.Euler(value); } }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(m_LocalPosition, m_LocalRotation, m_LocalScale);
                return m_Parent == null ? local : m_Parent.localToWorldMatrix * local;
            }
        }

        public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

        public Vector3 position
        {
            get { return m_Parent == null ? m_LocalPosition : m_Parent.localToWorldMatrix.MultiplyPoint3x4(m_LocalPosition); }
            set { m_LocalPosition = m_Parent == null ? value : m_Parent.worldToLocalMatrix.MultiplyPoint3x4(value); }
        }

        public Quaternion rotation
        {
            get { return m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
            set { m_LocalRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
        }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }

        // Scale along the object's own axes of the world matrix (skew from rotated non-uniform parents ignored), as Unity.
        public Vector3 lossyScale { get { return ScaleOf(localToWorldMatrix, rotation); } }

        static Vector3 ScaleOf(Matrix4x4 m, Quaternion rot)
        {
            Quaternion inv = Quaternion.Inverse(rot);
            return new Vector3((inv * m.MultiplyVector(Vector3.right)).x, (inv * m.MultiplyVector(Vector3.up)).y, (inv * m.MultiplyVector(Vector3.forward)).z);
        }

        public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
        public Vector3 right { get { return rotation * Vector3.right; } set { rotation = Quaternion.FromToRotation(Vector3.right, value); } }
        public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }

        // ---- hierarchy ----

        public Transform parent { get { return m_Parent; } set { SetParent(value, true); } }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.m_Parent != null)
                {
                    t = t.m_Parent;
                }
                return t;
            }
        }

        public int childCount { get { return m_Children.Count; } }

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= m_Children.Count)
            {
                throw new UnityException("Transform child out of bounds");
            }
            return m_Children[index];
        }

        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < m_Children.Count; i++)
            {
                yield return m_Children[i];
            }
        }

        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                t = t.m_Children.Find(c => c.name == part);
                if (t == null)
                {
                    return null;
                }
            }
            return t;
        }

        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; t != null; t = t.m_Parent)
            {
                if (t == parent)
                {
                    return true;
                }
            }
            return false;
        }

        public void SetParent(Transform p)
        {
            SetParent(p, true);
        }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == m_Parent)
            {
                return;
            }
            if (p != null && p.IsChildOf(this))
            {
                Debug.LogError("Cannot set the parent of '" + name + "' to one of its own children.");
                return;
            }
            Vector3 pos = position;
            Quaternion rot = rotation;
            Matrix4x4 world = localToWorldMatrix;
            bool wasActive = m_GameObject.activeInHierarchy;
            AttachTo(p);
            if (p != null)
            {
                m_GameObject.SetSceneRecursive(p.m_GameObject.m_SceneHandle);
            }
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Matrix4x4 local = p == null ? world : p.worldToLocalMatrix * world;
                m_LocalScale = ScaleOf(local, m_LocalRotation);
            }
            bool isActive = m_GameObject.activeInHierarchy;
            if (wasActive && !isActive)
            {
                m_GameObject.DeactivateTree();
            }
            else if (!wasActive && isActive)
            {
                m_GameObject.ActivateTree();
            }
        }

        // Relinks without touching local values or running callbacks.
        internal void AttachTo(Transform p)
        {
            m_Parent?.m_Children.Remove(this);
            m_Parent = p;
            p?.m_Children.Add(this);
        }

        internal void CopyLocalFrom(Transform src)
        {
            m_LocalPosition = src.m_LocalPosition;
            m_LocalRotation = src.m_LocalRotation;
            m_LocalScale = src.m_LocalScale;
            if (this is RectTransform rt && src is RectTransform rs)
            {
                rt.CopyRectFrom(rs);
            }
        }

        internal void ReplaceTransform(Transform old)
        {
            CopyLocalFrom(old);
            m_Parent = old.m_Parent;
            if (m_Parent != null)
            {
                m_Parent.m_Children[m_Parent.m_Children.IndexOf(old)] = this;
            }
            m_Children.AddRange(old.m_Children);
            foreach (Transform c in m_Children)
            {
                c.m_Parent = this;
            }
            old.m_Children.Clear();
            old.m_Parent = null;
        }

        // ---- space conversion and motion ----

        public Vector3 TransformPoint(Vector3 p) { return localToWorldMatrix.MultiplyPoint3x4(p); }
        public Vector3 InverseTransformPoint(Vector3 p) { return worldToLocalMatrix.MultiplyPoint3x4(p); }
        public Vector3 TransformVector(Vector3 v) { return localToWorldMatrix.MultiplyVector(v); }

        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
        {
            if (relativeTo == Space.Self)
            {
                m_LocalRotation = m_LocalRotation * Quaternion.AngleAxis(angle, axis);
            }
            else
            {
                rotation = Quaternion.AngleAxis(angle, axis) * rotation;
            }
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
    }

    public sealed class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1
        }

        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        internal void CopyRectFrom(RectTransform s)
        {
            anchorMin = s.anchorMin;
            anchorMax = s.anchorMax;
            pivot = s.pivot;
            sizeDelta = s.sizeDelta;
        }

        Rect ParentRect { get { return m_Parent is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f); } }

        Vector2 AnchorReference
        {
            get
            {
                Rect pr = ParentRect;
                return new Vector2(pr.x + pr.width * Mathf.Lerp(anchorMin.x, anchorMax.x, pivot.x), pr.y + pr.height * Mathf.Lerp(anchorMin.y, anchorMax.y, pivot.y));
            }
        }

        public Rect rect
        {
            get
            {
                Rect pr = ParentRect;
                float w = pr.width * (anchorMax.x - anchorMin.x) + sizeDelta.x;
                float h = pr.height * (anchorMax.y - anchorMin.y) + sizeDelta.y;
                return new Rect(-pivot.x * w, -pivot.y * h, w, h);
            }
        }

        public Vector2 anchoredPosition
        {
            get
            {
                Vector2 r = AnchorReference;
                return new Vector2(localPosition.x - r.x, localPosition.y - r.y);
            }
            set
            {
                Vector2 r = AnchorReference;
                localPosition = new Vector3(value.x + r.x, value.y + r.y, localPosition.z);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Rect pr = ParentRect;
            Vector2 sd = sizeDelta;
            if (axis == Axis.Horizontal)
            {
                sd.x = size - pr.width * (anchorMax.x - anchorMin.x);
            }
            else
            {
                sd.y = size - pr.height * (anchorMax.y - anchorMin.y);
            }
            sizeDelta = sd;
        }
    }
}
