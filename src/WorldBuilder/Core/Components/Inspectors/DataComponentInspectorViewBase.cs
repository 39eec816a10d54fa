/*
 * Base types for views that fill a UI window with inspector entries for one data component type,
 * each view carrying an icon. The generic subclass reports T as that type and routes the
 * object-typed CreateInspectorEntries to its typed overload with an as cast. As a result, an
 * instance that is not a T reaches the typed overload as null rather than throwing.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.Plugins;
using WorldBuilder.Plugins.UI;

namespace WorldBuilder.Core.Components.Inspectors
{
    public abstract class DataComponentInspectorViewBase 
    {
        private Texture2D m_Icon;
        
        public abstract Type TypeOfDataComponent { get; }

        public abstract void CreateInspectorEntries(VisualElement window, IReferenceProvider referenceProvider, IUIElementFactory elementFactory, object instance);

        public Texture2D Icon => m_Icon;

        public DataComponentInspectorViewBase(Texture2D icon)
        {
            m_Icon = icon;
        }
    }

    public abstract class GenericDataComponentInspectorViewBase<T> : DataComponentInspectorViewBase where T : DataComponentBase
    {
        protected abstract void CreateInspectorEntries(VisualElement window, IReferenceProvider referenceProvider, IUIElementFactory elementFactory, T instance);

        public override Type TypeOfDataComponent => typeof(T);

        public GenericDataComponentInspectorViewBase(Texture2D icon) : base(icon)
        {
        }

        public override void CreateInspectorEntries(VisualElement window, IReferenceProvider referenceProvider, IUIElementFactory elementFactory, object instance)
        {
            CreateInspectorEntries(window, referenceProvider, elementFactory, instance as T);
        }
    }
}
