/*
 * Holds the button, labels, sprites and tinted widgets of one overworld combat event entry, plus a
 * stored color and count.
 */
using UnityEngine;
using System.Collections.Generic;

public class CIHelperOverworldEventCombat : MonoBehaviour
{
    public CIButton button;
    public UILabel labelName;
    public UILabel labelCount;
    public UISprite spriteIcon;
    public UISprite spriteToggle;
    public UISprite spriteBackground;
    public List<UIWidget> widgetsColored;
    public Color colorLast;
    public int countLast;
}
