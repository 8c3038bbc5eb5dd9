/*
 * Holds the button, labels, icon and a list of colourable widgets for a debriefing outcome block,
 * with no behaviour of its own.
 */
using System.Collections.Generic;
using UnityEngine;

public class CIHelperBlockDebriefingOutcome : MonoBehaviour
{
    public CIButton button;
    public UILabel labelHint;
    public UILabel labelValue;
    public UISprite spriteIcon;
    public List<UIWidget> widgetsColored;
}
