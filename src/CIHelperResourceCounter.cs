/*
 * Holds the button, widget, background, icon and label of a resource counter.
 */
using UnityEngine;

public class CIHelperResourceCounter : MonoBehaviour
{
    public CIButton button;
    public UIWidget widget;
    public UISprite spriteBackground;
    public UISprite spriteIcon;
    public UILabel label;
}
