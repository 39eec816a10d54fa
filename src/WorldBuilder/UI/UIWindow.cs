/*
 * Base for UI windows that the element factory builds and that are shown or hidden by swapping USS
 * transition classes. The constructor creates the window under a parent, optionally applies a
 * starting transition class, and finds the content, header and footer children by name. Open
 * removes the last applied transition class and Close applies a new one. Through these methods,
 * the window carries at most one transition class at a time.
 */
using UnityEngine.UIElements;
using WorldBuilder.Core.Localization;
using WorldBuilder.Parameter;
using WorldBuilder.Plugins;
using WorldBuilder.Plugins.UI;
using WorldBuilder.Settings;

namespace WorldBuilder.UI
{
    public abstract class UIWindow
    {
        private VisualElement m_Window;
        private VisualElement m_Content;
        private VisualElement m_Header;
        private VisualElement m_Footer;
        /// <summary>
        /// The class to remove on the next Open or Close; null when no transition has been applied.
        /// </summary>
        private string m_LastTransition;
        private IReferenceProvider m_ReferenceProvider;
        private bool m_IsOpen = false;

        public VisualElement Window => m_Window;
        public VisualElement Content => m_Content;
        public VisualElement Header => m_Header;
        public VisualElement Footer => m_Footer;
        public bool IsOpen => m_IsOpen;

        /// <summary>
        /// These accessors resolve through the provider on every access.
        /// </summary>
        protected IReferenceProvider ReferenceProvider => m_ReferenceProvider;
        protected IUIElementFactory ElementFactory => m_ReferenceProvider.ElementFactory;
        protected ILocalizationSystem LocalizationSystem => m_ReferenceProvider.LocalizationSystem;
        protected IPopupSystem PopupSystem => m_ReferenceProvider.PopupSystem;
        protected ISettingsSystem BuilderSettings => m_ReferenceProvider.BuilderSettings;
        protected IParameterSystem GlobalParameters => m_ReferenceProvider.GlobalParameters;
        public UIWindow(IReferenceProvider referenceProvider, VisualElement parent, string transition, WindowStyles styles, string name = "")
        {
            // Assigned first because ElementFactory, used on the next line, reads it.
            m_ReferenceProvider = referenceProvider;

            //Create the window and top level render element
            m_Window = ElementFactory.CreateWindow(parent, styles, name).Window;
            if (!string.IsNullOrEmpty(transition))
            {
                m_Window.AddToClassList(transition);
                m_LastTransition = transition;
            }

            //query for the relevant sub-elements
            m_Content = m_Window.Q<VisualElement>(UIWindowElementNames.CONTENT);
            // Without a named content child, content goes straight into the window root.
            if (m_Content == null)
                m_Content = m_Window;

            // Header and footer stay null when the window has no such named elements, so
            // subclasses must check them before use.
            m_Header = m_Window.Q<VisualElement>(UIWindowElementNames.HEADER);
            m_Footer = m_Window.Q<VisualElement>(UIWindowElementNames.FOOTER);
        }

        public virtual void Open()
        {
            // Removing the class and forgetting it leaves a following Close nothing stale to
            // remove.
            m_Window.RemoveFromClassList(m_LastTransition);
            m_LastTransition = null;
            m_IsOpen = true;
        }

        /// <summary>
        /// Swaps the previous transition class for the given one, the bottom-side class by default,
        /// and keeps it until the next Open or Close.
        /// </summary>
        public virtual void Close(string transition = UIWindowTransitions.BottomSideTransition)
        {
            m_Window.RemoveFromClassList(m_LastTransition);
            m_Window.AddToClassList(transition);
            m_LastTransition = transition;
            m_IsOpen = false;
        }

    }
}
