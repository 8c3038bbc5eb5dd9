using System;
using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// One settings container of type T, read from one YAML file (see Paths.GetLinkerPath) on
    /// first use and kept in data for every caller; LoadData reads it again. A missing or broken
    /// file leaves the defaults the container declares.
    /// </summary>
    public class DataLinker<T> : MonoBehaviour where T : DataContainerUnique, new()
    {
        public static readonly Type dataType = typeof(T);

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
            dataInternal.OnAfterDeserialization();
        }

        public static void SaveData()
        {
            if (dataInternal == null)
            {
                Debug.LogWarning($"Can't save {dataType.Name}: nothing is loaded");
                return;
            }

            Paths.GetLinkerPath(dataType, out string folder, out string filename);
            dataInternal.OnBeforeSerialization();
            UtilitiesYAML.SaveDataToFile(folder, filename, dataInternal, true);
        }
    }
}
