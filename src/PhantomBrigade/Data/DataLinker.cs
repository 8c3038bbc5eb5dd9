using System;
using System.IO;
using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// One settings container of type T, read from one YAML file (see Paths.GetLinkerPath) on
    /// first use and kept in data for every caller; LoadData reads it again. A missing or broken
    /// file leaves the defaults the container declares. The container's load and save hooks run
    /// around reading and writing (a keyed container gets the file name as its key).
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

            dataInternal = loaded;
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
