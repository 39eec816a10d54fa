// Stand-in for Unity's engine: UIElements manipulators (Clickable, PointerManipulator) and DropdownMenuAction.Status. Not Unity's code; only what World Builder calls.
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
        /// <summary>
        /// Unity's Clickable follows pointer down, move and up itself and can repeat while held;
        /// this stub raises clicked only when a ClickEvent reaches the target.
        /// </summary>
        public Clickable(Action handler)
        {
            activators.Add(new ManipulatorActivationFilter { button = MouseButton.LeftMouse });
            clicked += handler;
        }

        public event Action clicked;

        protected override void RegisterCallbacksOnTarget() { target.RegisterCallback<ClickEvent>(OnClick); }
        protected override void UnregisterCallbacksFromTarget() { target.UnregisterCallback<ClickEvent>(OnClick); }

        private void OnClick(ClickEvent e)
        {
            Invoke(e);
        }

        /// <summary>
        /// The event argument is ignored; Unity's Clickable also raises clickedWithEventInfo with
        /// it, an event this stub does not declare.
        /// </summary>
        protected void Invoke(EventBase evt)
        {
            clicked?.Invoke();
        }
    }

    public class DropdownMenuAction
    {
        [Flags]
        public enum Status
        {
            /// <summary>
            /// Only Normal is declared here; Unity's Status also has Disabled, Checked and Hidden.
            /// </summary>
            Normal = 1,
        }
    }
}
