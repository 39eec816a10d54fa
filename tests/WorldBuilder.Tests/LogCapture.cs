/*
 * Subscribes to Application.logMessageReceived on construction and unsubscribes on Dispose,
 * keeping each message's text but not its stack trace or log type; create it in a using block so
 * the handler is removed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace WorldBuilder.Tests
{
    /// <summary>Collects what the program logs while it is alive.</summary>
    public sealed class LogCapture : IDisposable
    {
        public readonly List<string> Lines = new List<string>();

        public LogCapture()
        {
            Application.logMessageReceived += OnLog;
        }

        private void OnLog(string condition, string stackTrace, LogType type)
        {
            Lines.Add(condition);
        }

        public void Dispose()
        {
            Application.logMessageReceived -= OnLog;
        }
    }
}
