/*
 * Loads difficulty settings and groups them by their group name, with each group's list ordered by
 * priority. The static constructor loads the library. The instance constructor registers text
 * handling under ui_difficulty_settings and hooks OnAfterDeserialization, which rebuilds
 * dataByGroup from the base dictionary.
 */
using PhantomBrigade.Data;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace PhantomBrigade.Data
{
    [ExecuteInEditMode]
    public class DataMultiLinkerDifficultySetting : DataMultiLinker<DataContainerDifficultySetting>
    {
        /// <summary>
        /// Reading the collections this linker derives loads the library first, which fills them.
        /// </summary>
        static DataMultiLinkerDifficultySetting()
        {
            LoadDataChecked();
        }

        public DataMultiLinkerDifficultySetting ()
        {
            DataMultiLinkerUtility.RegisterStandardTextHandling (dataType, ref textSectorKeys, "ui_difficulty_settings");
            DataMultiLinkerUtility.RegisterOnAfterDeserialization (dataType, OnAfterDeserialization);
        }

        /// <summary>
        /// Maps a group name to its settings; settings whose group is null or empty appear in no
        /// list.
        /// </summary>
        public static Dictionary<string, List<DataContainerDifficultySetting>> dataByGroup = new Dictionary<string, List<DataContainerDifficultySetting>> ();

        public static void OnAfterDeserialization ()
        {
            // Cleared first so a reload does not keep stale lists or add the same settings twice.
            dataByGroup.Clear ();

            foreach (KeyValuePair<string, DataContainerDifficultySetting> pair in DataMultiLinker<DataContainerDifficultySetting>.data)
            {
                DataContainerDifficultySetting setting = pair.Value;

                if (!string.IsNullOrEmpty (setting.group))
                {
                    // The first setting seen for a group creates that group's list, and later
                    // settings are appended to it.
                    if (dataByGroup.ContainsKey (setting.group))
                    {
                        dataByGroup[setting.group].Add (setting);
                    }
                    else
                    {
                        var newList = new List<DataContainerDifficultySetting> ();
                        newList.Add (setting);
                        dataByGroup.Add (setting.group, newList);
                    }
                }
            }

            foreach (KeyValuePair<string, List<DataContainerDifficultySetting>> pair in dataByGroup)
            {
                // Each list is sorted by ascending priority only after every setting has been
                // gathered, so priorities 2, 0, 1 end up as 0, 1, 2.
                pair.Value.Sort ( (x, y) => {return x.priority.CompareTo (y.priority);} );
            }
        }
    }
}
