// Stand-in for Unity's engine: Shader, Material and the UnityEngine.Rendering enums. Not Unity's code; only what World Builder calls.
// A Material keeps its property values; unset properties read the shader's declared defaults.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1,
    }

    public enum RenderQueue
    {
        Background = 1000,
        Geometry = 2000,
        Transparent = 3000,
    }

    public enum BlendMode
    {
        Zero = 0,
        One = 1,
        SrcAlpha = 5,
        OneMinusSrcAlpha = 10,
    }

    public enum IndexFormat
    {
        UInt16 = 0,
    }
}

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        private static readonly List<string> s_Names = new List<string> { null };
        private static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

        // Declared properties with their default values (float, Color or null for textures).
        internal readonly Dictionary<string, object> Defaults = new Dictionary<string, object>();
        internal string MainColorProperty = "_Color";
        internal string MainTextureProperty = "_MainTex";
        public int renderQueue { get; private set; } = (int)Rendering.RenderQueue.Geometry;

        private Shader(string shaderName)
        {
            name = shaderName;
            Declare(this, shaderName);
        }

        // Any non-empty name gives a shader (the project's shader names are all known to the engine it ships with).
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            lock (s_Shaders)
            {
                // Unity returns null for a name it doesn't know. Here an unknown name gets a new
                // shader that declares no properties, uses "_Color" and "_MainTex" as main color
                // and texture, and has the Geometry queue; later calls with the same name return
                // that same instance.
                if (!s_Shaders.TryGetValue(name, out Shader shader))
                {
                    shader = new Shader(name);
                    s_Shaders[name] = shader;
                }
                return shader;
            }
        }

        public static int PropertyToID(string name)
        {
            lock (s_Ids)
            {
                if (!s_Ids.TryGetValue(name ?? string.Empty, out int id))
                {
                    id = s_Names.Count;
                    s_Ids[name ?? string.Empty] = id;
                    s_Names.Add(name ?? string.Empty);
                }
                return id;
            }
        }

        internal static string IDToName(int id)
        {
            lock (s_Ids)
            {
                return id > 0 && id < s_Names.Count ? s_Names[id] : null;
            }
        }

        internal bool Declares(string property)
        {
            return property != null && Defaults.ContainsKey(property);
        }

        private void F(string property, float value)
        {
            Defaults[property] = value;
        }

        private void C(string property, float r, float g, float b, float a)
        {
            Defaults[property] = new Color(r, g, b, a);
        }

        private void T(params string[] properties)
        {
            foreach (string property in properties)
            {
                Defaults[property] = null;
            }
        }

        private void SurfaceOptions()
        {
            F("_Surface", 0f);
            F("_Blend", 0f);
            F("_Cull", 2f);
            F("_AlphaClip", 0f);
            F("_SrcBlend", 1f);
            F("_DstBlend", 0f);
            F("_SrcBlendAlpha", 1f);
            F("_DstBlendAlpha", 0f);
            F("_ZWrite", 1f);
            F("_AlphaToMask", 0f);
            F("_QueueOffset", 0f);
            F("_Cutoff", 0.5f);
        }

        private static void Declare(Shader s, string shaderName)
        {
            switch (shaderName)
            {
                case "Universal Render Pipeline/Lit":
                    s.MainColorProperty = "_BaseColor";
                    s.MainTextureProperty = "_BaseMap";
                    s.SurfaceOptions();
                    s.T("_BaseMap", "_MainTex", "_MetallicGlossMap", "_SpecGlossMap", "_BumpMap", "_ParallaxMap", "_OcclusionMap", "_EmissionMap", "_DetailMask", "_DetailAlbedoMap", "_DetailNormalMap");
                    s.C("_BaseColor", 1f, 1f, 1f, 1f);
                    s.C("_Color", 1f, 1f, 1f, 1f);
                    s.C("_SpecColor", 0.2f, 0.2f, 0.2f, 1f);
                    s.C("_EmissionColor", 0f, 0f, 0f, 1f);
                    s.F("_WorkflowMode", 1f);
                    s.F("_Smoothness", 0.5f);
                    s.F("_SmoothnessTextureChannel", 0f);
                    s.F("_Metallic", 0f);
                    s.F("_SpecularHighlights", 1f);
                    s.F("_EnvironmentReflections", 1f);
                    s.F("_BumpScale", 1f);
                    s.F("_Parallax", 0.005f);
                    s.F("_OcclusionStrength", 1f);
                    s.F("_DetailAlbedoMapScale", 1f);
                    s.F("_DetailNormalMapScale", 1f);
                    s.F("_ClearCoatMask", 0f);
                    s.F("_ClearCoatSmoothness", 0f);
                    s.F("_ReceiveShadows", 1f);
                    s.F("_BlendModePreserveSpecular", 1f);
                    s.F("_GlossMapScale", 0f);
                    s.F("_Glossiness", 0f);
                    s.F("_GlossyReflections", 0f);
                    break;
                case "Universal Render Pipeline/Simple Lit":
                    s.MainColorProperty = "_BaseColor";
                    s.MainTextureProperty = "_BaseMap";
                    s.SurfaceOptions();
                    s.T("_BaseMap", "_MainTex", "_SpecGlossMap", "_BumpMap", "_EmissionMap");
                    s.C("_BaseColor", 1f, 1f, 1f, 1f);
                    s.C("_Color", 1f, 1f, 1f, 1f);
                    s.C("_SpecColor", 0.5f, 0.5f, 0.5f, 0.5f);
                    s.C("_EmissionColor", 0f, 0f, 0f, 1f);
                    s.F("_Smoothness", 0.5f);
                    s.F("_SmoothnessSource", 0f);
                    s.F("_SpecularHighlights", 0f);
                    s.F("_BumpScale", 1f);
                    s.F("_ReceiveShadows", 1f);
                    s.F("_BlendModePreserveSpecular", 1f);
                    s.F("_Shininess", 0f);
                    s.F("_GlossinessSource", 0f);
                    s.F("_SpecSource", 0f);
                    break;
                case "Universal Render Pipeline/Unlit":
                    s.MainColorProperty = "_BaseColor";
                    s.MainTextureProperty = "_BaseMap";
                    s.SurfaceOptions();
                    s.T("_BaseMap", "_MainTex");
                    s.C("_BaseColor", 1f, 1f, 1f, 1f);
                    s.C("_Color", 1f, 1f, 1f, 1f);
                    s.F("_SampleGI", 0f);
                    break;
                case "Shader Graphs/glTF-pbrMetallicRoughness":
                    s.MainColorProperty = "baseColorFactor";
                    s.MainTextureProperty = "baseColorTexture";
                    s.SurfaceOptions();
                    s.T("baseColorTexture", "metallicRoughnessTexture", "normalTexture", "occlusionTexture", "emissiveTexture");
                    s.C("baseColorFactor", 1f, 1f, 1f, 1f);
                    s.C("emissiveFactor", 0f, 0f, 0f, 1f);
                    s.F("metallicFactor", 1f);
                    s.F("roughnessFactor", 1f);
                    s.F("normalTexture_scale", 1f);
                    s.F("occlusionTexture_strength", 1f);
                    s.F("alphaCutoff", 0.5f);
                    break;
                case "Standard":
                    s.T("_MainTex", "_MetallicGlossMap", "_BumpMap", "_ParallaxMap", "_OcclusionMap", "_EmissionMap", "_DetailMask", "_DetailAlbedoMap", "_DetailNormalMap");
                    s.C("_Color", 1f, 1f, 1f, 1f);
                    s.C("_EmissionColor", 0f, 0f, 0f, 1f);
                    s.F("_Cutoff", 0.5f);
                    s.F("_Glossiness", 0.5f);
                    s.F("_GlossMapScale", 1f);
                    s.F("_SmoothnessTextureChannel", 0f);
                    s.F("_Metallic", 0f);
                    s.F("_SpecularHighlights", 1f);
                    s.F("_GlossyReflections", 1f);
                    s.F("_BumpScale", 1f);
                    s.F("_Parallax", 0.02f);
                    s.F("_OcclusionStrength", 1f);
                    s.F("_DetailNormalMapScale", 1f);
                    s.F("_UVSec", 0f);
                    s.F("_Mode", 0f);
                    s.F("_SrcBlend", 1f);
                    s.F("_DstBlend", 0f);
                    s.F("_ZWrite", 1f);
                    break;
                case "Skybox/Cubemap":
                    s.renderQueue = (int)Rendering.RenderQueue.Background;
                    s.C("_Tint", 0.5f, 0.5f, 0.5f, 0.5f);
                    s.F("_Exposure", 1f);
                    s.F("_Rotation", 0f);
                    s.T("_Tex");
                    break;
                case "Skybox/Panoramic":
                    s.renderQueue = (int)Rendering.RenderQueue.Background;
                    s.C("_Tint", 0.5f, 0.5f, 0.5f, 0.5f);
                    s.F("_Exposure", 1f);
                    s.F("_Rotation", 0f);
                    s.T("_MainTex");
                    s.F("_Mapping", 1f);
                    s.F("_ImageType", 0f);
                    s.F("_MirrorOnBack", 0f);
                    s.F("_Layout", 0f);
                    break;
                case "Skybox/6 Sided":
                    s.renderQueue = (int)Rendering.RenderQueue.Background;
                    s.C("_Tint", 0.5f, 0.5f, 0.5f, 0.5f);
                    s.F("_Exposure", 1f);
                    s.F("_Rotation", 0f);
                    s.T("_FrontTex", "_BackTex", "_LeftTex", "_RightTex", "_UpTex", "_DownTex");
                    break;
                case "Sprites/Default":
                    s.renderQueue = (int)Rendering.RenderQueue.Transparent;
                    s.T("_MainTex");
                    s.C("_Color", 1f, 1f, 1f, 1f);
                    break;
            }
        }
    }

    public class Material : Object
    {
        private Shader m_Shader;
        private readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        private readonly Dictionary<int, Color> m_Colors = new Dictionary<int, Color>();
        private readonly Dictionary<int, Texture> m_Textures = new Dictionary<int, Texture>();
        private readonly Dictionary<int, Vector4> m_TextureST = new Dictionary<int, Vector4>();
        private readonly HashSet<string> m_Keywords = new HashSet<string>();
        private int m_RenderQueue = -1;

        // The renderer that made this material as its own instance (Renderer.material), if any.
        internal object InstanceOwner;

        public Material(Shader shader)
        {
            m_Shader = shader;
        }

        public Material(Material source)
        {
            m_Shader = source.m_Shader;
            name = source.name;
            m_Floats = new Dictionary<int, float>(source.m_Floats);
            m_Colors = new Dictionary<int, Color>(source.m_Colors);
            m_Textures = new Dictionary<int, Texture>(source.m_Textures);
            m_TextureST = new Dictionary<int, Vector4>(source.m_TextureST);
            m_Keywords = new HashSet<string>(source.m_Keywords);
            m_RenderQueue = source.m_RenderQueue;
        }

        public Shader shader
        {
            get { return m_Shader; }
            set { m_Shader = value; }
        }

        public int renderQueue
        {
            get { return m_RenderQueue >= 0 ? m_RenderQueue : (m_Shader != null ? m_Shader.renderQueue : (int)Rendering.RenderQueue.Geometry); }
            set { m_RenderQueue = value; }
        }

        private string MainColorName => m_Shader != null ? m_Shader.MainColorProperty : "_Color";
        private string MainTextureName => m_Shader != null ? m_Shader.MainTextureProperty : "_MainTex";

        public Color color
        {
            get { return GetColor(MainColorName); }
            set { SetColor(MainColorName, value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture(MainTextureName); }
            set { SetTexture(MainTextureName, value); }
        }

        public Vector2 mainTextureScale
        {
            get { return GetTextureScale(MainTextureName); }
            set { SetTextureScale(MainTextureName, value); }
        }

        public Vector2 mainTextureOffset
        {
            get { return GetTextureOffset(MainTextureName); }
            set { SetTextureOffset(MainTextureName, value); }
        }

        private object ShaderDefault(int id)
        {
            string property = Shader.IDToName(id);
            if (m_Shader != null && property != null && m_Shader.Defaults.TryGetValue(property, out object value))
            {
                return value;
            }
            return null;
        }

        public bool HasProperty(string name)
        {
            return HasProperty(Shader.PropertyToID(name));
        }

        public bool HasProperty(int nameID)
        {
            // A value set on this material counts even when its shader doesn't declare the
            // property, unlike Unity, where HasProperty reports only the shader's properties.
            if (m_Floats.ContainsKey(nameID) || m_Colors.ContainsKey(nameID) || m_Textures.ContainsKey(nameID))
            {
                return true;
            }
            return m_Shader != null && m_Shader.Declares(Shader.IDToName(nameID));
        }

        public void SetFloat(string name, float value)
        {
            SetFloat(Shader.PropertyToID(name), value);
        }

        public void SetFloat(int nameID, float value)
        {
            m_Floats[nameID] = value;
        }

        public float GetFloat(string name)
        {
            return GetFloat(Shader.PropertyToID(name));
        }

        public float GetFloat(int nameID)
        {
            if (m_Floats.TryGetValue(nameID, out float value))
            {
                return value;
            }
            return ShaderDefault(nameID) is float f ? f : 0f;
        }

        // Unity keeps "int" properties as floats; GetInt/GetFloat read the same value.
        public void SetInt(string name, int value)
        {
            SetFloat(name, value);
        }

        public void SetInt(int nameID, int value)
        {
            SetFloat(nameID, value);
        }

        public int GetInt(string name)
        {
            return (int)GetFloat(name);
        }

        public int GetInt(int nameID)
        {
            return (int)GetFloat(nameID);
        }

        public void SetColor(string name, Color value)
        {
            SetColor(Shader.PropertyToID(name), value);
        }

        public void SetColor(int nameID, Color value)
        {
            m_Colors[nameID] = value;
        }

        public Color GetColor(string name)
        {
            return GetColor(Shader.PropertyToID(name));
        }

        public Color GetColor(int nameID)
        {
            if (m_Colors.TryGetValue(nameID, out Color value))
            {
                return value;
            }
            return ShaderDefault(nameID) is Color c ? c : new Color(0f, 0f, 0f, 0f);
        }

        public void SetTexture(string name, Texture value)
        {
            SetTexture(Shader.PropertyToID(name), value);
        }

        public void SetTexture(int nameID, Texture value)
        {
            m_Textures[nameID] = value;
        }

        public Texture GetTexture(string name)
        {
            return GetTexture(Shader.PropertyToID(name));
        }

        public Texture GetTexture(int nameID)
        {
            return m_Textures.TryGetValue(nameID, out Texture value) ? value : null;
        }

        public void SetTextureScale(string name, Vector2 value)
        {
            int id = Shader.PropertyToID(name);
            Vector4 st = GetTextureST(id);
            m_TextureST[id] = new Vector4(value.x, value.y, st.z, st.w);
        }

        public Vector2 GetTextureScale(string name)
        {
            Vector4 st = GetTextureST(Shader.PropertyToID(name));
            return new Vector2(st.x, st.y);
        }

        public void SetTextureOffset(string name, Vector2 value)
        {
            int id = Shader.PropertyToID(name);
            Vector4 st = GetTextureST(id);
            m_TextureST[id] = new Vector4(st.x, st.y, value.x, value.y);
        }

        public Vector2 GetTextureOffset(string name)
        {
            Vector4 st = GetTextureST(Shader.PropertyToID(name));
            return new Vector2(st.z, st.w);
        }

        private Vector4 GetTextureST(int id)
        {
            return m_TextureST.TryGetValue(id, out Vector4 st) ? st : new Vector4(1f, 1f, 0f, 0f);
        }

        public void EnableKeyword(string keyword)
        {
            m_Keywords.Add(keyword);
        }

        public void DisableKeyword(string keyword)
        {
            m_Keywords.Remove(keyword);
        }
    }
}
