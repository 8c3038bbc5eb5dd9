using System.Collections.Generic;
using System.Globalization;
using PhantomBrigade.Data;

namespace Content.Code.Utility
{
    /// <summary>
    /// Reads the build description written at build time to Configs/buildinfo.yaml: dash-separated
    /// fields "year-month-day-time-version-build[_mode]-commit", e.g.
    /// "2023-05-14-1630-1.3.2-b812-abc". A mode suffix on the build field marks an experimental
    /// build. No file means a custom build with no info.
    /// </summary>
    public static class BuildInfoHelper
    {
        public const int indexVersion = 4;
        public const int indexBuild = 5;

        private static bool loaded;
        private static string buildInfo;

        public static string GetBuildInfo()
        {
            if (!loaded)
            {
                loaded = true;
                // The file is a one-field mapping ("data: ..."), read here as a plain dictionary.
                var info = UtilitiesYAML.LoadDataFromFile<Dictionary<string, string>>("Configs", "buildinfo.yaml", false);
                if (info != null)
                    info.TryGetValue("data", out buildInfo);
            }
            return buildInfo;
        }

        public static bool IsBuildExperimental()
        {
            string info = GetBuildInfo();
            if (string.IsNullOrEmpty(info))
                return false;
            string[] parts = info.Split('-');
            return UtilityMath.IsValidIndex(indexBuild, parts) && parts[indexBuild].Contains("_");
        }

        /// <summary>
        /// The three numbers of the version field, e.g. 1, 3 and 2 from "1.3.2"; a missing or
        /// unreadable number gives 0.
        /// </summary>
        public static void GetVersionNumbersFromString(string info, out int major, out int minor, out int patch)
        {
            major = minor = patch = 0;
            if (string.IsNullOrEmpty(info))
                return;

            string[] parts = info.Split('-');
            if (!UtilityMath.IsValidIndex(indexVersion, parts))
                return;

            string[] numbers = parts[indexVersion].Split('.');
            if (numbers.Length > 0)
                int.TryParse(numbers[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out major);
            if (numbers.Length > 1)
                int.TryParse(numbers[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out minor);
            if (numbers.Length > 2)
                int.TryParse(numbers[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out patch);
        }
    }
}
