// Stand-in for Unity's engine: UIElements assets and panels (UIDocument, IPanel). Not Unity's code; only what World Builder calls.
using System;

namespace UnityEngine.UIElements
{
    public interface IPanel
    {
        VisualElement visualTree { get; }
        FocusController focusController { get; }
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
    }

    // rootVisualElement always exists (made on first use) and sits under a panel of its own.
    public class UIDocument : MonoBehaviour
    {
        private TemplateContainer m_Root;
        private Panel m_OwnPanel;

        public VisualElement rootVisualElement
        {
            get
            {
                if (m_Root == null)
                {
                    m_Root = new TemplateContainer(null);
                    m_Root.name = gameObject != null ? gameObject.name + "-container" : "UIDocument-container";
                    m_Root.pickingMode = PickingMode.Ignore;
                    m_Root.style.flexGrow = 1f;
                    Attach();
                }
                return m_Root;
            }
        }

        private void Attach()
        {
            if (m_OwnPanel == null)
            {
                m_OwnPanel = new Panel();
            }
            if (m_Root.parent != m_OwnPanel.visualTree)
            {
                m_OwnPanel.visualTree.Add(m_Root);
            }
        }

        private void OnDestroy()
        {
            m_Root?.RemoveFromHierarchy();
        }
    }
}
