/*
 * Holds references to one equipment selector row: its scroll element, level and name labels, right
 * button and overlay sprites.
 */
using UnityEngine;

public class CIHelperEquipmentSelector : MonoBehaviour
{
    public CIScrollViewElementSimple scrollElement;
    public UILabel labelLeftLevel;
    public UILabel labelLeft;

    public CIButton buttonRight;
    public UISprite spriteOverlay;
    public UISprite spriteIconAddition;
}
