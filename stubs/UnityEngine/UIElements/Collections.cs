// Stand-in for Unity's engine: UIElements ScrollView, ListView and TreeView (rows made with makeItem/bindItem, selection, expansion; nothing is drawn). Not Unity's code; only what World Builder calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UIElements
{
    public enum ScrollViewMode { Vertical, Horizontal, VerticalAndHorizontal }
    public enum SelectionType { None, Single, Multiple }

    public class ScrollView : VisualElement
    {
        private readonly VisualElement m_Content;

        public ScrollView() : this(ScrollViewMode.Vertical) { }

        public ScrollView(ScrollViewMode scrollViewMode)
        {
            AddToClassList("unity-scroll-view");
            contentViewport = new VisualElement { name = "unity-content-viewport" };
            contentViewport.AddToClassList("unity-scroll-view__content-viewport");
            m_Content = new VisualElement { name = "unity-content-container" };
            m_Content.AddToClassList("unity-scroll-view__content-container");
            // Only the viewport and its content container are built here; Unity's ScrollView also
            // adds a horizontal and a vertical Scroller to its hierarchy, so the children under
            // hierarchy differ from Unity's.
            hierarchy.Add(contentViewport);
            contentViewport.hierarchy.Add(m_Content);
            mode = scrollViewMode;
        }

        /// <summary>
        /// The mode is only stored here and changes nothing; in Unity, setting it also switches the
        /// view's scroller visibility and its mode classes.
        /// </summary>
        public ScrollViewMode mode { get; set; }
        public VisualElement contentViewport { get; private set; }
        public override VisualElement contentContainer { get { return m_Content; } }
    }

    // Rows are made for every item (no virtualization): makeItem (default: a Label), then bindItem(row, index).
    // A ClickEvent on a row selects it; a ClickEvent with clickCount 2 also raises itemsChosen.
    public abstract class BaseVerticalCollectionView : BindableElement
    {
        private const string ItemClass = "unity-collection-view__item";
        private const string SelectedClass = "unity-collection-view__item--selected";

        private IList m_ItemsSource;
        private Func<VisualElement> m_MakeItem;
        private Action<VisualElement, int> m_BindItem;
        private readonly List<int> m_Selection = new List<int>();
        private readonly List<VisualElement> m_Rows = new List<VisualElement>();
        internal readonly ScrollView m_ScrollView;

        protected BaseVerticalCollectionView()
        {
            AddToClassList("unity-collection-view");
            focusable = true;
            m_ScrollView = new ScrollView();
            hierarchy.Add(m_ScrollView);
        }

        public event Action<IEnumerable<object>> selectionChanged;
        public event Action<IEnumerable<int>> selectedIndicesChanged;
        public event Action<IEnumerable<object>> itemsChosen;

        public IList itemsSource { get { return m_ItemsSource; } set { m_ItemsSource = value; RefreshItems(); } }
        public Func<VisualElement> makeItem { get { return m_MakeItem; } set { m_MakeItem = value; Rebuild(); } }
        public Action<VisualElement, int> bindItem { get { return m_BindItem; } set { m_BindItem = value; RefreshItems(); } }
        public Action<VisualElement, int> unbindItem { get; set; }
        public Action<VisualElement> destroyItem { get; set; }
        public float fixedItemHeight { get; set; } = 22f;
        public SelectionType selectionType { get; set; } = SelectionType.Single;

        internal virtual int ItemCount { get { return m_ItemsSource?.Count ?? 0; } }
        internal virtual object ItemAt(int index) { return m_ItemsSource[index]; }

        public IEnumerable<int> selectedIndices { get { return m_Selection.ToArray(); } }
        public IEnumerable<object> selectedItems { get { return m_Selection.Select(i => ItemAt(i)).ToArray(); } }

        public void SetSelection(int index)
        {
            if (index < 0)
            {
                ClearSelection();
            }
            else
            {
                SetSelection(new[] { index });
            }
        }

        public void SetSelection(IEnumerable<int> indices) { SetSelectionInternal(indices, true); }
        public void SetSelectionWithoutNotify(IEnumerable<int> indices) { SetSelectionInternal(indices, false); }
        public void ClearSelection() { SetSelectionInternal(Array.Empty<int>(), true); }

        public void AddToSelection(int index)
        {
            if (selectionType == SelectionType.Multiple)
            {
                SetSelection(m_Selection.Concat(new[] { index }));
            }
            else
            {
                SetSelection(index);
            }
        }

        public void RemoveFromSelection(int index) { SetSelection(m_Selection.Where(i => i != index).ToArray()); }

        internal void SetSelectionInternal(IEnumerable<int> indices, bool notify)
        {
            if (selectionType == SelectionType.None)
            {
                return;
            }
            List<int> next = new List<int>();
            foreach (int i in indices ?? Array.Empty<int>())
            {
                if (i >= 0 && i < ItemCount && !next.Contains(i))
                {
                    next.Add(i);
                }
            }
            if (selectionType == SelectionType.Single && next.Count > 1)
            {
                next.RemoveRange(0, next.Count - 1);
            }
            if (next.SequenceEqual(m_Selection))
            {
                return;
            }
            m_Selection.Clear();
            m_Selection.AddRange(next);
            UpdateRowClasses();
            if (notify)
            {
                selectedIndicesChanged?.Invoke(selectedIndices);
                selectionChanged?.Invoke(selectedItems);
            }
        }

        public void RefreshItems() { Rebuild(); }

        public void Rebuild()
        {
            for (int i = 0; i < m_Rows.Count; i++)
            {
                unbindItem?.Invoke(m_Rows[i], i);
                destroyItem?.Invoke(m_Rows[i]);
            }
            m_Rows.Clear();
            m_ScrollView.Clear();
            int count = ItemCount;
            m_Selection.RemoveAll(i => i >= count);
            for (int i = 0; i < count; i++)
            {
                VisualElement row = m_MakeItem != null ? m_MakeItem() : new Label();
                if (row == null)
                {
                    continue;
                }
                row.AddToClassList(ItemClass);
                int index = i;
                row.RegisterCallback<ClickEvent>(e => OnRowClicked(index, e));
                m_Rows.Add(row);
                m_ScrollView.Add(row);
                Bind(row, i);
            }
            UpdateRowClasses();
        }

        private void Bind(VisualElement row, int index)
        {
            if (m_BindItem != null)
            {
                m_BindItem(row, index);
            }
            else if (m_MakeItem == null && row is Label label)
            {
                label.text = ItemAt(index)?.ToString() ?? "null";
            }
        }

        private void OnRowClicked(int index, ClickEvent e)
        {
            // Only the action key is handled for multi-selection here; Unity also lets a
            // shift-click in Multiple mode extend the selection as a range from the last selected
            // row.
            if (selectionType == SelectionType.Multiple && e.actionKey)
            {
                if (m_Selection.Contains(index))
                {
                    RemoveFromSelection(index);
                }
                else
                {
                    AddToSelection(index);
                }
            }
            else
            {
                SetSelection(index);
            }
            if (e.clickCount == 2)
            {
                itemsChosen?.Invoke(new[] { ItemAt(index) });
            }
        }

        private void UpdateRowClasses()
        {
            for (int i = 0; i < m_Rows.Count; i++)
            {
                m_Rows[i].EnableInClassList(SelectedClass, m_Selection.Contains(i));
            }
        }
    }

    public class ListView : BaseVerticalCollectionView
    {
        public ListView() { AddToClassList("unity-list-view"); }

        public ListView(IList itemsSource, float itemHeight = -1f, Func<VisualElement> makeItem = null, Action<VisualElement, int> bindItem = null) : this()
        {
            if (itemHeight > 0f)
            {
                fixedItemHeight = itemHeight;
            }
            this.makeItem = makeItem;
            this.bindItem = bindItem;
            this.itemsSource = itemsSource;
        }
    }

    public readonly struct TreeViewItemData<T>
    {
        private readonly List<TreeViewItemData<T>> m_Children;

        public TreeViewItemData(int id, T data, List<TreeViewItemData<T>> children = null)
        {
            this.id = id;
            this.data = data;
            m_Children = children ?? new List<TreeViewItemData<T>>();
        }

        public int id { get; }
        public T data { get; }
        public IEnumerable<TreeViewItemData<T>> children { get { return m_Children ?? new List<TreeViewItemData<T>>(); } }
    }

    // Rows are the visible items: the root items, and the children of expanded items (depth first).
    public class TreeView : BaseVerticalCollectionView
    {
        private sealed class Node
        {
            public int Id;
            public object Data;
            public Node Parent;
            public readonly List<Node> Children = new List<Node>();
            public bool Expanded;
        }

        private readonly List<Node> m_Roots = new List<Node>();
        private readonly Dictionary<int, Node> m_ById = new Dictionary<int, Node>();
        private readonly List<Node> m_Visible = new List<Node>();

        public TreeView() { AddToClassList("unity-tree-view"); }

        public TreeView(Func<VisualElement> makeItem, Action<VisualElement, int> bindItem) : this()
        {
            this.makeItem = makeItem;
            this.bindItem = bindItem;
        }

        public bool autoExpand { get; set; }

        internal override int ItemCount { get { return m_Visible.Count; } }
        internal override object ItemAt(int index) { return m_Visible[index].Data; }

        public void SetRootItems<T>(IList<TreeViewItemData<T>> rootItems)
        {
            m_Roots.Clear();
            m_ById.Clear();
            if (rootItems != null)
            {
                foreach (TreeViewItemData<T> item in rootItems)
                {
                    m_Roots.Add(MakeNode(item, null));
                }
            }
            SetSelectionWithoutNotify(Array.Empty<int>());
            RefreshVisible();
        }

        private Node MakeNode<T>(TreeViewItemData<T> item, Node parent)
        {
            // Expanded starts from autoExpand and changes afterwards only when IndicesForIds
            // reveals a node's parents; Unity's tree rows also carry a toggle that expands and
            // collapses items.
            Node node = new Node { Id = item.id, Data = item.data, Parent = parent, Expanded = autoExpand };
            m_ById[item.id] = node;
            foreach (TreeViewItemData<T> child in item.children)
            {
                node.Children.Add(MakeNode(child, node));
            }
            return node;
        }

        private void RefreshVisible()
        {
            int[] selectedIds = selectedIndices.Where(i => i < m_Visible.Count).Select(i => m_Visible[i].Id).ToArray();
            m_Visible.Clear();
            foreach (Node root in m_Roots)
            {
                AddVisible(root);
            }
            Rebuild();
            SetSelectionWithoutNotify(selectedIds.Select(GetIndexForId).Where(i => i >= 0).ToArray());
        }

        private void AddVisible(Node node)
        {
            m_Visible.Add(node);
            if (node.Expanded)
            {
                foreach (Node child in node.Children)
                {
                    AddVisible(child);
                }
            }
        }

        public T GetItemDataForIndex<T>(int index) { return (T)m_Visible[index].Data; }
        public T GetItemDataForId<T>(int id) { return (T)m_ById[id].Data; }
        public int GetIndexForId(int id) { return m_Visible.FindIndex(n => n.Id == id); }

        public void SetSelectionById(int id) { SetSelectionById(new[] { id }); }
        public void SetSelectionById(IEnumerable<int> ids) { SetSelection(IndicesForIds(ids, true)); }

        // Selecting an id expands its parents so that it has a row.
        private int[] IndicesForIds(IEnumerable<int> ids, bool reveal)
        {
            bool changed = false;
            foreach (int id in ids ?? Array.Empty<int>())
            {
                if (reveal && m_ById.TryGetValue(id, out Node node))
                {
                    for (Node p = node.Parent; p != null; p = p.Parent)
                    {
                        if (!p.Expanded)
                        {
                            p.Expanded = true;
                            changed = true;
                        }
                    }
                }
            }
            if (changed)
            {
                RefreshVisible();
            }
            return (ids ?? Array.Empty<int>()).Select(GetIndexForId).Where(i => i >= 0).ToArray();
        }
    }
}
