// Stand-in for the crash reporting service's client: logs each error report it would send, and sends nothing.
using System;
using UnityEngine;

namespace BugSplat
{
    /// <summary>An error report as it would be sent; its description can be edited before sending.</summary>
    public class Report
    {
        public string description;
    }

    public class Reporter
    {
        public string database;
        public string app;
        public string version;
        public bool generateScreenshot;
        public bool generateLogFile;

        private Action<bool, string> callback;
        private bool initialized;

        public void SetCallback(Action<bool, string> callback)
        {
            this.callback = callback;
        }

        /// <summary>Starts watching the log: each exception logged becomes a report, written to standard error and not sent.</summary>
        public void Initialize(GameObject gameObject)
        {
            if (initialized)
                return;
            initialized = true;
            Application.logMessageReceived += OnLogMessage;
        }

        private void OnLogMessage(string condition, string stackTrace, LogType type)
        {
            if (type != LogType.Exception)
                return;
            string report = $"{app} {version} ({database}): {condition}\n{stackTrace}";
            Console.Error.WriteLine("Crash report (not sent): " + report);
            callback?.Invoke(false, report);
        }
    }
}

namespace BugSplatUnity
{
    public static class BugSplatUnity
    {
        /// <summary>Sets up native crash capture; there is none headless, so the details are only logged.</summary>
        public static void Init(string company, string database, string product, string version, string description)
        {
            Debug.Log($"Crash reporting for {company} {product} {version} (database {database}) is local only: reports are logged, not sent");
        }

        /// <summary>Asks for a test crash in native code; there is no native code here, so it is logged instead.</summary>
        public static void NativeCrash()
        {
            Debug.LogWarning("Native test crash requested; there is no native code to crash");
        }
    }
}
