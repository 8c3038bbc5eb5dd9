using System;
using System.IO;
using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// One settings container of type T, read from one YAML file (see Paths.GetLinkerPath) on
    /// first use and kept in data for every caller; LoadData reads it again. A missing or broken
    /// file leaves the defaults the container declares. The loaded mods' override and edits of the file apply,
    /// as to a multi-linker's entries. The container's load and save hooks run around reading and writing
    /// (a keyed container gets the file name as its key).
    /// </summary>
    public class DataLinker<T> : MonoBehaviour where T : class, new()
    {
        private static readonly Type dataType = typeof(T);

        private static T dataInternal;
        private static bool loadedOnce = false;

        public static T data
        {
            get
            {
                if (!loadedOnce)
                    LoadData();
                return dataInternal;
            }
        }

        public static void LoadData()
        {
            loadedOnce = true;

            Paths.GetLinkerPath(dataType, out string folder, out string filename);
            T loaded = UtilitiesYAML.LoadDataFromFile<T>(folder, filename, true, true);
            if (loaded == null)
            {
                Debug.LogWarning($"Using defaults for {dataType.Name}: {folder}/{filename} could not be read");
                loaded = new T();
            }

            string key = Path.GetFileNameWithoutExtension(filename);
            var entries = new System.Collections.Generic.Dictionary<string, T> { [key] = loaded };
            Mods.ModManager.ProcessConfigMods(entries, LoadData);
            dataInternal = entries.TryGetValue(key, out loaded) ? loaded : new T();
            DataMultiLinkerUtility.RegisterTextResolution(dataType, ResolveText);
            ResolveText();
        }

        /// <summary>
        /// A one-file container reads its text in its after-load hook, so it runs after loading and again
        /// whenever the language changes.
        /// </summary>
        private static void ResolveText()
        {
            Paths.GetLinkerPath(dataType, out _, out string filename);
            if (dataInternal is DataContainerUnique unique)
                unique.OnAfterDeserialization();
            else if (dataInternal is DataContainer container)
                container.OnAfterDeserialization(Path.GetFileNameWithoutExtension(filename));
        }

        public static void SaveData()
        {
            if (dataInternal == null)
            {
                Debug.LogWarning($"Can't save {dataType.Name}: nothing is loaded");
                return;
            }

            Paths.GetLinkerPath(dataType, out string folder, out string filename);
            if (dataInternal is DataContainerUnique unique)
                unique.OnBeforeSerialization();
            else if (dataInternal is DataContainer container)
                container.OnBeforeSerialization();
            UtilitiesYAML.SaveDataToFile(folder, filename, dataInternal, true);
        }
    }
}
