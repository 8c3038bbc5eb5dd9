using System.Collections.Generic;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// The part sockets units have (from the socket library) and the part presets that fit them.
    /// </summary>
    public static class DataHelperUnitEquipment
    {
        /// <summary>
        /// Every socket key, in library order.
        /// </summary>
        public static List<string> GetSockets()
        {
            var result = new List<string>();
            var data = DataMultiLinker<DataContainerPartSocket>.data;
            if (data != null)
                result.AddRange(data.Keys);
            return result;
        }

        /// <summary>
        /// The sockets marked as body sockets (the ones a unit can't work without).
        /// </summary>
        public static HashSet<string> GetSocketsBodySet()
        {
            var result = new HashSet<string>();
            var data = DataMultiLinker<DataContainerPartSocket>.data;
            if (data == null)
                return result;

            foreach (var kvp in data)
            {
                if (kvp.Value != null && kvp.Value.body)
                    result.Add(kvp.Key);
            }
            return result;
        }

        public static string[] GetSocketsBody()
        {
            var set = GetSocketsBodySet();
            var result = new string[set.Count];
            set.CopyTo(result);
            return result;
        }

        /// <summary>
        /// Keys of the part presets that fit the socket, hidden ones left out when asked.
        /// </summary>
        public static List<string> GetPartPresetsForSocket(string socket, bool skipHidden)
        {
            var result = new List<string>();
            var data = DataMultiLinker<DataContainerPartPreset>.data;
            if (data == null || string.IsNullOrEmpty(socket))
                return result;

            foreach (var kvp in data)
            {
                var preset = kvp.Value;
                if (preset == null || (skipHidden && preset.hidden))
                    continue;

                var sockets = preset.socketsProcessed ?? preset.sockets;
                if (sockets != null && sockets.Contains(socket))
                    result.Add(kvp.Key);
            }
            return result;
        }

        /// <summary>
        /// Part presets that fit the socket and pass the tag filter (a tag mapped to true must be
        /// present, one mapped to false absent). With a unit blueprint, the socket must belong to
        /// it. Faction branches hold no part constraints, so the branch does not narrow the list.
        /// </summary>
        public static List<string> FilterPartPresetsForSocketGroup(string socket, SortedDictionary<string, bool> tags, string unitBlueprint, string factionBranch)
        {
            var result = new List<string>();
            if (string.IsNullOrEmpty(socket))
                return result;

            if (!string.IsNullOrEmpty(unitBlueprint))
            {
                var blueprint = DataMultiLinker<DataContainerUnitBlueprint>.GetEntry(unitBlueprint, false);
                if (blueprint == null || blueprint.sockets == null || !blueprint.sockets.ContainsKey(socket))
                    return result;
            }

            foreach (var key in GetPartPresetsForSocket(socket, true))
            {
                var preset = DataMultiLinker<DataContainerPartPreset>.GetEntry(key, false);
                var presetTags = preset?.tagsProcessed ?? preset?.tags;

                bool passed = true;
                if (tags != null)
                {
                    foreach (var kvp in tags)
                    {
                        bool present = presetTags != null && presetTags.Contains(kvp.Key);
                        if (present != kvp.Value)
                        {
                            passed = false;
                            break;
                        }
                    }
                }

                if (passed)
                    result.Add(key);
            }

            return result;
        }
    }
}
