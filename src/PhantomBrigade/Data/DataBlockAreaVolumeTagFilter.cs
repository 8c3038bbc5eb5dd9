/*
 * Picks a random processed volume of the current combat area whose tags satisfy every entry in
 * tagRequirements, skipping volumes whose keys are occupied. It runs only in play mode with a
 * combat area key on the persistent context. Matches are gathered into a static list, and the
 * chosen volume's key is returned.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.Data
{
    [Serializable]
    public class DataBlockAreaVolumeTagFilter : IDataBlockAreaVolumeProvider
    {
        /// <summary>
        /// Static scratch list shared by all instances; it is cleared at the start of each search.
        /// </summary>
        private static List<DataBlockAreaVolumeTagged> volumesFound = new List<DataBlockAreaVolumeTagged>();
        
        /// <summary>
        /// Maps a tag name to whether it must be present (true) or absent (false); a null or empty
        /// map makes every search fail.
        /// </summary>
        public SortedDictionary<string, bool> tagRequirements = new SortedDictionary<string, bool>()
        {
            {"example", true}
        };
        
        public bool TryGetVolumeData(HashSet<string> keysOccupied, SortedDictionary<string, string> stateVolumes, out string volumeKey)
        {
            volumeKey = null;
            
            if (!Application.isPlaying || tagRequirements == null || tagRequirements.Count == 0)
            {
                return false;
            }

            var persistentEntity = Contexts.sharedInstance.persistent;
            if (!persistentEntity.hasCombatAreaKey)
            {
                return false;
            }

            var data = DataMultiLinker<DataContainerCombatArea>.GetEntry(persistentEntity.combatAreaKey.s, true);
            if (data == null || data.volumesProc == null)
            {
                return false;
            }

            bool anyKeysOccupied = keysOccupied != null && keysOccupied.Count > 0;

            volumesFound.Clear();
            foreach (var kvp in data.volumesProc)
            {
                string key = kvp.Key;
                if (anyKeysOccupied && keysOccupied.Contains(key))
                {
                    continue;
                }
                
                var blockVolume = kvp.Value;
                
                bool valid = false;
                { 
                    var tags = blockVolume.tags;
                    // A null tag set is treated as having no tags, so any requirement set to true
                    // rejects the volume.
                    bool anyTags = tags != null;

                    foreach (var requirement in tagRequirements)
                    {
                        var requiredKey = requirement.Key;
                        var requiredVal = requirement.Value;

                        // A requirement fails when the tag's presence differs from the required
                        // value. With {"a": true, "b": false}, tags {"a"} pass, but tags {"a",
                        // "b"} fail on b.
                        if ((anyTags && tags.Contains(requiredKey)) != requiredVal)
                        {
                            valid = true;
                            break;
                        }
                    }
                }
                
                // valid is true when some requirement failed, so those volumes are skipped.
                if (valid)
                {
                    continue;
                }
                
                volumesFound.Add(blockVolume);
            }

            if (volumesFound.Count == 0)
            {
                return false;
            }

            // One match is picked at random; if its data is null the call fails rather than trying
            // another match.
            var randomVolume = volumesFound.GetRandomEntry();
            if (randomVolume.data == null)
            {
                return false;
            }

            volumeKey = randomVolume.key;
            return true;
        }

        public override string ToString()
        {
            return $"Volume search by tag filter: {tagRequirements.ToStringFormattedKeyValuePairs()}";
        }
    }
}
