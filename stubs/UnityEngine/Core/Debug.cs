// Stand-in for Unity's engine: Debug (to standard output), Application, LogType. Not Unity's code; only what World Builder calls.
using System;
using System.IO;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
        public UnityException(string message, Exception innerException) : base(message, innerException) { }
    }

    public static class Debug
    {
        static readonly object s_Lock = new object();

        static string Text(object message)
        {
            return message == null ? "Null" : message.ToString();
        }

        internal static void Write(string condition, string stackTrace, LogType type)
        {
            string prefix = type == LogType.Warning ? "Warning: " : type == LogType.Error ? "Error: " : type == LogType.Assert ? "Assert: " : type == LogType.Exception ? "Exception: " : "";
            lock (s_Lock)
            {
                Console.Out.WriteLine(prefix + condition + (type == LogType.Exception && !string.IsNullOrEmpty(stackTrace) ? Environment.NewLine + stackTrace : ""));
                Console.Out.Flush();
                Application.RaiseLog(condition, stackTrace ?? "", type);
            }
        }

        public static void Log(object message) { Write(Text(message), "", LogType.Log); }
        public static void Log(object message, Object context) { Log(message); }
        public static void LogWarning(object message) { Write(Text(message), "", LogType.Warning); }
        public static void LogWarning(object message, Object context) { LogWarning(message); }
        public static void LogError(object message) { Write(Text(message), "", LogType.Error); }
        public static void LogError(object message, Object context) { LogError(message); }

        public static void LogException(Exception exception)
        {
            Write(exception.GetType().Name + ": " + exception.Message, exception.StackTrace, LogType.Exception);
        }

        public static void LogException(Exception exception, Object context) { LogException(exception); }

        public static void Assert(bool condition)
        {
            if (!condition)
            {
                Write("Assertion failed", "", LogType.Assert);
            }
        }

        public static void Assert(bool condition, object message)
        {
            if (!condition)
            {
                Write(Text(message), "", LogType.Assert);
            }
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }

        static string s_Root = Path.Combine(Path.GetTempPath(), "WorldBuilder-StandIn");

        // Stand-in only (not Unity's API): moves every application folder under the given root folder.
        public static void SetRoot(string folder)
        {
            s_Root = folder;
        }

        static string Folder(params string[] parts)
        {
            string path = Path.Combine(s_Root, Path.Combine(parts));
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// Each read creates the folder under the root given to SetRoot if it is absent; Unity
        /// returns fixed locations of the installed player instead.
        /// </summary>
        public static string dataPath { get { return Folder("Data"); } }
        public static string streamingAssetsPath { get { return Folder("Data", "StreamingAssets"); } }
        public static string temporaryCachePath { get { return Folder("TemporaryCache"); } }

        public static bool isPlaying { get { return true; } }
        /// <summary>
        /// A fixed value in this stub; Unity returns the version set in the project's player
        /// settings.
        /// </summary>
        public static string version { get { return "1.0"; } }

        /// <summary>
        /// Only logs the link; Unity hands it to the operating system to open.
        /// </summary>
        public static void OpenURL(string url)
        {
            Debug.Log("Application.OpenURL: " + url);
        }

        /// <summary>
        /// Only logs, and the program runs on; in Unity the player shuts down.
        /// </summary>
        public static void Quit()
        {
            Debug.Log("Application.Quit");
        }

        public static void Quit(int exitCode)
        {
            Debug.Log("Application.Quit(" + exitCode + ")");
        }
    }
}
