/*
 * Shows a colored overlay for combat modes whose config enables it. Each mode change cancels any
 * pending transition and exits the view. When the new mode's config has overlayUsed, it waits for
 * the main hideable's duration, then tints the widgets with the mode's hue and enters again. The
 * coroutine field holds the pending delay, so quick successive changes keep only the latest one.
 */
using System.Collections.Generic;
using PhantomBrigade;
using PhantomBrigade.Data;
using PhantomBrigade.Data.UI;
using PhantomBrigade.Input.Components;
using UnityEngine;

public class CIViewCombatModeOverlay : CIView
{
    public static CIViewCombatModeOverlay ins;

    public UILabel labelHeader;
    public UILabel labelSubheader;

    public List<UIWidget> widgetsColored;

    private Coroutine coroutine;

    private static bool IsSafe() { return ins != null && Application.isPlaying; }

    protected override void Awake()
    {
        base.Awake();
        ins = this;
    }

    public void OnModeChange(CombatUIModes mode)
    {
        // Cancels a delayed transition from an earlier mode so it can't enter with stale colors.
        if (coroutine != null)
            Co.StopAndClear(ref coroutine);

        var modeConfigs = DataLinker<DataContainerUI>.data.modeConfigs;
        CombatUIModeConfig config = modeConfigs.ContainsKey(mode) ? modeConfigs[mode] : null;
        // A mode with no config or with the overlay off just exits.
        if (config == null || !config.overlayUsed)
        {
            TryExit();
            return;
        }

        var colorHSB = new HSBColor(config.color);

        TryExit();
        // Only the hue is captured. Waiting the main hideable's duration lets the exit run before
        // the new colors appear.
        coroutine = Co.Delay(hideableMainHolder.duration, ()=> ModeTransitionIE(colorHSB.h));
    }

    private void ModeTransitionIE(float hue)
    {
        for (int i = 0; i < widgetsColored.Count; i++)
        {
            UIWidget widget = widgetsColored[i];
            // Saturation and brightness of each widget stay, and only the hue changes.
            var widgetColor = new HSBColor(widget.color);
            widgetColor.h = hue;
            widget.color = widgetColor.ToColor();          
        }

        TryEntry();
        // Cleared so the next OnModeChange sees nothing pending.
        coroutine = null;
    }
}
