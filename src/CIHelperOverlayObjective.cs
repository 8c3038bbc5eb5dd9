/*
 * Holds a panel, button, world anchor and label for one objective marker.
 */
using UnityEngine;

public class CIHelperOverlayObjective : MonoBehaviour
{
    public UIPanel panel;
    public CIButton button;
    public CIWorldAnchor anchor;
    public UILabel label;
}
