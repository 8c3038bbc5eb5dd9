/*
 * Lets a generic dictionary survive Unity serialization. Before saving, it copies its entries into
 * a serialized list of key/value structs. After loading, it rebuilds the dictionary from that
 * list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade
{
    public abstract class UnitySerializedDictionary<TKey, TValue> : Dictionary<TKey, TValue>, ISerializationCallbackReceiver
    {
        [SerializeField]
        private List<KeyValueData> keyValueData = new List<KeyValueData>();

        // Save the dictionary to list
        public void OnBeforeSerialize()
        {
            keyValueData.Clear();
            foreach (KeyValuePair<TKey, TValue> kvp in this)
            {
                keyValueData.Add(new KeyValueData { key = kvp.Key, value = kvp.Value });
            }
        }

        // Load the dictionary from list
        public void OnAfterDeserialize()
        {
            Clear();
            foreach (KeyValueData kvp in keyValueData)
            {
                // The indexer overwrites an existing entry instead of throwing, so a duplicate key
                // in the list keeps its last value.
                this[kvp.key] = kvp.value;
            }
        }

        [System.Serializable]
        private struct KeyValueData
        {
            public TKey key;
            public TValue value;
        }
    }
}
