// Stand-in for the runtime patching library's collection helpers: adds the entries of one dictionary to another.
using System.Collections.Generic;

namespace MonoMod.Utils
{
    public static class DictionaryExtensions
    {
        /// <summary>Copies every entry of the other dictionary in, replacing entries with the same key.</summary>
        public static Dictionary<TKey, TValue> AddRange<TKey, TValue>(this Dictionary<TKey, TValue> dict, Dictionary<TKey, TValue> other)
        {
            foreach (KeyValuePair<TKey, TValue> entry in other)
                dict[entry.Key] = entry.Value;
            return dict;
        }
    }
}
