/*
 * Holds the button, text label, icon and tintable sprites of one overworld event option.
 */
using UnityEngine;
using System.Collections.Generic;

public class CIHelperOverworldEventOption : MonoBehaviour
{
    public CIButton button;
    public UILabel labelText;
    public UISprite spriteIcon;
    public List<UISprite> spritesTintable;
}
