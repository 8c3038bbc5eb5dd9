/*
 * Two location providers that turn a provider setting into a location key for a scenario state.
 * One copies the key already registered for another state in stateLocations. The other checks a
 * named location against the current area's locationsProc and rejects it if it is already
 * occupied. Both return false with a null key outside play mode and on every failure. The resolved
 * state key appears only in warning messages. Both return a key rather than location data, so the
 * caller looks up the location itself.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    [Serializable]
    public class DataBlockAreaLocationFromState : IDataBlockAreaLocationProvider
    {
        public string stateKey;

        public bool TryGetLocationData(string stateKeyResolved, HashSet<string> keysOccupied, SortedDictionary<string, string> stateLocations, out string locationKey)
        {
            locationKey = null;

            // Outside play mode this fails silently, with no warning.
            if (!Application.isPlaying)
                return false;

            // stateLocations is dereferenced here, so it must be non-null. An empty stateKey and
            // an unregistered stateKey are treated the same way.
            if (String.IsNullOrEmpty(stateKey) || !stateLocations.ContainsKey(stateKey))
            {
                Debug.LogWarning($"State {stateKeyResolved} resolving location | Failed to copy existing location: nothing registered for state [{stateKey}]");
                return false;
            }

            // Copies the other state's location key as-is, without checking keysOccupied.
            locationKey = stateLocations[stateKey];
            return true;
        }

        public override string ToString()
        {
            return $"Volume search from state: {stateKey}";
        }
    }

    [Serializable]
    public class DataBlockAreaLocationKey : IDataBlockAreaLocationProvider
    {
        public string key;

        public bool TryGetLocationData(string stateKeyResolved, HashSet<string> keysOccupied, SortedDictionary<string, string> stateLocations, out string locationKey)
        {
            locationKey = null;

            // Unlike the failures below, an empty key fails here without logging a warning.
            if (!Application.isPlaying || string.IsNullOrEmpty(key))
                return false;

            DataContainerCombatArea areaData = ScenarioUtility.GetCurrentArea();

            if (areaData == null)
            {
                Debug.LogWarning($"State {stateKeyResolved} resolving location | Failed to get location {key}: no current area found");
                return false;
            }

            // Succeeds only if the area has a proc location table, it holds this key, and both the
            // entry and its inner data are non-null.
            if (areaData.locationsProc == null || String.IsNullOrEmpty(key) || !areaData.locationsProc.TryGetValue(key, out DataBlockAreaLocationTagged locationData) || locationData == null || locationData.data == null)
            {
                Debug.LogWarning($"State {stateKeyResolved} resolving location | Failed to get location {key}: no such location is registered in area {areaData.key}");
                return false;
            }

            // A null or empty keysOccupied means nothing is occupied. This method only reads the
            // set and does not mark the key as taken.
            if (keysOccupied != null && keysOccupied.Count > 0 && keysOccupied.Contains(key))
            {
                Debug.LogWarning($"State {stateKeyResolved} resolving location | Failed to get location {key}: this location is already occupied");
                return false;
            }

            // Returns the requested key itself. The location data checked above is not passed out.
            locationKey = key;
            return true;
        }

        public override string ToString()
        {
            return $"Location search by key: {key}";
        }
    }
}
