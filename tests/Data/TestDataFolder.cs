using System;
using System.IO;
using System.Runtime.CompilerServices;

// The game keeps its state in statics (contexts, data linkers, the player loop): the test classes
// take turns rather than run side by side.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests.Data
{
    /// <summary>
    /// Points the engine stand-in's folders (Application.dataPath and the rest) at a fresh folder
    /// for this test run, before any test reads them, so tests never touch the user's game data;
    /// the folder is removed when the run ends.
    /// </summary>
    internal static class TestDataFolder
    {
        public static string root;

        [ModuleInitializer]
        internal static void Initialize()
        {
            root = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", root);
            AppDomain.CurrentDomain.ProcessExit += (sender, args) =>
            {
                try { Directory.Delete(root, true); }
                catch (IOException) { }
            };
        }
    }
}
