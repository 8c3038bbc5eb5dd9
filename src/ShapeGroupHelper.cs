/*
 * Recolors a fixed set of shape renderers and lights from named profiles. Initialize builds a
 * key-to-profile dictionary from the serialized list. ApplyProfile calls it when needed, looks up
 * the requested key and writes that profile's colors onto every listed renderer and light.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Shapes;

public class ShapeGroupHelper : MonoBehaviour
{
    public List<ShapeRenderer> renderers;
    public List<Light> lights;

    public List<ShapeGroupProfile> profiles;
    Dictionary<string, ShapeGroupProfile> profileLookup;

    bool initialized = false;
    void Initialize()
    {
        if (initialized)
            return;

        profileLookup = new Dictionary<string, ShapeGroupProfile>();

        if (profiles != null)
        {
            foreach (ShapeGroupProfile profile in profiles)
            {
                string key = profile.key;

                // Entries with a null or empty key are skipped. When keys repeat, the first
                // profile in list order is kept and later ones are ignored.
                if (string.IsNullOrEmpty(key) == false && profileLookup.ContainsKey(key) == false)
                    profileLookup.Add(key, profile);
            }
        }
    }

    string keyLast;

    public void ApplyProfile(string key)
    {
        if (initialized == false)
            Initialize();

        if (key == keyLast)
            return;

        // An empty or unknown key returns early and leaves every current color unchanged.
        if (string.IsNullOrEmpty(key) || profileLookup.ContainsKey(key) == false)
            return;

        ShapeGroupProfile profile = profileLookup[key];

        // A key can map to a null profile when the list holds a null slot.
        if (profile == null)
            return;

        if (renderers != null)
        {
            foreach (ShapeRenderer renderer in renderers)
            {
                // Null slots in the renderer and light lists are skipped, so one missing reference
                // does not stop the rest from being colored.
                if (renderer == null)
                    continue;

                renderer.Color = profile.colorShapes;
            }
        }

        if (lights != null)
        {
            foreach (Light light in lights)
            {
                if (light == null)
                    continue;

                light.color = profile.colorLights;
            }
        }
    }
}

[Serializable]
public class ShapeGroupProfile
{
    public string key;
    /// <summary>
    /// ColorUsage(true, true) exposes alpha and HDR values above 1 for shape colors. Light colors
    /// stay plain.
    /// </summary>
    [ColorUsage(true, true)] public Color colorShapes;
    public Color colorLights;
}
