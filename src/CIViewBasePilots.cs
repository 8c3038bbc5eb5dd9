/*
 * Lists the player base's pilots in a scroll view, keeping one row helper per pilot internal name
 * in a dictionary. Entering the page sets fog, header, nav and audio state, clears the pinned
 * pilot and runs a partial redraw. A partial redraw updates existing rows in place when the pilot
 * count matches and every cached row is still valid; otherwise it rebuilds the list. Selecting or
 * long-pressing a row pins that pilot and shows it in the info panel, and long-pressing also opens
 * the editor. Hovering previews a pilot as non-editable, and hover end restores the pinned pilot
 * or closes the panel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using PhantomBrigade;
using PhantomBrigade.Data;
using Sirenix.OdinInspector;
using Unity.Collections;

public class CIViewBasePilots : CIViewBasePage, IViewDeveloperMode
{
    /// <summary>
    /// Set in Awake; CIViewBasePilotInfo and others use it as the single page instance.
    /// </summary>
    public static CIViewBasePilots ins;

    public CIScrollView scrollView;

    public GameObject holderMissingPilots;
    public CIButton buttonCreatePilot;

    public GameObject holderDeveloperMode;

    /// <summary>
    /// Internal name of the last selected or edited pilot. It is cleared on entry, restored on
    /// hover end and reselected after a full rebuild when still listed.
    /// </summary>
    public string pinnedPilotNameInternal;

    /// <summary>
    /// Maps pilot internal name to its row helper, and is rebuilt only by RedrawPilotList. Its
    /// count is compared with the live pilot count to decide whether a partial redraw is enough.
    /// </summary>
    private Dictionary<string, CIHelperSquadPilot> elements = new Dictionary<string, CIHelperSquadPilot>();

    #region IViewDeveloperMode

    /// <summary>
    /// The holder may be unassigned, so it is checked before toggling.
    /// </summary>
    public void RefreshDeveloperMode(bool active)
    {
        if (holderDeveloperMode != null)
        {
            holderDeveloperMode.SetActive(active);
        }
    }

    #endregion

    #region Actions

    private static bool IsSafe()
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
        buttonCreatePilot.callbackOnClick = new UICallback(OnCreatePilot);
    }

    /// <summary>
    /// Switching to this page exits the other base views and disables its own nav button until
    /// TryExit restores it.
    /// </summary>
    public override void TryEntry()
    {
        if (entered)
            return;
        base.TryEntry();

        PostprocessingHelper.SetFogTarget(0.66f);
        CIViewOverworldNav.ins.TryExitBaseViews(this);

        CIViewOverworldNav.ins.buttonBasePilots.available = false;
        CIViewOverworldRoot.ins.RecheckUIVisibility();

        CIViewBaseHeader.ins.OnHeaderChange(headerTextMain, headerColor);
        CIViewBaseHeader.ins.OnBackButtonStatus(false, null);

        Contexts.sharedInstance.game.ReplaceUITimeScaleTarget(1f);

        CIViewInternalBuildInfo.ins.RefreshPosition();
        CIViewBasePilotInfo.ins.SetVerticalOffset(0);

        AudioUtility.CreateAudioEvent("transition_base_short");
        AudioUtility.CreateAudioEvent("ui_crawler_view_select_pilots");

        // The pin is cleared before redrawing, so no pilot is auto-selected on entry.
        pinnedPilotNameInternal = null;
        RedrawPilotListPartially();

        HQHelperRoot.ins.helperPilots.ResetSelections();
    }

    public override void TryExit(System.Action callbackOnComplete = null)
    {
        if (!entered)
            return;
        base.TryExit(callbackOnComplete);

        CIViewOverworldNav.ins.buttonBasePilots.available = true;

        // Leaving the page also closes the info panel and editor it may have opened.
        CIViewBasePilotInfo.ins.TryExit();
        CIViewBaseEditor.ins.TryExit();
    }

    #endregion
    
    #region Data

    /// <summary>
    /// Counts live, friendly, pilot-tagged base entities. For example, 5 counted with 5 cached rows
    /// redraws rows in place, while 6 counted forces a rebuild.
    /// </summary>
    public void RedrawPilotListPartially()
    {
        var contextPersistent = Contexts.sharedInstance.persistent;

        int playerBaseID = IDUtility.playerBasePersistent.id.id;
        HashSet<PersistentEntity> entitiesFromBase = contextPersistent.GetEntitiesWithEntityLinkPersistentParent(playerBaseID);
        int countPilots = 0;
        foreach (PersistentEntity persistentEntity in entitiesFromBase)
        {
            if (!persistentEntity.isDestroyed && !persistentEntity.isDeceased && (CombatUIUtility.IsUnitFriendly(persistentEntity) && persistentEntity.isPilotTag)) countPilots++;
        }
        bool needFullRedraw = countPilots != elements.Count;
        if (!needFullRedraw)
        {
            foreach (var kvp in elements)
            {
                string pilotNameInternal = kvp.Key;
                PersistentEntity pilot = IDUtility.GetPersistentEntity(pilotNameInternal);
                // One stale cached row stops the loop and forces a rebuild; rows visited before it
                // are already redrawn, which is harmless since the rebuild replaces them.
                if (pilot == null || pilot.isDestroyed || !pilot.isPilotTag || pilot.isDeceased || pilot.isEjected)
                {
                    Debug.LogWarning("Invalid pilot " + pilotNameInternal + " discovered in cached element list, triggering full pilot list redraw");
                    needFullRedraw = true;
                    break;
                }
                kvp.Value.Redraw(pilot);
            }
        }
        if (needFullRedraw)
        {
            RedrawPilotList();
        }
    }

    /// <summary>
    /// Drops every cached row and scroll entry, then recreates rows for enabled, undestroyed,
    /// living, non-ejected pilots under the player base.
    /// </summary>
    public void RedrawPilotList()
    {
        elements.Clear();
        scrollView.ClearEntries();

        Transform holder = scrollView.panel.transform;
        
        var contextPersistent = Contexts.sharedInstance.persistent;

        int playerBaseID = IDUtility.playerBasePersistent.id.id;
        HashSet<PersistentEntity> entitiesFromBase = contextPersistent.GetEntitiesWithEntityLinkPersistentParent(playerBaseID);
        int count = 0;
        bool displayingPinned = false;
        foreach (PersistentEntity persistentEntity in entitiesFromBase)
        {
            if (persistentEntity != null && persistentEntity.isEnabled && !persistentEntity.isDestroyed)
            {
                if (persistentEntity.isPilotTag && !persistentEntity.isDeceased && !persistentEntity.isEjected)
                {
                    AddEntry(persistentEntity, holder);
                    count++;

                    // Remembers whether the pinned pilot survived the rebuild, so it is reselected
                    // only if it still has a row.
                    if (!string.IsNullOrEmpty(pinnedPilotNameInternal) && persistentEntity.nameInternal.s == pinnedPilotNameInternal)
                    {
                        displayingPinned = true;
                    }
                }
            }
        }
        bool pilotsPresent = count > 0;
        // The empty-roster notice shows only when no pilot row was added.
        holderMissingPilots.SetActive(!pilotsPresent);

        scrollView.OnEntryListChanged();
        // Runs after the scroll view has its new entries, so selection redraws the info panel for
        // a listed pilot.
        if (displayingPinned)
            OnPilotSelected(pinnedPilotNameInternal);

        RefreshColliderList();
    }

    /// <summary>
    /// Creates one scroll row for a pilot and registers its helper under the internal name.
    /// </summary>
    private void AddEntry(PersistentEntity pilot, Transform holder)
    {
        string pilotNameInternal = pilot.nameInternal.s;
        // A repeated internal name is skipped with a warning, so the first pilot keeps the row and
        // Dictionary.Add cannot throw.
        if (elements.ContainsKey(pilot.nameInternal.s))
        {
            Debug.LogWarning("Encountered a pilot with already registered internal name: " + IDUtility.ToLog(pilot));
            return;
        }

        CIScrollViewElementSimple entry = UIHelper.CreateUIObject<CIScrollViewElement>(scrollView.entryPrefab, holder) as CIScrollViewElementSimple;
        CIHelperSquadPilot helper = entry.GetComponent<CIHelperSquadPilot>();

        scrollView.entries.Add(entry);
        elements.Add(pilotNameInternal, helper);

        helper.Redraw(pilot);
        entry.gameObject.name = "Pilot_" + pilotNameInternal;

        // Long press is enabled so the long-confirm callback can open the editor; each callback
        // carries the internal name as its argument.
        entry.buttonBody.longPressUsed = true;
        entry.callbackOnSelect = new UICallback(OnPilotSelected, pilot.nameInternal.s);
        entry.callbackOnConfirmLong = new UICallback(OnPilotEdit, pilot.nameInternal.s);
        entry.callbackOnHoverStart = new UICallback(OnPilotHoverStart, pilot.nameInternal.s);
        entry.callbackOnHoverEnd = new UICallback(OnPilotHoverEnd, pilot.nameInternal.s);
    }

    /// <summary>
    /// Runs validation for every pilot-tagged entity under the base, without the destroyed or
    /// deceased filters used for the list.
    /// </summary>
    public void RefreshIssues()
    {
        var contextPersistent = Contexts.sharedInstance.persistent;

        int playerBaseID = IDUtility.playerBasePersistent.id.id;
        HashSet<PersistentEntity> entitiesFromBase = contextPersistent.GetEntitiesWithEntityLinkPersistentParent(playerBaseID);
        foreach (PersistentEntity persistentEntity in entitiesFromBase)
        {
            if (persistentEntity.isPilotTag)
            {
                SquadValidation.RunPilotChecks(persistentEntity);
            }
        }
    }

    private void OnPilotSelected(object arg)
    {
        string pilotNameInternal = arg as string;
        if (arg == null)
            return;

        PersistentEntity pilot = IDUtility.GetPersistentEntity(pilotNameInternal);
        if (pilot == null)
            return;

        pinnedPilotNameInternal = pilot.nameInternal.s;
        // Selected pilots are shown as editable and outside a mech.
        CIViewBasePilotInfo.ins.RedrawForPilot(pilot, true, null, false);
    }

    private void OnPilotEdit(object arg)
    {
        string pilotNameInternal = arg as string;
        if (arg == null)
            return;

        PersistentEntity pilot = IDUtility.GetPersistentEntity(pilotNameInternal);
        if (pilot == null)
            return;

        pinnedPilotNameInternal = pilot.nameInternal.s;
        CIViewBasePilotInfo.ins.RedrawForPilot(pilot, true, null, false);

        // The info panel is redrawn before the editor starts, so it shows the pilot being edited.
        CIViewBaseEditor.ins.OnEditStart(pilot);
    }

    private void OnPilotHoverStart(object arg)
    {
        string pilotNameInternal = arg as string;
        if (arg == null)
            return;

        // A name that no longer resolves passes null, and RedrawForPilot then shows its
        // missing-pilot state.
        PersistentEntity pilot = IDUtility.GetPersistentEntity(pilotNameInternal);
        CIViewBasePilotInfo.ins.RedrawForPilot(pilot, false, null, false);
    }

    private void OnPilotHoverEnd(object arg)
    {
        if (arg == null)
            return;

        // The hovered name is ignored here; the panel returns to the pinned pilot. With nothing
        // pinned, as right after entry, it closes.
        PersistentEntity pilot = IDUtility.GetPersistentEntity(pinnedPilotNameInternal);
        if (pilot != null)
        {
            CIViewBasePilotInfo.ins.RedrawForPilot(pilot, true, null, false);
        }
        else
        {
            CIViewBasePilotInfo.ins.TryExit();
        }
    }

    private void OnCreatePilot()
    {
        // The new pilot is linked to the player base so the base query in RedrawPilotList finds
        // it, and the list is then fully rebuilt.
        string pilotName = UnitUtilities.GetSafePersistentInternalName("pilot");
        var pilotEntity = UnitUtilities.CreatePilotEntity(false, "Phantoms",pilotName);

        PersistentEntity playerBase = IDUtility.playerBasePersistent;
        pilotEntity.ReplaceEntityLinkPersistentParent(playerBase.id.id);

        RedrawPilotList();
        Contexts.sharedInstance.persistent.isPlayerCombatReadinessChecked = true;
    }

    #endregion
}
