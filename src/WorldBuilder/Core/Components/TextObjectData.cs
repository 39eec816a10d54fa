/*
 * Builds and drives a text panel on a screen object. It uses a TextMeshPro child for the text and
 * a generated frame mesh for the border, and draws the background through the inherited
 * m_MeshRenderer. Every setting lives in a JSON-serialized field, and each Change method writes
 * that field and then pushes the value to the live component. Initialize replays all fields
 * through those same methods. Awake creates the children and calls Initialize;
 * AfterDeserialization finds missing child references again and replays the fields if the object
 * is active. Text can also come from a text asset looked up by key, or from an incoming string
 * signal.
 */
using WorldBuilder.Signals;
using TMPro;
using Newtonsoft.Json;
using System;
using UnityEngine;
using WorldBuilder.AssetManagment;
using System.Linq;
using System.CodeDom;

namespace WorldBuilder.Core.Components
{
    public class TextObjectData : ScreenData
    {
        /// <summary>
        /// Stored as a string so it serializes; Initialize parses it back with Guid.Parse, so a
        /// non-empty value must be a valid Guid string.
        /// </summary>
        [JsonProperty("Text_Asset_Guid")]
        private string m_TextAssetGuid = "";

        [JsonProperty("Text_Asset_Key")]
        private string m_TextKey = "";

        /// <summary>
        /// Colors are kept as four-float RGBA arrays for JSON, and the Color properties read
        /// indices 0 to 3, so each array must hold at least four values.
        /// </summary>
        [JsonProperty("Background_Color")]
        private float[] m_BackgroundColor = new float[] { 42f / 255f, 42f / 255f, 42f / 255f, 1 };

        [JsonProperty("Background_Enable")]
        private bool m_BackgroundEnable = true;

        [JsonProperty("Text")]
        private string m_Text = "Sample Text";

        [JsonProperty("Font_Size")]
        private float m_FontSize = 1f;

        [JsonProperty("Text_Color")]
        private float[] m_TextColor = new float[] { 181f / 255f, 181f / 255f, 181f / 255f, 1 };

        [JsonProperty("Use_Text_Asset")]
        private bool m_UseTextAsset = false;

        [JsonProperty("Horizontal_Alignment")]
        private HorizontalAlignmentOptions m_HorizontalAlignment = HorizontalAlignmentOptions.Left;

        [JsonProperty("Vertical_Alignment")]
        private VerticalAlignmentOptions m_VerticalAlignment = VerticalAlignmentOptions.Top;

        [JsonProperty("Bold")]
        private bool m_Bold = false;

        [JsonProperty("Italic")]
        private bool m_Italic = false;

        [JsonProperty("Underline")]
        private bool m_Underline = false;

        [JsonProperty("Strikethrough")]
        private bool m_Strikethrough = false;

        [JsonProperty("Margin")]
        private float[] m_Margin = new float[] { 0.05f, 0.05f, 0.05f, 0.05f };

        [JsonProperty("Border_Enable")]
        private bool m_BorderEnable = false;

        [JsonProperty("Border_Color")]
        private float[] m_BorderColor = new float[] { 1f, 1f, 1f, 1f };

        [JsonProperty("Border_Width")]
        private float m_BorderWidth = 1f;

        /// <summary>
        /// Receives string signals; Initialize hooks ChangeTextFromSignal onto it so each incoming
        /// value replaces the displayed text.
        /// </summary>
        [JsonProperty("SetTextSignalConnector")]
        private SignalConnector m_SetTextSignalConnector = new SignalConnector(Signals.SignalTypes.String);

        [JsonIgnore] private TextMeshPro m_TextMeshPro;
        [JsonIgnore] private TextData m_TextData;

        [JsonIgnore] public TextData TextData => m_TextData;
        [JsonIgnore] public string TextAssetGuid => m_TextAssetGuid;

        [JsonIgnore] private MeshRenderer m_BorderMeshRenderer;
        [JsonIgnore] private MeshFilter m_BorderMeshFilter;

        [JsonIgnore] public bool BackgroundEnable => m_BackgroundEnable;
        [JsonIgnore] public string Text => m_Text;
        [JsonIgnore] public Color BackgroundColor => new Color(m_BackgroundColor[0], m_BackgroundColor[1], m_BackgroundColor[2], m_BackgroundColor[3]);
        [JsonIgnore] public bool Bold => m_Bold;
        [JsonIgnore] public bool Italic => m_Italic;
        [JsonIgnore] public bool Underline => m_Underline;
        [JsonIgnore] public bool Strikethrough => m_Strikethrough;
        [JsonIgnore] public float FontSize => m_FontSize;
        [JsonIgnore] public Color TextColor => new Color(m_TextColor[0], m_TextColor[1], m_TextColor[2], m_TextColor[3]);
        [JsonIgnore] public HorizontalAlignmentOptions HorizontalAlignment => m_HorizontalAlignment;
        [JsonIgnore] public VerticalAlignmentOptions VerticalAlignment => m_VerticalAlignment;
        [JsonIgnore] public Vector4 Margin => new Vector4(m_Margin[0], m_Margin[1], m_Margin[2], m_Margin[3]);
        [JsonIgnore] public string TextKey => m_TextKey;
        [JsonIgnore] public bool UseTextAsset => m_UseTextAsset;
        [JsonIgnore] public bool BorderEnable => m_BorderEnable;
        [JsonIgnore] public Color BorderColor => new Color(m_BorderColor[0], m_BorderColor[1], m_BorderColor[2], m_BorderColor[3]);
        [JsonIgnore] public float BorderWidth => m_BorderWidth;
        [JsonIgnore] public SignalConnector SetTextSignalConnector => m_SetTextSignalConnector;

        /// <summary>
        /// The base Awake runs first because Initialize relies on inherited state such as m_Width,
        /// m_Height and m_MeshRenderer.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            // The border child sits a tiny step along -z from the panel so its frame draws
            // slightly in front of the background.
            GameObject borderGO = new GameObject("Border");
            borderGO.transform.parent = transform;
            borderGO.transform.localPosition = new Vector3(0, 0, -0.0001f);
            borderGO.transform.localRotation = Quaternion.identity;

            m_BorderMeshRenderer = borderGO.AddComponent<MeshRenderer>();
            m_BorderMeshFilter = borderGO.AddComponent<MeshFilter>();

            // A 4x4 texture with an opaque white outer ring and four transparent centre texels;
            // point filtering keeps the edge between them hard instead of blending it.
            Texture2D borderTexture = new Texture2D(4, 4);
            borderTexture.filterMode = FilterMode.Point;
            var borderColors = new Color[]
            {
                Color.white, Color.white, Color.white, Color.white,
                Color.white, new Color(1, 1, 1, 0), new Color(1, 1, 1, 0), Color.white,
                Color.white, new Color(1, 1, 1, 0), new Color(1, 1, 1, 0), Color.white,
                Color.white, Color.white, Color.white, Color.white,
            };
            borderTexture.SetPixels(borderColors);
            borderTexture.Apply();

            // The white texture lets the _BaseColor set in ChangeBorderColor tint the frame, and
            // the transparent surface type lets the clear centre show through.
            Material borderMaterial = MaterialHelper.CreateURPSimpleLitMaterial();
            borderMaterial.SetTexture("_BaseMap", borderTexture);
            MaterialHelper.SetSurfaceType(borderMaterial, MaterialHelper.SurfaceType.Transparent);
            m_BorderMeshRenderer.sharedMaterial = borderMaterial;


            GameObject textGO = new GameObject("TextMeshPro");
            textGO.transform.parent = transform;
            textGO.transform.localPosition = Vector3.zero;
            textGO.transform.localRotation = Quaternion.identity;

            m_TextMeshPro = textGO.AddComponent<TextMeshPro>();
            // Both children must exist before this call, because Initialize reaches the border
            // mesh filter and the TextMeshPro through the Change methods.
            Initialize();
        }

        /// <summary>
        /// After loading, the non-serialized child references may be null, so they are looked up
        /// again from the existing hierarchy.
        /// </summary>
        public override void AfterDeserialization()
        {
            base.AfterDeserialization();

            if (m_TextMeshPro == null)
            {
                m_TextMeshPro = GetComponentInChildren<TextMeshPro>();
            }

            // The first MeshFilter or MeshRenderer found on a child is taken as the border, which
            // relies on the Border child coming ahead of any other child that holds one; Awake
            // creates Border before the text child.
            if (m_BorderMeshFilter == null)
            {
                var meshFilters = GetComponentsInChildren<MeshFilter>();
                foreach (var meshFilter in meshFilters)
                {
                    if (meshFilter.gameObject != this.gameObject)
                    {
                        m_BorderMeshFilter = meshFilter;
                        break;
                    }
                }
            }

            if (m_BorderMeshRenderer == null)
            {
                var meshRenderers = GetComponentsInChildren<MeshRenderer>();
                foreach (var meshRenderer in meshRenderers)
                {
                    if (meshRenderer.gameObject != this.gameObject)
                    {
                        m_BorderMeshRenderer = meshRenderer;
                        break;
                    }
                }
            }

            // Replays every stored setting only when the object is active in the hierarchy.
            if(gameObject.activeInHierarchy) Initialize();
        }

        /// <summary>
        /// Rebuilds the border for the new size and centres the text box horizontally; the pivot of
        /// the box sits at width/2, so a width of 2 puts it at x = 1.
        /// </summary>
        public override void ChangeWidth(float width, bool ignoreScreenType = false)
        {
            base.ChangeWidth(width, ignoreScreenType);

            GenerateBorderMesh(m_Width, m_Height, m_BorderWidth);

            // z = -0.01 puts the text further along -z than the border at -0.0001, so the text
            // draws in front of the frame.
            m_TextMeshPro.rectTransform.localPosition = new Vector3(width / 2, m_TextMeshPro.rectTransform.localPosition.y, -0.01f);
            m_TextMeshPro.rectTransform.sizeDelta = new Vector2(width, m_TextMeshPro.rectTransform.sizeDelta.y);
        }

        public override void ChangeHeight(float height, bool ignoreScreenType = false)
        {
            base.ChangeHeight(height, ignoreScreenType);

            GenerateBorderMesh(m_Width, m_Height, m_BorderWidth);

            m_TextMeshPro.rectTransform.localPosition = new Vector3(m_TextMeshPro.rectTransform.localPosition.x, height / 2, -0.01f);
            m_TextMeshPro.rectTransform.sizeDelta = new Vector2(m_TextMeshPro.rectTransform.sizeDelta.x, height);
        }

        /// <summary>
        /// Keeps the stored flag and the renderer state in step so the flag survives serialization.
        /// </summary>
        public void ChangeBorderVisibility(bool state)
        {
            m_BorderEnable = state;
            m_BorderMeshRenderer.enabled = state;
        }

        public void ChangeBorderColor(Color color)
        {
            m_BorderColor = new float[] { color.r, color.g, color.b, color.a };
            m_BorderMeshRenderer.material.SetColor("_BaseColor", color);
        }

        /// <summary>
        /// Border width is in hundredths of a panel unit (see GenerateBorderMesh), and the mesh is
        /// rebuilt straight away.
        /// </summary>
        public void ChangeBorderWidth(float width)
        {
            m_BorderWidth = width;
            GenerateBorderMesh(m_Width, m_Height, m_BorderWidth);
        }

        public void SetText(string text)
        {
            ChangeText(text);
        }

        /// <summary>
        /// The key is stored even when no text is applied, so Initialize can apply it later once
        /// TextData has been loaded by SetAsset.
        /// </summary>
        public void SetAssetText(string key)
        {
            m_TextKey = key;
            if (string.IsNullOrEmpty(m_TextKey) || TextData == null) return;

            ChangeText(TextData.GetText(key));
        }

        /// <summary>
        /// Takes the first entry of the loaded library; TextData must already be set by SetAsset,
        /// and Enumerable.First throws when the library is empty.
        /// </summary>
        public void SetDefaultAssetText()
        {
            string key = TextData.TextLibrary.First().Key;

            m_TextKey = key;
            m_UseTextAsset = true;
            ChangeText(TextData.GetText(key));
        }

        /// <summary>
        /// Loads the asset's string content and parses it into a new TextData; an empty or null
        /// result clears m_TextData, which makes SetAssetText skip until an asset loads.
        /// </summary>
        public void SetAsset(Guid id)
        {
            m_TextAssetGuid = id.ToString();

            string text = GetObjectFromAssetGuid<string>(m_TextAssetGuid);

            if (string.IsNullOrEmpty(text))
            {
                m_TextData = null;
                return;
            }

            m_TextData = new TextData();
            m_TextData.AssignValue(text);
        }

        /// <summary>
        /// Returns null rather than an empty list when no asset is linked.
        /// </summary>
        public override System.Collections.Generic.List<string> GetAssetReferences()
        {
            return string.IsNullOrEmpty(m_TextAssetGuid) ? null : new System.Collections.Generic.List<string> { m_TextAssetGuid };
        }

        public void SetUseAsset(bool useAsset)
        {
            m_UseTextAsset = useAsset;
        }

        /// <summary>
        /// Background visibility and colour go to the inherited m_MeshRenderer, not to a child.
        /// </summary>
        public void ChangeBackgroundVisibility(bool state)
        {
            m_BackgroundEnable = state;
            m_MeshRenderer.enabled = state;
        }

        public void ChangeBackgroundColor(Color color)
        {
            m_BackgroundColor = new float[] { color.r, color.g, color.b, color.a };
            m_MeshRenderer.material.SetColor("_BaseColor", color);
        }

        public void ChangeBackgroundTexture(Texture2D texture)
        {
        }

        /// <summary>
        /// Every text source ends here: plain text, asset text by key, and signal values.
        /// </summary>
        public void ChangeText(string text)
        {
            m_Text = text;
            m_TextMeshPro.text = text;
        }

        public void ChangeTextFontStyleBold(bool state)
        {
            m_Bold = state;
            ApplyFontStyle();
        }

        public void ChangeTextFontStyleItalic(bool state)
        {
            m_Italic = state;
            ApplyFontStyle();
        }

        public void ChangeTextFontStyleUnderline(bool state)
        {
            m_Underline = state;
            ApplyFontStyle();
        }

        public void ChangeTextFontStyleStrikethrough(bool state)
        {
            m_Strikethrough = state;
            ApplyFontStyle();
        }

        public void ChangeFontSize(float size)
        {
            m_FontSize = size;
            m_TextMeshPro.fontSize = size;
        }

        public void ChangeTextColor(Color color)
        {
            m_TextColor = new float[] { color.r, color.g, color.b, color.a };
            m_TextMeshPro.color = color;
        }

        public void ChangeAligmentHorizontal(HorizontalAlignmentOptions horizontalAlignment)
        {
            m_HorizontalAlignment = horizontalAlignment;
            m_TextMeshPro.horizontalAlignment = horizontalAlignment;
        }

        public void ChangeAligmentVertical(VerticalAlignmentOptions verticalAlignment)
        {
            m_VerticalAlignment = verticalAlignment;
            m_TextMeshPro.verticalAlignment = verticalAlignment;
        }

        public void ChangeTextMargin(Vector4 margin)
        {
            m_Margin = new float[] { margin.x, margin.y, margin.z, margin.w };
            m_TextMeshPro.margin = margin;
        }

        /// <summary>
        /// Builds a flat frame mesh: four outer corners at the panel edges and four inner corners
        /// inset by the border thickness. With borderWidth 1, width 2 and height 1, the thickness
        /// is 0.01, so the outer rectangle spans (0,0) to (2,1) and the inner one spans (0.01,0.01)
        /// to (1.99,0.99).
        /// </summary>
        private void GenerateBorderMesh(float width, float height, float borderWidth)
        {
            float borderThickness = borderWidth / 100;
            Mesh borderMesh = new Mesh();

            Vector3[] vertices = new Vector3[]
            {
                new Vector3(0,0,0),
                new Vector3(width,0,0),
                new Vector3(width,height,0),
                new Vector3(0,height,0),

                new Vector3(borderThickness,borderThickness,0),
                new Vector3(width - borderThickness,borderThickness,0),
                new Vector3(width - borderThickness, height - borderThickness,0),
                new Vector3(borderThickness, height - borderThickness, 0),
            };

            borderMesh.vertices = vertices;

            // The first eight triangles fill the ring between the outer and inner rectangles; the
            // last two cover the inner rectangle, which shows through as transparent because of
            // its UVs.
            int[] triangles = new int[]
            {
                0,5,1,
                5,0,4,
                1,5,2,
                5,6,2,
                7,2,6,
                2,7,3,
                7,0,3,
                0,7,4,
                4,6,5,
                6,4,7
            };
            borderMesh.triangles = triangles;

            // All normals point along -z, the side the border faces relative to the panel.
            Vector3[] normals = new Vector3[]
            {
                -Vector3.forward,
                -Vector3.forward,
                -Vector3.forward,
                -Vector3.forward,
                -Vector3.forward,
                -Vector3.forward,
                -Vector3.forward,
                -Vector3.forward
            };
            borderMesh.normals = normals;

            // Outer corners map to the texture corners and inner corners map to 0.25 and 0.75, so
            // the ring samples the white outer texels and the inner quad samples the transparent
            // centre texels whatever the mesh size.
            Vector2[] uvs = new Vector2[]
            {
                new Vector2(0f, 0f),
                new Vector2(1f, 0f),
                new Vector2(1f, 1f),
                new Vector2(0f, 1f),
                new Vector2(0.25f, 0.25f),
                new Vector2(0.75f, 0.25f),
                new Vector2(0.75f, 0.75f),
                new Vector2(0.25f, 0.75f)
            };
            borderMesh.uv = uvs;

            // A new Mesh is created on every call and assigned as the shared mesh.
            m_BorderMeshFilter.sharedMesh = borderMesh;
        }

        /// <summary>
        /// Replays every serialized field into the live components through the same Change methods
        /// the editor calls, so the display matches the stored state after Awake or loading.
        /// </summary>
        private void Initialize()
        {
            // Size goes first because it also builds the border mesh, which the later border
            // settings act on.
            ChangeWidth(m_Width);
            ChangeHeight(m_Height);

            ChangeBackgroundVisibility(m_BackgroundEnable);
            ChangeBackgroundColor(new Color(m_BackgroundColor[0], m_BackgroundColor[1], m_BackgroundColor[2], m_BackgroundColor[3]));
            ChangeBackgroundTexture(null);

            ChangeBorderVisibility(m_BorderEnable);
            ChangeBorderColor(new Color(m_BorderColor[0], m_BorderColor[1], m_BorderColor[2], m_BorderColor[3]));

            ChangeText(m_Text);
            ChangeTextColor(new Color(m_TextColor[0], m_TextColor[1], m_TextColor[2], m_TextColor[3]));
            ChangeFontSize(m_FontSize);
            ChangeAligmentHorizontal(m_HorizontalAlignment);
            ChangeAligmentVertical(m_VerticalAlignment);
            ChangeTextMargin(new Vector4(m_Margin[0], m_Margin[1], m_Margin[2], m_Margin[3]));

            ApplyFontStyle();

            // Runs after ChangeText(m_Text), so when asset text is in use and found it overrides
            // the stored plain text.
            if (UseTextAsset && !string.IsNullOrEmpty(m_TextAssetGuid))
            {
                SetAsset(Guid.Parse(m_TextAssetGuid));
                SetAssetText(m_TextKey);
            }

            // Removing the handler before adding it keeps exactly one subscription, even though
            // Initialize can run both from Awake and from AfterDeserialization.
            m_SetTextSignalConnector.IncomingStringActions -= ChangeTextFromSignal;
            m_SetTextSignalConnector.IncomingStringActions += ChangeTextFromSignal;
            m_SetTextSignalConnector.Setup();
        }

        private void ChangeTextFromSignal(string oldValue, string newValue)
        {
            ChangeText(newValue);
        }

        /// <summary>
        /// Rebuilds the style flags from all four booleans each time, so switching one off clears
        /// only that flag; with bold and underline set, the result is Bold | Underline.
        /// </summary>
        private void ApplyFontStyle()
        {
            FontStyles fontStyles = FontStyles.Normal;
            if (m_Bold) fontStyles |= FontStyles.Bold;
            if (m_Italic) fontStyles |= FontStyles.Italic;
            if (m_Underline) fontStyles |= FontStyles.Underline;
            if (m_Strikethrough) fontStyles |= FontStyles.Strikethrough;

            m_TextMeshPro.fontStyle = fontStyles;
        }
    }
}
