// Stand-in for Unity's engine: UIElements scheduler (schedule.Execute...) and queries (Q, Query). Not Unity's code; only what World Builder calls.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public struct TimerState
    {
        public long start { get; set; }
        public long now { get; set; }
        public long deltaTime { get { return now - start; } }
    }

    public interface IVisualElementScheduledItem
    {
        VisualElement element { get; }
        bool isActive { get; }
        void Resume();
        void Pause();
        void ExecuteLater(long delayMs);
        IVisualElementScheduledItem StartingIn(long delayMs);
        IVisualElementScheduledItem Every(long intervalMs);
        IVisualElementScheduledItem Until(Func<bool> stopCondition);
        IVisualElementScheduledItem ForDuration(long durationMs);
    }

    public interface IVisualElementScheduler
    {
        IVisualElementScheduledItem Execute(Action<TimerState> timerUpdateEvent);
        IVisualElementScheduledItem Execute(Action updateEvent);
    }

    internal sealed class VisualElementScheduler : IVisualElementScheduler
    {
        private readonly VisualElement m_Element;
        public VisualElementScheduler(VisualElement element) { m_Element = element; }
        public IVisualElementScheduledItem Execute(Action<TimerState> timerUpdateEvent) { return new ScheduledItem(m_Element, timerUpdateEvent); }
        public IVisualElementScheduledItem Execute(Action updateEvent) { return new ScheduledItem(m_Element, s => updateEvent?.Invoke()); }
    }

    // Items run from UIScheduler on the frame loop (game time, Time.time), whether or not the element is on a panel.
    internal sealed class ScheduledItem : IVisualElementScheduledItem
    {
        private readonly Action<TimerState> m_Action;
        private long m_Start;
        private long m_Delay;
        private long m_Interval = -1;
        private long m_Duration = -1;
        private long m_LastRun = -1;
        private Func<bool> m_Until;

        public ScheduledItem(VisualElement element, Action<TimerState> action)
        {
            this.element = element;
            m_Action = action;
            Resume();
        }

        public VisualElement element { get; private set; }
        public bool isActive { get; private set; }

        public void Resume()
        {
            m_Start = UIScheduler.NowMs;
            m_LastRun = -1;
            isActive = true;
            UIScheduler.Add(this);
        }

        public void Pause()
        {
            isActive = false;
            UIScheduler.Remove(this);
        }

        public void ExecuteLater(long delayMs)
        {
            m_Delay = delayMs;
            Resume();
        }

        public IVisualElementScheduledItem StartingIn(long delayMs) { m_Delay = delayMs; return this; }
        public IVisualElementScheduledItem Every(long intervalMs) { m_Interval = Math.Max(0, intervalMs); return this; }
        public IVisualElementScheduledItem Until(Func<bool> stopCondition) { m_Until = stopCondition; return this; }
        public IVisualElementScheduledItem ForDuration(long durationMs) { m_Duration = durationMs; return this; }

        // Returns false once the item is finished.
        internal bool Tick(long now)
        {
            if (!isActive)
            {
                return false;
            }
            if (m_Until != null && m_Until())
            {
                isActive = false;
                return false;
            }
            if (m_Duration >= 0 && now - m_Start > m_Delay + m_Duration)
            {
                isActive = false;
                return false;
            }
            if (now - m_Start < m_Delay)
            {
                return true;
            }
            if (m_LastRun >= 0 && now - m_LastRun < m_Interval)
            {
                return true;
            }
            long previous = m_LastRun >= 0 ? m_LastRun : m_Start;
            m_LastRun = now;
            m_Action?.Invoke(new TimerState { start = previous, now = now });
            if (m_Interval < 0)
            {
                isActive = false;
                return false;
            }
            return isActive;
        }
    }

    // Ticks on the frame loop: a posted action runs the due items at the next FrameLoop.Step and posts itself again while items remain.
    internal static class UIScheduler
    {
        private static readonly List<ScheduledItem> s_Items = new List<ScheduledItem>();
        private static int s_PostedAtFrame = -1;

        public static long NowMs { get { return (long)Math.Round(Time.time * 1000.0); } }

        public static void Add(ScheduledItem item)
        {
            if (!s_Items.Contains(item))
            {
                s_Items.Add(item);
            }
            EnsureTicking();
        }

        public static void Remove(ScheduledItem item) { s_Items.Remove(item); }

        private static void EnsureTicking()
        {
            if (s_PostedAtFrame == FrameLoop.FrameCount)
            {
                return;
            }
            s_PostedAtFrame = FrameLoop.FrameCount;
            FrameLoop.Post(Tick);
        }

        private static void Tick()
        {
            s_PostedAtFrame = -1;
            long now = NowMs;
            foreach (ScheduledItem item in s_Items.ToArray())
            {
                bool keep;
                try
                {
                    keep = item.Tick(now);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    keep = item.isActive;
                }
                if (!keep)
                {
                    s_Items.Remove(item);
                }
            }
            if (s_Items.Count > 0)
            {
                EnsureTicking();
            }
        }
    }

    public struct UQueryBuilder<T> where T : VisualElement
    {
        private readonly VisualElement m_Root;
        private readonly List<Func<VisualElement, bool>> m_Filters;

        public UQueryBuilder(VisualElement visualElement)
        {
            m_Root = visualElement;
            m_Filters = new List<Func<VisualElement, bool>>();
        }

        private UQueryBuilder(VisualElement root, List<Func<VisualElement, bool>> filters)
        {
            m_Root = root;
            m_Filters = filters;
        }

        private UQueryBuilder<T> With(Func<VisualElement, bool> filter)
        {
            List<Func<VisualElement, bool>> filters = new List<Func<VisualElement, bool>>(m_Filters ?? new List<Func<VisualElement, bool>>());
            filters.Add(filter);
            return new UQueryBuilder<T>(m_Root, filters);
        }

        public UQueryBuilder<T> Class(string classname) { return classname == null ? this : With(e => e.ClassListContains(classname)); }
        public UQueryBuilder<T> Name(string id) { return id == null ? this : With(e => e.name == id); }
        public UQueryBuilder<T> Where(Func<T, bool> selectorPredicate) { return With(e => e is T t && selectorPredicate(t)); }

        public UQueryBuilder<T2> OfType<T2>(string name = null, params string[] classes) where T2 : VisualElement
        {
            UQueryBuilder<T2> q = new UQueryBuilder<T2>(m_Root, new List<Func<VisualElement, bool>>(m_Filters ?? new List<Func<VisualElement, bool>>()));
            q = q.Name(name);
            if (classes != null)
            {
                foreach (string c in classes)
                {
                    q = q.Class(c);
                }
            }
            return q;
        }

        private bool Matches(VisualElement e)
        {
            if (!(e is T))
            {
                return false;
            }
            if (m_Filters != null)
            {
                foreach (Func<VisualElement, bool> f in m_Filters)
                {
                    if (!f(e))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        // Depth-first, the root element included (as Unity's queries do).
        private void Collect(VisualElement e, List<T> result, bool firstOnly)
        {
            if (Matches(e))
            {
                result.Add((T)e);
                if (firstOnly)
                {
                    return;
                }
            }
            for (int i = 0; i < e.hierarchy.childCount; i++)
            {
                Collect(e.hierarchy[i], result, firstOnly);
                if (firstOnly && result.Count > 0)
                {
                    return;
                }
            }
        }

        public List<T> ToList()
        {
            List<T> result = new List<T>();
            if (m_Root != null)
            {
                Collect(m_Root, result, false);
            }
            return result;
        }

        public void ToList(List<T> results) { results.AddRange(ToList()); }

        public T First()
        {
            List<T> result = new List<T>();
            if (m_Root != null)
            {
                Collect(m_Root, result, true);
            }
            return result.Count > 0 ? result[0] : null;
        }

        public T Last() { List<T> all = ToList(); return all.Count > 0 ? all[all.Count - 1] : null; }
        public void ForEach(Action<T> funcCall) { foreach (T e in ToList()) { funcCall(e); } }
        public List<T2> ForEach<T2>(Func<T, T2> result) { List<T2> list = new List<T2>(); foreach (T e in ToList()) { list.Add(result(e)); } return list; }
        /// <summary>
        /// Returns this builder unchanged in this stub. Unity's Build returns a separate
        /// UQueryState&lt;T&gt; that can be run again, whereas here each ToList, First, Last or
        /// ForEach call walks the tree anew from the root.
        /// </summary>
        public UQueryBuilder<T> Build() { return this; }
    }

    public static class UQueryExtensions
    {
        public static T Q<T>(this VisualElement e, string name = null, params string[] classes) where T : VisualElement { return e.Query<T>(name, classes).First(); }
        public static T Q<T>(this VisualElement e, string name, string className) where T : VisualElement { return e.Query<T>(name, className).First(); }
        public static VisualElement Q(this VisualElement e, string name = null, params string[] classes) { return e.Query<VisualElement>(name, classes).First(); }
        public static VisualElement Q(this VisualElement e, string name, string className) { return e.Query<VisualElement>(name, className).First(); }

        public static UQueryBuilder<VisualElement> Query(this VisualElement e, string name = null, params string[] classes) { return e.Query<VisualElement>(name, classes); }
        public static UQueryBuilder<VisualElement> Query(this VisualElement e, string name, string className) { return e.Query<VisualElement>(name, className); }

        public static UQueryBuilder<T> Query<T>(this VisualElement e, string name = null, params string[] classes) where T : VisualElement
        {
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }
            UQueryBuilder<T> q = new UQueryBuilder<T>(e).Name(name);
            if (classes != null)
            {
                foreach (string c in classes)
                {
                    q = q.Class(c);
                }
            }
            return q;
        }

        public static UQueryBuilder<T> Query<T>(this VisualElement e, string name, string className) where T : VisualElement
        {
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }
            return new UQueryBuilder<T>(e).Name(name).Class(className);
        }

        public static UQueryBuilder<VisualElement> Query(this VisualElement e) { return new UQueryBuilder<VisualElement>(e); }
    }
}
