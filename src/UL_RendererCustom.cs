/*
 * Picks the registered lights that are enabled and have positive intensity and range, orders them
 * by distance from the camera (from the world origin when no camera is given), and writes the
 * nearest into fixed arrays sent with a count. The arrays are shared statics, so entries past the
 * count still hold values from earlier calls.
 */
using UnityEngine;

/// <summary>
/// Hands the enabled custom lights to the lighting shader: position and range, and colour times
/// intensity, for up to lightsMax lights in range of the camera, nearest first.
/// </summary>
public static class UL_RendererCustom
{
    public const int lightsMax = 64;

    static readonly int idLightCount = Shader.PropertyToID("_LightCount");
    static readonly int idLightPositionRange = Shader.PropertyToID("_LightPositionRange");
    static readonly int idLightColor = Shader.PropertyToID("_LightColor");

    static readonly Vector4[] positionRange = new Vector4[lightsMax];
    static readonly Vector4[] colors = new Vector4[lightsMax];
    static readonly System.Collections.Generic.List<UL_FastLightCustom> lightsSorted = new System.Collections.Generic.List<UL_FastLightCustom>();

    public static void SetupForCamera(Camera camera, MaterialPropertyBlock properties)
    {
        Vector3 origin = camera != null ? camera.transform.position : Vector3.zero;
        lightsSorted.Clear();
        foreach (var light in UL_FastLightCustom.all)
        {
            if (light != null && light.enabled && light.intensity > 0f && light.range > 0f)
                lightsSorted.Add(light);
        }
        // Squared distance gives the same order without a square root: lights 3 and 5 m away
        // compare as 9 and 25.
        lightsSorted.Sort((a, b) => (a.transform.position - origin).sqrMagnitude.CompareTo((b.transform.position - origin).sqrMagnitude));

        // With 80 qualifying lights only the nearest 64 are written; with 10, all 10.
        int count = Mathf.Min(lightsMax, lightsSorted.Count);
        for (int i = 0; i < count; i++)
        {
            var light = lightsSorted[i];
            var p = light.transform.position;
            positionRange[i] = new Vector4(p.x, p.y, p.z, light.range);
            var c = light.color * light.intensity;
            colors[i] = new Vector4(c.r, c.g, c.b, c.a);
        }

        properties.SetFloat(idLightCount, count);
        properties.SetVectorArray(idLightPositionRange, positionRange);
        properties.SetVectorArray(idLightColor, colors);
    }
}
