/*
 * Describes a typed, rotated box field placed in an area, with a visibility flag that starts on.
 */
using System;
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{

    [Serializable]
    public class DataBlockAreaField
    {
        /// <summary>
        /// The key is excluded from Unity serialization, YAML and the inspector, so it comes from
        /// outside the stored data.
        /// </summary>
        [NonSerialized]
        [YamlIgnore]
        [HideInInspector]
        public string key;
        public string type;
        public Vector3 origin;
        public Vector3 size;
        public float rotation;
        public bool visible = true;
    }

}
