/*
 * Draws a combat status strip for one unit composite: a header with the composite's name and type
 * tinted by side, a row of tabs for its member units, and a small animated message log.
 * OnCompositeCreated stores the composite key, enters the view and builds tabs through
 * RedrawUnitTabs, RedrawList and RedrawInstance, filling a map from combat ID to tab. RedrawUnit,
 * RedrawUnitState and RedrawUnitSelection later update tabs through that map. Log messages enter
 * through static methods that act on the single instance set in Awake, newest first. Update then
 * runs a three-state machine that slides one entry in or out at a time over a fixed pool of
 * helpers.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;
using PhantomBrigade;
using PhantomBrigade.Combat;
using PhantomBrigade.Combat.Systems;
using PhantomBrigade.Data;
using PhantomBrigade.Game;
using PhantomBrigade.Input;
using PhantomBrigade.Functions;
using PhantomBrigade.Input.Components;
using UnityEngine.SocialPlatforms;

public class CIViewCombatCompositeStatus : CIView, IViewLocalized
{
    /// <summary>
    /// Set in Awake; the static log methods and IsSafe read it, so only one live instance is
    /// expected.
    /// </summary>
    public static CIViewCombatCompositeStatus ins;

    // Main composite bar

    public CIBar barMain;
    public UILabel labelType;
    public UILabel labelName;
    /// <summary>
    /// Key of the composite instance currently shown; null when none is linked, which makes
    /// RedrawUnitTabs return early.
    /// </summary>
    private string compositeInstanceLinked;
    public UIWidget backgroundWidget;
    public Color colorAlly;
    public Color colorEnemy;

    // Unit status

    public int unitTabSpacing = 50;
    public UnityEngine.Vector2 unitTabPositionBase;
    public List<UIWidget> widgetsTinted = new List<UIWidget>();
    public CIHelperTimelineUnitComposite unitTabRoot;
    public UnityEngine.Transform unitTabHolder;
    public CIHelperTimelineUnitComposite unitTabPrefab;
    public UIWidget unitGroupWidget;
    public UIWidget unitSelectorWidget;

    /// <summary>
    /// Reused for each RedrawInstance call to build the tooltip text; it is cleared at the start of
    /// each call.
    /// </summary>
    private StringBuilder sb = new StringBuilder();
    /// <summary>
    /// Persistent entities of the composite's members that will get tabs, rebuilt on every
    /// RedrawUnitTabs pass.
    /// </summary>
    private List<PersistentEntity> unitListSorted = new List<PersistentEntity>();
    private List<CIHelperTimelineUnitComposite> unitTabPool = new List<CIHelperTimelineUnitComposite>();
    /// <summary>
    /// Maps combat entity ID to the tab showing that unit. It is cleared and refilled by each
    /// RedrawUnitTabs pass, so it only holds units from the latest pass.
    /// </summary>
    private Dictionary<int, CIHelperTimelineUnitComposite> unitTabInstances = new Dictionary<int, CIHelperTimelineUnitComposite>();
    private List<int> unitCombatIDsDisplayed = new List<int>();

    // Log

    public UIHideable logHideable;
    public UIHideable logExpandedHideable;
    public UIPanel logPanel;
    public UISprite logBackground;
    
    public UnityEngine.Transform logEntryHolder;
    public CIHelperCombatLogEntry logEntryPrefab;

    public int logLimit = 5;
    public float logAnimDurationShort = 0.2f;
    public float logAnimDuration = 1f;
    public float logAnimOffset = 1f;
    public CIButton logButtonExpand;

    /// <summary>
    /// Log entries with the newest at index 0, because OnCompositeLog inserts at the front; the
    /// oldest is at the end and departs first.
    /// </summary>
    [NonSerialized]
    private List<LogEntryState> logEntries = new List<LogEntryState>();

    /// <summary>
    /// Fixed set of helpers built in Awake, one per logLimit slot; helper 0 shows the newest entry
    /// and contents shift toward higher indexes.
    /// </summary>
    [NonSerialized]
    private List<CIHelperCombatLogEntry> logInstancePool = new List<CIHelperCombatLogEntry>();
    
    [NonSerialized]
    private bool logExpanded = false;

    /// <summary>
    /// Index into logEntries of the entry that is arriving; -1 when no arrival is in progress.
    /// </summary>
    [NonSerialized]
    private int logArrivalIndex = -1;

    [NonSerialized]
    private LogState logState = LogState.Idle;

    /// <summary>
    /// Unscaled time at which the current Departing or Arriving state began, used to compute
    /// animation progress.
    /// </summary>
    [NonSerialized]
    private float logStateStartTime = -1f;

    /// <summary>
    /// Total stacked height of the visible helpers, recomputed by ReflowLog and used as the
    /// background height while the log is expanded.
    /// </summary>
    [NonSerialized]
    private float logHeightExpanded = 4f;

    private static bool IsSafe()
    {
        return ins != null && Application.isPlaying;
    }

    /// <summary>
    /// Registers the instance, hooks the expand button and fills the log pool with logLimit
    /// helpers. The prefab itself becomes slot 0 and the rest are copies under logEntryHolder.
    /// Every helper starts active with label alpha 0, so ReflowLog ignores it until an arrival
    /// makes it visible.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        ins = this;

        logButtonExpand.callbackOnClick = new UICallback(OnLogExpandToggle);

        for (int i = 0; i < logLimit; i++)
        {
            // Reuse the prefab as first instance 
            if (i == 0)
            {
                logEntryPrefab.gameObject.SetActive(true);
                logEntryPrefab.label.alpha = 0f;
                logInstancePool.Add(logEntryPrefab);
            }
            // Create a new instance and store it
            else
            {
                var logHelperInstance = UIHelper.CreateUIObject(logEntryPrefab, logEntryHolder);
                logHelperInstance.gameObject.SetActive(true);
                logHelperInstance.label.alpha = 0f;
                logInstancePool.Add(logHelperInstance);
            }
        }
    }

    public override void TryEntry()
    {
        base.TryEntry();
    }

    public void RefreshLocalization()
    {

    }

    // Composite status bar

    public void OnCompositeCreated(DataContainerUnitComposite blueprint, string instanceName)
    {
        // Nothing is shown for composites created after combat has been resolved, or when the
        // blueprint, its UI data, the name or the member list is missing.
        if (ScenarioUtility.IsCombatResolved())
            return;

        if (blueprint == null || blueprint.uiProcessed == null || string.IsNullOrEmpty(instanceName))
        {
            return;
        }

        var unitsInComposite = UnitUtilities.GetUnitsInComposite(instanceName);
        if (unitsInComposite == null || unitsInComposite.Count == 0)
        {
            return;
        }

        string instanceTextName = "-";
        string instanceTextType = "-";
        int instanceIndex = 0;

        var instanceCompositeRoot = UnitUtilities.GetUnitCompositeRoot(instanceName);
        // The identification index stays 0 when no root entity is found, and then the name is
        // shown without a number.
        if (instanceCompositeRoot != null)
        {
            instanceIndex = instanceCompositeRoot.unitCompositeRoot.identificationIndex;
        }
        
        if (!string.IsNullOrEmpty(blueprint.uiProcessed?.textName?.s))
        {
            // A positive index is appended to the blueprint name, e.g. name "N" with index 2 gives
            // "N 2". Index 0 gives the bare name, and a missing name leaves "-".
            if (instanceIndex > 0)
            {
                instanceTextName = string.Format("{0} {1}", blueprint.uiProcessed.textName.s, instanceIndex);
            }
            else
            {
                instanceTextName = blueprint.uiProcessed.textName.s;
            }
        }

        if (!string.IsNullOrEmpty(blueprint.uiProcessed?.textType?.s))
        {
            instanceTextType = blueprint.uiProcessed.textType.s;
        }

        labelName.text = instanceTextName;
        labelType.text = instanceTextType;
        compositeInstanceLinked = instanceName;

        // Guess whether it's an ally or an enemy from any child unit's faction 
        bool compositeIsAlly = false;
        // Only units carrying the composite root component set the flag. If several do, the last
        // one enumerated decides; if none do, the composite is treated as an enemy.
        foreach (KeyValuePair<string, CombatEntity> kvp in unitsInComposite)
        {
            CombatEntity unit = kvp.Value;
            if (unit.hasUnitCompositeRoot)
            {
                compositeIsAlly = CombatUIUtility.IsUnitFriendly(unit);
            }
        }

        float hue = compositeIsAlly ? 0.57f : 0f;
        foreach (UIWidget widget in widgetsTinted)
        {
            widget.color = UtilityColor.SetHue(widget.color, hue);
        }

        // Entry must come first, because RedrawUnitTabs returns without drawing while the view is
        // not entered.
        TryEntry();
        RedrawUnitTabs();
    }

    public void OnCompositeRemoved()
    {
        // Clearing the link makes later RedrawUnitTabs calls return early until another composite
        // is created.
        compositeInstanceLinked = null;
        TryExit();
    }

    // Unit statuses

    public void RedrawUnitTabs()
    {
        // Rebuilds every tab for the linked composite. It collects members, lays them out from the
        // pools and then updates the selection marker.
        if (!entered)
            return;

        if (compositeInstanceLinked == null)
            return;

        var units = UnitUtilities.GetUnitsInComposite(compositeInstanceLinked);

        unitCombatIDsDisplayed.Clear();
        unitListSorted.Clear();
        unitTabInstances.Clear();

        // Fill list
        {
            // Units tagged untargetable get no tab, so they are also missing from
            // unitTabInstances, and RedrawUnit ignores them.
            foreach (KeyValuePair<string, CombatEntity> kvp in units)
            {
                CombatEntity unitCombat = kvp.Value;
                var unitPersistent = unitCombat.GetLinkedPersistentEntity();

                if (ScenarioUtility.IsUnitTagged(unitCombat, "flag_untargetable"))
                    continue;

                unitListSorted.Add(unitPersistent);
            }
        }

        // Redraw all units in the group

        int unitsDisplayed = 0;
        int offsetAccumulated = 0;
        int poolSizeLast;
        int poolInstanceIndex;
        int poolInstancesUsed;
        // The pool counters are set up here, advanced by GetInstanceFromPool inside RedrawList as
        // tabs are claimed, and then used to hide pool tabs not claimed in this pass. The three
        // calls must stay in this order.
        UIHelper.PrepareForPoolIteration(ref unitTabPool, out poolSizeLast, out poolInstanceIndex, out poolInstancesUsed);
        RedrawList(unitListSorted, ref unitsDisplayed, ref offsetAccumulated, poolSizeLast, ref poolInstanceIndex, ref poolInstancesUsed);
        UIHelper.HideUnusedPoolInstances(unitTabPool, poolInstancesUsed);

        // Redraw collider for screenshot mode

        RefreshColliderList();

        // Selection is redrawn last because it reads the positions and entries written into
        // unitTabInstances during RedrawList.
        RedrawUnitSelection();
    }

    public void RedrawUnit(CombatEntity unitCombat)
    {
        // Refreshes a single existing tab. Units without an ID or without a tab from the last
        // rebuild are skipped, for example those tagged untargetable or beyond the 20-tab cap.
        if (unitCombat == null || !unitCombat.hasId)
            return;

        if (unitTabInstances == null || !unitTabInstances.TryGetValue(unitCombat.id.id, out var instance))
            return;

        var unitPersistent = unitCombat.GetLinkedPersistentEntity();

        RedrawInstance(instance, unitCombat, unitPersistent);
    }

    private void RedrawInstance(CIHelperTimelineUnitComposite instance, CombatEntity unitCombat, PersistentEntity unitPersistent)
    {
        if (unitCombat == null || unitPersistent == null)
            return;

        // Only the hue of the ally or enemy colour is kept; it tints the tooltip and the button
        // below.
        bool faction = CombatUIUtility.IsFactionFriendly(unitPersistent.faction.s);

        bool isRemovable = unitPersistent.isDisposableOutsideCombat;

        float hueLinksBase = new HSBColor(faction ? colorAlly : colorEnemy).h;

        // The icon falls back in order: blueprint class icon, then the role icon when one is set.
        // The short label goes from "?" to the role name, then to the composite layout's own name
        // for this unit.
        string unitClassIcon = unitPersistent.hasDataLinkUnitBlueprint ? unitPersistent.dataLinkUnitBlueprint.data.classIcon : null;
        string unitLabelShort = "?";

        sb.Clear();

        // Tooltip data initialization based on its role

        var unitRole = DataMultiLinkerUnitRole.GetEntry(unitPersistent.unitIdentification.role, false);
        if (unitRole != null)
        {
            if (!string.IsNullOrEmpty(unitRole.icon))
                unitClassIcon = unitRole.icon;

            if (!string.IsNullOrEmpty(unitRole.textName))
                unitLabelShort = unitRole.textName;

            if (!string.IsNullOrEmpty(unitRole.textDesc))
                sb.Append(unitRole.textDesc);
        }

        // Further tooltip content comes from unit instance data in the composite blueprint 

        DataBlockUnitComposite unitCompositeInstanceData = null;

        // The per-unit layout entry is looked up by the unit's key inside its composite blueprint.
        // It stays null when the link, blueprint or layout is missing.
        if (unitCombat.hasUnitCompositeLink)
        {
            var unitCompositeBlueprint = DataMultiLinkerUnitComposite.GetEntry(unitCombat.unitCompositeLink.blueprintKey, false);
            if (unitCompositeBlueprint != null && unitCompositeBlueprint.layoutProcessed != null && unitCompositeBlueprint.layoutProcessed.units != null)
            {
                unitCompositeBlueprint.layoutProcessed.units.TryGetValue(unitCombat.unitCompositeLink.unitKey, out unitCompositeInstanceData);
            }
        }

        if (unitCompositeInstanceData != null)
        {
            if (unitCompositeInstanceData.textName != null && !string.IsNullOrEmpty(unitCompositeInstanceData.textName.s))
            {
                unitLabelShort = unitCompositeInstanceData.textName.s;
            }

            if (unitCompositeInstanceData.textDesc != null && !string.IsNullOrEmpty(unitCompositeInstanceData.textDesc.s))
            {
                // Each tooltip section after the first is separated by a blank line. The order is
                // role description, bold layout description, assigned events, then lock notes.
                if (sb.Length > 0)
                    sb.Append("\n\n");
                sb.Append("[b]");
                sb.Append(unitCompositeInstanceData.textDesc.s);
                sb.Append("[/b]");
            }
        }

        instance.coreSpriteIcon.spriteName = unitClassIcon;

        // Toggle selection state

        var contextCombat = Contexts.sharedInstance.combat;
        var unitSelectedID = contextCombat.hasUnitSelected ? contextCombat.unitSelected.id : IDUtility.invalidID;
        var unitCombatSelected = unitSelectedID == unitCombat.id.id;
        // The selected unit's button is made unavailable and the others available; it is written
        // only when the value must flip.
        if (instance.coreButton.available == unitCombatSelected)
            instance.coreButton.available = !unitCombatSelected;
        else if (!instance.coreButton.available)
        {
            // Reached only when the unit is selected and its button is already unavailable; the
            // value is set to true and straight back to false, ending unavailable.
            instance.coreButton.available = true;
            instance.coreButton.available = false;
        }

        // Clear out warnings for now

        instance.warningHolder.SetActive(false);

        // Check if there's an event assigned and show the status icon for it
        // Also add a line to the tooltip showing the event name and desc

        bool eventAssignedIsDeath = false;

        // Every assigned event with UI data adds a tooltip section. The status sprite shows the
        // icon of the last such event, and it stays hidden when no event has UI data.
        if (unitCombat.hasUnitCompositeEventsAssignedDeath)
        {
            var eventsAssignedIDs = unitCombat.unitCompositeEventsAssignedDeath.s;
            var unitCompositeBlueprint = DataMultiLinkerUnitComposite.GetEntry(unitCombat.unitCompositeLink.blueprintKey, false);
            if (eventsAssignedIDs != null && unitCompositeBlueprint != null)
            {
                if (unitCompositeBlueprint.eventsProcessed?.eventsAssignable != null)
                {
                    foreach (var eventID in eventsAssignedIDs)
                    {
                        if (!string.IsNullOrEmpty(eventID) && unitCompositeBlueprint.eventsProcessed.eventsAssignable.TryGetValue(eventID, out var eventAssignable))
                        {
                            if (eventAssignable.ui != null)
                            {
                                var eventAssignableUI = eventAssignable.ui;

                                instance.spriteEventAssigned.spriteName = eventAssignableUI.icon;
                                eventAssignedIsDeath = true;

                                if (sb.Length > 0)
                                    sb.Append("\n\n");
                                // Embedded icons are written as sprite markup ahead of the event
                                // name.
                                if (eventAssignableUI.iconEmbedded)
                                {
                                    sb.Append("[sp=");
                                    sb.Append(eventAssignableUI.icon);
                                    sb.Append("]\n\n");
                                }
                                sb.Append("[b]");
                                sb.Append(eventAssignableUI.textName);
                                sb.Append("[/b]: ");
                                sb.Append(eventAssignableUI.textDesc);
                            }
                        }
                    }
                }
            }
        }

        instance.spriteEventAssigned.gameObject.SetActive(eventAssignedIsDeath);

        // Redraw durability icon

        float integrityMaximumRaw = 0f;
        float integrityCurrentRaw = 0f;

        float integrityMaximumRawBarrier = 0f;
        float integrityCurrentRawBackBuffer = 0f;

        // Destroyed parts, parts without an integrity value and parts not tagged damageable add
        // nothing. A unit with no qualifying parts therefore gets zero limits and zero values.
        var parts = EquipmentUtility.GetPartsInUnit(unitPersistent);
        foreach (var part in parts)
        {
            if (part == null || part.isDestroyed || !part.hasIntegrityNormalized)
                continue;

            if (!part.IsPartTaggedAs("type_damageable"))
                continue;

            integrityMaximumRaw += DataHelperStats.GetCachedStatForPart("hp", part);
            integrityMaximumRawBarrier += DataHelperStats.GetCachedStatForPart("barrier", part);
            // The current value is summed from each part's own maximum times its ratio. For
            // example, two parts with 100 hp each, the second at 0.5, give a current value of
            // 100 + 50 = 150.
            integrityCurrentRaw += DataHelperStats.GetCachedStatForPart("hp", part) * part.integrityNormalized.f;
            integrityCurrentRawBackBuffer += DataHelperStats.GetCachedStatForPart("barrier", part) * part.barrierNormalized.f;
        }

        // Both bars share the combined hp-plus-barrier limit, and the barrier bar is drawn on top
        // of current hp. For example, 200 hp and 50 barrier maximum, with 150 hp left and barrier
        // at 0.4, give a limit of 250, an integrity value of 150 and a barrier value of 170.
        instance.barIntegrity.valueLimit = integrityMaximumRaw + integrityMaximumRawBarrier;
        instance.barIntegrity.valueRaw = integrityCurrentRaw;
        instance.barBarrier.valueLimit = integrityMaximumRaw + integrityMaximumRawBarrier;
        instance.barBarrier.valueRaw = integrityCurrentRaw + integrityCurrentRawBackBuffer;

        // Redraw locked state

        var unitIsActive = ScenarioUtility.IsUnitActive(unitPersistent, unitCombat);
        var unitIsInvulnerable = ScenarioUtility.IsUnitTagged(unitCombat, "flag_no_damage_in");
        var unitIsPoweredDown = ScenarioUtility.IsUnitTagged(unitCombat, "flag_no_power");

        // A tab is locked when its unit is inactive or invulnerable. The inactive holder marks the
        // first case, and the lock status sprite marks an active but invulnerable unit.
        var locked = !unitIsActive || unitIsInvulnerable;

        if (instance.holderLocked.activeSelf != locked)
            instance.holderLocked.SetActive(locked);

        if (locked)
        {
            bool inactive = !unitIsActive;
            if (instance.holderInactive.activeSelf != inactive)
                instance.holderInactive.SetActive(inactive);

            instance.spriteLockBackground.applyGradient = !inactive;

            var lockedAndActive = !inactive && unitIsInvulnerable;
            if (instance.spriteLockStatus.gameObject.activeSelf != lockedAndActive)
                instance.spriteLockStatus.gameObject.SetActive(lockedAndActive);

            if (unitIsInvulnerable)
            {
                if (sb.Length > 0)
                    sb.Append("\n\n");
                sb.Append("[b]");
                sb.Append("Invulnerable");
                sb.Append("[/b]: ");
                sb.Append("This part can't be damaged. There might be a way to break this state.");
            }

            // This note is added only inside the locked branch, so a powered-down unit gets it
            // only when it is also inactive or invulnerable.
            if (unitIsPoweredDown)
            {
                if (sb.Length > 0)
                    sb.Append("\n\n");
                sb.Append("[b]");
                sb.Append("No power");
                sb.Append("[/b]: ");
                sb.Append("This part lost power and is no longer in operation. This state might be temporary depending on the power source.");
            }
        }

        // Redraw background icons showing pending actions

        var actionsStillPlaying = ContextsExtensions.GetEntitiesWithActionOwner(Contexts.sharedInstance.action, unitCombat.id.id);

        int actionCount = 0;
        foreach (var action in actionsStillPlaying)
        {
            // Only live, uncompleted actions on the secondary track are counted.
            if (!action.hasDataKeyAction || action.isDestroyed || action.isDisposed || action.CompletedAction || !action.isOnSecondaryTrack)
                continue;

            actionCount += 1;
        }

        bool actionsAreDisplayed = actionCount > 0;
        // The sprite widens by 4 per action from a base of 4, e.g. 3 actions give a width of 16.
        instance.spriteActions.gameObject.SetActive(actionsAreDisplayed);

        if (actionsAreDisplayed)
            instance.spriteActions.width = 4 + actionCount * 4;

        // Hook up tooltip

        instance.coreButton.tooltipHeader = unitLabelShort;
        instance.coreButton.tooltipContent = sb.ToString();
        instance.coreButton.tooltipUsed = true;
        instance.coreButton.tooltipColorCustom = true;
        // Tooltip colour uses the side hue at 0.75 saturation, full brightness and 0.3 alpha.
        instance.coreButton.tooltipColor = new HSBColor(hueLinksBase, 0.75f, 1f, 0.3f).ToColor();
        instance.coreButton.OverrideHue(hueLinksBase);

        int id = unitCombat.id.id;
        // Callbacks are replaced rather than added, because pooled tabs are reused for different
        // units and each must report the current unit's ID.
        UIHelper.ReplaceCallbackInt(ref instance.coreButton.callbackOnHoverStart, OnUnitHoverStart, id);
        UIHelper.ReplaceCallbackInt(ref instance.coreButton.callbackOnHoverEnd, OnUnitHoverEnd, id);
        UIHelper.ReplaceCallbackInt(ref instance.coreButton.callbackOnClick, OnUnitClick, id);
    }

    private void RedrawList(List<PersistentEntity> list, ref int unitsDisplayed, ref int offsetAccumulated, int poolSizeLast, ref int poolInstanceIndex, ref int poolInstancesUsed)
    {
        // An empty list hides the whole tab holder, and the group and background widths keep their
        // previous values.
        if (list.Count <= 0)
        {
            unitTabHolder.gameObject.SetActive(false);
            return;
        }

        // A spacing gap is added only when units were already displayed before this list.
        if (unitsDisplayed > 0)
        {
            offsetAccumulated += unitTabSpacing;
        }

        unitTabHolder.gameObject.SetActive(true);
        unitTabHolder.transform.localPosition = new Vector3(offsetAccumulated, 0f, 0f);

        var contextCombat = Contexts.sharedInstance.combat;
        var unitSelectedID = contextCombat.hasUnitSelected ? contextCombat.unitSelected.id : IDUtility.invalidID;

        int unitsDisplayedLast = 0;
        foreach (PersistentEntity unitPersistent in list)
        {
            // At most 20 tabs are laid out; further units get no tab and are absent from
            // unitTabInstances.
            if (unitsDisplayed >= 20)
                break;

            CombatEntity unitCombat = unitPersistent.GetLinkedCombatEntity();
            bool isComposite = unitCombat.hasUnitCompositeRoot;
            CIHelperTimelineUnitComposite instance = null;
            int tabOffset = 0;
            // The composite root unit uses the dedicated root tab and takes three spacings, while
            // others come from the pool and take one. With spacing 50 and the root enumerated
            // first, followed by two others, the tabs sit at 0, 150 and 200 and the final width is
            // 250.
            if (isComposite)
            {
                tabOffset = unitTabSpacing * 3;
                instance = unitTabRoot;
                instance.transform.parent = unitTabHolder;
                instance.gameObject.SetActive(true);
            }
            else
            {
                tabOffset = unitTabSpacing;
                instance = UIHelper.GetInstanceFromPool(unitTabPool, unitTabPrefab, unitTabHolder, poolSizeLast, ref poolInstanceIndex, ref poolInstancesUsed);
            }

            RedrawInstance(instance, unitCombat, unitPersistent);
            unitTabInstances[unitCombat.id.id] = instance;

            // Offset for multiple units
            instance.transform.localPosition = unitTabPositionBase + new Vector2(offsetAccumulated, 0f);

            unitsDisplayedLast += 1;
            unitsDisplayed += 1;
            offsetAccumulated += tabOffset;
        }

        // The group is centred by shifting it left half its width. The background adds 48, so
        // width 250 gives x -125 and a background of 298.
        unitGroupWidget.width = offsetAccumulated;
        unitGroupWidget.transform.localPosition = new Vector3(-unitGroupWidget.width * 0.5f, 0f, 0f);
        backgroundWidget.width = unitGroupWidget.width + 48;

        // The log panel sits 272 units left of the group's left edge, e.g. -397 for a width of
        // 250.
        logPanel.transform.localPosition = new Vector3(-unitGroupWidget.width * 0.5f - 256f - 16f, 0f, 0f);
    }

    public void RedrawUnitSelection()
    {
        var contextCombat = Contexts.sharedInstance.combat;
        var unitSelectedID = contextCombat.hasUnitSelected ? contextCombat.unitSelected.id : IDUtility.invalidID;

        foreach (var kvp in unitTabInstances)
        {
            var unitID = kvp.Key;
            var instance = kvp.Value;

            bool selected = unitID == unitSelectedID;
            // The selected tab's button is unavailable and all others are available, matching
            // RedrawInstance.
            if (instance.coreButton.available == selected)
                instance.coreButton.available = !selected;
        }

        // The selector is hidden when nothing is selected or the selected unit has no tab in this
        // composite.
        bool unitSelectorVisible = unitSelectedID != IDUtility.invalidID && unitTabInstances.ContainsKey(unitSelectedID);
        unitSelectorWidget.gameObject.SetActive(unitSelectorVisible);
        if (unitSelectorVisible)
        {
            var instance = unitTabInstances[unitSelectedID];
            var instanceLocalPosition = instance.transform.localPosition;
            // The tab position is relative to the holder, so the holder offset is added. The
            // marker starts 2 units to the left and is 2 units wider than the tab button.
            unitSelectorWidget.transform.localPosition = new Vector3(instanceLocalPosition.x - 2f + unitTabHolder.transform.localPosition.x, 0f, 0f);
            unitSelectorWidget.width = (int)instance.coreButton.widget.width + 2;
        }
    }

    public void RedrawUnitState(PersistentEntity unitPersistent)
    {
        // Check whether the unit belongs to a composite
        var unitCombat = unitPersistent.GetLinkedCombatEntity();
        // Refreshes only the integrity and barrier bars, using the same sums as RedrawInstance.
        // Units outside the linked composite or without a tab are ignored.
        if (unitCombat == null || !unitCombat.hasUnitCompositeLink || !string.Equals(unitCombat.unitCompositeLink.compositeInstanceKey, compositeInstanceLinked))
            return;

        // Check if the unit is in the shown group
        if (!unitTabInstances.TryGetValue(unitCombat.id.id, out var instance))
            return;

        // Update integrity reading based on the parts

        float integrityMaximumRaw = 0f;
        float integrityCurrentRaw = 0f;

        float integrityMaximumRawBarrier = 0f;
        float integrityCurrentRawBackBuffer = 0f;

        var parts = EquipmentUtility.GetPartsInUnit(unitPersistent);
        foreach (var part in parts)
        {
            if (part == null || part.isDestroyed || !part.hasIntegrityNormalized)
                continue;

            if (!part.IsPartTaggedAs("type_damageable"))
                continue;

            integrityMaximumRaw += DataHelperStats.GetCachedStatForPart("hp", part);
            integrityMaximumRawBarrier += DataHelperStats.GetCachedStatForPart("barrier", part);
            integrityCurrentRaw += DataHelperStats.GetCachedStatForPart("hp", part) * part.integrityNormalized.f;
            integrityCurrentRawBackBuffer += DataHelperStats.GetCachedStatForPart("barrier", part) * part.barrierNormalized.f;
        }

        instance.barIntegrity.valueLimit = integrityMaximumRaw + integrityMaximumRawBarrier;
        instance.barIntegrity.valueRaw = integrityCurrentRaw;
        instance.barBarrier.valueLimit = integrityMaximumRaw + integrityMaximumRawBarrier;
        instance.barBarrier.valueRaw = integrityCurrentRaw + integrityCurrentRawBackBuffer;
    }

    private void OnUnitClick(int unitCombatID)
    {
        // Clicks do nothing outside active combat or while the tutorial view or comms are showing.
        if (!Contexts.sharedInstance.persistent.isCombatInProgress)
            return;

        if (CIViewTutorial.ins.IsEntered() || CIViewCombatComms.AreCommsActive())
            return;

        var unitCombat = IDUtility.GetCombatEntity(unitCombatID);
        if (unitCombat == null)
            return;

        var unitActive = ScenarioUtility.IsUnitActive(unitCombat.GetLinkedPersistentEntity(), unitCombat);
        var inputState = Contexts.sharedInstance.input.combatUIMode.e;
        // In selection or idle mode the click selects the unit and moves the camera to it, except
        // for units that still have landing data. In unit-targeting mode only active units are
        // targeted. Other modes ignore the click.
        if (inputState == CombatUIModes.Unit_Selection || inputState == CombatUIModes.None)
        {
            Contexts.sharedInstance.combat.ReplaceUnitSelected(unitCombatID);

            // Only move to unit in case they don't have a pending landing spot

            if (!unitCombat.hasLandingData)
            {
                GameCameraSystem.MoveToUnit(unitCombat);
            }
        }
        else if (inputState == CombatUIModes.Targeting_Units)
        {
            if (unitActive)
            {
                InputCombatTargetingUtility.AttemptTargetingUnit(unitCombat);
            }
        }
    }

    private static void OnUnitHoverStart(int combatID)
    {
        if (CIViewCombatTimeline.modifierActiveLast)
            return;

        var contextCombat = Contexts.sharedInstance.combat;
        var unitSelectedID = contextCombat.hasUnitSelected ? contextCombat.unitSelected.id : IDUtility.invalidID;
        
        // Hovering the already selected unit passes the invalid ID to the world UI instead of its
        // own ID.
        if (unitSelectedID == combatID)
            CombatUITargeting.OnWorldUI(IDUtility.invalidID);
        else
            CombatUITargeting.OnWorldUI(combatID);


        AudioUtility.CreateAudioEvent("ui_unit_hover_on");
    }

    private static void OnUnitHoverEnd(int combatID)
    {
        // Hover handlers do nothing while the timeline's modifier flag from the last check is set.
        if (CIViewCombatTimeline.modifierActiveLast)
            return;

        AudioUtility.CreateAudioEvent("ui_unit_hover_off");
        CombatUITargeting.OnWorldUI(IDUtility.invalidID);
    }
    
    // Log
    
    public static void OnCompositeLog(string message)
    {
        OnCompositeLog(message, "s_icon_overlay_deco8", 0f);
    }

    public static void OnCompositeLog(string message, string icon, float hue)
    {
        // The new entry goes to the front unshown; Update picks it up once it is idle.
        ins.logEntries.Insert
        (
            0, 
            new LogEntryState()
            {
                message = message,
                icon = icon,
                hue = hue,
                displayed = false
            }
        );
        // Inserting at the front shifts every index by one, so an in-flight arrival index is
        // bumped to keep pointing at the same entry.
        if (ins.logState == LogState.Arriving)
            ins.logArrivalIndex++;
    }

    public static void OnCompositeClear()
    {
        // Clearing hides every helper and returns the log to the idle state. Helpers are shown
        // again when a new entry arrives.
        ins.logEntries.Clear();
        // Resetting to Idle drops any animation in progress; helpers keep their text but stay
        // hidden until an arrival activates them again.
        ins.logState = LogState.Idle;
        ins.logArrivalIndex = -1;
        foreach (var helper in ins.logInstancePool)
        {
            helper.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Stacks visible helpers top-down. Each one's target y is minus the running height, and the
    /// running height grows by the label height plus 24. For example, labels 20 and 40 high give
    /// targets 0 and -44 and an expanded height of 108.
    /// </summary>
    private void ReflowLog()
    {
        int activeHelperCount = 0;
        for (int i = 0; i < logInstancePool.Count; i++)
        {
            var helper = logInstancePool[i];

            // Inactive helpers and those at most half faded in take no space, so a departing or
            // not yet arrived helper does not shift the others.
            if (!helper.gameObject.activeSelf || helper.label.alpha <= 0.5f)
                continue;

            helper.targetHeight = -activeHelperCount;
            activeHelperCount += helper.label.height;
            activeHelperCount += 24;
        }

        logHeightExpanded = activeHelperCount;
    }

    public enum LogState
    {
        Idle,
        Departing,
        Arriving
    }

    [Serializable]
    public class LogEntryState
    {
        public string message;
        public string icon;
        public float hue;
        public bool displayed;
    }

    private void Update()
    {
        // Make the log panel visible once there's something in it

        bool logShouldBeVisible = logEntries.Count > 0;
        // The log panel is visible exactly while it holds entries, and the expanded view follows
        // the toggle flag.
        if (logShouldBeVisible != logHideable.IsVisible())
        {
            logHideable.SetVisible(logShouldBeVisible);
        }

        if (logExpandedHideable.IsVisible() != logExpanded)
        {
            logExpandedHideable.SetVisible(logExpanded);
        }

        // Check if a new entry should arrive or current should depart from anywhere in the log

        if (logState == LogState.Idle)
        {
            // Entries are scanned oldest first, counting displayed ones as occupied helpers, until
            // the first undisplayed entry is found. Only one arrival or departure starts per idle
            // frame.
            int poolSize = logInstancePool.Count;
            int poolAlloc = 0;

            for (int i = logEntries.Count - 1; i >= 0; i--)
            {
                LogEntryState logEntry = logEntries[i];

                if (logEntry.displayed)
                {
                    poolAlloc++;
                }
                else
                {
                    // The new log entry has to wait for others to move first

                    if (poolSize > poolAlloc)
                    {
                        // With room, the displayed entries' contents shift one helper down and the
                        // new message takes helper 0, starting offset and transparent. With 5
                        // helpers and 2 shown, helper 1 copies to 2, then helper 0 copies to 1.
                        logArrivalIndex = i;
                        logState = LogState.Arriving;
                        logStateStartTime = Time.unscaledTime;

                        Debug.Log($"Helper count: {poolSize} | Entries displayed: {poolAlloc} | Message {i} now arriving to helper {logArrivalIndex} | Text: {logEntry.message}");

                        // The copy runs from the highest index down, so each helper is read before
                        // it is overwritten. j + 1 never exceeds poolAlloc, which is below the
                        // pool size.
                        for (int j = poolAlloc - 1; j >= 0; j--)
                        {
                            int h = j + 1;
                            Debug.Log($"Moving contents of helper {j} to helper {h}");

                            var log0 = logInstancePool[j];
                            var log1 = logInstancePool[j + 1];

                            log1.gameObject.SetActive(true);
                            log1.label.text = log0.label.text;
                            log1.button.OverrideHue(log0.hueLast);
                            UtilityTransform.SetPositionLocalX(log1.transform, 0);
                            log1.label.alpha = 1f;
                        }

                        var helperInstance = logInstancePool[0];
                        helperInstance.gameObject.SetActive(true);
                        helperInstance.label.text = logEntry.message;
                        helperInstance.button.OverrideHue(logEntry.hue);
                        UtilityTransform.SetPositionLocalX(helperInstance.transform, logAnimOffset);
                        helperInstance.label.alpha = 0f;
                        ReflowLog();
                        break;
                    }
                    else
                    {
                        // With every helper occupied, the oldest entry must leave from the last
                        // helper before the new one can arrive.
                        logState = LogState.Departing;
                        logStateStartTime = Time.unscaledTime;

                        Debug.Log($"Helper count: {poolSize} | Entries displayed: {poolAlloc} | Message {i} now departing from last helper | Text: {logEntry.message}");
                        break;
                    }
                }
            }
        }

        // Animate an entry departing from the last helper slot

        else if (logState == LogState.Departing)
        {
            // Last helper

            int helperIndex = logInstancePool.Count - 1;
            // The departing entry is the last in logEntries, and it is shown on the last helper.
            if (!UtilityMath.IsValidIndex(helperIndex, logInstancePool))
                return;

            // Last entry

            int logEntryIndex = logEntries.Count - 1;
            if (!UtilityMath.IsValidIndex(logEntryIndex, logEntries))
                return;

            LogEntryState logEntry = logEntries[logEntryIndex];
            var helperInstance = logInstancePool[helperIndex];

            // Progress is elapsed unscaled time over the animation duration, floored at 0.01 to
            // avoid division by zero. For example, 0.5 s of a 1 s duration gives 0.5 before
            // easing.
            float duration = Time.unscaledTime - logStateStartTime;
            float interpolant = duration / Mathf.Max(0.01f, logAnimDuration);

            if (interpolant < 1f)
            {
                interpolant = UtilityMath.EaseInSine(interpolant, interpolant);
                UtilityTransform.SetPositionLocalX(helperInstance.transform, interpolant * logAnimOffset);
                helperInstance.label.alpha = 1f - interpolant;
            }
            else
            {
                Debug.Log($"Finished departure for entry {logEntryIndex} displayed on helper {helperIndex} | Time since arrival: {duration:0.##} | Interpolant: {interpolant} | Text: {logEntry.message}");

                // On completion the oldest entry is removed and its helper is left offset and
                // transparent. The next idle frame then finds a free helper and starts the
                // arrival.
                logEntries.RemoveAt(logEntryIndex);
                UtilityTransform.SetPositionLocalX(helperInstance.transform, logAnimOffset);
                helperInstance.label.alpha = 0f;
                logState = LogState.Idle;
                ReflowLog();
            }
        }

        // Animate an entry arriving from the outside

        else if (logState == LogState.Arriving)
        {
            // First helper

            int helperIndex = 0;
            // Arrivals always play on helper 0. A stale arrival index that no longer matches an
            // entry just stops the animation until the state changes.
            if (!UtilityMath.IsValidIndex(helperIndex, logInstancePool))
                return;

            // Some entry in the log

            if (!UtilityMath.IsValidIndex(logArrivalIndex, logEntries))
                return;

            LogEntryState logEntry = logEntries[logArrivalIndex];
            var helperInstance = logInstancePool[helperIndex];

            float duration = Time.unscaledTime - logStateStartTime;
            float interpolant = duration / Mathf.Max(0.01f, logAnimDuration);

            if (interpolant < 1f)
            {
                interpolant = UtilityMath.EaseOutSine(interpolant, interpolant);
                UtilityTransform.SetPositionLocalX(helperInstance.transform, (1f - interpolant) * logAnimOffset);
                helperInstance.label.alpha = interpolant;
            }
            else
            {
                Debug.Log($"Finished arrival for entry {logArrivalIndex} displayed on helper {helperIndex} | Time since arrival: {duration:0.##} | Interpolant: {interpolant}");
                // The entry counts as displayed only after its slide-in finishes, so idle scans
                // treat it as occupying a helper from then on.
                logEntry.displayed = true;
                UtilityTransform.SetPositionLocalX(helperInstance.transform, 0f);
                helperInstance.label.alpha = 1f;
                logState = LogState.Idle;
                ReflowLog();
            }
        }

        // Animate background

        var logHeight = logExpanded ? logHeightExpanded : logInstancePool[0].label.height + 24;
        // The background eases toward the expanded stack height, or one helper's label height plus
        // 24 when collapsed; it is written only when the rounded value changes.
        var logHeightBackground = logBackground.height;
        var logHeightBackgroundTarget = Mathf.RoundToInt(UtilityEasing.SmoothOverTime(logHeightBackground, logHeight, logAnimDurationShort));
        if (logHeightBackgroundTarget != logHeightBackground)
        {
            logBackground.height = logHeightBackgroundTarget;
        }

        // Animate entry positions

        for (int i = 0; i < logInstancePool.Count; i++)
        {
            // Each helper eases vertically toward the target height set by ReflowLog, over the
            // short animation duration.
            var helper = logInstancePool[i];
            var helperTransform = helper.transform;
            var helperPosition = helperTransform.localPosition;
            if (helperPosition.y != helper.targetHeight)
            {
                UtilityTransform.SetPositionLocalY(helperTransform, UtilityEasing.SmoothOverTime(helperPosition.y, helper.targetHeight, logAnimDurationShort));
            }
        }
    }

    private void OnLogExpandToggle()
    {
        // Only flips the flag; Update shows or hides the expanded view on the next frame.
        logExpanded = !logExpanded;
    }

    public void LogTest()
    {
        // Logs a random line from a random comms entry with a random hue between 0 and 0.3;
        // nothing is logged when the chosen line is null.
        var commDataList = DataMultiLinkerCombatComms.GetDataList();
        var commData = commDataList.GetRandomEntry();
        var textList = commData.textContent;
        var textFull = textList.GetRandomEntry();
        if (textFull != null)
            OnCompositeLog(textFull, "s_icon_overlay_deco8", UnityEngine.Random.Range(0f, 0.3f));
    }

    public void LogClear()
    {
        OnCompositeClear();
    }
}
