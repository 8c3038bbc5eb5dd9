/*
 * Holds localization upkeep data: lists of old-to-new key replacements with a runtime-only set for
 * fast key lookups, and sets of invalidated entry keys and collection indexes.
 */
using System;
using System.Collections.Generic;
using YamlDotNet.Serialization;

using UnityEngine;
using Random = System.Random;

namespace PhantomBrigade.Data
{
    public class KeyReplacementGroup
    {
        public List<KeyReplacement> keyReplacements = new List<KeyReplacement>();

        [NonSerialized, HideInInspector, YamlIgnore]
        public HashSet<string> keyLookupFast = new HashSet<string>();
    }

    public class KeyReplacement
    {
        public string keyOld;
        public string keyNew;
    }

    public class LocInvalidations
    {
        public HashSet<string> entryKeys;
        public HashSet<int> collectionIndexes;
    }
}
