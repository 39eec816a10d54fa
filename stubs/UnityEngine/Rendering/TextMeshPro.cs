// Stand-in for the TextMesh Pro package (engine-side): TMP_Text, TextMeshPro and their enums. Not the package's code;
// only what World Builder calls. No text mesh is generated: the component keeps its settings. Enum values match TMP's
// (the project saves them as numbers).
using System;
using UnityEngine;

namespace TMPro
{
    public enum HorizontalAlignmentOptions
    {
        Left = 0x1,
        Center = 0x2,
        Right = 0x4,
        Justified = 0x8,
        Flush = 0x10,
        Geometry = 0x20,
    }

    public enum VerticalAlignmentOptions
    {
        Top = 0x100,
        Middle = 0x200,
        Bottom = 0x400,
        Baseline = 0x800,
        Geometry = 0x1000,
        Capline = 0x2000,
    }

    [Flags]
    public enum FontStyles
    {
        Normal = 0x0,
        Bold = 0x1,
        Italic = 0x2,
        Underline = 0x4,
        LowerCase = 0x8,
        UpperCase = 0x10,
        SmallCaps = 0x20,
        Strikethrough = 0x40,
        Superscript = 0x80,
        Subscript = 0x100,
        Highlight = 0x200,
    }

    public abstract class TMP_Text : MonoBehaviour
    {
        public virtual string text { get; set; } = string.Empty;
        public Color color { get; set; } = Color.white;
        public float fontSize { get; set; } = 36f;
        public float fontSizeMin { get; set; } = 18f;
        public bool enableAutoSizing { get; set; }
        public FontStyles fontStyle { get; set; } = FontStyles.Normal;
        public HorizontalAlignmentOptions horizontalAlignment { get; set; } = HorizontalAlignmentOptions.Left;
        public VerticalAlignmentOptions verticalAlignment { get; set; } = VerticalAlignmentOptions.Top;
        public Vector4 margin { get; set; }
        public RectTransform rectTransform => GetComponent<RectTransform>();
    }

    [RequireComponent(typeof(RectTransform), typeof(MeshRenderer))]
    public class TextMeshPro : TMP_Text
    {
        private int m_SortingLayerID;
        private int m_SortingOrder;

        // As TMP does, the text object gets a MeshFilter for its (here never generated) text mesh.
        private void Awake()
        {
            if (GetComponent<MeshFilter>() == null)
            {
                gameObject.AddComponent<MeshFilter>();
            }
        }

        /// <summary>
        /// With no Renderer on the object, this stub keeps the sorting layer and order in its own
        /// fields. TMP's properties read and write only its MeshRenderer.
        /// </summary>
        public int sortingLayerID
        {
            get
            {
                Renderer renderer = GetComponent<Renderer>();
                return renderer != null ? renderer.sortingLayerID : m_SortingLayerID;
            }
            set
            {
                m_SortingLayerID = value;
                Renderer renderer = GetComponent<Renderer>();
                if (renderer != null)
                {
                    renderer.sortingLayerID = value;
                }
            }
        }

        public int sortingOrder
        {
            get
            {
                Renderer renderer = GetComponent<Renderer>();
                return renderer != null ? renderer.sortingOrder : m_SortingOrder;
            }
            set
            {
                m_SortingOrder = value;
                Renderer renderer = GetComponent<Renderer>();
                if (renderer != null)
                {
                    renderer.sortingOrder = value;
                }
            }
        }
    }
}
