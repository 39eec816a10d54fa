// Stand-in for Unity's engine: UIElements manipulators (Clickable, PointerManipulator, ContextualMenuManipulator) and DropdownMenu. Not Unity's code; only what World Builder calls.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public interface IManipulator
    {
        VisualElement target { get; set; }
    }

    public abstract class Manipulator : IManipulator
    {
        private VisualElement m_Target;

        protected abstract void RegisterCallbacksOnTarget();
        protected abstract void UnregisterCallbacksFromTarget();

        public VisualElement target
        {
            get { return m_Target; }
            set
            {
                if (m_Target != null)
                {
                    UnregisterCallbacksFromTarget();
                }
                m_Target = value;
                if (m_Target != null)
                {
                    RegisterCallbacksOnTarget();
                }
            }
        }
    }

    public struct ManipulatorActivationFilter : IEquatable<ManipulatorActivationFilter>
    {
        public MouseButton button { get; set; }
        public EventModifiers modifiers { get; set; }
        public int clickCount { get; set; }

        public bool Matches(IMouseEvent e)
        {
            return e != null && e.button == (int)button && HasModifiers(e.modifiers) && (clickCount == 0 || e.clickCount >= clickCount);
        }

        public bool Matches(IPointerEvent e)
        {
            return e != null && e.button == (int)button && HasModifiers(e.modifiers) && (clickCount == 0 || e.clickCount >= clickCount);
        }

        private bool HasModifiers(EventModifiers m)
        {
            EventModifiers relevant = EventModifiers.Shift | EventModifiers.Control | EventModifiers.Alt | EventModifiers.Command;
            return (m & relevant) == (modifiers & relevant);
        }

        public bool Equals(ManipulatorActivationFilter other) { return button == other.button && modifiers == other.modifiers && clickCount == other.clickCount; }
        public override bool Equals(object obj) { return obj is ManipulatorActivationFilter o && Equals(o); }
        public override int GetHashCode() { return HashCode.Combine(button, modifiers, clickCount); }
    }

    public abstract class MouseManipulator : Manipulator
    {
        private ManipulatorActivationFilter m_CurrentActivator;

        protected MouseManipulator() { activators = new List<ManipulatorActivationFilter>(); }

        public List<ManipulatorActivationFilter> activators { get; private set; }

        protected bool CanStartManipulation(IMouseEvent e)
        {
            foreach (ManipulatorActivationFilter activator in activators)
            {
                if (activator.Matches(e))
                {
                    m_CurrentActivator = activator;
                    return true;
                }
            }
            return false;
        }

        protected bool CanStopManipulation(IMouseEvent e) { return e != null && e.button == (int)m_CurrentActivator.button; }

        protected bool CanStartManipulation(IPointerEvent e)
        {
            foreach (ManipulatorActivationFilter activator in activators)
            {
                if (activator.Matches(e))
                {
                    m_CurrentActivator = activator;
                    return true;
                }
            }
            return false;
        }

        protected bool CanStopManipulation(IPointerEvent e) { return e != null && e.button == (int)m_CurrentActivator.button; }
    }

    public abstract class PointerManipulator : MouseManipulator
    {
    }

    // Raises clicked for each ClickEvent reaching its target (the target must be enabled).
    public class Clickable : PointerManipulator
    {
        public Clickable(Action handler)
        {
            activators.Add(new ManipulatorActivationFilter { button = MouseButton.LeftMouse });
            clicked += handler;
        }

        public Clickable(Action<EventBase> handler)
        {
            activators.Add(new ManipulatorActivationFilter { button = MouseButton.LeftMouse });
            clickedWithEventInfo += handler;
        }

        public Clickable(Action handler, long delay, long interval) : this(handler) { }

        public event Action clicked;
        public event Action<EventBase> clickedWithEventInfo;
        public Vector2 lastMousePosition { get; private set; }

        protected override void RegisterCallbacksOnTarget() { target.RegisterCallback<ClickEvent>(OnClick); }
        protected override void UnregisterCallbacksFromTarget() { target.UnregisterCallback<ClickEvent>(OnClick); }

        private void OnClick(ClickEvent e)
        {
            lastMousePosition = new Vector2(e.position.x, e.position.y);
            Invoke(e);
        }

        protected void Invoke(EventBase evt)
        {
            clicked?.Invoke();
            clickedWithEventInfo?.Invoke(evt);
        }
    }

    public class DropdownMenuEventInfo
    {
        public DropdownMenuEventInfo(EventBase e)
        {
            if (e is IMouseEvent mouse)
            {
                mousePosition = mouse.mousePosition;
                localMousePosition = mouse.localMousePosition;
                modifiers = mouse.modifiers;
            }
            else if (e is IPointerEvent pointer)
            {
                mousePosition = new Vector2(pointer.position.x, pointer.position.y);
                localMousePosition = new Vector2(pointer.localPosition.x, pointer.localPosition.y);
                modifiers = pointer.modifiers;
            }
        }

        public EventModifiers modifiers { get; private set; }
        public Vector2 mousePosition { get; private set; }
        public Vector2 localMousePosition { get; private set; }
    }

    public abstract class DropdownMenuItem
    {
    }

    public class DropdownMenuSeparator : DropdownMenuItem
    {
        public DropdownMenuSeparator(string subMenuPath) { this.subMenuPath = subMenuPath; }
        public string subMenuPath { get; private set; }
    }

    public class DropdownMenuAction : DropdownMenuItem
    {
        [Flags]
        public enum Status
        {
            None = 0,
            Normal = 1,
            Disabled = 2,
            Checked = 4,
            Hidden = 8
        }

        private readonly Action<DropdownMenuAction> m_ActionCallback;
        private readonly Func<DropdownMenuAction, Status> m_StatusCallback;

        public DropdownMenuAction(string actionName, Action<DropdownMenuAction> actionCallback, Func<DropdownMenuAction, Status> actionStatusCallback, object userData = null)
        {
            name = actionName;
            m_ActionCallback = actionCallback;
            m_StatusCallback = actionStatusCallback;
            this.userData = userData;
            status = Status.Normal;
        }

        public string name { get; private set; }
        public Status status { get; private set; }
        public DropdownMenuEventInfo eventInfo { get; private set; }
        public object userData { get; private set; }

        public static Status AlwaysEnabled(DropdownMenuAction a) { return Status.Normal; }
        public static Status AlwaysDisabled(DropdownMenuAction a) { return Status.Disabled; }

        public void UpdateActionStatus(DropdownMenuEventInfo eventInfo)
        {
            this.eventInfo = eventInfo;
            status = m_StatusCallback != null ? m_StatusCallback(this) : Status.Hidden;
        }

        public void Execute()
        {
            m_ActionCallback?.Invoke(this);
        }
    }

    public class DropdownMenu
    {
        private readonly List<DropdownMenuItem> m_Items = new List<DropdownMenuItem>();
        private DropdownMenuEventInfo m_EventInfo;

        public List<DropdownMenuItem> MenuItems() { return m_Items; }

        public void AppendAction(string actionName, Action<DropdownMenuAction> action, Func<DropdownMenuAction, DropdownMenuAction.Status> actionStatusCallback, object userData = null)
        {
            DropdownMenuAction item = new DropdownMenuAction(actionName, action, actionStatusCallback, userData);
            item.UpdateActionStatus(m_EventInfo);
            m_Items.Add(item);
        }

        public void AppendAction(string actionName, Action<DropdownMenuAction> action, DropdownMenuAction.Status status = DropdownMenuAction.Status.Normal)
        {
            AppendAction(actionName, action, a => status);
        }

        public void InsertAction(int atIndex, string actionName, Action<DropdownMenuAction> action, Func<DropdownMenuAction, DropdownMenuAction.Status> actionStatusCallback, object userData = null)
        {
            DropdownMenuAction item = new DropdownMenuAction(actionName, action, actionStatusCallback, userData);
            item.UpdateActionStatus(m_EventInfo);
            m_Items.Insert(atIndex, item);
        }

        public void InsertAction(int atIndex, string actionName, Action<DropdownMenuAction> action, DropdownMenuAction.Status status = DropdownMenuAction.Status.Normal)
        {
            InsertAction(atIndex, actionName, action, a => status);
        }

        public void AppendSeparator(string subMenuPath = null)
        {
            if (m_Items.Count > 0 && !(m_Items[m_Items.Count - 1] is DropdownMenuSeparator))
            {
                m_Items.Add(new DropdownMenuSeparator(subMenuPath ?? string.Empty));
            }
        }

        public void InsertSeparator(string subMenuPath, int atIndex)
        {
            if (atIndex > 0 && atIndex <= m_Items.Count && !(m_Items[atIndex - 1] is DropdownMenuSeparator))
            {
                m_Items.Insert(atIndex, new DropdownMenuSeparator(subMenuPath ?? string.Empty));
            }
        }

        public void RemoveItemAt(int index) { m_Items.RemoveAt(index); }
        public void ClearItems() { m_Items.Clear(); }

        public void PrepareForDisplay(EventBase e)
        {
            m_EventInfo = e != null ? new DropdownMenuEventInfo(e) : null;
            foreach (DropdownMenuItem item in m_Items)
            {
                if (item is DropdownMenuAction action)
                {
                    action.UpdateActionStatus(m_EventInfo);
                }
            }
        }
    }

    // Send one to an element (with ContextualMenuManipulator) to have its menu built; read the result from 'menu'.
    public class ContextualMenuPopulateEvent : MouseEventBase<ContextualMenuPopulateEvent>
    {
        public ContextualMenuPopulateEvent() { menu = new DropdownMenu(); }
        public DropdownMenu menu { get; private set; }
        public EventBase triggerEvent { get; private set; }

        public static ContextualMenuPopulateEvent GetPooled(EventBase triggerEvent, DropdownMenu menu, IEventHandler target)
        {
            ContextualMenuPopulateEvent e = GetPooled();
            e.triggerEvent = triggerEvent;
            e.menu = menu ?? new DropdownMenu();
            e.target = target;
            if (triggerEvent is IMouseEvent mouse)
            {
                e.mousePosition = mouse.mousePosition;
                e.localMousePosition = mouse.localMousePosition;
                e.modifiers = mouse.modifiers;
                e.button = mouse.button;
            }
            return e;
        }
    }

    // A right click (MouseUpEvent / PointerUpEvent with button 1) or a ContextClickEvent sends a ContextualMenuPopulateEvent to the target;
    // the menu builder fills its DropdownMenu (no menu is shown; lastMenu is a stand-in, not Unity's, to read it).
    public class ContextualMenuManipulator : MouseManipulator
    {
        private readonly Action<ContextualMenuPopulateEvent> m_MenuBuilder;

        public ContextualMenuManipulator(Action<ContextualMenuPopulateEvent> menuBuilder)
        {
            m_MenuBuilder = menuBuilder;
            activators.Add(new ManipulatorActivationFilter { button = MouseButton.RightMouse });
        }

        public DropdownMenu lastMenu { get; private set; }

        protected override void RegisterCallbacksOnTarget()
        {
            target.RegisterCallback<ContextualMenuPopulateEvent>(OnPopulate);
            target.RegisterCallback<MouseUpEvent>(OnMouseUp);
            target.RegisterCallback<ContextClickEvent>(OnContextClick);
        }

        protected override void UnregisterCallbacksFromTarget()
        {
            target.UnregisterCallback<ContextualMenuPopulateEvent>(OnPopulate);
            target.UnregisterCallback<MouseUpEvent>(OnMouseUp);
            target.UnregisterCallback<ContextClickEvent>(OnContextClick);
        }

        private void OnMouseUp(MouseUpEvent e)
        {
            if (CanStartManipulation(e))
            {
                Show(e);
            }
        }

        private void OnContextClick(ContextClickEvent e) { Show(e); }

        private void Show(EventBase e)
        {
            ContextualMenuPopulateEvent populate = ContextualMenuPopulateEvent.GetPooled(e, new DropdownMenu(), target);
            target.SendEvent(populate);
            populate.menu.PrepareForDisplay(e);
            lastMenu = populate.menu;
            e.StopPropagation();
        }

        private void OnPopulate(ContextualMenuPopulateEvent e)
        {
            m_MenuBuilder?.Invoke(e);
        }
    }
}
