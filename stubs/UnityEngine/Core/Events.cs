// Stand-in for Unity's engine: UnityEngine.Events (runtime listeners only). Not Unity's code; only what World Builder calls.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        readonly List<Delegate> m_Listeners = new List<Delegate>();

        protected void Add(Delegate call) { m_Listeners.Add(call); }
        /// <summary>
        /// List.Remove drops only the first equal delegate, so a listener added twice is still
        /// called once, while Unity's RemoveListener removes every matching runtime listener.
        /// </summary>
        protected void Remove(Delegate call) { m_Listeners.Remove(call); }
        protected Delegate[] Listeners { get { return m_Listeners.ToArray(); } }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Add(call); }
        public void RemoveListener(UnityAction call) { Remove(call); }

        public void Invoke()
        {
            foreach (Delegate d in Listeners)
            {
                ((UnityAction)d)();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { Add(call); }
        public void RemoveListener(UnityAction<T0> call) { Remove(call); }

        public void Invoke(T0 arg0)
        {
            foreach (Delegate d in Listeners)
            {
                ((UnityAction<T0>)d)(arg0);
            }
        }
    }
}
