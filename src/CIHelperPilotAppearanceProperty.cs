/*
 * Drives one row of the pilot appearance editor, with a hint label, left and right buttons, and
 * either a text value or color swatches depending on the property type. Setup picks which holder
 * is shown and routes both buttons to one callback. The OnRedraw methods fill in the shown value.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using PhantomBrigade.Data;

public class CIHelperPilotAppearanceProperty : MonoBehaviour
{
    public UIWidget widget;
    public CIButton buttonLeft;
    public CIButton buttonRight;
    public UILabel labelHint;

    public GameObject holderValueText;
    public UILabel labelValueText;

    public GameObject holderValueColor;
    public List<UIWidget> widgetsValueColor;
    public List<UIWidget> widgetsValueHue;

    PilotAppearancePropertyType type;    
    Action<string> onValueChangeKey;
    
    public void SetAvailable(bool available)
    {
        widget.alpha = available ? 1f : 0.5f;
        buttonLeft.available = buttonRight.available = available;

        // When the row is unavailable, the text value becomes a dash and stays that way until the
        // next text redraw.
        if (!available)
        {
            labelValueText.text = "—";
        }
    }

    public void Setup(string hint, PilotAppearancePropertyType type, Action<bool> onDirectionInput)
    {
        this.type = type;
        this.labelHint.text = hint;

        if (onDirectionInput != null)
        {
            // Each button's callback carries its own bool for the shared handler: false for left
            // and true for right.
            buttonLeft.callbackOnClick = new UICallback(onDirectionInput, false);
            buttonRight.callbackOnClick = new UICallback(onDirectionInput, true);
        }

        holderValueText.SetActive(type != PilotAppearancePropertyType.Color);
        holderValueColor.SetActive(type == PilotAppearancePropertyType.Color);
    }

    public void OnRedrawFromText(string text)
    {
        labelValueText.text = text;
    }

    public void OnRedrawFromColor(Color color)
    {
        foreach (var widget in widgetsValueColor)
        {
            // Each widget takes the new color but keeps its own alpha.
            widget.color = color.WithAlpha(widget.alpha);
        }

        var colorHSB = new HSBColor(color);
        float hue = colorHSB.h;
        // Hue widgets take only the new hue and keep their own saturation, brightness and alpha.
        foreach (var widget in widgetsValueHue)
        {
            var widgetHSB = new HSBColor(widget.color);
            widget.color = new HSBColor(hue, widgetHSB.s, widgetHSB.b).ToColor().WithAlpha(widget.alpha);
        }
    }

    public void OnRedrawFromFloat(float value)
    {
        labelValueText.text = value.ToString();
    }
}
