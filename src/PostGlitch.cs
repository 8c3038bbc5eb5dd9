/*
 * Defines an effect for the post-processing stack that runs after the built-in effects. A settings
 * class holds intensity, cutoff, glitch and static colours, step counts, a glitch texture, and
 * scale, distortion and evolution-speed vectors. A renderer copies those settings into a shader's
 * properties and draws one full-screen pass from source to destination.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;

/// <summary>
/// Registers the settings with their renderer type, the after-stack injection point and a menu
/// name; the final true also allows the effect in the scene view.
/// </summary>
[Serializable]
[PostProcess(typeof(PostGlitchRenderer), PostProcessEvent.AfterStack, "QUADANEX/Post Glitch", true)]
public sealed class PostGlitch : PostProcessEffectSettings
{
    [Range(0f, 1f), Tooltip("Effect intensity")]
    public FloatParameter intensity = new FloatParameter { value = 0.5f };
    [Range(0f, 1f), Tooltip("Texture cutoff")]
    public FloatParameter cutoff = new FloatParameter { value = 0.5f };
    public ColorParameter glitchColor = new ColorParameter();
    public Vector2Parameter steps = new Vector2Parameter { value = new Vector2(5, 10) };
    public FloatParameter staticIntensity = new FloatParameter { value = 0.5f };
    public FloatParameter staticCutoff = new FloatParameter { value = 0.5f };
    public ColorParameter staticColor = new ColorParameter();
    public TextureParameter glitchTexture = new TextureParameter();
    public Vector2Parameter scale = new Vector2Parameter { value = new Vector2(1, 1) };
    public Vector2Parameter distortionAmount = new Vector2Parameter { value = new Vector2(1, 1) };
    public Vector2Parameter evolutionSpeed = new Vector2Parameter { value = new Vector2(1, 1) };

    /// <summary>
    /// Skipped whenever intensity is zero, even if the effect is switched on.
    /// </summary>
    public override bool IsEnabledAndSupported(PostProcessRenderContext context)
    {
        return enabled.value && intensity.value > 0f;
    }
}

public sealed class PostGlitchRenderer : PostProcessEffectRenderer<PostGlitch>
{
    public override void Render(PostProcessRenderContext context)
    {
        // The shader is looked up by name on every render; the property sheet for it comes from
        // the context's cache.
        var sheet = context.propertySheets.Get(Shader.Find("QUADANEX/Post Glitch"));
        sheet.properties.SetFloat("_Intensity", settings.intensity);
        sheet.properties.SetFloat("_Cutoff", settings.cutoff);
        sheet.properties.SetColor("_GlitchColor", settings.glitchColor);
        sheet.properties.SetFloat("_StaticIntensity", settings.staticIntensity);
        sheet.properties.SetFloat("_StaticCutoff", settings.staticCutoff);
        sheet.properties.SetColor("_StaticColor", settings.staticColor);
        sheet.properties.SetTexture("_GlitchTex", settings.glitchTexture);
        // Scale and distortion share one vector, with scale in xy and distortion in zw; the
        // defaults give (1, 1, 1, 1).
        sheet.properties.SetVector("_GlitchScaleAndDistortion", new Vector4(settings.scale.value.x, settings.scale.value.y, settings.distortionAmount.value.x, settings.distortionAmount.value.y));
        sheet.properties.SetVector("_EvolutionSpeed", settings.evolutionSpeed);
        sheet.properties.SetVector("_Steps", settings.steps);

        // Draws shader pass 0 over a full-screen triangle.
        RuntimeUtilities.BlitFullscreenTriangle(context.command, context.source, context.destination, sheet, 0);
    }
}
