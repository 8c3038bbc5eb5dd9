using System;
using System.Text;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// The layout of the data folders, relative to the application folder. A linker reads one
    /// file, a multi-linker reads one file per entry from its folder, keyed by the file name.
    /// </summary>
    public static class Paths
    {
        public const string configs = "Configs";
        public const string data = "Configs/Data";
        public const string settings = "Configs/Data/Settings";
        /// <summary> Per type, a map from keys entries had in older versions to their current keys. </summary>
        public const string keyUpgrades = "Configs/Data/KeyUpgrades";
        /// <summary>
        /// A folder per combat area (named by its key) holding its level content, one file per channel;
        /// beside the areas' own folder, which is read with its subfolders, so it is never taken for entries.
        /// </summary>
        public const string levels = "Configs/Data/combat_area_levels";
        public const string text = "Configs/Text";
        public const string textLibrary = "Configs/Text/Library";
        public const string textLocalizations = "Configs/Text/Localizations";
        public const string textSectors = "Sectors";
        public const string textCore = "core.yaml";
        public const string extension = ".yaml";

        private const string prefixContainer = "DataContainer";
        private const string prefixBlock = "DataBlock";
        private const string prefixSettings = "Settings";

        /// <summary>
        /// The file name of a container type without its prefix, in lower case words joined by
        /// underscores: DataContainerUnitPreset gives "unit_preset", DataBlockOverworldPatrol
        /// "overworld_patrol".
        /// </summary>
        public static string GetDataName(Type type)
        {
            string name = type.Name;
            if (name.StartsWith(prefixContainer, StringComparison.Ordinal) && name.Length > prefixContainer.Length)
                name = name.Substring(prefixContainer.Length);
            else if (name.StartsWith(prefixBlock, StringComparison.Ordinal) && name.Length > prefixBlock.Length)
                name = name.Substring(prefixBlock.Length);
            return ToSnakeCase(name);
        }

        /// <summary>
        /// Folder and file name of a linker's one file. Settings containers (DataContainerSettingsDebug)
        /// sit in the settings folder under their last words ("debug.yaml"); the rest in the data folder.
        /// </summary>
        public static void GetLinkerPath(Type type, out string folder, out string filename)
        {
            string name = type.Name;
            string prefix = prefixContainer + prefixSettings;
            if (name.StartsWith(prefix, StringComparison.Ordinal) && name.Length > prefix.Length)
            {
                folder = settings;
                filename = ToSnakeCase(name.Substring(prefix.Length)) + extension;
            }
            else
            {
                folder = data;
                filename = GetDataName(type) + extension;
            }
        }

        /// <summary>
        /// Folder of a multi-linker's entries: the data folder plus the container name ("Configs/Data/unit_preset").
        /// </summary>
        public static string GetMultiLinkerFolder(Type type)
        {
            return data + "/" + GetDataName(type);
        }

        private static string ToSnakeCase(string name)
        {
            var sb = new StringBuilder(name.Length + 8);
            for (int i = 0; i < name.Length; i++)
            {
                char c = name[i];
                if (char.IsUpper(c))
                {
                    // A new word starts at an upper case letter after a lower case one or a digit,
                    // or before a lower case one in a run of capitals ("UIScreen" gives "ui_screen").
                    bool afterLower = i > 0 && (char.IsLower(name[i - 1]) || char.IsDigit(name[i - 1]));
                    bool endOfRun = i > 0 && char.IsUpper(name[i - 1]) && i + 1 < name.Length && char.IsLower(name[i + 1]);
                    if (afterLower || endOfRun)
                        sb.Append('_');
                    sb.Append(char.ToLowerInvariant(c));
                }
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
