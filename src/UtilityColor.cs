using UnityEngine;

/// <summary>
/// Colour helpers: alpha and HSB adjustments and the hex text used in rich-text tags, e.g.
/// "[ff8000]" for an RGB tag and "[80]" for an alpha tag.
/// </summary>
public static class UtilityColor
{
    public static Color WithAlpha(this Color color, float alpha = 1f)
    {
        color.a = alpha;
        return color;
    }

    public static Color Opaque(Color color)
    {
        return WithAlpha(color, 1f);
    }

    /// <summary>
    /// Keeps saturation, brightness and alpha and replaces the hue (0..1).
    /// </summary>
    public static Color SetHue(this Color color, float hue)
    {
        HSBColor hsb = new HSBColor(color);
        hsb.h = hue;
        return hsb.ToColor();
    }

    /// <summary>
    /// Gives color the hue of hueSource.
    /// </summary>
    public static Color SetHue(Color color, Color hueSource)
    {
        return SetHue(color, new HSBColor(hueSource).h);
    }

    /// <summary>
    /// Takes hue and saturation from the override and keeps the brightness and alpha of the
    /// original colour, so a tinted state colour stays as light or dark as it was authored.
    /// </summary>
    public static Color OverrideFromHSB(Color original, HSBColor hsbOverride)
    {
        HSBColor hsb = new HSBColor(original);
        hsb.h = hsbOverride.h;
        hsb.s = hsbOverride.s;
        return hsb.ToColor();
    }

    public static Color OverrideFromHSB(Color original, Color colorOverride)
    {
        return OverrideFromHSB(original, new HSBColor(colorOverride));
    }

    /// <summary>
    /// Scales the brightness by the factor (0.5 gives half as bright); alpha is kept.
    /// </summary>
    public static Color AdjustBrightness(Color color, float brightnessFactor)
    {
        HSBColor hsb = new HSBColor(color);
        hsb.b *= brightnessFactor;
        return hsb.ToColor();
    }

    /// <summary>
    /// Scales hue, saturation and brightness by the given factors; alpha is kept. A saturation
    /// factor of 0 gives a grey of the scaled brightness.
    /// </summary>
    public static Color AdjustHSB(Color color, float hueFactor, float saturationFactor, float brightnessFactor)
    {
        HSBColor hsb = new HSBColor(color);
        hsb.h *= hueFactor;
        hsb.s *= saturationFactor;
        hsb.b *= brightnessFactor;
        return hsb.ToColor();
    }

    /// <summary>
    /// Six hex digits without a prefix, e.g. "ff8000".
    /// </summary>
    public static string ToHexRGB(Color color)
    {
        return ToHexByte(color.r) + ToHexByte(color.g) + ToHexByte(color.b);
    }

    /// <summary>
    /// The RGB colour tag, e.g. "[ff8000]".
    /// </summary>
    public static string ToHexTagRGB(this Color color)
    {
        return "[" + ToHexRGB(color) + "]";
    }

    /// <summary>
    /// The RGBA colour tag, e.g. "[ff800080]".
    /// </summary>
    public static string ToHexTagRGBA(this Color color)
    {
        return "[" + ToHexRGB(color) + ToHexByte(color.a) + "]";
    }

    /// <summary>
    /// The alpha tag for an opacity of 0..1, e.g. "[80]" for 0.5.
    /// </summary>
    public static string ToHexTagA(float alpha)
    {
        return "[" + ToHexByte(alpha) + "]";
    }

    private static string ToHexByte(float channel)
    {
        return Mathf.RoundToInt(Mathf.Clamp01(channel) * 255f).ToString("x2");
    }
}
