/*
 * Refers to an environment prefab by its Resources path. The YAML-ignored prefab field is filled
 * from the path after deserialization.
 */
using System;
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    [Serializable]
    public class DataBlockEnvironmentSegment
    {
        [YamlIgnore]
        public GameObject prefab;

        public string path;

        public void OnBeforeSerialization()
        {
        }

        public void OnAfterDeserialization()
        {
            // A null or empty path clears the prefab to null rather than keeping an earlier
            // reference. A path that Resources cannot find also yields null.
            prefab = !string.IsNullOrEmpty(path) ? Resources.Load<GameObject>(path) : null;
        }
    }
}
