/*
 * Holds references to an event actor block's button, two labels and coloured widget, without
 * behaviour.
 */
using UnityEngine;

public class CIHelperBlockEventActor : MonoBehaviour
{
    public CIButton button;
    public UILabel labelPrimary;
    public UILabel labelSecondary;
    public UIWidget widgetColored;
}
