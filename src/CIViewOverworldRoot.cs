/*
 * Drives the overworld HUD: simulation speed buttons and hotkeys, the day/time/weather subtitle,
 * the current province header with its status and escalation, and the row of resource counters.
 * The simulation and selection systems push changes in through the public On* callbacks. Those
 * callbacks cache text, colours and levels in the *Last fields, and RefreshHeaderText later writes
 * whichever cached set applies, briefing or province. Time-scale changes always end in
 * RecheckTimeUI so the button states match the current scale. Most refreshes compare against a
 * cached value first, so repeated calls with unchanged data do no layout or audio work.
 */
using System.Collections.Generic;
using PhantomBrigade;
using PhantomBrigade.Combat.Systems;
using PhantomBrigade.Data;
using PhantomBrigade.Data.UI;
using PhantomBrigade.Game;
using PhantomBrigade.Input;
using PhantomBrigade.Overworld;
using PhantomBrigade.Overworld.Systems;
using PhantomBrigade.Overworld.View;
using UnityEngine;

public class CIViewOverworldRoot : CIView, IViewDeveloperMode, IViewLocalized
{
    /// <summary>
    /// Single live instance, assigned in Awake. The static time-scale helpers call through it, so
    /// they need the view to exist.
    /// </summary>
    public static CIViewOverworldRoot ins;

    public UIWidget holderTimeAndWeather;
    public UIWidget holderTimeControl;
    public UIWidget holderResources;
    public UIWidget holderProvince;
    public UIWidget holderProvinceEdge;
    public UIWidget holderFactionFriendly;
    public UIWidget holderFactionEnemy;

    public Vector2 positionTimeAndWeatherMain;
    public Vector2 positionTimeAndWeatherBase;
    public Vector2 positionResourcesMain;
    public Vector2 positionResourcesBase;

    public CIButton buttonTimePause;
    public CIButton buttonTime1x;
    public CIButton buttonTime2x;
    public CIButton buttonTime3x;

    public CIButton buttonProvince;
    public UISprite spriteProvinceBackground;
    public UISprite escalationSpriteIcon;
    public UISprite escalationSpriteFill;
    public UILabel escalationLabel;
    public UILabel escalationLevelLabel;
    public List<Color> escalationColors;
    public List<UIWidget> escalationWidgetsColored;
    /// <summary>
    /// Original colours of escalationWidgetsColored, captured once in Awake. Entries line up by
    /// index with that list, so RefreshHeaderText can re-tint from the original colours each time
    /// instead of compounding earlier tints.
    /// </summary>
    private List<Color> escalationWidgetsCache = new List<Color>();
    public UISprite spriteWeather;
    public UILabel labelTimeOfDay;
    public UILabel labelDay;
    public UILabel labelLocationPrimary;
    
    public GameObject statusHolder;
    public UILabel statusLabelHeader;
    public UILabel statusLabelTooltip;
    public Color statusColorHeaderSource;
    public Color statusColorTooltipSource;
    public Color statusColorDark;
    public Color statusColorRaid;
    public Color statusColorContestProgress;
    public Color statusColorContestFinal;
    public Color statusColorLiberated;
    public List<UISprite> statusIndicatorSprites;

    public Color resourceColorStart;
    public Color resourceColorEnd;
    public CIHelperResourceCounter resourcePrefab;
    public Transform resourceHolder;
    public UISprite resourceSpriteBackground;
    public int resourceOffsetBase;
    /// <summary>
    /// Reusable counter instances for OnResourceChange. Unused ones are hidden rather than
    /// destroyed.
    /// </summary>
    private List<CIHelperResourceCounter> resourcePool = new List<CIHelperResourceCounter>();
    /// <summary>
    /// Resource key to the counter showing it, rebuilt on every OnResourceChange.
    /// </summary>
    private Dictionary<string, CIHelperResourceCounter> resourceInstances = new Dictionary<string, CIHelperResourceCounter>();

    private string provinceKeyLast;
    private string provinceFactionLast;
    private int daysLast;
    private int cachedDay;
    private float weatherInterpolantLast;
    /// <summary>
    /// -1 matches no real level index, so the first OnWeatherChange always writes the weather text
    /// and icon.
    /// </summary>
    private int weatherLevelLast = -1;
    private string weatherTextLast = "";
    private float lastTimeScale;
    private string textDescLast = string.Empty;
    private int accessStatusLast;
    /// <summary>
    /// Compared against "Phantoms" in RefreshHeaderText to pick the player or enemy tooltip tint.
    /// </summary>
    private string factionLast = "Invaders";
    /// <summary>
    /// Chooses between the briefing text set and the province text set when the header is redrawn.
    /// </summary>
    private bool inBriefingLast;
    private string textPrimaryProvinceLast = string.Empty;
    private string textTooltipProvinceLast = string.Empty;
    private string statusHeaderProvinceLast = string.Empty;
    private string statusDescProvinceLast = string.Empty;
    private Color statusColorProvinceLast = Color.white;
    private int statusSegmentsProvinceLast;
    private string textPrimaryBriefingLast = string.Empty;
    private string textSecondaryBriefingLast = string.Empty;
    private string textTooltipBriefingLast = string.Empty;

    public Color tooltipColorPlayer = UtilityColor.WithAlpha(Color.cyan, 0.25f);
    public Color tooltipColorEnemy = UtilityColor.WithAlpha(Color.red, 0.25f);
    private bool friendlyLast;
    /// <summary>
    /// Starts at -2, which no computed key can equal, so the first escalation audio check always
    /// plays a cue.
    /// </summary>
    private int escalationLevelAudioKeyLast = -2;
    /// <summary>
    /// Maps the key chosen by TryEscalationAudioChange to its cue: -1 for a friendly province, 0 to
    /// 3 for hostile escalation tiers.
    /// </summary>
    private Dictionary<int, string> escalationLevelsToAudioKeys = new Dictionary<int, string>()
    {
        { -1, AudioEventUIOverworld.UIMapEscalationFriendly },
        { 0, AudioEventUIOverworld.UIMapEscalationHostileLevel0 },
        { 1, AudioEventUIOverworld.UIMapEscalationHostileLevel1 },
        { 2, AudioEventUIOverworld.UIMapEscalationHostileLevel2 },
        { 3, AudioEventUIOverworld.UIMapEscalationHostileLevel3 }
    };

    /// <summary>
    /// Starts at -1, so the first RedrawEscalationLevel call, even with level 0, sets the level
    /// label's visibility.
    /// </summary>
    private int escalationLevelLast = -1;

    /// <summary>
    /// True only while the singleton exists and the application is in play mode.
    /// </summary>
    private static bool IsSafe()
    {
        return ins != null && Application.isPlaying;
    }

    /// <summary>
    /// Publishes the singleton and snapshots the escalation widget colours before any callback can
    /// re-tint them.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        ins = this;
        escalationWidgetsCache.Clear();
        for (int i = 0; i < escalationWidgetsColored.Count; i++)
        {
            UIWidget widget = escalationWidgetsColored[i];
            escalationWidgetsCache.Add(widget.color);
        }
    }
    
    /// <summary>
    /// Clearing resourceHolder's children leaves only pooled instances under it, so
    /// OnResourceChange starts from an empty pool.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        buttonTimePause.callbackOnClick = new UICallback(OnTimePause);
        buttonTime1x.callbackOnClick = new UICallback(OnTime1x);
        buttonTime2x.callbackOnClick = new UICallback(OnTime2x);
        buttonTime3x.callbackOnClick = new UICallback(OnTime3x);
        UtilityGameObjects.ClearChildren(resourceHolder, false);
    }

    public override void TryEntry()
    {
        // Ignores repeated entry requests while the view is already entered.
        if (entered) return;
        base.TryEntry();
    }

    /// <summary>
    /// Polls overworld input each frame. It does nothing outside the overworld state, while an
    /// interaction event or simulation lock countdown is active, or while the player base is
    /// missing or cloaked.
    /// </summary>
    protected override void UpdateActive()
    {
        if (!IDUtility.IsGameState("overworld")) return;
        var overworld = Contexts.sharedInstance.overworld;
        if (overworld.isInteractionEventLock || overworld.hasSimulationLockCountdown) return;

        OverworldEntity playerBase = IDUtility.playerBaseOverworld;
        if (playerBase == null || playerBase.isCloaked) return;

        // Time hotkeys change only a local scaleCurrent. The context is written once at the end
        // and only if the value actually changed.
        if (InputHelper.IsInputAvailableInContext("OverworldMain"))
        {
            float scaleInitial = overworld.simulationTimeScale.f;
            float scaleCurrent = scaleInitial;

            // Pause is checked on its own, so if pause and a speed key arrive in the same frame,
            // the speed key below wins.
            if (InputHelper.CheckAndConsumeAction(InputAction.WorldTimePause))
            {
                scaleCurrent = 0f;
            }

            if (InputHelper.CheckAndConsumeAction(InputAction.WorldTime1x))
            {
                scaleCurrent = 1f;
            }
            else if (InputHelper.CheckAndConsumeAction(InputAction.WorldTime2x))
            {
                scaleCurrent = 2f;
            }
            else if (InputHelper.CheckAndConsumeAction(InputAction.WorldTime3x))
            {
                scaleCurrent = 3f;
            }
            else if (Input.GetKeyDown(KeyCode.Alpha9) && DataShortcuts.debug.developerMode)
            {
                scaleCurrent = 9f;
            }
            else if (InputHelper.CheckAndConsumeAction(InputAction.WorldTimeToggle))
            {
                if (UtilityMath.RoughlyEqual(scaleInitial, 0f))
                {
                    // Locks were already checked above. Input is not rechecked because this branch
                    // only runs inside the OverworldMain context.
                    RestoreTimeScale(true, false);
                }
                else
                {
                    scaleCurrent = 0f;
                }
            }

            // Confirm pauses the simulation and halts the player base's movement through
            // OnBaseStop.
            if (InputHelper.CheckAndConsumeAction(InputAction.Confirm))
            {
                if (!UtilityMath.RoughlyEqual(scaleInitial, 0f))
                {
                    scaleCurrent = 0f;
                }
                OnBaseStop();
            }

            if (!Mathf.Approximately(scaleInitial, scaleCurrent))
            {
                overworld.ReplaceSimulationTimeScale(scaleCurrent);
            }
            
            // A secondary mouse action requests a base movement attempt, which the overworld
            // systems act on later.
            if (InputHelper.CheckAndConsumeAction(InputAction.MouseSecondary))
            {
                AudioUtility.CreateAudioEvent(AudioEventUIOverworld.UIMapCrawlerMoveConfirm);
                overworld.isMovementAttemptRequest = true;
            }
            
            if (InputHelper.CheckAndConsumeAction(InputAction.MouseSecondary))
            {
                AudioUtility.CreateAudioEvent(AudioEventUIOverworld.UIMapCrawlerMoveConfirm);
                overworld.isMovementAttemptRequest = true;
            }
        }

        // Lets the secondary mouse action move the base during step 3 of the overworld intro
        // tutorial, where the main overworld input context may be unavailable.
        if (InputHelper.IsInputAvailableInContext("SharedTutorial") && InputHelper.CheckAndConsumeAction(InputAction.MouseSecondary) && CIViewTutorial.ins.IsTutorialMatching("overworld_intro", 3))
        {
            AudioUtility.CreateAudioEvent(AudioEventUIOverworld.UIMapCrawlerMoveConfirm);
            overworld.isMovementAttemptRequest = true;
        }
    }

    private void OnTimePause()
    {
        CIViewOverworldRoot.ForceTimeScale(0f);
    }

    private void OnTime1x()
    {
        CIViewOverworldRoot.ForceTimeScale(1f);
    }

    private void OnTime2x()
    {
        CIViewOverworldRoot.ForceTimeScale(2f);
    }

    private void OnTime3x()
    {
        CIViewOverworldRoot.ForceTimeScale(3f);
    }

    /// <summary>
    /// Sets the simulation speed from the buttons or external callers, subject to game loaded,
    /// optional input-context and lock checks, and a visible player base. The scale is clamped to
    /// zero and rounded to a whole number: 2.6 becomes 3 and -1 becomes 0. The button states are
    /// then refreshed through the singleton.
    /// </summary>
    public static void ForceTimeScale(float scale, bool checkLocks = true, bool checkInput = true)
    {
        if (!IDUtility.IsGameLoaded())
            return;

        if (checkInput && !InputHelper.IsInputAvailableInContext("OverworldMain"))
            return;

        OverworldContext overworld = Contexts.sharedInstance.overworld;
        if (checkLocks && (overworld.isInteractionEventLock || overworld.hasSimulationLockCountdown))
            return;

        OverworldEntity playerBase = IDUtility.playerBaseOverworld;
        if (playerBase == null || playerBase.isCloaked) return;
        
        overworld.ReplaceSimulationTimeScale(Mathf.RoundToInt(Mathf.Max(scale, 0f)));
        ins.RecheckTimeUI();
    }
    
    /// <summary>
    /// Sets 3x speed with no load, input, lock or player-base checks, then refreshes the buttons.
    /// </summary>
    public static void ForceTimeScaleFromTutorial()
    {
        Contexts.sharedInstance.overworld.ReplaceSimulationTimeScale(3f);
        ins.RecheckTimeUI();
    }

    /// <summary>
    /// Resumes after a pause. It acts only when the current scale is roughly zero and restores
    /// simulationTimeScaleBackUp if one exists; with no backup the scale stays at zero but the
    /// buttons are still rechecked. The guards match ForceTimeScale.
    /// </summary>
    public void RestoreTimeScale(bool checkLocks = true, bool checkInput = true)
    {
        if (!IDUtility.IsGameLoaded())
            return;

        if (checkInput && !InputHelper.IsInputAvailableInContext("OverworldMain"))
            return;

        OverworldContext overworld = Contexts.sharedInstance.overworld;
        if (checkLocks && (overworld.isInteractionEventLock || overworld.hasSimulationLockCountdown))
            return;

        if (!UtilityMath.RoughlyEqual(overworld.simulationTimeScale.f, 0f)) return;
        if (overworld.hasSimulationTimeScaleBackUp)
        {
            overworld.ReplaceSimulationTimeScale(overworld.simulationTimeScaleBackUp.f);
        }
        RecheckTimeUI();
    }

    /// <summary>
    /// Skipped during a simulation lock countdown or when the base is missing or cloaked. Otherwise
    /// it stops the base, pauses the simulation and re-lays out the HUD.
    /// </summary>
    private void OnBaseStop()
    {
        if (Contexts.sharedInstance.overworld.hasSimulationLockCountdown) return;
        OverworldEntity playerBase = IDUtility.playerBaseOverworld;
        if (playerBase == null || playerBase.isCloaked) return;
        OverworldUtility.StopMovement(IDUtility.playerBaseOverworld, false);
        Contexts.sharedInstance.overworld.ReplaceSimulationTimeScale(0f);
        RecheckUIVisibility();
    }

    /// <summary>
    /// Recomputes which HUD blocks are shown and where they sit, based on basecrawler state, the
    /// open briefing, and how far the base and nav features are unlocked. The province edge appears
    /// only at nav stage 2 or higher, and only outside the base or inside a briefing. When neither
    /// the province holder nor time control is visible, the province block and the time/weather
    /// block both move up 52 units.
    /// </summary>
    public void RecheckUIVisibility()
    {
        bool inBase = IDUtility.IsGameState("basecrawler");
        bool inBriefing = inBase && CIViewBaseBriefingV2.ins.IsEntered();
        bool featureUnlocked = OverworldUtility.IsFeatureUnlocked("feature_base_available");
        bool featureUnlockedAdvanced = OverworldUtility.IsFeatureUnlocked("feature_nav", out int featureUnlockedAdvancedStage);
        bool visibleProvinceHolder = featureUnlocked && !inBriefing;
        bool visibleProvinceEdge = (inBase == false || inBriefing) && featureUnlockedAdvanced && featureUnlockedAdvancedStage >= 2;
        bool visibleTimeControl = inBase == false;
        bool isProvinceOutsideBriefingView = visibleProvinceHolder == false && visibleTimeControl == false;
        UtilityTransform.SetPositionLocalY(holderProvince.transform, isProvinceOutsideBriefingView ? 52f : 0f);
        var trans = holderTimeAndWeather.transform;
        // The time/weather block is reparented under the province edge, 8 units up, when that edge
        // is shown. Otherwise it goes back under this view at its configured base position.
        if (visibleProvinceEdge)
        {
            trans.parent = holderProvinceEdge.transform;
            trans.localPosition = new Vector3(0f, 8f, 0f);
        }
        else
        {
            trans.parent = transform;
            trans.localPosition = positionTimeAndWeatherBase;
            if (isProvinceOutsideBriefingView)
            {
                trans.localPosition += new Vector3(0f, 52f, 0f);
            }
        }

        if (visibleProvinceHolder)
        {
            holderResources.transform.localPosition = inBase ? positionResourcesBase : positionResourcesMain;
        }

        holderResources.gameObject.SetActive(visibleProvinceHolder);
        holderProvince.gameObject.SetActive(visibleProvinceEdge);
        holderTimeAndWeather.gameObject.SetActive(true);
        holderTimeControl.gameObject.SetActive(visibleTimeControl);
        holderProvinceEdge.gameObject.SetActive(visibleProvinceEdge);
        // Stores the briefing flag before RefreshHeaderText, which uses it to choose the text set.
        inBriefingLast = inBriefing;
        RefreshHeaderText();
        RecheckTimeUI();
    }

    /// <summary>
    /// Enables every speed button except the one for the current scale. Scales are bucketed as
    /// roughly 0 for pause, below 1.5 for 1x, below 2.5 for 2x, and anything higher, such as the
    /// developer 9x, for 3x. For example, scale 2 leaves pause, 1x and 3x clickable and disables
    /// 2x.
    /// </summary>
    private void RecheckTimeUI()
    {
        float scale = Contexts.sharedInstance.overworld.simulationTimeScale.f;
        if (UtilityMath.RoughlyEqual(scale, 0f))
        {
            buttonTimePause.available = false;
            buttonTime1x.available = true;
            buttonTime2x.available = true;
            buttonTime3x.available = true;
        }
        else if (scale < 1.5f)
        {
            buttonTimePause.available = true;
            buttonTime1x.available = false;
            buttonTime2x.available = true;
            buttonTime3x.available = true;
        }
        else if (scale < 2.5f)
        {
            buttonTimePause.available = true;
            buttonTime1x.available = true;
            buttonTime2x.available = false;
            buttonTime3x.available = true;
        }
        else
        {
            buttonTimePause.available = true;
            buttonTime1x.available = true;
            buttonTime2x.available = true;
            buttonTime3x.available = false;
        }
    }

    /// <summary>
    /// Plays the timer cue only when the scale differs from the last one that played and no load is
    /// in progress. lastTimeScale is not updated during loading, so the first change after loading
    /// compares against the pre-load value.
    /// </summary>
    public void OnSimulationTimeScale(float timeScale)
    {
        if (!Contexts.sharedInstance.game.isLoadingInProgress && !Mathf.Approximately(timeScale, lastTimeScale))
        {
            AudioUtility.CreateAudioEvent(AudioEventUIOverworld.GetEventForTimer(timeScale));
            lastTimeScale = timeScale;
        }
        RecheckTimeUI();
    }

    /// <summary>
    /// The value is in simulation hours. For example, 50 hours gives daysLast = 2, displayed as day
    /// 3. The clock and subtitle update on every call, but achievement checks run only once per new
    /// displayed day.
    /// </summary>
    public void OnSimulationTime(float value)
    {
        const int firstMonth = 30;
        const int halfYear = 180;
        const int year = halfYear * 2;

        float simulationTime = value;
        daysLast = Mathf.FloorToInt(simulationTime / 24f);
        labelTimeOfDay.text = OverworldTimeUtility.GetReadableTime(simulationTime, true);
        RedrawSubtitle();
        int daysConverted = daysLast + 1;
        if (daysConverted == cachedDay) return;
        cachedDay = daysConverted;
        // Only the highest milestone reached is unlocked per day change: day 360 or later gives
        // "year", 180 to 359 gives "half_year", 30 to 179 gives "first_month".
        if (daysConverted >= year)
        {
            AchievementHelper.UnlockAchievement("year");
        }
        else if (daysConverted >= halfYear)
        {
            AchievementHelper.UnlockAchievement("half_year");
        }
        else if (daysConverted >= firstMonth)
        {
            AchievementHelper.UnlockAchievement("first_month");
        }
    }

    /// <summary>
    /// Picks the first sorted weather level whose threshold is at or above the interpolant, falling
    /// back to the last level. For example, with thresholds 0.3, 0.7 and 1.0, an interpolant of 0.5
    /// selects index 1. The interpolant is stored even when no redraw happens so
    /// RefreshLocalization can replay it. Nothing is redrawn if the chosen index equals the cached
    /// one.
    /// </summary>
    public void OnWeatherChange(float interpolant)
    {
        weatherInterpolantLast = interpolant;
        List<WeatherLevel> weatherLevels = DataShortcuts.overworld.weatherLevelsSorted;
        if (weatherLevels == null || weatherLevels.Count == 0) return;
        int weatherLevelCount = weatherLevels.Count;
        int indexOfLast = weatherLevelCount - 1;
        bool isTemperatureCrawlerPositive = WeatherManager.instance.temperatureCrawler > 0f;
        for (int i = 0; i < weatherLevelCount; i++)
        {
            WeatherLevel entry = weatherLevels[i];
            if (interpolant <= entry.threshold || i == indexOfLast)
            {
                if (i == weatherLevelLast) return;
                string key = entry.key;
                // The crawler temperature's sign selects the normal or "_neg" variant of the
                // weather name; a temperature of exactly zero uses the "_neg" variant.
                weatherTextLast = Txt.Get("ui_overworld", isTemperatureCrawlerPositive ? "weather_" + key + "_name" : "weather_" + key + "_name_neg");
                weatherLevelLast = i;
                spriteWeather.spriteName = entry.icon;
                RedrawSubtitle();
                return;
            }
        }
    }

    /// <summary>
    /// Shared by the time and weather callbacks, so the subtitle always combines the latest day and
    /// the latest weather name.
    /// </summary>
    private void RedrawSubtitle()
    {
        labelDay.text = $"{Txt.Get("ui_combat", "startup_day_prefix")} {daysLast + 1} / {weatherTextLast}";
    }

    /// <summary>
    /// Writes the cached briefing or province texts to the header and resizes the header around
    /// them. The outpost status bar and escalation tint are applied only in the overworld game
    /// state.
    /// </summary>
    public void RefreshHeaderText()
    {
        int widgetHeaderWidth;

        if (inBriefingLast)
        {
            labelLocationPrimary.text = textPrimaryBriefingLast;
            statusLabelHeader.text = textSecondaryBriefingLast;
            buttonProvince.tooltipContent = textTooltipBriefingLast;
            buttonProvince.tooltipColor = tooltipColorEnemy;
            statusHolder.SetActive(false);
        }
        else
        {
            labelLocationPrimary.text = textPrimaryProvinceLast;
            statusLabelHeader.text = statusHeaderProvinceLast;
            statusLabelTooltip.text = statusDescProvinceLast;
            buttonProvince.tooltipContent = textTooltipProvinceLast;
            buttonProvince.tooltipColor = factionLast == "Phantoms" ? tooltipColorPlayer : tooltipColorEnemy;
            statusLabelHeader.color = statusColorProvinceLast;
            bool displayOutpostInfo = IDUtility.IsGameState("overworld");
            statusHolder.SetActive(displayOutpostInfo);
            if (displayOutpostInfo)
            {
                // Lights as many status indicators as the current stage has segments, from 1 for
                // raid to 4 for liberated, and darkens the rest.
                for (int i = 0; i < statusIndicatorSprites.Count; i++)
                {
                    bool active = i < statusSegmentsProvinceLast;
                    statusIndicatorSprites[i].color = active ? statusColorProvinceLast : statusColorDark;
                }

                // Each escalation widget keeps its cached colour's structure but takes the status
                // colour's hue, with saturation and brightness multiplied by the status colour's.
                // Widgets therefore follow the stage colour while keeping their relative shading.
                HSBColor hsbColor = new HSBColor(statusColorProvinceLast);
                for (int i = 0; i < escalationWidgetsColored.Count; i++)
                {
                    UIWidget widget = escalationWidgetsColored[i];
                    HSBColor newColor = new HSBColor(escalationWidgetsCache[i]);
                    newColor.h = hsbColor.h;
                    newColor.s *= hsbColor.s;
                    newColor.b *= hsbColor.b;
                    widget.color = newColor.ToColor();
                }
            }
        }

        // Header width is the wider of the two labels, at least 150, plus 112. For example, labels
        // of 200 and 120 give 312: the tooltip label gets 280 and the province edge moves to x =
        // -312.
        widgetHeaderWidth = Mathf.Max(150, Mathf.Max(labelLocationPrimary.width, statusLabelHeader.width)) + 112;
        spriteProvinceBackground.width = widgetHeaderWidth;
        statusLabelTooltip.width = widgetHeaderWidth - 32;
        UtilityTransform.SetPositionLocalX(holderProvinceEdge.transform, -widgetHeaderWidth);
    }

    /// <summary>
    /// Recomputes the status stage and tooltip for the province in provinceKeyLast from its
    /// persistent, overworld and blueprint data. If any of the three cannot be found it logs and
    /// returns, leaving the cached texts unchanged. Friendliness comes from the persistent entity's
    /// faction, not from factionLast.
    /// </summary>
    public void RefreshProvinceStatus()
    {
        PersistentEntity persistentModelOfProvinceLast = IDUtility.GetPersistentEntity(provinceKeyLast);
        OverworldEntity overworldModelOfProvinceLast = IDUtility.GetLinkedOverworldEntity(persistentModelOfProvinceLast);
        DataContainerOverworldProvinceBlueprint blueprintModelOfProvinceLast = overworldModelOfProvinceLast == null ? null : overworldModelOfProvinceLast.dataLinkOverworldProvince.data;
        if (persistentModelOfProvinceLast == null || overworldModelOfProvinceLast == null || blueprintModelOfProvinceLast == null)
        {
            Debug.Log("Failed to refresh province status UI | Last province key: " + provinceKeyLast);
            return;
        }

        string faction = persistentModelOfProvinceLast.faction.s;
        bool isFriendly = CombatUIUtility.IsFactionFriendly(faction);
        OverworldContext context = Contexts.sharedInstance.overworld;
        bool warInProgress = context.hasProvinceAtWar && persistentModelOfProvinceLast.id.id == context.provinceAtWar.persistentID;

        statusHeaderProvinceLast = string.Empty;
        statusDescProvinceLast = string.Empty;
        statusColorProvinceLast = Color.white;
        statusSegmentsProvinceLast = 0;

        if (isFriendly)
        {
            statusColorProvinceLast = statusColorLiberated;
            statusHeaderProvinceLast = Txt.Get("ui_overworld", "root_province_stage_liberated_header");
            statusDescProvinceLast = Txt.Get("ui_overworld", "root_province_stage_liberated_text");
            statusSegmentsProvinceLast = 4;
        }
        else if (warInProgress)
        {
            // With no war score component the enemy score is treated as 100, which always falls
            // through to the contest stage.
            float enemyWarScore = context.hasWarScores ? context.warScores.enemyWarScore : 100f;
            // The final stage needs the blueprint to define decisive objectives with a positive
            // required count and the enemy war score to be at or below zero.
            if ((blueprintModelOfProvinceLast.warObjectivesDecisive != null && blueprintModelOfProvinceLast.warObjectivesDecisiveRequired > 0) && enemyWarScore <= 0f)
            {
                statusColorProvinceLast = statusColorContestFinal;
                statusHeaderProvinceLast = Txt.Get("ui_overworld", "root_province_stage_final_header");
                statusDescProvinceLast = Txt.Get("ui_overworld", "root_province_stage_final_text");
                statusSegmentsProvinceLast = 3;
            }
            else
            {
                statusColorProvinceLast = statusColorContestProgress;
                statusHeaderProvinceLast = Txt.Get("ui_overworld", "root_province_stage_contest_header");
                statusDescProvinceLast = Txt.Get("ui_overworld", "root_province_stage_contest_text");
                statusSegmentsProvinceLast = 2;
            }
        }
        else
        {
            statusColorProvinceLast = statusColorRaid;
            statusHeaderProvinceLast = Txt.Get("ui_overworld", "root_province_stage_raid_header");
            statusDescProvinceLast = Txt.Get("ui_overworld", "root_province_stage_raid_text");
            statusSegmentsProvinceLast = 1;
        }

        // For hostile provinces the access status maps to text: 2 means surrounded, 1 vulnerable,
        // and any other value protected.
        string status = isFriendly ? Txt.Get("ui_overworld", "root_province_status_liberated") : Txt.Get("ui_overworld", accessStatusLast == 2 ? "root_province_status_surrounded" : accessStatusLast == 1 ? "root_province_status_vulnerable" : "root_province_status_protected");
        // The status block is appended under the province description, or stands alone when the
        // description is empty.
        string tooltip = string.IsNullOrEmpty(textDescLast) ? $"[aa]{Txt.Get("ui_overworld", "root_province_status_prefix")}[ff]\n{status}" : $"{textDescLast}\n\n[aa]{Txt.Get("ui_overworld", "root_province_status_prefix")}[ff]\n{status}";
        textTooltipProvinceLast = tooltip;
        textPrimaryProvinceLast = blueprintModelOfProvinceLast.textName;

        holderFactionEnemy.gameObject.SetActive(!isFriendly);
        holderFactionFriendly.gameObject.SetActive(isFriendly);
        RefreshHeaderText();
    }

    public void OnBriefingSiteUpdate(OverworldEntity siteOverworld)
    {
        // Fills the briefing primary and secondary texts. The tooltip uses the blueprint's
        // processed description, or a fallback text when it is missing or blank, plus a sprite tag
        // for the processed icon when one exists.
        TextUtility.GetOverworldEntityIdentificationText(siteOverworld, out textPrimaryBriefingLast, out textSecondaryBriefingLast);
        DataContainerOverworldEntityBlueprint blueprint = siteOverworld.hasDataLinkOverworldEntityBlueprint ? siteOverworld.dataLinkOverworldEntityBlueprint.data : null;
        string tooltipDesc = string.IsNullOrWhiteSpace(blueprint?.textDescProcessed?.s) ? Txt.Get("ui_overworld", "selection_description_fallback") : blueprint.textDescProcessed.s;
        if (!string.IsNullOrEmpty(blueprint?.iconProcessed))
        {
            tooltipDesc += "\n\n[sp=" + blueprint.iconProcessed + "]";
        }
        textTooltipBriefingLast = tooltipDesc;
        RefreshHeaderText();
    }
    
    /// <summary>
    /// Runs only when the province key actually changes. Cached fields are set before
    /// RefreshProvinceStatus, which reads them. The escalation level handler runs with
    /// refreshStatus false because the status was just rebuilt. OnWarInProgress then rebuilds the
    /// status once more.
    /// </summary>
    public void OnProvinceCurrentChange(string provinceKey, PersistentEntity provincePersistent, OverworldEntity provinceOverworld, DataContainerOverworldProvinceBlueprint provinceBlueprint)
    {
        if (provinceKeyLast == provinceKey) return;

        provinceKeyLast = provinceKey;
        string faction = provincePersistent.faction.s;
        bool isFriendly = CombatUIUtility.IsFactionFriendly(faction);
        int accessStatus = provincePersistent.accessStatus.i;
        friendlyLast = isFriendly;
        textDescLast = provinceBlueprint.textDesc;
        textPrimaryProvinceLast = provinceBlueprint.textName;
        factionLast = faction;
        accessStatusLast = accessStatus;
        RefreshProvinceStatus();
        // Missing escalation components count as 0 escalation at level 0.
        float escalation = provinceOverworld.hasProvinceEscalation ? provinceOverworld.provinceEscalation.escalation : 0f;
        int escalationLevel = provinceOverworld.hasProvinceEscalationLevel ? provinceOverworld.provinceEscalationLevel.level : 0;
        OnEscalationLevelChange(escalationLevel, false);
        OnEscalationChange(escalation, escalationLevel);

        OverworldContext context = Contexts.sharedInstance.overworld;
        bool isProvinceAtWar = context.hasProvinceAtWar;
        bool isThisProvinceAtWar = isProvinceAtWar && context.provinceAtWar.persistentID ==  provincePersistent.id.id;
        bool canBeAtWar = provinceOverworld.isProvinceAtWarCandidate;
        // War is offered only if this province is a war candidate and no province is currently at
        // war.
        OnWarAvailable(canBeAtWar && !isProvinceAtWar);
        OnWarInProgress(isThisProvinceAtWar);

        if (OverworldSceneHelper.ins != null && DataHelperProvince.GetProvinceColorAtPositionExpensive(provinceBlueprint.position, out Color borderColorCurrent))
        {
            OverworldSceneHelper.ins.SetDebugLayerSelectionColor(borderColorCurrent);
        }
    }

    /// <summary>
    /// Reduces the escalation level to an audio key: -1 for a friendly province, otherwise 1, 2, or
    /// 3 for level 3 and above, with 0 for any lower level. For example, hostile level 5 gives key
    /// 3. A cue plays only when the key differs from the last one.
    /// </summary>
    private void TryEscalationAudioChange(int escalationLevel)
    {
        const int keyHostile0 = 0;
        const int keyHostile1 = 1;
        const int keyHostile2 = 2;
        const int keyHostile3 = 3;
        const int keyFriendly = -1;

        int escalationLevelAudioKey = keyFriendly;
        if (!friendlyLast)
        {
            escalationLevelAudioKey = keyHostile0;
            if (escalationLevel == 1)
            {
                escalationLevelAudioKey = keyHostile1;
            }
            else if (escalationLevel == 2)
            {
                escalationLevelAudioKey = keyHostile2;
            }
            else if (escalationLevel >= 3)
            {
                escalationLevelAudioKey = keyHostile3;
            }
        }

        if (escalationLevelAudioKeyLast != escalationLevelAudioKey)
        {
            escalationLevelAudioKeyLast = escalationLevelAudioKey;
            string audioKey = escalationLevelsToAudioKeys.ContainsKey(escalationLevelAudioKey) ? escalationLevelsToAudioKeys[escalationLevelAudioKey] : null;
            if (!string.IsNullOrEmpty(audioKey))
            {
                AudioUtility.CreateAudioEvent(audioKey);
            }
        }
    }

    /// <summary>
    /// Updates for other provinces are ignored; only the province shown in the header is tracked.
    /// </summary>
    public void OnProvinceAccessChange(string provinceKey, int accessStatus)
    {
        if (provinceKeyLast != provinceKey) return;
        accessStatusLast = accessStatus;
        RefreshProvinceStatus();
    }

    public void OnProvinceFactionChange(string provinceKey, string faction)
    {
        if (provinceKeyLast != provinceKey) return;
        factionLast = faction;
        RefreshProvinceStatus();
    }

    public void OnWarAvailable(bool warAvailable)
    {
    }

    /// <summary>
    /// Sets the war layer of the world map music to fully on or off, then rebuilds the status,
    /// since the war flag decides between the contest and raid stages.
    /// </summary>
    public void OnWarInProgress(bool warInProgress)
    {
        AudioUtility.CreateAudioSyncUpdate("music_worldmap_war", warInProgress ? 1f : 0f);
        RefreshProvinceStatus();
    }

    /// <summary>
    /// Always updates the icon and may play escalation audio. The level label redraw is cached, and
    /// the status rebuild can be skipped by callers that refresh it themselves.
    /// </summary>
    public void OnEscalationLevelChange(int escalationLevel, bool refreshStatus = true)
    {
        escalationSpriteIcon.spriteName = DataHelperUI.GetEscalationLevelIcon(escalationLevel);
        escalationSpriteIcon.MakePixelPerfect();
        TryEscalationAudioChange(escalationLevel);
        RedrawEscalationLevel(escalationLevel);
        if (refreshStatus)
        {
            RefreshProvinceStatus();
        }
    }

    /// <summary>
    /// The label shows the escalation rounded to a whole number, for example 37.6 shows as 38. The
    /// fill fraction comes from the level-aware helper.
    /// </summary>
    public void OnEscalationChange(float escalation, int escalationLevel)
    {
        escalationSpriteFill.fillAmount = DataHelperUI.GetEscalationFillNormalized(escalation, escalationLevel);
        escalationLabel.text = Mathf.RoundToInt(escalation).ToString();
        RedrawEscalationLevel(escalationLevel);
    }

    /// <summary>
    /// The level label is shown only for levels above zero, and its active state is toggled only
    /// when it needs to change.
    /// </summary>
    private void RedrawEscalationLevel(int escalationLevel)
    {
        if (escalationLevelLast == escalationLevel) return;
        escalationLevelLast = escalationLevel;
        bool escalationNonZero = escalationLevel > 0;
        if (escalationLevelLabel.gameObject.activeSelf != escalationNonZero)
        {
            escalationLevelLabel.gameObject.SetActive(escalationNonZero);
        }
        if (escalationNonZero)
        {
            escalationLevelLabel.text = escalationLevel.ToString();
        }
    }

    private void OnWarStart()
    {
        if (OverworldUtility.TryDeclareWar())
        {
            OnWarAvailable(false);
        }
    }

    /// <summary>
    /// Drives the war tutorial: sets "province_00" to the first escalation threshold, marks it as a
    /// war candidate and tries to declare war. It does nothing if that province or the thresholds
    /// are missing.
    /// </summary>
    public static void OnWarTutorialProgress()
    {
        OverworldEntity provinceContestable = IDUtility.GetOverworldEntity("province_00");
        if (provinceContestable == null) return;
        List<float> escalationThresholds = DataLinker<DataContainerSettingsEscalation>.data.escalationThresholds;
        if (escalationThresholds == null || escalationThresholds.Count == 0) return;

        float escalationLevelFirst = escalationThresholds[0];
        provinceContestable.ReplaceProvinceEscalation(escalationLevelFirst);
        provinceContestable.isProvinceAtWarCandidate = true;
        OverworldUtility.TryDeclareWar();
    }

    /// <summary>
    /// Rebuilds the resource row from scratch: sorted visible resources with a positive amount,
    /// then hope if it is non-zero, then guard reputation if it is non-zero. Blocks are laid out
    /// leftwards, and the background sprite is sized to their total width. The player base
    /// persistent entity must exist when this runs.
    /// </summary>
    public void OnResourceChange()
    {
        resourceInstances.Clear();
        UIHelper.PrepareForPoolIteration(ref resourcePool, out int poolSizeLast, out int poolInstanceIndex, out int poolInstancesUsed);
        PersistentEntity playerBasePersistent = IDUtility.playerBasePersistent;
        var resources = playerBasePersistent.hasInventoryResources ? playerBasePersistent.inventoryResources.s : null;
        int blockOffset = 0;
        int blockCount = 0;
        // blocksTotal counts every inventory entry, including hidden or zero ones that are skipped
        // later. It sets the denominator for the colour gradient, not the number of blocks drawn.
        int blocksTotal = resources == null ? 0 : resources.Count;

        OverworldContext overworld = Contexts.sharedInstance.overworld;
        int hope = overworld.hasHope ? overworld.hope.i : 0;
        // Any non-zero hope is shown, including negative values.
        bool hasHope = hope != 0;
        if (hasHope) blocksTotal += 1;

        OverworldUtility.TryGetMemoryRounded(playerBasePersistent, "world_reputation_guard", out int reputation);
        bool hasReputation = reputation != 0;
        if (hasReputation) blocksTotal += 1;

        if (resources != null && resources.Count > 0)
        {
            foreach (DataContainerResource resourceEntry in DataMultiLinkerResource.dataSorted)
            {
                if (resourceEntry.showCounter && !resourceEntry.hidden)
                {
                    string key = resourceEntry.key;
                    float amount = resources.ContainsKey(key) ? resources[key] : 0f;
                    if (amount <= 0) continue;
                    AddResourceBlock(ref blockOffset, ref blockCount, ref poolSizeLast, ref poolInstanceIndex, ref poolInstancesUsed, blocksTotal, resourceEntry, Mathf.RoundToInt(amount));
                }
            }
        }

        if (hasHope)
        {
            DataContainerResource resourceHopefulness = DataMultiLinker<DataContainerResource>.GetEntry("visual_hope");
            if (resourceHopefulness != null)
            {
                AddResourceBlock(ref blockOffset, ref blockCount, ref poolSizeLast, ref poolInstanceIndex, ref poolInstancesUsed, blocksTotal, resourceHopefulness, hope);
            }
        }

        if (hasReputation)
        {
            DataContainerResource reputationResource = DataMultiLinker<DataContainerResource>.GetEntry("visual_reputation");
            if (reputationResource != null)
            {
                AddResourceBlock(ref blockOffset, ref blockCount, ref poolSizeLast, ref poolInstanceIndex, ref poolInstancesUsed, blocksTotal, reputationResource, reputation);
            }
        }

        resourceSpriteBackground.width = blockOffset;
        UIHelper.HideUnusedPoolInstances(resourcePool, poolInstanceIndex);
        RefreshColliderList();
    }

    /// <summary>
    /// Places one counter at x = -blockOffset and grows blockOffset by the label width plus
    /// resourceOffsetBase. Background colours step along the start-to-end gradient by blockCount /
    /// blocksTotal; with 3 blocks, t is 0, 0.33 and 0.67, so the end colour itself is never
    /// reached. Keys are added with Dictionary.Add, so the same key twice in one rebuild throws.
    /// </summary>
    private void AddResourceBlock(ref int blockOffset, ref int blockCount, ref int poolSizeLast, ref int poolInstanceIndex, ref int poolInstancesUsed, int blocksTotal, DataContainerResource resourceBlueprint, int amount)
    {
        if (resourceBlueprint == null) return;
        Color colorBackground = Color.Lerp(resourceColorStart, resourceColorEnd, (float)blockCount / blocksTotal);
        Color colorEntry = (resourceBlueprint.colorOverrideUsed ? resourceBlueprint.colorOverride : UtilityColor.WithAlpha(Color.white, 1f));
        int amountConverted = Mathf.RoundToInt(amount);
        var instance = UIHelper.GetInstanceFromPool(resourcePool, resourcePrefab, resourceHolder, poolSizeLast, ref poolInstanceIndex, ref poolInstancesUsed);
        resourceInstances.Add(resourceBlueprint.key, instance);
        instance.gameObject.name = resourceBlueprint.key;
        instance.transform.localPosition = new Vector3(-blockOffset, 0, 0);
        instance.button.tooltipHeader = resourceBlueprint.textName;
        instance.button.tooltipContent = resourceBlueprint.textDesc;
        instance.spriteIcon.spriteName = resourceBlueprint.icon;
        instance.spriteIcon.color = UtilityColor.WithAlpha(colorEntry, instance.spriteIcon.alpha);
        instance.label.text = amountConverted.ToString();
        instance.label.color = UtilityColor.WithAlpha(colorEntry, 1f);
        instance.spriteBackground.color = colorBackground;
        instance.button.tooltipColorCustom = true;
        instance.button.tooltipColor = UtilityColor.WithAlpha(colorEntry, 0.3f);
        int entryWidth = instance.label.width + resourceOffsetBase;
        instance.spriteBackground.width = entryWidth;
        instance.widget.width = entryWidth;
        blockOffset += entryWidth;
        blockCount++;
    }

    /// <summary>
    /// Developer mode affects only the subtitle, so that is all that is redrawn.
    /// </summary>
    public void RefreshDeveloperMode(bool active)
    {
        RedrawSubtitle();
    }

    public void RefreshElementVisibility()
    {
        RecheckUIVisibility();
    }

    /// <summary>
    /// Clearing the cached weather level makes OnWeatherChange fetch the weather name again in the
    /// new language.
    /// </summary>
    public void RefreshLocalization()
    {
        weatherLevelLast = -1;
        OnWeatherChange(weatherInterpolantLast);
    }
}
