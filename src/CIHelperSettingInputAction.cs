/*
 * Holds the scroll element, the action label, and the keyboard, mouse and gamepad buttons and
 * labels of one input binding row.
 */
using UnityEngine;

public class CIHelperSettingInputAction : MonoBehaviour
{
    public CIScrollViewElementSimple scrollElement;
    public UILabel labelMain;

    public CIButton buttonKeyboard;
    public CIButton buttonMouse;
    public CIButton buttonGamepad;
    public UILabel labelKeyboard;
    public UILabel labelMouse;
    public UILabel labelGamepad;

    public UISprite spriteBackground;
}
