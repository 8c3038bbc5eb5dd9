/*
 * Serializable two-level map from byte keys to GameObjects, each level sorted by key.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace Area{
    [Serializable]
    public class AreaBlockDefinition{
        public SortedDictionary<byte, SortedDictionary<byte, GameObject>> subtypeGroups = new SortedDictionary<byte, SortedDictionary<byte, GameObject>>();
    }
}
