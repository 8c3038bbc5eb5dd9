/*
 * Drives the combat HUD's mode panel and the bar of unit tabs. OnModeChange hides the panel shown
 * last, then OnModeChangeInstant shows the panel, header, tooltip, icon and tint for the current
 * mode, or the unit tab bar when the mode is unit selection and the prediction feature is
 * unlocked. RedrawUnitTabs filters combat participants into friendly, allied, target and hostile
 * lists, sorts them and lays out pooled tabs group by group through RedrawList, with at most 15
 * tabs in all. When the view isn't entered or isn't in unit selection, the redraw is only flagged
 * and runs later from TryEntry or the mode change. The tab lookup and displayed ID list built by
 * that redraw are what RedrawUnitSelection, the index and offset selection calls, and OnUnitClick
 * read afterwards.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Entitas;
using PhantomBrigade;
using PhantomBrigade.Input.Components;
using PhantomBrigade.Data;
using PhantomBrigade.Overworld;
using UnityEngine;
using Cinemachine;

public class CIViewCombatMode : CIView
{
    /// <summary>
    /// Set in Awake. OnUnitSelectionOffset calls through it.
    /// </summary>
    public static CIViewCombatMode ins;

    // Context UI related

    public UIHideable hideableStateReusable; // generic
    /// <summary>
    /// Activated by OnModeChangeInstant only when the mode config is marked for the world and not
    /// the timeline.
    /// </summary>
    public GameObject holderContextWorld; // tooltip
    /// <summary>
    /// Activated only when the mode config is marked for the timeline and not the world.
    /// </summary>
    public GameObject holderContextTimeline; // tooltip

    public CIButton buttonTooltip;
    public UILabel labelHeader;
    public UISprite spriteIcon;

    /// <summary>
    /// Receive the mode config color as it is, saturation and brightness included.
    /// </summary>
    public List<UIWidget> widgetsColoredDirectly; // main category color
    /// <summary>
    /// Only the hue is replaced on these, so each widget keeps its own saturation and brightness.
    /// </summary>
    public List<UIWidget> widgetsColored; // same as above plus contextual elements

    /// <summary>
    /// Built in Awake from modes. The first entry for a mode wins.
    /// </summary>
    private Dictionary<CombatUIModes, ModeLink> modeLookup;

    /// <summary>
    /// Serializable so Unity can store the modes list on the component.
    /// </summary>
    [Serializable]
    public class ModeLink
    {
        public CombatUIModes mode;
        public UIHideable hideable;
    }

    /// <summary>
    /// OnModeChangeInstant walks this list directly. It hides every entry whose mode differs and
    /// shows the first match.
    /// </summary>
    public List<ModeLink> modes = new List<ModeLink>();

    // Unit selection related

    public enum UnitWarning
    {
        /// <summary>
        /// No icon. The other values are picked in RedrawList in priority order: crashing, landing,
        /// no actions, then eject or retreat.
        /// </summary>
        None,
        Crashing,
        Landing,
        ActionMissing,
        ActionEjectionPlanned,
        ActionRetreatPlanned
    }

    public Color unitTabColorFriendly;
    public Color unitTabColorEnemy;
    public Color unitTabColorBackgroundPrimary;
    public Color unitTabColorBackgroundSecondary;
    public int unitTabOffsetBottom = 32;
    public int unitTabOffsetLeft = 32;
    /// <summary>
    /// Used for the horizontal distance between tabs, the gap before each group after the first,
    /// and the group widget width.
    /// </summary>
    public int unitTabSpacing = 50;

    public Color colorFriendly;
    public Color colorAllied;
    public Color colorEnemyTarget;
    public Color colorEnemy;

    public GameObject unitHolderRoot;
    public UIHideable unitHideable;
    public Transform unitTabHolder;
    public Vector2 unitTabPositionBase;
    public CIHelperTimelineUnit unitTabPrefab;

    public CIHelperTimelineUnitGroup unitGroupFriendly;
    public CIHelperTimelineUnitGroup unitGroupAllied;
    public CIHelperTimelineUnitGroup unitGroupHostileTarget;
    public CIHelperTimelineUnitGroup unitGroupHostile;

    /// <summary>
    /// Every filtered unit in draw order, including units past the 15 tab cap. GetUnitSortedList
    /// returns this same list object.
    /// </summary>
    private List<PersistentEntity> unitListSorted = new List<PersistentEntity>();
    private List<PersistentEntity> unitListSortedFriendly = new List<PersistentEntity>();
    private List<PersistentEntity> unitListSortedAllied = new List<PersistentEntity>();
    private List<PersistentEntity> unitListSortedEnemyTarget = new List<PersistentEntity>();
    private List<PersistentEntity> unitListSortedEnemy = new List<PersistentEntity>();

    /// <summary>
    /// Tabs are reused across redraws rather than recreated.
    /// </summary>
    private List<CIHelperTimelineUnit> unitTabPool = new List<CIHelperTimelineUnit>();
    /// <summary>
    /// Keyed by combat ID. Only drawn tabs are in it, so RedrawUnitSelection and the selector see
    /// nothing beyond the cap.
    /// </summary>
    private Dictionary<int, CIHelperTimelineUnit> unitTabInstances = new Dictionary<int, CIHelperTimelineUnit>();
    /// <summary>
    /// Combat IDs in left to right tab order. Index and offset selection read it.
    /// </summary>
    private List<int> unitCombatIDsDisplayed = new List<int>();
    /// <summary>
    /// Shared buffer for tooltip text. It is cleared before each tab.
    /// </summary>
    private StringBuilder sb = new StringBuilder();

    public Transform unitSelectorHolder;
    public GameObject unitSelectorLeft;

    /// <summary>
    /// Set when a redraw is requested while the view isn't entered or isn't in unit selection. It
    /// is cleared once the redraw actually runs.
    /// </summary>
    private bool unitRedrawScheduled;
    /// <summary>
    /// Read by OnModeChangeInstant and RedrawUnitTabs, so it must be set before either runs.
    /// </summary>
    private CombatUIModes modeLast;
    /// <summary>
    /// Whichever of the unit bar or the reusable panel was shown last. The next mode change hides
    /// it first.
    /// </summary>
    private UIHideable hideablePrevious;

    protected override void Awake()
    {
        base.Awake();

        ins = this;

        // Set up mode lookup

        modeLookup = new Dictionary<CombatUIModes, ModeLink>();
        // Duplicate modes are skipped instead of letting Add throw. The earliest entry in the list
        // is kept.
        foreach (ModeLink modeLink in modes)
        {
            if (!modeLookup.ContainsKey(modeLink.mode))
                modeLookup.Add(modeLink.mode, modeLink);
        }
    }

    protected override void Start()
    {
        base.Start();
        // Removes whatever children the tab holder starts with, so only pooled tabs live there.
        UtilityGameObjects.ClearChildren(unitTabHolder);
    }

    public override void TryEntry()
    {
        // Repeated entry is ignored, which also keeps a pending redraw from running twice.
        if (entered)
            return;

        base.TryEntry();

        // Runs after base.TryEntry because RedrawUnitTabs checks the entered state and would only
        // reschedule itself otherwise.
        if (unitRedrawScheduled)
            RedrawUnitTabs();
    }

    public void OnModeChange(CombatUIModes mode)
    {
        // Stored first because OnModeChangeInstant reads it, whether it runs now or from the hide
        // callback.
        modeLast = mode;

        // When the previous panel is still visible, OnModeChangeInstant is passed as the callback
        // of its hide. Otherwise it runs at once.
        if (hideablePrevious != null && hideablePrevious.IsVisible())
            hideablePrevious.SetVisible(false, false, 0f, 0f, OnModeChangeInstant);
        else
            OnModeChangeInstant();
    }

    private void OnModeChangeInstant()
    {
        bool unitSelectionChosen = modeLast == CombatUIModes.Unit_Selection;
        bool modeRecognized = DataShortcuts.ui.modeConfigs.ContainsKey(modeLast);

        bool unitPredictionUnlocked = OverworldUtility.IsFeatureUnlocked("feature_combat_prediction", out int combatTimelineLevel);
        // The unit bar needs all three conditions. For example, unit selection chosen with the
        // feature unlocked but a level of 0 shows neither the bar nor the reusable panel.
        bool unitSelectionActive = unitSelectionChosen && unitPredictionUnlocked && combatTimelineLevel > 0;

        unitHideable.SetVisible(unitSelectionActive, false, 0f, 0f, null);
        // Shown only for modes other than unit selection that have a config.
        hideableStateReusable.SetVisible(!unitSelectionChosen && modeRecognized);
        hideablePrevious = unitSelectionActive ? unitHideable : hideableStateReusable;

        // Unit selection skips the panel and text work below. It only flushes a redraw that was
        // deferred while in another mode.
        if (unitSelectionChosen)
        {
            if (unitRedrawScheduled)
                RedrawUnitTabs();
            return;
        }

        // Ends up holding the first entry of the list for the current mode, and that entry's
        // hideable is then shown.
        ModeLink unitTimelineLink = null;
        // Every mode panel other than the current one is hidden. If no entry matches, nothing is
        // shown.
        foreach (ModeLink modeLink in modes)
        {
            if (modeLink.mode != modeLast && modeLink.hideable != null)
                modeLink.hideable.SetVisible(false);
            if (unitTimelineLink == null && modeLink.mode == modeLast)
                unitTimelineLink = modeLink;
        }

        if (unitTimelineLink != null && unitTimelineLink.hideable != null)
            unitTimelineLink.hideable.SetVisible(true);

        holderContextTimeline.SetActive(false);
        holderContextWorld.SetActive(false);

        var config = modeRecognized ? DataShortcuts.ui.modeConfigs[modeLast] : null;
        string newHeader = string.Empty, newTooltip = string.Empty;

        // Header and tooltip come first from the "default" action's text for this mode. The
        // selected action's own text for the mode then overrides them. If neither action has text
        // for the mode, both stay empty.
        if (config != null)
        {
            var action = DataMultiLinker<DataContainerAction>.GetEntry("default");
            if (action != null && action.dataUI != null && action.dataUI.modes != null && action.dataUI.modes.TryGetValue(modeLast, out DataBlockActionUIMode actionMode))
            {
                newHeader = actionMode.textHeader;
                newTooltip = actionMode.textTooltip;
            }

            var inputContext = Contexts.sharedInstance.input;
            // With no selected action the lookup key is null. A null entry is then skipped by the
            // check below.
            var actionEntry = DataMultiLinker<DataContainerAction>.GetEntry(inputContext.hasSelectedAction ? inputContext.selectedAction.lookupKey : null);
            if (actionEntry != null && actionEntry.dataUI != null && actionEntry.dataUI.modes != null && actionEntry.dataUI.modes.TryGetValue(modeLast, out DataBlockActionUIMode actionModeEntry))
            {
                newHeader = actionModeEntry.textHeader;
                newTooltip = actionModeEntry.textTooltip;
            }
        }

        if (config != null)
        {
            labelHeader.text = newHeader;
            buttonTooltip.tooltipUsed = true;

            buttonTooltip.tooltipContent = newTooltip;
            spriteIcon.spriteName = config.icon;
            spriteIcon.MakePixelPerfect();
            // A holder is shown only when exactly one of the two flags is set. Both set or neither
            // set leaves both holders off.
            if (config.inTimeline != config.inWorld)
            {
                if (config.inTimeline)
                    holderContextTimeline.SetActive(true);
                else
                    holderContextWorld.SetActive(true);
            }

            // The config hue is computed once and copied into each widget's own HSB value.
            var colorHSB = new HSBColor(config.color);
            for (int i = 0; i < widgetsColored.Count; i++)
            {
                UIWidget widget = widgetsColored[i];
                // Keep target color but match hue with the primary color
                var widgetColor = new HSBColor(widget.color);
                widgetColor.h = colorHSB.h;
                widget.color = widgetColor.ToColor();          
            }
    
            for (int i = 0; i < widgetsColoredDirectly.Count; i++)
            {
                widgetsColoredDirectly[i].color = config.color;
            }
        }
        else
        {
            // Without a config, the icon and widget colors keep whatever the previous mode set.
            labelHeader.text = "...";
            buttonTooltip.tooltipUsed = false;
        }
    }

    public void RedrawUnitTabs()
    {
        // Deferred rather than dropped. TryEntry or the next switch to unit selection runs it.
        if (!entered || modeLast != CombatUIModes.Unit_Selection)
        {
            unitRedrawScheduled = true;
            return;
        }

        unitRedrawScheduled = false;

        // The composite status view is redrawn on every real redraw of these tabs.
        CIViewCombatCompositeStatus.ins.RedrawUnitTabs();

        var units = ScenarioUtility.GetCombatParticipantUnits();
        DataContainerScenario scenario = ScenarioUtility.GetCurrentScenario();
        // Decides whether player-controllable friendly attachments get their own allied group or
        // join the friendly group.
        bool squadsUsed = scenario != null && scenario.entryProc.squadUsed;

        unitCombatIDsDisplayed.Clear();
        unitListSorted.Clear();
        unitListSortedFriendly.Clear();
        unitListSortedAllied.Clear();
        unitListSortedEnemyTarget.Clear();
        unitListSortedEnemy.Clear();
        // Rebuilt below. RedrawList uses Dictionary.Add, which throws if the same combat ID comes
        // up twice.
        unitTabInstances.Clear();

        // These pool counters are passed by ref through all four RedrawList calls, so each group
        // continues taking instances where the previous one stopped.
        UIHelper.PrepareForPoolIteration(ref unitTabPool, out int poolSizeLast, out int poolInstanceIndex, out int poolInstancesUsed);

        foreach (var unit in units)
        {
            // Hidden, undeployed, destroyed and wrecked units get no tab.
            if (unit.isHidden || !unit.isUnitDeployed || unit.isDestroyed || unit.isWrecked)
                continue;

            CombatEntity cc = IDUtility.GetLinkedCombatEntity(unit);
            // Composite-linked, inactive and "flag_untargetable" units are also left out.
            if (cc.hasUnitCompositeLink || !ScenarioUtility.IsUnitActive(unit, cc) || ScenarioUtility.IsUnitTagged(cc, "flag_untargetable"))
                continue;

            bool friendly = CombatUIUtility.IsFactionFriendly(unit.faction.s);
            bool attachment = unit.isDisposableOutsideCombat;

            // Friendly non-attachments go to the friendly list. A friendly attachment is listed
            // only if player-controllable, as allied with squads and friendly without.
            // Non-friendly units go to the target list when their tag is displayed, and to the
            // hostile list otherwise.
            if (friendly)
            {
                if (!attachment)
                    unitListSortedFriendly.Add(unit);
                else if (cc.isPlayerControllable)
                {
                    if (squadsUsed)
                        unitListSortedAllied.Add(unit);
                    else
                        unitListSortedFriendly.Add(unit);
                }
            }
            else if (ScenarioUtility.IsUnitTagDisplayed(cc))
            {
                unitListSortedEnemyTarget.Add(unit);
            }
            else
            {
                unitListSortedEnemy.Add(unit);
            }
        }

        unitListSortedFriendly.Sort(UnitUtilities.CompareUnitForTabSorting);
        unitListSortedAllied.Sort(UnitUtilities.CompareUnitForTabSorting);
        unitListSortedEnemyTarget.Sort(UnitUtilities.CompareUnitForTabSorting);
        unitListSortedEnemy.Sort(UnitUtilities.CompareUnitForTabSorting);

        // Concatenated in draw order, so this list's order matches the tab bar left to right.
        unitListSorted.AddRange(unitListSortedFriendly);
        unitListSorted.AddRange(unitListSortedAllied);
        unitListSorted.AddRange(unitListSortedEnemyTarget);
        unitListSorted.AddRange(unitListSortedEnemy);

        // Only hues are taken from the four colors. Each group's tint keeps its own saturation and
        // brightness.
        float hueFriendly = new HSBColor(colorFriendly).h;
        float hueFriendlyAllied = new HSBColor(colorAllied).h;
        float hueHostileTarget = new HSBColor(colorEnemyTarget).h;
        float hueHostile = new HSBColor(colorEnemy).h;

        // Both counters carry across all four groups. The first enforces the shared 15 tab cap,
        // the second the running x offset.
        int unitsDisplayed = 0;
        int unitsDisplayedOrOffsetAccumulated = 0;

        RedrawList(unitGroupFriendly, unitListSortedFriendly, hueFriendly, ref unitsDisplayed, ref unitsDisplayedOrOffsetAccumulated, poolSizeLast, ref poolInstanceIndex, ref poolInstancesUsed);
        RedrawList(unitGroupAllied, unitListSortedAllied, hueFriendlyAllied, ref unitsDisplayed, ref unitsDisplayedOrOffsetAccumulated, poolSizeLast, ref poolInstanceIndex, ref poolInstancesUsed);
        RedrawList(unitGroupHostileTarget, unitListSortedEnemyTarget, hueHostileTarget, ref unitsDisplayed, ref unitsDisplayedOrOffsetAccumulated, poolSizeLast, ref poolInstanceIndex, ref poolInstancesUsed);
        RedrawList(unitGroupHostile, unitListSortedEnemy, hueHostile, ref unitsDisplayed, ref unitsDisplayedOrOffsetAccumulated, poolSizeLast, ref poolInstanceIndex, ref poolInstancesUsed);

        // Runs after the last group so every pooled tab not taken in this pass is handled.
        UIHelper.HideUnusedPoolInstances(unitTabPool, poolInstancesUsed);
        RefreshColliderList();
        // Uses the unitTabInstances just rebuilt, so the selector lands on the new tab positions.
        RedrawUnitSelection();
    }

    private void RedrawList(CIHelperTimelineUnitGroup helperGroup, List<PersistentEntity> list, float hue, ref int unitsDisplayed, ref int offsetAccumulated, int poolSizeLast, ref int poolInstanceIndex, ref int poolInstancesUsed)
    {
        int unitsTotalInList = list.Count;
        // An empty group is hidden and adds no spacing, so the groups that follow close up.
        if (unitsTotalInList <= 0)
        {
            helperGroup.gameObject.SetActive(false);
            return;
        }

        // One spacing of gap is inserted before every group that follows a drawn one. For example,
        // with spacing 50 and 3 friendly tabs at 0, 50 and 100, the offset reaches 150. The allied
        // group then starts at 200.
        if (unitsDisplayed > 0)
            offsetAccumulated += unitTabSpacing;

        helperGroup.gameObject.SetActive(true);
        helperGroup.transform.localPosition = new Vector3(offsetAccumulated, 0f, 0f);

        // The label shows the group's full count and prefixes it with "..." once the running total
        // reaches 15. For example, with 10 tabs already drawn and 8 in this group, 18 ≥ 15, so it
        // reads "...\n8" and only 5 tabs are drawn.
        bool countDisplayedPartially = unitsDisplayed + unitsTotalInList >= 15;
        helperGroup.labelNumber.text = countDisplayedPartially ? string.Format("...\n{0}", unitsTotalInList) : unitsTotalInList.ToString();
        foreach (var background in helperGroup.spritesColorBackground)
        {
            background.gradientTop = UtilityColor.SetHue(background.gradientTop, hue);
        }

        var combat = Contexts.sharedInstance.combat;
        // Selected combat ID, or invalidID when nothing is selected, so no tab matches.
        int combatIDSelected = combat.hasUnitSelected ? combat.unitSelected.id : IDUtility.invalidID;

        int parsedCount = 0;
        foreach (var unitPersistent in list)
        {
            // The cap applies to all groups together. Later groups draw nothing once 15 tabs exist
            // but still get their label and position.
            if (unitsDisplayed >= 15)
                break;

            var instance = UIHelper.GetInstanceFromPool(unitTabPool, unitTabPrefab, unitTabHolder, poolSizeLast, ref poolInstanceIndex, ref poolInstancesUsed);

            var unitCombat = IDUtility.GetLinkedCombatEntity(unitPersistent);
            // Both collections below are filled in the same order, so tab index i in
            // unitCombatIDsDisplayed belongs to the i-th tab drawn.
            int unitCombatID = unitCombat.id.id;

            // Dictionary with key per combat ID without filtering for use in unit selector

            unitTabInstances.Add(unitCombatID, instance);

            // List with combat IDs of units displayed on the tab bar

            unitCombatIDsDisplayed.Add(unitCombatID);

            // Icons and colors

            bool isFriendly = CombatUIUtility.IsFactionFriendly(unitPersistent.faction.s);
            // Attachments count as allied rather than squad in the faction label below.
            bool isAttachment = unitPersistent.isDisposableOutsideCombat;

            string unitIcon = unitPersistent.hasDataLinkUnitBlueprint ? unitPersistent.dataLinkUnitBlueprint.data.classIcon : null;

            // Mechs with a weight class get an icon by threshold: index 0 or below, 2 or above,
            // and exactly 1 each map to a different sprite.
            bool unitIsMech = string.Equals(UnitClassKeys.mech, unitPersistent.dataKeyUnitClass.s);
            if (unitIsMech && unitCombat.hasWeightClassIndex)
            {
                int weightClass = unitCombat.weightClassIndex.i;
                if (weightClass <= 0)
                    unitIcon = "s_icon_m_unit_mech4";
                else if (weightClass >= 2)
                    unitIcon = "s_icon_m_unit_mech3";
                else
                    unitIcon = "s_icon_m_unit_mech2";
            }

            // && binds before ||, so the role icon applies to friendly non-attachment mechs or to
            // any unit of the system class. A non-empty role icon replaces the weight class icon.
            if (isFriendly && unitIsMech && !isAttachment || unitPersistent.dataKeyUnitClass.s == UnitClassKeys.system)
            {
                var roleEntry = DataMultiLinker<DataContainerUnitRole>.GetEntry(unitPersistent.unitIdentification.role);
                if (roleEntry != null && !string.IsNullOrEmpty(roleEntry.icon))
                    unitIcon = roleEntry.icon;
            }

            // Fallback when neither the blueprint nor the checks above gave an icon.
            if (string.IsNullOrEmpty(unitIcon))
                unitIcon = "s_icon_m_unit_tank";

            instance.coreSpriteIcon.spriteName = unitIcon;
            instance.coreSpriteIcon.MakePixelPerfect();

            // Unit selection

            bool unitInFocus = combatIDSelected == unitCombat.id.id;

            // The selected tab ends up unavailable and every other tab available. The second
            // branch covers a tab that is already selected and unavailable, writing true then
            // false so the setter runs again.
            if (instance.coreButton.available == unitInFocus)
                instance.coreButton.available = !unitInFocus;
            else if (!instance.coreButton.available)
            {
                // Workaround to make "Element unavailable" setting happen in onClick code
                instance.coreButton.available = true; 
                instance.coreButton.available = false;
            }

            // Unit abnormalities

            string unitWarningIcon = null;
            // One warning at most per tab. The first matching condition below wins.
            UnitWarning unitWarning = UnitWarning.None;

            // Only keyed, live, not completed actions are counted. An action on neither track
            // counts toward actionsPlanned but adds no box to the tooltip.
            var actionEntities = ContextsExtensions.GetEntitiesWithActionOwner(Contexts.sharedInstance.action, unitCombat.id.id);
            int actionsPlanned = 0;
            int actionsPlannedPrimaryCap = 0;
            int actionsPlannedSecondaryCap = 0;
            foreach (var actionEntity in actionEntities)
            {
                if (!actionEntity.hasDataKeyAction || actionEntity.isDestroyed || actionEntity.isDisposed || actionEntity.CompletedAction)
                    continue;

                actionsPlanned++;
                if (actionEntity.isOnPrimaryTrack)
                    actionsPlannedPrimaryCap++;
                else if (actionEntity.isOnSecondaryTrack)
                    actionsPlannedSecondaryCap++;
            }

            // Crashing outranks landing, which outranks missing actions. Eject or retreat is
            // checked only when at least one action is planned.
            if (unitCombat.isCrashing)
            {
                unitWarning = UnitWarning.Crashing;
                unitWarningIcon = "s_icon_l24_inv_repeat2";
            }
            else if (unitCombat.hasLandingData)
            {
                unitWarning = UnitWarning.Landing;
                unitWarningIcon = "s_icon_l24_inv_arrow4";
            }
            else if (actionsPlanned == 0)
            {
                // Hostile units with no planned actions show no warning.
                if (isFriendly)
                {
                    unitWarning = UnitWarning.ActionMissing;
                    unitWarningIcon = "s_icon_l24_inv_empty2";
                }
            }
            else
            {
                // Same filter as the count above. The first eject or retreat action in iteration
                // order decides the warning.
                foreach (var actionEntity in actionEntities)
                {
                    if (!actionEntity.hasDataKeyAction || actionEntity.isDestroyed || actionEntity.isDisposed || actionEntity.CompletedAction)
                        continue;

                    var actionID = actionEntity.dataKeyAction.s;
                    if (string.Equals(actionID, "eject"))
                    {
                        unitWarning = UnitWarning.ActionEjectionPlanned;
                        unitWarningIcon = "s_icon_l24_inv_arrow3";
                        break;
                    }
                    else if (string.Equals(actionID, "retreat"))
                    {
                        unitWarning = UnitWarning.ActionRetreatPlanned;
                        unitWarningIcon = "s_icon_l24_inv_arrow1";
                        break;
                    }
                }
            }

            bool showWarningIcon = unitWarning != UnitWarning.None;
            instance.warningHolder.SetActive(showWarningIcon);
            if (showWarningIcon)
            {
                instance.warningSpriteIcon.spriteName = unitWarningIcon;
                // The warning background is tinted with the group hue, like the group background.
                instance.warningSpriteBackground.gradientTop = UtilityColor.SetHue(instance.warningSpriteBackground.gradientTop, hue);
            }

            // Tooltip

            var dataBlueprint = unitPersistent.dataLinkUnitBlueprint.data;
            string factionLabel = Txt.Get("ui_combat", isFriendly ? (isAttachment ? "unit_prefix_allied" : "unit_prefix_squad") : "unit_prefix_hostile", false);

            sb.Clear();

            // This header becomes the first line of the tooltip body. The button's tooltip header
            // gets the identification text instead.
            string tooltipHeader = factionLabel + " " + dataBlueprint.textName.ToLowerInvariant();
            string unitData = TextUtility.GetUnitIdentificationText(unitPersistent);

            HashSet<EquipmentEntity> parts = EquipmentUtility.GetPartsInUnit(unitPersistent);
            EquipmentEntity partLeft = EquipmentUtility.GetPartInUnit(unitPersistent, "equipment_left", false, parts);
            EquipmentEntity partRight = EquipmentUtility.GetPartInUnit(unitPersistent, "equipment_right", false, parts);

            bool hasEquipmentLeft = partLeft != null;
            bool hasEquipmentRight = partRight != null && !partRight.isWrecked;

            string nameEquipmentRight = null;
            if (hasEquipmentRight)
                nameEquipmentRight = DataHelperEquipment.GetEquipmentGroupName(partRight);

            bool hasPartIntact = hasEquipmentLeft && !partLeft.isWrecked;

            string nameEquipmentLeft = null;
            if (hasPartIntact)
                nameEquipmentLeft = DataHelperEquipment.GetEquipmentGroupName(partLeft);

            string nameParts = null;
            if (hasEquipmentRight)
            {
                // Both intact gives "right join left" with the localized joiner. With one intact,
                // only its name appears. With none, nameParts stays null and appending it adds
                // nothing, leaving the tags empty.
                nameParts = hasPartIntact ? nameEquipmentRight + " " + Txt.Get("ui_overworld", "roster_unit_tooltip6_join", false) + " " + nameEquipmentLeft : nameEquipmentRight;
            }
            else if (hasPartIntact)
            {
                nameParts = nameEquipmentLeft;
            }

            sb.Append(tooltipHeader);
            sb.Append("\n[bb]");
            sb.Append(nameParts);
            sb.Append("[ff]");

            if (actionsPlanned > 0)
            {
                sb.Append("\n\n");
                sb.Append(Txt.Get("combat_stats", "actions_planned__header", false));
                sb.Append("[bb]");
                // One box per planned action, primary and secondary tracks on separate lines. For
                // example, 2 primary and 1 secondary give "\n☐☐\n☐".
                if (actionsPlannedPrimaryCap > 0)
                {
                    sb.Append("\n");
                    for (int k = 0; k < actionsPlannedPrimaryCap; k++)
                        sb.Append('☐');
                }
                if (actionsPlannedSecondaryCap > 0)
                {
                    sb.Append("\n");
                    for (int k = 0; k < actionsPlannedSecondaryCap; k++)
                        sb.Append('☐');
                }
                sb.Append("[ff]");
            }

            if (showWarningIcon)
            {
                sb.Append("\n\n");
                if (unitWarning == UnitWarning.Landing)
                {
                    sb.Append(Txt.Get("ui_combat", "unit_tooltip_landing", false));
                    sb.Append(": [bb]");
                    sb.Append(Txt.Get("ui_combat", "unit_tooltip_landing_desc", false));
                }
                else if (unitWarning == UnitWarning.Crashing)
                {
                    sb.Append(Txt.Get("ui_combat", "unit_tooltip_crashing", false));
                    sb.Append(": [bb]");
                    sb.Append(Txt.Get("ui_combat", "unit_tooltip_crashing_desc", false));
                }
                else if (unitWarning == UnitWarning.ActionMissing)
                {
                    sb.Append(Txt.Get("ui_combat", "unit_tooltip_no_actions", false));
                    sb.Append(": [bb]");
                    sb.Append(Txt.Get("ui_combat", "unit_tooltip_no_actions_desc", false));
                }
                else if (unitWarning == UnitWarning.ActionEjectionPlanned)
                {
                    sb.Append(Txt.Get("ui_combat", "unit_tooltip_ejecting", false));
                    sb.Append(": [bb]");
                    sb.Append(Txt.Get("ui_combat", "unit_tooltip_ejecting_desc", false));
                }
                else if (unitWarning == UnitWarning.ActionRetreatPlanned)
                {
                    sb.Append(Txt.Get("ui_combat", "unit_tooltip_retreating", false));
                    sb.Append(": [bb]");
                    sb.Append(Txt.Get("ui_combat", "unit_tooltip_retreating_desc", false));
                }
                // Closes the warning text block opened by the "[bb]" tag above.
                sb.Append("[-]");
            }

            string tooltipContent = sb.ToString();

            instance.coreButton.tooltipHeader = unitData;
            instance.coreButton.tooltipContent = tooltipContent;
            instance.coreButton.tooltipUsed = true;
            instance.coreButton.tooltipColorCustom = true;
            // The tooltip color takes only the group hue, with the other components fixed, so all
            // tabs in a group share it.
            instance.coreButton.tooltipColor = new HSBColor(hue, 0.75f, 1f, 0.3f).ToColor();
            instance.coreButton.OverrideHue(hue);

            // Offset and parameters of instance

            instance.transform.localPosition = unitTabPositionBase + new Vector2(offsetAccumulated, 0f);
            // Pooled tabs keep one callback object, and only its argument is retargeted to the
            // current unit. Without this, a reused tab would select the unit it showed before.
            if (instance.coreButton.callbackOnClick == null)
                instance.coreButton.callbackOnClick = new UICallback(OnUnitClick, unitCombatID);
            else
                instance.coreButton.callbackOnClick.argumentInt = unitCombatID;

            parsedCount++;
            unitsDisplayed += 1;
            offsetAccumulated += unitTabSpacing;
        }

        // Sized to the tabs actually drawn. For example, 5 tabs at spacing 50 give 250, whatever
        // the group's full count.
        helperGroup.widget.width = unitTabSpacing * parsedCount;
    }

    /// <summary>
    /// A lighter refresh for selection changes alone. It reuses the tabs and positions from the
    /// last RedrawUnitTabs and rebuilds nothing.
    /// </summary>
    public void RedrawUnitSelection()
    {
        CIViewCombatCompositeStatus.ins.RedrawUnitSelection();

        var combat = Contexts.sharedInstance.combat;
        int combatIDSelected = combat.hasUnitSelected ? combat.unitSelected.id : IDUtility.invalidID;

        foreach (var kvp in unitTabInstances)
        {
            var instance = kvp.Value;
            var unitCombat = kvp.Key;
            
            bool unitInFocus = combatIDSelected == unitCombat;

            // Only mismatched states are written. Unlike RedrawList, it doesn't force the setter
            // to run again for an already unavailable selected tab.
            if (instance.coreButton.available == unitInFocus)
                instance.coreButton.available = !unitInFocus;
        }

        // New circular selector

        bool selectorActive = combatIDSelected != IDUtility.invalidID && unitTabInstances.ContainsKey(combatIDSelected);
        // The selector shows only when the selected unit has a drawn tab. Units filtered out or
        // beyond the 15 cap leave it hidden.
        unitSelectorHolder.gameObject.SetActive(selectorActive);
        if (selectorActive)
        {
            var posSelectorHolder = unitTabInstances[combatIDSelected].transform.localPosition;
            // Follows the tab's x only. y is fixed at 0 under the holder.
            unitSelectorHolder.transform.localPosition = new Vector3(posSelectorHolder.x, 0f, 0f);
            // Shown only when the selected tab's x is at least one spacing step.
            unitSelectorLeft.gameObject.SetActive(posSelectorHolder.x >= unitTabSpacing);
        }
    }

    public void OnUnitSelectionByIndex(int index)
    {
        // Indexes into the drawn tabs in bar order. Out-of-range indices are ignored.
        if (!UtilityMath.IsValidIndex(index, unitCombatIDsDisplayed))
            return;

        int unitCombatID = unitCombatIDsDisplayed[index];
        OnUnitClick(unitCombatID);
    }

    public void OnUnitSelectionOffset(bool forward)
    {
        if (unitCombatIDsDisplayed.Count == 0)
            return;

        if (!OverworldUtility.IsFeatureUnlocked("feature_combat_unit_selection"))
            return;

        var combat = Contexts.sharedInstance.combat;
        int combatIDSelected = combat.hasUnitSelected ? combat.unitSelected.id : IDUtility.invalidID;

        // Defaults to the first tab when nothing is selected or the selected unit has no drawn
        // tab.
        int indexOfUnitToSelect = 0;
        if (combatIDSelected != IDUtility.invalidID)
        {
            for (int i = 0; i < unitCombatIDsDisplayed.Count; i++)
            {
                if (unitCombatIDsDisplayed[i] == combatIDSelected)
                {
                    // Passes the last valid index as the bound for stepping from the current tab
                    // in the given direction.
                    indexOfUnitToSelect = UtilityMath.OffsetAndWrap(i, forward, unitCombatIDsDisplayed.Count - 1);
                    break;
                }
            }
        }

        if (!UtilityMath.IsValidIndex(indexOfUnitToSelect, unitCombatIDsDisplayed))
            return;

        int unitCombatIDToSelect = unitCombatIDsDisplayed[indexOfUnitToSelect];
        ins.OnUnitClick(unitCombatIDToSelect);
    }

    private void OnUnitClick(int unitCombatID)
    {
        // Clicks count only during combat, with the unit selection feature unlocked and no
        // tutorial or comms view active.
        if (!Contexts.sharedInstance.persistent.isCombatInProgress)
            return;

        if (!OverworldUtility.IsFeatureUnlocked("feature_combat_unit_selection"))
            return;

        if (CIViewTutorial.ins.IsEntered() || CIViewCombatComms.AreCommsActive())
            return;

        var unit = IDUtility.GetCombatEntity(unitCombatID);
        if (unit == null)
            return;

        // Always update the selection so that the speaker or targets or whatever else can be changed if need be

        Contexts.sharedInstance.combat.ReplaceUnitSelected(unitCombatID);

        // The camera moves to the unit unless it has landing data. Selection changes either way.
        if (!unit.hasLandingData)
            GameCameraSystem.MoveToUnit(unit);
    }

    public List<PersistentEntity> GetUnitSortedList()
    {
        // Returns the internal list itself. The next RedrawUnitTabs clears and refills it, and
        // callers holding it see that.
        return unitListSorted;
    }

    public void RefreshFeatureDependentUI()
    {
        // Both features must be unlocked. The second is checked only when the first passes.
        bool featureEnabled = OverworldUtility.IsFeatureUnlocked("feature_combat_ui");
        if (featureEnabled)
            featureEnabled = OverworldUtility.IsFeatureUnlocked("feature_combat_unit_selection");

        unitHolderRoot.SetActive(featureEnabled);
        // Turns the first element's panel of the reusable panel on or off.
        hideableStateReusable.elements[0].panel.enabled = featureEnabled;

        // Reapplies the current mode so the unit bar and panel visibility match the new feature
        // state. It does so only while entered and in the combat game state.
        if (IsEntered() && IDUtility.IsGameState("combat"))
            OnModeChangeInstant();
    }

    /// <summary>
    /// True while an instance has registered itself and the application is playing.
    /// </summary>
    private static bool IsSafe() { return ins != null && Application.isPlaying; }
}
