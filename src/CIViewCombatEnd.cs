/*
 * Runs the end-of-combat screen, from the result announcement to the hand-off back to the
 * overworld. OnEnd opens the view, picks header and subtitle text, colour and music sting from the
 * outcome and the early flag, and hides the rest of the combat interface. The Continue button or
 * the Return key calls OnExit, which may play the current scenario step's start cutscene before
 * OnExitFinal runs. OnExitFinal closes the view, clears the event log and fades to black, then
 * uses two timed delays to show the loading screen and request the state change. The colours
 * captured in Awake are reused by every OnEnd call, so the widgets are tinted fresh each time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using PhantomBrigade;
using PhantomBrigade.Data;
using PhantomBrigade.Game;
using PhantomBrigade.Combat;

public class CIViewCombatEnd : CIView
{
    public static CIViewCombatEnd ins;

    public CIButton buttonContinue;

    public UILabel labelPrimary;
    public UILabel labelSecondary;

    public Color colorVictory;
    public Color colorVictoryEarly;
    public Color colorDefeat;
    public Color colorRetreat;
    public List<UIWidget> widgetsColored;

    static bool IsSafe()
    {
        return ins != null && Application.isPlaying;
    }

    protected override void Awake()
    {
        base.Awake();

        ins = this;

        buttonContinue.callbackOnClick = new UICallback(OnExit);

        // Each widget's colour is stored once, in the same order as widgetsColored, so OnEnd can
        // use matching indices and always start from the original colour rather than a previous
        // tint; the list must not be reordered or resized after Awake.
        foreach (UIWidget w in widgetsColored)
        {
            colorsSource.Add(w.color);
        }
    }

    protected override void UpdateActive()
    {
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
    }

    public override void TryExit(Action callbackOnComplete = null)
    {
        if (!entered)
            return;

        base.TryExit(callbackOnComplete);

        CIViewBackgroundBlur.ins.RequestExit(this);
    }

    private List<Color> colorsSource = new List<Color>();

    /// <summary>
    /// Repeat calls are harmless for entry, because TryEntry returns early when the view is already
    /// entered.
    /// </summary>
    public void OnEnd(CombatOutcome outcome, bool early)
    {
        ins.TryEntry();

        bool victory = outcome == CombatOutcome.Victory;
        // Any outcome other than Victory is treated as a defeat; for example, a victory that ended
        // early looks up end_header_victory_early and end_subtitle_victory_early.
        string outcomeComponent = outcome == CombatOutcome.Victory ? "victory" : "defeat";
        string timingComponent = early ? "early" : "total";
        string keyHeader = $"end_header_{outcomeComponent}_{timingComponent}";
        string keySubtitle = $"end_subtitle_{outcomeComponent}_{timingComponent}";
        string keyDetail = $"end_detail_{outcomeComponent}";
        string textHeader = TextShortcuts.GetUICombat(keyHeader);
        string textSubtitle = TextShortcuts.GetUICombat(keySubtitle);
        string textDetail = TextShortcuts.GetUICombat(keyDetail);

        // An early victory uses colorVictoryEarly and an early defeat uses colorRetreat, so there
        // are four colour and sting combinations.
        Color color = victory ? (early ? colorVictoryEarly : colorVictory) : (early ? colorRetreat : colorDefeat);
        HSBColor hsb = new HSBColor(color);

        AudioUtility.CreateAudioEvent(
            victory ?
            (early ? "music_combat_sting_linear_retreat_objsuccess" : "music_combat_sting_linear_win") :
            (early ? "music_combat_sting_linear_retreat_objfailed" : "music_combat_sting_linear_lose"));

        labelPrimary.text = textHeader;
        labelSecondary.text = textSubtitle;
        buttonContinue.available = true;

        buttonContinue.OverrideHue(hsb.h, true);

        for (int i = 0; i < widgetsColored.Count; i++)
        {
            UIWidget w = widgetsColored[i];

            // Only the hue is replaced, so each widget keeps its own saturation and brightness
            // while taking on the outcome colour's hue.
            HSBColor newHSB = new HSBColor(colorsSource[i]);
            newHSB.h = hsb.h;

            w.color = newHSB.ToColor();
        }

        // Planning visuals, world markers, overlays, replay and the other combat views are
        // switched off so that only the result screen stays visible.
        PostprocessingHelper.SetOutlineTarget(0f);
        CIHelperVectorLines.SetVisible(false);
        CIHelperWorldMarkers.SetPlanningMarkersVisible(false);

        WorldUICombat.SetPlanningUIActive(false);

        CIViewCombatAction.ins.TryExit();
        CIViewBaseCustomizationInfo.ins.TryExit();
        CIHelperWorldMarkers.SetMarkersVisible(false);
        CIHelperOverlays.SetVisible(false);
        CombatReplayHelper.SetReplayActive(false);

        CIViewCombatScenarioStatus.ins.TryExit();
        CIViewCombatAction.ins.TryExit();
        CIViewCombatCompositeStatus.ins.OnCompositeRemoved();
    }

    void OnExit()
    {
        // A cutscene plays only when the current step has both an outcome and a start cutscene; in
        // that case OnExitFinal runs as the cutscene's completion callback, otherwise it runs
        // immediately.
        ScenarioUtility.GetCurrentScenarioAndStep(out DataBlockScenarioStep dataScenarioStep);
        if (dataScenarioStep != null && dataScenarioStep.outcome != null)
        {
            if (dataScenarioStep.cutsceneVideoOnStart != null)
            {
                CutsceneService.TryPlayingCutsceneVideo(dataScenarioStep.cutsceneVideoOnStart.key, true, OnExitFinal);
                return;
            }
            else
            {
                OnExitFinal();
                return;
            }
        }
        else
        {
            OnExitFinal();
            return;
        }
    }

    void OnExitFinal()
    {
        // Disabling the button first stops a second click from starting the exit sequence again.
        buttonContinue.available = false;

        TryExit();
        if (CIViewCombatComms.ins.IsEntered())
            CIViewCombatComms.ins.ClearAndExit();
        CIViewCombatEventLog.ins.LogClear();
        PostprocessingHelper.SetBlackoutTarget(1f, false);
        PostprocessingHelper.SetFadeTarget(1f, false);

        // At 0.5 seconds, while the screen is still fading to black, the loading screen opens; at
        // 1 second the state pop request is sent.
        Co.Delay(0.5f, OnExitLoadscreen);
        Co.Delay(1f, OnExitDelayed);
    }

    void OnExitLoadscreen()
    {
        CIViewBackgroundLoading.ins.TryEntry();
        CIViewBackgroundLoading.ins.SetProgressText(Txt.Get("ui_pause", "loading_to_exit_combat"));
    }

    void OnExitDelayed()
    {
        Contexts.sharedInstance.game.ReplaceGameControllerStatePopRequest("overworld");
    }
}
