/*
 * Holds the scroll element, label, addition icon and three colour swatch sprites for one livery
 * entry in an equipment list.
 */
using UnityEngine;

public class CIHelperEquipmentLivery : MonoBehaviour
{
    public CIScrollViewElementSimple scrollElement;
    public UILabel labelLeft;
    public UISprite spriteIconAddition;
    public UISprite spriteColorPrimary;
    public UISprite spriteColorSecondary;
    public UISprite spriteColorTertiary;
}
