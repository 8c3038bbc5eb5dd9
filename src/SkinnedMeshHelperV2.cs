/*
 * Points the bones of a target skinned mesh at the same-named bones of a reference skinned mesh.
 * It runs in the editor from a context-menu entry.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SkinnedMeshHelperV2 : MonoBehaviour
{

    public SkinnedMeshRenderer referenceMesh;
    public SkinnedMeshRenderer targetMesh;

    [System.NonSerialized]
    bool hasFoundBone;

    public void BindMesh()
    {

        // Outside the editor the call does nothing.
        if (Application.isEditor)
        {
            if(referenceMesh == null)
            {
                Debug.LogWarning("Reference mesh is null");
                return;
            }

            if(targetMesh == null)
            {
                Debug.LogWarning("Target mesh is null");
                return;
            }

            Transform[] bones = targetMesh.bones;
            for (int i = 0; i<bones.Length; i++)
            {
                hasFoundBone = false;
                // Each bone matches the first reference bone with the same name. A target bone
                // with no match keeps its old transform and only logs a warning.
                for (int j = 0; j<referenceMesh.bones.Length; j++)
                {
                    if (bones[i].name == referenceMesh.bones[j].name)
                    {
                        bones[i] = referenceMesh.bones[j];
                        hasFoundBone = true;
                        break;
                    }
                }

                if (!hasFoundBone)
                    Debug.LogWarning("Unable to find bone in reference mesh that matches the name in the target: " + bones[i].name);
            }
            targetMesh.bones = bones;

            // The root bone is taken from the reference no matter how many bones matched.
            targetMesh.rootBone = referenceMesh.rootBone;

        }
    }

    [ContextMenu("Update Bones")]
    public void UpdateBones()
    {
        BindMesh();
    }


}
