/*
 * Runs one screen in two modes, the title menu and the in-game pause menu, and opens the second
 * itself when the player presses cancel in a gameplay input context. Entering pause stops the
 * overworld or combat clock and hides the gameplay UI. Leaving resumes the clock and restores the
 * UI. The mainMode flag is set before each entry or exit and chooses these branches along with the
 * button set, background and fade behaviour. Child pages report opening through OnSubviewChange.
 * Closing goes through OnBack or OnViewClick and ends in OnSubviewClosed, which switches the logo,
 * back button, tooltips and idle fade between the two states.
 */
using System;
using System.Collections.Generic;
using System.Text;

using UnityEngine;

using PhantomBrigade;
using PhantomBrigade.Data;
using PhantomBrigade.Mods;
using PhantomBrigade.Overworld;
using UnityEngine.Serialization;

public class CIViewPauseRoot : CIView, IViewScaled, IViewLocalized
{
    /// <summary>
    /// Static gate checked in UpdateInactive; while false, cancel input never opens the pause menu.
    /// </summary>
    public static bool available = true;

    /// <summary>
    /// Single instance assigned in Awake; child pages and other views reach the root through it.
    /// </summary>
    public static CIViewPauseRoot ins;
    
    public Color colorRootMain;
    public Color colorRootPause;

    public UIHideable hideableInput;

    public UILabel labelInputHeader;
    public UILabel labelInputControlNames;
    public UILabel labelInputControlValues;
    public UILabel labelInputOverview;
    public UISprite spriteInputBackground;
    
    public Transform holderHeader;
    public UILabel labelHeader;

    public CIButton buttonBack;

    public Transform holderButtons;
    public CIButton buttonNewGame;
    public CIButton buttonLoad;
    public CIButton buttonSave;
    public CIButton buttonOptions;
    public CIButton buttonCredits;
    public CIButton buttonMods;
    public CIButton buttonExitToMenu;
    public CIButton buttonExitToDesktop;
    public CIButton buttonDifficulty;

    public UISprite spriteBackgroundPause;
    public UITexture textureBackgroundMain;
    [FormerlySerializedAs("textureBackgroundMainExperimental")] 
    public UITexture textureBackgroundMainDebug;
    
    public UIHideable hideableLogo;
    public UIPanel panelLogoRoot;
    public UITexture widgetLogoMain;
    public UITexture widgetLogoOverlay;
    public UITexture widgetLogoStatic;

    /// <summary>
    /// Buttons are grouped for the two modes. buttonsAll is hidden wholesale on each entry, then
    /// either buttonsMain or buttonsPause is shown again.
    /// </summary>
    public List<UISprite> spritesColored;
    public List<CIButton> buttonsAll;
    public List<CIButton> buttonsPause;
    public List<CIButton> buttonsMain;
    /// <summary>
    /// Widgets faded and slid in one after another by the main menu reveal tween, in list order.
    /// </summary>
    public List<UIWidget> widgetsMain;

    /// <summary>
    /// Vertical step in UI units between stacked buttons; with 72 the first button sits at -72, the
    /// second at -144, and so on.
    /// </summary>
    public int buttonSpacing = 72;
    /// <summary>
    /// Timing values below are in seconds and are measured with unscaled time, so they still
    /// advance while gameplay time is stopped.
    /// </summary>
    public float mainMenuSecondsUntilFade = 5f;
    public float mainMenuFadeInTime = 0.25f;
    public float mainMenuFadeOutTime = 2f;
    public float mainMenuLogoFadeInTime = 3f;
    public float mainMenuFirstFadeInTime = 2f;
    public float mainMenuButtonFadeInTime = 1f;
    public float mainMenuButtonFadeDelay = 0.2f;
    public float mainMenuButtonAnimationOffset = -20f;

    public bool mainMode = false;
    public bool mainMenuVideo = false;
    public bool firstEntry = true;
    public bool fadeUsed = false;
    
    /// <summary>
    /// Input context pushed while this view is entered; cancel is read from it in UpdateActive.
    /// </summary>
    static string inputContext = "SharedPause";
    /// <summary>
    /// Gameplay context polled for cancel while the view is closed, chosen anew every frame from
    /// the current game state.
    /// </summary>
    [NonSerialized] static string inputContextToCheck = string.Empty;

    private bool subviewOpen = false;
    private bool inputHintAvailable = false;
    /// <summary>
    /// Seconds of idle input counted by UpdateUIFade; reset by any input and by RefreshFadeAllowed.
    /// </summary>
    private float fadeTimer = 0f;
    /// <summary>
    /// fadeAllowedInternally holds this view's own wish, true in main mode with no subview open;
    /// fadeAllowed also requires that no blocking overlay view is open.
    /// </summary>
    private bool fadeAllowedInternally = false;
    private bool fadeAllowed = false;

    private Coroutine splashCoroutine;
    private StringBuilder sb = new StringBuilder();
    private Coroutine coroutineDelayMainMenuAudio = null;
    private ShotController shotController;
    
    /// <summary>
    /// State of the main menu reveal: tweenTime accumulates while tweeningMainMenuButtons is true.
    /// </summary>
    private bool tweeningMainMenuButtons;
    private List<UIWidget> tweeningWidgets;
    private float tweenTime;

    static bool IsSafe() => ins != null && Application.isPlaying;

    protected override void Awake()
    {
        base.Awake();
        ins = this;
    }

    protected override void Start()
    {
        base.Start();

        // Each page button toggles its page through OnViewClick; the two exit buttons only open a
        // confirmation dialog.
        buttonBack.callbackOnClick = new UICallback(OnBack);
        buttonNewGame.callbackOnClick = new UICallback(() => OnViewClick(CIViewPauseNew.ins));
        buttonLoad.callbackOnClick = new UICallback(() => OnViewClick(CIViewPauseLoad.ins));
        buttonSave.callbackOnClick = new UICallback(() => OnViewClick(CIViewPauseSave.ins));
        buttonOptions.callbackOnClick = new UICallback(() => OnViewClick(CIViewPauseOptions.ins));
        buttonMods.callbackOnClick = new UICallback(() => OnViewClick(CIViewPauseMods.ins));
        buttonCredits.callbackOnClick = new UICallback(() => OnViewClick(CIViewCredits.ins));
        buttonDifficulty.callbackOnClick = new UICallback(() => OnViewClick(CIViewPauseDifficulty.ins));
        buttonExitToMenu.callbackOnClick = new UICallback(ExitToMenu);
        buttonExitToDesktop.callbackOnClick = new UICallback(ExitToDesktop);
        
        // Pages OnBack scans for an open child. Credits is toggled by its button but is not listed
        // here, so OnBack does not close it.
        subordinates = new List<CIView>
        {
            CIViewPauseNew.ins,
            CIViewPauseLoad.ins,
            CIViewPauseSave.ins,
            CIViewPauseOptions.ins,
            CIViewPauseMods.ins,
            CIViewPauseDifficulty.ins
        };

        // Main menu scene controller used for background playback, fade target and music sync.
        shotController = MainMenuSceneHelper.ins.shotController;

        RefreshLocalization();
    }

    /// <summary>
    /// Toggles a page: a second click on an open page closes it and restores the root state;
    /// otherwise the page opens and reports back through OnSubviewChange.
    /// </summary>
    private void OnViewClick(CIView view)
    {
        if ( view == null )
            return;

        if ( view.IsEntered() )
        {
            view.TryExit();
            OnSubviewClosed();
        }
        else
        {
            view.TryEntry();
        }
    }

    /// <summary>
    /// Pause mode freezes the running simulation; main mode skips this because the caller sets
    /// mainMode before calling.
    /// </summary>
    public override void TryEntry()
    {
        if (entered)
            return;

        base.TryEntry();

        if (!mainMode)
        {
            if (IDUtility.IsGameState("overworld"))
            {
                OverworldContext overworld = Contexts.sharedInstance.overworld;
                // A missing time scale component counts as 0, so only a running overworld has its
                // speed backed up and forced to zero.
                float overworldTimeScale = overworld.hasSimulationTimeScale ? overworld.simulationTimeScale.f : 0f;
                if (overworldTimeScale > 0f)
                {
                    overworld.ReplaceSimulationTimeScaleBackUp(overworldTimeScale);
                    CIViewOverworldRoot.ForceTimeScale(0f);
                }
                else if (overworld.hasSimulationTimeScaleBackUp)
                {
                    // Simulation already stopped: a leftover backup is dropped rather than kept
                    // from an earlier pause.
                    overworld.RemoveSimulationTimeScaleBackUp();
                }
            }
            else if (IDUtility.IsGameState("combat") && Contexts.sharedInstance.combat.Simulating)
            {
                CIViewCombatTimeControl.ins.SetTimeScaleTarget(0f, false);
            }
        }

        GameCameraSystem.RecheckInputState();
        CIViewInternalBuildInfo.ins.RefreshPosition();
        // Pushing the pause context here is paired with ExitInputContext in TryExit, so cancel is
        // read from it in UpdateActive and not from the gameplay context below.
        InputHelper.EnterInputContext(inputContext);
        CIViewLoader.SetGameplayUIVisible(false);

        RefreshInputInfo();
    }

    /// <summary>
    /// Undoes TryEntry. In pause mode it shifts saved timestamps by the paused span recorded in
    /// TryEntryAsPause and brings the clock back. In main mode it stops the scene controller. Both
    /// modes then pop the input context, close the footer and overlay views and fade the gameplay
    /// UI back in.
    /// </summary>
    public override void TryExit(Action callbackOnComplete = null)
    {
        if (!entered)
            return;
        
        base.TryExit(callbackOnComplete);

        if (!mainMode)
        {
            DataHelperLoading.ShiftTimeStampsAfterPause();
            AudioUtility.CreateAudioEvent("ui_general_pause_close");
            if (IDUtility.IsGameState("overworld"))
            {
                CIViewOverworldRoot.ins.RestoreTimeScale(true);
            }
            else if (IDUtility.IsGameState("combat") && Contexts.sharedInstance.combat.Simulating)
            {
                // Combat is resumed at normal speed, not at whatever target was set before
                // pausing.
                CIViewCombatTimeControl.ins.SetTimeScaleTarget(1f, true);
            }
        }

        if (mainMode)
        {
            shotController.OnExit();
        }

        GameCameraSystem.RecheckInputState();
        CIViewInternalBuildInfo.ins.RefreshPosition();
        InputHelper.ExitInputContext(inputContext);
        CIViewRoadmapV2.ins.TryExit();
        CIViewPauseFooter.ins.TryExit();
        CIViewReporter.ins.TryExit();
        CIViewLoader.SetGameplayUIVisible(true);
        CIViewLoader.AnimateUIFade(1f);
    }

    /// <summary>
    /// Back and cancel go through here. The first entered page in subordinates order is closed;
    /// with none open, only pause mode closes the whole menu, since the title menu has nothing
    /// behind it.
    /// </summary>
    private void OnBack()
    {
        CIView openSubview = null;

        foreach (var subview in subordinates)
        {
            if (subview.IsEntered())
            {
                openSubview = subview;
                break;
            }
        }

        if (openSubview != null)
        {
            // While options waits for a key to bind, back is ignored so the cancel key itself can
            // be captured.
            if (openSubview == CIViewPauseOptions.ins && CIViewPauseOptions.ins.mapInputExpected)
            {
                return;
            }
            
            openSubview.TryExit();
            OnSubviewClosed();
        }
        else
        {
            if (!mainMode)
            {
                TryExit();
            }
        }
    }

    /// <summary>
    /// Runs every frame while entered: main menu idle fade, reveal tween, then cancel handling.
    /// </summary>
    protected override void UpdateActive()
    {
        if (mainMode)
        {
            UpdateUIFade();
        }
        
        if (tweeningMainMenuButtons)
        {
            UpdateMainMenuButtonTweens();
        }

        if (InputHelper.CheckAndConsumeAction(InputAction.Cancel, inputContext))
        {
            OnBack();
        }
    }

    /// <summary>
    /// Runs while closed and watches for cancel in the current gameplay context. Any other state
    /// leaves the context null, so nothing opens.
    /// </summary>
    protected override void UpdateInactive()
    {
        if (CIViewBackgroundLoading.ins.IsEntered())
            return;

        if (available)
        {
            if (!mainMode)
            {
                inputContextToCheck = null;
                
                if (IDUtility.IsGameState("combat"))
                {
                    // Context is set before the blocking checks, but a cutscene, scenario intro,
                    // tutorial or comms returns before cancel is read.
                    inputContextToCheck = "CombatMain";

                    var g = Contexts.sharedInstance.game;
                    var c = Contexts.sharedInstance.combat;
                    if (g.isCutsceneInProgress || c.isScenarioIntroInProgress)
                        return;

                    if (CIViewTutorial.ins.IsEntered() || CIViewCombatComms.AreCommsActive())
                        return;
                }

                if (IDUtility.IsGameState("overworld"))
                {
                    // Overworld priority: an open event wins over the inventory, which wins over
                    // the main map context.
                    if (InputHelper.IsInputAvailableInContext("OverworldEvent"))
                    {
                        inputContextToCheck = "OverworldEvent";
                    }
                    else if (InputHelper.IsInputAvailableInContext("OverworldInventory"))
                    {
                        inputContextToCheck = "OverworldInventory";
                    }
                    else
                    {
                        inputContextToCheck = "OverworldMain";
                    }
                    
                    // A simulation lock countdown blocks opening the menu.
                    if (Contexts.sharedInstance.overworld.hasSimulationLockCountdown)
                        return;
                }

                if (IDUtility.IsGameState("basecrawler"))
                {
                    inputContextToCheck = "BaseMain";
                }

                // Cancel is consumed before the combat loading check, so a press during loading is
                // swallowed without opening the menu.
                if (!string.IsNullOrEmpty(inputContextToCheck) && InputHelper.CheckAndConsumeAction(InputAction.Cancel, inputContextToCheck))
                {
                    if (Contexts.sharedInstance.persistent.isCombatLoading)
                        return;

                    AudioUtility.CreateAudioEvent("ui_general_pause_open");
                    TryEntryAsPause();
                }
            }
        }
    }

    /// <summary>
    /// Main menu idle fade. Any button or axis activity resets the timer and fades the UI back in
    /// over mainMenuFadeInTime. Example with the defaults: after more than 5 idle seconds the UI
    /// fades out over 2 seconds. The timer keeps counting afterwards, but the fade-out call only
    /// runs while the UI is not already faded.
    /// </summary>
    public void UpdateUIFade()
    {
        if (!fadeAllowed || !fadeUsed)
            return;

        bool fadedLast = CIViewLoader.IsUIFadedLast();
        bool leftDown = player.GetAnyButton();
        bool mouseMove = player.GetAxisRawTimeActive(InputAction.MouseHorizontal) > 0f
                      || player.GetAxisRawTimeActive(InputAction.MouseVertical) > 0f
                      || player.GetAxisRawTimeActive(InputAction.MoveHorizontal) > 0f
                      || player.GetAxisRawTimeActive(InputAction.MoveVertical) > 0f
                      || player.GetAxisRawTimeActive(InputAction.CameraHorizontal) > 0f 
                      || player.GetAxisRawTimeActive(InputAction.CameraVertical) > 0f;
        bool input = leftDown || mouseMove;

        if (input)
        {
            fadeTimer = 0f;

            if (fadedLast)
            {
                CIViewLoader.SetUIFaded(false, mainMenuFadeInTime);
            }
        }
        else
        {
            if (fadeTimer > mainMenuSecondsUntilFade && !fadedLast)
            {
                CIViewLoader.SetUIFaded(true, mainMenuFadeOutTime);
                return;
            }

            fadeTimer += Time.unscaledDeltaTime;
        }
    }

    /// <summary>
    /// Staggered reveal: widget i starts mainMenuButtonFadeDelay * i seconds late. Its alpha rises
    /// linearly, and it slides from the offset to x = 0 with an ease-out curve. Example with the
    /// defaults at tweenTime 0.5: widget 0 has progress 0.5, so ease 1-(0.5)^2 = 0.75 and x = -5;
    /// widget 1 has progress 0.3.
    /// </summary>
    private void UpdateMainMenuButtonTweens()
    {
        tweenTime += Time.unscaledDeltaTime;

        float buttonDelay = 0f;

        for (int i = 0; i < widgetsMain.Count; i++)
        {
            UIWidget widget = widgetsMain[i];
            
            float tweenProgress = Mathf.Clamp01((tweenTime - buttonDelay) / mainMenuButtonFadeInTime);
            widget.alpha = tweenProgress;
            widget.transform.localPosition = new Vector3(Mathf.Lerp(mainMenuButtonAnimationOffset, 0f, 1f - Mathf.Pow(1f - tweenProgress, 2f)), widget.transform.localPosition.y);
            
            buttonDelay += mainMenuButtonFadeDelay;
        }

        // Logo panel and overall UI fade run on their own durations from the same clock.
        panelLogoRoot.alpha = Mathf.Clamp01(tweenTime / mainMenuLogoFadeInTime);
        CIViewLoader.AnimateUIFade(Mathf.Clamp01(tweenTime / mainMenuFirstFadeInTime));

        // After the loop, buttonDelay equals count times the delay. For example, 3 widgets at 0.2
        // give 0.6 * 3 + max(1, 3, 2) = 4.8 seconds before the tween stops.
        if (tweenTime > buttonDelay * widgetsMain.Count + Mathf.Max(mainMenuButtonFadeInTime, mainMenuLogoFadeInTime, mainMenuFirstFadeInTime))
        {
            tweeningMainMenuButtons = false;
        }
    }

    /// <summary>
    /// Sets the start values the tween raises from, so revealed widgets don't flash at full opacity
    /// on the first frame.
    /// </summary>
    private void ResetMainMenuButtonTweens()
    {
        foreach (var widget in widgetsMain)
        {
            widget.alpha = 0f;
        }

        panelLogoRoot.alpha = 0f;
        CIViewLoader.AnimateUIFade(0f);
    }

    private void SetFadingAllowedInternally(bool fadeAllowedInternally)
    {
        this.fadeAllowedInternally = fadeAllowedInternally;
        RefreshFadeAllowed();
    }

    /// <summary>
    /// Fading is allowed only when this view wants it and none of the reporter, confirmation,
    /// roadmap or boot views is open. Any change restarts the idle timer, and a faded UI is brought
    /// back at once when fading becomes disallowed.
    /// </summary>
    public void RefreshFadeAllowed()
    {
        bool noSubview = !CIViewReporter.ins.IsEntered() && 
                         !CIViewDialogConfirmation.ins.IsEntered() && 
                         !CIViewRoadmapV2.ins.IsEntered() && 
                         !CIViewPauseBoot.ins.IsEntered();
        
        fadeAllowed = fadeAllowedInternally && noSubview;
        fadeTimer = 0f;

        if (!fadeAllowed && CIViewLoader.IsUIFadedLast())
        {
            CIViewLoader.SetUIFaded(false, mainMenuFadeInTime);
        }
    }

    public void CancelDelayedMenuAudio()
    {
        if (coroutineDelayMainMenuAudio != null)
        {
            Co.StopAndClear(ref coroutineDelayMainMenuAudio);
        }
    }

    /// <summary>
    /// Restarts the 2 second delay, so repeated calls start the menu audio only once, from the last
    /// call.
    /// </summary>
    public void ScheduleDelayedMenuAudio()
    {
        if (coroutineDelayMainMenuAudio != null)
        {
            Co.StopAndClear(ref coroutineDelayMainMenuAudio);
        }

        coroutineDelayMainMenuAudio = Co.Delay(2f, StartMenuAudio);
    }

    public void StartMenuAudio()
    {
        // Handle is cleared first so CancelDelayedMenuAudio has nothing left to stop after the
        // audio starts.
        coroutineDelayMainMenuAudio = null;
        AudioUtility.CreateAudioEvent("ambience_title");
        // Posts the scene's sync event with a music user cue callback, so the shot controller
        // receives music cues.
        shotController.AudioSyncEvent.Post(shotController.gameObject, (uint)(AkCallbackType.AK_MusicSyncUserCue), shotController.AudioSyncCallback);
    }

    public void TryEntryAsMain(bool firstEntry = true)
    {
        // mainMode is set before TryEntry so entry skips pausing the simulation.
        mainMode = true;
        TryEntry();

        foreach (var view in buttonsAll)
        {
            view.gameObject.SetActive(false);
            // Hover state is forced instantly so hidden buttons show again without an animation
            // from their previous state.
            var hoverable = view.GetComponent<CIHoverable>();
            if (hoverable != null) 
                hoverable.ForceValueInstantly(true);
        }

        RefreshPauseState();
        RefreshBackground();

        // Save and load flags are set again because RefreshPauseState may have hidden the load
        // widget during a campaign.
        buttonSave.available = true;
        buttonLoad.available = true;
        buttonLoad.elements[0].widget.gameObject.SetActive(true);

        // mods can be added/removed after preload at main menu, so mod availability needs to be 
        //   checked again when loading is started
        ModManager.AreModsAvailable();

        int buttonCounter = 0;

        for (int i = 0; i < buttonsMain.Count; i++)
        {
            var button = buttonsMain[i];
            
            button.gameObject.SetActive(true);
            button.available = true;
            
            // Buttons stack downward from 0 by buttonSpacing in buttonsMain order.
            buttonCounter -= buttonSpacing;
            
            button.transform.SetPositionLocalY(buttonCounter);
        }

        OnSubviewClosed();

        // The reveal tween plays only when requested; afterwards the firstEntry field is cleared.
        if (firstEntry)
        {
            AnimateButtonReveal(true);
            this.firstEntry = false;
        }

        shotController.SetPlaying(true);
    }
    
    /// <summary>
    /// Opens the in-game menu. Replay playback is stopped first. The call returns without opening
    /// while a tutorial or comms is active.
    /// </summary>
    public void TryEntryAsPause()
    {
        if (IDUtility.IsGameState("combat") && CombatReplayHelper.IsReplayActive())
        {
            CombatReplayHelper.SetReplayActive(false);
        }

        if (CIViewTutorial.ins.IsEntered() || CIViewCombatComms.AreCommsActive())
            return;
        
        mainMode = false;
        TryEntry();

        foreach (var view in buttonsAll)
        {
            view.gameObject.SetActive(false);
            var hoverable = view.GetComponent<CIHoverable>();
            if (hoverable != null) 
                hoverable.ForceValueInstantly(true);
        }

        RefreshPauseState();
        RefreshBackground();

        // Each pause button is placed at x = 0, stacked downward by buttonSpacing in buttonsPause
        // order.
        int buttonCounter = 0;
        int pauseButtonCounter = 0;

        for (int i = 0; i < buttonsPause.Count; i++)
        {
            var button = buttonsPause[i];
            button.gameObject.SetActive(true);
            button.available = true;
            
            pauseButtonCounter -= buttonSpacing;
            button.transform.localPosition = new Vector3(0f, pauseButtonCounter);
            
            buttonCounter += 1;
        }
        
        OnSubviewClosed();
        AnimateButtonReveal();
        // Pause start time, used by ShiftTimeStampsAfterPause in TryExit.
        DataHelperLoading.RecordTimeAtPause();
    }
    
    public void SetBackgroundActive(bool active)
    {
        // Inactive means near zero alpha, not zero.
        spriteBackgroundPause.alpha = active ? 1f : 0.01f;
    }

    /// <summary>
    /// Only while entered. Save, load and exit-to-menu show their first element only in overworld,
    /// base or combat, and only with no combat simulation, cutscene, scenario intro or overworld
    /// lock countdown running.
    /// </summary>
    public void RefreshPauseState()
    {
        if (!IsEntered()) return;
        
        string state = Contexts.sharedInstance.game.gameControllerStateCurrent.s;
        bool isOverworld = state == "overworld";
        bool isBaseCrawler = state == "basecrawler";
        bool isCombat = state == "combat";
        bool isSimulating = Contexts.sharedInstance.combat.Simulating;
        bool isScenarioPlaybackActive = Contexts.sharedInstance.game.isCutsceneInProgress ||
                                        Contexts.sharedInstance.combat.isScenarioIntroInProgress;
        bool isOverworldSimulationLockedByCountdown = Contexts.sharedInstance.overworld.hasSimulationLockCountdown;
        
        // Saving & Exiting
        bool safeToSaveAndExit = (isBaseCrawler || isOverworld || isCombat) && !isSimulating && 
                                 !isScenarioPlaybackActive && !isOverworldSimulationLockedByCountdown;
        buttonSave.elements[0].widget.gameObject.SetActive(safeToSaveAndExit);
        buttonLoad.elements[0].widget.gameObject.SetActive(safeToSaveAndExit);
        buttonExitToMenu.elements[0].widget.gameObject.SetActive(safeToSaveAndExit);
    }

    /// <summary>
    /// Main menu uses the frame-driven tween. Pause mode pops each active button in buttonsAll
    /// order, 0.1 seconds apart; four active buttons get delays 0, 0.1, 0.2 and 0.3.
    /// </summary>
    private void AnimateButtonReveal(bool mainMenu = false)
    {
        if (mainMenu)
        {
            ResetMainMenuButtonTweens();
            tweeningMainMenuButtons = true;
        }
        else
        {
            var delay = 0f;

            foreach (var view in buttonsAll)
            {
                if (view.gameObject.activeSelf)
                {
                    CIViewSharedPopups.AddPopupOnWidget(view.widget, Vector3.zero, delay);
                    delay += 0.1f;
                }
            }
        }
    }

    /// <summary>
    /// Called by pages as they open: hides the input hint and logo, shows the header and back
    /// button, dims the scene, stops idle fading, and turns on hover override and tooltips for
    /// visible buttons.
    /// </summary>
    public void OnSubviewChange()
    {
        subviewOpen = true;
        RefreshInputInfo();
        hideableLogo.SetVisible(false);
        labelHeader.gameObject.SetActive(true);
        buttonBack.gameObject.SetActive(true);
        shotController.SetFadeTarget(0.1f);
        SetFadingAllowedInternally(false);

        foreach (var button in buttonsAll)
        {
            if (button.gameObject.activeSelf)
            {
                CIHoverable hoverable = button.GetComponent<CIHoverable>();
                if (hoverable != null)
                {
                    hoverable.statusOverrideValue = true;
                    button.tooltipUsed = true;
                }
            }
        }
    }
    
    /// <summary>
    /// Reverse of OnSubviewChange: shows the footer and logo and hides the header. The back button
    /// and idle fading switch on by mode, back in pause mode and fading in main mode.
    /// </summary>
    public void OnSubviewClosed()
    {
        subviewOpen = false;
        RefreshInputInfo();
        CIViewPauseFooter.ins.TryEntry();
        hideableLogo.SetVisible(true);
        labelHeader.gameObject.SetActive(false);
        buttonBack.gameObject.SetActive(!mainMode);
        CIHelperTooltip.OnTooltipHoverEndUnchecked();
        shotController.SetFadeTarget(0f);
        SetFadingAllowedInternally(mainMode);

        foreach (var button in buttonsAll)
        {
            if (button.gameObject.activeSelf)
            {
                CIHoverable hoverable = button.GetComponent<CIHoverable>();
                if (hoverable != null)
                {
                    hoverable.statusOverrideValue = false;
                    button.tooltipUsed = false;
                }
            }
        }
    }

    /// <summary>
    /// Only asks for confirmation; the work happens in ExitToMenuConfirm.
    /// </summary>
    public void ExitToMenu()
    {
        if (!IsEntered())
            return;

        CIViewDialogConfirmation.ins.Open(
                DataManagerText.GetText("ui_pause", "dialog_exit_header"), 
                DataManagerText.GetText("ui_pause", "dialog_exit_text_menu"), 
                ExitToMenuConfirm, null, null, null, 0f, true, true);
    }

    public void ExitToMenuConfirm()
    {
        // mainMode is set before TryExit, so exit skips time restoring and the close sound and
        // stops the scene controller instead.
        mainMode = true;
        TryExit();
        CIViewBackgroundLoading.ins.TryEntry();
        CIViewBackgroundLoading.ins.SetProgressText(DataManagerText.GetText("ui_pause", "loading_to_menu"));
        GameEventUtility.OnEventGeneral(GameEventGeneral.CampaignExit);
        AnalyticsWrapper.CampaignExit("to-menu", IDUtility.gameState);
        OverworldUtility.OnCampaignShutdownRequested();
        ScheduleDelayedMenuAudio();
    }

    public void ExitToDesktop()
    {
        if (!IsEntered())
            return;

        CIViewDialogConfirmation.ins.Open(
                DataManagerText.GetText("ui_pause", "dialog_exit_header"), 
                DataManagerText.GetText("ui_pause", "dialog_exit_text_desktop"), 
                ExitToDesktopConfirm, null, null, null, 0f, true, true);
    }
    
    /// <summary>
    /// Autosaves when saving is possible. Outside the main menu it flags campaign teardown and
    /// requests the main menu state. It quits half a second later.
    /// </summary>
    private void ExitToDesktopConfirm()
    {
        if (DataManagerSave.CanSave())
        {
            Debug.Log("Auto saving on Application Exit");
            string saveTag = "game_exit";
            DataManagerSave.DoSave("autosave_" + saveTag, DataManagerSave.SaveLocation.Normal, "save_name_" + saveTag);
        }
        else
        {
            Debug.LogWarning("Could not save on Exit of game");
        }
        
        if (!IDUtility.IsGameState("mainmenu"))
        {
            GameEventUtility.OnEventGeneral(GameEventGeneral.CampaignExit);
            AnalyticsWrapper.CampaignExit("to-desktop", IDUtility.gameState);
            Contexts.sharedInstance.game.isTeardownOfCampaignRequested = true;
            Contexts.sharedInstance.game.ReplaceGameControllerStatePopRequest("mainmenu");
        }
        
        Co.Delay(0.5f, () => Application.Quit());
    }

    /// <summary>
    /// Logo is square at 0.474 of UI height and placed at x = width - size. For example, 1920x1080
    /// gives round(511.92) = 512, placed at x = 1408.
    /// </summary>
    public void RefreshScaling(UIRoot root)
    {
        Vector2Int size = UIHelper.GetUIResolution(root);
        int logoSize = Mathf.RoundToInt(size.y * 0.474f);
        hideableLogo.transform.localPosition = new Vector3(size.x - logoSize, 0f, 0f);
        widgetLogoMain.SetDimensions(logoSize, logoSize);
        widgetLogoOverlay.SetDimensions(logoSize, logoSize);
        widgetLogoStatic.SetDimensions(logoSize, logoSize);
    }

    public void RefreshLocalization()
    {
        buttonNewGame.tooltipHeader        = DataManagerText.GetText("ui_pause", "root_button_new");
        buttonLoad.tooltipHeader           = DataManagerText.GetText("ui_pause", "root_button_load");
        buttonSave.tooltipHeader           = DataManagerText.GetText("ui_pause", "root_button_save");
        buttonOptions.tooltipHeader        = DataManagerText.GetText("ui_pause", "root_button_options");
        buttonMods.tooltipHeader           = DataManagerText.GetText("ui_pause", "root_button_mods");
        buttonCredits.tooltipHeader        = DataManagerText.GetText("ui_pause", "root_button_credits");
        buttonExitToMenu.tooltipHeader     = DataManagerText.GetText("ui_pause", "root_button_quit_to_menu");
        buttonExitToDesktop.tooltipHeader  = DataManagerText.GetText("ui_pause", "root_button_quit_to_desktop");
        buttonDifficulty.tooltipHeader     = DataManagerText.GetText("ui_pause", "root_button_difficulty");
    }
    
    /// <summary>
    /// Video background only in main mode with video enabled; otherwise main mode shows the static
    /// texture, or its debug variant in debug builds. The pause sprite shows only in pause mode.
    /// </summary>
    public void RefreshBackground()
    {
        MainMenuSceneHelper.SetActive(mainMode && mainMenuVideo);

        bool isDebug = Debug.isDebugBuild;

        bool showBackground = mainMode && !mainMenuVideo;
        textureBackgroundMain.gameObject.SetActive(showBackground && !isDebug);
        textureBackgroundMainDebug.gameObject.SetActive(showBackground && isDebug);
        
        spriteBackgroundPause.gameObject.SetActive(!mainMode);
        widgetLogoMain.gameObject.SetActive(mainMode && mainMenuVideo);
        widgetLogoStatic.gameObject.SetActive(mainMode && !mainMenuVideo && !isDebug);
    }

    /// <summary>
    /// Hint panel shows only with hint data loaded, in pause mode, and with no page open.
    /// </summary>
    public void RefreshInputInfo()
    {
        hideableInput.SetVisible(inputHintAvailable && !mainMode && !subviewOpen);
    }

    /// <summary>
    /// Loads hint text for a key and builds the control values list. Null actions and actions with
    /// an empty name are skipped. A newline is added before a flagged action only once something
    /// was already appended, so a flag on the first entry does nothing. Data whose actions are all
    /// skipped still counts as available, with an empty values list.
    /// </summary>
    public void RefreshInputText(string key)
    {
        var data = DataMultiLinker<DataContainerInputHint>.GetEntry(key);
        bool available = data != null && data.actions != null && data.actions.Count > 0;
        
        if (available)
        {
            labelInputHeader.text = data.textHeader;
            labelInputOverview.text = data.textOverview;
            labelInputControlNames.text = data.textList;
        
            sb.Clear();
            bool newlineUsed = false;

            foreach (var action in data.actions)
            {
                if (action == null) 
                    continue;

                if (string.IsNullOrEmpty(action.action))
                    continue;

                if (action.newline && newlineUsed)
                    sb.Append("\n");

                newlineUsed = true;

                string actionValue = SettingUtility.GetValueTextForInputAction(action.action);
                sb.Append(actionValue);
            }

            labelInputControlValues.text = sb.ToString();

            // Overview is placed 16 units below the names label, and the background grows to cover
            // down to the overview's bottom plus a 24 unit margin.
            labelInputOverview.transform.SetPositionLocalY(labelInputControlNames.transform.localPosition.y - labelInputControlNames.height - 16);
            spriteInputBackground.height = Mathf.RoundToInt(-labelInputOverview.transform.localPosition.y + labelInputOverview.height + 24);
        }
        
        inputHintAvailable = available;
        RefreshInputInfo();
    }
}
