using QFSW.QC;
using UnityEngine;

namespace PhantomBrigade
{
    /// <summary>
    /// Logging for debug commands: always to the log, and also to the in-game console while
    /// logToConsole is set.
    /// </summary>
    public static class DebugHelper
    {
        public static bool logToConsole = false;

        public static void Log(string message)
        {
            Debug.Log(message);
            if (logToConsole && QuantumConsole.Instance != null)
                QuantumConsole.Instance.LogToConsole(message);
        }

        public static void LogWarning(string message)
        {
            Debug.LogWarning(message);
            if (logToConsole && QuantumConsole.Instance != null)
                QuantumConsole.Instance.LogToConsole("Warning: " + message);
        }
    }
}
