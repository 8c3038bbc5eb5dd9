/*
 * Keeps a color as hue, saturation and brightness and tints a UI Image with it. Start seeds it
 * from initialColor. SetHue and SetSaturationBrightness change parts of the color and reapply it
 * at once, while both SetHSB overloads only replace the stored value without updating the Image.
 */
using UnityEngine;
using UnityEngine.UI;// Required when using UI elements.

public class ColorIndicator : MonoBehaviour {
    public Color initialColor;
    private HSBColor color;

    public Image targetRenderer;

    void Start ()
    {
        color = HSBColor.FromColor(initialColor);
    }

    void ApplyColor ()
    {
        // An Image on its default material is tinted through its color property; a custom material
        // instead gets the color written to its _Color property.
        if (targetRenderer.material == targetRenderer.defaultMaterial)
            targetRenderer.color = color.ToColor();
        else
            targetRenderer.material.SetColor("_Color", color.ToColor());
    }

    public void SetHue (float hue)
    {
        color.h = hue;
        ApplyColor();
    }

    public void SetSaturationBrightness (Vector2 sb)
    {
        color.s = sb.x;
        color.b = sb.y;
        ApplyColor();
    }

    public void SetHSB(float hue, float saturation, float value, float alpha)
    {
        color = new HSBColor(hue, saturation, value, alpha);
    }

    public void SetHSB(HSBColor Color)
    {
        color = Color;
    }
}
