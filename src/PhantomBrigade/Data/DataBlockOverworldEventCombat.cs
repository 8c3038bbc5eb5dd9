/*
 * Holds combat settings for an event: optional defaults to true, scenarioTagsFromTarget to false,
 * and scenarioTags stays null until set.
 */
using System.Collections.Generic;
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    public class DataBlockOverworldEventCombat
    {
        public bool optional = true;
        public bool scenarioTagsFromTarget;
        public SortedDictionary<string, bool> scenarioTags;
    }
}
