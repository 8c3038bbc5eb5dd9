/*
 * Shows one combat unit in a side panel: its pilot and health, a faction-tinted core header, an
 * integrity and barrier bar for each part socket, the weapon loadout, active status effects,
 * barrier regeneration and a target warning button. Each instance registers itself in Awake as
 * either the selection view or the target view, depending on its selection flag. Only the
 * selection view builds tooltips, developer info, focus buttons and target warnings.
 * OnUnitSelection stores the persistent unit ID and then calls OnFullRedraw, either at once or
 * after the panel's hide animation; OnFullRedraw runs each partial redraw in a fixed order. The
 * partial redraws are also public so other code can refresh a single area, and the pilot and part
 * redraws first check that the entity matches the stored ID. Hovering a socket bar swaps the pilot
 * and loadout sections for a readout of that part, and Update eases the barrier indicators toward
 * alpha targets that the barrier redraw sets.
 */
using System;
using System.Collections.Generic;
using System.Text;

using PhantomBrigade;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Data;
using PhantomBrigade.Data.UI;
using PhantomBrigade.Overworld;
using UnityEngine;

/// <summary>
/// Builds on CIView, whose entered flag, TryEntry, TryExit and hideableMainHolder provide the entry
/// and exit handling used throughout.
/// </summary>
public class CIViewCombatUnitData : CIView
{
    /// <summary>
    /// Awake fills these static slots: an instance with selection set goes in instanceSelection and
    /// any other instance goes in instanceTarget. A later instance of the same kind replaces the
    /// earlier one.
    /// </summary>
    public static CIViewCombatUnitData instanceSelection;
    public static CIViewCombatUnitData instanceTarget;

    /// <summary>
    /// Picks this instance's role. It sets which static slot it takes, whether the focus buttons
    /// show, which PilotView key it drives ("combatSelection" or "combatTarget"), whether tooltips
    /// and target warnings are built, and which way status rows stack.
    /// </summary>
    [SerializeField] public bool selection;

    /// <summary>
    /// RefreshFeatureDependentUI turns this on or off to match the "feature_combat_ui" unlock,
    /// which shows or hides the whole panel.
    /// </summary>
    [SerializeField] public GameObject holderRoot;

    /// <summary>
    /// Shown only in developer mode and only in the selection view. Its tooltip lists IDs, AI keys,
    /// scenario tags, stat multipliers and every part with its subsystems.
    /// </summary>
    [SerializeField] public CIButton unitButtonDeveloperInfo;

    [Header("Pilot")]
    [SerializeField] [Space(8)] public UIHideable pilotHideable;
    [SerializeField] public GameObject pilotHolderFull;
    [SerializeField] public GameObject pilotHolderUncrewed;
    [SerializeField] public GameObject pilotHolderID;
    [SerializeField] [Space(4)] public UITexture pilotTextureFeed;
    public UITexture pilotTexturePortrait;
    public UILabel pilotLabelHeader;
    public UILabel pilotLabelSubtitle;
    public GameObject pilotHolderHighlight;
    public CIButton pilotButtonDeveloperInfo;
    /// <summary>
    /// OnCoreRedraw uses the identified position only for friendly, non-disposable units once the
    /// pilot identifiers feature is unlocked. Every other crewed unit uses the unknown position, 30
    /// units further left.
    /// </summary>
    public Vector3 pilotHolderPosPilotIdentified = new Vector3(156f, 0f, 0f);
    public Vector3 pilotHolderPosPilotUnknown = new Vector3(126f, 0f, 0f);

    [Space(4)] public GameObject statusHolder;
    public UILabel statusLabelPrimary;
    public UILabel statusLabelSecondary;
    public UISpriteCollection statusSpriteCollection;
    /// <summary>
    /// Cleared and refilled on each status redraw with the pooled helpers that this pass actually
    /// used.
    /// </summary>
    List<CIHelperCombatUnitStatus> statusHelperInstances = new List<CIHelperCombatUnitStatus>();
    /// <summary>
    /// Helpers kept between redraws so status rows reuse objects instead of creating new ones. Pool
    /// instances that a pass does not use are hidden at its end.
    /// </summary>
    List<CIHelperCombatUnitStatus> statusHelperPool = new List<CIHelperCombatUnitStatus>();
    public Transform statusHelperHolder;
    public CIHelperCombatUnitStatus statusHelperPrefab;
    /// <summary>
    /// Vertical distance in pixels between status group rows. With the default 48, the selection
    /// view places three groups at y 0, 48 and 96, and the target view places them at 0, -48 and
    /// -96.
    /// </summary>
    public int statusSpacing = 48;
    /// <summary>
    /// Alpha of the diamond glow drawn behind each status group. statusAlphaFull is the alpha of
    /// the front background square.
    /// </summary>
    public float statusAlphaGlow = 0.35f;
    public float statusAlphaFull = 1f;
    /// <summary>
    /// Color that the stacked background squares behind a status icon fade toward.
    /// statusColorInterpolation caps how far they fade: at 0.5, the rearmost copy moves only
    /// halfway toward it.
    /// </summary>
    public Color statusColorFaded = UtilityColor.WithAlpha(Color.gray, 0.8f);
    public float statusColorInterpolation = 0.5f;

    [SerializeField] [Space(4)] public CIButton pilotButtonStatus;
    [SerializeField] public UISprite pilotSpriteStatus;
    [SerializeField] public UILabel pilotLabelStatus;
    /// <summary>
    /// These three colors give their hue to every widget in pilotStatusWidgetsColored when the
    /// pilot is ejected, concussed or deceased.
    /// </summary>
    [SerializeField] public Color pilotStatusColorEjected;
    [SerializeField] public Color pilotStatusColorConcussed;
    [SerializeField] public Color pilotStatusColorDeceased;
    [SerializeField] public List<UIWidget> pilotStatusWidgetsColored;

    /// <summary>
    /// Bar for pilot health between the concussion threshold and deployment health. The widgets
    /// below show the trauma above the bar and the concussion margin under it, with pixel heights
    /// scaled to the bar.
    /// </summary>
    [SerializeField] [Space(4)] public CIHelperUnitInfoBarSingle pilotBarHelperHealth;
    public UIWidget pilotBarWidgetAbove;
    public UIWidget pilotBarWidgetBelow;
    public UIWidget pilotBarWidgetDeath;
    public UILabel pilotBarLabelAbove;
    public UILabel pilotBarLabelBelow;

    [Header("Unit loadout")]
    [SerializeField] [Space(8)] public UIHideable loadoutHideable;
    [SerializeField] public UILabel loadoutLabel;
    [SerializeField] public UISprite loadoutSpriteSecondary;
    [SerializeField] public UISprite loadoutSpritePrimary;
    [SerializeField] [Space(4)] public Transform loadoutHolder;
    /// <summary>
    /// OnCoreRedraw picks between these the same way it picks the pilot holder position.
    /// statusHolder then copies the y of whichever was chosen.
    /// </summary>
    [SerializeField] public Vector3 loadoutHolderPosPilotIdentified = new Vector3(290f, 0f, 0f);
    [SerializeField] public Vector3 loadoutHolderPosPilotUnknown = new Vector3(258f, 0f, 0f);

    [SerializeField] [Space(4)] public GameObject uncrewedStatusHolder;
    [SerializeField] public UISprite uncrewedStatusSpriteBackground;
    [SerializeField] public UISprite uncrewedStatusSpriteIcon;
    [SerializeField] public UILabel uncrewedStatusLabel;

    [SerializeField] [Space(4)] public CIButton buttonTargetWarning;

    [Header("Unit layout")]
    [SerializeField] [Space(8)] public UIHideable layoutHideable;
    [SerializeField] public UILabel layoutLabelIntegrityCurrent;
    [SerializeField] public UILabel layoutLabelIntegrityFull;
    [SerializeField] public UILabel layoutLabelBarrierCurrent;
    [SerializeField] public UILabel layoutLabelBarrierFull;
    [SerializeField] public UILabel layoutLabelSocket;
    /// <summary>
    /// Alpha of a socket's blueprint sprite while its bar is hovered. Every other socket's sprite
    /// uses layoutAlphaIdle, which is also the starting alpha set in Awake.
    /// </summary>
    [SerializeField] [Space(4)] public float layoutAlphaHover = 1f;
    [SerializeField] public float layoutAlphaIdle = 0.7f;

    [SerializeField] [Space(4)] public GameObject layoutHolderSocketActive;
    [SerializeField] public GameObject layoutHolderSocketDestroyed;

    [Header("Unit core")]
    [SerializeField] [Space(8)] public UIHideable coreHideable;
    [SerializeField] public UILabel coreLabelHeader;
    [SerializeField] public UILabel coreLabelSubtitle;
    [SerializeField] public UILabel coreLabelLevel;
    /// <summary>
    /// coreLabelHeader moves to the first position when a role definition is found for the unit and
    /// to the second when none is.
    /// </summary>
    [SerializeField] [Space(4)] public Vector3 coreLabelHeaderPosRoleIdentified;
    [SerializeField] public Vector3 coreLabelHeaderPosRoleUnknown;

    [SerializeField] [Space(4)] public GameObject coreClassesHolder;
    [SerializeField] public UISprite coreSpriteStatWeight;
    [SerializeField] public UISprite coreSpriteStatSpeed;
    [SerializeField] public UISprite coreSpriteRole;
    [SerializeField] public CIButton coreButtonStatWeight;
    [SerializeField] public CIButton coreButtonStatSpeed;
    [SerializeField] public CIButton coreButtonRole;
    [SerializeField] public CIButton coreButtonFocus;
    [SerializeField] public CIButton coreButtonFocusUncrewed;

    [SerializeField] [Space(4)] public GameObject coreHolderBarrierCharge;
    [SerializeField] public CIBar coreBarBarrierCharge;
    [SerializeField] public CIBar coreBarBarrierCooldown;
    [SerializeField] public UILabel coreLabelBarrierCooldown;
    [SerializeField] public UISprite coreSpriteBarrierRegeneration;
    /// <summary>
    /// Position of the barrier charge holder. The standalone offset is used for units with the
    /// system blueprint, whose charge bar is hidden.
    /// </summary>
    [SerializeField] public Vector3 coreBarrierPosNormal = Vector3.zero;
    [SerializeField] public Vector3 coreBarrierPosStandalone = new Vector3(-70, 33f, 0f);

    [SerializeField] [Space(4)] public Transform coreHolderBar;
    /// <summary>
    /// OnPartPresenceRedraw places coreHolderBar: at Left when the left equipment part is
    /// damageable, at LeftAndBack when the back part is damageable too, and at Main otherwise.
    /// </summary>
    [SerializeField] public Vector3 coreHolderBarPosMain = new Vector3(12f, 36f, 0f);
    [SerializeField] public Vector3 coreHolderBarPosLeft = new Vector3(50f, 36f, 0f);
    [SerializeField] public Vector3 coreHolderBarPosLeftAndBack = new Vector3(40f, 36f, 0f);

    // ===== shared =====

    [Header("Shared")]
    [SerializeField] [Space(8)] public List<UIWidget> widgetsFactionColored;

    /// <summary>
    /// One entry per socket. Awake adds each entry to a dictionary keyed by socket, so every socket
    /// string must be unique and not null.
    /// </summary>
    [SerializeField] public List<LinkForSocket> links;

    [Serializable]
    public class LinkForSocket
    {
        /// <summary>
        /// Must match the socket names given to OnPartStateRedraw and GetPartInUnit, such as
        /// "core", "back" or "equipment_left".
        /// </summary>
        public string socket;
        public CIHelperUnitInfoBar helperBar;
        public CIHelperUnitInfoBlueprint helperBlueprint;
    }

    /// <summary>
    /// Replaces coreHolderBar for units whose blueprint key is UnitBlueprintKeys.system.
    /// barCoreStandaloneLocked shows when such a unit has the "flag_no_damage_in" tag.
    /// </summary>
    [SerializeField] public CIHelperUnitInfoBar barCoreStandalone;
    [SerializeField] public GameObject barCoreStandaloneLocked;

    /// <summary>
    /// When set, the selection and redraw paths write Debug.Log lines that describe which redraw
    /// was chosen and why.
    /// </summary>
    [SerializeField] [Space(4)] public bool logUpdates;

    /// <summary>
    /// Popup key that the target warning click and hover show over each unit that owns a warning
    /// action.
    /// </summary>
    public string targetWarningPopup = "vision_entry";

    /// <summary>
    /// Persistent ID of the unit on display, or IDUtility.invalidID when there is none. Every
    /// redraw looks the unit up by this ID, and several redraws skip entities whose ID differs from
    /// it.
    /// </summary>
    private int unitPersistentID = IDUtility.invalidID;
    /// <summary>
    /// Blueprint key whose socket tooltips and sprites were last applied. Those are rebuilt only
    /// when the key changes.
    /// </summary>
    private string unitBlueprintLast = string.Empty;
    /// <summary>
    /// Socket whose bar was hovered last. OnPartStateRedraw refreshes the layout readout only for
    /// this socket.
    /// </summary>
    private string unitSocketLast = string.Empty;
    /// <summary>
    /// Built from links in Awake so that a socket string can be resolved to its bar and blueprint
    /// helper.
    /// </summary>
    private Dictionary<string, LinkForSocket> linksPerSocket = new Dictionary<string, LinkForSocket>();
    /// <summary>
    /// Holds the same indices as widgetsFactionColored. The core redraw reads entry i for widget i,
    /// so the two lists must stay the same length.
    /// </summary>
    private List<Color> widgetColorsOriginal = new List<Color>();
    /// <summary>
    /// Distinct combat IDs of the units whose actions trigger a target warning on the displayed
    /// unit. RefreshTargetWarning fills it and the warning button's click and hover read it.
    /// </summary>
    private List<int> unitCombatIDsWarningOwners = new List<int>();

    /// <summary>
    /// Reused buffers. sb holds each tooltip in OnCoreRedraw, each one copied out with ToString
    /// before the next Clear. sb1 and sb2 hold the status names and remaining durations.
    /// </summary>
    private StringBuilder sb = new StringBuilder();
    private StringBuilder sb1 = new StringBuilder();
    private StringBuilder sb2 = new StringBuilder();

    private bool rightLast;
    /// <summary>
    /// Cached loadout state. loadoutUsedLast records whether an undamaged side weapon exists, and
    /// loadoutVisibleLast combines that with the feature unlock. Both let hover-end and feature
    /// refreshes restore the loadout without looking up the unit again.
    /// </summary>
    private bool loadoutVisibleLast;
    private bool loadoutUsedLast;

    /// <summary>
    /// Pending delayed full redraw started by OnUnitSelection. It is stopped before a new request
    /// or an exit so that a stale redraw cannot fire later.
    /// </summary>
    private Coroutine coroutineDelayedUnitUpdate;

    /// <summary>
    /// Registers the instance, looks up the shared bar colors once, wires button callbacks, builds
    /// the socket dictionary and takes the color snapshot. All of this must be done before any
    /// redraw runs.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        if (selection)
        {
            instanceSelection = this;
        }
        else
        {
            instanceTarget = this;
        }

        linksPerSocket.Clear();

        // These integrity and barrier colors are looked up once and given to the standalone bar
        // and to every socket bar alike.
        var colorIntegrityIdle = DataHelperUI.GetColor("unitInfo_IntegrityColorIdle");
        var colorIntegrityRepairing = DataHelperUI.GetColor("unitInfo_IntegrityColorRepair");
        var colorIntegrityDamaged = DataHelperUI.GetColor("unitInfo_IntegrityColorDamage");

        var colorBarrierIdle = DataHelperUI.GetColor("unitInfo_BarrierColorIdle");
        var colorBarrierRepairing = DataHelperUI.GetColor("unitInfo_BarrierColorRepair");
        var colorBarrierDamaged = DataHelperUI.GetColor("unitInfo_BarrierColorDamage");

        // Both focus buttons appear only in the selection view, and both move the camera to the
        // selected unit.
        if (coreButtonFocus != null)
        {
            coreButtonFocus.gameObject.SetActive(selection);
            coreButtonFocus.callbackOnClick = new UICallback(CombatUIUtility.MoveCameraToSelectedUnit);
        }

        if (coreButtonFocusUncrewed != null)
        {
            coreButtonFocusUncrewed.gameObject.SetActive(selection);
            coreButtonFocusUncrewed.callbackOnClick = new UICallback(CombatUIUtility.MoveCameraToSelectedUnit);
        }

        if (buttonTargetWarning != null)
        {
            buttonTargetWarning.callbackOnClick = new UICallback(OnTargetWarningClick);
            buttonTargetWarning.callbackOnHoverStart = new UICallback(OnTargetWarningHover);
        }

        if (barCoreStandalone != null)
        {
            // The standalone core bar has hover handlers that open the core part's customization
            // info, in place of the socket layout swap that normal bars use.
            CIButton button = barCoreStandalone.button;
            button.callbackOnHoverStart = new UICallback(CoreHoverStart);
            button.callbackOnHoverEnd = new UICallback(CoreHoverEnd);

            CIBar barIntegrity = barCoreStandalone.barIntegrity;
            // With highlightChanges set, the bar shows its positive color for repairs and its
            // negative color for damage for 0.3 seconds, then returns to colorIdle.
            barIntegrity.highlightChanges = true;
            barIntegrity.highlightDuration = 0.3f;
            barIntegrity.colorIdle = colorIntegrityIdle;
            barIntegrity.colorPositive = colorIntegrityRepairing;
            barIntegrity.colorNegative = colorIntegrityDamaged;

            CIBar barBarrier = barCoreStandalone.barBarrier;
            barBarrier.highlightChanges = true;
            barBarrier.highlightDuration = 0.3f;
            barBarrier.colorIdle = colorBarrierIdle;
            barBarrier.colorPositive = colorBarrierRepairing;
            barBarrier.colorNegative = colorBarrierDamaged;
        }

        for (int i = 0; i < links.Count; i++)
        {
            LinkForSocket link = links[i];
            // Dictionary.Add throws on a duplicate or null socket key, which would stop Awake
            // before the remaining links and the color snapshot are processed.
            linksPerSocket.Add(link.socket, link);

            if (link.helperBar != null)
            {
                CIButton button = link.helperBar.button;
                // The socket string goes into the callback as its argument. BarHoverStart casts it
                // back to a string to find which part was hovered.
                button.callbackOnHoverStart = new UICallback(BarHoverStart, link.socket);
                button.callbackOnHoverEnd = new UICallback(BarHoverEnd);

                CIBar barIntegrity = link.helperBar.barIntegrity;
                barIntegrity.highlightChanges = true;
                barIntegrity.highlightDuration = 0.3f;
                barIntegrity.colorIdle = colorIntegrityIdle;
                barIntegrity.colorPositive = colorIntegrityRepairing;
                barIntegrity.colorNegative = colorIntegrityDamaged;

                CIBar barBarrier = link.helperBar.barBarrier;
                barBarrier.highlightChanges = true;
                barBarrier.highlightDuration = 0.3f;
                barBarrier.colorIdle = colorBarrierIdle;
                barBarrier.colorPositive = colorBarrierRepairing;
                barBarrier.colorNegative = colorBarrierDamaged;
            }

            if (link.helperBlueprint != null)
            {
                // Blueprint sprites start with the intact color at idle alpha. The hover handlers
                // later change only the alpha, and part redraws change only the color.
                link.helperBlueprint.spritePart.color = DataHelperUI.GetColor("unitInfo_BlueprintIntact").WithAlpha(layoutAlphaIdle);
            }
        }

        // Takes the widgets' colors as they are at Awake, before any tinting, so that recolors
        // never build on one another.
        widgetColorsOriginal.Clear();
        for (int i = 0; i < widgetsFactionColored.Count; i++)
        {
            UIWidget widget = widgetsFactionColored[i];
            widgetColorsOriginal.Add(widget.color);
        }
    }

    /// <summary>
    /// Picks a random owner from the warning list, moves the camera to that owner and shows the
    /// warning popup over it. An empty list or a missing entity ends the click without action.
    /// </summary>
    void OnTargetWarningClick()
    {
        if (unitCombatIDsWarningOwners == null || unitCombatIDsWarningOwners.Count == 0)
            return;

        int combatID = unitCombatIDsWarningOwners.GetRandomEntry();
        var entity = IDUtility.GetCombatEntity(combatID);
        if (entity == null)
            return;

        CombatUIUtility.MoveCameraToUnit(combatID);
        CIViewCombatPopups.AddPopup(targetWarningPopup, true, entity);

        AudioUtility.CreateAudioEvent("ui_boss_target_unit_hover");
    }

    void OnTargetWarningHover()
    {
        // Shows the warning popup over every owner that still resolves to a combat entity. Owners
        // that no longer exist are skipped.
        foreach (int combatID in unitCombatIDsWarningOwners)
        {
            var entity = IDUtility.GetCombatEntity(combatID);
            if (entity == null)
                continue;

            CIViewCombatPopups.AddPopup(targetWarningPopup, true, entity);
        }
    }

    /// <summary>
    /// Skips base entry when the view has already entered, so that repeated redraws do not run the
    /// entry sequence again.
    /// </summary>
    public override void TryEntry()
    {
        if (entered)
            return;

        base.TryEntry();
    }

    #region Updates

    /// <summary>
    /// Runs only while the view is entered. It eases two alphas each frame toward targets that
    /// OnBarrierStateRedraw sets.
    /// </summary>
    protected void Update()
    {
        if (!entered)
            return;

        // The targets are 0.25 or 0 for the regeneration sprite and 1 or 0 for the cooldown label.
        // Each target is clamped to 0–1 before smoothing, so the sprites fade in and out rather
        // than popping.
        coreSpriteBarrierRegeneration.alpha = UtilityEasing.SmoothOverTime(coreSpriteBarrierRegeneration.alpha, Mathf.Clamp01(barrierRegenerationAlphaTarget), 0.1f, 1f, true);
        coreLabelBarrierCooldown.alpha = UtilityEasing.SmoothOverTime(coreLabelBarrierCooldown.alpha, Mathf.Clamp01(barrierCooldownAlphaTarget), 0.1f, 1f, true);
    }

    #endregion

    /// <summary>
    /// Written only by OnBarrierStateRedraw and read every frame by Update.
    /// </summary>
    private float barrierRegenerationAlphaTarget;
    private float barrierCooldownAlphaTarget;

    /// <summary>
    /// Applies feature unlocks without redrawing the unit. The root holder follows
    /// "feature_combat_ui". The loadout section is shown only if the last presence redraw found a
    /// usable side weapon and the loadout feature is unlocked.
    /// </summary>
    public void RefreshFeatureDependentUI()
    {
        bool featureUIVisible = OverworldUtility.IsFeatureUnlocked("feature_combat_ui");
        holderRoot.SetActive(featureUIVisible);

        bool featureUnitLoadoutVisible = OverworldUtility.IsFeatureUnlocked("feature_combat_unit_loadout");
        loadoutVisibleLast = loadoutUsedLast && featureUnitLoadoutVisible;
        loadoutHideable.SetVisible(loadoutVisibleLast); // Active only if the feature is unlocked and there are parts missing
    }

    /// <summary>
    /// Cancels any pending delayed redraw so that it cannot reopen the view after exit. It then
    /// turns off the PilotView that matches this instance and exits.
    /// </summary>
    public void OnExitRequest()
    {
        if (coroutineDelayedUnitUpdate != null)
        {
            Co.StopAndClear(ref coroutineDelayedUnitUpdate);
        }

        PilotView.Get(selection ? "combatSelection" : "combatTarget").SetActive(false);
        TryExit();
    }

    public void OnUnitSelection(PersistentEntity unitPersistent)
    {
        // A null unit clears the stored ID, so that ID-guarded refreshes such as
        // RefreshTargetWarning return early, and then closes the view.
        if (unitPersistent == null)
        {
            unitPersistentID = IDUtility.invalidID;
            OnExitRequest();
            return;
        }

        // Any redraw scheduled for an earlier unit is cancelled first, so that only the latest
        // request draws.
        if (coroutineDelayedUnitUpdate != null)
        {
            Co.StopAndClear(ref coroutineDelayedUnitUpdate);
        }

        // Force immediate redraw if the target hasn't changed
        if (unitPersistentID == unitPersistent.id.id)
        {
            if (logUpdates)
            {
                Debug.Log($"Unit info | Received request for unit {IDUtility.ToLog(unitPersistent)} that is already displayed, triggering immediate full redraw");
            }

            OnFullRedraw();
            return;
        }

        // The ID is stored before any redraw is scheduled. The delayed OnFullRedraw looks the unit
        // up by this field, so it draws the newest unit.
        unitPersistentID = unitPersistent.id.id;

        // When the view is closed there is nothing to animate out, so the redraw runs at once and
        // OnFullRedraw enters the view itself.
        if (!entered)
        {
            if (logUpdates)
            {
                Debug.Log($"Unit info | Received request for unit {IDUtility.ToLog(unitPersistent)}, view not currently entered, triggering immediate full redraw");
            }

            OnFullRedraw();
        }
        else
        {
            // The hide duration is read before TryExit. The delay then matches the exit animation,
            // and the redraw and entry start once the old content has faded.
            float durationAtStart = hideableMainHolder.duration;

            TryExit();

            // The sub-sections are hidden at the same time so they do not show the old unit while
            // the panel fades. OnFullRedraw shows them again.
            pilotHideable.SetVisible(false);
            coreHideable.SetVisible(false);
            loadoutHideable.SetVisible(false);

            coroutineDelayedUnitUpdate = Co.Delay(durationAtStart, OnFullRedraw);

            if (logUpdates)
            {
                Debug.Log($"Unit info | Scheduling delayed full redraw for unit {IDUtility.ToLog(unitPersistent)}");
            }
        }
    }

    /// <summary>
    /// Draws every part of the panel for the stored unit, entering the view first if needed. It
    /// runs directly or as the delayed callback that OnUnitSelection schedules.
    /// </summary>
    public void OnFullRedraw()
    {
        if (!entered)
        {
            TryEntry();
        }

        // Clearing the handle here marks that no delayed redraw is pending, whether this call came
        // from the coroutine or directly.
        coroutineDelayedUnitUpdate = null;

        var unitPersistent = IDUtility.GetPersistentEntity(unitPersistentID);
        var unit = IDUtility.GetLinkedCombatEntity(unitPersistent);

        if (logUpdates)
        {
            Debug.Log($"Unit info | Performing full redraw for unit: {IDUtility.ToLog(unitPersistent)}");
        }

        // All three sections are shown first. OnPartPresenceRedraw later sets the loadout section
        // again from its weapon check and feature unlock.
        pilotHideable.SetVisible(true);
        coreHideable.SetVisible(true);
        loadoutHideable.SetVisible(true);

        // OnCoreRedraw goes first because it sets the pilot holders, the positions of the loadout
        // and status holders, and the faction tint that the later redraws build on.
        OnCoreRedraw(unitPersistent);
        OnPartPresenceRedraw(unitPersistent);

        OnPilotStateRedraw(unitPersistent);
        OnStatusRedraw(unitPersistent);

        // Each socket is redrawn with loadoutRedraw false, so the hover layout readout is not
        // refreshed seven times during a full redraw.
        OnPartStateRedraw(unitPersistent, "core", false);
        OnPartStateRedraw(unitPersistent, "secondary", false);
        OnPartStateRedraw(unitPersistent, "optional_left", false);
        OnPartStateRedraw(unitPersistent, "optional_right", false);
        OnPartStateRedraw(unitPersistent, "equipment_left", false);
        OnPartStateRedraw(unitPersistent, "equipment_right", false);
        OnPartStateRedraw(unitPersistent, "back", false);

        OnBarrierStateRedraw(unitPersistent);
        OnBarrierChargeRedraw(unitPersistent);

        var pilot = unitPersistent.GetLinkedPilot();
        // The pilot render view matches this instance's role. It is given the pilot and combat
        // unit, and updateRender is false.
        var pilotView = PilotView.Get(selection ? "combatSelection" : "combatTarget");
        pilotView.SetActive(true);
        pilotView.OnPilotChanged(
            pilot: pilot,
            appearanceOverride: null,
            inMech: true,
            updateRender: false,
            personalityOverride: null,
            unitCombat: unit,
            animationSpeedOverride: -1f);

        // The static portrait is hidden on every full redraw, and the pilot feed texture is used
        // instead.
        pilotTexturePortrait.gameObject.SetActive(false);
    }

    #region UnitBlueprintData

    /// <summary>
    /// Fills the pilot block, the developer tooltips, the core labels, the faction tint, the socket
    /// tooltips, the level and role, and finally refreshes the target warning. It needs a
    /// persistent unit tagged as a unit with a blueprint link.
    /// </summary>
    public void OnCoreRedraw(PersistentEntity unitPersistent)
    {
        if (unitPersistent == null || !unitPersistent.isUnitTag || !unitPersistent.hasDataLinkUnitBlueprint)
            return;

        var unit = IDUtility.GetLinkedCombatEntity(unitPersistent);
        var pilot = unitPersistent.GetLinkedPilot();

        bool friendly = CombatUIUtility.IsUnitFriendly(unitPersistent); // Friendly, hostile, hangar
        bool controllable = unit.isPlayerControllable; // Controllable, locked
        bool disposable = ScenarioUtility.IsUnitDisplayedAsDisposable(unitPersistent); // Disposable, non-disposable

        // Tint selection: friendly, controllable and disposable gives Allied; friendly and
        // controllable gives Friendly; friendly but not controllable gives Locked; not friendly
        // but showing a scenario tag gives Objective; any other unit gives Enemy.
        string colorName = "unitOverlayTintEnemy";
        if (friendly)
        {
            if (controllable)
            {
                if (disposable)
                {
                    colorName = "unitOverlayTintAllied";
                }
                else
                {
                    colorName = "unitOverlayTintFriendly";
                }
            }
            else
            {
                colorName = "unitOverlayTintLocked";
            }
        }
        else if (ScenarioUtility.IsUnitTagDisplayed(unit))
        {
            colorName = "unitOverlayTintObjective";
        }

        bool developerMode = DataShortcuts.debug.developerMode;
        Color color = DataHelperUI.GetColor(colorName);
        // The tint is converted to HSB so that only its hue, and whether it has any saturation,
        // carry over to the widgets.
        HSBColor colorHSB = new HSBColor(color);

        // Stays false for uncrewed units, so their loadout holder and ID holder use the unknown
        // layout.
        bool pilotIdentified = false;

        if (unit.isUnitUncrewed)
        {
            pilotHolderUncrewed.SetActive(true);
            pilotHolderFull.SetActive(false);
        }
        else
        {
            pilotHolderUncrewed.SetActive(false);
            pilotHolderFull.SetActive(true);

            // The health bar needs stats, concussion inputs and current health on the pilot. If
            // any is missing, the bar and its tooltip keep whatever they last showed.
            bool pilotHealthValid = pilot != null && pilot.hasPilotStats && pilot.hasPilotConcussionInputs && pilot.hasPilotHealth;

            if (pilotHealthValid)
            {
                float healthLimit = pilot.pilotStats.healthLimit;
                float healthCurrent = pilot.pilotHealth.f;
                float healthInitial = pilot.pilotConcussionInputs.healthOrigin;
                float healthConcussion = pilot.pilotConcussionInputs.concussionThreshold;
                bool concussionImpossible = healthConcussion <= 0f;

                // The bar runs from the concussion threshold up to deployment health. With a
                // deployment health of 40, a threshold of 10 and a current health of 25, the limit
                // is 30 and the value is 15.
                float healthCurrentVisible = healthInitial - healthConcussion;
                float healthRaw = healthCurrent - healthConcussion;

                var barProgress = pilotBarHelperHealth.bar;
                barProgress.valueLimit = Mathf.CeilToInt(healthCurrentVisible);
                barProgress.valueRaw = Mathf.CeilToInt(healthRaw);
                pilotBarHelperHealth.Refresh();

                // The widget above the bar appears when deployment health is below the stat limit.
                // Its label shows the limit minus current health: with a limit of 50 and 25
                // current, that is 25.
                bool hasAboveBar = healthInitial < healthLimit;
                pilotBarWidgetAbove.gameObject.SetActive(hasAboveBar);
                if (hasAboveBar)
                {
                    float traumaAboveBar = healthLimit - healthCurrent;
                    // Height is 64 pixels per full visible range times the trauma, clamped to
                    // 2–62, plus 1. With 25 trauma over a range of 30, round(53.33) gives 53 and
                    // the height is 54. Max(1, range) avoids division by zero.
                    int heightAboveBar = Mathf.Clamp(Mathf.RoundToInt(64f / Mathf.Max(1f, healthCurrentVisible) * traumaAboveBar), 2, 62) + 1;
                    pilotBarWidgetAbove.height = heightAboveBar;
                    pilotBarLabelAbove.text = Mathf.RoundToInt(traumaAboveBar).ToString();
                }

                // A threshold of zero or less means the pilot cannot be concussed and dies
                // instead, so the widget under the bar is hidden. With a threshold of 10 over a
                // range of 30, its height is 21 + 1 = 22.
                bool hasBelowBar = !concussionImpossible;
                pilotBarWidgetBelow.gameObject.SetActive(hasBelowBar);
                if (hasBelowBar)
                {
                    float traumaDeath = healthConcussion;
                    int heightBelowBar = Mathf.Clamp(Mathf.RoundToInt(64f / Mathf.Max(1f, healthCurrentVisible) * traumaDeath), 2, 62) + 1;
                    pilotBarWidgetBelow.height = heightBelowBar;
                    pilotBarLabelBelow.text = Mathf.RoundToInt(traumaDeath).ToString();
                }

                // Only the selection view writes the health tooltip. It gives a death warning or a
                // health description, then the maximum, deployment and visible health lines.
                if (selection)
                {
                    sb.Clear();

                    if (concussionImpossible)
                    {
                        sb.Append("[b]");
                        sb.Append(Txt.Get("ui_combat", "pilot_risk_death", screen: false));
                        sb.Append("[/b]\n\n");
                        if (friendly)
                            sb.Append(Txt.Get("ui_combat", "pilot_risk_death_desc_friendly", screen: false));
                        else
                            sb.Append(Txt.Get("ui_combat", "pilot_risk_death_desc_enemy", screen: false));
                    }
                    else
                    {
                        if (friendly)
                            sb.Append(Txt.Get("ui_combat", "pilot_health_desc_friendly", screen: false));
                        else
                            sb.Append(Txt.Get("ui_combat", "pilot_health_desc_enemy", screen: false));
                    }

                    sb.Append("\n");
                    // The maximum health line appears only for friendly pilots whose limit differs
                    // from their deployment health, so for enemies the tooltip starts at
                    // deployment health.
                    if (friendly && !UtilityMath.RoughlyEqual(healthLimit, healthInitial))
                    {
                        sb.Append("\n");
                        sb.Append(Mathf.CeilToInt(healthLimit));
                        sb.Append("[aa] — ");
                        sb.Append(Txt.Get("ui_combat", "pilot_health_max", screen: false));
                        sb.Append("[ff]");
                    }
                    sb.Append("\n");
                    sb.Append(Mathf.CeilToInt(healthInitial));
                    sb.Append("[aa] — ");
                    sb.Append(Txt.Get("ui_combat", "pilot_health_deployment", screen: false));
                    sb.Append("[ff]");
                    sb.Append("\n");
                    sb.Append(Mathf.CeilToInt(healthCurrentVisible));
                    sb.Append("[aa] — ");
                    if (concussionImpossible)
                        sb.Append(Txt.Get("ui_combat", "pilot_health_damage_death", screen: false));
                    else
                        sb.Append(Txt.Get("ui_combat", "pilot_health_damage_concussion", screen: false));
                    sb.Append("[ff]");

                    barProgress.tooltipColor = color.WithAlpha(0.5f);
                    barProgress.tooltipColorCustom = true;
                    barProgress.tooltipHeader = Txt.Get("ui_combat", "pilot_health_tooltip_header", screen: false);
                    barProgress.tooltipContent = sb.ToString();
                }
            }

            // Pilot developer info shows only in developer mode, in the selection view, and with
            // valid health data.
            bool showPilotInfo = developerMode && pilotHealthValid && selection;
            pilotButtonDeveloperInfo.gameObject.SetActive(showPilotInfo);
            if (showPilotInfo)
            {
                sb.Clear();
                sb.Append("[aa]Pilot ID: [ff]");
                sb.Append(pilot.id.id);
                sb.Append("\n[aa]Internal name: [ff]");
                sb.Append(pilot.nameInternal.s);

                if (pilot.hasPilotPersonality)
                {
                    sb.Append("\n[aa]Personality: [ff]");
                    sb.Append(pilot.pilotPersonality.key);
                }

                if (pilot.isKnockedOut)
                {
                    sb.Append("\n[aa]Knocked out[ff]");
                }

                if (pilot.isDeceased)
                {
                    sb.Append("\n[aa]Deceased[ff]");
                }

                var pilotIdentification = pilot.pilotIdentification;
                sb.Append($"\n\n[aa]Callsign index: [ff]");
                sb.Append(pilotIdentification.callsignIndex);
                sb.Append($"\n[aa]Callsign override: [ff]");
                sb.Append(pilotIdentification.callsignOverride);
                sb.Append($"\n[aa]Name indexes: [ff]");
                sb.Append(pilotIdentification.nameIndexPrimary);
                sb.Append($", ");
                sb.Append(pilotIdentification.nameIndexSecondary);
                sb.Append($"\n[aa]Name override: [ff]");
                sb.Append(pilotIdentification.nameOverride);

                if (pilot.hasPilotAppearance)
                {
                    var dataAppearance = pilot.pilotAppearance.data;
                    sb.Append("\n\n");
                    sb.Append(UnitUtilities.GetPilotAppearanceTooltip(dataAppearance));
                }

                pilotButtonDeveloperInfo.tooltipColor = color.WithAlpha(0.5f);
                pilotButtonDeveloperInfo.tooltipColorCustom = true;
                pilotButtonDeveloperInfo.tooltipContent = sb.ToString();
                pilotButtonDeveloperInfo.tooltipHeader = "Dev. info";
            }

            // The second identification string becomes the header and the first the subtitle.
            TextUtility.GetPilotIdentificationText(pilot, out string pilotTextName1, out string pilotTextName2);

            pilotLabelHeader.text = pilotTextName2;
            pilotLabelSubtitle.text = pilotTextName1;

            // The pilot counts as identified for friendly, non-disposable units once the pilot
            // identifiers feature is unlocked. The flag also sets the positions of the loadout
            // holder and the ID holder further down.
            pilotIdentified = friendly && !disposable && OverworldUtility.IsFeatureUnlocked("feature_combat_pilot_identifiers");
            pilotHolderFull.transform.localPosition = pilotIdentified ? pilotHolderPosPilotIdentified : pilotHolderPosPilotUnknown;
        }

        #region Instance details

        // Unit developer info shows in developer mode and only in the selection view. It lists
        // both the persistent and the combat ID.
        bool showInstanceInfo = developerMode && selection;
        unitButtonDeveloperInfo.gameObject.SetActive(showInstanceInfo);
        if (showInstanceInfo)
        {
            sb.Clear();

            // P-ID being always linked to this widget is more useful overall, it should be consistent with equipment part customization details
            sb.Append("[aa]Unit ID: P-ID [ff]");
            sb.Append(unitPersistent.id.id);
            sb.Append("[aa], C-ID [ff]");
            sb.Append(unit.id.id);

            sb.Append("\n[aa]Internal name: [ff]");
            sb.Append(unitPersistent.nameInternal.s);

            if (unit.isAIControllable)
            {
                if (unit.hasAIBehaviorKey)
                {
                    sb.Append("\nAI: ");
                    sb.Append(unit.aIBehaviorKey.key);
                }

                if (unit.hasAITargetingProfileKey)
                {
                    sb.Append("\nTargeting: ");
                    sb.Append(unit.aITargetingProfileKey.key);
                }
            }

            if (unitPersistent.hasUnitIdentification)
            {
                if (!string.IsNullOrEmpty(unitPersistent.unitIdentification.nameOverride))
                {
                    sb.Append($"\n[aa]Name override: [ff]");
                    sb.Append(unitPersistent.unitIdentification.nameOverride);
                }

                sb.Append($"\n[aa]Name index: [ff]");
                sb.Append(unitPersistent.unitIdentification.nameIndex);
                sb.Append($"\n[aa]Name serial: [ff]");
                sb.Append(unitPersistent.unitIdentification.nameSerial);
                sb.Append($"\n[aa]Role: [ff]");
                sb.Append(unitPersistent.unitIdentification.role);
            }

            if (unit.hasUnitScenarioTags && unit.unitScenarioTags.tags.Count > 0)
            {
                sb.Append($"\n\n[aa]Scenario tags: [ff]\n");
                sb.Append(unit.unitScenarioTags.tags.ToStringFormatted(true, null, true, prefix: "- "));
            }

            if (unitPersistent.hasStatMultipliers && unitPersistent.statMultipliers.multipliers.Count > 0)
            {
                sb.Append("\n\n[aa]Stat multipliers: [ff]\n");
                sb.Append(unitPersistent.statMultipliers.multipliers.ToStringFormattedKeyValuePairs(true, null, prefix: "- "));
            }

            // Each part line gives the socket, the preset key (or "?"), the part ID, and the level
            // and rating when present. Each subsystem appears indented beneath its part with its
            // hardpoint.
            var parts = EquipmentUtility.GetPartsInUnit(unitPersistent);
            if (parts != null && parts.Count > 0)
            {
                sb.Append("\n\n[aa]Parts: [ff]");

                foreach (var part in parts)
                {
                    sb.Append("\n[aa]- ");
                    sb.Append(part.partParentUnit.socket);
                    sb.Append($": [ff]");
                    sb.Append(part.hasDataKeyPartPreset ? part.dataKeyPartPreset.s : "?");
                    sb.Append("[aa] (");
                    sb.Append(part.id.id);
                    sb.Append(")[ff]");

                    if (part.hasLevel)
                    {
                        sb.Append(" - L");
                        sb.Append(part.level.i);
                    }

                    if (part.hasRating)
                    {
                        sb.Append(" - R");
                        sb.Append(part.rating.i);
                    }

                    var subsystems = EquipmentUtility.GetSubsystemsInPart(part);
                    if (subsystems != null && subsystems.Count > 0)
                    {
                        foreach (var subsystem in subsystems)
                        {
                            sb.Append("\n   [aa]- ");
                            sb.Append(subsystem.subsystemParentPart.hardpoint);
                            sb.Append($": [ff]");
                            sb.Append(subsystem.hasDataKeySubsystem ? subsystem.dataKeySubsystem.s : "?");
                            sb.Append("[aa] (");
                            sb.Append(subsystem.id.id);
                            sb.Append(")[ff]");
                        }
                    }
                }
            }

            unitButtonDeveloperInfo.tooltipColor = color.WithAlpha(0.5f);
            unitButtonDeveloperInfo.tooltipColorCustom = true;
            unitButtonDeveloperInfo.tooltipContent = sb.ToString();
            unitButtonDeveloperInfo.tooltipHeader = "Dev. info";
        }

        #endregion

        // The role comes from the unit identification. If no role definition is found, the role
        // button is hidden and the header moves to the unknown-role position.
        var roleDefinition = DataMultiLinker<DataContainerUnitRole>.GetEntry(unitPersistent.unitIdentification.role, false);
        bool roleIdentified = roleDefinition != null;

        loadoutHolder.localPosition = pilotIdentified ? loadoutHolderPosPilotIdentified : loadoutHolderPosPilotUnknown;
        // The status holder keeps x at 0 but takes the loadout holder's y, so both rows stay
        // aligned whichever layout was chosen.
        statusHolder.transform.localPosition = new Vector3(0f, loadoutHolder.localPosition.y, 0f);

        // Unit ID gets disabled if it's not displayed due to missing feature unlock or if it's displayed in the core section instead
        if (pilotHolderID.activeSelf != pilotIdentified)
            pilotHolderID.SetActive(pilotIdentified);

        // Core label (type only if missing an actual name)

        var dataBlueprint = unitPersistent.dataLinkUnitBlueprint.data;
        string textCore = dataBlueprint.textName;

        // A non-empty textTypeProc on the unit preset replaces the blueprint's name in the
        // subtitle.
        var dataPreset = unitPersistent.hasDataKeyUnitPreset ? DataMultiLinker<DataContainerUnitPreset>.GetEntry(unitPersistent.dataKeyUnitPreset.s, false) : null;
        if (dataPreset != null && dataPreset.textTypeProc != null && !string.IsNullOrEmpty(dataPreset.textTypeProc.s))
        {
            textCore = dataPreset.textTypeProc.s;
        }

        string textName = TextUtility.GetUnitIdentificationText(unitPersistent);
        coreLabelHeader.text = textName;
        coreLabelSubtitle.text = textCore;

        // Faction color

        for (int i = 0, iLimit = widgetsFactionColored.Count; i < iLimit; i++)
        {
            // Each widget starts from its stored original. Its hue is set to the tint's hue, and
            // its saturation is kept unless the tint is almost grey (saturation 0.01 or less), in
            // which case it drops to 0. Brightness is never changed.
            UIWidget widget = widgetsFactionColored[i];
            Color widgetColor = widgetColorsOriginal[i];
            HSBColor widgetColorAdjusted = new HSBColor(widgetColor);
            widgetColorAdjusted.h = colorHSB.h;
            widgetColorAdjusted.s = colorHSB.s > 0.01f ? widgetColorAdjusted.s : 0f;
            widgetColor = widgetColorAdjusted.ToColor();
            widget.color = widgetColor;
        }

        // Sockets

        if (selection)
        {
            // Socket tooltip text and blueprint sprites are rebuilt only when the blueprint
            // changes. Sockets that the blueprint does not define keep their previous settings.
            string key = dataBlueprint.key;
            if (!string.Equals(key, unitBlueprintLast))
            {
                unitBlueprintLast = unitPersistent.dataKeyUnitBlueprint.s;

                foreach (var kvp in linksPerSocket)
                {
                    string socket = kvp.Key;
                    LinkForSocket link = kvp.Value;

                    var socketInfo = dataBlueprint.GetPartSocketInfo(socket);
                    if (socketInfo == null)
                        continue;

                    var buttonHelper = link.helperBar != null ? link.helperBar.button : null;
                    if (buttonHelper != null)
                    {
                        buttonHelper.tooltipUsed = true;
                        buttonHelper.tooltipFromLibrary = false;
                        buttonHelper.tooltipHeader = socketInfo.textName;
                        buttonHelper.tooltipContent = socketInfo.textDesc;
                    }

                    var spriteHelper = link.helperBlueprint != null ? link.helperBlueprint.spritePart : null;
                    if (spriteHelper != null)
                    {
                        spriteHelper.spriteName = socketInfo.blueprintSpriteName;
                        // A socket whose blueprint gives no sprite name has its blueprint sprite
                        // turned off.
                        spriteHelper.gameObject.SetActive(!string.IsNullOrEmpty(spriteHelper.spriteName));
                    }
                }
            }

            // Tooltip offsets are set on every redraw. Each tooltip opens from its button's
            // centre, half the widget's width and height away, with a bottom-left pivot.
            foreach (var kvp in linksPerSocket)
            {
                LinkForSocket link = kvp.Value;
                var buttonHelper = link.helperBar != null ? link.helperBar.button : null;
                if (buttonHelper != null)
                {
                    var widget = buttonHelper.widget;
                    float offsetAmount = widget.width * 0.5f;
                    float height = widget.height * 0.5f;
                    buttonHelper.tooltipOffset = new Vector3(offsetAmount, height);
                    buttonHelper.tooltipPivot = UIWidget.Pivot.BottomLeft;
                }   
            }

            // The focus, stat and role buttons share the tint at half alpha as their tooltip color
            // in the selection view.
            var tooltipColor = color.WithAlpha(0.5f);
            coreButtonFocus.tooltipColor = tooltipColor;
            coreButtonFocusUncrewed.tooltipColor = tooltipColor;
            coreButtonStatSpeed.tooltipColor = tooltipColor;
            coreButtonStatWeight.tooltipColor = tooltipColor;
            coreButtonRole.tooltipColor = tooltipColor;
        }

        // Level

        string level = Mathf.RoundToInt(DataHelperStats.GetAverageUnitLevel(unitPersistent, false)).ToString();
        // The level label shows the average unit level rounded to the nearest whole number.
        coreLabelLevel.text = level;

        // Class
        
        bool featureUnitClassesVisible = OverworldUtility.IsFeatureUnlocked("feature_combat_unit_classes");
        // The level label appears only once the unit classes feature is unlocked, even though its
        // text is set above in either case.
        coreLabelLevel.gameObject.SetActive(featureUnitClassesVisible);
        coreLabelHeader.transform.localPosition = roleIdentified ? coreLabelHeaderPosRoleIdentified : coreLabelHeaderPosRoleUnknown;
        if (coreButtonRole.gameObject.activeSelf != roleIdentified)
            coreButtonRole.gameObject.SetActive(roleIdentified);

        if (roleIdentified)
        {
            string roleName = roleDefinition.textName;
            string roleDesc = roleDefinition.textDesc;

            bool roleNameValid = !string.IsNullOrEmpty(roleDefinition.textName);
            bool roleDescValid = !string.IsNullOrEmpty(roleDefinition.textDesc);
            // The role tooltip is used only in the selection view and only when the role has a
            // name or a description.
            bool roleTooltipValid = (roleNameValid || roleDescValid) && selection;

            coreSpriteRole.spriteName = roleDefinition.icon;
            coreButtonRole.tooltipUsed = roleTooltipValid;
            if (roleTooltipValid)
            {
                // A unit that belongs to a composite can override the role's tooltip name. The
                // composite block's description is added in bold after the role's own description.
                DataBlockUnitComposite blockComposite = null;
                if (unit.hasUnitCompositeLink)
                {
                    var dataComposite = DataMultiLinker<DataContainerUnitComposite>.GetEntry(unit.unitCompositeLink.blueprintKey, false);
                    if (dataComposite != null && dataComposite.layoutProcessed != null && dataComposite.layoutProcessed.units != null)
                    {
                        dataComposite.layoutProcessed.units.TryGetValue(unit.unitCompositeLink.unitKey, out blockComposite);
                    }
                }

                if (blockComposite != null)
                {
                    if (blockComposite.textName != null && !string.IsNullOrEmpty(blockComposite.textName.s))
                        roleName = blockComposite.textName.s;
                    if (blockComposite.textDesc != null && !string.IsNullOrEmpty(blockComposite.textDesc.s))
                        roleDesc = roleDesc + "\n\n[b]" + blockComposite.textDesc.s + "[/b]";
                }

                coreButtonRole.tooltipHeader = roleName;
                // An empty description is shown as a dash, so the tooltip never has empty content.
                coreButtonRole.tooltipContent = !string.IsNullOrEmpty(roleDesc) ? roleDesc : "—";
            }
        }

        // Target warning

        RefreshTargetWarning();
    }

    /// <summary>
    /// Shows or hides the target warning button for the displayed unit. The button can only appear
    /// in the selection view while no simulation is running.
    /// </summary>
    public void RefreshTargetWarning()
    {
        // With the view closed, no unit stored, or no combat entity, the button keeps its current
        // state.
        if (!entered || unitPersistentID == IDUtility.invalidID)
            return;

        var persistentEntity = IDUtility.GetPersistentEntity(unitPersistentID);
        var combatEntity = IDUtility.GetLinkedCombatEntity(persistentEntity);

        if (combatEntity == null)
            return;

        var combatContext = Contexts.sharedInstance.combat;

        if (buttonTargetWarning != null)
        {
            bool simulationInProgress = combatContext.Simulating;
            bool focusWarningActive = false;

            if (selection && !simulationInProgress)
            {
                var actions = ScenarioUtility.GetTargetWarningActionsForUnit(combatEntity.id.id);
                
                // The list is rebuilt from the current warning actions with each owner added once,
                // so an owner with several such actions is still counted once.
                unitCombatIDsWarningOwners.Clear();
                foreach (var actionEntity in actions)
                {
                    int ownerCombatID = actionEntity.actionOwner.combatID;

                    if (!unitCombatIDsWarningOwners.Contains(ownerCombatID))
                    {
                        unitCombatIDsWarningOwners.Add(ownerCombatID);
                    }
                }

                // When at least one owner exists, a sound plays and a pulse popup is placed on the
                // button 0.3 seconds later.
                focusWarningActive = unitCombatIDsWarningOwners.Count > 0;
                if (focusWarningActive)
                {
                    AudioUtility.CreateAudioEvent("ui_boss_target_unit");
                    Co.Delay(0.3f, DelayedPopupTarget);
                }
            }

            buttonTargetWarning.gameObject.SetActive(focusWarningActive);
        }
    }

    /// <summary>
    /// Places a "center_expand" popup on the warning button's widget if the button still exists.
    /// </summary>
    void DelayedPopupTarget()
    {
        if (buttonTargetWarning != null)
        {
            CIViewSharedPopups.AddPopupOnWidget(buttonTargetWarning.widget, Vector3.zero, keyCenter: "center_expand");
        }
    }

    /// <summary>
    /// Sets the weight and speed class icons, the position of the core bar, and the loadout icons
    /// and label from the unit's side and back parts.
    /// </summary>
    public void OnPartPresenceRedraw(PersistentEntity unitPersistent)
    {
        var unit = IDUtility.GetLinkedCombatEntity(unitPersistent);

        if (unitPersistent == null || unit == null)
            return;

        // Units with the system blueprint have no class icons or loadout. Both are hidden and the
        // method returns before any part lookup.
        bool isStandalone = unitPersistent.dataKeyUnitBlueprint.s == UnitBlueprintKeys.system;
        bool featureClassVisible = !isStandalone && OverworldUtility.IsFeatureUnlocked("feature_combat_unit_classes");
        bool featureLoadoutVisible = OverworldUtility.IsFeatureUnlocked("feature_combat_unit_loadout");

        if (isStandalone)
        {
            coreClassesHolder.SetActive(false);
            loadoutHideable.SetVisible(false);
            return;
        }

        coreClassesHolder.SetActive(true);
        coreSpriteStatSpeed.gameObject.SetActive(featureClassVisible);
        coreSpriteStatWeight.gameObject.SetActive(featureClassVisible);

        if (featureClassVisible)
        {
            // A unit without a weight class index is treated as index 1.
            var weightClass = DataHelperStats.GetWeightClassFromIndex(unit.hasWeightClassIndex ? unit.weightClassIndex.i : 1);
            
            if (selection)
            {
                var defaultEntryWeightClass = DataMultiLinker<DataContainerUnitStat>.GetEntry("drv_weight_class");
                // If no weight class is found, the tooltip falls back to the "drv_weight_class"
                // stat entry and then to "?". The speed tooltip below falls back the same way.
                coreButtonStatWeight.tooltipHeader = weightClass != null ? weightClass.textName : defaultEntryWeightClass != null ? defaultEntryWeightClass.textName : "?";
                coreButtonStatWeight.tooltipContent = weightClass != null && weightClass.textDesc != null ? weightClass.textDesc.s : defaultEntryWeightClass != null ? defaultEntryWeightClass.textDesc : "?";
            }

            coreSpriteStatWeight.spriteName = weightClass != null ? weightClass.icon : "s_icon_l32_cross";
            // The speed class comes from the unit's cached "drv_speed" stat.
            var speedClass = DataHelperStats.GetSpeedClass(DataHelperStats.GetCachedStatForUnit("drv_speed", unitPersistent, false, false));
            if (selection)
            {
                var defaultEntrySpeedClass = DataMultiLinker<DataContainerUnitStat>.GetEntry("drv_speed");
                coreButtonStatSpeed.tooltipHeader = speedClass == null ? (defaultEntrySpeedClass == null ? "?" : defaultEntrySpeedClass.textName) : speedClass.textName;
                coreButtonStatSpeed.tooltipContent = speedClass == null || speedClass.textDesc == null ? (defaultEntrySpeedClass == null ? "?" : defaultEntrySpeedClass.textDesc) : speedClass.textDesc.s;
            }
            coreSpriteStatSpeed.spriteName = speedClass != null ? speedClass.icon : "s_icon_l32_cross";
        }

        var activeSideWeaponEntity = EquipmentUtility.GetPartInUnit(unitPersistent, "equipment_left");
        var activeSideWeaponMirroredEntity = EquipmentUtility.GetPartInUnit(unitPersistent, "equipment_right");
        var activeSubWeaponEntity = EquipmentUtility.GetPartInUnit(unitPersistent, "back");

        bool hasActiveSideWeapon = activeSideWeaponEntity != null;
        bool hasActiveSideWeaponMirrored = activeSideWeaponMirroredEntity != null;
        bool hasActiveSubWeapon = activeSubWeaponEntity != null;

        // Only the left equipment and back parts move the core bar. The damageable check on the
        // right equipment part does not affect the position.
        bool mainBarWithSideDamageable = hasActiveSideWeapon? (EquipmentUtility.IsPartTaggedAs(activeSideWeaponEntity, "type_damageable")) : false;
        bool mainBarWithSubDamageable = hasActiveSideWeaponMirrored ? (EquipmentUtility.IsPartTaggedAs(activeSideWeaponMirroredEntity, "type_damageable")) : false;
        bool mainBarWithSubClosestDamageable = hasActiveSubWeapon ? (EquipmentUtility.IsPartTaggedAs(activeSubWeaponEntity, "type_damageable")) : false;

        // For example, a damageable left part with no damageable back part puts the bar at Left; a
        // damageable back part on its own leaves it at Main.
        if (mainBarWithSideDamageable)
        {
            if (mainBarWithSubClosestDamageable)
            {
                coreHolderBar.transform.localPosition = coreHolderBarPosLeftAndBack;
            }
            else
            {
                coreHolderBar.transform.localPosition = coreHolderBarPosLeft;
            }
        }
        else
        {
            coreHolderBar.transform.localPosition = coreHolderBarPosMain;
        }

        // The right equipment part counts as the selected weapon and the left part as the other
        // one. A wrecked part counts as absent.
        bool activeSideSelected = hasActiveSideWeaponMirrored && !activeSideWeaponMirroredEntity.isWrecked;
        string weaponNameSelected = string.Empty;
        string weaponIconSelected = string.Empty;

        if (activeSideSelected)
        {
            weaponNameSelected = DataHelperEquipment.GetEquipmentGroupName(activeSideWeaponMirroredEntity);
            weaponIconSelected = DataHelperEquipment.GetEquipmentGroupIcon(activeSideWeaponMirroredEntity);
        }

        bool activeSideOther = hasActiveSideWeapon && !activeSideWeaponEntity.isWrecked;
        string weaponNameOther = string.Empty;
        string weaponIconOther = string.Empty;

        if (activeSideOther)
        {
            weaponNameOther = DataHelperEquipment.GetEquipmentGroupName(activeSideWeaponEntity);
            weaponIconOther = DataHelperEquipment.GetEquipmentGroupIcon(activeSideWeaponEntity);
        }

        // The cached state lets hover-end and feature refreshes bring the loadout back without
        // repeating this check.
        loadoutUsedLast = activeSideOther || activeSideSelected;
        loadoutVisibleLast = loadoutUsedLast && featureLoadoutVisible;
        loadoutHideable.SetVisible(loadoutVisibleLast); // Active only if the feature is unlocked and there are parts missing

        string activeTextStr = string.Empty;
        // With both weapons, the right icon is primary and the left icon sits after it. The label
        // joins the two group names with the localized join word.
        if (activeSideSelected)
        {
            loadoutSpritePrimary.spriteName = weaponIconSelected;
            loadoutSpritePrimary.MakePixelPerfect();

            loadoutSpriteSecondary.enabled = activeSideOther;
            if (activeSideOther)
            {
                loadoutSpriteSecondary.spriteName = weaponIconOther;
                loadoutSpriteSecondary.MakePixelPerfect();

                // The secondary icon goes 8 pixels to the right of the primary icon's x plus its
                // width. A primary at x 0 that is 32 wide puts it at x 40, on the same y.
                loadoutSpriteSecondary.transform.localPosition = new Vector3(loadoutSpritePrimary.transform.localPosition.x + loadoutSpritePrimary.width + 8f, loadoutSpritePrimary.transform.localPosition.y, 0f);
            }
            activeTextStr = activeSideOther ? weaponNameSelected + " " + Txt.Get("ui_overworld", "roster_unit_tooltip6_join") + " " + weaponNameOther : weaponNameSelected;
        }
        else if (activeSideOther)
        {
            loadoutSpritePrimary.spriteName = weaponIconOther;
            loadoutSpritePrimary.MakePixelPerfect();

            loadoutSpriteSecondary.enabled = false;

            activeTextStr = weaponNameOther;
        }
        // When neither weapon exists the label is empty and the section is hidden, but the sprites
        // keep their previous icons.
        loadoutLabel.text = activeTextStr;
    }

    /// <summary>
    /// Hides the warning button whenever simulation starts or stops. Once simulation stops, it
    /// waits 5 frames and then rebuilds the warning for the stored unit.
    /// </summary>
    public void OnAnyUnitSimulationChange(bool simulating)
    {
        if (buttonTargetWarning != null)
            buttonTargetWarning.gameObject.SetActive(false);

        if (!simulating)
        {
            Co.DelayFrames(5, RefreshTargetWarning);
        }
    }

    /// <summary>
    /// Refreshes the pilot state of the stored unit, skipping when the view is closed or no unit is
    /// stored.
    /// </summary>
    public void OnAnyPilotStateRedraw()
    {
        if (!entered || unitPersistentID == IDUtility.invalidID)
            return;

        var unitPersistent = IDUtility.GetPersistentEntity(unitPersistentID);

        OnPilotStateRedraw(unitPersistent: unitPersistent, fullRedrawRequired: false);
    }

    /// <summary>
    /// Refreshes the pilot health bar and the faded-pilot status block. It ignores any entity other
    /// than the one displayed, and it can hand off to a full redraw instead.
    /// </summary>
    public void OnPilotStateRedraw(PersistentEntity unitPersistent, bool fullRedrawRequired = false)
    {
        if (unitPersistent == null)
            return;

        if (unitPersistentID != unitPersistent.id.id)
            return;

        var unit = IDUtility.GetLinkedCombatEntity(unitPersistent);

        if (unit == null)
            return;

        if (fullRedrawRequired)
        {
            OnFullRedraw();
            return;
        }

        var unitPilotPersistent = unitPersistent.GetLinkedPilot();

        bool controlledByPlayer = CombatUIUtility.IsUnitFriendly(unitPersistent);
        bool validHealthData = unitPilotPersistent != null && unitPilotPersistent.hasPilotConcussionInputs && unitPilotPersistent.hasPilotHealth;

        // The pilot feed stays visible in every state. The fade only adds the status button and
        // recolors widgets on top of it.
        pilotTextureFeed.gameObject.SetActive(true);

        Color colorAccent = DataHelperUI.GetColor(controlledByPlayer ? "unitInfo_AccentFriendly" : "unitInfo_AccentEnemy");

        // The pilot counts as faded when missing, knocked out, dead or ejected, when the unit is
        // crashing or uncrewed, or while a replay is active.
        bool pilotFaded = unitPilotPersistent == null || unitPilotPersistent.isKnockedOut || unitPilotPersistent.isDeceased || unitPilotPersistent.isEjected || unit.isCrashing || CombatReplayHelper.activeLast || unit.isUnitUncrewed;
        // A pilot who can still act but has a concussion threshold of zero or less shows the death
        // warning widget under the bar.
        bool pilotHealthWarning = !pilotFaded && unitPilotPersistent.hasPilotConcussionInputs && unitPilotPersistent.pilotConcussionInputs.concussionThreshold <= 0f;
        bool pilotInfoVisible = validHealthData && OverworldUtility.IsFeatureUnlocked("feature_combat_pilot_health") && !pilotFaded;

        // Each toggle here checks activeSelf first and calls SetActive only when the state
        // actually changes.
        if (pilotBarHelperHealth.gameObject.activeSelf != pilotInfoVisible)
            pilotBarHelperHealth.gameObject.SetActive(pilotInfoVisible);
        if (pilotInfoVisible)
        {
            float healthCurrent = unitPilotPersistent.pilotHealth.f;
            float healthInitial = unitPilotPersistent.pilotConcussionInputs.healthOrigin;
            float healthConcussion = unitPilotPersistent.pilotConcussionInputs.concussionThreshold;

            float healthCurrentVisible = healthInitial - healthConcussion;
            float healthRaw = healthCurrent - healthConcussion;

            var barProgress = pilotBarHelperHealth.bar;
            barProgress.valueLimit = Mathf.CeilToInt(healthCurrentVisible);
            barProgress.valueRaw = Mathf.CeilToInt(healthRaw);
            pilotBarHelperHealth.Refresh();
        }

        // The status button appears only when the pilot is faded, and the highlight only when not.
        if (pilotButtonStatus.gameObject.activeSelf != pilotFaded)
            pilotButtonStatus.gameObject.SetActive(pilotFaded);
        if (pilotHolderHighlight.activeSelf == pilotFaded)
            pilotHolderHighlight.SetActive(!pilotFaded);

        if (pilotBarWidgetDeath.gameObject.activeSelf != pilotHealthWarning) 
            pilotBarWidgetDeath.gameObject.SetActive(pilotHealthWarning);

        if (pilotFaded)
        {
            string iconSprite = null;
            string statusText = null;
            string descText = null;
            string subtitleText = null;

            Color colorStatus = colorAccent;

            bool featureVisible = true;
            // Causes are checked in order: no pilot or ejected (uncrewed units get their own
            // text), then deceased, then knocked out, then replay. Any other faded case gets the
            // crashed text.
            if (unitPilotPersistent == null || unitPilotPersistent.isEjected)
            {
                if (unit.isUnitUncrewed)
                {
                    colorStatus = pilotStatusColorDeceased;
                    iconSprite = "s_icon_l32_proximity_observation";
                    statusText = Txt.Get("ui_combat", "pilot_status_uncrewed_header", screen: false);
                    subtitleText = Txt.Get("ui_combat", "pilot_status_uncrewed_subheader", screen: false);
                    descText = Txt.Get("ui_combat", "pilot_status_uncrewed_desc", screen: false);
                }
                else
                {   
                    colorStatus = pilotStatusColorEjected;
                    iconSprite = "s_icon_l32_pilot_escape3";
                    statusText = Txt.Get("ui_combat", "pilot_status_ejected_header", screen: false);
                    subtitleText = Txt.Get("ui_combat", "pilot_status_ejected_subheader", screen: false);
                    if (controlledByPlayer)
                        descText = Txt.Get("ui_combat", "pilot_status_ejected_desc_friendly", screen: false);
                    else
                        descText = Txt.Get("ui_combat", "pilot_status_ejected_desc_enemy", screen: false);
                }
            }
            else if (unitPilotPersistent.isDeceased)
            {
                colorStatus = pilotStatusColorDeceased;
                iconSprite = "s_icon_l32_pilot_death";
                statusText = Txt.Get("ui_combat", "pilot_status_deceased_header", screen: false);
                subtitleText = Txt.Get("ui_combat", "pilot_status_deceased_subheader", screen: false);
                // A deceased pilot gets the core-destruction text if the unit is wrecked and the
                // concussion text otherwise, each worded for friend or enemy.
                if (unitPersistent.isWrecked)
                {
                    if (controlledByPlayer)
                        descText = Txt.Get("ui_combat", "pilot_status_deceased_core_desc_friendly", screen: false);
                    else
                        descText = Txt.Get("ui_combat", "pilot_status_deceased_core_desc_enemy", screen: false);
                }
                else
                {
                    if (controlledByPlayer)
                        descText = Txt.Get("ui_combat", "pilot_status_deceased_concussion_desc_friendly", screen: false);
                    else
                        descText = Txt.Get("ui_combat", "pilot_status_deceased_concussion_desc_enemy", screen: false);
                }
            }
            else if (unitPilotPersistent.isKnockedOut)
            {
                colorStatus = pilotStatusColorConcussed;
                iconSprite = "s_icon_l32_spec_concussion";
                statusText = Txt.Get("ui_combat", "pilot_status_concussion_header", screen: false);
                subtitleText = Txt.Get("ui_combat", "pilot_status_concussion_subheader", screen: false);
                if (controlledByPlayer)
                    descText = Txt.Get("ui_combat", "pilot_status_concussion_desc_friendly", screen: false);
                else
                    descText = Txt.Get("ui_combat", "pilot_status_concussion_desc_enemy", screen: false);
            }
            else if (CombatReplayHelper.activeLast)
            {
                // During a replay the status tooltip is turned off and only the icon and the
                // default subtitle are shown.
                featureVisible = false;

                colorStatus = pilotStatusColorEjected;
                iconSprite = "s_icon_l32_proximity_sensor";
                subtitleText = Txt.Get("ui_combat", "pilot_status_default", screen: false);
            }
            else
            {
                colorStatus = pilotStatusColorDeceased;
                iconSprite = "s_icon_l32_add_new";
                statusText = Txt.Get("ui_combat", "pilot_status_crashed_header", screen: false);
                subtitleText = Txt.Get("ui_combat", "pilot_status_crashed_subheader", screen: false);
                descText = Txt.Get("ui_combat", "pilot_status_crashed_desc", screen: false);
            }

            // The status tooltip takes the chosen header, description and status color at half
            // alpha.
            pilotButtonStatus.tooltipUsed = featureVisible;
            pilotButtonStatus.tooltipHeader = statusText;
            pilotButtonStatus.tooltipContent = descText;
            pilotButtonStatus.tooltipColor = UtilityColor.WithAlpha(colorStatus, 0.5f);

            pilotSpriteStatus.spriteName = iconSprite;
            pilotLabelStatus.text = subtitleText;

            // Every status widget keeps its current saturation and brightness and takes the status
            // color's hue.
            HSBColor colorStatusHSB = new HSBColor(colorStatus);
            for (int i = 0; i < pilotStatusWidgetsColored.Count; i++)
            {
                UIWidget widget = pilotStatusWidgetsColored[i];
                Color widgetColor = widget.color;
                HSBColor widgetColorAdjusted = new HSBColor(widgetColor);
                widgetColorAdjusted.h = colorStatusHSB.h;
                widgetColor = widgetColorAdjusted.ToColor();
                widget.color = widgetColor;
            }
        }
    }

    /// <summary>
    /// Rebuilds the status stack: name and time-left labels, layered sprites for each group, and a
    /// pooled tooltip helper for each group. It returns early without a combat unit.
    /// </summary>
    public void OnStatusRedraw(PersistentEntity unitPersistent)
    {
        var unit = IDUtility.GetLinkedCombatEntity(unitPersistent);
        if (unit == null)
            return;

        var statusesGrouped = UnitStatusUtility.GetStatusStatesGrouped(unitPersistent, true);
        bool statusesVisible = statusesGrouped != null && statusesGrouped.Count > 0;
        // During a replay the holder still follows whether statuses exist, but its contents are
        // not rebuilt. The last drawn stack stays on screen.
        bool statusesVisibleCurrently = statusesVisible && !CombatReplayHelper.activeLast;

        if (statusHolder.activeSelf != statusesVisible)
            statusHolder.SetActive(statusesVisible);

        if (!statusesVisibleCurrently)
            return;

        sb1.Clear();
        sb2.Clear();
        statusSpriteCollection.Clear();
        statusHelperInstances.Clear();
        // Prepares the helper pool for this pass. poolIndex goes by reference through each fetch
        // and is then handed to HideUnusedPoolInstances.
        UIHelper.PrepareForPoolIteration(ref statusHelperPool, out var poolParent, out var poolLimitActive, out int poolIndex);

        var combatContext = Contexts.sharedInstance.combat;
        // Without a simulation time, time is 0, so remaining durations show as full.
        float simulationTime = combatContext.hasSimulationTime ? combatContext.simulationTime.f : 0f;

        bool first = true;
        int lastIndex = statusesGrouped.Count - 1;
        int statusCounter = 0;

        // Groups are read from last to first, which puts the last group at the top of the text
        // labels.
        for (int i = lastIndex; i >= 0; i--)
        {
            var statusGroup = statusesGrouped[i];
            var statusRepresentative = statusGroup.stateFirst;
            var statusDefinition = statusRepresentative.definition;

            if (statusDefinition != null)
            {
                if (first)
                {
                    first = false;
                }
                else
                {
                    sb1.Append("\n");
                    sb2.Append("\n");
                }

                sb1.Append(statusDefinition.textName);
                if (statusGroup.count > 1)
                {
                    sb1.Append(" ✕ ");
                    sb1.Append(statusGroup.count);
                }

                // A timed status shows its time left with two decimals: durationFull minus the
                // time since it started. For example, 4 minus (10 − 7) gives "1.00".
                if (statusRepresentative.durationFull > 0f)
                {
                    float durationElapsed = simulationTime - statusRepresentative.timeOnStart;
                    float durationRemaining = statusRepresentative.durationFull - durationElapsed;
                    sb2.Append(durationRemaining.ToString("F2"));
                }

                // Each group gets its own block of 30 sprite depths. The glow sits 200 below the
                // block, the stacked copies just below it, the base at 0, the timer ring at 10–11
                // and the icon at 12.
                int baseCount = i * 30;
                // The selection view stacks rows upward from y 0 by index. The target view stacks
                // them downward, so in both views the last group sits at y 0.
                float yOffset = selection ? i * statusSpacing : (lastIndex - i) * -statusSpacing;

                statusSpriteCollection.AddSprite(baseCount - 200, "s_glow_diamond_m", new Vector2(16f, yOffset), 128f, 64f, UtilityColor.WithAlpha(statusDefinition.color, statusAlphaGlow), new Vector2(0.5f, 0.5f), 0f, UIBasicSprite.Type.Simple, UIBasicSprite.Flip.Nothing, 1f, UIBasicSprite.FillDirection.Horizontal, false, true);
                if (statusGroup.count > 1)
                {
                    // At most two extra copies are drawn behind a stacked status, shifted 8 pixels
                    // per step. For a count of 3 or more, the copy at 16 fades by 0.5 and the copy
                    // at 8 by 0.25, with interpolation 0.5.
                    int countMax = Mathf.Min(statusGroup.count, 3);
                    for (int j = countMax - 1; j >= 1; j--)
                    {
                        float t = j / (float)(countMax - 1);
                        statusSpriteCollection.AddSprite(baseCount - j, "s_icon_overlay_bg_01", new Vector2(j * 8, yOffset), 48f, 48f, Color.Lerp(UtilityColor.WithAlpha(statusDefinition.color, statusAlphaFull), statusColorFaded, t * statusColorInterpolation), new Vector2(0.5f, 0.5f), 0f, UIBasicSprite.Type.Simple, UIBasicSprite.Flip.Nothing, 1f, UIBasicSprite.FillDirection.Horizontal, false, true);
                    }
                }
                statusSpriteCollection.AddSprite(baseCount - 0, "s_icon_overlay_bg_01", new Vector2(0f, yOffset), 48f, 48f, UtilityColor.WithAlpha(statusDefinition.color, statusAlphaFull), new Vector2(0.5f, 0.5f), 0f, UIBasicSprite.Type.Simple, UIBasicSprite.Flip.Nothing, 1f, UIBasicSprite.FillDirection.Horizontal, false, true);

                if (statusRepresentative.durationFull > 0f)
                {
                    float durationElapsed = simulationTime - statusRepresentative.timeOnStart;
                    // The ring's fill is the share of time left. With a 4 second status, 1 second
                    // elapsed gives 1 − 1/4 = 0.75, so three quarters of the radial fill is drawn.
                    float t = 1f - durationElapsed / statusRepresentative.durationFull;

                    statusSpriteCollection.AddSprite(baseCount + 10, "s_circle_corner_40_2px", new Vector2(-3f, yOffset - 3f), 48f, 56f, UtilityColor.WithAlpha(Color.black, 0.97f), new Vector2(0.5f, 0.5f), 135f, UIBasicSprite.Type.Simple, UIBasicSprite.Flip.Vertically, 1f, UIBasicSprite.FillDirection.Horizontal, false, true);
                    statusSpriteCollection.AddSprite(baseCount + 11, "s_circle_corner_40_2px", new Vector2(-3f, yOffset - 3f), 48f, 56f, statusDefinition.colorHighlight, new Vector2(0.5f, 0.5f), 135f, UIBasicSprite.Type.Filled, UIBasicSprite.Flip.Vertically, t, UIBasicSprite.FillDirection.Radial360, true, true);
                }

                statusSpriteCollection.AddSprite(baseCount + 12, statusDefinition.icon, new Vector2(0f, yOffset), 32f, 32f, statusDefinition.colorHighlightMax, new Vector2(0.5f, 0.5f), 0f, UIBasicSprite.Type.Simple, UIBasicSprite.Flip.Nothing, 1f, UIBasicSprite.FillDirection.Horizontal, false, true);

                // A pooled helper gives each group a hoverable button for its tooltip, placed at
                // the group's row.
                var statusHelper = UIHelper.GetInstanceFromPool(statusHelperPool, statusHelperPrefab, statusHelperHolder, poolParent, ref poolLimitActive, ref poolIndex);
                statusHelperInstances.Add(statusHelper);

                string statusSourceStr = null;
                var statusSource = statusRepresentative.source;
                // The status source is mapped to localized text. Any source not listed gets the
                // unknown text.
                if (statusSource == UnitStatusSource.Function)
                {
                    statusSourceStr = Txt.Get("ui_combat", "unit_status_source_function", false);
                }
                else if (statusSource == UnitStatusSource.Equipment)
                {
                    statusSourceStr = Txt.Get("ui_combat", "unit_status_source_equipment", false);
                }
                else if (statusSource == UnitStatusSource.Action)
                {
                    statusSourceStr = Txt.Get("ui_combat", "unit_status_source_action", false);
                }
                else if (statusSource == UnitStatusSource.Overheat)
                {
                    statusSourceStr = Txt.Get("ui_combat", "unit_status_source_overheat", false);
                }
                else if (statusSource == UnitStatusSource.Hit)
                {
                    statusSourceStr = Txt.Get("ui_combat", "unit_status_source_hit", false);
                }
                else
                {
                    statusSourceStr = Txt.Get("ui_combat", "unit_status_source_unknown", false);
                }

                string tooltipString = null;
                // When the source text is not empty, the tooltip starts with a source header and
                // the source in bold before the status description. Otherwise it shows only the
                // description.
                if (!string.IsNullOrEmpty(statusSourceStr))
                {
                    string headerLabel = Txt.Get("ui_combat", "unit_status_source_header", false);
                    tooltipString = $"[aa]{headerLabel}:[ff]\n[b]{statusSourceStr}[/b]\n\n{statusDefinition.textDesc}";
                }
                else
                {
                    tooltipString = statusDefinition.textDesc;
                }

                statusHelper.button.tooltipContent = tooltipString;
                statusHelper.button.tooltipColorCustom = true;
                statusHelper.button.tooltipColor = UtilityColor.WithAlpha(statusDefinition.color, 0.3f);

                statusHelper.transform.localPosition = new Vector3(0f, yOffset, 0f);
                statusCounter += 1;
            }
        }

        statusLabelPrimary.text = sb1.ToString();
        statusLabelSecondary.text = sb2.ToString();
        // Pool helpers past the ones used in this pass are hidden, so fewer groups than last time
        // leave no stale buttons.
        UIHelper.HideUnusedPoolInstances(statusHelperPool, poolIndex);
    }

    /// <summary>
    /// Updates one socket's integrity bar and blueprint color. Afterwards it also refreshes the
    /// hover layout readout if that socket is the one last hovered.
    /// </summary>
    public void OnPartStateRedraw(PersistentEntity unitPersistent, string socket, bool loadoutRedraw = true)
    {
        if (unitPersistent == null)
        {
            Debug.Log($"Failed to update unit integrity due to null unit entity");
            return;
        }

        // A stale or different entity is logged and ignored, so redraws meant for another unit
        // cannot overwrite this panel.
        if (unitPersistentID != unitPersistent.id.id)
        {
            Debug.Log($"Failed to update unit integrity due to mismatched ID: {unitPersistentID}");
            return;
        }

        var unit = IDUtility.GetLinkedCombatEntity(unitPersistent);
        
        if (unit == null)
            return;

        CIHelperUnitInfoBar linkBar = null;
        CIHelperUnitInfoBlueprint linkBlueprint = null;
        bool barStandalone = false;

        // Units with the system blueprint draw only their core socket, on the standalone bar.
        // Calls for any other socket return here.
        bool standalone = unitPersistent.dataKeyUnitBlueprint.s == UnitBlueprintKeys.system;

        if (standalone && socket != "core")
        {
            return;
        }

        if (standalone)
        {
            barCoreStandalone.gameObject.SetActive(true);
            coreHolderBar.gameObject.SetActive(false);
            linkBar = barCoreStandalone;
            barStandalone = true;

            // The lock marker follows the "flag_no_damage_in" tag, and the uncrewed status block
            // follows the "flag_no_power" tag.
            barCoreStandaloneLocked.SetActive(ScenarioUtility.IsUnitTagged(unit, "flag_no_damage_in"));
            uncrewedStatusHolder.SetActive(ScenarioUtility.IsUnitTagged(unit, "flag_no_power"));
        }
        else
        {
            barCoreStandalone.gameObject.SetActive(false);
            coreHolderBar.gameObject.SetActive(true);

            // A socket with no configured link is logged with this widget's name and skipped.
            if (!linksPerSocket.ContainsKey(socket))
            {
                Debug.Log($"Failed to find link for socket {socket} on unit info widget {gameObject.name}", gameObject);
                return;
            }
            
            var link = linksPerSocket[socket];
            linkBar = link.helperBar;
            linkBlueprint = link.helperBlueprint;
        }


        // A missing part makes CheckAndFillState return false. The bar and blueprint for that
        // socket are then turned off and their values are left as they were.
        bool validPart = CombatUIUtility.CheckAndFillState(
            partPersistent: EquipmentUtility.GetPartInUnit(unitPersistent, socket),
            valueIntegrity: out float valueIntegrity, limitIntegrity: out float limitIntegrity,
            valueBarrier: out float valueBarrier, limitBarrier: out float limitBarrier);

        bool linkBarExists = linkBar != null;
        bool linkBlueprintExists = linkBlueprint != null;

        if (linkBarExists && linkBar.gameObject.activeSelf != validPart)
            linkBar.gameObject.SetActive(validPart);
        if (linkBlueprintExists && linkBlueprint.gameObject.activeSelf != validPart)
            linkBlueprint.gameObject.SetActive(validPart);

        if (validPart)
        {
            if (linkBarExists)
            {
                linkBar.limitIntegrity = limitIntegrity;
                linkBar.valueIntegrity = valueIntegrity;
                linkBar.limitBarrier = limitBarrier;
                linkBar.valueBarrier = valueBarrier;
                linkBar.Refresh();
            }

            if (linkBlueprintExists)
            {
                // The blueprint turns to the broken color at zero integrity or less. Its current
                // alpha is kept, so the hover highlight stays.
                Color colorSpritePart = DataHelperUI.GetColor(valueIntegrity <= 0f ? "unitInfo_BlueprintBroken" : "unitInfo_BlueprintIntact");

                colorSpritePart = colorSpritePart.WithAlpha(linkBlueprint.spritePart.alpha);

                linkBlueprint.spritePart.color = colorSpritePart;
            }
        }

        // The layout readout is refreshed only for a normal socket bar that matches the last
        // hovered socket, and only when the caller allows it.
        if (loadoutRedraw && !barStandalone && string.Equals(socket, unitSocketLast))
        {
            OnLayoutSocketSelectionRedraw(socket);
        }
    }

    /// <summary>
    /// Sets the alpha targets of the regeneration and cooldown indicators and fills the cooldown
    /// label and bar from the time since the unit was last damaged.
    /// </summary>
    public void OnBarrierStateRedraw(PersistentEntity unitPersistent)
    {
        if (unitPersistent == null)
            return;

        var unit = IDUtility.GetLinkedCombatEntity(unitPersistent);
        if (unit == null)
            return;

        // Regeneration shows only while the unit regenerates, is not wrecked, and is functional.
        bool barrierAvailable = unit.isBarrierRegenerating && !unitPersistent.isWrecked && unitPersistent.isFunctional;

        float barrierRegenerationDelay = DataShortcuts.sim.barrierRegenerationDelay;
        // A delay of roughly zero is treated as 1 second, so the divisions below never divide by
        // zero.
        if (UtilityMath.RoughlyEqual(barrierRegenerationDelay, 0f))
        {
            barrierRegenerationDelay = 1f;
        }

        float lastDamagedTime = unit.hasLastDamagedTime ? unit.lastDamagedTime.t : 0f;
        float timeCurrent = Contexts.sharedInstance.combat.simulationTime.f;

        // This is the time since the last damage. With a 2 second delay, damage at 9 and time 10
        // give 1 second, which is within the delay, so the cooldown shows.
        float barrierRegenerationTimeRemaining = timeCurrent - lastDamagedTime;
        // The cooldown also shows when damage happened at the current time. A unit never damaged
        // counts as damaged at time 0.
        bool barrierRegenerationBlockedByDamage = ((timeCurrent - lastDamagedTime) <= barrierRegenerationDelay && barrierRegenerationTimeRemaining > 0f) || UtilityMath.RoughlyEqual(lastDamagedTime, timeCurrent);
        // At simulation time zero the cooldown is always hidden, even though the time since damage
        // is also zero.
        if (UtilityMath.RoughlyEqual(timeCurrent, 0f))
        {
            barrierRegenerationBlockedByDamage = false;
        }

        // Continuing the example: progress is 1/2 = 0.5 and the cooldown left is 0.5, so the label
        // reads "1.0" with the seconds suffix and the bar shows half.
        float barrierRegenerationProgress = Mathf.Clamp01(barrierRegenerationTimeRemaining / barrierRegenerationDelay);
        float barrierCooldownRemaining = 1f - barrierRegenerationProgress;

        barrierRegenerationAlphaTarget = barrierAvailable ? 0.25f : 0f;
        barrierCooldownAlphaTarget = barrierRegenerationBlockedByDamage ? 1f : 0f;

        float barrierRegenerationTime = barrierRegenerationDelay * barrierCooldownRemaining;
        coreLabelBarrierCooldown.text = $"{barrierRegenerationTime:F1}{Txt.Get("ui_combat", "unit_postfix_seconds", screen: false)}";
        coreBarBarrierCooldown.valueNormalized = barrierCooldownRemaining;
    }

    /// <summary>
    /// Shows the barrier charge holder only when the unit has more than zero repair charges. It
    /// places the holder for standalone or normal units and fills the charge bar for normal units
    /// only.
    /// </summary>
    public void OnBarrierChargeRedraw(PersistentEntity unitPersistent)
    {
        if (unitPersistent == null)
            return;

        bool barrierChargeActive = (unitPersistent.hasUnitBarrierRepairCharges ? unitPersistent.unitBarrierRepairCharges.amount : 0f) > 0f;
        if (coreHolderBarrierCharge.activeSelf != barrierChargeActive)
            coreHolderBarrierCharge.gameObject.SetActive(barrierChargeActive);

        if (!barrierChargeActive)
            return;

        bool isStandalone = unitPersistent.dataKeyUnitBlueprint.s == UnitBlueprintKeys.system;
        Vector3 barrierPosition = isStandalone ? coreBarrierPosStandalone : coreBarrierPosNormal;
        bool barrierChargeBarActive = !isStandalone;

        var barrierTransform = coreHolderBarrierCharge.transform;
        if (barrierTransform.localPosition != barrierPosition)
            barrierTransform.localPosition = barrierPosition;

        if (coreBarBarrierCharge.gameObject.activeSelf != barrierChargeBarActive)
            coreBarBarrierCharge.gameObject.SetActive(barrierChargeBarActive);

        if (barrierChargeBarActive)
        {
            // The charge bar works in integers, so the amounts are scaled by 100. A max of 1.5
            // with 0.75 left gives a limit of 150 and a value of 75.
            coreBarBarrierCharge.valueLimit = Mathf.RoundToInt(unitPersistent.unitBarrierRepairCharges.max * 100);
            coreBarBarrierCharge.valueRaw = Mathf.RoundToInt(unitPersistent.unitBarrierRepairCharges.amount * 100);
        }
    }

    /// <summary>
    /// Fills the hover readout for one socket: current integrity and barrier, and a percentage or
    /// "full" text. A broken part shows only the destroyed holder.
    /// </summary>
    private void OnLayoutSocketSelectionRedraw(string socket)
    {
        var unitPersistent = IDUtility.GetPersistentEntity(unitPersistentID);
        if (unitPersistent == null)
            return;

        var partPersistent = EquipmentUtility.GetPartInUnit(unitPersistent, socket);
        
        var partValid = CombatUIUtility.CheckAndFillState(
            partPersistent: partPersistent,
            valueIntegrity: out float valueIntegrity, limitIntegrity: out float limitIntegrity,
            valueBarrier: out float valueBarrier, limitBarrier: out float limitBarrier);

        // A part counts as broken when it is wrecked or at zero integrity. Active and destroyed
        // are exclusive, and a missing part shows neither.
        var partBroken = partValid && (partPersistent.isWrecked || valueIntegrity <= 0f);
        var partActive = partValid && !partBroken;
        var partVisible = partValid && partBroken;

        if (layoutHolderSocketActive.activeSelf != partActive)
            layoutHolderSocketActive.SetActive(partActive);

        if (layoutHolderSocketDestroyed.activeSelf != partVisible)
            layoutHolderSocketDestroyed.gameObject.SetActive(partVisible);

        if (!partActive)
            return;

        bool hasBarrier = limitBarrier > 0f;

        layoutLabelIntegrityCurrent.text = $"{Mathf.RoundToInt(valueIntegrity)}";
        // Integrity shows "full" when the value roughly equals the limit and a rounded percentage
        // otherwise: 30 of 120 reads 25%.
        layoutLabelIntegrityFull.text = UtilityMath.RoughlyEqual(valueIntegrity, limitIntegrity)
            ? Txt.Get("ui_combat", "unit_health_full", screen: false)
            : $"{Mathf.RoundToInt(100f * valueIntegrity / limitIntegrity)}%";

        // A part with no barrier limit shows a dash and the "none" text instead of barrier
        // numbers.
        layoutLabelBarrierCurrent.text = hasBarrier
            ? $"{Mathf.RoundToInt(valueBarrier)}"
            : $"—";
        layoutLabelBarrierFull.text = hasBarrier
            ? UtilityMath.RoughlyEqual(valueBarrier, limitBarrier)
                ? Txt.Get("ui_combat", "unit_health_full", screen: false)
                : $"%{Mathf.RoundToInt(100f * valueBarrier / limitBarrier)}"
            :  Txt.Get("ui_combat", "unit_health_none", screen: false);
    }

    #endregion

    /// <summary>
    /// Shows the layout readout for the hovered socket in place of the pilot and loadout sections,
    /// highlights that socket's blueprint, and opens the customization info for its part.
    /// </summary>
    private void BarHoverStart(object arg)
    {
        // The argument is the socket string bound in Awake. Anything else is ignored.
        string socket = arg as string;
        if (socket == null)
            return;

        layoutHideable.SetVisible(true);
        pilotHideable.SetVisible(false);
        loadoutHideable.SetVisible(false);

        // The socket is stored so that later redraws of this socket keep the open readout up to
        // date.
        unitSocketLast = socket;
        OnLayoutSocketSelectionRedraw(socket);

        foreach (var kvp in linksPerSocket)
        {
            string socketLoop = kvp.Key;
            LinkForSocket link = kvp.Value;

            // The hovered socket's blueprint takes the hover alpha and all others the idle alpha,
            // while each keeps its intact or broken color.
            float alpha = string.Equals(socket, socketLoop) ? layoutAlphaHover : layoutAlphaIdle;

            bool blueprintExists = link.helperBlueprint != null;

            if (blueprintExists)
            {
                link.helperBlueprint.spritePart.color = link.helperBlueprint.spritePart.color.WithAlpha(alpha);
            }

            if (!string.Equals(socket, socketLoop))
            {
                if (blueprintExists)
                {
                    var colorSprite = link.helperBlueprint.spritePart.color;
                    link.helperBlueprint.spritePart.color = colorSprite.WithAlpha(layoutAlphaIdle);
                }
            }
        }

        // The socket name comes from the part socket data, or "?" if it has no entry.
        var socketInfo = DataMultiLinker<DataContainerPartSocket>.GetEntry(socket);
        layoutLabelSocket.text = socketInfo != null ? socketInfo.textName : "?";

        var selection = IDUtility.GetPersistentEntity(unitPersistentID);
        if (selection != null)
        {
            var part = EquipmentUtility.GetPartInUnit(selection, socket);
            if (part != null)
            {
                // Opens the customization info for the part in the hovered socket, if the unit and
                // part exist.
                CIViewBaseCustomizationInfo.ins.OnPartRefresh(part.id.id, null, false, true, false);
            }
        }
    }

    /// <summary>
    /// Hides the layout readout, shows the pilot again, and restores the loadout from its cached
    /// visibility instead of showing it unconditionally.
    /// </summary>
    private void BarHoverEnd()
    {
        layoutHideable.SetVisible(false);
        pilotHideable.SetVisible(true);
        loadoutHideable.SetVisible(loadoutVisibleLast);

        CIViewBaseCustomizationInfo.ins.UnpinEverything();
        CIViewBaseCustomizationInfo.ins.TryExit(); // Will be canceled out by pin if there are pinned parts
    }

    /// <summary>
    /// Opens the customization info for the displayed unit's core part when the standalone core bar
    /// is hovered.
    /// </summary>
    private void CoreHoverStart()
    {
        var selection = IDUtility.GetPersistentEntity(unitPersistentID);
        if (selection != null)
        {
            var part = EquipmentUtility.GetPartInUnit(selection, "core");
            if (part != null)
            {
                CIViewBaseCustomizationInfo.ins.OnPartRefresh(part.id.id, null, false, true, false);
            }
        }
    }

    /// <summary>
    /// Clears every pinned part and requests that the customization info exit.
    /// </summary>
    private void CoreHoverEnd()
    {
        CIViewBaseCustomizationInfo.ins.UnpinEverything();
        CIViewBaseCustomizationInfo.ins.TryExit(); // Will be canceled out by pin if there are pinned parts
    }

    /// <summary>
    /// Sends the currently selected persistent entity through OnUnitSelection, if there is one.
    /// </summary>
    private void Test()
    {
        var entityMain = IDUtility.GetSelectedPersistentEntity();
        if (entityMain != null)
        {
            OnUnitSelection(entityMain);
        }
    }
}
