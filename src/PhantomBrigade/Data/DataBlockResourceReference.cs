using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// A reference to an asset of type T loaded from Resources by path. Only the path is saved to
    /// YAML; the asset is loaded after reading.
    /// </summary>
    public class DataBlockResourceReference<T> where T : Object
    {
        public string path;

        [YamlIgnore]
        public T resource;

        public void OnBeforeSerialization ()
        {
            if (resource != null && string.IsNullOrEmpty (path))
                Debug.LogWarning ($"Resource {resource.name} of type {typeof (T).Name} has no path to be saved with");
        }

        public void OnAfterDeserialization ()
        {
            resource = !string.IsNullOrEmpty (path) ? Resources.Load<T> (path) : null;
            if (resource == null)
                Debug.LogWarning ($"Failed to load {typeof (T).Name} from path {path}");
        }
    }
}
