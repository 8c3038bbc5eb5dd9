/*
 * Stores an asset key, empty by default, and a unit scale; scaleXYZ reads and writes that same
 * scale field but is skipped by YAML.
 */
using UnityEngine;
using YamlDotNet.Serialization;
using PhantomBrigade.Data;

namespace PhantomBrigade.Data
{
    public class DataBlockAsset
    {
        public string key = string.Empty;
        [HideInInspector]
        public Vector3 scale = new Vector3(1f, 1f, 1f);

        [YamlIgnore]
        public Vector3 scaleXYZ
        {
            get { return scale; }
            set { scale = value; }
        }
    }
}
