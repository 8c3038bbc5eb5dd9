/*
 * Draws one action's button: icon, hue, a fill bar and label for its optimal interval, a heat
 * marker, and a tooltip that joins the description with duration, interval, peak heat and a
 * cooldown note. One of three color states then tints the fill, its background and a list of
 * widgets: overheat, a non-positive interval, or normal. SetHorizontal only moves the tooltip.
 */
using System.Collections.Generic;
using PhantomBrigade.Data;
using UnityEngine;

public class CIHelperLoadoutUnitAction : MonoBehaviour
{
    private const string onValueChanged = "Redraw";

    public CIButton button;
    public UISprite spriteIcon;
    public UISprite spriteFill;
    public UISprite spriteFillBackground;
    public Color colorFillBackgroundIdle;
    public Color colorGeneralIdle;
    public Color colorHeatNegative;
    public Color colorHeatPositive;
    public UILabel labelTime;
    public UISprite spriteHeat;
    public GameObject holderHeatHint;
    public List<UIWidget> widgetsTintedByInterval;

    public void Redraw(DataContainerAction actionData, float actionDuration, float optimalInterval, bool overheat, float heatChange, float overheatThreshold)
    {
        var color = actionData.dataUI.color;
        var colorHSB = new HSBColor(color);

        string actionTextName = actionData.dataUI.textName;
        string actionDesc = actionData.dataUI.textDesc;

        string actionDurationDesc = Txt.Get("ui_base", "inventory_info_stat_action_duration");
        string intervalDesc = Txt.Get("ui_base", "inventory_info_timeline_hint_optimal_header");
        // The label shows the interval to one decimal, 3.0 as "3" and 2.5 as "2.5", or a dash when
        // it is zero or negative; the tooltip below still prints the raw number.
        string intervalVal = optimalInterval > 0 ? optimalInterval.ToString("0.#") : "—";

        string actionCooldown = Txt.Get("ui_base", "inventory_info_action_cooldown");
        string peakHeatDesc = Txt.Get("ui_base", "inventory_info_action_peak_heat");
        // Heat change and threshold are each rounded to whole numbers, so 47.6 and 100 read
        // "48/100".
        string peakHeatVal = string.Format("{0}/{1}", Mathf.RoundToInt(heatChange), Mathf.RoundToInt(overheatThreshold));

        actionDesc = string.Format
        (
            "{0}\n\n" +
            "[aa]{1}: [ff]{2:0.#}\n" +
            "[aa]{3}: [ff]{4:0.#}\n" +
            "[aa]{5}: [ff]{6}\n\n" +
            "[aa]{7}[ff]",
            actionDesc,
            actionDurationDesc, actionDuration,
            intervalDesc, optimalInterval,
            peakHeatDesc, peakHeatVal,
            actionCooldown
        );

        if (overheat)
        {
            string overHeatHint = Txt.Get("ui_combat", "timeline_heat_warning");
            actionDesc += $"\n\n{overHeatHint}";
        }

        button.tooltipHeader = actionTextName;
        button.tooltipContent = actionDesc;

        button.tooltipColorCustom = true;
        // The tooltip tint is the action's color at 0.3 alpha, while the button takes only that
        // color's hue.
        button.tooltipColor = UtilityColor.WithAlpha(actionData.dataUI.color, 0.3f);

        button.OverrideHue(colorHSB.h, true);
        spriteIcon.spriteName = actionData.dataUI.icon;
        // The fill covers the interval as a share of 5: 2.5 fills half, 5 or more fills it all,
        // and zero or negative leaves it empty.
        spriteFill.fillAmount = Mathf.Clamp01(optimalInterval / 5f);
        labelTime.text = intervalVal;
        spriteHeat.gameObject.SetActive(overheat);

        // Overheat takes precedence over the interval check. Tinted widgets keep their own alpha
        // and only change color.
        if (overheat)
        {
            spriteFill.color = colorHeatNegative;
            spriteFillBackground.color = UtilityColor.WithAlpha(colorHeatNegative, 0.4f);
            holderHeatHint.gameObject.SetActive(true);
            foreach (var widget in widgetsTintedByInterval)
            {
                widget.color = UtilityColor.WithAlpha(colorHeatNegative, widget.alpha);
            }
        }
        else if (optimalInterval <= 0f)
        {
            spriteFill.color = colorGeneralIdle;
            spriteFillBackground.color = colorHeatPositive;
            holderHeatHint.gameObject.SetActive(true);
            foreach (var widget in widgetsTintedByInterval)
            {
                widget.color = UtilityColor.WithAlpha(colorHeatPositive, widget.alpha);
            }
        }
        else
        {
            spriteFill.color = colorGeneralIdle;
            spriteFillBackground.color = colorFillBackgroundIdle;
            holderHeatHint.gameObject.SetActive(false);
            foreach (var widget in widgetsTintedByInterval)
            {
                widget.color = UtilityColor.WithAlpha(colorGeneralIdle, widget.alpha);
            }
        }
    }

    /// <summary>
    /// Vertical layout anchors the tooltip bottom-left just above the button; horizontal anchors it
    /// top-right 150 lower.
    /// </summary>
    public void SetHorizontal(bool horizontal)
    {
        if (!horizontal)
        {
            button.tooltipOffset = new Vector3(48f, 4f, 0f);
            button.tooltipPivot = UIWidget.Pivot.BottomLeft;
        }
        else
        {
            button.tooltipOffset = new Vector3(48f, -150f, 0f);
            button.tooltipPivot = UIWidget.Pivot.TopRight;
        }
    }
}
