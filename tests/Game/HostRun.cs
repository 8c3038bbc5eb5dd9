using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;

namespace Tests.Game
{
    /// <summary>
    /// Runs the start (host/) as the README's command does, in its own process, with typed lines on standard input
    /// and the persistent folder in a temporary folder of the test's.
    /// </summary>
    internal static class HostRun
    {
        public sealed class Result
        {
            public string output;
            public int exitCode;
            public string persistent;
        }

        /// <summary>A fresh folder for what the game writes for its user; runs given the same one see each other's saves.</summary>
        public static string NewFolder()
        {
            string root = Path.Combine(Path.GetTempPath(), "game-host-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            return root;
        }

        // The repository's data/ folder, beside the tests' own folder, wherever the tests were built.
        private static string DataFolder([CallerFilePath] string source = "") =>
            Path.GetFullPath(Path.Combine(Path.GetDirectoryName(source), "..", "..", "data"));

        public static Result Run(params string[] lines) => RunIn(NewFolder(), lines);

        public static Result RunIn(string root, params string[] lines)
        {
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Host.dll"))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
            };
            start.Environment["GAME_DATA_DIR"] = root;
            start.Environment["GAME_DATA_PATH"] = DataFolder();
            using var process = Process.Start(start);
            var output = process.StandardOutput.ReadToEndAsync();
            foreach (string line in lines)
                process.StandardInput.WriteLine(line);
            process.StandardInput.Close();
            if (!process.WaitForExit(300_000))
                process.Kill(true);
            return new Result { output = output.Result, exitCode = process.ExitCode, persistent = Path.Combine(root, "Persistent") };
        }
    }
}
