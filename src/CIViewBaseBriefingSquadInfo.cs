using UnityEngine;
using PhantomBrigade;

/// <summary>
/// Briefing panel summing up the squad while the squad list is open: how many slots hold a unit,
/// and how many slots are incomplete (a unit without a pilot or a pilot without a unit).
/// </summary>
public class CIViewBaseBriefingSquadInfo : CIView
{
    public static CIViewBaseBriefingSquadInfo ins;

    public UILabel labelUnitCount;
    public UILabel labelIncompleteCount;
    public UIWidget widgetWarningFlash;

    private int slotsIncompleteLast;

    protected override void Awake()
    {
        base.Awake();
        ins = this;
    }

    public void Redraw()
    {
        var persistent = Contexts.sharedInstance.persistent;
        var slots = persistent.hasSquadComposition ? persistent.squadComposition.slots : null;
        int slotCount = slots != null ? slots.Count : 0;
        int unitCount = 0;
        slotsIncompleteLast = 0;

        for (int i = 0; i < slotCount; i++)
        {
            var slot = slots[i];
            bool unitPresent = slot != null && IDUtility.GetPersistentEntity(slot.unitNameInternal) != null;
            bool pilotPresent = slot != null && IDUtility.GetPersistentEntity(slot.pilotNameInternal) != null;
            if (unitPresent)
                unitCount++;
            if (unitPresent != pilotPresent)
                slotsIncompleteLast++;
        }

        if (labelUnitCount != null)
            labelUnitCount.text = $"{unitCount}/{slotCount}";
        if (labelIncompleteCount != null)
            labelIncompleteCount.text = slotsIncompleteLast.ToString();
    }

    /// <summary>
    /// Flashes the warning widget when the last redraw found incomplete slots.
    /// </summary>
    public void OnWarningFlash()
    {
        if (slotsIncompleteLast <= 0 || widgetWarningFlash == null)
            return;

        GameObject target = widgetWarningFlash.gameObject;
        LeanTween.cancelIfTweening(target);
        LeanTween.value(target, 1f, 0f, 0.5f).setEase(LeanTweenType.easeInSine).setIgnoreTimeScale(true)
            .setOnUpdate(AnimateWarningFlash);
    }

    private void AnimateWarningFlash(float value)
    {
        widgetWarningFlash.alpha = value;
    }
}
