/*
 * Pairs a button with a world anchor for one customization point in the interface.
 */
using UnityEngine;

public class CIHelperCustomizationPoint : MonoBehaviour
{
    public CIButton button;
    public CIWorldAnchor anchor;
}
