/*
 * Holds the scroll element, time holder, four left and right labels, and the selector, background
 * and progress sprites of an overworld action row.
 */
using UnityEngine;
using PhantomBrigade.Data;

public class CIHelperSelectorOverworldAction : MonoBehaviour
{
    public CIScrollViewElementSimple scrollElement;

    public GameObject holderTime;
    public UILabel labelLeftPrimary;
    public UILabel labelLeftSecondary;
    public UILabel labelRightPrimary;
    public UILabel labelRightSecondary;

    public UISprite spriteSelector;
    public UISprite spriteBackgroundColor;
    public UISprite spriteProgressFill;
}
