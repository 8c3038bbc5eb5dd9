// Stand-in for the engine's Debug and logger: writes to the console and the player log file, honours unityLogger.logEnabled; debug drawing does nothing.
using System;
using System.IO;

namespace UnityEngine
{
    public interface ILogger
    {
        bool logEnabled { get; set; }
    }

    // Writes each entry to the console (logs and warnings to standard output, the rest to standard error) and to the
    // player log at Application.consoleLogPath (written afresh each run), and hands it to Application's log listeners.
    internal sealed class ConsoleLogger : ILogger
    {
        static readonly object s_Lock = new object();
        static StreamWriter s_File;
        public bool logEnabled { get; set; } = true;

        public void Write(LogType type, string message, string stackTrace = null)
        {
            if (!logEnabled) return;
            lock (s_Lock)
            {
                var w = type == LogType.Log || type == LogType.Warning ? Console.Out : Console.Error;
                w.WriteLine(type == LogType.Log ? message : $"[{type}] {message}");
                if (stackTrace != null) w.WriteLine(stackTrace);
                s_File ??= new StreamWriter(new FileStream(Application.consoleLogPath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite)) { AutoFlush = true };
                s_File.WriteLine(type == LogType.Log ? message : $"[{type}] {message}");
                if (stackTrace != null) s_File.WriteLine(stackTrace);
            }
            if (Application.HasLogListeners) Application.OnLog(message, stackTrace ?? Environment.StackTrace, type);
        }
    }

    public static class StackTraceUtility
    {
        public static string ExtractStackTrace() => Environment.StackTrace;
    }

    public static class Debug
    {
        static readonly ConsoleLogger s_Logger = new ConsoleLogger();
        public static ILogger unityLogger => s_Logger;
        /// <summary>
        /// Fixed at false here; in Unity it is true in the Editor and in development builds.
        /// </summary>
        public static bool isDebugBuild => false;

        static string Text(object message) => message?.ToString() ?? "Null";

        public static void Log(object message) => s_Logger.Write(LogType.Log, Text(message));
        /// <summary>
        /// The context is ignored here and in the other overloads that take one; Unity ties the
        /// entry to that object in the Editor console.
        /// </summary>
        public static void Log(object message, Object context) => s_Logger.Write(LogType.Log, Text(message));
        public static void LogWarning(object message) => s_Logger.Write(LogType.Warning, Text(message));
        public static void LogWarning(object message, Object context) => s_Logger.Write(LogType.Warning, Text(message));
        public static void LogError(object message) => s_Logger.Write(LogType.Error, Text(message));
        public static void LogError(object message, Object context) => s_Logger.Write(LogType.Error, Text(message));
        public static void LogFormat(string format, params object[] args) => s_Logger.Write(LogType.Log, string.Format(format, args));
        public static void LogWarningFormat(string format, params object[] args) => s_Logger.Write(LogType.Warning, string.Format(format, args));
        public static void LogException(Exception exception) => LogException(exception, null);
        public static void LogException(Exception exception, Object context) =>
            s_Logger.Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");

        /// <summary>
        /// Does nothing here; in Unity it pauses the Editor.
        /// </summary>
        public static void Break() { }
        /// <summary>
        /// These draw nothing here; Unity draws them in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
    }
}
