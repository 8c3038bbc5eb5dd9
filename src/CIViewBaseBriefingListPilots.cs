/*
 * Specializes the base list for pilots. It lists pilot entities that are neither destroyed nor
 * deceased, and labels each row with the pilot's title, name and health percentage. Row highlights
 * mark the last confirmed pilot, any pilot assigned to a squad slot, and the pilot in the
 * currently selected slot. A click shows the pilot in the briefing view. A long click assigns the
 * pilot to the selected slot after removing them from any slot that held them.
 */
using PhantomBrigade;
using UnityEngine;
using PhantomBrigade.Game;
using PhantomBrigade.Data;

public class CIViewBaseBriefingListPilots : CIViewBaseBriefingList
{
    public static CIViewBaseBriefingListPilots ins;
    private static bool IsSafe() { return ins != null && Application.isPlaying; }

    protected override void Awake()
    {
        base.Awake();
        // Registers this view as the static instance used by other views.
        ins = this;
    }

    protected override bool IsEntityUsable(PersistentEntity entity)
    {
        // Rows are created only for living, non-destroyed pilots; RedrawInstanceFromEntity repeats
        // this check as its own guard.
        return entity != null && entity.isPilotTag && !entity.isDestroyed && !entity.isDeceased;
    }

    protected override void RedrawInstanceFromEntity(PersistentEntity entity, CIHelperSelectorSquad instance)
    {
        if (!IsEntityUsable(entity) || instance == null) { return; }

        TextUtility.GetPilotIdentificationText(entity, out string pilotName, out string pilotTitle);
        instance.labelPrimary.text = pilotTitle;

        // Falls back to a limit of 100 when the pilot has no stats component.
        float healthMax = 100f;
        if (entity.hasPilotStats)
        {
            healthMax = entity.pilotStats.healthLimit;
            var healthOffset = entity.pilotStats.concussionOffset;
        }

        // Without a health component the pilot is shown at full health.
        float healthCurrent = healthMax;
        if (entity.hasPilotHealth)
        {
            healthCurrent = entity.pilotHealth.f;
        }

        // The divisor is at least 1, which prevents division by zero, and clamping keeps the ratio
        // between 0 and 1. For example, a limit of 80 and health of 60 gives 0.75, displayed as
        // 75.
        float healthPercent = Mathf.Clamp01(healthCurrent / Mathf.Max(1f, healthMax));
        // The bracketed tokens are inline label markup; [b] and [/b] bold the percentage.
        instance.labelSecondary.text = $"{pilotName}[aa] / [b][ff]{Mathf.RoundToInt(healthPercent * 100f)}[aa]%[/b]";
    }

    protected override void RefreshSelections()
    {
        // Slot membership is decided by comparing each slot's pilot name with the pilot's internal
        // name.
        var slots = Contexts.sharedInstance.persistent.squadComposition.slots;
        var pilotSelected = CIViewBaseBriefingV2.ins.GetPilotInCurrentSlot();

        foreach (var kvp in instances)
        {
            int idPilot = kvp.Key;
            var instance = kvp.Value;

            var pilotPersistent = IDUtility.GetPersistentEntity(idPilot);
            if (pilotPersistent == null)
            {
                // A row whose entity no longer resolves is logged and keeps its previous highlight
                // state.
                Debug.LogWarning($"Failed to update instance {instance.name} as entity with ID {idPilot} doesn't exist");
                continue;
            }
            var pilotName = pilotPersistent.nameInternal.s;

            bool pilotIsInSquad = false;
            bool pilotIsInCurrentSlot = pilotPersistent == pilotSelected;
            bool pilotIsLastSelected = idPilot == idSelectedLast;
            if (pilotPersistent == pilotSelected) // special case for pilot in current slot, optimization for performance later on
            {
                pilotIsInSquad = true;
            }
            else
            {
                // This scan costs one pass over the slots per row, so the total work is rows times
                // slots.
                foreach (var slot in slots)
                {
                    if (slot.pilotNameInternal == pilotName)
                    {
                        pilotIsInSquad = true;
                        break;
                    }
                }
            }

            instance.holderSelected.SetActive(pilotIsLastSelected);
            instance.holderInSquad.SetActive(pilotIsInSquad);
            // The in-slot hover override is true only for the pilot in the selected slot.
            instance.hoverableInSlot.statusOverrideValue = pilotIsInCurrentSlot;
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

        // Resolves the row by name. On success it shows the pilot, records its id, and refreshes
        // the highlights without rebuilding the list.
        PersistentEntity entity = IDUtility.GetPersistentEntity(entityName);
        if (entity == null)
        {
            Debug.Log($"Failed to fetch unit entity named {entityName}");
            return;
        }
        CIViewBaseBriefingV2.ins.DisplayPilot(entity);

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

        // Clears the pilot from every slot that holds them, including the active one, and rebuilds
        // each cleared slot, so the pilot ends up only in the active slot.
        for (int p = 0; p < slots.Count; p++)
        {
            var slot = slots[p];
            if (slot.pilotNameInternal == entityName)
            {
                slot.pilotNameInternal = null;
                CIViewBaseBriefingV2.ins.RebuildUnit(p, true);
            }
        }

        // Assignment happens after the clearing loop, so it cannot be undone by that loop.
        slots[indexActive].pilotNameInternal = entity.nameInternal.s;
        SquadValidation.RunPilotChecks(entity);
        CIViewBaseBriefingV2.ins.RedrawSquad();
        CIViewBaseBriefingV2.ins.RebuildUnit(indexActive, true);
        // resetSelection is false, so the last confirmed highlight is kept across the rebuild.
        Redraw(resetSelection: false); // to correctly redraw
    }
}
