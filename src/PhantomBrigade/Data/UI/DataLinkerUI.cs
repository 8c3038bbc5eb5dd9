/*
 * Exposes a static lookup that returns UI textures from the linked UI data container by string
 * key.
 */
using UnityEngine;
using Sirenix.OdinInspector;

namespace PhantomBrigade.Data.UI
{
    [ExecuteInEditMode]
    public class DataLinkerUI : DataLinker<DataContainerUI>
    {
        public static Texture2D GetTexture(string key)
        {
            // Returns null instead of throwing when no data is loaded, the texture table is
            // missing, the key is null or empty, or the key is absent.
            if (data == null || data.textures == null || string.IsNullOrEmpty(key) || !data.textures.ContainsKey(key))
            {
                return null;
            }
            return data.textures[key].texture;
        }
    }
}
