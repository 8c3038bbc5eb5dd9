using System.Collections.Generic;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Selection of tagged containers (IDataContainerTagged) by a tag filter: each tag of the filter
    /// maps to whether the container must have it (true) or must not (false).
    /// </summary>
    public static class DataTagUtility
    {
        /// <summary>
        /// Keys of the containers matching the filter, in key order. With requireAll every condition
        /// must hold, else one is enough; hidden containers are left out unless includeHidden is set;
        /// a limit above 0 stops the list at that many keys. An empty or missing filter matches nothing.
        /// </summary>
        public static List<string> GetKeysWithTags<T>(this SortedDictionary<string, T> data, IDictionary<string, bool> tags, bool processed, bool includeHidden, bool requireAll, int limit)
            where T : DataContainer
        {
            var result = new List<string>();
            if (data == null || tags == null || tags.Count == 0)
                return result;

            foreach (var kvp in data)
            {
                if (!(kvp.Value is IDataContainerTagged tagged) || (!includeHidden && tagged.IsHidden()))
                    continue;
                if (!IsMatching(tagged.GetTags(processed), tags, requireAll))
                    continue;

                result.Add(kvp.Key);
                if (limit > 0 && result.Count >= limit)
                    break;
            }
            return result;
        }

        /// <summary>
        /// The containers having every required tag and none of the excluded ones, hidden ones
        /// included, in key order.
        /// </summary>
        public static List<T> GetContainersWithTags<T>(SortedDictionary<string, T> data, IDictionary<string, bool> tags, bool processed)
            where T : DataContainer
        {
            var result = new List<T>();
            if (data == null || tags == null || tags.Count == 0)
                return result;

            foreach (var kvp in data)
            {
                if (kvp.Value is IDataContainerTagged tagged && IsMatching(tagged.GetTags(processed), tags, true))
                    result.Add(kvp.Value);
            }
            return result;
        }

        /// <summary>
        /// Collects every tag the containers carry (processed ones where present) into tags, and into
        /// tagsMap the keys of the containers carrying each tag. Both are cleared first.
        /// </summary>
        public static void RegisterTags<T>(SortedDictionary<string, T> data, ref HashSet<string> tags, ref Dictionary<string, HashSet<string>> tagsMap)
            where T : DataContainer
        {
            if (tags == null)
                tags = new HashSet<string>();
            if (tagsMap == null)
                tagsMap = new Dictionary<string, HashSet<string>>();
            tags.Clear();
            tagsMap.Clear();
            if (data == null)
                return;

            foreach (var kvp in data)
            {
                if (!(kvp.Value is IDataContainerTagged tagged))
                    continue;

                var tagsOfContainer = tagged.GetTags(true) ?? tagged.GetTags(false);
                if (tagsOfContainer == null)
                    continue;

                foreach (var tag in tagsOfContainer)
                {
                    if (string.IsNullOrEmpty(tag))
                        continue;

                    tags.Add(tag);
                    if (!tagsMap.TryGetValue(tag, out var keys))
                    {
                        keys = new HashSet<string>();
                        tagsMap.Add(tag, keys);
                    }
                    keys.Add(kvp.Key);
                }
            }
        }

        private static bool IsMatching(HashSet<string> tagsPresent, IDictionary<string, bool> filter, bool requireAll)
        {
            bool anyHolds = false;
            foreach (var kvp in filter)
            {
                bool present = tagsPresent != null && tagsPresent.Contains(kvp.Key);
                bool holds = present == kvp.Value;
                if (requireAll && !holds)
                    return false;
                anyHolds |= holds;
            }
            return anyHolds;
        }
    }
}
