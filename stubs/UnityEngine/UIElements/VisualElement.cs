// Stand-in for Unity's engine: UIElements VisualElement (tree of named elements with USS classes, style and callbacks; nothing is drawn). Not Unity's code; only what World Builder calls.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public enum PickingMode { Position, Ignore }

    public interface ITransform
    {
        Vector3 position { get; set; }
        Quaternion rotation { get; set; }
        Vector3 scale { get; set; }
    }

    public abstract class Focusable : CallbackEventHandler
    {
        protected Focusable()
        {
            focusable = true;
        }

        public virtual bool focusable { get; set; }
        public abstract FocusController focusController { get; }
    }

    public class VisualElement : Focusable, ITransform
    {
        public struct Hierarchy
        {
            private readonly VisualElement m_Owner;
            internal Hierarchy(VisualElement owner) { m_Owner = owner; }

            public VisualElement parent { get { return m_Owner.m_Parent; } }
            public int childCount { get { return m_Owner.m_Children.Count; } }
            public VisualElement this[int index] { get { return m_Owner.m_Children[index]; } }
            public void Add(VisualElement child) { Insert(childCount, child); }

            public void Insert(int index, VisualElement child)
            {
                if (child == null)
                {
                    throw new ArgumentException("Cannot insert null child");
                }
                if (child == m_Owner)
                {
                    throw new ArgumentException("Cannot insert element as its own child");
                }
                if (child.m_Parent == m_Owner)
                {
                    int current = m_Owner.m_Children.IndexOf(child);
                    m_Owner.m_Children.RemoveAt(current);
                    if (current < index)
                    {
                        index--;
                    }
                    m_Owner.m_Children.Insert(Math.Min(index, m_Owner.m_Children.Count), child);
                    return;
                }
                child.RemoveFromHierarchy();
                m_Owner.m_Children.Insert(index, child);
                child.m_Parent = m_Owner;
                if (m_Owner.m_Panel != null)
                {
                    child.SetPanel(m_Owner.m_Panel);
                }
            }

            public void Remove(VisualElement child)
            {
                if (child == null || child.m_Parent != m_Owner)
                {
                    throw new ArgumentException("This VisualElement is not my child");
                }
                RemoveAt(m_Owner.m_Children.IndexOf(child));
            }

            public void RemoveAt(int index)
            {
                VisualElement child = m_Owner.m_Children[index];
                m_Owner.m_Children.RemoveAt(index);
                child.m_Parent = null;
                if (child.m_Panel != null)
                {
                    child.SetPanel(null);
                }
            }

            public void Clear()
            {
                while (m_Owner.m_Children.Count > 0)
                {
                    RemoveAt(m_Owner.m_Children.Count - 1);
                }
            }

            public int IndexOf(VisualElement element) { return m_Owner.m_Children.IndexOf(element); }
            public VisualElement ElementAt(int index) { return this[index]; }
            public IEnumerable<VisualElement> Children() { return m_Owner.m_Children.ToArray(); }
            public void Sort(Comparison<VisualElement> comp) { m_Owner.m_Children.Sort(comp); }
        }

        /// <summary>
        /// Pointer capture here is one static map from pointer id to element, shared by every
        /// panel. Setting or releasing it sends no events. Unity keeps capture per panel and
        /// dispatches PointerCaptureEvent and PointerCaptureOutEvent when capture changes.
        /// </summary>
        private static readonly Dictionary<int, VisualElement> s_PointerCaptures = new Dictionary<int, VisualElement>();

        private readonly List<VisualElement> m_Children = new List<VisualElement>();
        private readonly List<string> m_ClassList = new List<string>();
        private readonly InlineStyle m_Style = new InlineStyle();
        internal readonly ResolvedStyle m_Resolved;
        private readonly CustomStyle m_CustomStyle;
        internal Dictionary<string, object> m_CustomStyles;
        private VisualElement m_Parent;
        private IPanel m_Panel;
        private VisualElementScheduler m_Scheduler;
        private string m_Name;

        public VisualElement()
        {
            m_Resolved = new ResolvedStyle(this);
            m_CustomStyle = new CustomStyle(this);
            focusable = false;
            enabledSelf = true;
            pickingMode = PickingMode.Position;
            m_Position = Vector3.zero;
            m_Rotation = Quaternion.identity;
            m_Scale = Vector3.one;
        }

        public string name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        public Hierarchy hierarchy { get { return new Hierarchy(this); } }
        public VisualElement parent { get { return m_Parent; } }
        public virtual VisualElement contentContainer { get { return this; } }
        public override FocusController focusController { get { return m_Panel?.focusController; } }

        public void Add(VisualElement child)
        {
            if (contentContainer == this)
            {
                hierarchy.Add(child);
            }
            else
            {
                contentContainer?.Add(child);
            }
        }

        public void Insert(int index, VisualElement element)
        {
            if (contentContainer == this)
            {
                hierarchy.Insert(index, element);
            }
            else
            {
                contentContainer?.Insert(index, element);
            }
        }

        public void Remove(VisualElement element)
        {
            if (contentContainer == this)
            {
                hierarchy.Remove(element);
            }
            else
            {
                contentContainer?.Remove(element);
            }
        }

        public void RemoveAt(int index)
        {
            if (contentContainer == this)
            {
                hierarchy.RemoveAt(index);
            }
            else
            {
                contentContainer?.RemoveAt(index);
            }
        }

        public void Clear()
        {
            if (contentContainer == this)
            {
                hierarchy.Clear();
            }
            else
            {
                contentContainer?.Clear();
            }
        }

        public void RemoveFromHierarchy()
        {
            if (m_Parent != null)
            {
                m_Parent.hierarchy.Remove(this);
            }
        }

        public int childCount { get { return contentContainer == this ? m_Children.Count : contentContainer?.childCount ?? 0; } }
        public VisualElement this[int key] { get { return contentContainer == this ? m_Children[key] : contentContainer[key]; } }
        public VisualElement ElementAt(int index) { return this[index]; }
        public int IndexOf(VisualElement element) { return contentContainer == this ? m_Children.IndexOf(element) : contentContainer?.IndexOf(element) ?? -1; }
        public IEnumerable<VisualElement> Children() { return contentContainer == this ? m_Children.ToArray() : contentContainer?.Children() ?? Array.Empty<VisualElement>(); }
        public void Sort(Comparison<VisualElement> comp) { if (contentContainer == this) { m_Children.Sort(comp); } else { contentContainer?.Sort(comp); } }

        // Unity's Contains: true if the element is this one or one of its descendants.
        public bool Contains(VisualElement child)
        {
            for (VisualElement e = child; e != null; e = e.m_Parent)
            {
                if (e == this)
                {
                    return true;
                }
            }
            return false;
        }

        public T GetFirstAncestorOfType<T>() where T : class
        {
            for (VisualElement e = m_Parent; e != null; e = e.m_Parent)
            {
                if (e is T t)
                {
                    return t;
                }
            }
            return null;
        }

        public T GetFirstOfType<T>() where T : class
        {
            return this as T ?? GetFirstAncestorOfType<T>();
        }

        // Panel attachment: AttachToPanelEvent then GeometryChangedEvent on attach, DetachFromPanelEvent on detach, for the whole subtree.
        internal void SetPanel(IPanel newPanel)
        {
            IPanel old = m_Panel;
            if (old == newPanel)
            {
                return;
            }
            if (old != null)
            {
                DetachFromPanelEvent detach = DetachFromPanelEvent.GetPooled();
                detach.originPanel = old;
                detach.destinationPanel = newPanel;
                detach.target = this;
                SendEvent(detach);
                if (old.focusController != null && old.focusController.focusedElement == this)
                {
                    old.focusController.focusedElement = null;
                }
            }
            m_Panel = newPanel;
            if (newPanel != null)
            {
                AttachToPanelEvent attach = AttachToPanelEvent.GetPooled();
                attach.originPanel = old;
                attach.destinationPanel = newPanel;
                attach.target = this;
                SendEvent(attach);
            }
            foreach (VisualElement child in m_Children.ToArray())
            {
                child.SetPanel(newPanel);
            }
            if (newPanel != null && m_Panel == newPanel)
            {
                GeometryChangedEvent geometry = GeometryChangedEvent.GetPooled(new Rect(0f, 0f, 0f, 0f), layout);
                geometry.target = this;
                SendEvent(geometry);
            }
        }

        // ---- USS classes ----
        public void AddToClassList(string className)
        {
            if (!string.IsNullOrEmpty(className) && !m_ClassList.Contains(className))
            {
                m_ClassList.Add(className);
            }
        }

        public void RemoveFromClassList(string className) { m_ClassList.Remove(className); }
        public bool ClassListContains(string cls) { return m_ClassList.Contains(cls); }

        public void EnableInClassList(string className, bool enable)
        {
            if (enable)
            {
                AddToClassList(className);
            }
            else
            {
                RemoveFromClassList(className);
            }
        }

        // ---- style ----
        public IStyle style { get { return m_Style; } }
        public IResolvedStyle resolvedStyle { get { return m_Resolved; } }
        public ICustomStyle customStyle { get { return m_CustomStyle; } }

        // Stand-in, not Unity's: sets a custom USS property (e.g. "--main-color") on this element; descendants inherit it.
        // Sends CustomStyleResolvedEvent to this element and its descendants.
        public void SetCustomStyle(string propertyName, object value)
        {
            if (m_CustomStyles == null)
            {
                m_CustomStyles = new Dictionary<string, object>();
            }
            m_CustomStyles[propertyName] = value;
            SendCustomStyleResolved();
        }

        private void SendCustomStyleResolved()
        {
            CustomStyleResolvedEvent e = CustomStyleResolvedEvent.GetPooled();
            e.target = this;
            SendEvent(e);
            foreach (VisualElement child in m_Children.ToArray())
            {
                child.SendCustomStyleResolved();
            }
        }

        internal static float ToPixels(StyleLength length, float parentSize, float fallback)
        {
            if (length.keyword != StyleKeyword.Undefined || length.value.IsAuto() || length.value.IsNone())
            {
                return fallback;
            }
            return length.value.unit == LengthUnit.Percent ? length.value.value * parentSize / 100f : length.value.value;
        }

        // No layout engine: the layout rect comes from the inline left/top/width/height (percent of the parent's layout).
        public Rect layout
        {
            get
            {
                Rect p = m_Parent != null ? m_Parent.layout : new Rect(0f, 0f, 0f, 0f);
                return new Rect(ToPixels(m_Style.left, p.width, 0f), ToPixels(m_Style.top, p.height, 0f), ToPixels(m_Style.width, p.width, 0f), ToPixels(m_Style.height, p.height, 0f));
            }
        }

        // ---- transform ----
        private Vector3 m_Position;
        private Quaternion m_Rotation;
        private Vector3 m_Scale;
        public ITransform transform { get { return this; } }
        Vector3 ITransform.position { get { return m_Position; } set { m_Position = value; } }
        Quaternion ITransform.rotation { get { return m_Rotation; } set { m_Rotation = value; } }
        Vector3 ITransform.scale { get { return m_Scale; } set { m_Scale = value; } }

        // ---- state ----
        public bool enabledSelf { get; private set; }
        /// <summary>
        /// Only stores the flag in this stub. Unity's SetEnabled also toggles the disabled
        /// pseudo-state and the disabled USS class on the element, so styles and class queries for
        /// disabled elements see no change here.
        /// </summary>
        public void SetEnabled(bool value) { enabledSelf = value; }
        public bool enabledInHierarchy { get { return enabledSelf && (m_Parent == null || m_Parent.enabledInHierarchy); } }

        public bool visible
        {
            get { return resolvedStyle.visibility == Visibility.Visible; }
            set { m_Style.visibility = value ? new StyleEnum<Visibility>(StyleKeyword.Null) : new StyleEnum<Visibility>(Visibility.Hidden); }
        }

        public PickingMode pickingMode { get; set; }
        public string tooltip { get; set; }
        public object userData { get; set; }

        // ---- scheduling ----
        public IVisualElementScheduler schedule
        {
            get
            {
                if (m_Scheduler == null)
                {
                    m_Scheduler = new VisualElementScheduler(this);
                }
                return m_Scheduler;
            }
        }

        // ---- pointer / mouse capture ----
        internal static bool HasCapture(int pointerId, VisualElement element) { return s_PointerCaptures.TryGetValue(pointerId, out VisualElement e) && e == element; }
        internal static void SetCapture(int pointerId, VisualElement element) { s_PointerCaptures[pointerId] = element; }
        internal static void ReleaseCapture(int pointerId, VisualElement element)
        {
            if (HasCapture(pointerId, element))
            {
                s_PointerCaptures.Remove(pointerId);
            }
        }

        /// <summary>
        /// Gives only the type name and the element name, for example "Button ok". Unity's ToString
        /// also appends the layout rect and the world bounds.
        /// </summary>
        public override string ToString() { return GetType().Name + " " + m_Name; }
    }

    public static class PointerCaptureHelper
    {
        public static bool HasPointerCapture(this IEventHandler handler, int pointerId) { return VisualElement.HasCapture(pointerId, handler as VisualElement); }
        public static void CapturePointer(this IEventHandler handler, int pointerId) { if (handler is VisualElement e) { VisualElement.SetCapture(pointerId, e); } }
        public static void ReleasePointer(this IEventHandler handler, int pointerId) { VisualElement.ReleaseCapture(pointerId, handler as VisualElement); }
    }

    public static class MouseCaptureController
    {
        private const int MousePointerId = 0;
        public static void ReleaseMouse(this IEventHandler handler) { VisualElement.ReleaseCapture(MousePointerId, handler as VisualElement); }
    }

    public static class VisualElementExtensions
    {
        public static void AddManipulator(this VisualElement ele, IManipulator manipulator) { if (manipulator != null) { manipulator.target = ele; } }
        public static void RemoveManipulator(this VisualElement ele, IManipulator manipulator) { if (manipulator != null && manipulator.target == ele) { manipulator.target = null; } }
    }
}
