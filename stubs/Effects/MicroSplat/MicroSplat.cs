// Stand-in for MicroSplat terrain shading: keeps the decal settings and shader data references; shades nothing.
using UnityEngine;

namespace JBooth.MicroSplat
{
    public class MicroSplatPropData : ScriptableObject { }

    public class MicroSplatKeywords : ScriptableObject { }

    public class TextureArrayConfig : ScriptableObject { }

    public class MicroSplatDecalReceiver : MonoBehaviour { }

    public class MicroSplatDecal : MonoBehaviour
    {
        public int textureIndex;
        public int sortOrder;
        public bool dynamic;
        public float albedoOpacity = 1f;
        public MicroSplatDecalReceiver targetObject;
    }

    public class MicroSplatTerrain : MonoBehaviour
    {
        // Would push changed material settings to every terrain; there is no terrain shading here.
        public static void SyncAll() { }
    }
}
