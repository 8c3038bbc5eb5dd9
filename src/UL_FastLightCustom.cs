using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A point light of the custom deferred lighting effect. Enabled lights register themselves so
/// the effect can hand them to the shader each frame.
/// </summary>
public class UL_FastLightCustom : MonoBehaviour
{
    public static readonly List<UL_FastLightCustom> all = new List<UL_FastLightCustom>();

    public Color color = Color.white;
    public float intensity = 1f;
    public float range = 10f;

    private void OnEnable()
    {
        if (!all.Contains(this))
            all.Add(this);
    }

    private void OnDisable()
    {
        all.Remove(this);
    }
}
