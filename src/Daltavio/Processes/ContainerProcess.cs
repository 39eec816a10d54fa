/*
 * Runs child processes as one, starting each once the process it waits for has finished. Every
 * frame it sweeps the children until a sweep starts none, then tallies their statuses: one Error
 * fails the container, all Finished ends it, and progress is the finished share. If some are
 * unfinished but none is running, none of them can ever start, so it fails instead of waiting.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Daltavio.Processes
{
    /// <summary>
    /// Runs its child processes: each starts once the one it was added after has finished.
    /// It finishes when all have, and with an error as soon as one of them fails.
    /// </summary>
    public class ContainerProcess : Process
    {
        /// <summary>
        /// Key is the child, Value the process it waits for, or null to start at once.
        /// </summary>
        private readonly List<KeyValuePair<Process, Process>> m_Children = new List<KeyValuePair<Process, Process>>();

        public ContainerProcess(string name, Process parentProcess = null) : base(name, parentProcess)
        {
        }

        public void Add(Process process, Process after = null)
        {
            m_Children.Add(new KeyValuePair<Process, Process>(process, after));
        }

        protected override IEnumerator ProcessFunc()
        {
            var started = new HashSet<Process>();
            while (true)
            {
                bool startedOne = true;
                // Repeats because Start runs a child up to its first yield, so a child can finish
                // and free its follower within this frame.
                while (startedOne)
                {
                    startedOne = false;
                    foreach (var child in m_Children)
                    {
                        if (started.Contains(child.Key) || (child.Value != null && child.Value.Status != ProcessStatus.Finished))
                            continue;
                        started.Add(child.Key);
                        child.Key.Start();
                        startedOne = true;
                    }
                }

                int finished = 0;
                bool running = false;
                foreach (var child in m_Children)
                {
                    if (child.Key.Status == ProcessStatus.Error)
                    {
                        Debug.LogError($"Process [{Name}] stopped: [{child.Key.Name}] failed.");
                        m_Status = ProcessStatus.Error;
                        // Only the container stops; children already running keep their own
                        // coroutines.
                        yield break;
                    }
                    if (child.Key.Status == ProcessStatus.Finished)
                        finished++;
                    else if (child.Key.Status == ProcessStatus.Running)
                        running = true;
                }
                // Example: 2 of 3 finished gives about 0.67; no children gives 1 and ends at once.
                ChangeProgress(m_Children.Count == 0 ? 1f : (float)finished / m_Children.Count);
                if (finished == m_Children.Count)
                    yield break;
                // Reached when the unfinished children are all Waiting, for instance A after B and
                // B after A.
                if (!running)
                {
                    Debug.LogError($"Process [{Name}] has processes that wait for one that never runs.");
                    m_Status = ProcessStatus.Error;
                    yield break;
                }
                yield return null;
            }
        }
    }
}
