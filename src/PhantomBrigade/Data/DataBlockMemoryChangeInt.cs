/*
 * Describes one integer memory change on a key, by default an Offset with value 1.
 */
using System;
using UnityEngine;

namespace PhantomBrigade.Data
{
    [System.Serializable]
    public class DataBlockMemoryChangeInt
    {
        public string key;
        public DictionaryEntryChangeInt change = DictionaryEntryChangeInt.Offset;
        public int value = 1;
        
    }
}
