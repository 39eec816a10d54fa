// Stand-in for Unity's engine: UIElements assets and panels (VisualTreeAsset, StyleSheet, PanelSettings, UIDocument, IPanel). Not Unity's code; only what World Builder calls.
using System;

namespace UnityEngine.UIElements
{
    public enum ContextType { Player, Editor }
    public enum PanelScaleMode { ConstantPixelSize, ConstantPhysicalSize, ScaleWithScreenSize }

    public interface IPanel
    {
        VisualElement visualTree { get; }
        FocusController focusController { get; }
        ContextType contextType { get; }
        VisualElement Pick(Vector2 point);
    }

    public class FocusController
    {
        internal FocusController(IPanel panel) { this.panel = panel; }
        internal IPanel panel { get; private set; }
        public Focusable focusedElement { get; internal set; }
    }

    // A panel is the root of a tree of elements; elements added under it get AttachToPanelEvent.
    internal sealed class Panel : IPanel
    {
        public Panel()
        {
            focusController = new FocusController(this);
            visualTree = new VisualElement { name = "PanelRoot" };
            visualTree.SetPanel(this);
        }

        public VisualElement visualTree { get; private set; }
        public FocusController focusController { get; private set; }
        public ContextType contextType { get { return ContextType.Player; } }

        // No layout: returns the deepest visible, pickable element whose worldBound contains the point.
        public VisualElement Pick(Vector2 point) { return Pick(visualTree, point); }

        private static VisualElement Pick(VisualElement e, Vector2 point)
        {
            if (e.resolvedStyle.display == DisplayStyle.None)
            {
                return null;
            }
            for (int i = e.hierarchy.childCount - 1; i >= 0; i--)
            {
                VisualElement hit = Pick(e.hierarchy[i], point);
                if (hit != null)
                {
                    return hit;
                }
            }
            Rect r = e.worldBound;
            bool inside = point.x >= r.x && point.y >= r.y && point.x < r.x + r.width && point.y < r.y + r.height;
            return inside && e.pickingMode == PickingMode.Position && e.visible ? e : null;
        }
    }

    public class StyleSheet : Object
    {
        public bool importedWithErrors { get; set; }
        public bool importedWithWarnings { get; set; }
    }

    public class ThemeStyleSheet : StyleSheet
    {
    }

    // No UXML is parsed: instantiating gives an empty TemplateContainer.
    public class VisualTreeAsset : Object
    {
        public TemplateContainer Instantiate() { return CloneTree(); }
        public TemplateContainer Instantiate(string bindingPath) { TemplateContainer c = CloneTree(); c.bindingPath = bindingPath; return c; }
        public TemplateContainer CloneTree() { return new TemplateContainer(name); }
        public void CloneTree(VisualElement target) { }
        public void CloneTree(VisualElement target, out int firstElementIndex, out int elementAddedCount)
        {
            firstElementIndex = target != null ? target.childCount : 0;
            elementAddedCount = 0;
        }
    }

    public class PanelSettings : Object
    {
        private Panel m_Panel;
        internal IPanel panel { get { return m_Panel ?? (m_Panel = new Panel()); } }

        public ThemeStyleSheet themeStyleSheet { get; set; }
        public PanelScaleMode scaleMode { get; set; }
        public float scale { get; set; } = 1f;
        public float referenceDpi { get; set; } = 96f;
        public float fallbackDpi { get; set; } = 96f;
        public Vector2Int referenceResolution { get; set; } = new Vector2Int(1200, 800);
        public float match { get; set; }
        public float sortingOrder { get; set; }
        public int targetDisplay { get; set; }
        public bool clearColor { get; set; }
        public Color colorClearValue { get; set; }
    }

    // rootVisualElement always exists (made on first use) and sits under the panel of its PanelSettings (or a panel of its own).
    public class UIDocument : MonoBehaviour
    {
        private VisualTreeAsset m_VisualTreeAsset;
        private PanelSettings m_PanelSettings;
        private TemplateContainer m_Root;
        private Panel m_OwnPanel;

        public float sortingOrder { get; set; }
        public UIDocument parentUI { get; private set; }

        public VisualElement rootVisualElement
        {
            get
            {
                if (m_Root == null)
                {
                    m_Root = new TemplateContainer(m_VisualTreeAsset != null ? m_VisualTreeAsset.name : null);
                    m_Root.name = gameObject != null ? gameObject.name + "-container" : "UIDocument-container";
                    m_Root.pickingMode = PickingMode.Ignore;
                    m_Root.style.flexGrow = 1f;
                    m_VisualTreeAsset?.CloneTree(m_Root);
                    Attach();
                }
                return m_Root;
            }
        }

        public VisualTreeAsset visualTreeAsset
        {
            get { return m_VisualTreeAsset; }
            set
            {
                m_VisualTreeAsset = value;
                if (m_Root != null)
                {
                    m_Root.Clear();
                    m_VisualTreeAsset?.CloneTree(m_Root);
                }
            }
        }

        public PanelSettings panelSettings
        {
            get { return m_PanelSettings; }
            set
            {
                m_PanelSettings = value;
                if (m_Root != null)
                {
                    Attach();
                }
            }
        }

        private void Attach()
        {
            IPanel target;
            if (m_PanelSettings != null)
            {
                target = m_PanelSettings.panel;
            }
            else
            {
                if (m_OwnPanel == null)
                {
                    m_OwnPanel = new Panel();
                }
                target = m_OwnPanel;
            }
            if (m_Root.parent != target.visualTree)
            {
                target.visualTree.Add(m_Root);
            }
        }

        private void OnDestroy()
        {
            m_Root?.RemoveFromHierarchy();
        }
    }
}
