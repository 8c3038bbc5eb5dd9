/*
 * Holds the widgets of one event option, grouped into lists for resizing, colouring and
 * background, and lets code trigger the option as if it had been clicked.
 */
using System.Collections.Generic;
using UnityEngine;

public class CIHelperBlockEventOption : MonoBehaviour
{
    public CIButton button;
    public UILabel labelPrimary;
    public UILabel labelDetail;
    public UILabel labelNumeric;
    public CIButton buttonDevInfoOption;
    public CIButton buttonDevInfoCheck;
    public List<UIWidget> widgetsResized;
    public List<UIWidget> widgetsColored;
    public List<UIWidget> widgetsBackground;

    public void ForceClick()
    {
        // With no button there is nothing to invoke, so the call is ignored; otherwise the click
        // callback runs directly, without any input event.
        if (button == null) return;
        button.callbackOnClick.Invoke();
    }
}
