// Stand-in for Unity's engine: Mesh. Not Unity's code; only what World Builder calls.
// Vertex data, sub-mesh indices and bounds are kept for real; array getters return copies as in Unity.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum MeshTopology
    {
        Triangles = 0,
        Quads = 2,
        Lines = 3,
        LineStrip = 4,
        Points = 5,
    }

    public sealed class Mesh : Object
    {
        private Vector3[] m_Vertices = new Vector3[0];
        private Vector3[] m_Normals = new Vector3[0];
        private Vector4[] m_Tangents = new Vector4[0];
        private Vector2[] m_Uv = new Vector2[0];
        private Vector2[] m_Uv2 = new Vector2[0];
        private Color[] m_Colors = new Color[0];
        private readonly List<int[]> m_SubMeshes = new List<int[]> { new int[0] };
        private readonly List<MeshTopology> m_Topologies = new List<MeshTopology> { MeshTopology.Triangles };
        private Bounds m_Bounds;

        // The MeshFilter that made this mesh as its own instance (MeshFilter.mesh), if any.
        internal object InstanceOwner;

        public Mesh()
        {
        }

        internal Mesh(Mesh source)
        {
            name = source.name;
            m_Vertices = (Vector3[])source.m_Vertices.Clone();
            m_Normals = (Vector3[])source.m_Normals.Clone();
            m_Tangents = (Vector4[])source.m_Tangents.Clone();
            m_Uv = (Vector2[])source.m_Uv.Clone();
            m_Uv2 = (Vector2[])source.m_Uv2.Clone();
            m_Colors = (Color[])source.m_Colors.Clone();
            m_SubMeshes = new List<int[]>();
            foreach (int[] indices in source.m_SubMeshes)
            {
                m_SubMeshes.Add((int[])indices.Clone());
            }
            m_Topologies = new List<MeshTopology>(source.m_Topologies);
            m_Bounds = source.m_Bounds;
            indexFormat = source.indexFormat;
        }

        public IndexFormat indexFormat { get; set; } = IndexFormat.UInt16;
        /// <summary>
        /// Always true here, whereas in Unity a mesh whose read/write access is turned off reports
        /// false.
        /// </summary>
        public bool isReadable => true;
        public int vertexCount => m_Vertices.Length;

        public Bounds bounds
        {
            get { return m_Bounds; }
            set { m_Bounds = value; }
        }

        public Vector3[] vertices
        {
            get { return (Vector3[])m_Vertices.Clone(); }
            set
            {
                m_Vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0];
                RecalculateBounds();
            }
        }

        public Vector3[] normals
        {
            get { return (Vector3[])m_Normals.Clone(); }
            set
            {
                if (CheckChannel(value, "normals"))
                {
                    m_Normals = value != null ? (Vector3[])value.Clone() : new Vector3[0];
                }
            }
        }

        public Vector4[] tangents
        {
            get { return (Vector4[])m_Tangents.Clone(); }
            set
            {
                if (CheckChannel(value, "tangents"))
                {
                    m_Tangents = value != null ? (Vector4[])value.Clone() : new Vector4[0];
                }
            }
        }

        public Vector2[] uv
        {
            get { return (Vector2[])m_Uv.Clone(); }
            set
            {
                if (CheckChannel(value, "uv"))
                {
                    m_Uv = value != null ? (Vector2[])value.Clone() : new Vector2[0];
                }
            }
        }

        public Vector2[] uv2
        {
            get { return (Vector2[])m_Uv2.Clone(); }
            set
            {
                if (CheckChannel(value, "uv2"))
                {
                    m_Uv2 = value != null ? (Vector2[])value.Clone() : new Vector2[0];
                }
            }
        }

        public Color[] colors
        {
            get { return (Color[])m_Colors.Clone(); }
            set
            {
                if (CheckChannel(value, "colors"))
                {
                    m_Colors = value != null ? (Color[])value.Clone() : new Color[0];
                }
            }
        }

        public Color32[] colors32
        {
            get
            {
                var result = new Color32[m_Colors.Length];
                for (int i = 0; i < result.Length; i++)
                {
                    result[i] = m_Colors[i];
                }
                return result;
            }
            set
            {
                if (CheckChannel(value, "colors32"))
                {
                    m_Colors = new Color[value != null ? value.Length : 0];
                    for (int i = 0; i < m_Colors.Length; i++)
                    {
                        m_Colors[i] = value[i];
                    }
                }
            }
        }

        private bool CheckChannel(Array value, string channel)
        {
            if (value != null && value.Length != 0 && value.Length != m_Vertices.Length)
            {
                Debug.LogError("Mesh." + channel + " is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
                return false;
            }
            return true;
        }

        // All sub-meshes' triangle indices, one after another.
        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                for (int i = 0; i < m_SubMeshes.Count; i++)
                {
                    if (m_Topologies[i] == MeshTopology.Triangles)
                    {
                        all.AddRange(m_SubMeshes[i]);
                    }
                }
                return all.ToArray();
            }
            set
            {
                if (!CheckIndices(value))
                {
                    return;
                }
                m_SubMeshes.Clear();
                m_Topologies.Clear();
                m_SubMeshes.Add(value != null ? (int[])value.Clone() : new int[0]);
                m_Topologies.Add(MeshTopology.Triangles);
                RecalculateBounds();
            }
        }

        public int subMeshCount
        {
            get { return m_SubMeshes.Count; }
            set
            {
                int count = Math.Max(0, value);
                while (m_SubMeshes.Count > count)
                {
                    m_SubMeshes.RemoveAt(m_SubMeshes.Count - 1);
                    m_Topologies.RemoveAt(m_Topologies.Count - 1);
                }
                while (m_SubMeshes.Count < count)
                {
                    m_SubMeshes.Add(new int[0]);
                    m_Topologies.Add(MeshTopology.Triangles);
                }
            }
        }

        private bool CheckIndices(IList<int> indices)
        {
            if (indices == null)
            {
                return true;
            }
            foreach (int index in indices)
            {
                if (index < 0 || index >= m_Vertices.Length)
                {
                    Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices. IndexCount: " + indices.Count + ", VertexCount: " + m_Vertices.Length);
                    return false;
                }
            }
            return true;
        }

        private void CheckSubMesh(int submesh)
        {
            if (submesh < 0 || submesh >= m_SubMeshes.Count)
            {
                throw new IndexOutOfRangeException("Specified sub mesh is out of range. Must be greater or equal to 0 and less than subMeshCount.");
            }
        }

        public int[] GetIndices(int submesh)
        {
            CheckSubMesh(submesh);
            return (int[])m_SubMeshes[submesh].Clone();
        }

        public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds = true)
        {
            // Unlike Unity, which reports a sub-mesh index at or past subMeshCount as out of
            // range, this stub first grows subMeshCount to submesh + 1, padding with empty
            // triangle sub-meshes. The range check that follows can therefore fail only for a
            // negative index.
            if (submesh >= m_SubMeshes.Count)
            {
                subMeshCount = submesh + 1;
            }
            CheckSubMesh(submesh);
            if (!CheckIndices(indices))
            {
                return;
            }
            m_SubMeshes[submesh] = indices != null ? (int[])indices.Clone() : new int[0];
            m_Topologies[submesh] = topology;
            if (calculateBounds)
            {
                RecalculateBounds();
            }
        }

        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds = true)
        {
            SetIndices(triangles, MeshTopology.Triangles, submesh, calculateBounds);
        }

        public void SetTriangles(List<int> triangles, int submesh, bool calculateBounds = true)
        {
            SetIndices(triangles?.ToArray(), MeshTopology.Triangles, submesh, calculateBounds);
        }

        public void SetUVs(int channel, List<Vector2> uvs)
        {
            SetUVs(channel, uvs?.ToArray());
        }

        /// <summary>
        /// Only channels 0 and 1 are stored. Any other channel is dropped without a message, while
        /// Unity also keeps channels 2 to 7 (uv3 to uv8).
        /// </summary>
        public void SetUVs(int channel, Vector2[] uvs)
        {
            if (channel == 0)
            {
                uv = uvs;
            }
            else if (channel == 1)
            {
                uv2 = uvs;
            }
        }

        public void Clear()
        {
            Clear(true);
        }

        /// <summary>
        /// keepVertexLayout is ignored, so every channel and sub-mesh is reset either way, whereas
        /// in Unity the flag decides whether the vertex attribute layout is kept.
        /// </summary>
        public void Clear(bool keepVertexLayout)
        {
            m_Vertices = new Vector3[0];
            m_Normals = new Vector3[0];
            m_Tangents = new Vector4[0];
            m_Uv = new Vector2[0];
            m_Uv2 = new Vector2[0];
            m_Colors = new Color[0];
            m_SubMeshes.Clear();
            m_Topologies.Clear();
            m_SubMeshes.Add(new int[0]);
            m_Topologies.Add(MeshTopology.Triangles);
            m_Bounds = new Bounds();
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0)
            {
                m_Bounds = new Bounds();
                return;
            }
            Vector3 min = m_Vertices[0];
            Vector3 max = m_Vertices[0];
            for (int i = 1; i < m_Vertices.Length; i++)
            {
                min = Vector3.Min(min, m_Vertices[i]);
                max = Vector3.Max(max, m_Vertices[i]);
            }
            var bounds = new Bounds();
            bounds.SetMinMax(min, max);
            m_Bounds = bounds;
        }

        internal void ForEachTriangle(Action<int, int, int> action)
        {
            for (int s = 0; s < m_SubMeshes.Count; s++)
            {
                int[] indices = m_SubMeshes[s];
                if (m_Topologies[s] == MeshTopology.Triangles)
                {
                    for (int i = 0; i + 2 < indices.Length; i += 3)
                    {
                        action(indices[i], indices[i + 1], indices[i + 2]);
                    }
                }
                else if (m_Topologies[s] == MeshTopology.Quads)
                {
                    for (int i = 0; i + 3 < indices.Length; i += 4)
                    {
                        action(indices[i], indices[i + 1], indices[i + 2]);
                        action(indices[i], indices[i + 2], indices[i + 3]);
                    }
                }
            }
        }

        internal Vector3[] VerticesNoCopy => m_Vertices;
    }
}
