/*
 * Groups MeshRenderers by skeleton bone and prepares a merged copy of the rig. Combine takes the
 * first SkinnedMeshRenderer in the children and walks each bone's hierarchy. A branch stops where
 * it reaches another bone, and each bone that has renderers is stored with them in subRenderers.
 * Apply needs a non-empty map from Combine. It destroys any active object named "SkinMergeTest",
 * clones this GameObject to the origin under that name, reads the clone's skinned mesh, and walks
 * the map bone by bone.
 */
using System.Collections.Generic;
using UnityEngine;

public class SkinMergeTest : MonoBehaviour
{
    private Mesh mesh;
    /// <summary>
    /// Keys are only the bones that have at least one renderer. Combine rebuilds the map from
    /// scratch on each call.
    /// </summary>
    public Dictionary<Transform, List<MeshRenderer>> subRenderers;

    public void Combine()
    {
        // Get renderer
        SkinnedMeshRenderer skin = GetComponentInChildren<SkinnedMeshRenderer>();
        if (skin == null)
        {
            Debug.Log("No skinned renderer found");
            return;
        }

        // Build collections
        subRenderers = new Dictionary<Transform, List<MeshRenderer>>();

        // Go through all bones
        Transform[] bones = skin.bones;
        Debug.Log("Found bones: " + bones.Length);
        for (int i = 0; i < bones.Length; i++)
        {
            Transform b = bones[i];
            List<MeshRenderer> list = new List<MeshRenderer>();
            RecursivelyCollectSubRenderers(b, bones, list, b);
            if (list.Count > 0)
            {
                Debug.Log("Found renderers for bone " + b.name + ": " + list.Count);
                // Dictionary.Add throws if the bones array lists the same transform twice.
                subRenderers.Add(b, list);
            }
        }
    }

    /// <summary>
    /// Stopping at any other bone means a renderer is collected under its nearest bone ancestor.
    /// For example, with Spine as a child of Hip, a renderer under Spine goes into Spine's list and
    /// not into Hip's. A renderer on the bone itself is included. Each visited node rescans the
    /// whole bones array.
    /// </summary>
    private void RecursivelyCollectSubRenderers(Transform boneRoot, Transform[] bones, List<MeshRenderer> list, Transform target)
    {
        // Check if the target is a bone of another root bone
        for (int i = 0; i < bones.Length; i++)
        {
            Transform b = bones[i];
            if (target == b && b != boneRoot)
            {
                // In that case exit out! This is not the correct list
                return;
            }
        }

        // Try get renderer
        MeshRenderer renderer;
        renderer = target.GetComponent<MeshRenderer>();
        if (renderer != null)
        {
            list.Add(renderer);
        }

        // Recursively process child renderers
        for (int i = 0; i < target.childCount; i++)
        {
            RecursivelyCollectSubRenderers(boneRoot, bones, list, target.GetChild(i));
        }
    }

    public void Apply()
    {
        if (subRenderers == null || subRenderers.Count == 0)
            return;

        SkinnedMeshRenderer skin = GetComponentInChildren<SkinnedMeshRenderer>();
        if (skin == null)
        {
            return;
        }

        // Removing the previous copy means repeated Apply calls leave a single clone in the scene.
        GameObject mergeInstance = GameObject.Find("SkinMergeTest");
        if (mergeInstance != null)
        {
            DestroyImmediate(mergeInstance);
        }

        mergeInstance = Instantiate(this.gameObject);
        mergeInstance.transform.position = Vector3.zero;
        mergeInstance.name = "SkinMergeTest";

        Mesh refMesh = mergeInstance.GetComponentInChildren<SkinnedMeshRenderer>().sharedMesh;

        foreach (KeyValuePair<Transform, List<MeshRenderer>> kv in subRenderers)
        {
            Transform k = kv.Key;
            List<MeshRenderer> v = kv.Value;
            for (int i = 0; i < v.Count; i++)
            {
            }
        }
    }
}
