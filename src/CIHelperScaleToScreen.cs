/*
 * Resizes and places its UIWidget to match the screen resolution reported for the UI root.
 * RefreshScaling does nothing when the widget or a parent UIRoot is missing. Each flag chooses
 * whether it sets the width, the height or the position.
 */
using UnityEngine;

public class CIHelperScaleToScreen : MonoBehaviour
{
    public bool setWidth = true;
    public bool setHeight = true;
    public bool setPosition = true;

    public Vector2 origin;
    public Vector2 offsetByScreen;
    public Vector2 offsetByCanvas;

    public bool pixelOverscan;

    UIWidget widget;

    public void RefreshScaling()
    {
        if (widget == null)
            widget = gameObject.GetComponent<UIWidget>();
        if (widget == null)
            return;

        UIRoot uiRoot = gameObject.GetComponentInParent<UIRoot>();
        if (uiRoot == null)
            return;

        var canvasRes = UIHelper.GetUIResolution(uiRoot, true);
        var screenRes = UIHelper.GetUIResolution(uiRoot, false);

        if (setWidth)
            widget.width = screenRes.x + (pixelOverscan ? 2 : 0);
        if (setHeight)
            widget.height = screenRes.y + (pixelOverscan ? 2 : 0);
        if (setPosition)
            transform.localPosition = origin + ((Vector2)screenRes * offsetByScreen) + ((Vector2)canvasRes * offsetByCanvas);
    }
}
