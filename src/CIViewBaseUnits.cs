/*
 * Drives the base's unit-list page. On entry it runs unit checks and refreshes a scroll list of
 * the player base's live units. It then reselects a unit so the loadout panel and the
 * customization model show it. List callbacks carry a unit's internal name. The pinned name is the
 * shared state that hover-end, the context menu, edit, clone and destroy all read. Create, clone
 * and destroy change persistent entities, then rebuild the list and set the
 * combat-readiness-checked flag. Editing exits this page and enters the loadout view with TryEntry
 * as its exit callback; GetNextUnit steps through the editable names for that view.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using System.Linq;
using PhantomBrigade;
using PhantomBrigade.Data;
using PhantomBrigade.Overworld;

public class CIViewBaseUnits : CIViewBasePage, IViewDeveloperMode
{
    /// <summary>
    /// Reports whether the singleton has been assigned and the application is in play mode.
    /// </summary>
    private static bool IsSafe()
    {
        return ins != null && Application.isPlaying;
    }

    protected override void Awake()
    {
        base.Awake();
        // The singleton is set in Awake so other views can reach this page through ins before any
        // Start runs.
        ins = this;
    }

    protected override void Start()
    {
        base.Start();

        buttonCreateUnit.callbackOnClick = new UICallback(OnCreateUnit);
        buttonCloneUnit.callbackOnClick = new UICallback(OnCloneUnit);
        // Both destroy buttons share OnDestroyUnit; the bool carried by the callback decides
        // whether the unit's parts are destroyed (true) or returned to the base inventory (false).
        buttonDestroyUnit.callbackOnClick = new UICallback(new System.Action<bool>(OnDestroyUnit), true);
        buttonDestroyUnitWithoutEquipment.callbackOnClick = new UICallback(new System.Action<bool>(OnDestroyUnit), false);
        buttonEdit.callbackOnClick = new UICallback(OnUnitEdit);
    }

    public override void TryEntry()
    {
        // Repeated entry is a no-op, so the setup below runs once per entry.
        if (entered)
            return;

        base.TryEntry();
        PostprocessingHelper.SetFogTarget(0.66f, false);
        CIViewOverworldNav.ins.TryExitBaseViews(this);
        CIViewOverworldNav.ins.buttonBaseUnits.available = false;
        CIViewBaseHeader.ins.OnHeaderChange(headerTextMain, headerColor);
        CIViewBaseHeader.ins.OnBackButtonStatus(false, null);

        Contexts.sharedInstance.game.ReplaceUITimeScaleTarget(0.66f);

        CIViewInternalBuildInfo.ins.RefreshPosition();

        CIViewBaseLoadoutUnit.ins.SetLayout(CIViewBaseLoadoutUnit.Location.BaseList);
        AudioUtility.CreateAudioEvent("transition_base_short");
        AudioUtility.CreateAudioEvent("ui_crawler_view_select_units");

        HQHelperRoot.ins.helperUnitCustomization.RefreshLightHolders();

        RefreshIssues();

        // Reuses the existing list elements when they still match the live units, and falls back
        // to a full rebuild otherwise.
        RedrawUnitListPartially();

        // The pinned name survives exit and re-entry, so returning from the loadout view reselects
        // the same unit; if its entity no longer resolves, OnUnitListSelection returns early and
        // nothing is selected.
        if (!string.IsNullOrEmpty(pinnedUnitNameInternal))
        {
            OnUnitListSelection(pinnedUnitNameInternal);
        }
        else if (elements.Count > 0)
        {
            // Without a pinned name, the first key in the dictionary's enumeration order is
            // selected.
            var namesInternal = elements.Keys;
            OnUnitListSelection(namesInternal.FirstOrDefault());
        }

        // Shows the pinned unit in the loadout panel again, or closes that panel when no pinned
        // unit resolves.
        OnHoverEnd();

        CIViewTutorial.ins.AdvanceIfTutorialMatches("base_introduction", 0);
    }

    public override void TryExit(System.Action callbackOnComplete = null)
    {
        if (!entered)
            return;

        base.TryExit(callbackOnComplete);
        CIViewOverworldNav.ins.buttonBaseUnits.available = true;

        // The loadout unit panel laid out for this page is closed along with it.
        CIViewBaseLoadoutUnit.ins.TryExit(null);

        HQHelperRoot.ins.helperUnitCustomization.RefreshLightHolders();
    }

    /// <summary>
    /// Counts live units under the player base (unit tag, not destroyed, not wrecked). A count that
    /// differs from the cached element count forces a full rebuild. Otherwise each cached name is
    /// looked up again. A missing, untagged, destroyed, wrecked or salvageable entity logs a
    /// warning and forces the rebuild; any other entity has its helper redrawn in place. Example: 3
    /// units and 3 elements, one now salvageable, gives a warning and a full RedrawUnitList.
    /// </summary>
    public void RedrawUnitListPartially()
    {
        var persistentContext = Contexts.sharedInstance.persistent;
        int parentPersistentID = IDUtility.playerBasePersistent.id.id;
        HashSet<PersistentEntity> units = persistentContext.GetEntitiesWithEntityLinkPersistentParent(parentPersistentID);
        int unitCountCached = 0;

        foreach (var entity in units)
        {
            if (entity.isUnitTag && !entity.isDestroyed && !entity.isWrecked)
                unitCountCached += 1;
        }

        bool needsRedraw = unitCountCached != elements.Count;

        if (!needsRedraw)
        {
            foreach (var kvp in elements)
            {
                string nameInternal = kvp.Key;
                PersistentEntity entity = IDUtility.GetPersistentEntity(nameInternal);

                if (entity == null || !entity.isUnitTag || entity.isDestroyed || entity.isWrecked || entity.isUnitSalvageable)
                {
                    Debug.LogWarning("Invalid unit " + nameInternal + " discovered in cached element list, triggering full unit list redraw");
                    needsRedraw = true;
                    break;
                }
                else
                {
                    CIHelperSquadUnit helper = kvp.Value;
                    helper.Redraw(entity, false);
                }
            }
        }

        if (needsRedraw)
        {
            RedrawUnitList();
        }
    }

    /// <summary>
    /// Discards every element and recreates one per live unit, so helpers and callbacks always
    /// match the current entities.
    /// </summary>
    public void RedrawUnitList()
    {
        elements.Clear();
        scrollView.ClearEntries(true);

        Transform parent = scrollView.panel.transform;
        var persistentContext = Contexts.sharedInstance.persistent;
        var squadComposition = persistentContext.squadComposition;
        var squadSlots = squadComposition.slots;
        int parentPersistentID = IDUtility.playerBasePersistent.id.id;
        HashSet<PersistentEntity> units = persistentContext.GetEntitiesWithEntityLinkPersistentParent(parentPersistentID);
        int unitCountCached = 0;

        foreach (var entity in units)
        {
            if (entity.isUnitTag && !entity.isDestroyed && !entity.isWrecked)
            {
                string nameInternal = entity.nameInternal.s;

                foreach (var slot in squadSlots)
                {
                    if (slot.unitNameInternal == nameInternal)
                    {
                        break;
                    }
                }

                // The element comes from the scroll view's prefab under its panel, and its
                // squad-unit helper is a component on the same object.
                var element = UIHelper.CreateUIObject<CIScrollViewElement>(scrollView.entryPrefab, parent) as CIScrollViewElementSimple;
                var helper = element.GetComponent<CIHelperSquadUnit>();

                scrollView.entries.Add(element);
                // A second unit with the same internal name would make Dictionary.Add throw.
                elements.Add(nameInternal, helper);
                unitCountCached += 1;

                helper.Redraw(entity, false);

                element.gameObject.name = "Unit_" + IDUtility.ToLog(entity);
                // Callbacks capture the internal name rather than the entity, so each handler
                // resolves the unit afresh when it fires.
                element.callbackOnSelect = new UICallback(OnUnitListSelection, nameInternal);
                element.callbackOnConfirmLong = new UICallback(OnUnitListEdit, nameInternal);
                element.callbackOnHoverStart = new UICallback(OnListUnitHoverStart, nameInternal);
                element.callbackOnHoverEnd = new UICallback(OnHoverEnd);
                element.buttonBody.longPressUsed = true;
            }
        }

        bool unitsExist = unitCountCached > 0;
        int unitSlots = BasePartUtility.GetBaseStatAsInt("unit_slots");
        // The warning shows with zero units or when the count reaches the unit_slots stat; with 4
        // units and 4 slots it shows, and the label reads "[ff]4[aa] / 4".
        bool unitCountWarning = unitCountCached <= 0 || unitCountCached >= unitSlots;
        spriteCountWarning.gameObject.SetActive(unitCountWarning);
        labelCount.text = string.Format("[ff]{0}[aa] / {1}", unitCountCached, unitSlots);

        holderMissingUnits.SetActive(!unitsExist);

        // The list size also drives the vehicle state, applied after a delay.
        DelayVehicleUpdate(unitsExist);
        RefreshEditableList();

        // With no units, the customization model and the selection menu are hidden; otherwise the
        // scroll view is told its entries changed.
        if (!unitsExist)
        {
            HQHelperRoot.ins.helperUnitCustomization.gameObject.SetActive(false);
            hideableSelection.SetVisible(false);
        }
        else
        {
            scrollView.OnEntryListChanged(false, true, true);
        }

        RefreshColliderList();
    }

    /// <summary>
    /// Pins the chosen name, makes sure the customization object is active, and shows the unit in
    /// both the 3D model and the loadout panel before updating the context menu.
    /// </summary>
    void OnUnitListSelection(object arg)
    {
        if (!entered)
            return;

        var nameInternal = (string)arg;
        if (string.IsNullOrEmpty(nameInternal))
            return;

        var entity = IDUtility.GetPersistentEntity(nameInternal);
        if (entity == null)
            return;

        pinnedUnitNameInternal = nameInternal;

        var unitCustomization = HQHelperRoot.ins.helperUnitCustomization;
        if (!unitCustomization.gameObject.activeSelf)
            unitCustomization.gameObject.SetActive(true);

        HQHelperRoot.ins.helperUnitCustomization.UpdateUnitModel(entity);
        CIViewBaseLoadoutUnit.ins.RedrawForUnit(entity);
        RedrawContextMenu();
    }

    /// <summary>
    /// Long-press edit is blocked at step 1 of the base_introduction tutorial. This page exits
    /// before the loadout view enters, and that view calls TryEntry on exit to come back here.
    /// </summary>
    void OnUnitListEdit(object arg)
    {
        if (!entered)
            return;

        var nameInternal = (string)arg;
        if (string.IsNullOrEmpty(nameInternal))
            return;

        var entity = IDUtility.GetPersistentEntity(nameInternal);
        if (entity == null)
            return;

        if (CIViewTutorial.ins.IsTutorialMatching("base_introduction", 1))
            return;

        TryExit();
        AudioUtility.CreateAudioEvent("ui_crawler_edit_mech_select");
        CIViewBaseLoadout.ins.SetCallbackOnExit(TryEntry);
        CIViewBaseLoadout.ins.EnterWithUnit(entity);

        CIViewTutorial.ins.AdvanceIfTutorialMatches("base_introduction", 2);
    }

    void OnListUnitHoverStart(object arg)
    {
        if (!entered)
            return;

        // Hovering previews a unit in the loadout panel without changing the pinned name;
        // OnHoverEnd restores the pinned one.
        var nameInternal = arg as string;
        if (string.IsNullOrEmpty(nameInternal))
            return;

        var entity = IDUtility.GetPersistentEntity(nameInternal);
        CIViewBaseLoadoutUnit.ins.RedrawForUnit(entity);
    }

    void OnHoverEnd()
    {
        if (!entered)
            return;

        var entity = IDUtility.GetPersistentEntity(pinnedUnitNameInternal);
        if (entity != null)
            CIViewBaseLoadoutUnit.ins.RedrawForUnit(entity);
        else
            CIViewBaseLoadoutUnit.ins.TryExit(null);
    }

    /// <summary>
    /// After one second the vehicle gets alarm on, work animation off and customization storage on
    /// when no units are shown, and the reverse when they are.
    /// </summary>
    public void DelayVehicleUpdate(bool unitsDisplayed)
    {
        Co.Delay(1f, () =>
        {
            HQHelperRoot.ins.helperVehicleVisuals.SetAlarmStatus(!unitsDisplayed);
            HQHelperRoot.ins.helperVehicleAnimation.SetWorking(unitsDisplayed);
            HQHelperRoot.ins.helperUnitCustomization.SetStorage(!unitsDisplayed);
        });
    }

    /// <summary>
    /// Runs SquadValidation on every unit-tagged entity under the base, including destroyed or
    /// wrecked ones, since only the tag is checked, then sets the readiness-checked flag.
    /// </summary>
    public void RefreshIssues()
    {
        var persistentContext = Contexts.sharedInstance.persistent;
        int parentPersistentID = IDUtility.playerBasePersistent.id.id;
        HashSet<PersistentEntity> units = persistentContext.GetEntitiesWithEntityLinkPersistentParent(parentPersistentID);

        foreach (var entity in units)
        {
            if (entity.isUnitTag)
                SquadValidation.RunUnitChecks(entity);
        }

        persistentContext.isPlayerCombatReadinessChecked = true;
    }

    public void RedrawContextMenu()
    {
        // The selection menu is visible only while the pinned name resolves to an entity.
        PersistentEntity entity = IDUtility.GetPersistentEntity(pinnedUnitNameInternal);
        bool unitSelected = entity != null;
        hideableSelection.SetVisible(unitSelected);
    }

    /// <summary>
    /// Same flow as the long-press edit, but driven by the edit button for the pinned unit.
    /// </summary>
    public void OnUnitEdit()
    {
        if (!entered)
            return;

        PersistentEntity unit = IDUtility.GetPersistentEntity(pinnedUnitNameInternal);
        if (unit == null)
            return;

        if (CIViewTutorial.ins.IsTutorialMatching("base_introduction", 1))
            return;

        TryExit();

        CIViewBaseLoadout.ins.SetCallbackOnExit(TryEntry);
        CIViewBaseLoadout.ins.EnterWithUnit(unit);

        CIViewTutorial.ins.AdvanceIfTutorialMatches("base_introduction", 2);
    }

    public void OnCreateUnit()
    {
        {
            // The new unit's internal name is derived from "unit_new" through
            // GetSafePersistentInternalName, and its stat cache is refreshed before the list is
            // rebuilt.
            string safeNameInternal = UnitUtilities.GetSafePersistentInternalName("unit_new");
            var unit = UnitUtilities.CreatePersistentUnit(safeNameInternal, "unit_mech", IDUtility.playerBasePersistent.nameInternal.s, "Phantoms", true, 1);

            DataHelperStats.RefreshStatCacheForUnit(unit, false, true, true);
        }

        RedrawUnitList();
        Contexts.sharedInstance.persistent.isPlayerCombatReadinessChecked = true;
    }

    public void OnCloneUnit()
    {
        // The clone is named from the source's internal name; the pinned selection stays on the
        // source.
        PersistentEntity unit = IDUtility.GetPersistentEntity(pinnedUnitNameInternal);
        if (unit == null)
        {
            Debug.LogWarning("Failed to clone unit: no unit currently selected");
            return;
        }

        string unitNameStartsWith = unit.nameInternal.s;
        string safeNameInternal = UnitUtilities.GetSafePersistentInternalName(unitNameStartsWith);

        var clone = UnitUtilities.ClonePersistentUnit(unit, safeNameInternal);

        RedrawUnitList();
        Contexts.sharedInstance.persistent.isPlayerCombatReadinessChecked = true;
    }

    public void OnDestroyUnit(bool destroyEquipment)
    {
        PersistentEntity unit = IDUtility.GetPersistentEntity(pinnedUnitNameInternal);
        if (unit == null)
        {
            Debug.LogWarning("Failed to destroy unit: no unit currently selected");
            return;
        }

        // The pilot is moved back to the base only when it is currently parented to this unit, and
        // the unit's pilot link is then removed.
        var pilot = IDUtility.GetLinkedPilot(unit);
        if (pilot != null && pilot.hasEntityLinkPersistentParent && pilot.entityLinkPersistentParent.persistentID == unit.id.id)
        {
            var parentNew = IDUtility.playerBasePersistent;
            pilot.ReplaceEntityLinkPersistentParent(parentNew.id.id);
        }

        if (unit.hasEntityLinkPilot)
            unit.RemoveEntityLinkPilot();

        // Its equipment is destroyed with it, or else goes back to the base's inventory.
        if (destroyEquipment)
            EquipmentUtility.DestroyParts(EquipmentUtility.GetPartsInUnit(unit));
        else
            EquipmentUtility.AttachPartsToInventory(EquipmentUtility.GetPartsInUnit(unit), IDUtility.playerBasePersistent);

        // The unit is flagged rather than removed; the list filters drop it because they skip
        // destroyed entities.
        unit.isDestroyed = true;

        RedrawUnitList();
        Contexts.sharedInstance.persistent.isPlayerCombatReadinessChecked = true;
    }

    public void RefreshDeveloperMode(bool active)
    {
        // The developer-mode holder is optional, so a missing reference is skipped.
        if (holderDeveloperMode != null)
            holderDeveloperMode.SetActive(active);
    }

    /// <summary>
    /// Rebuilds the editable names from the live units in the HashSet's enumeration order. The
    /// footer and sidebar unit-switch buttons are shown only when there is more than one unit.
    /// </summary>
    void RefreshEditableList()
    {
        namesInternalEditable.Clear();
        var persistentContext = Contexts.sharedInstance.persistent;
        int parentPersistentID = IDUtility.playerBasePersistent.id.id;
        HashSet<PersistentEntity> units = persistentContext.GetEntitiesWithEntityLinkPersistentParent(parentPersistentID);

        foreach (var entity in units)
        {
            if (entity.isUnitTag && !entity.isDestroyed && !entity.isWrecked)
            {
                namesInternalEditable.Add(entity.nameInternal.s);
            }
        }

        int unitCount = namesInternalEditable.Count;
        CIViewBaseCustomizationFooter.ins.UpdateUnitButtonVisibility(unitCount > 1);
        CIViewBaseLoadoutSidebar.ins.UpdateUnitButtonVisibility(unitCount > 1);
    }

    /// <summary>
    /// Finds the current name and steps one place. Forward past the end wraps to 0, while backward
    /// from 0 gives -1, which becomes the last index. With 3 names, backward from index 0 goes to
    /// 2, and forward from 2 goes to 0. A name that isn't found also selects the last name,
    /// whatever the direction.
    /// </summary>
    public void GetNextUnit(string nameInternalCurrent, bool forward)
    {
        int indexCurrent = -1;
        RefreshEditableList();

        for (int i = 0; i < namesInternalEditable.Count; i++)
        {
            string sortKey = namesInternalEditable[i];

            if (nameInternalCurrent == sortKey)
            {
                indexCurrent = i;
                break;
            }
        }

        if (indexCurrent != -1)
        {
            indexCurrent += forward ? 1 : -1;

            if (indexCurrent == namesInternalEditable.Count)
                indexCurrent = 0;
        }

        if (indexCurrent == -1)
        {
            indexCurrent = namesInternalEditable.Count - 1;
        }

        // With an empty list the index is -1 and invalid, so null is looked up and nothing is
        // entered.
        PersistentEntity entityNew = IDUtility.GetPersistentEntity(UtilityMath.IsValidIndex(indexCurrent, namesInternalEditable) ? namesInternalEditable[indexCurrent] : null);

        if (entityNew != null)
        {
            CIViewBaseLoadout.ins.SetCallbackOnExit(TryEntry);
            CIViewBaseLoadout.ins.EnterWithUnit(entityNew);
        }
    }

    /// <summary>
    /// Maps internal name to list helper; RedrawUnitList rebuilds it, while the partial redraw and
    /// TryEntry read it.
    /// </summary>
    private Dictionary<string, CIHelperSquadUnit> elements = new Dictionary<string, CIHelperSquadUnit>();
    public List<string> namesInternalEditable = new List<string>();

    public CIScrollView scrollView;
    public GameObject holderMissingUnits;
    public CIButton buttonCreateUnit;
    public CIButton buttonCloneUnit;
    public CIButton buttonDestroyUnit;
    public CIButton buttonDestroyUnitWithoutEquipment;
    public UIHideable hideableSelection;

    public CIButton buttonEdit;
    public CIButton buttonDamaged;
    public CIButton buttonCount;
    public UILabel labelCount;
    public UISprite spriteCountWarning;
    public GameObject holderDeveloperMode;

    /// <summary>
    /// Holds the selected unit's internal name across entries; it is set only by
    /// OnUnitListSelection.
    /// </summary>
    private string pinnedUnitNameInternal;
    public static CIViewBaseUnits ins;
}
