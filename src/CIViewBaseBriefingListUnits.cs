/*
 * Specializes the base list for units. It lists unit entities that are neither destroyed nor
 * wrecked, and labels each row with the unit's identification and an equipment status line. Row
 * highlights mark the last confirmed unit, any unit assigned to a squad slot, and the unit in the
 * currently selected slot. A click shows the unit in the briefing view. A long click assigns the
 * unit to the selected slot and clears it from other slots.
 */
using PhantomBrigade;
using UnityEngine;
using PhantomBrigade.Game;
using PhantomBrigade.Data;

public class CIViewBaseBriefingListUnits : CIViewBaseBriefingList
{
    public static CIViewBaseBriefingListUnits ins;
    private static bool IsSafe() { return ins != null && Application.isPlaying; }

    protected override void Awake()
    {
        base.Awake();
        // Registers this view as the static instance used by other views.
        ins = this;
    }

    protected override bool IsEntityUsable(PersistentEntity entity)
    {
        // Rows are created only for intact, non-wrecked units; RedrawInstanceFromEntity repeats
        // this check as its guard.
        return entity != null && entity.isUnitTag && !entity.isDestroyed && !entity.isWrecked;
    }

    protected override void RedrawInstanceFromEntity(PersistentEntity entity, CIHelperSelectorSquad instance)
    {
        if (!IsEntityUsable(entity) || instance == null) { return; }

        string identificationText = TextUtility.GetUnitIdentificationText(entity);
        instance.labelPrimary.text = identificationText;

        DataHelperStats.GetEquipmentUIData(entity, out bool selectable, out string header, out string description, out bool outdated, out string headerOutdated, out string descriptionOutdated);
        string stateSecondaryText = null;
        // There are four cases. Outdated and selectable gives the outdated header, a localized
        // joiner, then the header; outdated only gives the outdated header; selectable only gives
        // the header; neither gives an empty string.
        if (outdated) { stateSecondaryText = selectable ? headerOutdated + " " + Txt.Get("ui_overworld", "roster_unit_tooltip6_join") + " " + header : headerOutdated; }
        else { stateSecondaryText = selectable ? header : string.Empty; }
        instance.labelSecondary.text = stateSecondaryText;
    }

    protected override void RefreshSelections()
    {
        var slots = Contexts.sharedInstance.persistent.squadComposition.slots;
        
        // This weird mishmash is for performance reasons.
        // We need to highlight squad-taken units as well as currently selected one.
        // This way we avoid doing string comparisons with current unit name into the loop below
        var unitSelected = CIViewBaseBriefingV2.ins.GetUnitInCurrentSlot();

        // Each row is resolved by id; slot membership is matched on unitNameInternal.
        foreach (var kvp in instances)
        {
            int idUnit = kvp.Key;
            var instance = kvp.Value;

            var unitPersistent = IDUtility.GetPersistentEntity(idUnit);
            if (unitPersistent == null)
            {
                // A row whose entity no longer resolves is logged and keeps its previous highlight
                // state.
                Debug.LogWarning($"Failed to update instance {instance.name} as entity with ID {idUnit} doesn't exist");
                continue;
            }
            var unitName = unitPersistent.nameInternal.s;

            bool unitIsInSquad = false;
            bool unitIsInCurrentSlot = unitPersistent == unitSelected;
            bool unitIsLastSelected = idUnit == idSelectedLast;
            if (unitPersistent == unitSelected) // special case for unit in current slot, optimization for performance later on
            {
                unitIsInSquad = true;
            }
            else
            {
                foreach (var slot in slots)
                {
                    if (slot.unitNameInternal == unitName)
                    {
                        unitIsInSquad = true;
                        break;
                    }
                }
            }

            instance.holderSelected.SetActive(unitIsLastSelected);
            instance.holderInSquad.SetActive(unitIsInSquad);
            // The in-slot hover override is true only for the unit in the selected slot.
            instance.hoverableInSlot.statusOverrideValue = unitIsInCurrentSlot;
        }
    }

    protected override void OnBack()
    {
        base.OnBack();
    }

    protected override void OnEntryHoverStart(object arg)
    {
        if (!entered) { return; }
        string entityName = arg as string;
        if (string.IsNullOrEmpty(entityName)) { return; }
    }

    protected override void OnEntryHoverEnd()
    {
        if (!entered) { return; }
    }

    protected override void OnEntryConfirm(object arg)
    {
        if (!entered) { return; }
        string entityName = arg as string;
        if (string.IsNullOrEmpty(entityName)) { return; }

        PersistentEntity entity = IDUtility.GetPersistentEntity(entityName);
        // Unlike the pilot list, an unresolved name returns here without logging.
        if (entity == null) { return; }
        CIViewBaseBriefingV2.ins.DisplayUnit(entity);

        idSelectedLast = entity.id.id;
        RefreshSelections();
    }

    protected override void OnEntryConfirmLong(object arg)
    {
        if (!entered) { return; }
        string entityName = (string)arg;
        if (string.IsNullOrEmpty(entityName)) { return; }

        var slots = Contexts.sharedInstance.persistent.squadComposition.slots;
        int indexActive = CIViewBaseBriefingV2.ins.GetSelectedSlotIndex();
        // If no slot is selected, or the index is out of range, nothing is assigned.
        if (!UtilityMath.IsValidIndex(indexActive, slots))
        {
            Debug.Log($"Failed to find current squad slot {indexActive}: invalid index for squad of size {slots.Count}");
            return;
        }

        var entity = IDUtility.GetPersistentEntity(entityName);
        if (entity == null)
        {
            Debug.Log($"Failed to fetch unit entity named {entityName}");
            return;
        }

        // Clears the unit from other slots only; the active slot is skipped because it is
        // overwritten just below. Each cleared slot is rebuilt with the flag set to false, whereas
        // the pilot list passes true.
        for (int p = 0; p < slots.Count; p++)
        {
            var slot = slots[p];
            if (slot.unitNameInternal == entityName && p != indexActive)
            {
                slot.unitNameInternal = null;
                CIViewBaseBriefingV2.ins.RebuildUnit(p, false);
            }
        }

        // After the loop, the unit's name appears only in the active slot.
        slots[indexActive].unitNameInternal = entity.nameInternal.s;
        SquadValidation.RunUnitChecks(entity);
        CIViewBaseBriefingV2.ins.RedrawSquad();
        CIViewBaseBriefingV2.ins.RebuildUnit(indexActive, false);
        // resetSelection is false, so the last confirmed highlight is kept across the rebuild.
        Redraw(resetSelection: false); // to correctly redraw
    }
}
