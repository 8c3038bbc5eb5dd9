// Stand-in for the console library's console component: keeps the console text, runs typed lines through the command processor, opens and closes; draws nothing.
using System;
using System.Collections;
using System.Text;
using UnityEngine;

namespace QFSW.QC
{
    public class QuantumConsole : MonoBehaviour
    {
        public static QuantumConsole Instance { get; private set; }

        /// <summary>True when a console exists and is open.</summary>
        public static bool IsActiveSafe => Instance != null && Instance.IsActive;

        public bool IsActive { get; private set; }

        public event Action OnActivate;
        public event Action OnDeactivate;
        /// <summary>Raised with each piece of text written to the console.</summary>
        public event Action<string> OnLog;

        private readonly StringBuilder consoleText = new StringBuilder();

        public string ConsoleText => consoleText.ToString();

        protected virtual void Awake()
        {
            if (Instance == null)
                Instance = this;
            QuantumConsoleProcessor.GenerateCommandTable();
        }

        protected virtual void OnDestroy()
        {
            if (Instance == this)
                Instance = null;
        }

        public void Activate()
        {
            if (IsActive)
                return;
            IsActive = true;
            OnActivate?.Invoke();
        }

        public void Deactivate()
        {
            if (!IsActive)
                return;
            IsActive = false;
            OnDeactivate?.Invoke();
        }

        public void LogToConsole(string logText, bool newLine = true)
        {
            if (logText == null)
                return;
            if (newLine && consoleText.Length > 0)
                consoleText.Append('\n');
            consoleText.Append(logText);
            OnLog?.Invoke(logText);
        }

        /// <summary>
        /// Runs a typed line: echoes it, invokes the command and writes its result, or the reason it
        /// failed, to the console. Returns what the command returned.
        /// </summary>
        public object InvokeCommand(string command)
        {
            if (string.IsNullOrWhiteSpace(command))
                return null;

            LogToConsole("> " + command.Trim());
            try
            {
                object result = QuantumConsoleProcessor.InvokeCommand(command);
                if (result != null)
                    LogToConsole(Format(result));
                return result;
            }
            catch (Exception e)
            {
                LogToConsole(e.Message);
                return null;
            }
        }

        private static string Format(object value)
        {
            if (value is string s)
                return s;
            if (value is IEnumerable items)
            {
                StringBuilder sb = new StringBuilder();
                foreach (object item in items)
                {
                    if (sb.Length > 0)
                        sb.Append(", ");
                    sb.Append(item);
                }
                return sb.ToString();
            }
            return value.ToString();
        }
    }
}
