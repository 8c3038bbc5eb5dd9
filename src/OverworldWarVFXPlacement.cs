using UnityEngine;

using System.Collections.Generic;

using JBooth.MicroSplat;

public class OverworldWarVFXPlacement : MonoBehaviour
{
    [System.Serializable]
    public class WarVFXDecal
    {
        public Vector3 position;
        public Quaternion rotation;
        public Vector3 scale;

        public int textureIndex;
        public int sortOrder;
        public MicroSplatDecalReceiver receiver;

        /// <summary>
        /// Position and rotation are copied in world space, but scale is the local scale.
        /// </summary>
        public WarVFXDecal(Transform originalTransform, int textureIndex, int sortOrder, MicroSplatDecalReceiver receiver)
        {
            position = originalTransform.position;
            rotation = originalTransform.rotation;
            scale = originalTransform.localScale;

            this.textureIndex = textureIndex;
            this.sortOrder = sortOrder;
            this.receiver = receiver;
        }

        public WarVFXDecal()
        {
        }
    }

    // Start transparent if we want:
    // 1. Ignore dummy decals setup from previous session.
    // 2. Setup custom transparency transition.
    public bool startTransparent = true;

    // Configurable part of the decals:
    // 1. Position, rotation, scale.
    // 2. Texture index and sort order.
    public List<WarVFXDecal> decalList = new List<WarVFXDecal>();

    // Setup actual decals if we have configuration.
    // NOTE: Because we are referencing this inside OverworldWarCombat, which is a ECS effect component, we need to do a manual GameObject initialization and AddComponent.
    public List<MicroSplatDecal> InitializeDecals()
    {
        var output = new List<MicroSplatDecal>();
        foreach (var vfx in decalList)
        {
            var gameObject = new GameObject("War VFX Decal");
            var decal = gameObject.AddComponent<MicroSplatDecal>();

            // NOTE: We have to setup specific parameters because this is more a "template" than a proper "live" instance. 
            decal.transform.position = vfx.position;
            decal.transform.rotation = vfx.rotation;
            decal.transform.localScale = vfx.scale;

            decal.textureIndex = vfx.textureIndex;
            decal.targetObject = vfx.receiver;
            decal.sortOrder = vfx.sortOrder;
            decal.dynamic = true;

            // With startTransparent, decals start at zero albedo opacity and stay invisible until
            // something raises it.
            decal.albedoOpacity = startTransparent ? 0.0f : 1.0f;

            // Parent it, so quick reference can ClearDecals().
            gameObject.transform.SetParent(transform);

            output.Add(decal);
        }

        return output;
    }

    // Couldn't figure out how to manually destroy MicroSplatDecal programmatically, so here is a custom function that destroys from parent GameObject
    public void ClearDecals()
    {
        // Only active children are found by default, and Destroy takes effect at the end of the
        // frame.
        foreach (var decal in transform.GetComponentsInChildren<MicroSplatDecal>())
        {
            Destroy(decal.gameObject);
        }
    }
}
