/*
 * Holds references to a marker's main and selected holder objects.
 */
using System;
using Random = UnityEngine.Random;
using UnityEngine;

public class HQHelperBriefingUnitMarker : MonoBehaviour
{
    public GameObject holderMain;
    public GameObject holderSelected;
}
