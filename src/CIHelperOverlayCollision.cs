/*
 * Holds one world-anchored collision marker's panel, button, anchor, distance and hint labels,
 * side elements, scaled widget and glow.
 */
using UnityEngine;

public class CIHelperOverlayCollision : MonoBehaviour
{
    public UIPanel panel;
    public CIButton button;
    public CIWorldAnchor anchor;
    public UILabel labelDistance;
    public UILabel labelHint;
    public Transform elementLeft;
    public Transform elementRight;
    public UIWidget widgetScaled;
    public Transform elementGlow;
}
