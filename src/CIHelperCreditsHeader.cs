/*
 * Holds references to a credits header's widget, labels and glow sprite, plus two height values
 * for its layout.
 */
using UnityEngine;

public class CIHelperCreditsHeader : MonoBehaviour
{
    public UIWidget widget;
    public UILabel labelHeader;
    public UILabel labelBody;
    public UILabel labelAnimationTest;
    public UISprite spriteGlow;

    public int widgetHeightBase = 136;
    public int widgetHeightLabelOffset = 64;
}
