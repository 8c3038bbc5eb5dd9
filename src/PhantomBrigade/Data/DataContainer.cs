using System;
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// The base of every keyed container. The key is not written into the file: it is the name of
    /// the file (or the dictionary key) the container was read from, handed over after loading.
    /// </summary>
    [Serializable]
    public class DataContainer
    {
        [YamlIgnore, HideInInspector]
        public string key;

        /// <summary>
        /// Runs before the container is written; subclasses override it to prepare fields the
        /// serializer can't write.
        /// </summary>
        public virtual void OnBeforeSerialization()
        {
        }

        /// <summary>
        /// Runs after the container is read, with the key it is stored under. Subclasses that
        /// override it call the base first so the key is known to them.
        /// </summary>
        public virtual void OnAfterDeserialization(string key)
        {
            this.key = key;
        }
    }
}
