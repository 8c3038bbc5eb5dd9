/*
 * Holds custom values for each part in separate string-keyed tables for ints, floats, vectors and
 * strings, plus a set of flags. Any table may be null, and every getter treats a null table like a
 * missing key.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.Data
{
    [System.Serializable]
    public class DataBlockPartCustom
    {
        public SortedDictionary<string, int> ints;
        
        public SortedDictionary<string, float> floats;
        
        public SortedDictionary<string, Vector3> vectors;
        
        public SortedDictionary<string, string> strings;

        public HashSet<string> flags;

        /// <summary>
        /// Returns false for a null or empty key, a null set, or an absent flag.
        /// </summary>
        public bool IsFlagPresent(string key)
        {
            return !string.IsNullOrEmpty(key) && flags != null && flags.Contains(key);
        }

        /// <summary>
        /// Each TryGet follows the same pattern: when the key is null or empty, the table is null,
        /// or the key is absent, result is the type's default and false is returned. For example,
        /// TryGetFloat("x") with floats null yields false and 0.
        /// </summary>
        public bool TryGetInt(string key, out int result)
        {
            var exists = !string.IsNullOrEmpty(key) && ints != null && ints.ContainsKey(key);
            result = exists ? ints[key] : default;
            return exists;
        }

        public bool TryGetFloat(string key, out float result)
        {
            var exists = !string.IsNullOrEmpty(key) && floats != null && floats.ContainsKey(key);
            result = exists ? floats[key] : default;
            return exists;
        }

        /// <summary>
        /// A missing vector comes back as Vector3.zero, the default for the struct.
        /// </summary>
        public bool TryGetVector(string key, out Vector3 result)
        {
            var exists = !string.IsNullOrEmpty(key) && vectors != null && vectors.ContainsKey(key);
            result = exists ? vectors[key] : default;
            return exists;
        }

        public bool TryGetString(string key, out string result)
        {
            var exists = !string.IsNullOrEmpty(key) && strings != null && strings.ContainsKey(key);
            result = exists ? strings[key] : default;
            return exists;
        }
    }
}
