/*
 * Holds one group of prop IDs with a debug height and a display color; the key is kept out of
 * YAML.
 */
using System.Collections.Generic;
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    public class DataBlockAreaPropGroup
    {
        [YamlIgnore]
        public string key;

        public float debugHeight;
        public Color color = Color.red;
        public List<int> propsIDs = new List<int>();
    }
}
