/*
 * References to one endpoint's label, icon, glow sprite and the widgets to be colored together.
 */
using System.Collections.Generic;
using UnityEngine;

public class CIHelperBasePartEndpoint : MonoBehaviour
{
    public UILabel label;
    public UISprite spriteIcon;
    public UISprite spriteGlow;
    public List<UIWidget> widgetsColored;
}
