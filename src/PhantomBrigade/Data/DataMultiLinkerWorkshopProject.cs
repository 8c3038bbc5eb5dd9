using System;
using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.Data
{
    [ExecuteInEditMode]
    public class DataMultiLinkerWorkshopProject : DataMultiLinker<DataContainerWorkshopProject>
    {
        /// <summary> The text sector whose entries any project can use, e.g. "body_sub". </summary>
        private const string sectorShared = "workshop_shared";
        private const string suffixHeader = "_header";
        private const string suffixSubtitle = "_sub";
        private const string suffixDescription = "_text";

        /// <summary>
        /// Keys of the shared text entries by their use (named by suffix), read from the text library.
        /// </summary>
        public static List<string> textKeysSharedHeaders => GetSharedKeys(suffixHeader);
        public static List<string> textKeysSharedSubtitles => GetSharedKeys(suffixSubtitle);
        public static List<string> textKeysSharedDescriptions => GetSharedKeys(suffixDescription);

        private static List<string> GetSharedKeys(string suffix)
        {
            var result = new List<string>();
            var sector = DataManagerText.GetLibrarySector(sectorShared);
            if (sector == null || sector.entries == null)
                return result;

            foreach (var kvp in sector.entries)
            {
                if (kvp.Key.EndsWith(suffix, StringComparison.Ordinal))
                    result.Add(kvp.Key);
            }
            return result;
        }
    }
}
