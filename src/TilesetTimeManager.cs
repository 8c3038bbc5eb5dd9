/*
 * Start caches each listed material's emission color and intensity, collects the Light components
 * on objects with the given tag, and subscribes to the time manager's sunrise and sunset events.
 * At sunrise the light objects are deactivated and emission intensity is set to zero. At sunset
 * the lights come back on and the cached emission is written back. Destroying the component in
 * play mode restores the cached values too, so the materials end in their starting emission state.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Enable and disable lights and emission based on sunrise and sunset.
/// </summary>
public class TilesetTimeManager : MonoBehaviour
{
    public TOD_Time timeManager;
    
    public List<Material> materials;
    public string materialEmissionColorName;
    public string materialEmissionIntensityName;
    
    public string lightTagName;
    
    /// <summary>
    /// Parallel to materials by index: x, y and z hold the emission color RGB and w holds the
    /// intensity.
    /// </summary>
    List<Vector4> materialEmissionValues;
    List<Light> lights;
    
    bool initialized;
    
    void Start ()
    {
        // Without a time manager nothing is cached and initialized stays false, so both handlers
        // and OnDestroy do nothing.
        if (timeManager == null)
            return;
        
        // Removing before adding ensures each handler is attached at most once from this
        // component.
        timeManager.OnSunrise -= OnSunrise;
        timeManager.OnSunset -= OnSunset;
        timeManager.OnSunrise += OnSunrise;
        timeManager.OnSunset += OnSunset;
        
        materialEmissionValues = new List<Vector4> ();
        for (int i = 0; i < materials.Count; i++)
        {
            Material mat = materials[i];
            
            if (mat != null)
            {
                Color col = mat.GetColor (materialEmissionColorName);
                float intense = mat.GetFloat (materialEmissionIntensityName);
                
                materialEmissionValues.Add (new Vector4 (col.r, col.g, col.b, intense));
            }
            else
            {
                // A placeholder for a null material keeps the indices aligned with materials.
                materialEmissionValues.Add (Vector4.zero);
            }
        }
        
        GameObject[] lightObjs = GameObject.FindGameObjectsWithTag (lightTagName);
        Debug.Log ("Lights: " + lightObjs.Length);
        lights = new List<Light> ();
        for (int i = 0; i < lightObjs.Length; i++)
        {
            // Only tagged objects that carry a Light are kept; the rest are skipped.
            Light light = lightObjs[i].GetComponent<Light> ();
            if (light != null)
            {
                lights.Add (light);
            }
        }
        
        // This is set last, so the handlers run only once both caches are complete.
        initialized = true;
    }
    
    void OnSunrise ()
    {
        if (!initialized)
            return;
        
        for (int i = 0; i < lights.Count; i++)
        {
            // Deactivating the GameObject turns off the light and everything else on that object.
            lights[i].gameObject.SetActive (false);
        }
        
        for (int i = 0; i < materials.Count; i++)
        {
            if (materials[i] == null)
                continue;
            // Only the intensity is zeroed here; sunset restores both the color and the intensity
            // from the cache.
            materials[i].SetFloat (materialEmissionIntensityName, 0f);
        }
    }
    void OnSunset ()
    {
        if (!initialized)
            return;
        
        for (int i = 0; i < lights.Count; i++)
        {
            lights[i].gameObject.SetActive (true);
        }
        
        for (int i = 0; i < materials.Count; i++)
        {
            if (materials[i] == null)
                continue;
            // Index i is valid only while materials keeps the length it had in Start, because the
            // cache was filled one entry per slot then.
            Vector4 value = materialEmissionValues[i];
            
            materials[i].SetColor (materialEmissionColorName, new Color (value.x, value.y, value.z));
            materials[i].SetFloat (materialEmissionIntensityName, value.w);
        }
    }
    
    void OnDestroy ()
    {
        if (!initialized)
            return;
        
        // Outside play mode the materials are left untouched.
        if (!Application.isPlaying)
            return;
        
        for (int i = 0; i < materials.Count; i++)
        {
            if (materials[i] == null)
                continue;
            Vector4 value = materialEmissionValues[i];
            
            materials[i].SetColor (materialEmissionColorName, new Color (value.x, value.y, value.z));
            materials[i].SetFloat (materialEmissionIntensityName, value.w);
        }
    }
}
