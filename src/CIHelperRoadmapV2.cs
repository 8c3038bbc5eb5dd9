/*
 * Fills one roadmap bar from the values given to Activate: position, width, name, icon, released
 * marker and gradient colors, plus a tooltip when a description is given. The width also sets the
 * heights of the background sprites.
 */
using System;
using UnityEngine;
using PhantomBrigade.Data;
using PhantomBrigade.Data.UI;

public class CIHelperRoadmapV2 : MonoBehaviour
{
    public UIWidget widget;
    public CIButton button;

    public UISprite spriteIcon;
    public UILabel label;

    public UISprite spriteToggleReleased;

    public UISprite spriteBackgroundMain;
    public UISprite spriteBackgroundHighlight;
    public UISprite spriteBackgroundShadow;

    public void Activate(bool released, Vector3 position, int width, string textName, string textDesc, string icon, Color colorLeftMain, Color colorRightMain, Color colorLeftHighlight, Color colorRightHighlight, bool iconColored)
    {
        spriteToggleReleased.gameObject.SetActive(released);
        if (released)
        {
            spriteToggleReleased.color = colorLeftHighlight;
        }

        transform.localPosition = position;
        widget.width = width;
        label.text = textName;

        bool descriptionValid = !String.IsNullOrEmpty(textDesc);
        // The tooltip is on only for a non-empty description, with a half-transparent tint of the
        // left main color and a header chosen by release state.
        button.tooltipUsed = descriptionValid;
        if (descriptionValid)
        {
            button.tooltipContent = textDesc;
            button.tooltipFromLibrary = false;
            button.tooltipColorCustom = true;
            button.tooltipColor = colorLeftMain.WithAlpha(0.5f);
            button.tooltipHeader = released ? "Released" : "TBD";
        }

        spriteIcon.spriteName = icon;
        spriteIcon.MakePixelPerfect();
        // An uncolored icon is drawn in plain opaque white.
        spriteIcon.color = iconColored ? colorLeftHighlight : Color.white.WithAlpha(1f);

        spriteBackgroundMain.height = width;
        // The highlight and shadow are 16 units shorter than the main background, so a width of
        // 200 gives 184.
        spriteBackgroundHighlight.height = width - 16;
        spriteBackgroundShadow.height = width - 16;

        spriteBackgroundMain.gradientTop = colorLeftMain;
        spriteBackgroundMain.gradientBottom = colorRightMain;

        spriteBackgroundHighlight.gradientTop = colorLeftHighlight;
        spriteBackgroundHighlight.gradientBottom = colorRightHighlight;
    }
}
