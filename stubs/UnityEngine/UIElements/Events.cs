// Stand-in for Unity's engine: UIElements events, callbacks and their dispatch (trickle-down, target, bubble-up). Not Unity's code; only what World Builder calls.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public delegate void EventCallback<in TEventType>(TEventType evt);
    public delegate void EventCallback<in TEventType, in TCallbackArgs>(TEventType evt, TCallbackArgs userArgs);

    public enum TrickleDown { NoTrickleDown, TrickleDown }
    public enum PropagationPhase { None, TrickleDown, AtTarget, DefaultActionAtTarget, BubbleUp, DefaultAction }
    public enum MouseButton { LeftMouse = 0, RightMouse = 1, MiddleMouse = 2 }

    public interface IEventHandler
    {
        void SendEvent(EventBase e);
        void HandleEvent(EventBase evt);
        bool HasTrickleDownHandlers();
        bool HasBubbleUpHandlers();
    }

    public abstract class EventBase : IDisposable
    {
        private static long s_NextTypeId;
        internal static long RegisterTypeId() { return ++s_NextTypeId; }

        protected EventBase()
        {
            // The stamp here is wall-clock milliseconds taken from DateTime.UtcNow; Unity stamps
            // events with the time elapsed since startup, so the two scales do not match.
            timestamp = DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond;
            bubbles = true;
            tricklesDown = true;
        }

        public abstract long eventTypeId { get; }
        public long timestamp { get; private set; }
        public IEventHandler target { get; set; }
        public IEventHandler currentTarget { get; internal set; }
        public PropagationPhase propagationPhase { get; internal set; }
        public bool bubbles { get; protected set; }
        public bool tricklesDown { get; protected set; }
        public bool isPropagationStopped { get; private set; }
        public bool isImmediatePropagationStopped { get; private set; }
        public bool dispatch { get; internal set; }
        // Stand-in: pointer, mouse and click events are not delivered to disabled elements.
        internal virtual bool skipDisabledElements { get { return false; } }

        public void StopPropagation() { isPropagationStopped = true; }
        public void StopImmediatePropagation() { isPropagationStopped = true; isImmediatePropagationStopped = true; }
        public virtual void Dispose() { }
    }

    public abstract class EventBase<T> : EventBase where T : EventBase<T>, new()
    {
        private static readonly long s_TypeId = RegisterTypeId();
        public override long eventTypeId { get { return s_TypeId; } }
        /// <summary>
        /// A new instance is made on every call, and Dispose does nothing, so nothing is reused;
        /// Unity takes events from a pool here and returns them to it on Dispose.
        /// </summary>
        public static T GetPooled() { return new T(); }
    }

    public interface IChangeEvent { }

    public class ChangeEvent<T> : EventBase<ChangeEvent<T>>, IChangeEvent
    {
        public T previousValue { get; protected set; }
        public T newValue { get; protected set; }
        public static ChangeEvent<T> GetPooled(T previousValue, T newValue)
        {
            ChangeEvent<T> e = GetPooled();
            e.previousValue = previousValue;
            e.newValue = newValue;
            return e;
        }
    }

    // Stand-in: the event data has public setters so callers can fill the events they send.
    public interface IPointerEvent
    {
        int pointerId { get; }
        string pointerType { get; }
        bool isPrimary { get; }
        int button { get; }
        int pressedButtons { get; }
        Vector3 position { get; }
        Vector3 localPosition { get; }
        Vector3 deltaPosition { get; }
        float deltaTime { get; }
        int clickCount { get; }
        float pressure { get; }
        EventModifiers modifiers { get; }
        bool shiftKey { get; }
        bool ctrlKey { get; }
        bool commandKey { get; }
        bool altKey { get; }
        bool actionKey { get; }
    }

    public abstract class PointerEventBase<T> : EventBase<T>, IPointerEvent where T : PointerEventBase<T>, new()
    {
        internal override bool skipDisabledElements { get { return true; } }
        public int pointerId { get; set; }
        /// <summary>
        /// With these defaults, a bare SendEvent(new ClickEvent()) counts as a single click from a
        /// primary mouse pointer; in Unity, a freshly pooled pointer event starts with a click
        /// count of zero and no pointer type.
        /// </summary>
        public string pointerType { get; set; } = "mouse";
        public bool isPrimary { get; set; } = true;
        public int button { get; set; }
        public int pressedButtons { get; set; }
        public Vector3 position { get; set; }
        public Vector3 localPosition { get; set; }
        public Vector3 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int clickCount { get; set; } = 1;
        public float pressure { get; set; }
        public EventModifiers modifiers { get; set; }
        public bool shiftKey { get { return (modifiers & EventModifiers.Shift) != 0; } }
        public bool ctrlKey { get { return (modifiers & EventModifiers.Control) != 0; } }
        public bool commandKey { get { return (modifiers & EventModifiers.Command) != 0; } }
        public bool altKey { get { return (modifiers & EventModifiers.Alt) != 0; } }
        /// <summary>
        /// Control and Command both count as the action key on every platform here; Unity uses
        /// commandKey on macOS and ctrlKey elsewhere.
        /// </summary>
        public bool actionKey { get { return ctrlKey || commandKey; } }

        public static T GetPooled(IPointerEvent source)
        {
            T e = GetPooled();
            if (source != null)
            {
                e.pointerId = source.pointerId;
                e.pointerType = source.pointerType;
                e.isPrimary = source.isPrimary;
                e.button = source.button;
                e.pressedButtons = source.pressedButtons;
                e.position = source.position;
                e.localPosition = source.localPosition;
                e.deltaPosition = source.deltaPosition;
                e.deltaTime = source.deltaTime;
                e.clickCount = source.clickCount;
                e.pressure = source.pressure;
                e.modifiers = source.modifiers;
            }
            return e;
        }
    }

    public class PointerDownEvent : PointerEventBase<PointerDownEvent> { }
    public class PointerUpEvent : PointerEventBase<PointerUpEvent> { }
    public class PointerMoveEvent : PointerEventBase<PointerMoveEvent> { }
    public class ClickEvent : PointerEventBase<ClickEvent> { }

    public interface IMouseEvent
    {
        EventModifiers modifiers { get; }
        Vector2 mousePosition { get; }
        Vector2 localMousePosition { get; }
        Vector2 mouseDelta { get; }
        int clickCount { get; }
        int button { get; }
        int pressedButtons { get; }
        bool shiftKey { get; }
        bool ctrlKey { get; }
        bool commandKey { get; }
        bool altKey { get; }
        bool actionKey { get; }
    }

    public abstract class MouseEventBase<T> : EventBase<T>, IMouseEvent where T : MouseEventBase<T>, new()
    {
        internal override bool skipDisabledElements { get { return true; } }
        public EventModifiers modifiers { get; set; }
        public Vector2 mousePosition { get; set; }
        public Vector2 localMousePosition { get; set; }
        public Vector2 mouseDelta { get; set; }
        public int clickCount { get; set; } = 1;
        public int button { get; set; }
        public int pressedButtons { get; set; }
        public bool shiftKey { get { return (modifiers & EventModifiers.Shift) != 0; } }
        public bool ctrlKey { get { return (modifiers & EventModifiers.Control) != 0; } }
        public bool commandKey { get { return (modifiers & EventModifiers.Command) != 0; } }
        public bool altKey { get { return (modifiers & EventModifiers.Alt) != 0; } }
        /// <summary>
        /// As in PointerEventBase, Control or Command counts on every platform here, while Unity
        /// picks one of them by platform.
        /// </summary>
        public bool actionKey { get { return ctrlKey || commandKey; } }
    }

    public class MouseUpEvent : MouseEventBase<MouseUpEvent> { }
    public class ContextClickEvent : MouseEventBase<ContextClickEvent> { }

    public abstract class PanelChangedEventBase<T> : EventBase<T> where T : PanelChangedEventBase<T>, new()
    {
        protected PanelChangedEventBase() { bubbles = false; tricklesDown = false; }
        public IPanel originPanel { get; set; }
        public IPanel destinationPanel { get; set; }
    }

    public class AttachToPanelEvent : PanelChangedEventBase<AttachToPanelEvent> { }
    public class DetachFromPanelEvent : PanelChangedEventBase<DetachFromPanelEvent> { }

    public class GeometryChangedEvent : EventBase<GeometryChangedEvent>
    {
        public GeometryChangedEvent() { bubbles = false; tricklesDown = false; }
        public Rect oldRect { get; set; }
        public Rect newRect { get; set; }
        public static GeometryChangedEvent GetPooled(Rect oldRect, Rect newRect)
        {
            GeometryChangedEvent e = GetPooled();
            e.oldRect = oldRect;
            e.newRect = newRect;
            return e;
        }
    }

    public class CustomStyleResolvedEvent : EventBase<CustomStyleResolvedEvent>
    {
        public CustomStyleResolvedEvent() { bubbles = false; tricklesDown = false; }
        public ICustomStyle customStyle { get { return (target as VisualElement)?.customStyle; } }
    }

    public interface INotifyValueChanged<T>
    {
        T value { get; set; }
        void SetValueWithoutNotify(T newValue);
    }

    public static class INotifyValueChangedExtensions
    {
        public static bool RegisterValueChangedCallback<T>(this INotifyValueChanged<T> control, EventCallback<ChangeEvent<T>> callback)
        {
            if (control is CallbackEventHandler handler)
            {
                handler.RegisterCallback(callback);
                return true;
            }
            return false;
        }

        public static bool UnregisterValueChangedCallback<T>(this INotifyValueChanged<T> control, EventCallback<ChangeEvent<T>> callback)
        {
            if (control is CallbackEventHandler handler)
            {
                handler.UnregisterCallback(callback);
                return true;
            }
            return false;
        }
    }

    public abstract class CallbackEventHandler : IEventHandler
    {
        private sealed class Entry
        {
            public Type EventType;
            public Delegate Callback;
            public object UserArgs;
            public TrickleDown Phase;
            public Action<EventBase> Invoke;
        }

        private List<Entry> m_Callbacks;

        public void RegisterCallback<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown) where TEventType : EventBase<TEventType>, new()
        {
            if (callback == null)
            {
                throw new ArgumentException("callback parameter is null");
            }
            if (Find(typeof(TEventType), callback, useTrickleDown) >= 0)
            {
                return;
            }
            Add(new Entry { EventType = typeof(TEventType), Callback = callback, Phase = useTrickleDown, Invoke = e => callback((TEventType)e) });
        }

        public void RegisterCallback<TEventType, TUserArgsType>(EventCallback<TEventType, TUserArgsType> callback, TUserArgsType userArgs, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown) where TEventType : EventBase<TEventType>, new()
        {
            if (callback == null)
            {
                throw new ArgumentException("callback parameter is null");
            }
            int index = Find(typeof(TEventType), callback, useTrickleDown);
            if (index >= 0)
            {
                m_Callbacks.RemoveAt(index);
            }
            Add(new Entry { EventType = typeof(TEventType), Callback = callback, UserArgs = userArgs, Phase = useTrickleDown, Invoke = e => callback((TEventType)e, userArgs) });
        }

        public void UnregisterCallback<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown) where TEventType : EventBase<TEventType>, new()
        {
            int index = Find(typeof(TEventType), callback, useTrickleDown);
            if (index >= 0)
            {
                m_Callbacks.RemoveAt(index);
            }
        }

        public void UnregisterCallback<TEventType, TUserArgsType>(EventCallback<TEventType, TUserArgsType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown) where TEventType : EventBase<TEventType>, new()
        {
            int index = Find(typeof(TEventType), callback, useTrickleDown);
            if (index >= 0)
            {
                m_Callbacks.RemoveAt(index);
            }
        }

        private void Add(Entry entry)
        {
            if (m_Callbacks == null)
            {
                m_Callbacks = new List<Entry>();
            }
            m_Callbacks.Add(entry);
        }

        private int Find(Type type, Delegate callback, TrickleDown phase)
        {
            if (m_Callbacks == null)
            {
                return -1;
            }
            for (int i = 0; i < m_Callbacks.Count; i++)
            {
                Entry e = m_Callbacks[i];
                if (e.EventType == type && e.Phase == phase && Equals(e.Callback, callback))
                {
                    return i;
                }
            }
            return -1;
        }

        public bool HasTrickleDownHandlers() { return m_Callbacks != null && m_Callbacks.Exists(e => e.Phase == TrickleDown.TrickleDown); }
        public bool HasBubbleUpHandlers() { return m_Callbacks != null && m_Callbacks.Exists(e => e.Phase == TrickleDown.NoTrickleDown); }

        // Runs the callbacks registered for the event's type and the given phase on this handler.
        internal void InvokeCallbacks(EventBase evt, TrickleDown phase)
        {
            if (m_Callbacks == null)
            {
                return;
            }
            Type type = evt.GetType();
            foreach (Entry entry in m_Callbacks.ToArray())
            {
                if (entry.EventType != type || entry.Phase != phase || !m_Callbacks.Contains(entry))
                {
                    continue;
                }
                entry.Invoke(evt);
                if (evt.isImmediatePropagationStopped)
                {
                    return;
                }
            }
        }

        // Sends the event at once: trickle-down through the parents, the target, bubble-up, then default actions.
        public virtual void SendEvent(EventBase e)
        {
            if (e == null)
            {
                return;
            }
            if (e.target == null)
            {
                e.target = this;
            }
            // Dispatch runs at once whether or not the element sits in a panel; in Unity, an
            // element that is not attached to a panel does not receive the events sent to it.
            EventDispatch.Dispatch(e, e.target as CallbackEventHandler ?? this);
        }

        public virtual void HandleEvent(EventBase evt)
        {
            if (evt == null)
            {
                return;
            }
            if (evt.propagationPhase == PropagationPhase.TrickleDown)
            {
                InvokeCallbacks(evt, TrickleDown.TrickleDown);
            }
            else if (evt.propagationPhase == PropagationPhase.BubbleUp)
            {
                InvokeCallbacks(evt, TrickleDown.NoTrickleDown);
            }
            else if (evt.propagationPhase == PropagationPhase.AtTarget)
            {
                InvokeCallbacks(evt, TrickleDown.TrickleDown);
                if (!evt.isImmediatePropagationStopped)
                {
                    InvokeCallbacks(evt, TrickleDown.NoTrickleDown);
                }
            }
            else if (evt.propagationPhase == PropagationPhase.DefaultActionAtTarget)
            {
                ExecuteDefaultActionAtTarget(evt);
            }
            else if (evt.propagationPhase == PropagationPhase.DefaultAction)
            {
                ExecuteDefaultAction(evt);
            }
        }

        protected virtual void ExecuteDefaultActionAtTarget(EventBase evt) { }
        protected virtual void ExecuteDefaultAction(EventBase evt) { }
    }

    internal static class EventDispatch
    {
        public static void Dispatch(EventBase evt, CallbackEventHandler target)
        {
            VisualElement element = target as VisualElement;
            if (evt.skipDisabledElements && element != null && !element.enabledInHierarchy)
            {
                return;
            }
            evt.dispatch = true;
            List<VisualElement> path = new List<VisualElement>();
            if (element != null)
            {
                for (VisualElement p = element.hierarchy.parent; p != null; p = p.hierarchy.parent)
                {
                    if (!evt.skipDisabledElements || p.enabledInHierarchy)
                    {
                        path.Add(p);
                    }
                }
            }
            if (evt.tricklesDown)
            {
                for (int i = path.Count - 1; i >= 0 && !evt.isPropagationStopped; i--)
                {
                    Run(evt, path[i], PropagationPhase.TrickleDown);
                }
            }
            if (!evt.isPropagationStopped)
            {
                Run(evt, target, PropagationPhase.AtTarget);
            }
            if (evt.bubbles)
            {
                for (int i = 0; i < path.Count && !evt.isPropagationStopped; i++)
                {
                    Run(evt, path[i], PropagationPhase.BubbleUp);
                }
            }
            Run(evt, target, PropagationPhase.DefaultActionAtTarget);
            Run(evt, target, PropagationPhase.DefaultAction);
            evt.currentTarget = null;
            evt.propagationPhase = PropagationPhase.None;
            evt.dispatch = false;
        }

        private static void Run(EventBase evt, CallbackEventHandler handler, PropagationPhase phase)
        {
            evt.currentTarget = handler;
            evt.propagationPhase = phase;
            handler.HandleEvent(evt);
        }
    }
}
