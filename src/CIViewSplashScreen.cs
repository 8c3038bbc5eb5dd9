/*
 * Runs the startup splash sequence as a step counter that Continue advances. Step 0 plays the
 * intro video, step 1 fades the wwiseLogo in and out, step 2 shows the seizure warning with a
 * continue button and a shrinking timer bar, step 3 fades that warning out, and step 4 restores
 * post-processing and hands off to the main menu. Update animates each step from currentTime,
 * which Continue resets to zero, and it calls Continue when a step's time runs out or a skip
 * condition holds. ProceedToMain then chooses between the normal main menu and the first-time boot
 * flow from saved games and a player prefs flag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using PhantomBrigade;
using PhantomBrigade.Data;
using PhantomBrigade.Mods;
using PhantomBrigade.Game;
using Rewired;
using Pathfinding;
using Sirenix.OdinInspector;

public class CIViewSplashScreen : CIView
{
    public static CIViewSplashScreen ins;
    public List<UIWidget> widgetsScaledToEdges;

    public UITexture textureBackgroundShared;
    public UIPanel panelUtility;
    private int pageIndexCurrent;
    private float pageEntryTime;
    private bool audioStarted;
    private Coroutine startDelay;
    private static string inputContext = "SplashScreen";
    /// <summary>
    /// Full width of spriteTimer, cached in Start; case 2 of Update shrinks the bar relative to it,
    /// so it has to be read before any shrinking happens.
    /// </summary>
    private float spriteTimerWidth;

    // Animation
    public GameObject background;
    public UITexture backgroundFader;
    /// <summary>
    /// Steps 1 and 2 each subtract Time.deltaTime divided by this from backgroundFader.alpha, so
    /// one full unit of alpha is removed over this many seconds, spread across both steps.
    /// </summary>
    public float backgroundFadeInTime = 5f;

    public UITexture wwiseLogo;
    public float wwiseLogoFadeInTime = 1f;
    /// <summary>
    /// Total seconds of step 1; fade-in covers its start and fade-out its last wwiseLogoFadeOutTime
    /// seconds. With the defaults of 1 for all three, the logo fades in over the whole second and
    /// the fade-out branch is never reached.
    /// </summary>
    public float wwiseLogoTotalTime = 1f;
    public float wwiseLogoFadeOutTime = 1f;

    public UILabel seizureWarningHeader;
    public UILabel seizureWarningBody;
    public float seizureWarningFadeInTime = 1f;
    /// <summary>
    /// Seconds the seizure warning stays before advancing on its own, and also the span over which
    /// the timer bar empties.
    /// </summary>
    public float seizureWarningTotalTime = 30f;
    public float seizureWarningFadeOutTime = 1f;

    public CIButton buttonContinue;
    public UIWidget buttonContinueWidget;

    [Serializable]
    public class SplashPage
    {
        public UIHideable hideable;
        public bool timed;
        public float time;
        public float fadeInTime = 0.5f;
        public float fadeOutTime = 0.5f;
        public bool showContinueButton;
        public bool showSpriteTimer;
        public UILabelAnimator labelAnimator;
    }

    public UISprite spriteTimer;

    /// <summary>
    /// Current splash step, 0 while the video plays; only Continue increments it, and values above
    /// 4 match no case in either switch.
    /// </summary>
    private int step;
    /// <summary>
    /// Seconds spent in the current step, added at the end of Update and zeroed by Continue.
    /// </summary>
    private float currentTime;

    private static bool IsSafe()
    {
        return (ins != null && Application.isPlaying);
    }

    protected override void Awake()
    {
        base.Awake();
        ins = this;
    }

    protected override void Start()
    {
        base.Start();
        // The continue button advances one step like any other skip source.
        buttonContinue.callbackOnClick = new UICallback(() => Continue());
        spriteTimerWidth = spriteTimer.width;

        // Save headers are requested here with true; ProceedToMain queries them again with false
        // when deciding on the first-boot flow.
        DataManagerSave.GetSaveHeaders(true);
    }

    public override void TryEntry()
    {
        if (entered) { return; }

        // Every animated element starts hidden at alpha 0 so the fade-ins in Update ramp up from
        // nothing.
        wwiseLogo.gameObject.SetActive(false);
        wwiseLogo.alpha = 0f;

        seizureWarningHeader.gameObject.SetActive(false);
        seizureWarningHeader.alpha = 0f;
        seizureWarningBody.gameObject.SetActive(false);
        seizureWarningBody.alpha = 0f;

        buttonContinue.gameObject.SetActive(false);
        buttonContinueWidget.alpha = 0f;

        spriteTimer.gameObject.SetActive(false);
        spriteTimer.alpha = 0f;

        // base.TryEntry is not called until StartDelayed, so entered stays false for these three
        // frames and a repeated call gets here again; stopping the earlier delay keeps
        // StartDelayed from running twice.
        Co.Stop(startDelay);
        startDelay = Co.DelayFrames(3, StartDelayed);
    }

    void ProceedToMain()
    {
        // Leaves the splash view first, releasing its occluder and input context before the menu
        // is shown.
        TryExit();

        string key = "first_time_boot_complete";
        bool hasPrefsKey = PlayerPrefs.HasKey(key);
        bool isFirstBoot = false;

        // The debug override forces first boot and clears the flag. Otherwise: no saves and no
        // flag means first boot, no saves with the flag skips it, saves without the flag only
        // record the flag, and saves with the flag change nothing.
        if (DataShortcuts.debug.forceFirstTimeBoot)
        {
            Debug.LogWarning("Debug override used, triggering first time boot flow");
            isFirstBoot = true;

            if (hasPrefsKey)
            {
                Debug.LogWarning($"Resetting player prefs flag {key} indicating completion of first time boot");
                PlayerPrefs.DeleteKey(key);
            }
        }

        if (!isFirstBoot)
        {
            Dictionary<string, DataContainerSavedMetadata> savedGames = DataManagerSave.GetSaveHeaders(false);

            if (savedGames == null || savedGames.Count == 0)
            {
                if (!hasPrefsKey)
                {
                    Debug.LogWarning($"No user saves found and no player prefs flag {key} found, triggering first time boot flow");
                    isFirstBoot = true;
                }
                else
                {
                    Debug.LogWarning($"No user saves found, but player prefs flag {key} is present, skipping first time boot experience");
                }
            }
            else if (!hasPrefsKey)
            {
                Debug.LogWarning($"No player prefs flag {key} indicating completion of first time boot found, saving");
                PlayerPrefs.SetInt(key, 1);
            }
        }

        // The argument is the inverse of isFirstBoot; on first boot the root and footer are then
        // hidden and the boot view is entered instead.
        CIViewPauseRoot.ins.TryEntryAsMain(!isFirstBoot);

        if (isFirstBoot)
        {
            CIViewPauseRoot.ins.gameObject.SetActive(false);
            CIViewPauseFooter.ins.gameObject.SetActive(false);
            CIViewPauseBoot.ins.TryEntry();
        }
    }

    void StartDelayed()
    {
        base.TryEntry();

        pageIndexCurrent = -1;
        VideoHelper.SetOccluder(true);
        // Continue is the video's completion callback and moves step 0 to 1, which also drops the
        // occluder.
        VideoHelper.PlaySplashScreen(Continue);
        InputHelper.EnterInputContext(inputContext);
    }

    public override void TryExit(Action callbackOnComplete = null)
    {
        if (!entered) { return; }

        base.TryExit(callbackOnComplete);

        VideoHelper.SetOccluder(false);
        InputHelper.ExitInputContext(inputContext);
    }

    void Update()
    {
        // Any skip source calls Continue, which ends the current step at once; the switch below
        // then runs for the new step with currentTime already 0.
        bool skip = false;

        if (InputHelper.CheckAndConsumeAction(InputAction.Confirm)
            || InputHelper.CheckAndConsumeAction(InputAction.Cancel)
            || InputHelper.CheckAndConsumeAction(InputAction.WorldTimeToggle)
            || InputHelper.CheckAndConsumeAction(InputAction.MousePrimary))
        {
            skip = true;
        }

        if (ModManager.IsLoadingIssueDetected())
        {
            skip = true;
        }

        // With splash screens disabled in debug data, skip holds on every frame, so the sequence
        // advances one step per frame until it reaches the main menu.
        if (!DataShortcuts.debug.showSplashScreens)
        {
            skip = true;
        }

        if (skip)
        {
            Continue();
        }
        
        switch (step)
        {
            case 1:
                if (currentTime >= wwiseLogoTotalTime)
                {
                    Continue();
                    return;
                }

                // Example with total 3, fade-in 1 and fade-out 1: at 0.5 s alpha is 0.5, between 1
                // and 2 s it is 1, and at 2.5 s it is (3 - 2.5) / 1 = 0.5.
                if (currentTime < wwiseLogoFadeInTime)
                {
                    wwiseLogo.alpha = (currentTime) / wwiseLogoFadeInTime; 
                }
                else if (currentTime >= (wwiseLogoTotalTime - wwiseLogoFadeOutTime))
                {
                    wwiseLogo.alpha = ((wwiseLogoTotalTime - currentTime) / wwiseLogoFadeOutTime);
                }
                else
                {
                    wwiseLogo.alpha = 1f;
                }

                backgroundFader.alpha -= Time.deltaTime / backgroundFadeInTime; 


                break;
             
            case 2:

                if (currentTime >= seizureWarningTotalTime)
                {
                    Continue();
                    return;
                }

                if (currentTime < seizureWarningFadeInTime)
                {
                    seizureWarningHeader.alpha = (currentTime) / seizureWarningFadeInTime;
                    seizureWarningBody.alpha = (currentTime) / seizureWarningFadeInTime;
                    buttonContinueWidget.alpha = (currentTime) / seizureWarningFadeInTime;
                }
                else if (currentTime >= (seizureWarningTotalTime - seizureWarningFadeOutTime))
                {
                    seizureWarningHeader.alpha = ((seizureWarningTotalTime - currentTime) / seizureWarningFadeOutTime);
                    seizureWarningBody.alpha = ((seizureWarningTotalTime - currentTime) / seizureWarningFadeOutTime);
                    buttonContinueWidget.alpha = ((seizureWarningTotalTime - currentTime) / seizureWarningFadeOutTime);
                }
                else
                {
                    seizureWarningHeader.alpha = 1f;
                    seizureWarningBody.alpha = 1f;
                    buttonContinueWidget.alpha = 1f;
                }

                backgroundFader.alpha -= Time.deltaTime / backgroundFadeInTime;
                // fadeProgress runs from 0 to 1 over the warning. With a cached width of 200 and a
                // total of 30, at 6 s the bar is 160 wide with alpha 0.4, and from 15 s on its
                // alpha stays 1 while it keeps shrinking toward 0.
                float fadeProgress = Mathf.Clamp01(currentTime / (seizureWarningTotalTime));
                spriteTimer.width = (int) (spriteTimerWidth - (spriteTimerWidth * fadeProgress));
                spriteTimer.color = new Color(spriteTimer.color.r, spriteTimer.color.g, spriteTimer.color.b, Mathf.Clamp01(fadeProgress * 2f));
                break;

            case 3:
                // Step 3 lasts one second: the background fader gains about one unit of alpha per
                // second while the warning and button lose two, so they are gone after roughly
                // half a second.
                if (currentTime >= 1f)
                {
                    Continue();
                    return;
                }

                backgroundFader.alpha += Time.deltaTime;
                seizureWarningHeader.alpha -= Time.deltaTime * 2;
                seizureWarningBody.alpha -= Time.deltaTime * 2;
                buttonContinueWidget.alpha -= Time.deltaTime * 2;
                break;
                
        }

        // Time accumulates after the switch, so a step's first frame sees currentTime 0; cases
        // that call Continue return early and skip this line, leaving the new step at 0.
        currentTime += Time.deltaTime;
    }

    private void Continue()
    {
        // Menu audio starts on the first Continue of this instance, whatever triggers it.
        if(!audioStarted)
        {
            audioStarted = true;
            CIViewPauseRoot.ins.StartMenuAudio();
        }
        step++;
        currentTime = 0f;

        switch (step)
        {
            case 1:

                VideoHelper.SetOccluder(false);
                VideoHelper.Stop();

                MainMenuSceneHelper.SetActive(true);

                textureBackgroundShared.gameObject.SetActive(true);
                backgroundFader.gameObject.SetActive(true);

                wwiseLogo.gameObject.SetActive(true);
                break;
            case 2:
                AudioUtility.CreateAudioEvent("ui_title_option_toggle");
                wwiseLogo.gameObject.SetActive(false);
    
                seizureWarningHeader.gameObject.SetActive(true);
                seizureWarningBody.gameObject.SetActive(true);

                buttonContinue.gameObject.SetActive(true);
                spriteTimer.gameObject.SetActive(true);
                break;
            // Step 3 only hides the timer bar; the warning text and button are faded out by
            // Update.
            case 3:
                spriteTimer.gameObject.SetActive(false);
                break;
            case 4:

                background.SetActive(false);
                seizureWarningHeader.gameObject.SetActive(false);
                seizureWarningBody.gameObject.SetActive(false);
                buttonContinue.gameObject.SetActive(false);
                spriteTimer.gameObject.SetActive(false);
                // Each target is set to 1 and then to 0 with the extra false argument, and the
                // normal post-processing volume is enabled before the handoff to the main menu.
                PostprocessingHelper.SetFadeTarget(1.0f);
                PostprocessingHelper.SetBlackoutTarget(1.0f);
                PostprocessingHelper.SetFadeTarget(0.0f, false);
                PostprocessingHelper.SetBlackoutTarget(0.0f, false);
                PostprocessingHelper.ins.SetNormalVolumeActive(true);
                ProceedToMain();
                break;
        }
    }
}
