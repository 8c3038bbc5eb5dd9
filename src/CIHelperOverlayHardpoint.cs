/*
 * Holds a hideable, button, world anchor and label for one hardpoint marker.
 */
using UnityEngine;

public class CIHelperOverlayHardpoint : MonoBehaviour
{
    public UIHideable hideable;
    public CIButton button;
    public CIWorldAnchor anchor;
    public UILabel label;
}
