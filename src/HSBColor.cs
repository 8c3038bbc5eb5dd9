using UnityEngine;

/// <summary>
/// A colour as hue, saturation, brightness and alpha, each 0..1 (hue 1 is a full turn, so 0.5 is
/// cyan). Converts to and from RGB.
/// </summary>
public struct HSBColor
{
    public float h;
    public float s;
    public float b;
    public float a;

    public HSBColor(float h, float s, float b, float a)
    {
        this.h = h;
        this.s = s;
        this.b = b;
        this.a = a;
    }

    public HSBColor(float h, float s, float b) : this(h, s, b, 1f) { }

    public HSBColor(Color col)
    {
        // A struct constructor must set every field before it returns; this copies them from
        // FromColor.
        HSBColor temp = FromColor(col);
        h = temp.h;
        s = temp.s;
        b = temp.b;
        a = temp.a;
    }

    /// <summary>
    /// Grey colours (no saturation) get hue 0.
    /// </summary>
    public static HSBColor FromColor(Color color)
    {
        float max = Mathf.Max(color.r, Mathf.Max(color.g, color.b));
        float min = Mathf.Min(color.r, Mathf.Min(color.g, color.b));
        float delta = max - min;

        float hue = 0f;
        if (delta > 0f)
        {
            // Exact comparison works because max is one of the channels itself. Ties go to red,
            // then green, e.g. yellow (1, 1, 0) gives hue 1/6.
            if (max == color.r)
                hue = (color.g - color.b) / delta;
            else if (max == color.g)
                hue = (color.b - color.r) / delta + 2f;
            else
                hue = (color.r - color.g) / delta + 4f;
            hue /= 6f;
            // Red-max colours with blue above green come out negative, e.g. (1, 0, 0.5) gives -0.5
            // / 6, then 0.9167 after the wrap.
            if (hue < 0f)
                hue += 1f;
        }

        // Black gets saturation 0 and hue 0.
        float saturation = max > 0f ? delta / max : 0f;
        return new HSBColor(hue, saturation, max, color.a);
    }

    /// <summary>
    /// Hue wraps around (1.25 is the same as 0.25); saturation and brightness are clamped to 0..1.
    /// </summary>
    public static Color ToColor(HSBColor hsbColor)
    {
        // Alpha is passed through unclamped, unlike brightness and saturation.
        float value = Mathf.Clamp01(hsbColor.b);
        float saturation = Mathf.Clamp01(hsbColor.s);
        if (saturation <= 0f)
            return new Color(value, value, value, hsbColor.a);

        float hue = Mathf.Repeat(hsbColor.h, 1f) * 6f;
        // Repeat leaves hue below 6, and % 6 keeps the sector within 0..5.
        int sector = Mathf.FloorToInt(hue) % 6;
        float fraction = hue - Mathf.Floor(hue);
        float p = value * (1f - saturation);
        float q = value * (1f - saturation * fraction);
        float t = value * (1f - saturation * (1f - fraction));

        switch (sector)
        {
            case 0: return new Color(value, t, p, hsbColor.a);
            case 1: return new Color(q, value, p, hsbColor.a);
            case 2: return new Color(p, value, t, hsbColor.a);
            case 3: return new Color(p, q, value, hsbColor.a);
            case 4: return new Color(t, p, value, hsbColor.a);
            default: return new Color(value, p, q, hsbColor.a);
        }
    }

    public Color ToColor()
    {
        return ToColor(this);
    }

    public override string ToString()
    {
        return "H:" + h + " S:" + s + " B:" + b + " A:" + a;
    }
}
