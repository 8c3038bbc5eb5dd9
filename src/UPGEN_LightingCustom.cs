/*
 * Holds the effect's tunable values as post-processing parameters, which volumes in the
 * post-processing stack can override and blend between; each float starts at 1, and the falloff
 * curve gets no value here.
 */
using System;
using UnityEngine.Rendering.PostProcessing;

/// <summary>
/// Settings of the custom deferred lighting effect drawn by UPGEN_LightingCustom_Renderer.
/// </summary>
[Serializable]
public sealed class UPGEN_LightingCustom : PostProcessEffectSettings
{
    public FloatParameter intensityMultiplier = new FloatParameter { value = 1f };
    public FloatParameter intensityCeiling = new FloatParameter { value = 1f };
    public FloatParameter albedoInfluence = new FloatParameter { value = 1f };
    public FloatParameter normalInfluence = new FloatParameter { value = 1f };
    public FloatParameter falloff = new FloatParameter { value = 1f };
    public FloatParameter boundsSoftness = new FloatParameter { value = 1f };
    public SplineParameter falloffCurve = new SplineParameter();
}
