// Stand-in for Unity's engine: the player loop (FrameLoop, not a Unity name), script lifecycle and Time. Not Unity's code; only what World Builder calls.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    // Drives frames by hand: each Step advances time by the fixed DeltaTime, runs posted main-thread actions,
    // Start, Update, LateUpdate, coroutines (then WaitForEndOfFrame ones), then deferred Destroy.
    // RunUntil sleeps ~1 ms between frames so background work (tasks, web requests) can progress.
    public static class FrameLoop
    {
        /// <summary>
        /// Every Step counts as exactly this much game time, however much real time passes; Unity
        /// measures deltaTime from the duration of the real frame.
        /// </summary>
        public const float DeltaTime = 0.02f;

        static readonly List<Behaviour> s_Behaviours = new List<Behaviour>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, double>> s_PendingDestroy = new List<KeyValuePair<Object, double>>();
        static readonly ConcurrentQueue<Action> s_Posted = new ConcurrentQueue<Action>();
        internal static double s_Time;
        internal static bool s_InEndOfFrame;

        public static int FrameCount { get; private set; }

        internal static void Register(Behaviour b) { s_Behaviours.Add(b); }
        internal static void AddCoroutine(Coroutine c) { s_Coroutines.Add(c); }
        internal static void Post(Action a) { s_Posted.Enqueue(a); }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            s_PendingDestroy.Add(new KeyValuePair<Object, double>(obj, s_Time + Math.Max(0f, delay)));
        }

        public static void Step()
        {
            FrameCount++;
            s_Time = FrameCount * (double)DeltaTime;
            for (int n = s_Posted.Count; n > 0 && s_Posted.TryDequeue(out Action a); n--)
            {
                Lifecycle.Guard(a);
            }
            s_Behaviours.RemoveAll(b => b.m_Destroyed);
            Behaviour[] behaviours = s_Behaviours.ToArray();
            foreach (Behaviour b in behaviours)
            {
                if (!b.m_Started && b.isActiveAndEnabled)
                {
                    b.m_Started = true;
                    Lifecycle.Call(b, Lifecycle.Start);
                }
            }
            // No FixedUpdate, physics or rendering messages run in this loop, unlike Unity's
            // player loop; trigger messages reach components only through calls such as
            // PlayerInput's SendTrigger.
            foreach (string method in new[] { Lifecycle.Update, Lifecycle.LateUpdate })
            {
                foreach (Behaviour b in behaviours)
                {
                    if (b.m_Started && b.isActiveAndEnabled)
                    {
                        Lifecycle.Call(b, method);
                    }
                }
            }
            foreach (Coroutine c in s_Coroutines.ToArray())
            {
                if (c.IsDue())
                {
                    c.Resume();
                }
            }
            s_InEndOfFrame = true;
            foreach (Coroutine c in s_Coroutines.ToArray())
            {
                if (c.IsDueEndOfFrame())
                {
                    c.Resume();
                }
            }
            s_InEndOfFrame = false;
            s_Coroutines.RemoveAll(c => c.m_Done);
            while (true)
            {
                int i = s_PendingDestroy.FindIndex(p => p.Value <= s_Time + 1e-6);
                if (i < 0)
                {
                    break;
                }
                Object obj = s_PendingDestroy[i].Key;
                s_PendingDestroy.RemoveAt(i);
                Lifecycle.Guard(() => Object.DestroyNow(obj));
            }
        }

        public static void Run(float seconds)
        {
            int frames = (int)Math.Ceiling(seconds / DeltaTime - 1e-4);
            for (int i = 0; i < frames; i++)
            {
                Step();
            }
        }

        public static bool RunUntil(Func<bool> condition, float maxSeconds)
        {
            int frames = (int)Math.Ceiling(maxSeconds / DeltaTime - 1e-4);
            for (int i = 0; i < frames; i++)
            {
                if (condition())
                {
                    return true;
                }
                Step();
                Thread.Sleep(1);
            }
            return condition();
        }

        // The application quits: OnApplicationQuit on every active behaviour, then every object is disabled and destroyed.
        public static void Quit()
        {
            foreach (Behaviour b in s_Behaviours.ToArray())
            {
                if (!b.m_Destroyed && b.isActiveAndEnabled)
                {
                    Lifecycle.Call(b, Lifecycle.OnApplicationQuit);
                }
            }
            Reset();
        }

        // Destroys every object (running OnDisable/OnDestroy), drops coroutines and posted work, restarts time and the scenes.
        public static void Reset()
        {
            foreach (GameObject go in GameObject.s_All.ToArray())
            {
                if (go.transform.parent == null)
                {
                    Lifecycle.Guard(() => Object.DestroyNow(go));
                }
            }
            GameObject.s_All.Clear();
            s_Behaviours.Clear();
            s_Coroutines.Clear();
            s_PendingDestroy.Clear();
            while (s_Posted.TryDequeue(out _))
            {
            }
            FrameCount = 0;
            s_Time = 0;
            SceneManagement.SceneManager.ResetScenes();
        }
    }

    // Calls the Unity messages (Awake, Start, Update...) found by reflection, at any access level, logging exceptions as Unity does.
    internal static class Lifecycle
    {
        public const string Awake = "Awake", OnEnable = "OnEnable", Start = "Start", Update = "Update", LateUpdate = "LateUpdate", OnDisable = "OnDisable", OnDestroy = "OnDestroy", OnApplicationQuit = "OnApplicationQuit";
        static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();

        static MethodInfo Find(Type type, string name)
        {
            lock (s_Methods)
            {
                if (!s_Methods.TryGetValue((type, name), out MethodInfo m))
                {
                    for (Type t = type; m == null && t != null && t != typeof(Behaviour); t = t.BaseType)
                    {
                        m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                    }
                    s_Methods[(type, name)] = m;
                }
                return m;
            }
        }

        public static void Call(Behaviour b, string name)
        {
            MethodInfo m = Find(b.GetType(), name);
            if (m == null)
            {
                return;
            }
            try
            {
                object result = m.Invoke(b, null);
                if (result is IEnumerator routine && b is MonoBehaviour mb && name == Start)
                {
                    mb.StartCoroutine(routine);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        public static void Guard(Action a)
        {
            try
            {
                a();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        // Awake once, then OnEnable if enabled (the object is active in the hierarchy).
        public static void Wake(Behaviour b)
        {
            if (!b.m_Awoken)
            {
                b.m_Awoken = true;
                Call(b, Awake);
            }
            if (b.m_Enabled && !b.m_EnabledActive && !b.m_Destroyed && b.m_GameObject.activeInHierarchy)
            {
                b.m_EnabledActive = true;
                Call(b, OnEnable);
            }
        }

        // The object leaves the active hierarchy (deactivated or destroyed): coroutines stop, OnDisable runs.
        public static void Disable(Behaviour b)
        {
            if (b is MonoBehaviour mb)
            {
                mb.StopAllCoroutines();
            }
            if (b.m_EnabledActive)
            {
                b.m_EnabledActive = false;
                Call(b, OnDisable);
            }
        }
    }

    public static class Time
    {
        /// <summary>
        /// The clock starts when the Time class is initialized, no later than its first use, so
        /// realtimeSinceStartup counts from then, not from program start as in Unity; Reset does
        /// not restart it.
        /// </summary>
        static readonly Stopwatch s_Clock = Stopwatch.StartNew();

        public static float deltaTime { get { return FrameLoop.DeltaTime; } }
        public static float time { get { return (float)FrameLoop.s_Time; } }
        public static float realtimeSinceStartup { get { return (float)s_Clock.Elapsed.TotalSeconds; } }
    }
}
