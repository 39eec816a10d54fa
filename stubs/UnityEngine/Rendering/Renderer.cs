// Stand-in for Unity's engine: MeshFilter, Renderer, MeshRenderer, SpriteRenderer, Sprite, SortingLayer, Light, Camera, RenderSettings.
// Not Unity's code; only what World Builder calls. Nothing is drawn: these keep their state; bounds are computed for real.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    internal static class WorldBounds
    {
        // World-space AABB of a local box, through the transform's full local-to-world mapping.
        public static Bounds Of(Transform transform, Bounds local)
        {
            Vector3 c = local.center;
            Vector3 e = local.extents;
            Vector3 first = transform.TransformPoint(c - e);
            var result = new Bounds(first, Vector3.zero);
            for (int i = 1; i < 8; i++)
            {
                var corner = new Vector3(
                    (i & 1) != 0 ? c.x + e.x : c.x - e.x,
                    (i & 2) != 0 ? c.y + e.y : c.y - e.y,
                    (i & 4) != 0 ? c.z + e.z : c.z - e.z);
                result.Encapsulate(transform.TransformPoint(corner));
            }
            return result;
        }
    }

    public sealed class MeshFilter : Component
    {
        private Mesh m_Mesh;

        public Mesh sharedMesh
        {
            get { return m_Mesh; }
            set { m_Mesh = value; }
        }

        // Like Unity: the first read makes this filter's own copy of the shared mesh (or a new mesh when there is none).
        public Mesh mesh
        {
            get
            {
                if (m_Mesh == null)
                {
                    m_Mesh = new Mesh { InstanceOwner = this };
                }
                else if (!ReferenceEquals(m_Mesh.InstanceOwner, this))
                {
                    var copy = new Mesh(m_Mesh) { InstanceOwner = this };
                    copy.name = m_Mesh.name + " Instance";
                    m_Mesh = copy;
                }
                return m_Mesh;
            }
            set { m_Mesh = value; }
        }
    }

    public class Renderer : Component
    {
        private Material[] m_Materials = new Material[0];

        public bool enabled { get; set; } = true;
        /// <summary>
        /// Always false, since nothing is drawn, whereas in Unity this is true while some camera
        /// renders the object.
        /// </summary>
        public bool isVisible => false;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }

        public string sortingLayerName
        {
            get { return SortingLayer.IDToName(sortingLayerID); }
            set { sortingLayerID = SortingLayer.NameToID(value); }
        }

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set
            {
                var materials = m_Materials.Length > 0 ? (Material[])m_Materials.Clone() : new Material[1];
                materials[0] = value;
                m_Materials = materials;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = value != null ? (Material[])value.Clone() : new Material[0]; }
        }

        // Like Unity: reading gives this renderer's own copies of the shared materials, made once.
        public Material material
        {
            get { return m_Materials.Length > 0 ? Instantiated()[0] : null; }
            set { sharedMaterial = value; }
        }

        public Material[] materials
        {
            get { return (Material[])Instantiated().Clone(); }
            set { sharedMaterials = value; }
        }

        private Material[] Instantiated()
        {
            Material[] result = null;
            for (int i = 0; i < m_Materials.Length; i++)
            {
                Material source = m_Materials[i];
                if (source != null && !ReferenceEquals(source.InstanceOwner, this))
                {
                    result ??= (Material[])m_Materials.Clone();
                    var copy = new Material(source) { InstanceOwner = this };
                    copy.name = source.name + " (Instance)";
                    result[i] = copy;
                }
            }
            if (result != null)
            {
                m_Materials = result;
            }
            return m_Materials;
        }

        protected virtual bool TryGetLocalBounds(out Bounds local)
        {
            local = default;
            return false;
        }

        public Bounds bounds
        {
            get
            {
                if (TryGetLocalBounds(out Bounds local))
                {
                    return WorldBounds.Of(transform, local);
                }
                return new Bounds(transform.position, Vector3.zero);
            }
        }
    }

    public class MeshRenderer : Renderer
    {
        protected override bool TryGetLocalBounds(out Bounds local)
        {
            Mesh mesh = GetComponent<MeshFilter>()?.sharedMesh;
            local = mesh != null ? mesh.bounds : default;
            return mesh != null;
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;

        protected override bool TryGetLocalBounds(out Bounds local)
        {
            local = sprite != null ? sprite.bounds : default;
            return sprite != null;
        }
    }

    public sealed class Sprite : Object
    {
        private Sprite()
        {
        }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public Bounds bounds
        {
            get
            {
                var size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0.2f);
                var center = new Vector3((rect.width * 0.5f - pivot.x) / pixelsPerUnit, (rect.height * 0.5f - pivot.y) / pixelsPerUnit, 0f);
                return new Bounds(center, size);
            }
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return Create(texture, rect, pivot, 100f);
        }

        // pivot is given normalised to the rect, as in Unity; Sprite.pivot reports it in pixels.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            if (texture == null)
            {
                Debug.LogError("Sprite.Create: texture is null");
                return null;
            }
            if (rect.x < 0 || rect.y < 0 || rect.x + rect.width > texture.width || rect.y + rect.height > texture.height)
            {
                Debug.LogError("Could not create sprite: the rect is outside the texture");
                return null;
            }
            return new Sprite
            {
                texture = texture,
                rect = rect,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                pixelsPerUnit = pixelsPerUnit > 0f ? pixelsPerUnit : 100f,
            };
        }
    }

    // Sorting layers come from the project's settings in Unity; here a name gets a stable id on first use ("Default" is 0).
    public static class SortingLayer
    {
        private static readonly List<string> s_Names = new List<string> { "Default" };

        public static int NameToID(string name)
        {
            lock (s_Names)
            {
                if (string.IsNullOrEmpty(name))
                {
                    return 0;
                }
                int index = s_Names.IndexOf(name);
                if (index < 0)
                {
                    index = s_Names.Count;
                    s_Names.Add(name);
                }
                return index;
            }
        }

        public static string IDToName(int id)
        {
            lock (s_Names)
            {
                return id >= 0 && id < s_Names.Count ? s_Names[id] : "<unknown layer>";
            }
        }
    }

    public enum LightType
    {
        Spot = 0,
        Directional = 1,
        Point = 2,
        Area = 3,
        Rectangle = 3,
        Disc = 4,
    }

    public enum LightShadows
    {
        None = 0,
        Hard = 1,
        Soft = 2,
    }

    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public float spotAngle { get; set; } = 30f;
        public float innerSpotAngle { get; set; } = 21.80208f;
        public LightShadows shadows { get; set; } = LightShadows.None;
    }

    /// <summary>
    /// Empty, so none of Unity's Camera members, such as Camera.main or fieldOfView, exist in this
    /// stub.
    /// </summary>
    public sealed class Camera : Behaviour
    {
    }

    /// <summary>
    /// Only skybox and sun are kept here, and assigning them changes nothing else, unlike Unity,
    /// where they drive how the scene is lit and drawn.
    /// </summary>
    public static class RenderSettings
    {
        public static Material skybox { get; set; }
        public static Light sun { get; set; }
    }
}
