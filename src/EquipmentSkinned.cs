/*
 * Rebinds this object's skinned mesh to the skeleton of the Source object by matching bones
 * through their game object names, so the mesh follows another rig.
 */
using System.Collections.Generic;
using UnityEngine;

public class EquipmentSkinned : MonoBehaviour
{
    public GameObject Source;

    public void Map ()
    {
        var source_renderer = Source.GetComponent<SkinnedMeshRenderer>();
        var bonemap = new Dictionary<string, Transform>();

        foreach (var bone in source_renderer.bones)
        {
            // If two bones share a name, the last one listed wins.
            bonemap[bone.gameObject.name] = bone;
        }

        var target_renderer = gameObject.GetComponent<SkinnedMeshRenderer>();
        var new_bones = new Transform[target_renderer.bones.Length];

        for (int i = 0; i < target_renderer.bones.Length; i++)
        {
            GameObject bone = target_renderer.bones[i].gameObject;
            // When a name is not found, TryGetValue writes null into that slot, so the bone stays
            // unbound after the array is assigned.
            if (!bonemap.TryGetValue(bone.name, out new_bones[i]))
            {
                Debug.Log("Failed to find bone \"" + bone.name + "\" in the source mesh to map it to the target mesh.\nCheck skinning weights in the source mesh for this bone.");
            }
        }

        target_renderer.bones = new_bones;
    }
}
