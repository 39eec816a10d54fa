// Stand-in for Unity's engine: glTFast (GltfImport and the GLTFast.Loading types). Not Unity's code; only what World Builder calls.
// GLB data is parsed through SharpGLTF; instantiation makes a GameObject per glTF node with Mesh/MeshFilter/MeshRenderer/Material.
// glTF is right-handed, Unity left-handed: as glTFast does, X is mirrored (positions and normals (-x, y, z), rotations (x, -y, -z, w)),
// triangle winding is flipped, and texture v is flipped (1 - v).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GLTFast.Loading;
using SharpGLTF.Schema2;
using UnityEngine;
using Material = UnityEngine.Material;
using Mesh = UnityEngine.Mesh;
using Texture2D = UnityEngine.Texture2D;

namespace GLTFast.Loading
{
    public interface IDownload : IDisposable
    {
        bool Success { get; }
        string Error { get; }
        byte[] Data { get; }
        string Text { get; }
    }

    public interface IDownloadProvider
    {
        Task<IDownload> Request(Uri url);
    }
}

namespace GLTFast
{
    public interface IDeferAgent
    {
        bool ShouldDefer();
        Task BreakPoint();
    }

    public class UninterruptedDeferAgent : IDeferAgent
    {
        public bool ShouldDefer()
        {
            return false;
        }

        public Task BreakPoint()
        {
            return Task.CompletedTask;
        }
    }

    public class GltfImport : IDisposable
    {
        sealed class PrimitiveData
        {
            public UnityEngine.Vector3[] Vertices;
            public UnityEngine.Vector3[] Normals;
            public UnityEngine.Vector2[] Uv;
            public int[] Triangles;
            public int MaterialIndex;
            public Mesh Mesh;
        }

        readonly IDownloadProvider m_DownloadProvider;
        readonly IDeferAgent m_DeferAgent;
        ModelRoot m_Root;
        List<PrimitiveData>[] m_Meshes;
        Material[] m_Materials;
        Texture2D[] m_Textures;
        Material m_DefaultMaterial;

        public GltfImport(IDownloadProvider downloadProvider = null, IDeferAgent deferAgent = null)
        {
            m_DownloadProvider = downloadProvider;
            // The download provider and the defer agent are kept but never used. Nothing is
            // fetched through the provider, and loading never yields to the agent. glTFast instead
            // fetches external buffers and images through the provider and spreads its work over
            // frames as the agent allows.
            m_DeferAgent = deferAgent ?? new UninterruptedDeferAgent();
        }

        public bool LoadingDone { get; private set; }
        public bool LoadingError { get; private set; }
        public int SceneCount => m_Root?.LogicalScenes.Count ?? 0;

        /// <summary>
        /// The uri argument is ignored, so resources referenced outside the GLB are not resolved,
        /// whereas glTFast resolves them relative to that uri.
        /// </summary>
        public Task<bool> LoadGltfBinary(byte[] bytes, Uri uri = null)
        {
            return Task.Run(() =>
            {
                try
                {
                    var settings = new ReadSettings { Validation = SharpGLTF.Validation.ValidationMode.TryFix };
                    m_Root = ModelRoot.ParseGLB(new ArraySegment<byte>(bytes), settings);
                    m_Meshes = m_Root.LogicalMeshes.Select(mesh => mesh.Primitives.Select(ReadPrimitive).Where(p => p != null).ToList()).ToArray();
                    m_Materials = new Material[m_Root.LogicalMaterials.Count];
                    m_Textures = new Texture2D[m_Root.LogicalTextures.Count];
                    LoadingDone = true;
                    return true;
                }
                catch (Exception e)
                {
                    Debug.LogError("glTF load failed: " + e.Message);
                    m_Root = null;
                    LoadingError = true;
                    LoadingDone = true;
                    return false;
                }
            });
        }

        // Runs on the calling (main) thread, since it creates engine objects; the returned task is already complete.
        public Task<bool> InstantiateSceneAsync(Transform parent, int sceneIndex = 0)
        {
            if (m_Root == null || sceneIndex < 0 || sceneIndex >= SceneCount)
            {
                return Task.FromResult(false);
            }
            Scene scene = m_Root.LogicalScenes[sceneIndex];
            List<Node> roots = scene.VisualChildren.ToList();
            Transform sceneParent = parent;
            if (roots.Count > 1)
            {
                var sceneObject = new GameObject(string.IsNullOrEmpty(scene.Name) ? "Scene" : scene.Name);
                sceneObject.transform.SetParent(parent, false);
                sceneParent = sceneObject.transform;
            }
            foreach (Node node in roots)
            {
                InstantiateNode(node, sceneParent);
            }
            return Task.FromResult(true);
        }

        /// <summary>
        /// Only drops references; the meshes, materials and textures already created are not
        /// destroyed, unlike glTFast, whose Dispose destroys the resources it loaded.
        /// </summary>
        public void Dispose()
        {
            m_Root = null;
            m_Meshes = null;
        }

        /// <summary>
        /// Only transforms, meshes and materials are created; skins, morph targets, cameras and
        /// lights, which glTFast sets up, are left out.
        /// </summary>
        void InstantiateNode(Node node, Transform parent)
        {
            var gameObject = new GameObject(string.IsNullOrEmpty(node.Name) ? "Node-" + node.LogicalIndex : node.Name);
            Transform transform = gameObject.transform;
            transform.SetParent(parent, false);
            var local = node.LocalTransform.GetDecomposed();
            transform.localPosition = new UnityEngine.Vector3(0f - local.Translation.X, local.Translation.Y, local.Translation.Z);
            transform.localRotation = new UnityEngine.Quaternion(local.Rotation.X, 0f - local.Rotation.Y, 0f - local.Rotation.Z, local.Rotation.W);
            transform.localScale = new UnityEngine.Vector3(local.Scale.X, local.Scale.Y, local.Scale.Z);

            if (node.Mesh != null)
            {
                string meshName = string.IsNullOrEmpty(node.Mesh.Name) ? "Mesh-" + node.Mesh.LogicalIndex : node.Mesh.Name;
                List<PrimitiveData> primitives = m_Meshes[node.Mesh.LogicalIndex];
                for (int i = 0; i < primitives.Count; i++)
                {
                    // The first primitive goes on the node itself, further ones on child objects.
                    GameObject target = gameObject;
                    if (i > 0)
                    {
                        target = new GameObject(meshName + "_" + i);
                        target.transform.SetParent(transform, false);
                    }
                    target.AddComponent<MeshFilter>().sharedMesh = GetMesh(primitives[i], meshName);
                    target.AddComponent<MeshRenderer>().sharedMaterial = GetMaterial(primitives[i].MaterialIndex);
                }
            }

            foreach (Node child in node.VisualChildren)
            {
                InstantiateNode(child, transform);
            }
        }

        static PrimitiveData ReadPrimitive(MeshPrimitive primitive)
        {
            Accessor positions = primitive.GetVertexAccessor("POSITION");
            bool triangles = primitive.DrawPrimitiveType == SharpGLTF.Schema2.PrimitiveType.TRIANGLES
                || primitive.DrawPrimitiveType == SharpGLTF.Schema2.PrimitiveType.TRIANGLE_STRIP
                || primitive.DrawPrimitiveType == SharpGLTF.Schema2.PrimitiveType.TRIANGLE_FAN;
            // Point and line primitives are dropped here, while glTFast imports them with point
            // and line topology.
            if (positions == null || !triangles)
            {
                return null;
            }

            var data = new PrimitiveData { MaterialIndex = primitive.Material?.LogicalIndex ?? -1 };
            data.Vertices = positions.AsVector3Array().Select(v => new UnityEngine.Vector3(0f - v.X, v.Y, v.Z)).ToArray();
            Accessor normals = primitive.GetVertexAccessor("NORMAL");
            if (normals != null)
            {
                data.Normals = normals.AsVector3Array().Select(n => new UnityEngine.Vector3(0f - n.X, n.Y, n.Z)).ToArray();
            }
            int uvSet = primitive.Material?.FindChannel("BaseColor")?.TextureCoordinate ?? 0;
            Accessor uv = primitive.GetVertexAccessor("TEXCOORD_" + uvSet) ?? primitive.GetVertexAccessor("TEXCOORD_0");
            if (uv != null)
            {
                data.Uv = uv.AsVector2Array().Select(t => new UnityEngine.Vector2(t.X, 1f - t.Y)).ToArray();
            }
            var indices = new List<int>();
            foreach (var (a, b, c) in primitive.GetTriangleIndices())
            {
                indices.Add(a);
                indices.Add(c);
                indices.Add(b);
            }
            data.Triangles = indices.ToArray();
            return data;
        }

        Mesh GetMesh(PrimitiveData data, string name)
        {
            if (data.Mesh == null)
            {
                data.Mesh = new Mesh { name = name };
                data.Mesh.vertices = data.Vertices;
                if (data.Normals != null)
                {
                    data.Mesh.normals = data.Normals;
                }
                if (data.Uv != null)
                {
                    data.Mesh.uv = data.Uv;
                }
                data.Mesh.triangles = data.Triangles;
                data.Mesh.RecalculateBounds();
            }
            return data.Mesh;
        }

        Material GetMaterial(int index)
        {
            if (index < 0)
            {
                return m_DefaultMaterial ??= new Material(Shader.Find("Shader Graphs/glTF-pbrMetallicRoughness")) { name = "glTF-Default-Material" };
            }
            if (m_Materials[index] == null)
            {
                SharpGLTF.Schema2.Material source = m_Root.LogicalMaterials[index];
                // Only the base color factor and texture are copied; the metallic, roughness,
                // normal, occlusion and emission settings that glTFast applies are left unset.
                var material = new Material(Shader.Find("Shader Graphs/glTF-pbrMetallicRoughness"));
                material.name = string.IsNullOrEmpty(source.Name) ? "Material-" + index : source.Name;
                MaterialChannel? baseColor = source.FindChannel("BaseColor");
                if (baseColor.HasValue)
                {
                    System.Numerics.Vector4 factor = baseColor.Value.Color;
                    material.color = new Color(factor.X, factor.Y, factor.Z, factor.W);
                    if (baseColor.Value.Texture != null)
                    {
                        material.mainTexture = GetTexture(baseColor.Value.Texture);
                    }
                }
                m_Materials[index] = material;
            }
            return m_Materials[index];
        }

        Texture2D GetTexture(SharpGLTF.Schema2.Texture source)
        {
            int index = source.LogicalIndex;
            if (m_Textures[index] == null)
            {
                SharpGLTF.Memory.MemoryImage image = source.PrimaryImage?.Content ?? default;
                if (!image.IsPng && !image.IsJpg)
                {
                    return null;
                }
                var texture = new Texture2D(2, 2);
                texture.name = string.IsNullOrEmpty(source.PrimaryImage.Name) ? "Texture-" + index : source.PrimaryImage.Name;
                texture.LoadImage(image.Content.ToArray());
                m_Textures[index] = texture;
            }
            return m_Textures[index];
        }
    }
}
