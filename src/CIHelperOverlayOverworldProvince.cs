/*
 * Holds inspector-assigned references for one province's overworld overlay: the anchor, button,
 * labels and war sprite, an escalation block with level labels, and faction-colored widgets, plus
 * a runtime-only hover flag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class CIHelperOverlayOverworldProvince : MonoBehaviour
{
    /// <summary>
    /// Runtime-only and not serialized, so it resets to false on each new instance.
    /// </summary>
    [NonSerialized] public bool hoveredLast;

    public UIHideable hideable;
    public CIWorldAnchor anchor;
    public CIButton button;

    public GameObject holderTop;
    public UILabel labelMain;
    public UILabel labelDesc;
    public UISprite spriteWar;

    public GameObject escalationHolder;
    public UISprite escalationSpriteIcon;
    public UISprite escalationSpriteFill;
    public UILabel labelLevelRecommended;
    public UILabel labelLevelAverage;

    public List<UIWidget> widgetsFactionColored;
}
