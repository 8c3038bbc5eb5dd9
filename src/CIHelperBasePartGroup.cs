/*
 * References to one part group's header label, icon, glow sprite and widgets colored together.
 */
using System.Collections.Generic;
using UnityEngine;

public class CIHelperBasePartGroup : MonoBehaviour
{
    public UILabel labelHeader;
    public UISprite spriteIcon;
    public UISprite spriteGlow;
    public List<UIWidget> widgetsColored;
}
