/*
 * Updates header labels and recolors a set of widgets when the shown subview changes. Awake stores
 * each widget's starting color. OnSubviewChange gives every widget the new color's hue while
 * keeping its stored saturation and brightness, and tweens it there from its current color over
 * 0.35 seconds.
 */
using System.Collections.Generic;
using UnityEngine;

public class CIViewTabbed : CIView 
{
    public UILabel labelHeaderMain;
    public UILabel labelHeaderSubtitle;

    /// <summary>
    /// Original widget colors from Awake, matched to widgetsColored by index, so that list has to
    /// keep the same order and count after Awake.
    /// </summary>
    private List<Color> colorsSource = new List<Color>();
    private List<Color> colorsFrom = new List<Color>();
    private List<Color> colorsTo = new List<Color>();

    [UnityEngine.Serialization.FormerlySerializedAs("spritesColored")]
    public List<UIWidget> widgetsColored;

    #region Setup

    protected override void Awake()
    {
        base.Awake();

        colorsSource.Clear();

        foreach (var w in widgetsColored)
        {
            colorsSource.Add(w.color);
        }
    }

    #endregion

    public void OnSubviewChange(string headerTextMain, string headerTextSubtitle, Color color)
    {
        // Label changes can be null to not have to specify anything
        // Widget change/animation is skipped if there's no color
        // However, it's not an error, just a special case

        if (labelHeaderMain != null && !string.IsNullOrEmpty(headerTextMain))
        {
            labelHeaderMain.text = headerTextMain;
        }

        if (labelHeaderSubtitle != null && !string.IsNullOrEmpty(headerTextSubtitle))
        {
            labelHeaderSubtitle.text = headerTextSubtitle;
        }

        if (widgetsColored == null || widgetsColored.Count == 0) { return; }

        // colorsFrom takes each widget's current color, so a change made during a running tween
        // starts from the partly blended color instead of jumping.
        colorsFrom.Clear();
        colorsTo.Clear();
        HSBColor targetHSB = new HSBColor(color);

        for (int i = 0; i < widgetsColored.Count; i++)
        {
            UIWidget w = widgetsColored[i];
            colorsFrom.Add(w.color);

            HSBColor sourceHSB = new HSBColor(colorsSource[i]);
            // Only hue comes from the target: a dim, grayish blue source with a bright red target
            // becomes a dim, grayish red.
            sourceHSB.h = targetHSB.h;
            colorsTo.Add(sourceHSB.ToColor());
        }

        UIWidget first = widgetsColored[0]; // All widgets except for the top out-of-view ones should belong to the same subview
        // The tween is keyed to the first widget's object, so cancelling it there stops the
        // previous recolor before the new one starts; ignoring time scale lets it run while game
        // time is scaled or paused.
        LeanTween.cancelIfTweening(first.gameObject);

        LeanTween.value(first.gameObject, 0.0f, 1.0f, 0.35f)
            .setEase(LeanTweenType.easeOutSine)
            .setOnUpdate(AnimateColor)
            .setIgnoreTimeScale(true);
    }

    private void AnimateColor(float value)
    {
        for (int i = 0; i < widgetsColored.Count; i++)
        {
            widgetsColored[i].color = Color.Lerp(colorsFrom[i], colorsTo[i], value);
        }
    }
}
