/*
 * Holds the button, counter and description labels, icon and background of a scenario group.
 */
using UnityEngine;

public class CIHelperScenarioGroup : MonoBehaviour
{
    public CIButton button;
    public UILabel labelCounter;
    public UILabel labelDesc;
    public UISprite spriteIcon;
    public UISprite spriteBackground;
}
