/*
 * Resolves a volume key by name. It checks that the current combat area, read from the persistent
 * context, defines a processed volume under key that has data and is not already occupied.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.Data
{
    [Serializable]
    public class DataBlockAreaVolumeKey : IDataBlockAreaVolumeProvider
    {
        public string key;
        
        public bool TryGetVolumeData(HashSet<string> keysOccupied, SortedDictionary<string, string> stateVolumes, out string volumeKey)
        {
            volumeKey = null;

            // Outside play mode, or with no key set, nothing is resolved.
            if (!Application.isPlaying || string.IsNullOrEmpty(key))
            {
                return false;
            }

            var persistentEntity = Contexts.sharedInstance.persistent;
            if (!persistentEntity.hasCombatAreaKey)
            {
                return false;
            }

            var data = DataMultiLinker<DataContainerCombatArea>.GetEntry(persistentEntity.combatAreaKey.s, true);
            if (data == null || data.volumesProc == null || !data.volumesProc.ContainsKey(key))
            {
                return false;
            }

            var blockVolume = data.volumesProc[key];
            if (blockVolume.data == null)
            {
                return false;
            }
            
            // The occupied check runs last, after the area lookup; a null or empty set never
            // blocks the key.
            if (keysOccupied != null && keysOccupied.Count > 0 && keysOccupied.Contains(key))
            {
                return false;
            }

            // Returns the key field stored on the volume itself, not the lookup key.
            volumeKey = blockVolume.key;
            return true;
        }

        public override string ToString()
        {
            return $"Volume search by key: {key}";
        }
    }
}
