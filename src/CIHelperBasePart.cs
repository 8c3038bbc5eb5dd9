/*
 * References for one part widget: its buttons, icon and background sprites, toggle sprites and
 * holders for incoming and outgoing links. The two link counts are not serialized, so they start
 * at zero on each instance.
 */
using System.Collections.Generic;
using UnityEngine;
using PhantomBrigade.Functions;

public class CIHelperBasePart : MonoBehaviour
{
    public UIWidget widget;
    public CIButton button;
    public CIButton buttonRemove;
    public UISprite spriteBackgroundRemove;
    public UISprite spriteIcon;
    public UISprite spriteIconFrame;
    public UISprite spriteIconBackground;
    public UISprite spriteBackgroundMain;
    public Transform holderToggles;
    public List<UISprite> spritesToggles;
    public Transform holderSecondaryBackgrounds;
    public List<UISprite> spritesBackgrounds;
    public Transform holderLinksIn;
    [System.NonSerialized] public int countLinksIn;
    public Transform holderLinksOut;
    [System.NonSerialized] public int countLinksOut;
}
