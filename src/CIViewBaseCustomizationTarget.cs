/*
 * Drives one unit entry in the base customization view. SetStatus takes the unit's editable,
 * repaired and combatIncoming flags and shows either the editable or the locked holder. When the
 * unit is not editable, it also shows exactly one of the three repair holders. The entry button's
 * tooltip follows the same flags. While repaired is true, the repair labels and bar are filled
 * from the "unit_repair" overworld action's duration. Awake registers the instance as the static
 * ins, and Start wires the button click to OnUnitClick.
 */
using UnityEngine;

using PhantomBrigade;
using PhantomBrigade.Data;

public class CIViewBaseCustomizationTarget : CIView
{
    /// <summary>
    /// Holds the last instance to run Awake; IsSafe checks that it is set and that the application
    /// is playing.
    /// </summary>
    public static CIViewBaseCustomizationTarget ins;

    public CIButton buttonEntry;
    public UILabel labelRepairProgress;
    public UILabel labelRepairEstimate;
    public UISprite spriteRepairBar;

    public GameObject holderEditable;
    public GameObject holderLocked;
    public GameObject holderRepairStart;
    public GameObject holderRepairProgress;
    public GameObject holderRepairLocked;

    static bool IsSafe()
    {
        return ins != null && Application.isPlaying;
    }

    protected override void Awake()
    {
        base.Awake();
        ins = this;
    }

    protected override void Start()
    {
        base.Start();
        buttonEntry.callbackOnClick = new UICallback(OnUnitClick);
    }

    #region Actions
    public void OnUnitClick()
    {
    }

    #endregion

    #region Active

    public void SetStatus(bool editable, bool repaired, float repairProgress, bool combatIncoming)
    {
        // The button is marked available on every call, whatever the flags.
        buttonEntry.available = true;

        // Set when any holder is toggled. Tooltips are rewritten only then, so repeated calls with
        // unchanged flags leave the button text alone.
        bool statusChanged = false;
        if (holderEditable.activeSelf != editable)
        {
            holderEditable.SetActive(editable);
            statusChanged = true;
        }
        if (holderLocked.activeSelf != !editable)
        {
            holderLocked.SetActive(!editable);
            statusChanged = true;
        }

        // The three repair holders split the non-editable case. Start shows when repaired is false
        // and no combat is coming; locked shows when combat is coming; progress shows whenever
        // repaired is true, regardless of combatIncoming.
        bool needsActionAndNotOnGoing = !editable && !repaired && !combatIncoming;
        if (holderRepairStart.activeSelf != needsActionAndNotOnGoing)
        {
            holderRepairStart.SetActive(needsActionAndNotOnGoing);
            statusChanged = true;
        }

        bool needsActionButOnGoing = !editable && !repaired && combatIncoming;
        if (holderRepairLocked.activeSelf != needsActionButOnGoing)
        {
            holderRepairLocked.SetActive(needsActionButOnGoing);
            statusChanged = true;
        }

        bool needsActionAndOnGoing = !editable && repaired;
        if (holderRepairProgress.activeSelf != needsActionAndOnGoing)
        {
            holderRepairProgress.SetActive(needsActionAndOnGoing);
            statusChanged = true;
        }

        if (statusChanged)
        {
            if (editable)
            {
                buttonEntry.tooltipHeader = "Customization";
                buttonEntry.tooltipContent = "Enter unit customization screen. From there you'll be able to change unit parts, subsystems and livery.";
            }
            else
            {
                if (repaired)
                {
                    buttonEntry.tooltipHeader = "Cancel repairs";
                    buttonEntry.tooltipContent = "Cancel repairs on this unit. Warning: incomplete repairs have no effect, so it's best not to interrupt them unless a unit is immediately required.";
                }
                else
                {
                    if (combatIncoming)
                    {
                        buttonEntry.tooltipHeader = "Can't repair";
                        buttonEntry.tooltipContent = "Repairs take time and can not be initiated when combat is imminent.";
                    }
                    else
                    {
                        buttonEntry.tooltipHeader = "Start repairs";
                        buttonEntry.tooltipContent = "Initiate repairs for this unit. This takes time, so it's worth making sure the unit won't be required in during the indicated time.";
                    }
                }
            }
        }

        // Example: with the 10-hour fallback and repairProgress 0.25, the remaining time is 7.5
        // hours, shown as "07:30". The progress label reads "25%" and the bar fills a quarter.
        if (repaired)
        {
            var action = DataMultiLinker<DataContainerOverworldAction>.GetEntry("unit_repair");
            // Falls back to 10 when the action entry or its time block is missing.
            float durationTotal = action != null && action.time != null ? action.time.duration : 10f;
            string durationRemaining = OverworldTimeUtility.GetReadableTime(durationTotal - (durationTotal * repairProgress));
            labelRepairEstimate.text = durationRemaining;
            labelRepairProgress.text = $"{Mathf.RoundToInt(repairProgress * 100)}%";
            // The 0.02 floor keeps a sliver of the bar visible at zero progress, and values above
            // 1 are capped.
            spriteRepairBar.fillAmount = Mathf.Clamp(repairProgress, 0.02f, 1f);
        }
    }

    #endregion
}
