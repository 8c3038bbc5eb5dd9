/*
 * Assigns one material to every slot of each MeshRenderer on a GameObject and its children, and
 * switches off their shadow casting.
 */
using System.Reflection;
using PhantomBrigade;
using UnityEngine;

public static class UtilityMaterial
{
    private static MethodInfo getBuiltinExtraResourcesMethod;

    public static Material GetMaterialInstance(ref Material material, Color color, int mode) { return null; }

    public static void SetMaterialsOnRenderers(GameObject target, Material material)
    {
        if (target == null || material == null)
            return;
        var renderers = target.GetComponentsInChildren<MeshRenderer>();
        for (var i = 0; i < renderers.Length; i++)
        {
            renderers[i].shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            // The edited array is assigned back to the renderer with its slot count unchanged, so
            // a renderer with three slots ends with three references to the one material.
            var materials = renderers[i].sharedMaterials;
            for (var j = 0; j < materials.Length; j++)
                materials[j] = material;
            renderers[i].sharedMaterials = materials;
        }
    }
}
