// Stand-in for Unity's engine: Collider, BoxCollider, SphereCollider, CapsuleCollider, MeshCollider, Rigidbody and enums.
// Not Unity's code; only what World Builder calls. No simulation: bounds and ClosestPoint are computed for real from the shapes.
using System;

namespace UnityEngine
{
    public enum RigidbodyInterpolation
    {
        None = 0,
        Interpolate = 1,
    }

    public enum CollisionDetectionMode
    {
        Discrete = 0,
        Continuous = 1,
        ContinuousDynamic = 2,
    }

    /// <summary>
    /// Only None is defined, so Unity's flags for freezing position and rotation have no members
    /// here.
    /// </summary>
    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
    }

    /// <summary>
    /// Nothing is simulated here. useGravity, isKinematic and the other settings only hold their
    /// values, and linearVelocity and angularVelocity change only when assigned, while in Unity the
    /// physics step moves the body and updates them.
    /// </summary>
    public sealed class Rigidbody : Component
    {
        private Vector3 m_Velocity;

        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public bool detectCollisions { get; set; } = true;
        public RigidbodyInterpolation interpolation { get; set; } = RigidbodyInterpolation.None;
        public CollisionDetectionMode collisionDetectionMode { get; set; } = CollisionDetectionMode.Discrete;
        public RigidbodyConstraints constraints { get; set; } = RigidbodyConstraints.None;
        public Vector3 angularVelocity { get; set; }

        public Vector3 linearVelocity
        {
            get { return m_Velocity; }
            set { m_Velocity = value; }
        }
    }

    // A Behaviour here (Component in Unity) so that Awake runs: like Unity, a new collider fits itself to the object's mesh.
    public class Collider : Behaviour
    {
        public bool isTrigger { get; set; }

        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        public virtual Vector3 ClosestPoint(Vector3 position)
        {
            return position;
        }

        internal Bounds? MeshBounds()
        {
            Mesh mesh = GetComponent<MeshFilter>()?.sharedMesh;
            return mesh != null ? mesh.bounds : (Bounds?)null;
        }

        internal static float MaxAbs(Vector3 v)
        {
            return Math.Max(Math.Abs(v.x), Math.Max(Math.Abs(v.y), Math.Abs(v.z)));
        }
    }

    public sealed class BoxCollider : Collider
    {
        private Vector3 m_Center;
        private Vector3 m_Size = Vector3.one;
        private bool m_Set;

        public Vector3 center
        {
            get { return m_Center; }
            set { m_Center = value; m_Set = true; }
        }

        public Vector3 size
        {
            get { return m_Size; }
            set { m_Size = value; m_Set = true; }
        }

        private void Awake()
        {
            Bounds? mesh = MeshBounds();
            if (!m_Set && mesh.HasValue)
            {
                m_Center = mesh.Value.center;
                m_Size = mesh.Value.size;
            }
        }

        public override Bounds bounds => WorldBounds.Of(transform, new Bounds(m_Center, m_Size));

        public override Vector3 ClosestPoint(Vector3 position)
        {
            Vector3 local = transform.InverseTransformPoint(position) - m_Center;
            Vector3 half = m_Size * 0.5f;
            var clamped = new Vector3(
                Math.Max(-Math.Abs(half.x), Math.Min(Math.Abs(half.x), local.x)),
                Math.Max(-Math.Abs(half.y), Math.Min(Math.Abs(half.y), local.y)),
                Math.Max(-Math.Abs(half.z), Math.Min(Math.Abs(half.z), local.z)));
            if (clamped == local)
            {
                return position;
            }
            return transform.TransformPoint(m_Center + clamped);
        }
    }

    public sealed class SphereCollider : Collider
    {
        private Vector3 m_Center;
        private float m_Radius = 0.5f;
        private bool m_Set;

        public Vector3 center
        {
            get { return m_Center; }
            set { m_Center = value; m_Set = true; }
        }

        public float radius
        {
            get { return m_Radius; }
            set { m_Radius = value; m_Set = true; }
        }

        private void Awake()
        {
            Bounds? mesh = MeshBounds();
            if (!m_Set && mesh.HasValue)
            {
                m_Center = mesh.Value.center;
                m_Radius = MaxAbs(mesh.Value.extents);
            }
        }

        private float WorldRadius => Math.Abs(m_Radius) * MaxAbs(transform.lossyScale);

        public override Bounds bounds => new Bounds(transform.TransformPoint(m_Center), Vector3.one * (2f * WorldRadius));

        public override Vector3 ClosestPoint(Vector3 position)
        {
            Vector3 c = transform.TransformPoint(m_Center);
            Vector3 d = position - c;
            float r = WorldRadius;
            return d.sqrMagnitude <= r * r ? position : c + d.normalized * r;
        }
    }

    public sealed class CapsuleCollider : Collider
    {
        private Vector3 m_Center;
        private float m_Radius = 0.5f;
        private float m_Height = 2f;
        private int m_Direction = 1;
        private bool m_Set;

        public Vector3 center
        {
            get { return m_Center; }
            set { m_Center = value; m_Set = true; }
        }

        public float radius
        {
            get { return m_Radius; }
            set { m_Radius = value; m_Set = true; }
        }

        public float height
        {
            get { return m_Height; }
            set { m_Height = value; m_Set = true; }
        }

        // 0, 1, 2: the capsule's axis is local X, Y or Z.
        public int direction
        {
            get { return m_Direction; }
            set { m_Direction = value; m_Set = true; }
        }

        private void Awake()
        {
            Bounds? mesh = MeshBounds();
            if (!m_Set && mesh.HasValue)
            {
                Vector3 size = mesh.Value.size;
                m_Center = mesh.Value.center;
                m_Direction = size.x > size.y && size.x > size.z ? 0 : (size.z > size.y ? 2 : 1);
                m_Height = size[m_Direction];
                m_Radius = Math.Max(size[(m_Direction + 1) % 3], size[(m_Direction + 2) % 3]) * 0.5f;
            }
        }

        private Vector3 Axis
        {
            get
            {
                var axis = Vector3.zero;
                axis[Math.Max(0, Math.Min(2, m_Direction))] = 1f;
                return axis;
            }
        }

        public override Bounds bounds
        {
            get
            {
                var size = Vector3.one * (2f * m_Radius);
                size[Math.Max(0, Math.Min(2, m_Direction))] = Math.Max(m_Height, 2f * m_Radius);
                return WorldBounds.Of(transform, new Bounds(m_Center, size));
            }
        }

        public override Vector3 ClosestPoint(Vector3 position)
        {
            int dir = Math.Max(0, Math.Min(2, m_Direction));
            Vector3 scale = transform.lossyScale;
            float worldRadius = Math.Abs(m_Radius) * Math.Max(Math.Abs(scale[(dir + 1) % 3]), Math.Abs(scale[(dir + 2) % 3]));
            float halfSegment = Math.Max(0f, m_Height * 0.5f - m_Radius);
            Vector3 a = transform.TransformPoint(m_Center - Axis * halfSegment);
            Vector3 b = transform.TransformPoint(m_Center + Axis * halfSegment);
            Vector3 ab = b - a;
            float t = ab.sqrMagnitude > 0f ? Math.Max(0f, Math.Min(1f, Vector3.Dot(position - a, ab) / ab.sqrMagnitude)) : 0f;
            Vector3 onAxis = a + ab * t;
            Vector3 d = position - onAxis;
            return d.sqrMagnitude <= worldRadius * worldRadius ? position : onAxis + d.normalized * worldRadius;
        }
    }

    public sealed class MeshCollider : Collider
    {
        private Mesh m_Mesh;
        private bool m_Set;

        public bool convex { get; set; }

        public Mesh sharedMesh
        {
            get { return m_Mesh; }
            set { m_Mesh = value; m_Set = true; }
        }

        private void Awake()
        {
            if (!m_Set && m_Mesh == null)
            {
                m_Mesh = GetComponent<MeshFilter>()?.sharedMesh;
            }
        }

        public override Bounds bounds => m_Mesh != null ? WorldBounds.Of(transform, m_Mesh.bounds) : base.bounds;

        // Like Unity, only for convex mesh colliders: the point itself when inside, else the nearest point on the surface.
        public override Vector3 ClosestPoint(Vector3 position)
        {
            if (!convex)
            {
                Debug.LogWarning("Physics.ClosestPoint can only be used with a BoxCollider, SphereCollider, CapsuleCollider and a convex MeshCollider.");
                return position;
            }
            if (m_Mesh == null || m_Mesh.vertexCount == 0)
            {
                return position;
            }
            Vector3[] local = m_Mesh.VerticesNoCopy;
            var world = new Vector3[local.Length];
            Vector3 centroid = Vector3.zero;
            for (int i = 0; i < local.Length; i++)
            {
                world[i] = transform.TransformPoint(local[i]);
                centroid += world[i];
            }
            centroid /= world.Length;

            bool inside = true;
            bool anyTriangle = false;
            Vector3 best = position;
            float bestDistance = float.PositiveInfinity;
            m_Mesh.ForEachTriangle((ia, ib, ic) =>
            {
                Vector3 a = world[ia];
                Vector3 b = world[ib];
                Vector3 c = world[ic];
                anyTriangle = true;
                Vector3 n = Vector3.Cross(b - a, c - a);
                if (n.sqrMagnitude > 0f)
                {
                    // Face normals are turned away from the centroid, which holds for a convex shape whatever the winding.
                    if (Vector3.Dot(centroid - a, n) > 0f)
                    {
                        n = -n;
                    }
                    if (Vector3.Dot(position - a, n.normalized) > 1e-6f)
                    {
                        inside = false;
                    }
                }
                Vector3 p = ClosestOnTriangle(position, a, b, c);
                float distance = (p - position).sqrMagnitude;
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    best = p;
                }
            });
            return anyTriangle && !inside ? best : position;
        }

        private static Vector3 ClosestOnTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
        {
            Vector3 ab = b - a;
            Vector3 ac = c - a;
            Vector3 ap = p - a;
            float d1 = Vector3.Dot(ab, ap);
            float d2 = Vector3.Dot(ac, ap);
            if (d1 <= 0f && d2 <= 0f)
            {
                return a;
            }
            Vector3 bp = p - b;
            float d3 = Vector3.Dot(ab, bp);
            float d4 = Vector3.Dot(ac, bp);
            if (d3 >= 0f && d4 <= d3)
            {
                return b;
            }
            float vc = d1 * d4 - d3 * d2;
            if (vc <= 0f && d1 >= 0f && d3 <= 0f)
            {
                return a + ab * (d1 / (d1 - d3));
            }
            Vector3 cp = p - c;
            float d5 = Vector3.Dot(ab, cp);
            float d6 = Vector3.Dot(ac, cp);
            if (d6 >= 0f && d5 <= d6)
            {
                return c;
            }
            float vb = d5 * d2 - d1 * d6;
            if (vb <= 0f && d2 >= 0f && d6 <= 0f)
            {
                return a + ac * (d2 / (d2 - d6));
            }
            float va = d3 * d6 - d5 * d4;
            if (va <= 0f && (d4 - d3) >= 0f && (d5 - d6) >= 0f)
            {
                return b + (c - b) * ((d4 - d3) / ((d4 - d3) + (d5 - d6)));
            }
            float denom = 1f / (va + vb + vc);
            return a + ab * (vb * denom) + ac * (vc * denom);
        }
    }
}
