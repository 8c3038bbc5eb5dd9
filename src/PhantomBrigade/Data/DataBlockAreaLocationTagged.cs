/*
 * Pairs an area location with a set of tags. Both start non-null, and the key is kept out of all
 * serialization and the inspector.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    [Serializable]
    public class DataBlockAreaLocationTagged
    {
        [NonSerialized]
        [HideInInspector]
        [YamlIgnore]
        public string key;
        public HashSet<string> tags = new HashSet<string>();
        public DataBlockAreaLocation data = new DataBlockAreaLocation();
    }

}
