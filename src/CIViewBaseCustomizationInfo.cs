/*
 * Drives the side panel that shows one equipment part or subsystem in detail, optionally compared
 * against a pinned item, across base inventory, unit loadout, workshop, salvage debriefing and
 * combat. Two instances exist, a primary and a secondary, registered in static fields on Awake;
 * SetLocation on the primary docks both to screen anchors and mirrors their layout through
 * ApplyFacing. Hover and pin callbacks funnel into OnPartRefreshWithComparison or
 * OnSubsystemRefresh, which rebuild every child block from entity data and stack them downward
 * with a running pixel offset. The pinned and last-displayed ID fields are shared state: refreshes
 * skip work when they match, and TryExit, favorites and preview pinning reset them to force a
 * redraw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using PhantomBrigade.Data;
using PhantomBrigade;
using Sirenix.OdinInspector;

/// <summary>
/// Handles entity (side) panel with details about unit, parts and subsystems (equipment...).
/// </summary>

public class CIViewBaseCustomizationInfo : CIView, IViewLocalized
{
    // Part and subsystem details displayed on two panels
    //  Typically green one is at the primary location (loadout view) and blue one is at the secondary location (inventory view) when accessing the latter from the former
    public static CIViewBaseCustomizationInfo ins;
    public static CIViewBaseCustomizationInfo insSecondary;

    /// <summary>
    /// Picks the anchor, target offset, facing and detail rules applied in SetLocation;
    /// CombatAction and CombatUnit get identical treatment there apart from their target positions.
    /// </summary>
    public enum Location
    {
        Loadout,
        Inventory,
        Workshop,
        Salvage,
        CombatAction,
        CombatUnit
    }

    public enum IntelLevel
    {
        Full,  // Displays as much as possible
        Scan,   // Displays only things player can see while peeking into a palce not under recon coverage
    }

    /// <summary>
    /// Decides which static slot Awake fills. Only the primary panel redraws the loadout unit,
    /// shows the developer hint and the level upgrade button, and forwards SetLocation to the
    /// secondary; a non-primary panel always shows its context label.
    /// </summary>
    public bool primary = true;

    [Header("Debug")]

    public string loggedStat;
    /// <summary>
    /// When set, every part refresh that gets past the early exits writes one Debug.Log line with
    /// the displayed and compared parts, both IDs, the comparison flag and the compared stat keys.
    /// </summary>
    public bool log;

    // Colors used for neutral, increased and decreased values in stat comparisons
    public Color colorStatNeutral;
    public Color colorStatIncrease;
    public Color colorStatDecrease;

    /// <summary>
    /// Root of the visible panel. UpdateActive eases its local position toward positionTarget, and
    /// SetVisibleTemporarily toggles its GameObject without touching the view's entry state.
    /// </summary>
    public UIWidget holderOffset;
    /// <summary>
    /// Per-location targets copied into positionTarget by SetLocation; as Vector2 values they
    /// convert to Vector3 with z set to 0.
    /// </summary>
    public Vector2 positionLoadout;
    public Vector2 positionInventory;
    public Vector2 positionWorkshop;
    public Vector2 positionSalvage;
    public Vector2 positionCombatAction;
    public Vector2 positionCombatUnit;
    /// <summary>
    /// Default is the zero vector, so if UpdateActive runs before any SetLocation call the holder
    /// eases toward the local origin.
    /// </summary>
    [NonSerialized] private Vector3 positionTarget;
    /// <summary>
    /// True for every location except Loadout and Inventory; when true the block holder is raised
    /// by the total height of the drawn blocks at the end of each refresh.
    /// </summary>
    [NonSerialized] private bool positionPushedUp;

    // Position modifier of the navigation / equipment info holder relative to the blocks placed inside (blocks offset with reference to origin, not holder)
    public Vector3 blockHolderPositionBase = new Vector3(16, 0f, 0f);
    /// <summary>
    /// Repositioned at the end of each refresh to blockHolderPositionBase, plus the accumulated
    /// block height when blockHolderOffset or positionPushedUp is set; with the default base and
    /// 300 px of blocks it lands at (16, 300, 0).
    /// </summary>
    public Transform blockHolder;
    public bool blockHolderOffset;

    public CIHelperLoadoutPartHeader blockHeader;
    public CIHelperLoadoutPartTraits blockTraits;
    public CIHelperLoadoutPartHealth blockHealth;
    public CIHelperLoadoutPartArea blockArea;
    public CIHelperLoadoutPartTimeline blockTimeline;
    public CIHelperLoadoutPartOutputAlt blockOutputAlt;
    public CIHelperLoadoutPartStats blockStats;
    public CIHelperLoadoutPartDescription blockDescription;
    public CIHelperLoadoutPartCost blockCost;
    public CIHelperLoadoutPartSubsystems blockSubsystems;

    // Using multiple string builders instead of one for each output type to avoid unnecessary set/clear/set behaviors when inserting text
    private StringBuilder blockOutputBuilderLeft = new StringBuilder();
    private StringBuilder blockOutputBuilderMid = new StringBuilder();
    private StringBuilder blockOutputBuilderRight = new StringBuilder();

    // Part outputs mapped to model part and then drawn in the block at the end
    private Dictionary<string, float> partOutputBuildups = new Dictionary<string, float>();
    /// <summary>
    /// Output stats that have a positive cached total on the displayed part, sorted by uiPriority
    /// ascending before they are drawn as rows.
    /// </summary>
    private List<DataContainerUnitStat> partOutputStats = new List<DataContainerUnitStat>();

    // Subsystems of the currently displayed part - populated only in customization screens and not in combat or reports
    private Dictionary<DataContainerSubsystemHardpoint, EquipmentEntity> subsystemsInPart = new Dictionary<DataContainerSubsystemHardpoint, EquipmentEntity>();

    /// <summary>
    /// Last location given to SetLocation; read only to tell the subsystems block whether the panel
    /// is in the workshop.
    /// </summary>
    private Location locationLast = Location.Loadout;

    /// <summary>
    /// While bound, part refreshes are ignored and subsystem refreshes close the panel whenever
    /// that inventory is not entered, and ending a hover returns to the pinned part with the
    /// Inventory context.
    /// </summary>
    [NonSerialized] public CIViewInventory inventory;

    /// <summary>
    /// Reset to true by every SetLocation call and lowered only for the two combat locations when
    /// the debug setting for equipment details in combat is off; gates the traits, stats, cost and
    /// subsystems blocks.
    /// </summary>
    private bool locationPermitsDetailsLast = true;
    private bool locationPermitsRandomSubsystems = true;

    /// <summary>
    /// Part the player has locked onto: the comparison baseline for other parts and the part that
    /// level upgrade and favorite act on. IDUtility.invalidID means nothing is pinned.
    /// </summary>
    [ReadOnly, ShowInInspector]
    private int partIDPinned = IDUtility.invalidID;

    /// <summary>
    /// Part currently drawn. Equal IDs let pin and refresh calls skip a rebuild, so any path that
    /// must force a redraw resets this to invalidID first.
    /// </summary>
    [ReadOnly, ShowInInspector]
    private int partIDDisplayedLast = IDUtility.invalidID;

    /// <summary>
    /// Pinned subsystem; it wins over a pinned part when the favorite button is pressed and is the
    /// comparison baseline in OnSubsystemRefresh.
    /// </summary>
    [ReadOnly, ShowInInspector]
    private int subsystemIDPinned = IDUtility.invalidID;

    /// <summary>
    /// Subsystem currently drawn; cleared by part refreshes and TryExit, and checked by
    /// OnSubsystemPinned to decide whether to redraw.
    /// </summary>
    [ReadOnly, ShowInInspector]
    private int subsystemIDDisplayedLast = IDUtility.invalidID;

    private bool offsetActive = false;
    /// <summary>
    /// Written only by ApplyFacing; refreshes pass its negation to the traits and subsystems
    /// blocks.
    /// </summary>
    private bool facingRightLast = false;
    /// <summary>
    /// Together with the displayed part ID these form the key that lets a repeated part refresh
    /// with identical arguments return early.
    /// </summary>
    private string customContextLast = null;
    private bool hoverLast = false;
    private bool partLast = false;

    // Using multiple text builders to avoid unnecessary set/clear/set behaviors when inserting individual segments of description text
    private StringBuilder sb = new StringBuilder();
    /// <summary>
    /// Reused within one part refresh, first for the developer tooltip and then for the level
    /// upgrade tooltip. Each use clears it and copies it out with ToString before the next, so the
    /// two sections must stay in this order.
    /// </summary>
    private StringBuilder sbTooltipDev = new StringBuilder();
    /// <summary>
    /// Holds the salvage upgrade lines (new, higher level, higher rating), one per line, for the
    /// header upgrades label.
    /// </summary>
    private StringBuilder sbUpgrades = new StringBuilder();

    private const string groupKeyCapital = "part_wpn_capital";

    /// <summary>
    /// Registration happens in Awake so both static references exist before Start or any
    /// SetLocation call; SetLocation on the primary reads insSecondary. A later instance of the
    /// same kind replaces the earlier reference.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        if (primary)
            ins = this;
        else
            insSecondary = this;
    }

    /// <summary>
    /// Level upgrade is bound to a long click while favorite uses a normal click; both handlers act
    /// on the pinned IDs, not on what is hovered.
    /// </summary>
    protected override void Start()
    {
        base.Start();

        blockHeader.buttonLevelUpgrade.callbackOnClickLong = new UICallback(OnLevelUpgrade);
        blockHeader.buttonFavorite.callbackOnClick = new UICallback(OnFavorite);
    }

    public override void TryExit(Action callbackOnComplete = null)
    {
        // Can't use isExiting because animations are active normally and can't be deactivated (coming from a subview?)
        if (!entered)
            return;

        base.TryExit(callbackOnComplete);

        // Clearing both displayed IDs after exiting makes the next pin or hover of the same item
        // fail the equality checks and rebuild the panel instead of only re-entering it.
        partIDDisplayedLast = IDUtility.invalidID;
        subsystemIDDisplayedLast = IDUtility.invalidID;
    }

    /// <summary>
    /// Returns early when already entered, so refresh paths can call it on every redraw without
    /// restarting the entry.
    /// </summary>
    public override void TryEntry()
    {
        if (entered)
            return;

        base.TryEntry();
    }

    /// <summary>
    /// Moves the holder a step each call with SmoothOverTime until Unity's approximate vector
    /// equality reports it at positionTarget, so a location change glides rather than jumps.
    /// </summary>
    protected override void UpdateActive()
    {
        // Smoothly move into target position (useful for switching between workshop and salvage controls)
        var holderPosition = holderOffset.transform.localPosition;
        if (holderPosition != positionTarget)
            holderOffset.transform.localPosition = UtilityEasing.SmoothOverTime(holderPosition, positionTarget, 0.1f, 1f, true);
    }

    private void OnLevelUpgrade()
    {
        // Repeat all debug checks because the button may remain clickable if its state isn't updated on time
        var part = IDUtility.GetEquipmentEntity(partIDPinned);
        if (part == null)
            return;

        // A refused upgrade returns false here, and then no log line or popup is produced.
        if (!EquipmentUtility.TryLevelUpgradeForPart(part))
            return;

        Debug.Log($"Upgraded part {IDUtility.ToLog(part)} to level {part.level.i}");

        // Popups go on the header button and level label with a float argument of 0, then on the
        // health value labels with 0.5 and 0.6; the barrier label only pops when its bar is above
        // zero.
        CIViewSharedPopups.AddPopupOnWidget(blockHeader.buttonLevelUpgrade.widget, default, 0f, "center_expand");
        CIViewSharedPopups.AddPopupOnWidget(blockHeader.labelLevel, default, 0f, "center_level_spread");

        if (blockHealth.gameObject.activeSelf)
        {
            CIViewSharedPopups.AddPopupOnWidget(blockHealth.labelLeftValue, default, 0.5f, "center_level_up");
            if (blockHealth.barBarrier.valueNormalized > 0f)
                CIViewSharedPopups.AddPopupOnWidget(blockHealth.labelRightValue, default, 0.6f, "center_level_up");
        }

        if (blockOutputAlt.gameObject.activeSelf)
        {
            // Pops whichever output column label is visible: the middle one when active, otherwise
            // the right one.
            if (blockOutputAlt.labelColumnMid.gameObject.activeSelf)
                CIViewSharedPopups.AddPopupOnWidget(blockOutputAlt.labelColumnMid, default, 0.5f, "center_level_up");
            else
                CIViewSharedPopups.AddPopupOnWidget(blockOutputAlt.labelColumnRight, default, 0.5f, "center_level_up");
        }
    }

    private void OnFavorite()
    {
        // A pinned subsystem takes priority over a pinned part. With neither pinned nothing
        // toggles, favoriteSuccess stays false and only the generic select sound plays.
        bool favoriteSuccess = false;

        if (subsystemIDPinned != IDUtility.invalidID)
        {
            var subsystem = IDUtility.GetEquipmentEntity(subsystemIDPinned);
            if (subsystem != null)
            {
                subsystem.isFavorite = !subsystem.isFavorite;

                var subsystemIDToRedraw = subsystemIDPinned;

                if (CIViewBaseCustomizationSelector.ins.IsEntered())
                    CIViewBaseCustomizationSelector.ins.RedrawAnyEquipmentList();

                // Both IDs are cleared so OnSubsystemPinned sees a changed display and rebuilds,
                // making the favorite marker reflect the toggle.
                subsystemIDDisplayedLast = subsystemIDPinned = IDUtility.invalidID;
                OnSubsystemPinned(subsystemIDToRedraw, true);

                if (subsystem.isFavorite)
                    favoriteSuccess = true;
            }
        }
        else if (partIDPinned != IDUtility.invalidID)
        {
            var part = IDUtility.GetEquipmentEntity(partIDPinned);
            if (part != null)
            {
                part.isFavorite = !part.isFavorite;

                var partIDToRedraw = partIDPinned;

                if (CIViewBaseCustomizationSelector.ins.IsEntered())
                    CIViewBaseCustomizationSelector.ins.RedrawAnyEquipmentList();

                // OnPartPinned returns early on an unchanged pinned ID and skips the refresh when
                // the ID is already displayed, so both are cleared before re-pinning with hover
                // off and entry allowed.
                partIDDisplayedLast = partIDPinned = IDUtility.invalidID;
                OnPartPinned(partIDToRedraw, false, true);

                if (part.isFavorite)
                    favoriteSuccess = true;
            }
        }

        // Success means the item ended up favorited; unfavoriting counts as no success and plays
        // the generic select sound instead.
        if (favoriteSuccess)
        {
            CIViewSharedPopups.AddPopupOnWidget(blockHeader.buttonFavorite.widget, default, 0f, "center_level_up");
            AudioUtility.CreateAudioEvent("ui_customize_part_equip_rare");
        }
        else
        {
            AudioUtility.CreateAudioEvent("ui_crawler_general_button_select");
        }

        // The loadout redraw runs after the toggle so it reads the new favorite state.
        if (CIViewBaseLoadout.ins.IsEntered())
            CIViewBaseLoadout.ins.RedrawLastContext();
    }

    /// <summary>
    /// Only toggles the holder GameObject; entry state, pinned IDs and the last displayed IDs are
    /// untouched.
    /// </summary>
    public void SetVisibleTemporarily(bool visible)
    {
        holderOffset.gameObject.SetActive(visible);
    }

    // Workshop and salvage share left and right sidebar space - the click block layer hides bits of both UIs and the two panels need to move by roughly about 350px vertically when one is replaced with the other
    public void SetLocation(Location location)
    {
        // Defaults are the top-right anchor facing left. All six enum values override them below;
        // any other value would keep these defaults and the previous positionTarget.
        var parentTarget = CIViewLoader.ins.anchorTopRight;
        bool facingRight = false;

        // Both permission flags are reset on every call, so moving from a combat location back to
        // the base restores the detail blocks.
        locationPermitsDetailsLast = true;
        locationPermitsRandomSubsystems = true;

        locationLast = location;

        if (location == Location.Loadout)
        {
            positionTarget = positionLoadout;
            positionPushedUp = false;

            // Loadout and Inventory split the panels across the top: the primary docks top-left
            // facing right, the secondary top-right facing left.
            if (primary)
            {
                parentTarget = CIViewLoader.ins.anchorTopLeft;
                facingRight = true;
            }
            else
            {
                parentTarget = CIViewLoader.ins.anchorTopRight;
                facingRight = false;
            }
        }
        else if (location == Location.Inventory)
        {
            positionTarget = positionInventory;
            positionPushedUp = false;

            if (primary)
            {
                parentTarget = CIViewLoader.ins.anchorTopLeft;
                facingRight = true;
            }
            else
            {
                parentTarget = CIViewLoader.ins.anchorTopRight;
                facingRight = false;
            }
        }
        else if (location == Location.Workshop)
        {
            // The workshop docks bottom-left facing right and is the only location that clears
            // locationPermitsRandomSubsystems.
            positionTarget = positionWorkshop;
            positionPushedUp = true;

            parentTarget = CIViewLoader.ins.anchorBottomLeft;
            facingRight = true;

            locationPermitsRandomSubsystems = false;
        }
        else if (location == Location.Salvage)
        {
            positionTarget = positionSalvage;
            positionPushedUp = true;

            parentTarget = CIViewLoader.ins.anchorBottomRight;
            facingRight = false;
        }
        else if (location == Location.CombatUnit)
        {
            positionTarget = positionCombatUnit;
            positionPushedUp = true;

            parentTarget = CIViewLoader.ins.anchorBottomRight;
            facingRight = false;

            // In combat, traits, stats, cost and subsystems are drawn only when the debug setting
            // allows it; header, health, firing area, timeline, output and description blocks are
            // drawn regardless.
            locationPermitsDetailsLast = DataShortcuts.debug.enableEquipmentDetailsInCombat;
        }
        else if (location == Location.CombatAction)
        {
            positionTarget = positionCombatAction;
            positionPushedUp = true;

            parentTarget = CIViewLoader.ins.anchorBottomRight;
            facingRight = false;

            locationPermitsDetailsLast = DataShortcuts.debug.enableEquipmentDetailsInCombat;
        }

        // Reparenting happens only when the anchor changes. Assigning transform.parent keeps the
        // world position, and UpdateActive then eases the holder toward the new target offset.
        if (transform.parent != parentTarget)
            transform.parent = parentTarget;

        // Facing is applied on every call even when unchanged, keeping facingRightLast current.
        // Afterwards the primary forwards the same location to the secondary, which resolves its
        // own anchor and facing from its primary flag and does not forward again.
        ApplyFacing(facingRight);

        // Originally wanted to catch non-loadout / inventory views here to jerk the primary panel too but can't because the callchain from player base - who we want to skip - differs
        //  An excuse to refactor all base UI scripts so they have a token (parent) passed for everything on this level in the main method - nah
        if (primary && insSecondary != null)
            insSecondary.SetLocation(location);
    }

    // Cache orientation only after its actually updated - all subsystem display methods check this to redraw all child blocks in case base panel's facing has changed since they were last used
    private void ApplyFacing(bool facingRight)
    {
        facingRightLast = facingRight;

        // A negative x scale mirrors the flipped holders. Facing left gives (-1, 1, 1) and moves
        // the traits and subsystems blocks from x 280 to 0 so they sit on the opposite edge.
        var holderScale = new Vector3(facingRight ? 1f : -1f, 1f, 1f);

        blockTraits.transform.SetPositionLocalX(facingRight ? 280f : 0f);
        blockTraits.transform.localScale = holderScale;
        blockTraits.SetFacing(facingRight);

        blockHeader.holderFlipped.localScale = holderScale;
        blockHeader.holderFlippedContext.localScale = holderScale;

        blockCost.holderFlipped.localScale = holderScale;

        blockSubsystems.transform.SetPositionLocalX(facingRight ? 280f : 0f);
        blockSubsystems.SetFacing(facingRight);

        // Facing right anchors the developer tooltip at its top-left with no offset; facing left
        // anchors it at the top-right shifted by (-48, -32).
        blockHeader.buttonHintDeveloper.tooltipPivot = (facingRight ? UIWidget.Pivot.TopLeft : UIWidget.Pivot.TopRight);
        blockHeader.buttonHintDeveloper.tooltipOffset = facingRight ? new Vector3(0, 0, 0) : new Vector3(-48, -32, 0);

        // The context label is pinned at x 302 with a right pivot when facing right, or at x -22
        // with a left pivot when facing left.
        blockHeader.labelContext.pivot = facingRight ? UIWidget.Pivot.Right : UIWidget.Pivot.Left;
        blockHeader.labelContext.transform.localPosition = new Vector3(facingRight ? 302 : -22, 0, 0);
    }

    // Cache reference to inventory - until then multiple inventory screens can't be open simultaneously but any entity may be inspected continually (NA rn since all panels of a priority hide on base view entry)
    public void BindToInventory(CIViewInventory inventory)
    {
        // Only stores the reference; binding affects later refreshes through the inventory entry
        // checks and the context used when a hover ends.
        this.inventory = inventory;
    }

    public void RemoveInventoryBinding()
    {
        inventory = null;
    }

    /// <summary>
    /// Clears only the pinned IDs; the item on screen stays until the next refresh or exit, and
    /// later refreshes draw without comparison.
    /// </summary>
    public void UnpinEverything()
    {
        partIDPinned = IDUtility.invalidID;
        subsystemIDPinned = IDUtility.invalidID;
    }

    // PARTS

    public EquipmentEntity GetPartPinned()
    {
        // Resolves the ID on each call instead of caching an entity, so it reflects the current
        // state of the equipment store.
        return IDUtility.GetEquipmentEntity(partIDPinned);
    }

    /// <summary>
    /// Pinning the already pinned ID does nothing. If the new pin is the part already shown from a
    /// hover, no refresh runs and the panel keeps its hover layout.
    /// </summary>
    public void OnPartPinned(int partIDPinned, bool forceHover = false, bool allowEntry = true)
    {
        if (this.partIDPinned == partIDPinned)
            return;

        this.partIDPinned = partIDPinned;

        // New pinned part may be the same as the one that was just hovered - avoid unnecessary effort
        if (partIDDisplayedLast != partIDPinned)
        {
            // The refresh uses this.partIDPinned as the comparison ID, which now equals the
            // displayed ID, so a freshly pinned part is drawn without comparison.
            OnPartRefresh(partIDPinned, null, forceHover, allowEntry);
        }
    }

    /// <summary>
    /// The panel closes only when the unpinned part is the one shown; a different part displayed by
    /// hover stays on screen.
    /// </summary>
    public void OnPartUnpinned(int partIDUnpinned)
    {
        partIDPinned = IDUtility.invalidID;

        if (partIDDisplayedLast == partIDUnpinned)
        {
            TryExit();
            partIDDisplayedLast = IDUtility.invalidID;
        }
    }

    /// <summary>
    /// Redraws the current part with hover on. Hover is part of the skip key, so switching the same
    /// part into hover mode forces a rebuild.
    /// </summary>
    public void OnPartHoverStart()
    {
        OnPartRefresh(partIDDisplayedLast, null, true);
    }

    /// <summary>
    /// forceComparison turns comparison output on even when nothing is pinned; the compared values
    /// then fall back to level 1, zero health and barrier, and zero output deltas.
    /// </summary>
    public void OnPartHoverStartCustomization(int partIDHovered)
    {
        OnPartRefresh(partIDHovered, null, true, true, true);
    }

    /// <summary>
    /// The Inventory context string differs from the null context, so hovering in the inventory
    /// rebuilds even a part already shown elsewhere.
    /// </summary>
    public void OnPartHoverStartInventory(int partIDHovered)
    {
        OnPartRefresh(partIDHovered, "Inventory", true);
    }

    /// <summary>
    /// Redraws the last part with no context and hover off; if it was shown in hover or with a
    /// context, the changed key forces a rebuild.
    /// </summary>
    public void OnPartHoverEnd()
    {
        OnPartRefresh(partIDDisplayedLast);
    }

    /// <summary>
    /// Ignored if another item has taken over the display. With nothing pinned the panel closes and
    /// the primary also redraws the loadout unit without a preview; otherwise it returns to the
    /// pinned part.
    /// </summary>
    public void OnPartHoverEnd(int partIDHovered)
    {
        if (partIDDisplayedLast != partIDHovered)
            return;

        if (partIDPinned == IDUtility.invalidID)
        {
            TryExit();
            partIDDisplayedLast = IDUtility.invalidID;

            // Hiding all lists and then showing the default one once no equipment is hovered is one approach - but may be jarring if the exit animation hasn't finished playing
            if (primary && CIViewBaseLoadoutUnit.ins.IsEntered())
                CIViewBaseLoadoutUnit.ins.RedrawForUnit(IDUtility.GetPersistentEntity(CIViewBaseLoadout.selectedUnitName), false);
        }
        else
        {
            OnPartRefresh(partIDPinned, inventory != null ? "Inventory" : null);
        }
    }

    /// <summary>
    /// Overwrites the header context label directly; the next refresh does not rewrite this label,
    /// it only toggles its widget.
    /// </summary>
    public void SetContextText(string text)
    {
        blockHeader.labelContext.text = text;
    }

    /// <summary>
    /// Rebuilds the shown part in place, for example after its data changed, with forceRedraw set
    /// and no comparison ID, so the skip check cannot return early and entry is allowed.
    /// </summary>
    public void OnPartRefreshIfDisplayedLast(int partIDDisplayed)
    {
        if (partIDDisplayedLast != IDUtility.invalidID && partIDDisplayedLast == partIDDisplayed)
        {
            OnPartRefreshWithComparison(partIDDisplayed, IDUtility.invalidID, null, false, true, false, true);
        }
    }

    /// <summary>
    /// Public entry point: always compares against the currently pinned part and leaves forceRedraw
    /// off, so identical arguments only re-enter the view.
    /// </summary>
    public void OnPartRefresh(int partIDDisplayed, string customContext = null, bool hover = false, bool allowEntry = true, bool forceComparison = false)
    {
        OnPartRefreshWithComparison(partIDDisplayed, partIDPinned, customContext, hover, false, forceComparison, allowEntry);
    }

    /// <summary>
    /// Builds the whole part panel top-down: validates the context, resolves displayed and compared
    /// parts, composes the description text, then lays out header, health, firing area, timeline,
    /// output, stats, description, cost and subsystems, each placed at -blockOffset before its
    /// height is added.
    /// </summary>
    private void OnPartRefreshWithComparison(int partIDDisplayed, int partIDCompared, string customContext = null, bool hover = false, bool forceRedraw = false, bool forceComparison = false, bool allowEntry = true)
    {
        // Outside the base inventory, unit loadout, salvage debriefing, workshop and combat the
        // panel is closed instead of drawn.
        if (!IsEntryAllowed())
        {
            TryExit();
            return;
        }

        // A bound but closed inventory makes the call return silently, without exiting or clearing
        // the pin.
        if (inventory != null && !inventory.IsEntered())
            return;

        // Same part, no forced redraw, same context and same hover state: nothing to rebuild, so
        // only entry is ensured when allowed.
        if (partIDDisplayedLast == partIDDisplayed && !forceRedraw && customContextLast == customContext && hoverLast == hover)
        {
            if (allowEntry && !IsEntered())
                TryEntry();

            return;
        }

        partLast = true;
        customContextLast = customContext;
        hoverLast = hover;

        // Reload the equipment entity to ensure the UI is up to date with its data - otherwise name change may not be visible if collapsing and expanding this view
        var displayedPart = IDUtility.GetEquipmentEntity(partIDDisplayed);

        // Missing, non-part or destroyed entities clear a matching pin, close the panel and, for
        // the primary panel, restore the plain loadout unit view.
        if (displayedPart == null || !displayedPart.isPart || displayedPart.isDestroyed)
        {
            if (partIDDisplayed == partIDPinned)
                partIDPinned = IDUtility.invalidID;

            TryExit();

            if (primary && CIViewBaseLoadoutUnit.ins.IsEntered())
                CIViewBaseLoadoutUnit.ins.RedrawForUnit(IDUtility.GetPersistentEntity(CIViewBaseLoadout.selectedUnitName), false);

            return;
        }

        // A part draw replaces any subsystem on screen, so the subsystem ID is cleared and a later
        // hover on that subsystem rebuilds.
        subsystemIDDisplayedLast = IDUtility.invalidID;

        EquipmentEntity comparedPart = null;

        // A part is never compared with itself: when the pinned ID is the displayed ID,
        // comparedPart stays null.
        if (partIDCompared != IDUtility.invalidID && partIDCompared != partIDDisplayed)
            comparedPart = IDUtility.GetEquipmentEntity(partIDCompared);

        // Drop the comparison if the compared part cannot be socketed in the same place as the displayed one
        if (comparedPart != null)
        {
            // Only the first socket of each blueprint is checked. Two blueprints with no sockets
            // both yield the default value and remain comparable.
            var socket = displayedPart.partBlueprint.sockets.FirstOrDefault();
            var socketToCompare = comparedPart.partBlueprint.sockets.FirstOrDefault();
            if (socket != socketToCompare)
                comparedPart = null;
        }

        // Reports system can pin but only uses a hover panel
        if (CIViewDebriefingSalvage.ins.IsEntered())
            comparedPart = null;

        // Comparison is on when a compatible compared part exists or when the caller forces it;
        // later code guards each compared value against a null comparedPart.
        bool compare = comparedPart != null || forceComparison;

        if (allowEntry && !IsEntered())
            TryEntry();

        partIDDisplayedLast = partIDDisplayed;

        var subsystems = EquipmentUtility.GetSubsystemsInPart(displayedPart);

        string partModelName = DataHelperEquipment.GetPartModelName(displayedPart);
        string partModelDesc = DataHelperEquipment.GetPartModelDesc(displayedPart);

        string groupName = DataHelperEquipment.fallbackGroupName;
        string groupDesc = DataHelperEquipment.fallbackGroupDesc;
        string groupIcon = DataHelperEquipment.fallbackGroupIcon;

        var partGroup = DataHelperEquipment.GetEquipmentGroup(displayedPart);
        if (partGroup != null)
        {
            groupName = DataHelperEquipment.GetEquipmentGroupName(displayedPart);
            groupDesc = partGroup.textDesc;
            groupIcon = partGroup.icon;
        }

        // Parts without a rating are treated as rating 1 for the name, color and frame sprite.
        int ratingDisplayed = displayedPart.hasRating ? displayedPart.rating.i : 1;
        string ratingName = DataHelperStats.GetRatingString(ratingDisplayed, false, true, true);
        // The game state key decides whether garage-only controls such as the favorite button
        // appear.
        bool isPlayerGarage = IDUtility.IsGameState("basecrawler");
        bool isPlayerGarageWorkshop = isPlayerGarage && CIViewBaseWorkshopV2.ins.IsEntered();

        // Get parent unit or lack thereof to decide which parts of the UI are visible
        PersistentEntity partParentUnit = null;
        // The stored parent is replaced below by the unit selected in the loadout whenever the
        // garage is loaded and a unit is selected.
        if (displayedPart.hasPartParentUnit)
            partParentUnit = IDUtility.GetPersistentEntity(displayedPart.partParentUnit.persistentID);

        // Override the unit the part is equipped on because the part may actually be assigned to a unit currently in transit so no visual exists (can't equip the part on the visual because there is none)
        if (isPlayerGarage && !string.IsNullOrEmpty(CIViewBaseLoadout.selectedUnitName))
            partParentUnit = IDUtility.GetPersistentEntity(CIViewBaseLoadout.selectedUnitName);

        if (CIViewBaseLoadout.ins.IsEntered())
        {
            // redrawType 0 redraws the unit as it is; type 1 is used only when comparing a part
            // that no unit owns, passing that part and the socket currently selected in the
            // loadout. Only the primary panel triggers this redraw.
            int redrawType = 0;
            EquipmentEntity equipmentToRedrawWith = null;
            string socketToRedrawWith = null;

            if (compare && !displayedPart.hasPartParentUnit)
            {
                redrawType = 1;
                equipmentToRedrawWith = displayedPart;
                socketToRedrawWith = CIViewBaseLoadout.selectedUnitSocket;
            }

            if (primary)
                CIViewBaseLoadoutUnit.ins.RedrawForUnit(partParentUnit, false, redrawType, equipmentToRedrawWith, socketToRedrawWith);
        }

        // Parts without a level count as level 1; the compared level equals the displayed one
        // unless comparison is on, in which case a missing or levelless compared part counts as 1.
        int partLevel = displayedPart.hasLevel ? displayedPart.level.i : 1;
        int partLevelCompared = partLevel;

        if (compare)
            partLevelCompared = comparedPart != null && comparedPart.hasLevel ? comparedPart.level.i : 1;

        // The description buffer is cleared here and filled across the rest of the method before
        // being written into the description block.
        sb.Clear();

        // Add damage state suffix
        bool hasSalvageBluprints = false;
        // Salvage notes lead the description: a damaged or intact line, plus a lost line when the
        // part's unit is friendly.
        if (CIViewDebriefingSalvage.ins.IsEntered())
        {
            bool partIsWrecked = displayedPart.isWrecked;
            bool hasPartUnitParent = false;
            bool partUnitIsFriendlyInPlayerGarage = false;

            if (partParentUnit != null)
            {
                hasPartUnitParent = true;
                partUnitIsFriendlyInPlayerGarage = CombatUIUtility.IsUnitFriendly(partParentUnit);
            }

            if (partIsWrecked)
            {
                sb.Append("[ffbb77]■ " + Txt.Get("ui_base", "debriefing_item_damaged_name") + "[aa]: " + Txt.Get("ui_base", "debriefing_item_damaged_desc") + "[ff][-]\n\n");
            }
            else
            {
                sb.Append("[-]■ " + Txt.Get("ui_base", "debriefing_item_intact_name") + "[aa]: " + Txt.Get("ui_base", "debriefing_item_intact_desc") + "[ff]\n\n");
            }

            if (hasPartUnitParent && partUnitIsFriendlyInPlayerGarage)
            {
                sb.Append("[ff9999]■ " + Txt.Get("ui_base", "debriefing_item_lost_name") + "[aa]: " + Txt.Get("ui_base", "debriefing_item_lost_desc") + "[ff][-]\n\n");
            }

            bool isNew;
            bool hasHigherLevel;
            bool hasHigherRating;
            int ratingPrevious;
            EquipmentUtility.GetPartSalvageInfo(displayedPart, out isNew, out hasHigherLevel, out hasHigherRating, out ratingPrevious);

            // Upgrade lines are joined with newlines; a new part that also has a higher level
            // gives two lines, the new label and then the level header followed by the level
            // number.
            hasSalvageBluprints = isNew || hasHigherLevel || hasHigherRating;
            if (hasSalvageBluprints)
            {
                sbUpgrades.Clear();
                int upgradeCount = 0;

                if (isNew)
                {
                    string text = Txt.Get("ui_base", "debriefing_item_new");
                    sbUpgrades.Append(text);
                    upgradeCount++;
                }

                if (hasHigherLevel)
                {
                    if (sbUpgrades.Length > 0)
                        sbUpgrades.Append("\n");

                    string text = Txt.Get("ui_base", "inventory_info_hint_level_header");
                    sbUpgrades.Append(text);
                    sbUpgrades.Append(" ");
                    sbUpgrades.Append(partLevel);
                    upgradeCount++;
                }

                if (hasHigherRating)
                {
                    if (sbUpgrades.Length > 0)
                        sbUpgrades.Append("\n");

                    sbUpgrades.Append(ratingName);
                    upgradeCount++;
                }

                blockHeader.labelUpgrades.text = sbUpgrades.ToString();
            }
        }

        // Set on every refresh, so the upgrades holder hides again outside the salvage debriefing.
        blockHeader.holderUpgrades.SetActive(hasSalvageBluprints);

        // Override part owner's visibility based on the player's garage and whether or not the unit is alive
        if (partParentUnit != null)
        {
            // After the salvage text, a wrecked or non-friendly parent is dropped, so the weapon
            // stats below are derived with no unit.
            var partParentIsAlive = !partParentUnit.isWrecked;
            var partParentIsFriendly = CombatUIUtility.IsUnitFriendly(partParentUnit);

            if (!partParentIsAlive || !partParentIsFriendly)
                partParentUnit = null;
        }

        // The model description goes in italic markup after any salvage notes.
        if (!string.IsNullOrEmpty(partModelDesc))
        {
            sb.Append("[i]");
            sb.Append(partModelDesc);
            sb.Append("[/i]");
        }

        // Only groups flagged visibleInDesc with both a name and a description become paragraphs,
        // each separated from earlier text by a blank line; unknown keys are skipped.
        var ppData = displayedPart.hasDataLinkPartPreset ? displayedPart.dataLinkPartPreset.data : null;
        if (ppData != null && ppData.groupFilterKeys != null && ppData.groupFilterKeys.Count > 0)
        {
            foreach (var groupKey in ppData.groupFilterKeys)
            {
                bool isCapital = groupKey == groupKeyCapital;

                var groupInfo = DataMultiLinker<DataContainerEquipmentGroup>.GetEntry(groupKey);
                if (groupInfo != null && groupInfo.visibleInDesc && !string.IsNullOrEmpty(groupInfo.textName) && !string.IsNullOrEmpty(groupInfo.textDesc))
                {
                    if (sb.Length > 0)
                        sb.Append("\n\n");

                    sb.Append(groupInfo.textName);
                    sb.Append("[aa]: ");
                    sb.Append(groupInfo.textDesc);
                    sb.Append("[ff]");
                }
            }
        }

        bool developerMode = DataShortcuts.debug.developerMode;
        // The developer button is limited to the primary panel without comparison, while its
        // content is built without comparison on either panel.
        blockHeader.buttonHintDeveloper.gameObject.SetActive(developerMode && !compare && primary);
        if (developerMode && !compare)
        {
            string partTags = UtilityString.ToStringFormatted(displayedPart.tagCache.tags);
            string partPresetUsed = displayedPart.hasDataKeyPartPreset ? displayedPart.dataKeyPartPreset.s : "-";
            string ratingText = displayedPart.hasRating ? displayedPart.rating.i.ToString() : "-";

            sbTooltipDev.Clear();
            sbTooltipDev.Append("[aa]Hardpoins/systems:[ff]");
            // Lists every hardpoint of the blueprint with the subsystem key it holds, or a dash
            // when empty, reusing the subsystem list fetched earlier.
            foreach (var hardpoint in displayedPart.partBlueprint.hardpoints)
            {
                sbTooltipDev.Append("\n[aa]");
                sbTooltipDev.Append(hardpoint);
                sbTooltipDev.Append(": [ff]");

                var subsystemInHardpoint = EquipmentUtility.GetSubsystemInPart(displayedPart, hardpoint, false, subsystems);
                if (subsystemInHardpoint != null)
                    sbTooltipDev.Append(subsystemInHardpoint.dataKeySubsystem.s);
                else
                    sbTooltipDev.Append("—");
            }

            // Values missing on the part are shown as a dash.
            string originalLevelText = displayedPart.hasLevelOriginal ? displayedPart.levelOriginal.i.ToString() : "-";
            string levelUpgradeLimitText = EquipmentUtility.GetLevelUpgradeLimit(displayedPart).ToString();
            string subsystemsToLog = sbTooltipDev.ToString();
            var partGroupKeys = displayedPart.hasDataLinkPartPreset ? displayedPart.dataLinkPartPreset.data.groupFilterKeys : null;
            string partGroupKeysFormatted = partGroupKeys != null && partGroupKeys.Count > 0 ? UtilityString.ToStringFormatted(partGroupKeys) : "-";

            // The tooltip reads as: ID, preset, then rating / original level / upgrade limit on
            // one line, followed by groups, hardpoints and the tag cache.
            blockHeader.buttonHintDeveloper.tooltipContent = string.Format("[aa]ID: [ff]{0}\n[aa]Part preset: [ff]{1}\n[aa]Rating / level (orig.) / upgrade limit: [ff]{2} / {3} / {4}\n\n[aa]Groups:[ff]\n{5}\n\n{6}\n\n[aa]Tag cache:[ff]\n{7}",
                displayedPart.id.id, partPresetUsed, ratingText, originalLevelText, levelUpgradeLimitText, partGroupKeysFormatted, subsystemsToLog, partTags);
        }

        // Stat lists for the displayed and, when comparing, the compared part feed blockStats; the
        // compared set stays null without comparison.
        var statsDisplayed = DataHelperStats.GetStatDataInPart(displayedPart, out HashSet<string> statsShown, true, false);
        List<DataContainerUnitStat> statsCompared = null;
        HashSet<string> statsCompared1Shown = null;
        if (compare)
        {
            statsCompared = DataHelperStats.GetStatDataInPart(comparedPart, out statsCompared1Shown, true, true);
        }

        if (log)
        {
            Debug.Log($"Displayed part: {displayedPart.ToStringNullCheck()} | Compared part: {comparedPart.ToStringNullCheck()} | IDs: {partIDDisplayed} / {partIDCompared} | Comparison: {compare} | {statsCompared1Shown.ToStringFormatted(false)}");
        }

        // Running y offset in pixels: each block is placed at -blockOffset and then adds its
        // widget height, so a 64 px header followed by a 40 px health block puts the next block at
        // -104.
        int blockOffset = 0;

        // HEADER

        blockHeader.gameObject.SetActive(true);
        blockArea.transform.localPosition = new Vector3(0, -blockOffset, 0);
        blockOffset += blockHeader.widget.height;

        // The group hint gets its tooltip and the part-specific position; the subsystem path turns
        // the tooltip off and uses another position.
        blockHeader.buttonHintGroup.tooltipUsed = true;
        blockHeader.buttonHintGroup.transform.localPosition = blockHeader.nameGroupPositionPart;
        blockHeader.labelName.text = partModelName;
        blockHeader.labelSubname.text = groupName;
        // Favorites can be toggled only in the garage, outside the workshop and without
        // comparison.
        blockHeader.buttonFavorite.gameObject.SetActive(!compare && isPlayerGarage && !isPlayerGarageWorkshop);

        // The context label may be reused for tooltip contents when hovering over parts in the locations where no salvage is possible (but where visual difference between parts is needed)
        //  Tooltips are redrawn when hovering / losing focus on them
        bool showContextLabel = compare || !primary;
        blockHeader.widgetContext.gameObject.SetActive(showContextLabel);

        // The favorite marker is shown whenever the part is favorited, including while comparing.
        bool isFavorite = displayedPart.isFavorite;
        blockHeader.holderFavorite.SetActive(isFavorite);

        blockHeader.buttonHintLevel.gameObject.SetActive(true);
        blockHeader.buttonHintSerial.gameObject.SetActive(true);
        blockHeader.labelLevel.gameObject.SetActive(true);
        // The level label shows the displayed level against the compared one; with both equal, as
        // when not comparing, the same value is passed twice.
        blockHeader.labelLevel.text = DataHelperStats.GetComparedValueText(partLevel, partLevelCompared, 0f);
        // Parts without a serial show the localized no-serial text.
        blockHeader.labelSerial.text = displayedPart.hasSerial ? displayedPart.serial.i.ToString() : Txt.Get("ui_base", "inventory_info_serial_none");

        // Color background and level up button of the part based on rating : uses fixed offsets if no rating color is defined
        blockHeader.spriteGroup.spriteName = groupIcon;
        blockHeader.spriteGroup.MakePixelPerfect();
        // The rating color tints the group button and the level upgrade button, the latter with
        // the extra true argument.
        var ratingColor = DataHelperStats.GetLoadoutColor(ratingDisplayed);
        blockHeader.buttonGroup.OverrideHueSaturation(ratingColor);
        var buttonBG = blockHeader.buttonLevelUpgrade;
        buttonBG.OverrideHueSaturation(ratingColor, true);

        // All header tooltips share the frame color at 30% alpha.
        var colorTransparent = blockHeader.spriteFrameRating.color.WithAlpha(0.3f);
        blockHeader.buttonHintGroup.tooltipColor = colorTransparent;
        blockHeader.buttonHintLevel.tooltipColor = colorTransparent;
        blockHeader.buttonHintSerial.tooltipColor = colorTransparent;

        // Shown only on the primary panel, outside the workshop, without comparison, with a
        // positive upgrade limit and when the default upgrade check passes; the separate checks
        // below only decide the tooltip text and whether the button is clickable.
        int levelUpgradeLimit = EquipmentUtility.GetLevelUpgradeLimit(displayedPart);
        bool showLevelUpgradeIndicator = primary && !isPlayerGarageWorkshop && !compare && levelUpgradeLimit > 0 && EquipmentUtility.IsLevelUpgradeAvailable(displayedPart);
        blockHeader.buttonLevelUpgrade.gameObject.SetActive(showLevelUpgradeIndicator);

        if (showLevelUpgradeIndicator)
        {
            // An empty or null cost table hides the resources section of the tooltip; a null table
            // also marks resources as insufficient.
            var baseCosts = EquipmentUtility.GetLevelUpgradeCosts(displayedPart);
            bool baseCostsAvailable = baseCosts != null && baseCosts.Count > 0;

            // Each call enables a different boolean argument, producing the three flags the
            // tooltip marks individually; the button counts as available only when all three are
            // true.
            bool matchReputation = EquipmentUtility.IsLevelUpgradeAvailable(displayedPart, false, true, false, false);
            bool hasLevelAvailable = EquipmentUtility.IsLevelUpgradeAvailable(displayedPart, false, false, true, false);

            bool enoughBaseResources = baseCosts != null && EquipmentUtility.IsLevelUpgradeAvailable(displayedPart, false, false, false, true);

            bool availableForUpgrade = matchReputation && hasLevelAvailable && enoughBaseResources;

            var persistentPlayer = Contexts.sharedInstance.persistent;
            // Without a stored workshop level the tooltip shows level 1.
            int workshopLevel = persistentPlayer.hasWorkshopLevel ? persistentPlayer.workshopLevel.level : 1;

            // The button stays visible when unavailable; availability only changes whether it can
            // be used.
            buttonBG.available = availableForUpgrade;
            buttonBG.tooltipColor = colorTransparent;
            buttonBG.tooltipColorCustom = true;

            sbTooltipDev.Clear();

            if (hasLevelAvailable)
                sbTooltipDev.Append(Txt.Get("ui_base", "inventory_info_levelup_text_available"));
            else
                sbTooltipDev.Append(Txt.Get("ui_base", "inventory_info_levelup_text_max"));

            sbTooltipDev.Append("\n\n");

            // A failing requirement is wrapped in [ff9999] ... [-] so only that line turns red.
            if (!matchReputation) sbTooltipDev.Append("[ff9999]");
            sbTooltipDev.Append(Txt.Get("ui_base", "inventory_info_levelup_workshop"));
            sbTooltipDev.Append("\n");
            sbTooltipDev.Append(workshopLevel);
            if (!matchReputation) sbTooltipDev.Append("[-]");

            sbTooltipDev.Append("\n\n");

            if (!hasLevelAvailable) sbTooltipDev.Append("[ff9999]");
            // Upgrades used are the current level minus the original one; level 5 from an original
            // 3 means 2 used, and a part without an original level shows 0.
            int originalLevel = displayedPart.hasLevelOriginal ? displayedPart.levelOriginal.i : partLevel;
            int levelUpgradeCount = partLevel - originalLevel;
            sbTooltipDev.Append(Txt.Get("ui_base", "inventory_info_levelup_counter"));
            sbTooltipDev.Append("\n");

            // One block per allowed upgrade, filled ones first: a limit of 3 with 1 used renders
            // ▓░░ followed by 1 / 3.
            for (int i = 0; i < levelUpgradeLimit; i++)
            {
                var upgradeUsed = i < levelUpgradeCount;
                sbTooltipDev.Append(upgradeUsed ? "▓" : "░");
            }
            sbTooltipDev.Append(" [b]");
            sbTooltipDev.Append(levelUpgradeCount);
            sbTooltipDev.Append(" / ");
            sbTooltipDev.Append(levelUpgradeLimit);
            sbTooltipDev.Append("[/b]");
            
            if (!hasLevelAvailable) sbTooltipDev.Append("[-]");

            // The resources section is added only when the cost table has entries.
            if (baseCostsAvailable)
            {
                sbTooltipDev.Append("\n\n");
                if (enoughBaseResources)
                    sbTooltipDev.Append(Txt.Get("ui_base", "inventory_info_levelup_resources_header_valid"));
                else
                {
                    sbTooltipDev.Append("[ff9999]");
                    sbTooltipDev.Append(Txt.Get("ui_base", "inventory_info_levelup_resources_header_insufficient"));
                    sbTooltipDev.Append("[-]");
                }

                // Without stored base resources every resource counts as 0 available.
                var persistentPlayerBase = IDUtility.playerBasePersistent;
                var baseResources = persistentPlayerBase.hasInventoryResources ? persistentPlayerBase.inventoryResources.s : null;

                // Costs grow with upgrades already used: with an increase of 0.25 per level and 2
                // used, the factor is 0.5, so a base cost of 100 becomes 100 + ceil(50) = 150.
                float upgradeCostIncreasePerLevel = DataShortcuts.sim.partLevelCostIncrease * levelUpgradeCount;

                foreach (var kvp in baseCosts)
                {
                    var key = kvp.Key;
                    var costRaw = kvp.Value;

                    var costAdjusted = costRaw;

                    if (upgradeCostIncreasePerLevel > 0)
                    {
                        costAdjusted += Mathf.CeilToInt(costAdjusted * upgradeCostIncreasePerLevel);
                    }

                    var resourceInfo = DataMultiLinker<DataContainerResource>.GetEntry(key);
                    if (resourceInfo != null)
                    {
                        float availableInBase;
                        // A resource missing from the base counts as 0 available.
                        availableInBase = baseResources != null && baseResources.TryGetValue(key, out availableInBase) ? availableInBase : 0f;
                        bool enoughOfThisResource = availableInBase >= costAdjusted;

                        sbTooltipDev.Append("\n- ");
                        sbTooltipDev.Append(resourceInfo.textName);
                        sbTooltipDev.Append(": [b]");
                        sbTooltipDev.Append(costAdjusted);
                        sbTooltipDev.Append(" / ");

                        if (!enoughOfThisResource)
                            sbTooltipDev.Append("[ff9999]");
                        else
                            sbTooltipDev.Append(availableInBase);

                        if (!enoughOfThisResource)
                            sbTooltipDev.Append("[-]");
                        sbTooltipDev.Append("[/b]");
                    }
                }

            }

            // The header switches between the available and the maximum-level text based on
            // hasLevelAvailable alone.
            buttonBG.tooltipContent = sbTooltipDev.ToString();
            buttonBG.tooltipHeader = Txt.Get("ui_base", hasLevelAvailable ? "inventory_info_levelup_header_available" : "inventory_info_levelup_header_max");
        }

        // Rating 3 or above uses the third frame, rating 2 the second, and every other value,
        // including 0 or negatives, the first.
        string ratingFrameSprite = ratingDisplayed >= 3 ? "s_background_button3_st" : ratingDisplayed == 2 ? "s_background_button2_st" : "s_background_button1_st";
        blockHeader.spriteFrameRating.spriteName = ratingFrameSprite;

        // QUALITY TRAITS

        if (locationPermitsDetailsLast)
            blockTraits.Redraw(ppData, ratingDisplayed, !facingRightLast);
        else
            blockTraits.gameObject.SetActive(false);

        // HEALTH

        bool showHealth = EquipmentUtility.IsPartTaggedAs(displayedPart, "type_damageable");
        // Only parts tagged type_damageable get a health block; others add no height to the
        // layout.
        blockHealth.gameObject.SetActive(showHealth);

        if (showHealth)
        {
            blockHealth.transform.localPosition = new Vector3(0, -blockOffset, 0);
            blockOffset += blockHealth.widget.height;

            // Cached stats are rounded to whole numbers; a cached 12.6 hp shows as 13.
            int barrier = Mathf.RoundToInt(DataHelperStats.GetCachedStatForPart("barrier", displayedPart));
            int hp = Mathf.RoundToInt(DataHelperStats.GetCachedStatForPart("hp", displayedPart));

            // When comparison is forced without a compared part, both compared values stay 0.
            if (compare)
            {
                int barrierCompared = 0;
                int hpCompared = 0;

                if (comparedPart != null)
                {
                    barrierCompared = Mathf.RoundToInt(DataHelperStats.GetCachedStatForPart("barrier", comparedPart));
                    hpCompared = Mathf.RoundToInt(DataHelperStats.GetCachedStatForPart("hp", comparedPart));
                }

                blockHealth.RedrawWithComparison(hp, hpCompared, barrier, barrierCompared);
            }
            else
            {
                blockHealth.Redraw(hp, barrier);
            }
        }

        // ROLE

        var majorSubsystem = displayedPart.hasPrimaryActivationSubsystem ? IDUtility.GetEquipmentEntity(displayedPart.primaryActivationSubsystem.equipmentID) : null;
        // The major subsystem is the part's primary activation subsystem; its processed data
        // provides the projectile or beam blocks used by the firing area.
        var majorSubsystemProcessed = majorSubsystem?.dataLinkSubsystem.data;
        var projectile = majorSubsystemProcessed?.projectileProcessed;
        var beam = majorSubsystemProcessed?.beamProcessed;

        DataBlockSubsystemProjectile_V2 projectileCompared = null;
        DataBlockSubsystemBeam_V2 beamCompared = null;

        // Compared projectile and beam stay null without comparison or when the compared part has
        // no activation subsystem.
        if (compare)
        {
            var majorSubsystemCompared = comparedPart != null && comparedPart.hasPrimaryActivationSubsystem ? IDUtility.GetEquipmentEntity(comparedPart.primaryActivationSubsystem.equipmentID) : null;
            var majorSubsystemProcessedCompared = majorSubsystemCompared?.dataLinkSubsystem.data;

            projectileCompared = majorSubsystemProcessedCompared?.projectileProcessed;
            beamCompared = majorSubsystemProcessedCompared?.beamProcessed;
        }

        // RedrawStart opens the stats block here while RedrawEnd runs later, so the shots rows
        // added in the firing and activation sections land inside the same block.
        if (locationPermitsDetailsLast)
        {
            blockStats.gameObject.SetActive(true);
            blockStats.RedrawStart(displayedPart, statsDisplayed, comparedPart, statsCompared, statsCompared1Shown);
        }
        else
        {
            blockStats.gameObject.SetActive(false);
        }

        // Any activation subsystem enables the timeline; firing info additionally needs a
        // projectile, a beam or the melee tag.
        bool hasGameplayBlocks = displayedPart.hasPrimaryActivationSubsystem;
        bool hasFiringInfo = hasGameplayBlocks && (projectile != null || beam != null || EquipmentUtility.IsPartTaggedAs(displayedPart, "type_melee"));

        // Area and output blocks share one flag; the timeline can show alone for non-weapon
        // activations.
        blockArea.gameObject.SetActive(hasFiringInfo);
        blockTimeline.gameObject.SetActive(hasGameplayBlocks);
        blockOutputAlt.gameObject.SetActive(hasFiringInfo);

        if (hasFiringInfo)
        {
            // The area block is placed below the header, or below health when present.
            blockArea.transform.localPosition = new Vector3(0, -blockOffset, 0);
            blockOffset += blockArea.widget.height;

            bool hasGuidedWeaponTag = EquipmentUtility.IsPartTaggedAs(displayedPart, "spec_guided");
            bool hasBeamWeaponTag = EquipmentUtility.IsPartTaggedAs(displayedPart, "spec_beam");
            bool hasMeleeWeaponTag = EquipmentUtility.IsPartTaggedAs(displayedPart, "type_melee");
            // Arc is the fallback shape: a part with none of the guided, beam or melee tags is
            // drawn as an arc.
            bool hasArcWeaponTag = !hasGuidedWeaponTag && !hasBeamWeaponTag && !hasMeleeWeaponTag;

            bool hasGuidedWeaponTagCompared = false;
            bool hasBeamWeaponTagCompared = false;
            bool hasMeleeWeaponTagCompared = false;
            bool hasArcWeaponTagCompared = false;

            if (compare)
            {
                hasGuidedWeaponTagCompared = EquipmentUtility.IsPartTaggedAs(comparedPart, "spec_guided");
                hasBeamWeaponTagCompared = EquipmentUtility.IsPartTaggedAs(comparedPart, "spec_beam");
                hasMeleeWeaponTagCompared = EquipmentUtility.IsPartTaggedAs(comparedPart, "type_melee");
                hasArcWeaponTagCompared = !hasGuidedWeaponTagCompared && !hasBeamWeaponTagCompared && !hasMeleeWeaponTagCompared;
            }

            // Beam and melee share the width helper; the arc helper is set again further down with
            // the same flag.
            blockArea.helperArc.gameObject.SetActive(hasArcWeaponTag);
            blockArea.helperWidth.gameObject.SetActive(hasBeamWeaponTag || hasMeleeWeaponTag);
            blockArea.helperGuided.gameObject.SetActive(hasGuidedWeaponTag);

            // The moving scatter angle is the wide arc; when it roughly equals the main angle,
            // only one value is shown.
            float scatterAngleMain = DataHelperStats.GetCachedStatForPart("wpn_scatter_angle", displayedPart);
            float scatterAngleWide = DataHelperStats.GetCachedStatForPart("wpn_scatter_angle_moving", displayedPart);

            // Compared angles default to 1 and are only read when comparing arc parts.
            float scatterAngleMainCompared = 1f;
            float scatterAngleWideCompared = 1f;

            if (compare)
            {
                scatterAngleMainCompared = DataHelperStats.GetCachedStatForPart("wpn_scatter_angle", comparedPart);
                scatterAngleWideCompared = DataHelperStats.GetCachedStatForPart("wpn_scatter_angle_moving", comparedPart);
            }

            // Guided weapons show the trajectory scale, rounded, as the peak of the guided helper;
            // without a trajectory the peak is 0.
            if (hasGuidedWeaponTag)
            {
                var uiTrajectory = projectile != null ? projectile.uiTrajectory : null;
                int rangeLineScale = uiTrajectory != null ? Mathf.RoundToInt(uiTrajectory.scale) : 0;
                blockArea.helperGuided.peak = rangeLineScale;
                blockArea.helperGuided.Redraw();

                blockArea.buttonHintLeft.tooltipHeader = Txt.Get("ui_base", "inventory_info_trajectory_text");
                blockArea.buttonHintLeft.tooltipContent = Txt.Get("ui_base", "inventory_info_trajectory_desc");

                // Trajectory comparison needs the compared part to be guided and to have a
                // projectile.
                bool canCompareTrajectory = compare && hasGuidedWeaponTagCompared && projectileCompared != null;
                string labelMainValue = null;
                if (canCompareTrajectory)
                {
                    var uiTrajectoryCompared = projectileCompared != null ? projectileCompared.uiTrajectory : null;
                    int rangeLineScaleCompared = uiTrajectoryCompared != null ? Mathf.RoundToInt(uiTrajectoryCompared.scale) : 0;
                    labelMainValue = DataHelperStats.GetComparedValueText(rangeLineScale, rangeLineScaleCompared);
                }
                else
                {
                    labelMainValue = DataHelperStats.GetValueText(rangeLineScale);
                }

                blockArea.labelLeftHint.text = Txt.Get("ui_base", "inventory_info_trajectory_text");
                blockArea.labelLeftValue.text = labelMainValue + " [aa]" + Txt.Get("ui_base", "inventory_info_trajectory_range_arc");
            }
            else if (hasBeamWeaponTag)
            {
                // The helper draws twice the damage radius as lines: a radius of 1.4 gives
                // RoundToInt(2.8) = 3 lines, while the label shows the radius itself.
                float width = DataHelperStats.GetCachedStatForPart("wpn_damage_radius", displayedPart);
                int beamScale = Mathf.RoundToInt(width * 2);
                blockArea.helperWidth.lines = beamScale;
                blockArea.helperWidth.Redraw();

                blockArea.buttonHintLeft.tooltipHeader = Txt.Get("ui_base", "inventory_info_beam_width_name");
                blockArea.buttonHintLeft.tooltipContent = Txt.Get("ui_base", "inventory_info_beam_width_desc");

                // Width comparison needs the compared part to be a beam with beam data.
                bool canCompareWidth = compare && hasBeamWeaponTagCompared && beamCompared != null;
                string labelMainValue = null;
                if (canCompareWidth)
                {
                    float widthCompared = DataHelperStats.GetCachedStatForPart("wpn_damage_radius", comparedPart);
                    labelMainValue = DataHelperStats.GetComparedValueText(width, widthCompared, 0f, true);
                }
                else
                {
                    labelMainValue = DataHelperStats.GetValueText(width, 0f);
                }

                blockArea.labelLeftHint.text = Txt.Get("ui_base", "inventory_info_beam_width_name");
                blockArea.labelLeftValue.text = labelMainValue + " [aa]" + Txt.Get("ui_base", "inventory_info_postfix_meters");
            }
            else if (hasMeleeWeaponTag)
            {
                Vector3 meleePartSize;
                // Falls back to the standard melee collision size when the subsystem has no
                // melee_hit_size vector; only its y component is used as width.
                majorSubsystem.dataLinkSubsystem.data.TryGetVector("melee_hit_size", out meleePartSize, DataShortcuts.anim.meleeStandardCollisionSize);
                var width = meleePartSize.y;

                // Melee width is scaled by 1.5 for the helper, so a width of 2 draws
                // RoundToInt(3.0) = 3 lines.
                int meleeScale = Mathf.RoundToInt(width * 1.5f);
                blockArea.helperWidth.lines = meleeScale;
                blockArea.helperWidth.Redraw();

                blockArea.buttonHintLeft.tooltipHeader = Txt.Get("ui_base", "inventory_info_hit_width_name");
                blockArea.buttonHintLeft.tooltipContent = Txt.Get("ui_base", "inventory_info_hit_width_desc");

                // Melee comparison needs only the tag; a compared part without an activation
                // subsystem falls back to the standard collision size.
                bool canCompareWidth = compare && hasMeleeWeaponTagCompared;
                string labelMainValue = null;
                if (canCompareWidth)
                {
                    Vector3 meleePartSizeCompared = DataShortcuts.anim.meleeStandardCollisionSize;
                    var majorSubsystemMeleeCompared = comparedPart != null && comparedPart.hasPrimaryActivationSubsystem ? IDUtility.GetEquipmentEntity(comparedPart.primaryActivationSubsystem.equipmentID) : null;
                    if (majorSubsystemMeleeCompared != null)
                        majorSubsystemMeleeCompared.dataLinkSubsystem.data.TryGetVector("melee_hit_size", out meleePartSizeCompared, DataShortcuts.anim.meleeStandardCollisionSize);
                    var widthCompared = meleePartSizeCompared.y;
                    labelMainValue = DataHelperStats.GetComparedValueText(width, widthCompared, 0f, true);
                }
                else
                {
                    labelMainValue = DataHelperStats.GetValueText(width, 0f);
                }

                blockArea.labelLeftHint.text = Txt.Get("ui_base", "inventory_info_hit_width_name");
                blockArea.labelLeftValue.text = labelMainValue + " [aa]" + Txt.Get("ui_base", "inventory_info_postfix_meters");
            }

            blockArea.helperArc.gameObject.SetActive(hasArcWeaponTag);
            if (hasArcWeaponTag)
            {
                // For a main angle of 4 and a wide angle of 12, the label reads 4 — 12 and the
                // tooltip adds the wide-scatter paragraph.
                bool scatterWideUsed = !UtilityMath.RoughlyEqual(scatterAngleWide, scatterAngleMain);
                blockArea.helperArc.angleMain = scatterAngleMain;
                blockArea.helperArc.angleWide = scatterAngleWide;
                blockArea.helperArc.Redraw();

                // The wide variant relabels the hint as the combined scatter stat; the single
                // variant uses the plain scatter name.
                if (scatterWideUsed)
                {
                    blockArea.buttonHintLeft.tooltipHeader = Txt.Get("ui_base", "inventory_info_scatter_name");
                    blockArea.buttonHintLeft.tooltipContent = Txt.Get("ui_base", "inventory_info_scatter_desc") + "\n\n" + Txt.Get("ui_base", "inventory_info_scatter_wide_desc");

                    bool canCompareScatter = compare && hasArcWeaponTagCompared;

                    string labelMainValueMain = null;
                    string labelMainValueWide = null;
                    if (canCompareScatter)
                    {
                        labelMainValueMain = DataHelperStats.GetComparedValueText(scatterAngleMain, scatterAngleMainCompared, 0f, true, true);
                        labelMainValueWide = DataHelperStats.GetComparedValueText(scatterAngleWide, scatterAngleWideCompared, 0f, true, true);
                    }
                    else
                    {
                        labelMainValueMain = DataHelperStats.GetValueText(scatterAngleMain, 0f);
                        labelMainValueWide = DataHelperStats.GetValueText(scatterAngleWide, 0f);
                    }

                    blockArea.labelLeftHint.text = Txt.Get("ui_base", "inventory_info_scatter_stat_hint");
                    blockArea.labelLeftValue.text = labelMainValueMain + " — " + labelMainValueWide;
                }
                else
                {
                    blockArea.buttonHintLeft.tooltipHeader = Txt.Get("ui_base", "inventory_info_scatter_name");
                    blockArea.buttonHintLeft.tooltipContent = Txt.Get("ui_base", "inventory_info_scatter_desc");

                    bool canCompareScatter = compare && hasArcWeaponTagCompared;

                    string labelText = null;
                    if (canCompareScatter)
                    {
                        labelText = DataHelperStats.GetComparedValueText(scatterAngleMain, scatterAngleMainCompared, 0f, true, true);
                    }
                    else
                    {
                        labelText = DataHelperStats.GetValueText(scatterAngleMain, 0f);
                    }

                    blockArea.labelLeftHint.text = Txt.Get("ui_base", "inventory_info_scatter_name");
                    blockArea.labelLeftValue.text = labelText;
                }
            }

            // Falloff data comes only from projectiles; beams and melee parts pass nulls to the
            // range gizmo.
            var rangeProcessed = projectile != null ? projectile.falloffGlobal : null;
            var damageFalloffCurve = projectile != null ? projectile.falloff?.curve?.curve : null;
            bool isDamageFalloffFound = damageFalloffCurve != null;

            // Absolute range limits come from cached stats, while the optimal range comes from
            // ActionUtility and is not used by the gizmo below.
            var rangeAbsoluteMain = DataHelperStats.GetCachedStatForPart("wpn_range_min", displayedPart);
            var rangeAbsoluteMax = DataHelperStats.GetCachedStatForPart("wpn_range_max", displayedPart);
            var rangeOptimal = ActionUtility.GetOptimalRange("attack_primary", null, displayedPart);

            var rangeMainGizmo = blockArea.helperRangeMain;
            rangeMainGizmo.rangeStatMin = rangeAbsoluteMain;
            rangeMainGizmo.rangeStatMax = rangeAbsoluteMax;
            rangeMainGizmo.angle = scatterAngleMain;
            rangeMainGizmo.damageFalloffUsed = isDamageFalloffFound;
            rangeMainGizmo.damageFalloff = damageFalloffCurve;
            rangeMainGizmo.damageFalloffGlobal = rangeProcessed;
            // Coverage is drawn only for a main scatter above 1 degree, and projectiles with a
            // proximity fuse or guidance data turn it off.
            rangeMainGizmo.coverageUsed = scatterAngleMain > 1f;
            if (projectile != null)
            {
                if (projectile.fuseProximity != null)
                    rangeMainGizmo.coverageUsed = false;

                if (projectile.guidanceData != null)
                    rangeMainGizmo.coverageUsed = false;
            }
            rangeMainGizmo.Redraw();

            // Always draw an additional damage gizmo if tool settings permit and the battle is ongoing
            bool debugGizmoUsed = developerMode && IDUtility.IsGameState("combat") && DataShortcuts.debug.debugWeapons;
            var rangeDevGizmo = blockArea.helperRangeDev;
            rangeDevGizmo.gameObject.SetActive(debugGizmoUsed);
            if (debugGizmoUsed)
            {
                // Copies every setting of the main gizmo so both draw the same shape.
                rangeDevGizmo.rangeStatMin = rangeMainGizmo.rangeStatMin;
                rangeDevGizmo.rangeStatMax = rangeMainGizmo.rangeStatMax;
                rangeDevGizmo.angle = rangeMainGizmo.angle;
                rangeDevGizmo.damageFalloffUsed = rangeMainGizmo.damageFalloffUsed;
                rangeDevGizmo.damageFalloff = rangeMainGizmo.damageFalloff;
                rangeDevGizmo.damageFalloffGlobal = rangeMainGizmo.damageFalloffGlobal;
                rangeDevGizmo.coverageUsed = rangeMainGizmo.coverageUsed;
                rangeDevGizmo.Redraw();
            }

            // Derived values are computed with the parent unit, which is null when the owner was
            // dropped above; they feed the range label, the timeline and all output formulas
            // below.
            EquipmentUtility.TryGetDerivedWeaponStats(displayedPart, partParentUnit, out Vector2 rangeOptimalMeters, out float actionTimeMain, out float actionTimeSpawn, out int shotCount, out int fragmentCount, out float shotSpread, out float attackCooldown, out float animationLength, out bool isCooldownSynced);

            // Compared values start at zero and stay so without a compared part; the third out
            // value is named Unadjusted here but occupies the slot that actionTimeSpawn fills for
            // the displayed part.
            Vector2 rangeOptimalMeters_C = Vector2.zero;
            float actionTimeMain_C = 0f;
            float actionTimeMain_C_Unadjusted = 0f;
            int shotCount_C = 0;
            int fragmentCount_C = 0;
            float shotSpread_C = 0f;
            float attackCooldown_C = 0f;
            float animationLength_C = 0f;
            bool isCooldownSynced_C = false;

            // The optimal range prints as a min — max pair in meters, compared element by element
            // when a compared part exists.
            if (compare && comparedPart != null)
            {
                EquipmentUtility.TryGetDerivedWeaponStats(comparedPart, partParentUnit, out rangeOptimalMeters_C, out actionTimeMain_C, out actionTimeMain_C_Unadjusted, out shotCount_C, out fragmentCount_C, out shotSpread_C, out attackCooldown_C, out animationLength_C, out isCooldownSynced_C);

                var labelRangeOptimalValue = DataHelperStats.GetComparedValueText(rangeOptimalMeters.x, rangeOptimalMeters_C.x, 0f, true);
                var labelRangeOptimalValue2 = DataHelperStats.GetComparedValueText(rangeOptimalMeters.y, rangeOptimalMeters_C.y, 0f, true);

                blockArea.labelRightHint.text = Txt.Get("ui_base", "inventory_info_stat_optimal_range");
                blockArea.labelRightValue.text = labelRangeOptimalValue + " — " + labelRangeOptimalValue2 + " [aa]" + Txt.Get("ui_base", "inventory_info_postfix_meters");

                // The 100 argument is passed for both action time labels, compared or not.
                var labelActionTimeValueActual = DataHelperStats.GetComparedValueText(actionTimeSpawn, actionTimeMain_C_Unadjusted, 100f, true, true);
                var labelActionTimeValueOptimal = DataHelperStats.GetComparedValueText(actionTimeMain, actionTimeMain_C, 100f, true, true);

                blockTimeline.labelLeftHint.text = Txt.Get("ui_base", "inventory_info_stat_action_duration");
                blockTimeline.labelLeftValue.text = labelActionTimeValueActual + " [aa]" + Txt.Get("ui_base", "inventory_info_postfix_seconds");
                blockTimeline.labelRightHint.text = Txt.Get("ui_base", "inventory_info_timeline_hint_optimal_header");
                blockTimeline.labelRightValue.text = labelActionTimeValueOptimal + " [aa]" + Txt.Get("ui_base", "inventory_info_postfix_seconds");
            }
            else
            {
                var labelRangeOptimalValue = DataHelperStats.GetValueText(rangeOptimalMeters.x, 0f);
                var labelRangeOptimalValue2 = DataHelperStats.GetValueText(rangeOptimalMeters.y, 0f);

                blockArea.labelRightHint.text = Txt.Get("ui_base", "inventory_info_stat_optimal_range");
                blockArea.labelRightValue.text = labelRangeOptimalValue + " — " + labelRangeOptimalValue2 + " [aa]" + Txt.Get("ui_base", "inventory_info_postfix_meters");

                var labelActionTimeValueActual = DataHelperStats.GetValueText(actionTimeSpawn, 100f);
                var labelActionTimeValueOptimal = DataHelperStats.GetValueText(actionTimeMain, 100f);

                blockTimeline.labelLeftHint.text = Txt.Get("ui_base", "inventory_info_stat_action_duration");
                blockTimeline.labelLeftValue.text = labelActionTimeValueActual + " [aa]" + Txt.Get("ui_base", "inventory_info_postfix_seconds");
                blockTimeline.labelRightHint.text = Txt.Get("ui_base", "inventory_info_timeline_hint_optimal_header");
                blockTimeline.labelRightValue.text = labelActionTimeValueOptimal + " [aa]" + Txt.Get("ui_base", "inventory_info_postfix_seconds");
            }

            // The timeline goes below the area block, and the output block below that.
            blockTimeline.transform.localPosition = new Vector3(0, -blockOffset, 0);
            blockOffset += blockTimeline.widget.height;

            // The timeline draws the spawn time as the action length and the main time as the
            // optimal interval.
            blockTimeline.actionDuration = actionTimeSpawn;
            blockTimeline.actionOptimalInterval = actionTimeMain;
            blockTimeline.Redraw();

            blockOutputAlt.transform.localPosition = new Vector3(0, -blockOffset, 0);

            // Both collections are cleared per refresh because they are fields reused across
            // parts.
            partOutputStats.Clear();
            partOutputBuildups.Clear();

            var partCache = displayedPart.statCache.totals;
            // Keeps only output stats whose cached total on the part is positive; missing keys and
            // zero or negative totals are skipped.
            foreach (var key in DataMultiLinkerUnitStats.keysMarkedAsOutputs)
            {
                if (!partCache.ContainsKey(key) || partCache[key] <= 0)
                    continue;

                var dc = DataMultiLinker<DataContainerUnitStat>.GetEntry(key, true);
                if (dc != null)
                {
                    partOutputStats.Add(dc);
                }
            }

            // Rows are ordered by uiPriority, lowest first.
            if (partOutputStats.Count > 1)
                partOutputStats.Sort((x, y) => x.uiPriority.CompareTo(y.uiPriority));

            // Buildups merge from every subsystem in the part: within one subsystem the beam value
            // overwrites the projectile value for the same key, and melee overwrites both.
            foreach (var eID in subsystems)
            {
                if (eID != null && eID.hasDataLinkSubsystem)
                {
                    DataContainerSubsystem dcSubsystem = eID.dataLinkSubsystem.data;

                    // Merge status buildups from projectiles, beams and melee data
                    string keyStatus;
                    // A projectile buildup counts only when it exists and has a non-empty key.
                    bool hasStatBlockProj = dcSubsystem.projectileProcessed?.statusBuildup != null && !string.IsNullOrEmpty(dcSubsystem.projectileProcessed.statusBuildup.key);
                    if (hasStatBlockProj)
                    {
                        var statBlock = dcSubsystem.projectileProcessed.statusBuildup;
                        partOutputBuildups[statBlock.key] = statBlock.amount;
                    }


                    bool hasStatBlockBeam = dcSubsystem.beamProcessed?.statusBuildup != null && !string.IsNullOrEmpty(dcSubsystem.beamProcessed.statusBuildup.key);
                    if (hasStatBlockBeam)
                    {
                        var statBlock = dcSubsystem.beamProcessed.statusBuildup;
                        partOutputBuildups[statBlock.key] = statBlock.amount;
                    }

                    // Melee buildup needs both a non-empty key and a positive amount in the
                    // subsystem's values.
                    if (dcSubsystem.TryGetString("melee_status_buildup_key", out keyStatus, null) && !string.IsNullOrEmpty(keyStatus))
                    {
                        if (dcSubsystem.TryGetFloat("melee_status_buildup_amount", out float amountStatus, 0f) && amountStatus > 0f)
                        {
                            partOutputBuildups[keyStatus] = amountStatus;
                        }
                    }
                }
            }

            // Comparison of outputs needs every displayed output stat present in the compared
            // part's cache; a single missing key turns all output deltas to 0.
            bool outputComparisonPossible = compare && comparedPart != null;
            if (outputComparisonPossible)
            {
                // Fail command if compared part doesn't have all the associated stats present in the displayed one (unit stats are only stored in cache if nonzero so this will fail in mismatch-by-design case of having stats == 0)
                var partCacheCompared = comparedPart.statCache.totals;
                foreach (var dc in partOutputStats)
                {
                    if (!partCacheCompared.ContainsKey(dc.key))
                    {
                        outputComparisonPossible = false;
                        break;
                    }
                }
            }

            // Beam outputs are per tick, so the tick rate converts them to per-beam and per-second
            // values.
            var ticksPerSecond = DataShortcuts.sim.beamTicksPerSecond;
            var markerStatIncrease = colorStatIncrease.ToHexTagRGB();
            var markerStatDecrease = colorStatDecrease.ToHexTagRGB();

            blockOutputBuilderLeft.Clear();
            blockOutputBuilderMid.Clear();
            blockOutputBuilderRight.Clear();

            // Column count follows the weapon kind: melee 1 (per hit), beam 2, and everything else
            // 3.
            if (hasMeleeWeaponTag)
            {
                blockOutputAlt.StartRedraw(Txt.Get("ui_base", "inventory_info_column_hit"), 1);
            }
            else if (hasBeamWeaponTag)
            {
                blockOutputAlt.StartRedraw(Txt.Get("ui_base", "inventory_info_column_action") + "  [aa]/[ff]  " + Txt.Get("ui_base", "inventory_info_column_second"), 2);
            }
            else
            {
                blockOutputAlt.StartRedraw(Txt.Get("ui_base", "inventory_info_column_action") + "  [aa]/[ff]  " + Txt.Get("ui_base", "inventory_info_column_second") + "  [aa]/[ff]  " + Txt.Get("ui_base", "inventory_info_column_hit"), 3);

                // Arc and guided weapons add a shots row to the stats block when details are
                // allowed.
                if (locationPermitsDetailsLast)
                {
                    // With more than one fragment the row shows shots × fragments, for example
                    // 3×2.
                    if (fragmentCount > 1)
                    {
                        string statShotName = Txt.Get("ui_base", "inventory_info_stat_shots_fragments_name");
                        string statShotDesc = Txt.Get("ui_base", "inventory_info_stat_shots_fragments_desc");
                        string statShotValue = string.Format("{0}×{1}", shotCount, fragmentCount);
                        blockStats.AddBlock(statShotName, statShotDesc, statShotValue);
                    }
                    else
                    {
                        string statShotName = Txt.Get("ui_base", "inventory_info_stat_shots_name");
                        string statShotDesc = Txt.Get("ui_base", "inventory_info_stat_shots_desc");
                        string statShotValue = shotCount.ToString();
                        blockStats.AddBlock(statShotName, statShotDesc, statShotValue);
                    }
                }
            }

            // Each output stat gets a row, and each column gets a value plus a delta against the
            // compared part, which is 0 when comparison of outputs is not possible.
            foreach (var dc in partOutputStats)
            {
                blockOutputAlt.AddBlock(dc);

                // Get base output per one hit
                var value = displayedPart.statCache.totals[dc.key];

                // Melee shows the per-hit value only; its delta is the plain difference between
                // the two cached values.
                if (hasMeleeWeaponTag)
                {
                    float valueCompared = 0;
                    if (outputComparisonPossible)
                    {
                        var valueRaw = comparedPart.statCache.totals[dc.key];

                        // Compare to PURE damage output with no second axis skewing result
                        valueCompared = value - valueRaw;
                    }

                    blockOutputAlt.AddToColumn(0, dc, value, valueCompared);

                }
                else if (hasBeamWeaponTag)
                {
                    // With a per-tick value of 6, an animation length of 1.5 and 10 ticks per
                    // second, one beam yields 90, while the per-second value is 6 × 10 ×
                    // attackCooldown, so 60 with a cooldown factor of 1.
                    float valuePerBeam = value * animationLength * ticksPerSecond;
                    float valuePerSecond = value * ticksPerSecond * attackCooldown;

                    float valuePerSecondCompared = 0f;
                    float valuePerBeamCompared = 0f;
                    if (outputComparisonPossible)
                    {
                        var valueRaw = comparedPart.statCache.totals[dc.key];

                        // The compared part is converted by its own mode: a cooldown-synced part
                        // uses the beam formulas, any other the shot formula, so a beam can be
                        // compared against non-beam output.
                        float valuePerBeamComparedRaw = isCooldownSynced_C ? valueRaw * animationLength_C * ticksPerSecond : Mathf.RoundToInt(shotCount_C * valueRaw * fragmentCount_C * shotSpread_C);
                        float valuePerSecondComparedRaw = (isCooldownSynced_C ? valueRaw * ticksPerSecond : valuePerBeamComparedRaw / actionTimeMain_C_Unadjusted) * attackCooldown_C;

                        valuePerSecondCompared = valuePerSecond - valuePerSecondComparedRaw;
                        valuePerBeamCompared = valuePerBeam - valuePerBeamComparedRaw;
                    }

                    blockOutputAlt.AddToColumn(0, dc, valuePerSecond, valuePerSecondCompared);
                    blockOutputAlt.AddToColumn(1, dc, valuePerBeam, valuePerBeamCompared);
                }
                else
                {
                    // Per-action total and its rate: 4 shots of 12 with 1 fragment and a spread
                    // factor of 1 give 48; with a spawn time of 2 and a cooldown factor of 1, the
                    // middle column shows 24.
                    float valueRaw = Mathf.RoundToInt(shotCount * value * fragmentCount * shotSpread);
                    float valueRaw2 = valueRaw / actionTimeSpawn * attackCooldown;

                    float valueRawCompared = 0f;
                    float valueRawCompared2 = 0f;
                    float valueRawCompared3 = 0f;
                    if (outputComparisonPossible)
                    {
                        var valueCompared = comparedPart.statCache.totals[dc.key];

                        // The compared part's totals come from its own mode, as in the beam
                        // branch, so each delta is displayed minus compared.
                        float valueRawComparedBuffered = isCooldownSynced_C ? valueCompared * animationLength_C * ticksPerSecond : Mathf.RoundToInt(shotCount_C * valueCompared * fragmentCount_C * shotSpread_C);
                        float valueRawCompared2Buffered = (isCooldownSynced_C ? valueCompared * ticksPerSecond : valueRawComparedBuffered / actionTimeMain_C_Unadjusted) * attackCooldown_C;

                        // The first column delta compares raw per-hit values, while the other two
                        // compare the derived totals.
                        valueRawCompared = value - valueCompared;
                        valueRawCompared2 = valueRaw2 - valueRawCompared2Buffered;
                        valueRawCompared3 = valueRaw - valueRawComparedBuffered;
                    }

                    blockOutputAlt.AddToColumn(0, dc, value, valueRawCompared);
                    blockOutputAlt.AddToColumn(1, dc, valueRaw2, valueRawCompared2);
                    blockOutputAlt.AddToColumn(2, dc, valueRaw, valueRawCompared3);
                }
            }

            // Buildup rows follow the numeric rows and reuse the same formulas without any
            // comparison.
            foreach (var kvp in partOutputBuildups)
            {
                string key = kvp.Key;
                float amountRaw = kvp.Value;

                // Keys without a status entry are skipped.
                var dcStatus = DataMultiLinker<DataContainerUnitStatus>.GetEntry(key);
                if (dcStatus != null)
                {
                    // Add block with status buildup above the numeric output blocks
                    blockOutputAlt.AddBlockStatusBuildup(dcStatus);

                    float amount = amountRaw;

                    // Melee buildup rows pass 1 where the other kinds pass 0.
                    if (hasMeleeWeaponTag)
                    {
                        blockOutputAlt.AddToColumn(0, dcStatus.colorHighlight, amount, 1f, true);
                    }
                    else if (hasBeamWeaponTag)
                    {
                        float amountP1 = amount * animationLength * ticksPerSecond;
                        float amountP2 = amount * ticksPerSecond * attackCooldown;

                        blockOutputAlt.AddToColumn(0, dcStatus.colorHighlight, amountP2, 0f, true);
                        blockOutputAlt.AddToColumn(1, dcStatus.colorHighlight, amountP1, 0f, true);
                    }
                    else
                    {
                        float amountP1 = Mathf.RoundToInt(shotCount * amount * fragmentCount * shotSpread);
                        var amountP2 = amountP1 / actionTimeSpawn * attackCooldown;

                        blockOutputAlt.AddToColumn(0, dcStatus.colorHighlight, amount, 0f, true);
                        blockOutputAlt.AddToColumn(1, dcStatus.colorHighlight, amountP2, 0f, true);
                        blockOutputAlt.AddToColumn(2, dcStatus.colorHighlight, amountP1, 0f, true);
                    }
                }
            }

            // The output block's height is read only after FinishRedraw, so it reflects the rows
            // just added.
            blockOutputAlt.FinishRedraw();

            blockOffset += blockOutputAlt.widget.height;
        }
        else if (hasGameplayBlocks)
        {
            // Parts with an activation subsystem but no projectile, beam or melee data get only
            // the timeline and an activation count.
            blockTimeline.transform.localPosition = new Vector3(0, -blockOffset, 0);
            blockOffset += blockTimeline.widget.height;

            float actionTimeMain;
            float actionTimeSpawn;
            // The second out value fills the spawn time used as the action length in the timeline.
            EquipmentUtility.TryGetActivationStats(displayedPart, partParentUnit, out actionTimeMain, out actionTimeSpawn);

            string actionTimeText = null;
            string actionTimeOptimalText = null;

            // Compared activation times are computed with the displayed part's parent unit.
            if (compare && comparedPart != null)
            {
                float actionTimeComparedMain;
                float actionTimeComparedMainUnadjusted;
                EquipmentUtility.TryGetActivationStats(comparedPart, partParentUnit, out actionTimeComparedMain, out actionTimeComparedMainUnadjusted);

                actionTimeText = DataHelperStats.GetComparedValueText(actionTimeMain, actionTimeComparedMain, 100f, true, true);
                actionTimeOptimalText = DataHelperStats.GetComparedValueText(actionTimeSpawn, actionTimeComparedMainUnadjusted, 100f, true, true);
            }
            else
            {
                actionTimeText = DataHelperStats.GetValueText(actionTimeMain, 100f);
                actionTimeOptimalText = DataHelperStats.GetValueText(actionTimeMain, 100f);
            }

            blockTimeline.actionDuration = actionTimeSpawn;
            blockTimeline.actionOptimalInterval = actionTimeMain;
            blockTimeline.Redraw();

            blockTimeline.labelLeftHint.text = Txt.Get("ui_base", "inventory_info_stat_action_duration");
            blockTimeline.labelLeftValue.text = actionTimeText + " [aa]" + Txt.Get("ui_base", "inventory_info_postfix_seconds");
            blockTimeline.labelRightHint.text = Txt.Get("ui_base", "inventory_info_stat_optimal_frequency");
            blockTimeline.labelRightValue.text = actionTimeOptimalText + " [aa]" + Txt.Get("ui_base", "inventory_info_postfix_seconds");

            // The act_count stat is rounded, and the shots row is added only when it is above
            // zero.
            int actCount = Mathf.RoundToInt(DataHelperStats.GetCachedStatForPart("act_count", displayedPart));
            if (actCount > 0)
            {
                string statShotName = Txt.Get("ui_base", "inventory_info_stat_shots_name");
                string statShotDesc = Txt.Get("ui_base", "inventory_info_stat_shots_desc");
                string statShotValue = actCount.ToString();
                blockStats.AddBlock(statShotName, statShotDesc, statShotValue);
            }
        }

        // STATS

        if (locationPermitsDetailsLast)
        {
            // Closes the stats block opened earlier, after adding part stats, so the shots rows
            // from the firing or activation sections are included.
            blockStats.transform.localPosition = new Vector3(0, -blockOffset, 0);
            blockStats.AddStatsForPart();
            // Call at the end to add empty dupes to block tail as well
            blockStats.RedrawEnd();

            blockOffset += blockStats.widget.height;
        }

        // DESCRIPTION

        blockDescription.gameObject.SetActive(true);
        // The description block always shows, even when the buffer is empty.
        blockDescription.transform.localPosition = new Vector3(0, -blockOffset, 0);
        blockDescription.labelDescription.text = sb.ToString();
        // The background is the label height plus 16 px of padding, and the widget takes the same
        // height so the offset below accounts for it.
        blockDescription.spriteBackground.height = blockDescription.labelDescription.height + 16;
        blockDescription.widget.height = blockDescription.spriteBackground.height;

        blockOffset += blockDescription.spriteBackground.height;

        // COST

        if (locationPermitsDetailsLast)
        {
            // Cost is placed only when details are allowed; otherwise it is hidden and adds no
            // height.
            blockCost.gameObject.SetActive(true);
            blockCost.transform.localPosition = new Vector3(0, -blockOffset, 0);
            blockCost.RedrawForPart(displayedPart);

            blockOffset += blockCost.widget.height;
        }
        else
        {
            blockCost.gameObject.SetActive(false);
        }

        // SUBSYSTEMS

        if (locationPermitsDetailsLast)
        {
            // Can't use the preassembled subsystem list because it doesn't include hardpoints without a subsystem snapped into them
            subsystemsInPart.Clear();
            // Only hardpoints that are internal, exposed and not visual get a slot; an empty
            // hardpoint still gets an entry with a null subsystem.
            foreach (var hardpointKey in displayedPart.partBlueprint.hardpoints)
            {
                var hardpointInfo = DataMultiLinker<DataContainerSubsystemHardpoint>.GetEntry(hardpointKey, true);
                // Hardpoints without data are skipped; Dictionary.Add throws if the blueprint
                // lists the same hardpoint twice.
                if (hardpointInfo != null && !hardpointInfo.visual && hardpointInfo.exposed && hardpointInfo.isInternal)
                {
                    var subsystemPerHardpoint = EquipmentUtility.GetSubsystemInPart(displayedPart, hardpointKey, false, subsystems);
                    subsystemsInPart.Add(hardpointInfo, subsystemPerHardpoint);
                }
            }

            blockSubsystems.gameObject.SetActive(true);

            // Align the subsystem block under the cost block
            var blockLocalY = blockCost.transform.localPosition.y - blockCost.widget.height;

            // Keeps the x set by ApplyFacing and only moves the block vertically.
            blockSubsystems.transform.localPosition = new Vector3(blockSubsystems.transform.localPosition.x, blockLocalY, 0f);
            // Hover, the mirrored facing and whether the panel is in the workshop are passed so
            // the subsystems block can adjust its slots.
            blockSubsystems.Redraw(subsystemsInPart, hover, !facingRightLast, locationLast == Location.Workshop);
        }
        else
        {
            blockSubsystems.gameObject.SetActive(false);
        }

        // The holder rises by the full stacked height only where the location pushes it up or the
        // inspector flag asks for it.
        if (blockHolderOffset || positionPushedUp)
            blockHolder.localPosition = blockHolderPositionBase + new Vector3(0, blockOffset, 0);
        else
            blockHolder.localPosition = blockHolderPositionBase;
    }

    /// <summary>
    /// Tries the project's part output first and falls back to its subsystem output; a project with
    /// neither, or a null project, closes the panel.
    /// </summary>
    public void OnPinnedWorkshopProject(DataBlockWorkshopProjectProcessed pr)
    {
        bool displayAttempted = false;

        if (pr != null)
        {
            var ppData = WorkshopUtility.GetPartPresetFromOutput(pr.outputParts);
            if (ppData != null)
            {
                displayAttempted = true;

                int rating = pr.rating;
                // The level comes from the workshop, not from the project, and the rating from the
                // project.
                int level = WorkshopUtility.GetWorkshopOutputLevel();

                OnPinnedPartPreset(ppData, rating, level);
            }
            else
            {
                var ssData = WorkshopUtility.GetSubsystemBlueprintFromOutput(pr.outputSubsystems);
                if (ssData != null)
                {
                    displayAttempted = true;

                    OnPinnedSubsystemBlueprint(ssData);
                }
            }
        }

        // Assume that a new project has been selected with no valid part or subsystem outputs
        if (!displayAttempted)
        {
            TryExit();
        }
    }

    public void OnPinnedPartPreset(DataContainerPartPreset partPreset, int rating, int level)
    {
        if (partPreset == null)
        {
            TryExit();
            return;
        }

        // Builds a preview part from the preset, rating and level; both IDs are cleared so
        // OnPartPinned cannot short-circuit and the preview is drawn like a real pinned part.
        var dummyPart = EquipmentUtility.GetPreviewPart(partPreset, rating, level);
        if (dummyPart == null)
        {
            TryExit();
            return;
        }

        partIDDisplayedLast = IDUtility.invalidID;
        partIDPinned = IDUtility.invalidID;

        OnPartPinned(dummyPart.id.id);
    }

    public void OnPinnedSubsystemBlueprint(DataContainerSubsystem subsystemBlueprint)
    {
        if (subsystemBlueprint == null)
        {
            TryExit();
            return;
        }

        // A preview subsystem entity is created from the blueprint, and both subsystem IDs are
        // cleared so the pin always redraws.
        var dummySystem = EquipmentUtility.GetPreviewSubsystem(subsystemBlueprint);
        if (dummySystem == null)
        {
            TryExit();
            return;
        }

        subsystemIDPinned = IDUtility.invalidID;
        subsystemIDDisplayedLast = IDUtility.invalidID;

        OnSubsystemPinned(dummySystem.id.id);
    }

    // SUBSYSTEMS

    public EquipmentEntity GetSubsystemPinned()
    {
        // Resolves the pinned subsystem on each call, like GetPartPinned.
        return IDUtility.GetEquipmentEntity(subsystemIDPinned);
    }

    /// <summary>
    /// Unlike OnPartPinned, it stores the pin even when unchanged. A refresh runs only when the
    /// subsystem exists and differs from the one shown, and a missing entity closes the panel while
    /// the stale pin stays stored.
    /// </summary>
    public void OnSubsystemPinned(int subsystemIDPinned, bool allowEntry = true)
    {
        // Don't skip refreshing subsystem when pinning ones done in base view
        this.subsystemIDPinned = subsystemIDPinned;

        if (IDUtility.GetEquipmentEntity(subsystemIDPinned) != null)
        {
            if (subsystemIDPinned != subsystemIDDisplayedLast)
            {
                OnSubsystemRefresh(subsystemIDPinned, null, allowEntry);
            }
        }
        else
        {
            TryExit();
        }
    }

    public void OnSubsystemUnpinned(int subsystemIDUnpinned)
    {
        subsystemIDPinned = IDUtility.invalidID;

        // The panel closes only when the unpinned subsystem is the one on screen.
        if (subsystemIDDisplayedLast == subsystemIDUnpinned)
        {
            TryExit();
            subsystemIDDisplayedLast = IDUtility.invalidID;
        }
    }

    /// <summary>
    /// No skip check: every hover rebuilds the subsystem panel, comparing against the pinned
    /// subsystem when there is one.
    /// </summary>
    public void OnSubsystemHoverStart(int subsystemIDHovered)
    {
        OnSubsystemRefresh(subsystemIDHovered);
    }

    /// <summary>
    /// Ignored if another item has taken over; otherwise it closes when nothing is pinned or
    /// returns to the pinned subsystem.
    /// </summary>
    public void OnSubsystemHoverEnd(int subsystemIDHovered)
    {
        if (subsystemIDDisplayedLast != subsystemIDHovered)
            return;

        if (subsystemIDPinned == IDUtility.invalidID)
        {
            TryExit();
            subsystemIDDisplayedLast = IDUtility.invalidID;
        }
        else
        {
            OnSubsystemRefresh(subsystemIDPinned);
        }
    }

    /// <summary>
    /// Allows drawing when at least one of the base inventory, unit loadout, salvage debriefing or
    /// workshop views is entered, or the game state is combat.
    /// </summary>
    private bool IsEntryAllowed()
    {
        bool baseLoadout = CIViewBaseInventory.ins.IsEntered();
        bool unitLoadout = CIViewBaseLoadout.ins.IsEntered();
        bool debriefing = CIViewDebriefingSalvage.ins.IsEntered();
        bool workshop = CIViewBaseWorkshopV2.ins.IsEntered();
        bool combat = IDUtility.IsGameState("combat");

        if (!baseLoadout && !unitLoadout && !debriefing && !workshop && !combat)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Builds the subsystem panel: validates the context and entity, decides on comparison,
    /// composes the description, hides part-only blocks and stacks header, stats, description and
    /// cost.
    /// </summary>
    public void OnSubsystemRefresh(int subsystemIDDisplayed, string customContext = null, bool allowEntry = true)
    {
        if (!IsEntryAllowed())
        {
            TryExit();
            return;
        }

        // Unlike the part path, a closed host inventory logs a warning, clears a matching pin and
        // closes the panel.
        if (inventory != null && !inventory.IsEntered())
        {
            Debug.LogWarning("Ignoring call to display subsystem due to host inventory being closed");

            if (subsystemIDDisplayed == subsystemIDPinned)
                subsystemIDPinned = IDUtility.invalidID;

            TryExit();
            return;
        }

        // Reload the equipment entity to ensure the UI is up to date with its data - otherwise name change may not be visible if collapsing and expanding this view
        var displayedSubsystem = IDUtility.GetEquipmentEntity(subsystemIDDisplayed);

        // Missing, non-subsystem, destroyed or data-less entities clear a matching pin and close
        // the panel.
        if (displayedSubsystem == null || !displayedSubsystem.isSubsystem || displayedSubsystem.isDestroyed || !displayedSubsystem.hasDataLinkSubsystem)
        {
            if (subsystemIDDisplayed == subsystemIDPinned)
                subsystemIDPinned = IDUtility.invalidID;

            TryExit();

            return;
        }

        DataContainerSubsystem dcsDisplayed = displayedSubsystem.dataLinkSubsystem.data;
        // Without hardpoint info the subsystem cannot be labelled or compared, so it is treated
        // like a missing entity.
        DataContainerSubsystemHardpoint dchDisplayed = EquipmentUtility.GetHardpointInfoForSubsystem(displayedSubsystem);

        if (dchDisplayed == null)
        {
            Debug.LogWarning($"Failed to find blueprint or hardpoint info for subsystem {subsystemIDDisplayed}");

            if (subsystemIDDisplayed == subsystemIDPinned)
                subsystemIDPinned = IDUtility.invalidID;

            TryExit();

            return;
        }

        partLast = false;
        customContextLast = customContext;

        // TryEntry itself returns early when already entered.
        if (allowEntry)
            TryEntry();

        // The displayed part ID is cleared next, so returning to a part later always rebuilds.
        subsystemIDDisplayedLast = subsystemIDDisplayed;

        // Unset this display because subsystem info window shows over that space and may be placed on top of part info one (also this one calls it when destroyed away etc.)
        partIDDisplayedLast = IDUtility.invalidID;

        // Compared subsystem
        EquipmentEntity subsystemCompared = null;
        DataContainerSubsystem dcsCompared = null;
        DataContainerSubsystemHardpoint dchCompared = null;

        // A subsystem is never compared with itself; the compared one must be pinned and different
        // from the displayed one.
        if (subsystemIDPinned != IDUtility.invalidID && subsystemIDPinned != subsystemIDDisplayed)
        {
            var subsystemComparedTemp = IDUtility.GetEquipmentEntity(subsystemIDPinned);
            subsystemCompared = subsystemComparedTemp;
            // If the pinned ID no longer resolves, the entity is null and no comparison is drawn.
            if (subsystemComparedTemp != null)
            {
                dcsCompared = subsystemComparedTemp.dataLinkSubsystem.data;
                dchCompared = EquipmentUtility.GetHardpointInfoForSubsystem(subsystemComparedTemp);
            }
        }

        // Comparison needs the compared subsystem to sit in the same hardpoint key as the
        // displayed one.
        bool showComparison = dcsCompared != null && dchCompared != null && dchCompared.key == dchDisplayed.key;

        // Alter the initial state of the comparison flag for nonidentical content
        if (showComparison)
        {
            // Group keys must match in the same order: [a, b] against [b, a] drops the comparison,
            // as does a null list on either side.
            var tagsShown = dcsDisplayed.groupFilterKeys;
            var tagsCompared = dcsCompared.groupFilterKeys;

            if (tagsShown == null || tagsCompared == null || !tagsShown.SequenceEqual(tagsCompared))
            {
                showComparison = false;
            }
        }

        // Used to disable options in base customization UI if func is called while player base is loaded
        bool inBase = IDUtility.IsGameState("basecrawler");
        // Favorites for subsystems are offered only in the base outside the workshop and without
        // comparison.
        bool inBaseWorkshop = inBase && CIViewBaseWorkshopV2.ins.IsEntered();

        // Reports system can pin but only uses a hover panel
        if (CIViewDebriefingSalvage.ins.IsEntered())
            showComparison = false;

        // GATHER STATS

        var statsDisplayed = DataHelperStats.GetStatDataInSubsystem(displayedSubsystem, out HashSet<string> statsShown, true, false);
        List<DataContainerUnitStat> statsCompared = null;
        HashSet<string> statsComparedShown = null;
        if (showComparison)
        {
            statsCompared = DataHelperStats.GetStatDataInSubsystem(subsystemCompared, out statsComparedShown, true, true);
        }

        // DESCRIPTION

        sb.Clear();

        // Add damage state suffix
        if (CIViewDebriefingSalvage.ins.IsEntered())
        {
            // Salvage notes mirror the part path, using the subsystem's own parent unit.
            bool partIsWrecked = displayedSubsystem.isWrecked;
            bool hasPartUnitParent = false;
            bool partUnitIsFriendlyInPlayerGarage = false;

            // The lost note appears only when the parent resolves and is friendly.
            if (displayedSubsystem.hasPartParentUnit)
            {
                var partParentUnit = IDUtility.GetPersistentEntity(displayedSubsystem.partParentUnit.persistentID);
                if (partParentUnit != null)
                {
                    hasPartUnitParent = true;
                    partUnitIsFriendlyInPlayerGarage = CombatUIUtility.IsUnitFriendly(partParentUnit);
                }
            }

            if (partIsWrecked)
            {
                sb.Append("[ffbb77]■ " + Txt.Get("ui_base", "debriefing_item_damaged_name") + "[aa]: " + Txt.Get("ui_base", "debriefing_item_damaged_desc") + "[ff][-]\n\n");
            }
            else
            {
                sb.Append("[-]■ " + Txt.Get("ui_base", "debriefing_item_intact_name") + "[aa]: " + Txt.Get("ui_base", "debriefing_item_intact_desc") + "[ff]\n\n");
            }

            if (hasPartUnitParent && partUnitIsFriendlyInPlayerGarage)
            {
                sb.Append("[ff9999]■ " + Txt.Get("ui_base", "debriefing_item_lost_name") + "[aa]: " + Txt.Get("ui_base", "debriefing_item_lost_desc") + "[ff][-]\n\n");
            }
        }

        // The processed description goes in italics when present.
        string subsystemDesc = dcsDisplayed.textDescProcessed?.s;
        if (!string.IsNullOrEmpty(subsystemDesc))
        {
            sb.Append("[i]");
            sb.Append(subsystemDesc);
            sb.Append("[/i]");
        }

        // Function descriptions are appended right after the description and before group
        // paragraphs.
        UnitStatusUtility.AppendFunctionDescriptionsFromSubsystem(dcsDisplayed, sb);

        // Group paragraphs follow the same visibleInDesc and non-empty rules as for parts.
        if (dcsDisplayed.groupFilterKeys != null && dcsDisplayed.groupFilterKeys.Count > 0)
        {
            foreach (var groupKey in dcsDisplayed.groupFilterKeys)
            {
                var groupInfo = DataMultiLinker<DataContainerEquipmentGroup>.GetEntry(groupKey);
                if (groupInfo != null && groupInfo.visibleInDesc && !string.IsNullOrEmpty(groupInfo.textName) && !string.IsNullOrEmpty(groupInfo.textDesc))
                {
                    if (sb.Length > 0)
                        sb.Append("\n\n");

                    sb.Append(groupInfo.textName);
                    sb.Append("[aa]: ");
                    sb.Append(groupInfo.textDesc);
                    sb.Append("[ff]");
                }
            }
        }

        // All up to this point is the same for the system in the customization screen and the one in the loadout screen
        if (!string.IsNullOrEmpty(dchDisplayed.textDesc))
        {
            // The hardpoint paragraph is last and is added only when the hardpoint has a
            // description.
            if (sb.Length > 0)
                sb.Append("\n\n");

            sb.Append(dchDisplayed.textName);
            sb.Append("[aa]: ");
            sb.Append(dchDisplayed.textDesc);
            sb.Append("[ff]");
        }

        // HIDE UNUSED

        blockTraits.gameObject.SetActive(false);
        // Part-only blocks are hidden so stale part content never shows under a subsystem.
        blockArea.gameObject.SetActive(false);
        blockTimeline.gameObject.SetActive(false);
        blockOutputAlt.gameObject.SetActive(false);
        blockHealth.gameObject.SetActive(false);
        blockSubsystems.gameObject.SetActive(false);

        // HEADER

        int blockOffset = 0;
        // The layout starts again at offset 0 with the header.
        blockHeader.gameObject.SetActive(true);
        blockArea.transform.localPosition = new Vector3(0, -blockOffset, 0);
        blockOffset += blockHeader.widget.height;

        // A missing processed name yields null, leaving the name label empty.
        var subsystemName = dcsDisplayed.textNameProcessed?.s;
        int ratingDisplayed = displayedSubsystem.hasRating ? displayedSubsystem.rating.i : 1;
        string ratingName = DataHelperStats.GetRatingString(ratingDisplayed, false, true, true);

        // Tooltip position - place under the level button there but over the remaining info holder portion there's no level
        blockHeader.buttonHintGroup.tooltipUsed = false;
        blockHeader.buttonHintGroup.transform.localPosition = blockHeader.nameGroupPositionSubsystem;

        blockHeader.labelName.text = subsystemName;
        // The subtitle joins rating and hardpoint, e.g. the rating name, then " / ", then the
        // hardpoint name.
        blockHeader.labelSubname.text = ratingName + " / " + dchDisplayed.textName;
        blockHeader.buttonFavorite.gameObject.SetActive(!showComparison && inBase && !inBaseWorkshop);

        // The context label may be reused for tooltip contents when hovering over parts in the locations where no salvage is possible (but where visual difference between parts is needed)
        //  Tooltips are redrawn when hovering / losing focus on them
        bool showContextLabel = showComparison || !primary;
        blockHeader.widgetContext.gameObject.SetActive(showContextLabel);

        bool isFavorite = displayedSubsystem.isFavorite;
        blockHeader.holderFavorite.SetActive(isFavorite);

        // Level, serial and upgrade controls belong to parts and are hidden here.
        blockHeader.buttonLevelUpgrade.gameObject.SetActive(false);
        blockHeader.buttonHintLevel.gameObject.SetActive(false);
        blockHeader.buttonHintSerial.gameObject.SetActive(false);

        // The header icon comes from the hardpoint instead of an equipment group.
        blockHeader.spriteGroup.spriteName = dchDisplayed.icon;
        blockHeader.spriteGroup.MakePixelPerfect();
        blockHeader.labelLevel.gameObject.SetActive(false);

        // Rating tints the group button as for parts; subsystems without a rating use rating 1.
        var ratingColor = DataHelperStats.GetLoadoutColor(ratingDisplayed);
        blockHeader.buttonGroup.OverrideHueSaturation(ratingColor);

        var colorTransparent = blockHeader.spriteFrameRating.color.WithAlpha(0.3f);
        blockHeader.buttonHintGroup.tooltipColor = colorTransparent;

        // Same frame rule as parts: 3 or above, 2, and everything else.
        string ratingBackgroundSprite = ratingDisplayed >= 3 ? "s_background_button3_st" : ratingDisplayed == 2 ? "s_background_button2_st" : "s_background_button1_st";
        blockHeader.spriteFrameRating.spriteName = ratingBackgroundSprite;

        blockHeader.holderUpgrades.SetActive(false);

        // STATS

        if (locationPermitsDetailsLast)
        {
            // The stats block opens and closes in one step because no other rows are added for
            // subsystems.
            blockStats.gameObject.SetActive(true);
            blockStats.transform.localPosition = new Vector3(0, -blockOffset, 0);
            blockStats.RedrawStart(displayedSubsystem, statsDisplayed, subsystemCompared, statsCompared, statsComparedShown);
            blockStats.AddStatsForSubsystem();
            blockStats.RedrawEnd();
        }
        else
        {
            blockStats.gameObject.SetActive(false);
        }

        blockOffset += blockStats.widget.height;

        // DESCRIPTION

        blockDescription.gameObject.SetActive(true);
        blockDescription.transform.localPosition = new Vector3(0, -blockOffset, 0);
        blockDescription.labelDescription.text = sb.ToString();
        blockDescription.spriteBackground.height = blockDescription.labelDescription.height + 16;
        blockDescription.widget.height = blockDescription.spriteBackground.height;

        blockOffset += blockDescription.spriteBackground.height;

        // COST

        blockCost.gameObject.SetActive(true);
        // Cost is drawn for subsystems regardless of the location's detail permission.
        blockCost.transform.localPosition = new Vector3(0, -blockOffset, 0);
        blockCost.RedrawForSubsystem(displayedSubsystem);

        blockOffset += blockCost.widget.height;

        // Offset only the options navigation if it's actually samed in the loadout
        if (blockHolderOffset)
            blockHolder.localPosition = blockHolderPositionBase + new Vector3(0, blockOffset, 0);

        // DEVELOPER DATA

        bool developerMode = DataShortcuts.debug.developerMode;
        // The developer button follows the same rule as for parts: primary panel only and no
        // comparison.
        blockHeader.buttonHintDeveloper.gameObject.SetActive(developerMode && !showComparison && primary);
        if (developerMode && !showComparison)
        {
            // The tooltip reads as: ID, blueprint key, groups and processed tags.
            string subsystemKey = dcsDisplayed.key;
            string subsystemTags = UtilityString.ToStringFormatted(dcsDisplayed.tagsProcessed);
            var subsystemGroupKeys = dcsDisplayed.groupFilterKeys;
            string subsystemGroups = subsystemGroupKeys != null && subsystemGroupKeys.Count > 0 ? UtilityString.ToStringFormatted(subsystemGroupKeys) : "-";
            blockHeader.buttonHintDeveloper.tooltipContent = string.Format("[aa]ID: [ff]{0}\n[aa]Blueprint: [ff]{1}\n\n[aa]Groups:[ff]\n{2}\n\n[aa]Tags:[ff]\n{3}", displayedSubsystem.id.id, subsystemKey, subsystemGroups, subsystemTags);
        }

        // Additionally adjust button block's position along with holder if subsystem details are displayed in place of part ones
        if (blockHolderOffset || positionPushedUp)
            blockHolder.localPosition = blockHolderPositionBase + new Vector3(0, blockOffset, 0);
        else
            blockHolder.localPosition = blockHolderPositionBase;
    }

    [Button]
    private static void OnTutorial()
    {
    }

    /// <summary>
    /// Only the health block's hint text is refreshed here; other labels are rewritten on the next
    /// part or subsystem refresh.
    /// </summary>
    public void RefreshLocalization()
    {
        blockHealth.RefreshHintText();
    }

}
