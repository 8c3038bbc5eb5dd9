/*
 * Holds the scroll element and the name and value labels of a base stat row.
 */
using UnityEngine;

public class CIHelperSelectorBaseStat : MonoBehaviour
{
    public CIScrollViewElementSimple scrollElement;
    public UILabel labelStatName;
    public UILabel labelStatValue;
}
