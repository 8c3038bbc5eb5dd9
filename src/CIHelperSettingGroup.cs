/*
 * Holds the scroll element, label and selector sprite of a settings group header.
 */
using UnityEngine;

public class CIHelperSettingGroup : MonoBehaviour
{
    public CIScrollViewElementSimple scrollElement;
    public UILabel labelMain;
    public UISprite spriteSelector;
}
