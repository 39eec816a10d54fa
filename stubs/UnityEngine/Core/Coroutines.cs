// Stand-in for Unity's engine: coroutines and yield instructions, AsyncOperation. Not Unity's code; only what World Builder calls.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    // Polled once per frame (after Update) through IEnumerator, as Unity does: waits while keepWaiting is true.
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting { get { return !m_Predicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting { get { return m_Predicate(); } }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_WaitUntil;
        public WaitForSecondsRealtime(float time) { waitTime = time; m_WaitUntil = Time.realtimeSinceStartup + time; }
        public float waitTime { get; set; }
        /// <summary>
        /// Real time here is the process clock, while game time moves exactly 0.02 s per
        /// FrameLoop.Step. Fifty quick steps can therefore give one second of Time.time in a few
        /// milliseconds, and such a wait lasts far more frames than in Unity, where both clocks
        /// advance together at the default time scale.
        /// </summary>
        public override bool keepWaiting { get { return Time.realtimeSinceStartup < m_WaitUntil; } }
    }

    public class AsyncOperation : YieldInstruction
    {
        Action<AsyncOperation> m_Completed;

        public bool isDone { get; private set; }
        public float progress { get; private set; }
        public bool allowSceneActivation { get; set; } = true;

        public event Action<AsyncOperation> completed
        {
            add
            {
                if (isDone)
                {
                    value(this);
                }
                else
                {
                    m_Completed += value;
                }
            }
            remove
            {
                m_Completed -= value;
            }
        }

        // Stand-in hooks for the engine side (scene loading, web requests): report progress, then mark done.
        internal void SetProgress(float value)
        {
            progress = value;
        }

        internal void Complete()
        {
            if (isDone)
            {
                return;
            }
            progress = 1f;
            isDone = true;
            Action<AsyncOperation> handlers = m_Completed;
            m_Completed = null;
            if (handlers != null)
            {
                Lifecycle.Guard(() => handlers(this));
            }
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        enum Wait { Frame, Time, EndOfFrame, Coroutine, Async }

        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Root;
        readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        readonly List<Coroutine> m_Waiters = new List<Coroutine>();
        internal bool m_Done;
        bool m_Running;
        Wait m_Wait;
        int m_Frame;
        double m_ResumeTime;
        AsyncOperation m_Operation;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Root = routine;
            m_Stack.Push(routine);
        }

        internal bool IsDue()
        {
            if (m_Done || m_Running)
            {
                return false;
            }
            switch (m_Wait)
            {
                case Wait.Frame: return FrameLoop.FrameCount >= m_Frame;
                case Wait.Time: return FrameLoop.s_Time + 1e-5 >= m_ResumeTime;
                case Wait.Async: return m_Operation.isDone;
                default: return false;
            }
        }

        internal bool IsDueEndOfFrame()
        {
            return !m_Done && !m_Running && m_Wait == Wait.EndOfFrame && FrameLoop.FrameCount >= m_Frame;
        }

        // Runs the routine until its next yield; nested IEnumerators (and CustomYieldInstructions) run inline.
        internal void Resume()
        {
            m_Running = true;
            try
            {
                while (!m_Done)
                {
                    IEnumerator top = m_Stack.Peek();
                    bool moved;
                    try
                    {
                        moved = top.MoveNext();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                        Finish();
                        return;
                    }
                    if (m_Done)
                    {
                        return;
                    }
                    if (!moved)
                    {
                        m_Stack.Pop();
                        if (m_Stack.Count == 0)
                        {
                            Finish();
                            return;
                        }
                        continue;
                    }
                    object y = top.Current;
                    if (y is IEnumerator nested)
                    {
                        m_Stack.Push(nested);
                        continue;
                    }
                    m_Wait = Wait.Frame;
                    m_Frame = FrameLoop.FrameCount + 1;
                    if (y is WaitForSeconds w)
                    {
                        m_Wait = Wait.Time;
                        m_ResumeTime = FrameLoop.s_Time + w.m_Seconds;
                    }
                    else if (y is WaitForEndOfFrame)
                    {
                        m_Wait = Wait.EndOfFrame;
                        m_Frame = FrameLoop.s_InEndOfFrame ? FrameLoop.FrameCount + 1 : FrameLoop.FrameCount;
                    }
                    else if (y is Coroutine other && !other.m_Done)
                    {
                        m_Wait = Wait.Coroutine;
                        other.m_Waiters.Add(this);
                    }
                    else if (y is AsyncOperation op)
                    {
                        m_Wait = Wait.Async;
                        m_Operation = op;
                    }
                    return;
                }
            }
            finally
            {
                m_Running = false;
            }
        }

        void Finish()
        {
            Stop();
            foreach (Coroutine waiter in m_Waiters)
            {
                if (!waiter.m_Done)
                {
                    waiter.Resume();
                }
            }
            m_Waiters.Clear();
        }

        internal void Stop()
        {
            m_Done = true;
            m_Owner.m_Coroutines.Remove(this);
        }
    }
}
