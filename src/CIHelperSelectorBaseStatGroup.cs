/*
 * Holds the scroll element and name label of a base stat group header.
 */
using UnityEngine;

public class CIHelperSelectorBaseStatGroup : MonoBehaviour
{
    public CIScrollViewElementSimple scrollElement;
    public UILabel labelGroupName;
}
