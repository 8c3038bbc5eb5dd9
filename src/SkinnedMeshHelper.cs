/*
 * Rebinds a skinned mesh onto the skeleton of a reference mesh by matching bone names. BuildLookup
 * maps each reference bone's name to its transform; it runs in Start, or lazily on the first
 * BindMesh. BindMesh swaps each target bone for the reference bone of the same name and keeps
 * unmatched bones with a warning. It then sets the root bone and writes the array back.
 */
using System.Collections.Generic;
using UnityEngine;

public class SkinnedMeshHelper : MonoBehaviour
{
    public SkinnedMeshRenderer referenceMesh;
    public SkinnedMeshRenderer targetMesh;

    public Dictionary<string, Transform> lookup;
    public Transform[] sourceBones;
    public Transform[] targetBones;
    public Transform sourceRootBone;
    public Transform targetRootBone;
    /// <summary>
    /// Once set, it stays true, so a later change to referenceMesh is not picked up by the lookup.
    /// </summary>
    bool built = false;

    void Start()
    {
        BuildLookup();
    }

    void BuildLookup()
    {
        // Setup a source lookup table
        lookup = new Dictionary<string, Transform>();
        sourceBones = referenceMesh.bones;
        sourceRootBone = referenceMesh.rootBone;
        for (int i = 0; i < sourceBones.Length; i++)
        {
            // Dictionary.Add throws if two reference bones share a name.
            lookup.Add(sourceBones[i].name, sourceBones[i]);
        }
        built = true;
    }

    public void BindMesh(SkinnedMeshRenderer target)
    {
        if (built == false)
        {
            BuildLookup();
        }

        // Now assign the source bone to the target skinned mesh
        targetBones = target.bones;

        for (int i = 0; i < targetBones.Length; i++)
        {
            if (lookup.ContainsKey(targetBones[i].name))
            {
                targetBones[i] = lookup[targetBones[i].name];
            } else
            {
                Debug.LogWarning("Unable to find bone in reference mesh that matches the name " + targetBones[i].name);
            }
        }
        target.rootBone = referenceMesh.rootBone;
        // The array keeps its original order, so the bone weights, which index bones by position,
        // still line up after the swap.
        target.bones = targetBones;
    }

    [ContextMenu("Update Bones")]
    public void UpdateBones()
    {
        BindMesh(targetMesh);
    }
}
