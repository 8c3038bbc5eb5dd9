// Stand-in for Knife's deferred decals: keeps each decal's material, colour and fade; projects nothing.
using UnityEngine;

namespace Knife.DeferredDecals
{
    public class Decal : MonoBehaviour
    {
        public Material DecalMaterial;
        public Color InstancedColor = Color.white;
        public float Fade = 1f;
    }

    public class DeferredDecalsSystem : MonoBehaviour { }
}
