/*
 * Holds the scroll element, selected and in-squad holders, slot hoverable and two labels of a unit
 * selector entry.
 */
using UnityEngine;

public class CIHelperSelectorUnit : MonoBehaviour
{
    public CIScrollViewElementSimple scrollElement;

    public GameObject holderSelected;
    public GameObject holderInSquad;
    public CIHoverable hoverableInSlot;

    public UILabel labelPrimary;
    public UILabel labelSecondary;
}
