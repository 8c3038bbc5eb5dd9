/*
 * Fills one debriefing stat row from caller-supplied text and shows it, giving the value label and
 * the line sprite the same colour; Deactivate just hides the object.
 */
using UnityEngine;

public class CIHelperBlockDebriefing : MonoBehaviour
{
    public CIScrollViewElementSimple scrollElement;
    public CIButton button;
    public UILabel labelHeader;
    public UILabel labelSubtitle;
    public UILabel labelValue;
    public UISprite spriteLine;

    public void Activate(string header, string subtitle, string tooltip, string icon, string value, Color color)
    {
        gameObject.SetActive(true);
        labelHeader.text = header;
        labelSubtitle.text = subtitle;
        button.tooltipContent = tooltip;
        labelValue.text = value;
        labelValue.color = color;
        spriteLine.color = color;
    }

    public void Deactivate()
    {
        gameObject.SetActive(false);
    }
}
