/*
 * Swaps every renderer under this object to a single debug material and back. Collect, run from
 * the context menu, records each child renderer's shared materials in a serialized cache.
 * SetDebugMode then replaces or restores materials from that cache, so only renderers present at
 * collection time are affected.
 */
using System;
using System.Collections.Generic;
using Random = UnityEngine.Random;
using UnityEngine;

public class HQHelperCharacter : MonoBehaviour
{
    public Material materialDebug;
    public List<RendererMaterialCache> cache;

    [ContextMenu("Collect")]
    private void Collect()
    {
        this.cache = new List<RendererMaterialCache>();
        Renderer[] renderers = this.gameObject.GetComponentsInChildren<Renderer>();
        foreach (Renderer rendererCurrent in renderers)
        {
            RendererMaterialCache rendererCache = new RendererMaterialCache();
            rendererCache.renderer = rendererCurrent;

            rendererCache.materialsCached = new Material[rendererCurrent.sharedMaterials.Length];
            for (int i = 0; i < rendererCurrent.sharedMaterials.Length; i++)
            {
                // Records each slot's material so SetDebugMode can put it back later.
                rendererCache.materialsCached[i] = rendererCurrent.sharedMaterials[i];
            }
            this.cache.Add(rendererCache);
        }
    }

    public void SetDebugMode(bool debugMode)
    {
        foreach (RendererMaterialCache entry in this.cache)
        {
            if (debugMode)
            {
                // Fills materialDebug into as many slots as the renderer had when collected, so
                // the slot count stays the same.
                Material[] materials = new Material[entry.materialsCached.Length];
                for (int i = 0; i < materials.Length; i++)
                {
                    materials[i] = this.materialDebug;
                }
                entry.renderer.sharedMaterials = materials;
            }
            else
            {
                // Restoring assigns the cached array, which returns each slot to its collected
                // material.
                entry.renderer.sharedMaterials = entry.materialsCached;
            }
            
        }
    }

    [Serializable]
    public class RendererMaterialCache
    {
        public Renderer renderer;
        public Material[] materialsCached;
    }
}
