/*
 * Holds the button, header and description labels, fill, sidebar and background sprites, and the
 * foreground and background widget lists of a scenario state entry.
 */
using UnityEngine;
using System.Collections.Generic;

public class CIHelperScenarioState : MonoBehaviour
{
    public CIButton button;

    public UILabel labelHeaderSmall;
    public UILabel labelHeaderLarge;

    public UILabel labelDesc;

    public UISpriteCollection spriteCollectionFillForeground;

    public UISprite spriteFillForeground;
    public UISprite spriteFillBackground;

    public UIWidget widgetSidebar;
    public UISprite spriteCheckbox;
    public UISprite spriteLocation;

    public UISprite spriteBackgroundMain;
    public UISprite spriteBackgroundFrame;
    public UISprite spriteBackgroundGradient;

    public List<UIWidget> widgetsColoredForeground;
    public List<UIWidget> widgetsColoredBackground;
}
