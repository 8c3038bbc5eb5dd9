using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Collection helpers: random picks, weighted picks, shuffling and index checks.
/// </summary>
public static class UtilityCollections
{
    /// <summary>
    /// A random entry, each equally likely; the default value for a null or empty list.
    /// </summary>
    public static T GetRandomEntry<T>(this IList<T> list)
    {
        if (list == null || list.Count == 0)
            return default(T);
        return list[Random.Range(0, list.Count)];
    }

    /// <summary>
    /// A random key, each as likely as its share of the total weight; keys with a weight of zero
    /// or less are never picked. The default value when no key has weight.
    /// </summary>
    public static T GetRandomWeighted<T>(this IDictionary<T, float> weights)
    {
        if (weights == null || weights.Count == 0)
            return default(T);

        float total = 0f;
        foreach (var pair in weights)
        {
            if (pair.Value > 0f)
                total += pair.Value;
        }
        if (total <= 0f)
            return default(T);

        float roll = Random.Range(0f, total);
        T last = default(T);
        foreach (var pair in weights)
        {
            if (pair.Value <= 0f)
                continue;
            last = pair.Key;
            if (roll < pair.Value)
                return pair.Key;
            roll -= pair.Value;
        }
        // Rounding can leave the roll just past the last weight.
        return last;
    }

    /// <summary>
    /// Puts the entries in a random order in place (Fisher-Yates).
    /// </summary>
    public static void Shuffle<T>(this IList<T> list)
    {
        if (list == null)
            return;
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = Random.Range(0, i + 1);
            T temp = list[i];
            list[i] = list[j];
            list[j] = temp;
        }
    }

    /// <summary>
    /// False for a null list or an index outside it.
    /// </summary>
    public static bool IsValidIndex<T>(this IList<T> list, int index)
    {
        return list != null && index >= 0 && index < list.Count;
    }

    public static bool IsNullOrEmpty<T>(this ICollection<T> collection)
    {
        return collection == null || collection.Count == 0;
    }
}
