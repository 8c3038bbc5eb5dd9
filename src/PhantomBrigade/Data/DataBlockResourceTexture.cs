/*
 * Stores a Resources path and loads the Texture2D from it after deserialization; the loaded
 * texture is not written to YAML.
 */
using System;
using System.Linq;
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    [Serializable]
    public class DataBlockResourceTexture
    {
        [YamlIgnore]
        public Texture2D texture;
        public string path;
        
        public void OnBeforeSerialization()
        {
            
        }

        public void OnAfterDeserialization()
        {
            // An empty path yields a null texture and logs the same warning as a failed load.
            texture = !string.IsNullOrEmpty(path) ? Resources.Load<Texture2D>(path) : null;
            if (texture == null)
            {
                Debug.LogWarning($"Failed to load texture from path {path}");
            }
        }
    }
}
