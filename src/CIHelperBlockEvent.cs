/*
 * Shows an event block with header and value text when activated and hides its game object when
 * deactivated.
 */
using UnityEngine;

public class CIHelperBlockEvent : MonoBehaviour
{
    public UILabel labelHeader;
    public UILabel labelValue;

    public void Activate(string header, string value)
    {
        gameObject.SetActive(true);
        labelHeader.text = header;
        labelValue.text = value;
    }

    public void Deactivate()
    {
        gameObject.SetActive(false);
    }
}
