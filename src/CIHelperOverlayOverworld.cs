/*
 * Holds one world-anchored overworld marker's hideable, anchor, button, main label, colored
 * sprites, state and objective icons, fill and zoomed-out sprites.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CIHelperOverlayOverworld : MonoBehaviour
{
    public UIHideable hideable;
    public CIWorldAnchor anchor;
    public CIButton button;
    public UILabel labelMain;
    public List<UISprite> spritesColored;
    public UISprite spriteAIState;
    public UISprite spriteObjective;
    public GameObject holderFill;
    public UISprite spriteFill;
    public UISprite spriteZoomOutIcon;
    public UISprite spriteZoomOutBackground;

    /// <summary>
    /// These NonSerialized fields are neither saved by Unity nor shown in the inspector, so they
    /// hold values only at runtime and start at their defaults.
    /// </summary>
    [NonSerialized] public bool forcedDisplayLast;
    [NonSerialized] public bool zoomedOutLast;
    [NonSerialized] public bool inRangeLast;
    [NonSerialized] public bool selectedLast;
    [NonSerialized] public bool hoveredLast;
    [NonSerialized] public bool recognizedLast;
    [NonSerialized] public string factionLast;
    [NonSerialized] public string difficultySuffixLast;
}
