/*
 * Checks that a ContainerProcess starts each child only after the child it was added after has
 * finished, and that it stops at the first child that ends in Error. StepProcess logs a start
 * line, waits, logs an end line from a nested enumerator, and can end in Error.
 */
using System.Collections;
using System.Collections.Generic;
using Daltavio.Processes;
using UnityEngine;
using Xunit;

namespace WorldBuilder.Tests
{
    public class ProcessTests : EngineTest
    {
        private class StepProcess : Process
        {
            private readonly List<string> m_Log;
            private readonly bool m_Fail;

            public StepProcess(string name, List<string> log, bool fail = false) : base(name)
            {
                m_Log = log;
                m_Fail = fail;
            }

            protected override IEnumerator ProcessFunc()
            {
                m_Log.Add(Name + " start");
                yield return new WaitForSeconds(0.1f);
                // The nested enumerator runs to its end first: "end" is logged before the next
                // child starts, as the expected log shows.
                yield return Nested();
                // Error is set after "end" is logged, so a failing step still logs both lines.
                if (m_Fail)
                    m_Status = ProcessStatus.Error;
            }

            private IEnumerator Nested()
            {
                yield return null;
                m_Log.Add(Name + " end");
            }
        }

        [Fact]
        public void ContainerRunsChildrenAfterTheirPredecessorAndStopsOnError()
        {
            var log = new List<string>();
            var container = new ContainerProcess("Load");
            var first = new StepProcess("first", log);
            var second = new StepProcess("second", log, fail: true);
            var third = new StepProcess("third", log);
            container.Add(first);
            container.Add(second, first);
            container.Add(third, second);
            Process.ProcessStatus result = Process.ProcessStatus.Waiting;
            container.onFinished += status => result = status;

            container.Start();
            Assert.True(FrameLoop.RunUntil(container.IsFinished, 5f));
            Assert.Equal(new[] { "first start", "first end", "second start", "second end" }, log);
            Assert.Equal(Process.ProcessStatus.Error, result);
            // third comes after the failed second and is never started.
            Assert.Equal(Process.ProcessStatus.Waiting, third.Status);
        }
    }
}
