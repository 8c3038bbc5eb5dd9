// Stand-in for the engine's Application: always playing; folders under $GAME_DATA_DIR (default ~/.local/share/game-data), the data folder at $GAME_DATA_PATH when set; Quit stops the loop.
using System;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Action quitting;

        internal static bool HasLogListeners => logMessageReceived != null || logMessageReceivedThreaded != null;
        /// <summary>
        /// Both events run on the calling thread, the threaded one first. Unity raises
        /// logMessageReceived only on the main thread.
        /// </summary>
        internal static void OnLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }

        static string s_Root;
        static string Root
        {
            get
            {
                if (s_Root != null) return s_Root;
                string root = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                if (string.IsNullOrEmpty(root))
                    root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "game-data");
                s_Root = Path.GetFullPath(root);
                return s_Root;
            }
        }
        static string Folder(params string[] parts)
        {
            string path = Path.Combine(Root, Path.Combine(parts));
            Directory.CreateDirectory(path);
            return path.Replace('\\', '/');
        }

        // The application's data folder as the game ships it; the host points GAME_DATA_PATH at it.
        public static string dataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                return string.IsNullOrEmpty(path) ? Folder("Data") : Path.GetFullPath(path).Replace('\\', '/');
            }
        }
        /// <summary>
        /// This path always sits under the root's Data folder, even when GAME_DATA_PATH moves
        /// dataPath. In a Unity standalone player it lies inside dataPath.
        /// </summary>
        public static string streamingAssetsPath => Folder("Data", "StreamingAssets");
        public static string persistentDataPath => Folder("Persistent");
        public static string temporaryCachePath => Folder("Cache");
        public static string consoleLogPath => Path.Combine(Folder("Logs"), "Player.log").Replace('\\', '/');

        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static int targetFrameRate { get; set; } = -1;

        static Assembly Entry => Assembly.GetEntryAssembly() ?? typeof(Application).Assembly;
        /// <summary>
        /// Product name, company name and version come from the entry assembly's attributes,
        /// falling back to its name, its version or an empty string. Unity reads these from the
        /// player settings.
        /// </summary>
        public static string productName => Entry.GetCustomAttribute<AssemblyProductAttribute>()?.Product ?? Entry.GetName().Name;
        public static string companyName => Entry.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company ?? "";
        public static string version => Entry.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? Entry.GetName().Version?.ToString() ?? "";

        public static void Quit() => Quit(0);
        public static void Quit(int exitCode)
        {
            PlayerLoopRunner.exitCode = exitCode;
            if (PlayerLoopRunner.quitRequested) return;
            PlayerLoopRunner.quitRequested = true;
            PlayerLoopRunner.SendQuit();
            quitting?.Invoke();
            PlayerPrefs.Save();
        }

        // There is no browser here: the request is logged.
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);
    }
}
