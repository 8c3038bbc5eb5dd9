/*
 * Describes one credits group as a text-bearing container with a priority, header text, body text
 * and name entries. ResolveText fills the header, the localized body and each entry's title from
 * the ui_credits collection, using keys built from the container key plus a suffix. ConvertToText
 * flattens the entry names into the unlocalized body, one name per line, and then drops the list.
 */
using System;
using System.Collections.Generic;
using YamlDotNet.Serialization;

using UnityEngine;
using Random = System.Random;

namespace PhantomBrigade.Data
{
    public class DataContainerCreditsGroup : DataContainerWithText
    {
        public int priority;

        [YamlIgnore]
        public string headerText;
        
        [Multiline(10)]
        public string bodyTextUnlocalized;
        public DataBlockStringNonSerializedLong bodyTextLocalized;

        public List<DataBlockCreditsEntry> entries;

        private void Sort()
        {
            if (entries != null)
            {
                // Ordinal comparison sorts by raw character codes, case-sensitive and
                // culture-independent, so "Zed" sorts before "adam".
                entries.Sort((x, y) => String.Compare(x.name, y.name, StringComparison.Ordinal));
            }
        }

        private void ConvertToText()
        {
            if (entries != null)
            {
                bodyTextLocalized = null;
                bodyTextUnlocalized = string.Empty;
                
                for (int i = 0; i < entries.Count; i++)
                {
                    // The newline goes before every name except the first, so entries A, B, C give
                    // "A\nB\nC" with no trailing break; a null entry still adds its newline and
                    // leaves an empty line.
                    if (i > 0)
                    {
                        bodyTextUnlocalized += "\n";
                    }

                    var entry = entries[i];
                    if (entry != null)
                    {
                        bodyTextUnlocalized += entry.name;
                    }
                }
                
                // With entries cleared, a second call does nothing, and ResolveText no longer sets
                // any titles.
                entries = null;
            }
        }

        public override void ResolveText()
        {
            headerText = DataManagerText.GetText("ui_credits", key + "__header", false);

            // The localized body is filled only if the block already exists, and ConvertToText
            // sets it to null.
            if (bodyTextLocalized != null)
            {
                bodyTextLocalized.s = DataManagerText.GetText("ui_credits", key + "__text", false);
            }

            if (entries != null)
            {
                foreach (var entry in entries)
                {
                    if (entry != null && !string.IsNullOrEmpty(entry.titleKey))
                    {
                        entry.titleText = DataManagerText.GetText("ui_credits", key + "__title_" + entry.titleKey, false);
                    }
                }
            }
        }
    }
}
