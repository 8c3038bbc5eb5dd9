/*
 * Writes the object's world height into a shared property block as the bending deadzone bottom
 * height and applies it to its own mesh renderer and those of its children, whenever it wakes or
 * is enabled, in edit mode as well.
 */
using UnityEngine;

[ExecuteInEditMode]
public class VegetationDeadzoneOverride : MonoBehaviour
{
    /// <summary>
    /// Created on the first Setup and shared by all instances; each Setup writes its own height
    /// into it before applying it.
    /// </summary>
    private static MaterialPropertyBlock block;
    private static int id;

    private void Awake()
    {
        Setup();
    }

    private void OnEnable()
    {
        Setup();
    }

    private void Setup()
    {
        if (Utilities.isPlaymodeChanging)
            return;

        if (block == null)
        {
            id = Shader.PropertyToID("_BendingDeadzoneBottomHeight");
            block = new MaterialPropertyBlock();
        }

        block.SetFloat(id, transform.position.y);

        var renderer = gameObject.GetComponent<MeshRenderer>();
        if (renderer != null)
        {
            renderer.SetPropertyBlock(block);
        }

        // GetComponentsInChildren also returns this object's own renderer, which is skipped
        // because it was set above.
        var renderers = gameObject.GetComponentsInChildren<MeshRenderer>();
        if (renderers != null)
        {
            for (int i = 0; i < renderers.Length; ++i)
            {
                if (renderers[i] != null && renderers[i] != renderer)
                {
                    renderers[i].SetPropertyBlock(block);
                }
            }
        }
    }
}
