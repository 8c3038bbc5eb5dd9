/*
 * Holds the scroll element, two labels, and the overlay, icon and status sprites of a workshop
 * selector entry.
 */
using UnityEngine;

public class CIHelperSelectorWorkshop : MonoBehaviour
{
    public CIScrollViewElementSimple scrollElement;

    public UILabel labelPrimary;
    public UILabel labelSecondary;

    public UISprite spriteOverlay;
    public UISprite spriteIcon;
    public UISprite spriteStatus;
}
