/*
 * Holds the bar, foreground and background widget lists, repair transfer texture and repair paused
 * sprite of a roster unit entry.
 */
using UnityEngine;
using System.Collections.Generic;

public class CIHelperOverworldRosterUnit : MonoBehaviour
{
    public CIBar bar;
    public List<UIWidget> widgetsForeground;
    public List<UIWidget> widgetsBackground;
    public UITexture textureRepairTransfer;
    public UISprite spriteRepairPaused;
}
