/*
 * Runs the pause menu's new-game page. Three buttons select a start mode, and clicking the
 * selected one again clears it. A context panel holding the start and difficulty buttons eases
 * each frame toward the selected button, and hides when no mode is chosen. The start button
 * applies the difficulty selections and hands off to CIViewPauseLoad for the chosen mode. A
 * random-seed toggle switches between the random and fixed seed views, the seed field writes
 * parsed values into DataShortcuts.overworld.seed, and which start buttons appear depends on demo
 * mode, developer mode and whether this looks like a first run.
 */
using UnityEngine;
using PhantomBrigade.Data;

public class CIViewPauseNew : CIViewPausePage, IViewDeveloperMode
{
    public static CIViewPauseNew ins;

    public CIButton buttonStartTutorialFull;
    public CIButton buttonStartTutorialOverworld;
    public CIButton buttonStartQuick;

    public CIButton toggleRandom;
    public UIWidget holderRandom;
    public UIWidget holderFixed;
    public UIInput inputSeed;
    public UILabel labelSeed;

    public Vector2 posStart;
    public Vector2 posOffset;
    public UIHideable hideableContext;
    public CIButton buttonContextStart;
    public CIButton buttonContextDifficulty;

    /// <summary>
    /// Not serialized, so each session starts at None; it is also reset to None on every entry and
    /// exit.
    /// </summary>
    [System.NonSerialized]
    public StartMode startModeSelected = StartMode.None;

    private int seedInput = 0;
    private bool demoModeLast;
    /// <summary>
    /// Target of the context panel's easing in UpdateActive; it starts at the full tutorial
    /// button's position.
    /// </summary>
    private Vector3 contextTargetPos;

    private static bool IsSafe()
    {
        return ins != null && Application.isPlaying;
    }

    protected override void Awake()
    {
        base.Awake();

        ins = this;
        contextTargetPos = buttonStartTutorialFull.transform.localPosition;
    }

    protected override void Start()
    {
        base.Start();

        // The toggle and the random and fixed holders are synced to the stored flag before the
        // click handler is attached.
        toggleRandom.UpdateToggle(DataShortcuts.overworld.createNewSeed);
        OnRandomChange(DataShortcuts.overworld.createNewSeed);
        toggleRandom.callbackOnClick = new UICallback(OnRandomToggle);

        buttonStartTutorialFull.callbackOnClick = new UICallback(OnStartTutorialFull);
        buttonStartTutorialOverworld.callbackOnClick = new UICallback(OnStartTutorialOverworld);
        buttonStartQuick.callbackOnClick = new UICallback(OnStartQuick);
        buttonContextDifficulty.callbackOnClick = new UICallback(() => { CIViewPauseDifficulty.ins.TryEntry(); });
        buttonContextStart.callbackOnClick = new UICallback(OnStart);

        labelSeed.text = DataShortcuts.overworld.seed.ToString();
        inputSeed.value = DataShortcuts.overworld.seed.ToString();
        // Replacing the list drops any onChange handlers assigned before Start, leaving
        // OnSeedChange as the only one.
        inputSeed.onChange = new System.Collections.Generic.List<EventDelegate>();
        inputSeed.onChange.Add(new EventDelegate(OnSeedChange));

        demoModeLast = SettingUtility.demoMode;

        // Hides quick start in demo mode; RefreshButtons applies the full visibility rule on each
        // page entry.
        if (buttonStartQuick != null)
        {
            bool demoActive = SettingUtility.demoMode;
            buttonStartQuick.gameObject.SetActive(!demoActive);
        }
    }

    public override void TryEntry()
    {
        if (!CIViewPauseRoot.ins.IsEntered()) { return; }
        if (entered) { return; }

        base.TryEntry();
        CIViewPauseRoot.ins.TryExitSubordinates(this);

        CIViewPauseRoot.ins.buttonNewGame.available = false;
        CIViewPauseRoot.ins.labelHeader.text = DataManagerText.GetText("ui_pause", "root_button_new");
        
        // Unlike the mods page, this page shows the footer. Difficulty selections are reset on
        // every entry.
        CIViewPauseFooter.ins.TryEntry();
        DifficultyUtility.ResetDifficultySelections();

        RefreshButtons();

        // Clearing the mode hides the context panel.
        startModeSelected = StartMode.None;
        OnStartModeChanged();
    }

    public override void TryExit(System.Action callbackOnComplete = null)
    {
        if (!entered) { return; }
        base.TryExit(callbackOnComplete);
        CIViewPauseRoot.ins.buttonNewGame.available = true;

        startModeSelected = StartMode.None;
        OnStartModeChanged();
    }

    protected override void UpdateActive()
    {
        base.UpdateActive();
        // Eases the context panel toward contextTargetPos every frame while the page is active.
        UtilityEasing.SmoothOverTime(hideableContext.transform, contextTargetPos, 0.1f, 1f);
    }

    private void OnRandomToggle()
    {
        DataShortcuts.overworld.createNewSeed = !DataShortcuts.overworld.createNewSeed;
        toggleRandom.UpdateToggle(DataShortcuts.overworld.createNewSeed);
        OnRandomChange(DataShortcuts.overworld.createNewSeed);
    }

    private void OnRandomChange(bool random)
    {
        holderRandom.gameObject.SetActive(random);
        holderFixed.gameObject.SetActive(!random);
    }

    /// <summary>
    /// Non-numeric text is ignored and leaves the seed unchanged. Values outside int range are
    /// clamped, so "3000000000" becomes 2147483647 and the cast can't wrap.
    /// </summary>
    private void OnSeedChange()
    {
        long seedValue;
        if (long.TryParse(inputSeed.value, out seedValue))
        {
            if (seedValue > int.MaxValue) { seedValue = int.MaxValue; }
            else if (seedValue < int.MinValue) { seedValue = int.MinValue; }
            int seed = (int)seedValue;

            DataShortcuts.overworld.seed = seed;
            labelSeed.text = DataShortcuts.overworld.seed.ToString();
        }
    }

    private void OnStartModeChanged()
    {
        float hue = 0f;

        // All three start buttons stay available in every mode.
        buttonStartTutorialFull.available = true;
        buttonStartQuick.available = true;
        buttonStartTutorialOverworld.available = true;

        if (startModeSelected == StartMode.FullCampaign)
        {
            contextTargetPos = buttonStartTutorialFull.transform.localPosition;
            hue = 0.555f;
        }
        else if (startModeSelected == StartMode.QuickStart)
        {
            contextTargetPos = buttonStartQuick.transform.localPosition;
            hue = 0.05f;
        }
        else if (startModeSelected == StartMode.SkipPrequel)
        {
            contextTargetPos = buttonStartTutorialOverworld.transform.localPosition;
            hue = 0f;
        }

        // While hidden, the panel jumps straight to the target, so it appears beside the new
        // button instead of sliding from the old one.
        if (!hideableContext.IsVisible())
        {
            hideableContext.transform.localPosition = contextTargetPos;
        }

        // With None, the target and hue keep their previous values and the panel is only hidden.
        bool newGameActive = startModeSelected != StartMode.None;
        if (newGameActive)
        {
            buttonContextDifficulty.OverrideHue(hue);
            buttonContextStart.OverrideHue(hue);
        }
        hideableContext.SetVisible(newGameActive);
    }

    /// <summary>
    /// With no mode selected, only the difficulty selections are applied.
    /// </summary>
    public void OnStart()
    {
        DifficultyUtility.ApplyDifficultySelections();

        if (startModeSelected == StartMode.FullCampaign)
        {
            CIViewPauseLoad.ins.TryNewGameTutorialFull();
        }
        else if (startModeSelected == StartMode.QuickStart)
        {
            CIViewPauseLoad.ins.TryNewGameQuick();
        }
        else if (startModeSelected == StartMode.SkipPrequel)
        {
            CIViewPauseLoad.ins.TryNewGameTutorialOverworld();
        }
    }

    private void OnStartTutorialFull()
    {
        // Clicking the selected mode's button again clears the selection.
        startModeSelected = startModeSelected == StartMode.FullCampaign ? StartMode.None : StartMode.FullCampaign;
        OnStartModeChanged();
    }

    private void OnStartTutorialOverworld()
    {
        startModeSelected = startModeSelected == StartMode.SkipPrequel ? StartMode.None : StartMode.SkipPrequel;
        OnStartModeChanged();
    }

    private void OnStartQuick()
    {
        startModeSelected = startModeSelected == StartMode.QuickStart ? StartMode.None : StartMode.QuickStart;
        OnStartModeChanged();
    }

    private void RefreshButtons()
    {
        bool forceFirstRun = false;
        // The debug flag forces the first-run layout.
        if (DataShortcuts.debug.forceFirstTimeBoot)
        {
            forceFirstRun = true;
        }

        if (!forceFirstRun)
        {
            // With no saves and no first_time_boot_complete PlayerPrefs key, this counts as a
            // first run; existing saves alone rule a first run out.
            var dict = DataManagerSave.GetSaveHeaders(false);
            if (dict == null || dict.Count == 0)
            {
                if (!PlayerPrefs.HasKey("first_time_boot_complete"))
                {
                    forceFirstRun = true;
                }
            }
        }

        bool developerModeActive = DataShortcuts.debug.developerMode;
        bool demoActive = SettingUtility.demoMode;

        if (buttonStartTutorialOverworld != null)
        {
            // Skip-prequel needs developer mode, no demo and no first run. Quick start needs only
            // the last two, and the full tutorial button is never hidden here.
            bool skipPrequelActive = !demoActive && developerModeActive && !forceFirstRun;
            buttonStartTutorialOverworld.gameObject.SetActive(skipPrequelActive);
        }

        if (buttonStartQuick != null)
        {
            bool quickStartActive = !demoActive && !forceFirstRun;
            buttonStartQuick.gameObject.SetActive(quickStartActive);
        }
    }

    /// <summary>
    /// Ignores its argument and recomputes from DataShortcuts.debug.developerMode.
    /// </summary>
    public void RefreshDeveloperMode(bool active)
    {
        RefreshButtons();
    }

    public enum StartMode
    {
        None,
        FullCampaign,
        QuickStart,
        SkipPrequel
    }
}
