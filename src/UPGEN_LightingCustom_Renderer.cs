/*
 * Post-processing pass that loads a shader property sheet with lighting settings, a falloff curve
 * baked into a 128x1 texture, three bound spheres and an opacity, then draws one fullscreen
 * triangle from source to destination. The spheres and opacity live in static fields written
 * through SetBoundsAndRadius and SetBoundsOpacity, so every renderer instance shares them and
 * Render sends whatever was last set. UL_RendererCustom.SetupForCamera adds camera values to the
 * same sheet just before the blit.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

public sealed class UPGEN_LightingCustom_Renderer : PostProcessEffectRenderer<UPGEN_LightingCustom> {
    static readonly int idIntensityMultiplier = Shader.PropertyToID("_IntensityMultiplier");
    static readonly int idIntensityCeiling = Shader.PropertyToID("_IntensityCeiling");
    static readonly int idAlbedoInfluence = Shader.PropertyToID("_AlbedoInfluence");
    static readonly int idNormalInfluence = Shader.PropertyToID("_NormalInfluence");
    static readonly int idFalloff = Shader.PropertyToID("_Falloff");
    static readonly int idFalloffTex = Shader.PropertyToID("_FalloffTex");
    static readonly int idBoundsPositionRadius0 = Shader.PropertyToID("_LightBoundsPositionRadius0");
    static readonly int idBoundsPositionRadius1 = Shader.PropertyToID("_LightBoundsPositionRadius1");
    static readonly int idBoundsPositionRadius2 = Shader.PropertyToID("_LightBoundsPositionRadius2");
    static readonly int idBoundsSettings = Shader.PropertyToID("_LightBoundsSettings");

    const string SHADER = "Hidden/Shader/UPGEN_Lighting_Custom";
    /// <summary>
    /// Found by name on the first Render, then reused by every instance.
    /// </summary>
    static Shader _shader;

    readonly Color[] falloffCurvePixels = new Color[256];
    Texture2D falloffCurveTexture;

    public static Vector4 boundsOriginRadius0;
    public static Vector4 boundsOriginRadius1;
    public static Vector4 boundsOriginRadius2;
    public static float boundsOpacity;

    static TextureFormat GetCurveFormat () {
        // Uses a single-channel half-float format where the device supports it, otherwise falls
        // back to ARGB32.
        var requestedFormat = TextureFormat.RHalf;
        if (!SystemInfo.SupportsTextureFormat(requestedFormat))
            requestedFormat = TextureFormat.ARGB32;
        return requestedFormat;
    }

    Texture2D GetCurveTexture () {

        // Built once per renderer; the final constructor argument makes it linear, and clamp with
        // bilinear filtering lets the shader interpolate between neighbouring curve samples.
        if (falloffCurveTexture == null) {
            var format = GetCurveFormat();
            falloffCurveTexture = new Texture2D(128, 1, format, false, true) {
                name = "Internal Falloff Texture",
                hideFlags = HideFlags.DontSave,
                anisoLevel = 0,
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear
            };
        }

        var falloffCurve = settings.falloffCurve.value;
        var pixels = falloffCurvePixels;
        // Refilled on every call, so curve edits reach the shader on the next frame; each sample
        // is copied into all four channels so it reads the same from RHalf or ARGB32.
        for (var i = 0; i < 128; i++) {
            var v = falloffCurve.cachedData[i];
            pixels[i] = new Color(v, v, v, v);
        }

        falloffCurveTexture.SetPixels(pixels);
        // Uploads without generating mipmaps and leaves the texture readable.
        falloffCurveTexture.Apply(false, false);

        return falloffCurveTexture;
    }

    public override void Render(PostProcessRenderContext context) {
        if (_shader == null) _shader = Shader.Find(SHADER);

        var sheet = context.propertySheets.Get(_shader);
        var cam = context.camera;

        sheet.properties.SetTexture(idFalloffTex, GetCurveTexture());
        sheet.properties.SetFloat(idIntensityMultiplier, settings.intensityMultiplier);
        sheet.properties.SetFloat(idIntensityCeiling, settings.intensityCeiling);
        sheet.properties.SetFloat(idAlbedoInfluence, settings.albedoInfluence);
        sheet.properties.SetFloat(idNormalInfluence, settings.normalInfluence);
        sheet.properties.SetFloat(idFalloff, settings.falloff);
        sheet.properties.SetVector(idBoundsPositionRadius0, boundsOriginRadius0);
        sheet.properties.SetVector(idBoundsPositionRadius1, boundsOriginRadius1);
        sheet.properties.SetVector(idBoundsPositionRadius2, boundsOriginRadius2);
        // Softness goes in x and the shared opacity in w; y and z are sent as zero.
        sheet.properties.SetVector(idBoundsSettings, new Vector4(settings.boundsSoftness, 0, 0, boundsOpacity));

        UL_RendererCustom.SetupForCamera(cam, sheet.properties);

        RuntimeUtilities.BlitFullscreenTriangle(context.command, context.source, context.destination, sheet, 0, false);
    }

    /// <summary>
    /// Packs origin into xyz and radius into w. Indices 0 and 1 choose their own slot; any other
    /// value, for example 2, 5 or -1, overwrites slot 2.
    /// </summary>
    public static void SetBoundsAndRadius (int index, Vector3 origin, float radius) {
        var o_r = new Vector4(origin.x, origin.y, origin.z, radius);
        if (index == 0) boundsOriginRadius0 = o_r;
        else if (index == 1) boundsOriginRadius1 = o_r;
        else boundsOriginRadius2 = o_r;
    }

    public static void SetBoundsOpacity (float opacity) {
        boundsOpacity = opacity;
    }
}
