/*
 * Shows the war result popup over a background blur. The header and text are chosen by victory or
 * defeat, and the coloured widgets are retinted to the result's hue. Source widget colours are
 * captured once in Awake, and OnWarEnd replaces only each one's hue. Continue or Return disables
 * the button and exits, which releases the blur.
 */
using System;
using System.Collections.Generic;
using PhantomBrigade;
using PhantomBrigade.Data;
using PhantomBrigade.Game;
using PhantomBrigade.Overworld;
using UnityEngine;

public class CIViewOverworldWarEnd : CIView
{
    /// <summary>
    /// Parallel to widgetsColored by index and filled once in Awake, so later changes to the widget
    /// list break the pairing.
    /// </summary>
    List<Color> colorsSource = new List<Color>();

    public static CIViewOverworldWarEnd ins;

    public CIButton buttonContinue;
    public UILabel labelPrimary;
    public UILabel labelSecondary;
    public Color colorVictory;
    public Color colorDefeat;
    public List<UIWidget> widgetsColored;

    private static bool IsSafe()
    {
        return ins != null && Application.isPlaying;
    }

    protected override void Awake()
    {
        base.Awake();
        ins = this;
        buttonContinue.callbackOnClick = new UICallback(OnExit);
        
        foreach (var widget in widgetsColored)
        {
            colorsSource.Add(widget.color);
        }
    }

    protected override void UpdateActive()
    {
        // Return acts like the continue button on any frame while the view is active.
        if (Input.GetKeyDown(KeyCode.Return))
        {
            OnExit();
        }
    }

    public override void TryEntry()
    {
        if (entered)
            return;
        base.TryEntry();

        UIPanel parentPanel = hideableMainHolder.elements[0].panel;
        // The blur is requested four depth steps below the first hideable element's panel, so it
        // sits beneath the popup.
        CIViewBackgroundBlur.ins.RequestEntry(this, parentPanel.depth - 4);
    }

    public override void TryExit(Action callbackOnComplete = null)
    {
        if (!entered)
            return;
        base.TryExit(callbackOnComplete);

        CIViewBackgroundBlur.ins.RequestExit(this);
    }

    public void OnWarEnd(bool victory)
    {
        ins.TryEntry();
        string labelPrimaryText = Txt.Get("ui_overworld", victory ? "province_liberated_header" : "province_lost_header", false);
        string labelSecondaryText = Txt.Get("ui_overworld", victory ? "province_liberated_text" : "province_lost_text", false);
        Color colorCurrent = victory ? colorVictory : colorDefeat;
        AudioUtility.CreateAudioEvent(victory ? AudioEventUIOverworld.UIMapContestWarWin : AudioEventUIOverworld.UIMapContestWarLose);
        
        labelPrimary.text = labelPrimaryText;
        labelSecondary.text = labelSecondaryText;
        buttonContinue.available = true;
        
        HSBColor colorCurrent2 = new HSBColor(colorCurrent);
        
        for (int i = 0; i < widgetsColored.Count; i++)
        {
            var widget = widgetsColored[i];
            var colorSource = new HSBColor(colorsSource[i]);

            // Each widget keeps its source saturation and brightness and takes the hue of
            // colorVictory or colorDefeat.
            colorSource.h = colorCurrent2.h;
            widget.color = colorSource.ToColor();
        }
    }
    
    private void OnExit()
    {
        // The button is disabled before exiting, and OnWarEnd enables it again on the next result.
        buttonContinue.available = false;
        TryExit();
    }
}
