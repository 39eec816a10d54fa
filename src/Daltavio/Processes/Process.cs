/*
 * A Process carries a name, a status and a progress value; Start marks it Running and hands Run to
 * one hidden runner object, created on first use and kept across scene loads. Run steps the
 * ProcessFunc that subclasses override, stepping into any IEnumerator it yields and passing other
 * yields to Unity. A subclass reports failure by setting m_Status to Error, which also stops the
 * stepping, and an exception thrown by a step does the same. Otherwise the status becomes
 * Finished, and onFinished then gets the final status.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Daltavio.Processes
{
    /// <summary>
    /// A named piece of work that runs as a coroutine over frames and reports how it ended.
    /// Success and Finished are one status: a process that ends without an error has finished successfully.
    /// </summary>
    public class Process
    {
        public enum ProcessStatus
        {
            Waiting,
            Running,
            Finished,
            Success = Finished,
            Error
        }

        public event Action<ProcessStatus> onFinished;

        protected ProcessStatus m_Status = ProcessStatus.Waiting;
        private readonly string m_Name;
        private float m_Progress;

        public ProcessStatus Status => m_Status;
        public string Name => m_Name;
        public float Progress => m_Progress;

        public Process() : this("Process")
        {
        }

        public Process(string name, Process parentProcess = null)
        {
            m_Name = name;
        }

        public void Start()
        {
            // Start on a Finished or Error process runs it again with a fresh ProcessFunc.
            if (m_Status == ProcessStatus.Running)
                return;
            m_Status = ProcessStatus.Running;
            m_Progress = 0f;
            ProcessRunner.Run(Run());
        }

        /// <summary>
        /// True for both endings, unlike Status == Finished, which excludes Error.
        /// </summary>
        public bool IsFinished()
        {
            return m_Status == ProcessStatus.Finished || m_Status == ProcessStatus.Error;
        }

        protected virtual IEnumerator ProcessFunc()
        {
            yield break;
        }

        protected void ChangeProgress(float progress)
        {
            m_Progress = progress;
        }

        // Runs ProcessFunc with its nested enumerators, so that an exception ends the process with an error.
        private IEnumerator Run()
        {
            var stack = new Stack<IEnumerator>();
            stack.Push(ProcessFunc());
            while (stack.Count > 0 && m_Status == ProcessStatus.Running)
            {
                object current;
                try
                {
                    // Only MoveNext and Current sit in the try, since C# allows no yield return in
                    // a try block that has a catch.
                    if (!stack.Peek().MoveNext())
                    {
                        stack.Pop();
                        continue;
                    }
                    current = stack.Peek().Current;
                }
                catch (Exception e)
                {
                    Debug.LogError($"Process [{m_Name}] failed: {e}");
                    m_Status = ProcessStatus.Error;
                    break;
                }
                // A nested enumerator runs inline, within this frame, until it yields something
                // else, such as null or a web request operation.
                if (current is IEnumerator nested)
                    stack.Push(nested);
                else
                    yield return current;
            }
            if (m_Status == ProcessStatus.Running)
                m_Status = ProcessStatus.Finished;
            onFinished?.Invoke(m_Status);
        }

        private class ProcessRunner : MonoBehaviour
        {
            private static ProcessRunner s_Instance;

            public static void Run(IEnumerator routine)
            {
                // Unity's null check also catches a destroyed runner, so a new one is made.
                if (s_Instance == null)
                {
                    var runnerObject = new GameObject("ProcessRunner");
                    DontDestroyOnLoad(runnerObject);
                    s_Instance = runnerObject.AddComponent<ProcessRunner>();
                }
                s_Instance.StartCoroutine(routine);
            }
        }
    }
}
