/*
 * Holds the widget, label and checkmark sprite for one objective entry.
 */
using UnityEngine;

public class CIHelperObjective : MonoBehaviour
{
    public UIWidget widget;
    public UILabel label;
    public UISprite spriteCheckmark;
}
