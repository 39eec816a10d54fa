/*
 * A signal holding one value of type T, serialized under "Value". ChangeValue stores the new value
 * and raises OnValueChanged with the old and new values when they differ under the default
 * equality comparer, or on every call when m_AlwaysInvoke is set. SetToDefaultValue resets the
 * value to default(T) without raising the event.
 */
using System;
using System.Collections.Generic;

namespace WorldBuilder.Signals
{
    [Serializable]
    public abstract class GenericSignal<T> : SignalBase
    {
        public event Action<T, T> OnValueChanged;

        [Newtonsoft.Json.JsonIgnore] public T Value => m_Value;
        [Newtonsoft.Json.JsonProperty("Value")]
        protected T m_Value;

        public GenericSignal() : base()
        {
        }

        public GenericSignal(string name, bool alwaysInvoke) : base(name, alwaysInvoke)
        {
        }

        public void ChangeValue(T value)
        {
            var oldValue = m_Value;
            m_Value = value;
            if (m_AlwaysInvoke || !EqualityComparer<T>.Default.Equals(oldValue, value))
                OnValueChanged?.Invoke(oldValue, value);
        }

        public override void SetToDefaultValue()
        {
            m_Value = default;
        }
    }
}
