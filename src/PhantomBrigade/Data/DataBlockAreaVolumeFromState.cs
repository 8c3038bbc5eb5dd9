/*
 * Resolves a volume key by looking up stateKey in the caller's state-to-volume map, and only does
 * so in play mode.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.Data
{
    [Serializable]
    public class DataBlockAreaVolumeFromState : IDataBlockAreaVolumeProvider
    {
        public string stateKey;
        
        public bool TryGetVolumeData(HashSet<string> keysOccupied, SortedDictionary<string, string> stateVolumes, out string volumeKey)
        {
            volumeKey = null;
 
            if (!Application.isPlaying || string.IsNullOrEmpty(stateKey))
            {
                return false;
            }

            // keysOccupied is not consulted here, so a key that is already taken can still be
            // returned.
            if (!stateVolumes.ContainsKey(stateKey))
            {
                return false;
            }

            volumeKey = stateVolumes[stateKey];
            return true;
        }

        public override string ToString()
        {
            return $"Volume search from state: {stateKey}";
        }
    }
}
