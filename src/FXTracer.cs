/*
 * Turns an effect hierarchy on and off and scales its look by one intensity value. Activate
 * collects the mesh renderers, particle systems and lights under this GameObject, then enables or
 * plays them. Deactivate disables or stops whatever the last collection found. SetIntensity blends
 * each configured particle system and light between two authored ends.
 */
using UnityEngine;
using System.Collections.Generic;

public class FXTracer : MonoBehaviour
{
    public int id;
    public MeshRenderer[] renderers;
    public ParticleSystem[] systems;
    public Light[] lights;

    public List<FXSystemSettings> systemSettings;
    public List<FXLightSettings> lightSettings;

    int i;
    ParticleSystem.MainModule main;
    FXLightSettings ls;
    FXSystemSettings ss;

    public void Activate()
    {
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }

        // These are collected again on every call, so children added since the last activation are
        // included. This overload skips inactive children.
        renderers = gameObject.GetComponentsInChildren<MeshRenderer>();
        systems = gameObject.GetComponentsInChildren<ParticleSystem>();
        lights = gameObject.GetComponentsInChildren<Light>();
        // This only creates an empty list when none is assigned and adds no entries, so
        // SetIntensity affects only lights listed in lightSettings.
        if (lightSettings == null) lightSettings = new List<FXLightSettings>(lights.Length);

        for (i = 0; i < renderers.Length; i++)
        {
            renderers[i].enabled = true;
        }
        for (i = 0; i < systems.Length; i++)
        {
            systems[i].Play();
        }
        for (i = 0; i < lights.Length; i++)
        {
            lights[i].enabled = true;
        }
    }
    public void Deactivate()
    {
        // The null checks let Deactivate run even when these arrays were never assigned.
        if (renderers != null)
        {
            for (i = 0; i < renderers.Length; i++)
            {
                renderers[i].enabled = false;
            }
        }

        if (systems != null)
        {
            for (i = 0; i < systems.Length; i++)
            {
                systems[i].Stop();
            }
        }

        if (lights != null)
        {
            for (i = 0; i < lights.Length; i++)
            {
                lights[i].enabled = false;
            }
        }
    }

    public void SetIntensity(float intensity)
    {
        // Clamping keeps the blend between the ends. An input of 1.5 becomes 1 and gives colorMax
        // and sizeMax, while 0.5 with sizes 1 and 3 gives size 2.
        intensity = Mathf.Clamp01(intensity);

        for (i = 0; i < systemSettings.Count; i++)
        {
            ss = systemSettings[i];
            // MainModule is a struct handle, and writing through it changes the particle system
            // itself.
            main = ss.system.main;
            main.startColor = Color.Lerp(ss.colorMin, ss.colorMax, intensity);
            main.startSize = Mathf.Lerp(ss.sizeMin, ss.sizeMax, intensity);
        }

        for (i = 0; i < lightSettings.Count; i++)
        {
            ls = lightSettings[i];
            ls.light.intensity = Mathf.Lerp(ls.intensityDip, ls.intensityMax, intensity);
            ls.light.color = Color.Lerp(ls.colorDip, ls.colorMax, intensity);
        }
    }

    public void SetPropertyBlock(MaterialPropertyBlock mpb)
    {
        // This relies on renderers being filled by Activate or in the inspector.
        for (i = 0; i < renderers.Length; i++)
        {
            renderers[i].SetPropertyBlock(mpb);
        }
    }

    /// <summary>
    /// This context-menu action copies each referenced system's start color and constant start
    /// size, and each light's intensity and color, into both ends of its settings. It leaves
    /// entries with a missing reference as they are. With both ends equal, SetIntensity changes
    /// nothing until one end is edited.
    /// </summary>
    [ContextMenu("Autofill settings")]
    void AutofillSettings()
    {
        for (int i = 0; i < systemSettings.Count; i++)
        {
            var system = systemSettings[i].system;

            if (system != null)
            {
                // Setup autosetting for this traser
                systemSettings[i].colorMax = systemSettings[i].colorMin = system.main.startColor.color;
                systemSettings[i].sizeMax = systemSettings[i].sizeMin = system.main.startSize.constant;
            }
        }

        for (int i = 0; i < lightSettings.Count; i++)
        {
            var light = lightSettings[i].light;
            if (light != null)
            {
                lightSettings[i].intensityMax = lightSettings[i].intensityDip = light.intensity;
                lightSettings[i].colorMax = lightSettings[i].colorDip = light.color;
            }
        }
    }
}
