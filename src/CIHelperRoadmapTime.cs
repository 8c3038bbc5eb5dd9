/*
 * Holds the widget and label of a roadmap time marker.
 */
using UnityEngine;

public class CIHelperRoadmapTime : MonoBehaviour
{
    public UIWidget widget;
    public UILabel label;
}
