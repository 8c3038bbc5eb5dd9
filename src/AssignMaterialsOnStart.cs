/*
 * When enabled, in edit mode too, replaces the attached Renderer's shared materials with the
 * override array; a null or empty array, or no Renderer, changes nothing.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AssignMaterialsOnStart : MonoBehaviour
{
    public Material[] sharedMaterialsOverride;

    private void OnEnable()
    {
        if (sharedMaterialsOverride == null || sharedMaterialsOverride.Length == 0)
        {
            return;
        }

        var renderer = gameObject.GetComponent<Renderer>();
        if (renderer == null)
        {
            return;
        }

        renderer.sharedMaterials = sharedMaterialsOverride;
    }
}
