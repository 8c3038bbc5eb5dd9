/*
 * Runs the pause-menu page where the player names a save and writes it. Entering the page rebuilds
 * a scroll list. Its first entry holds a text input for a new name, and pooled entries for
 * existing non-autosave saves follow, newest first. Selecting an entry, hovering the confirm
 * button or a timed recheck leads to UpdateSaveAvailability, which walks an ordered chain of
 * game-state checks and sets the confirm button, its label and a warning. Each entry carries its
 * save name as its callback argument. OnSaveButton reads that argument and either writes at once
 * or opens a confirmation dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Entitas;
using UnityEngine;
using UnityEngine.UI;
using Rewired;
using PhantomBrigade;
using PhantomBrigade.Functions;
using PhantomBrigade.Data;
using PhantomBrigade.Combat.Systems;
using Content.Code.Utility;

public class CIViewPauseSave : CIViewPausePage
{
    /// <summary>
    /// Singleton assigned in Awake; the new modifier hides the base page's static of the same name.
    /// </summary>
    new public static CIViewPauseSave ins;
    /// <summary>
    /// True only when the singleton has been assigned and the application is in play mode.
    /// </summary>
    private static bool IsSafe () { return ins != null && Application.isPlaying; }

    #region Units
    public CIScrollView scrollView;
    #endregion

    #region Prefabs
    /// <summary>
    /// Instantiated once for the new-save entry that holds the name input; existing saves come from
    /// scrollView.entryPrefab through the pool instead.
    /// </summary>
    public CIScrollViewElement entryPrefabNew;
    public CIScrollViewElement entryPrefabExisting;
    #endregion

    #region Elements
    /// <summary>
    /// Found in the children of the new-save entry the first time the list is built, and null
    /// before that.
    /// </summary>
    private UIInput inputSaveName;
    public CIHelperSaveGameInfo saveInfoHelper;
    #endregion

    #region Properties
    // Input
    private float inputRefreshTime = 1.0f;
    /// <summary>
    /// Same object as saveEntryNew; OnSaveButton compares the selected entry against it by
    /// reference to tell a typed new name from an existing save.
    /// </summary>
    private CIScrollViewElement inputElement = null;

    // Name
    private string saveNameToWrite;
    /// <summary>
    /// Latest text of the name input, mirrored into the first entry's callback argument so that
    /// selecting that entry yields this name.
    /// </summary>
    private string saveNameInput;

    // States
    private bool saveAvailableLast;
    /// <summary>
    /// Measured with unscaled time, so it keeps counting while the game is paused; typing resets it
    /// in OnSaveNameInput.
    /// </summary>
    private float timeSinceLastInput = 0f;
    private string saveNameSelectedLast;
    /// <summary>
    /// Created lazily on the first rebuild and kept afterwards, so the typed name survives later
    /// rebuilds; it is never taken from the pool.
    /// </summary>
    private CIScrollViewElementSimple saveEntryNew = null;
    /// <summary>
    /// Name last passed to UpdateSaveAvailability; RefreshSaveButton skips the full check while the
    /// selection still equals it, and setting it to null forces a recheck.
    /// </summary>
    private string saveNameCheckedLast;

    // Prefab instance tracking
    private Dictionary<string, CIScrollViewElement> saveInstances = new Dictionary<string, CIScrollViewElement>();

    // Refresh pools
    private List<CIScrollViewElement> savePool = new List<CIScrollViewElement>();

    #endregion

    #region Unity

    /// <summary>
    /// Hovering the confirm button re-evaluates availability, so a state change since selection is
    /// caught before the player clicks.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        ins = this;
        saveInfoHelper.buttonConfirm.callbackOnClick = new UICallback(OnSaveButton);
        saveInfoHelper.buttonConfirm.callbackOnHoverStart = new UICallback(RefreshSaveButton);
    }

    protected override void UpdateActive()
    {
        base.UpdateActive();

        var inst = CIViewDialogConfirmation.ins;
        // While the confirmation dialog is open, Confirm input belongs to the dialog and must not
        // start another save, and the periodic recheck must not re-enable the button.
        if (inst.IsEntered()) return;
        UpdateInputTimer();

        // The Confirm action is consumed only while the button is available, so a blocked save
        // leaves that input unconsumed.
        if (saveInfoHelper.buttonConfirm.available)
        {
            if (InputHelper.CheckAndConsumeAction(InputAction.Confirm))
            {
                OnSaveButton();
            }
        }
    }
    #endregion

    /// <summary>
    /// Once inputRefreshTime (one second) passes without typing, the cached name is cleared so the
    /// full check reruns even for an unchanged name, picking up state changes such as combat
    /// execution ending. Keystrokes every half second keep postponing it.
    /// </summary>
    private void UpdateInputTimer()
    {
        timeSinceLastInput += Time.unscaledDeltaTime;
        if (timeSinceLastInput < inputRefreshTime) return;

        timeSinceLastInput = 0f;
        saveNameCheckedLast = null;
        RefreshSaveButton();
    }

    /// <summary>
    /// Opens only under an entered pause root and only once; the root's save button is disabled
    /// while this page is shown and re-enabled in TryExit.
    /// </summary>
    public override void TryEntry()
    {
        if (!CIViewPauseRoot.ins.IsEntered()) return;
        if (entered) return;

        base.TryEntry();
        var inst = CIViewPauseRoot.ins;
        inst.TryExitSubordinates(this);
        inst.buttonSave.available = false;
        inst.labelHeader.text = DataManagerText.GetText("ui_pause", "root_button_save");
        CIViewPauseFooter.ins.TryExit();
        RefreshSaveList();
    }

    public override void TryExit(Action callbackOnComplete = null)
    {
        if (!entered) return;
        base.TryExit(callbackOnComplete);
        var inst = CIViewPauseRoot.ins;
        inst.buttonSave.available = true;
    }

    private void RefreshSaveList()
    {
        // The entries list is rebuilt from scratch with the new-save entry always at index 0,
        // which OnSaveNameInput relies on when it writes to entries[0].
        scrollView.ClearEntries(false);
        saveInstances.Clear();

        Transform parent = scrollView.panel.transform;

        // Listeners are wired only here on first creation, so repeated rebuilds do not stack
        // handlers.
        if (saveEntryNew == null)
        {
            var entry = UIHelper.CreateUIObject(entryPrefabNew, parent);
            entry.gameObject.name = "SaveNew";
            entry.callbackOnSelect = new UICallback(OnSaveNewSelected);

            saveEntryNew = entry as CIScrollViewElementSimple;
            inputElement = saveEntryNew;
            inputSaveName = saveEntryNew.GetComponentInChildren<UIInput>();
            // The suggested name is applied only at creation; later rebuilds keep whatever the
            // player typed.
            inputSaveName.value = SaveNameSuggestion();
            // Replacing the list leaves OnSaveNameInput as the only change listener.
            inputSaveName.onChange = new List<EventDelegate>();
            inputSaveName.onChange.Add(new EventDelegate(OnSaveNameInput));
            inputSaveName.onReturnKey = UIInput.OnReturnKey.Submit;
            // Pressing Return in the field goes through the same OnSaveButton path as clicking
            // confirm.
            inputSaveName.onSubmit = new List<EventDelegate>() { new EventDelegate(OnSaveButton) };
            UIEventListener.Get(inputSaveName.gameObject).onClick += OnInputClick;
        }

        if (saveEntryNew != null)
        {
            scrollView.entries.Add(saveEntryNew);
            // Re-syncs the first entry's argument with the current input text after the entry is
            // re-added.
            OnSaveNameInput();
        }
        
        var saveRoster = DataManagerSave.GetSaveHeaders(true);

        var headerList = new List<KeyValuePair<string, DataContainerSavedMetadata>>();
        foreach (var kvp in saveRoster)
        {
            headerList.Add(kvp);
        }

        // Passes the count of all headers, autosaves included, which is the same count
        // UpdateSaveAvailability compares against the save limit.
        saveInfoHelper.RefreshSaveLimit(saveRoster.Count);
        // Compares y to x, giving descending order: saves with times 10 and 20 are listed as 20,
        // then 10, so the newest comes first.
        headerList.Sort((KeyValuePair<string, DataContainerSavedMetadata> x, KeyValuePair<string, DataContainerSavedMetadata> y) => { return y.Value.timeInSystem.CompareTo(x.Value.timeInSystem); });

        // Pooled instances are reused in order; the counter tracks how many this pass handed out.
        UIHelper.PrepareForPoolIteration(ref savePool, out int poolSize, out int poolRefreshOffset, out int poolInstanceCounter);
        var prefab = scrollView.entryPrefab;

        foreach (var kvp in headerList)
        {
            string saveKey = kvp.Key;
            var saveHeader = kvp.Value;

            // List only manual and quicksaves, skip autosaves
            if (string.IsNullOrEmpty(saveHeader.autosaveTextKey))
            {
                var saveEntry = UIHelper.GetInstanceFromPool(savePool, prefab, parent, poolSize, ref poolRefreshOffset, ref poolInstanceCounter);

                saveEntry.gameObject.name = saveKey;
                scrollView.entries.Add(saveEntry);

                // The save key becomes the entry's argument, which OnSaveButton and
                // RefreshSaveButton read back as the name to save under.
                saveEntry.callbackOnSelect = new UICallback(OnSaveSelected, saveKey);
                CIUtilitySaveGameInfo.SetupScrollEntry(saveEntry as CIScrollViewElementSimple, saveKey, saveHeader);
                saveInstances[saveKey] = saveEntry;
            }
        }

        // Pool instances beyond the number used this pass are hidden rather than destroyed.
        UIHelper.HideUnusedPoolInstances(savePool, poolInstanceCounter);

        scrollView.OnEntryListChanged(false, true, true);
        RefreshColliderList();
    }

    /// <summary>
    /// Fires on every input change; resetting the timer delays the periodic recheck until a full
    /// second after the last keystroke.
    /// </summary>
    private void OnSaveNameInput()
    {
        saveNameInput = inputSaveName.value;
        scrollView.entries[0].callbackOnSelect.argumentObject = saveNameInput;
        timeSinceLastInput = 0f;
    }

    private void OnInputClick(GameObject go)
    {
        scrollView.MoveToEntry(inputElement);
    }

    /// <summary>
    /// Fills the info panel for an existing save and runs the availability check for its key; an
    /// empty key is ignored.
    /// </summary>
    private void OnSaveSelected(object arg)
    {
        string _key = arg as string;
        if (string.IsNullOrEmpty(_key)) return;
        saveInfoHelper.Setup(_key, BuildInfoHelper.IsBuildExperimental());
        UpdateSaveAvailability(_key);
    }

    /// <summary>
    /// Builds a preview for a save that does not exist yet: a state label, combined in-game and
    /// real time, the province of the player base, and placeholder lines.
    /// </summary>
    private void OnSaveNewSelected()
    {
        string gameState = Contexts.sharedInstance.game.gameControllerStateCurrent.s;

        string saveState = Txt.Get("ui_pause", "save_state_unknown");
        if (gameState == "basecrawler")
        {
            saveState = Txt.Get("ui_pause", "save_state_mobile_base");
        }
        else if (gameState == "overworld")
        {
            saveState = Txt.Get("ui_pause", "save_state_overworld");
        }
        else if (gameState == "combat")
        {
            saveState = Txt.Get("ui_pause", "save_state_combat");
        }

        // Falls back to zero simulation time when the overworld context has none.
        float timeSim = Contexts.sharedInstance.overworld.hasSimulationTime ? Contexts.sharedInstance.overworld.simulationTime.f : 0f;
        var timeCurrent = DateTime.Now;

        // Zero-padded day.month.year / hour:minute:second, so day 5 of month 3 at 9:07:03 renders
        // as "05.03.<year> / 09:07:03".
        string timeCurrentSimple = string.Format("{0:00}.{1:00}.{2} / {3:00}:{4:00}:{5:00}", timeCurrent.Day, timeCurrent.Month, timeCurrent.Year, timeCurrent.Hour, timeCurrent.Minute, timeCurrent.Second);        
        string timeInGame = OverworldTimeUtility.GetReadableTime(timeSim, false);
        string timeMixed = $"[aa]{timeInGame} / [ff]{timeCurrentSimple}";

        var provinceDefBase = DataMultiLinker<DataContainerOverworldProvinceBlueprint>.GetEntry(DataHelperProvince.GetProvinceKeyAtEntity(IDUtility.playerBaseOverworld), true);
        // Shows "Unknown" when no province blueprint is found for the base's current province.
        string locationMobile = provinceDefBase != null ? provinceDefBase.textName : "Unknown";

        saveInfoHelper.Setup(null, saveNameInput, timeMixed, saveState, locationMobile, "-\n-\n-");
        UpdateSaveAvailability(saveNameInput);
    }

    /// <summary>
    /// Checks run in a fixed order, and the first failing one disables the button, stores false in
    /// saveAvailableLast and shows its warning. An empty name is therefore reported before the
    /// limit, and the limit before game-state problems.
    /// </summary>
    public void UpdateSaveAvailability(string saveNameChecked)
    {
        saveNameCheckedLast = saveNameChecked;

        if (string.IsNullOrEmpty(saveNameChecked))
        {
            saveAvailableLast = false;
            saveInfoHelper.buttonConfirm.available = false;
            saveInfoHelper.SetWarningActive(true, 2, DataManagerText.GetText("ui_pause", "save_warning_empty"));
            return;
        }

        bool inCombat = IDUtility.IsGameState("combat");
        bool inBaseCrawler = IDUtility.IsGameState("basecrawler");
        bool inOverworld = IDUtility.IsGameState("overworld");

        var combat = Contexts.sharedInstance.combat;
        var overworld = Contexts.sharedInstance.overworld;
        var playerEntityOverworld = IDUtility.playerBaseOverworld;

        // Matches case-insensitively, so typing a different-case version of an existing name
        // counts as overwriting and switches the button label.
        bool overwriting = !string.IsNullOrEmpty(saveNameChecked) && InsensitiveSaveHeaderContainsKey(saveNameChecked);
        saveInfoHelper.labelConfirm.text = DataManagerText.GetText("ui_pause", overwriting ? "save_button_create_overwrite" : "save_button_create_new");

        bool devMode = DataShortcuts.debug.developerMode;
        int saveCount = DataManagerSave.GetSaveHeaders(true).Count;

        // An overwrite adds no header, so it bypasses the limit, as does developer mode. With a
        // limit of 50 and 50 saves, a new name is blocked but an existing one is allowed.
        if (!devMode && !overwriting && saveCount >= DataShortcuts.sim.saveMaximumLimit)
        {
            saveAvailableLast = false;
            saveInfoHelper.buttonConfirm.available = false;
            saveInfoHelper.SetWarningActive(true, 2, DataManagerText.GetText("ui_pause", "save_warning_limit"));
            return;
        }

        if (inCombat && !DataShortcuts.debug.allowCombatSaves)
        {
            saveAvailableLast = false;
            saveInfoHelper.buttonConfirm.available = false;
            saveInfoHelper.SetWarningActive(true, 2, DataManagerText.GetText("ui_pause", "save_warning_combat"));
            return;
        }

        // Any controller state other than combat, base or overworld blocks saving.
        if (!inCombat && !inBaseCrawler && !inOverworld)
        {
            saveAvailableLast = false;
            saveInfoHelper.buttonConfirm.available = false;
            saveInfoHelper.SetWarningActive(true, 2, DataManagerText.GetText("ui_pause", "save_warning_state"));
            return;
        }

        // This null check also protects the isCloaked access further down.
        if (playerEntityOverworld == null)
        {
            saveAvailableLast = false;
            saveInfoHelper.buttonConfirm.available = false;
            saveInfoHelper.SetWarningActive(true, 2, DataManagerText.GetText("ui_pause", "save_warning_base"));
            return;
        }

        if (inCombat && combat.Simulating)
        {
            saveAvailableLast = false;
            saveInfoHelper.buttonConfirm.available = false;
            saveInfoHelper.SetWarningActive(true, 1, DataManagerText.GetText("ui_pause", "save_warning_combat_execution"));
            return;
        }

        var persistent = Contexts.sharedInstance.persistent;
        if (persistent.hasCombatResolved)
        {
            saveAvailableLast = false;
            saveInfoHelper.buttonConfirm.available = false;
            saveInfoHelper.SetWarningActive(true, 1, DataManagerText.GetText("ui_pause", "save_warning_combat_debriefing"));
            return;
        }

        var game = Contexts.sharedInstance.game;
        if (game.isCutsceneInProgress || combat.isScenarioIntroInProgress)
        {
            saveAvailableLast = false;
            saveInfoHelper.buttonConfirm.available = false;
            saveInfoHelper.SetWarningActive(true, 1, DataManagerText.GetText("ui_pause", "save_warning_cutscene"));
            return;
        }

        if (overworld.isInteractionEventLock)
        {
            saveAvailableLast = false;
            saveInfoHelper.buttonConfirm.available = false;
            saveInfoHelper.SetWarningActive(true, 1, DataManagerText.GetText("ui_pause", "save_warning_overworld_lock"));
            return;
        }

        var salvageView = CIViewDebriefingSalvage.ins;
        if (salvageView.IsEntered())
        {
            saveAvailableLast = false;
            saveInfoHelper.buttonConfirm.available = false;
            saveInfoHelper.SetWarningActive(true, 1, DataManagerText.GetText("ui_pause", "save_warning_overworld_salvage"));
            return;
        }

        if (overworld.hasSimulationLockCountdown || playerEntityOverworld.isCloaked)
        {
            saveAvailableLast = false;
            saveInfoHelper.buttonConfirm.available = false;
            saveInfoHelper.SetWarningActive(true, 1, DataManagerText.GetText("ui_pause", "save_warning_overworld_retreat"));
            return;
        }

        if (DataPathHelper.IsReservedFilename(saveNameChecked))
        {
            saveAvailableLast = false;
            saveInfoHelper.buttonConfirm.available = false;
            saveInfoHelper.SetWarningActive(true, 1, DataManagerText.GetText("ui_pause", "save_warning_restricted"));
            return;
        }

        // An overwrite is allowed but keeps a warning visible.
        if (overwriting)
        {
            saveAvailableLast = true;
            saveInfoHelper.buttonConfirm.available = true;
            saveInfoHelper.SetWarningActive(true, 0, DataManagerText.GetText("ui_pause", "save_warning_overwrite"));
            return;
        }

        // A fresh name records the button as available. After saving or after the confirmation
        // dialog closes, ConfirmSaving and CancelSaving restore the button from this flag.
        saveAvailableLast = true;
        saveInfoHelper.buttonConfirm.available = true;
        saveInfoHelper.SetWarningActive(false, 0, null);
    }

    public bool InsensitiveSaveHeaderContainsKey(string saveNameChecked)
    {
        var comparisonType = System.StringComparison.OrdinalIgnoreCase;
        // When nothing matches, FirstOrDefault returns a default pair whose key is null, which is
        // what the return test detects.
        var foundPair = DataManagerSave.GetSaveHeaders(true).FirstOrDefault(x => { return string.Equals(x.Key, saveNameChecked, comparisonType); });
        return foundPair.Key != null;
    }

    public void OnSaveButton()
    {
        // Clearing the cached name forces a full recheck, so a stale enabled button cannot start a
        // save.
        saveNameCheckedLast = null;
        RefreshSaveButton();
        if (!saveInfoHelper.buttonConfirm.available) return;

        // Block input from the button itself since the prefab instances will be disabled/enabled
        InputHelper.BlockFrame();

        var entrySelected = scrollView.entryCurrent;
        if (entrySelected == null) return;

        string saveNameSelected = entrySelected.callbackOnSelect.argumentObject as string;
        if (string.IsNullOrEmpty(saveNameSelected)) return;

        // A typed name that matches an existing save case-insensitively falls through to the
        // overwrite dialog even though the input entry is selected.
        bool newSaveSelected = entrySelected == inputElement;
        bool foundExistingSave = InsensitiveSaveHeaderContainsKey(saveNameSelected);
        // Captured now so the dialog callback writes this name even if the selection changes while
        // the dialog is open.
        saveNameToWrite = saveNameSelected;

        if (newSaveSelected && !foundExistingSave)
        {
            ConfirmSaving();
        }
        else
        {
            // Disabled while the dialog is open; ConfirmSaving and CancelSaving restore it from
            // saveAvailableLast.
            saveInfoHelper.buttonConfirm.available = false;

            string text = DataManagerText.GetText("ui_pause", "save_dialog_overwrite_text");
            text += $"\n— [b]{saveNameSelected}[/b]";

            CIViewDialogConfirmation.ins.Open(DataManagerText.GetText("ui_pause", "save_dialog_overwrite_header"), text, ConfirmSaving, CancelSaving, null, null, 0.55f, true, true);
        }
    }

    // This can get triggered by a lot of hover events too
    public void RefreshSaveButton()
    {
        var entrySelected = scrollView.entryCurrent;
        if (entrySelected == null) return;

        string saveNameSelected = entrySelected.callbackOnSelect.argumentObject as string;
        if (string.IsNullOrEmpty(saveNameSelected)) return;

        // Ordinal comparison, so changing only the case of the name still triggers a new check.
        if (!string.Equals(saveNameSelected, saveNameCheckedLast))
        {
            UpdateSaveAvailability(saveNameSelected);
        }
    }

    /// <summary>
    /// Restores the button, writes the save, then rebuilds the list so the new save appears and the
    /// first entry's argument is re-synced.
    /// </summary>
    public void ConfirmSaving()
    {
        saveInfoHelper.buttonConfirm.available = saveAvailableLast;
        DataManagerSave.DoSave(saveNameToWrite, DataManagerSave.SaveLocation.Normal, null, -1);

        RefreshSaveList();
    }

    private void CancelSaving()
    {
        saveInfoHelper.buttonConfirm.available = saveAvailableLast;
    }

    /// <summary>
    /// Builds "Day N, time - focus (detail)". The day is the simulation time divided by 24,
    /// floored, plus one, so a time of 50 gives Day 3.
    /// </summary>
    private string SaveNameSuggestion()
    {
        float timeSim = Contexts.sharedInstance.overworld.simulationTime.f;

        int day = Mathf.FloorToInt(timeSim / 24f) + 1;
        string time = OverworldTimeUtility.GetReadableTime(timeSim, true);
        // Replaces every colon in the readable time with a hyphen.
        time = time.Replace(":", "-");

        string gameState = Contexts.sharedInstance.game.gameControllerStateCurrent.s;

        string activityFocus = "";
        string locationType = "";

        if (gameState == "basecrawler")
        {
            activityFocus = "Base";
            // Base sub-views are tested in order and the first entered one wins; the briefing view
            // also replaces the focus with the scenario name.
            if (CIViewBasePilots.ins.IsEntered()) locationType = "Pilots";
            else if (CIViewBaseUnits.ins.IsEntered() || CIViewBaseCustomizationRoot.ins.IsEntered()) locationType = "Units";
            else if (CIViewBaseInventory.ins.IsEntered()) locationType = "Inventory";
            else if (CIViewBaseWorkshopV2.ins.IsEntered()) locationType = "Workshop";
            else if (CIViewBaseParts.ins.IsEntered()) locationType = "Upgrades";
            else if (CIViewBaseBriefingV2.ins.IsEntered())
            {
                activityFocus = "Briefing";
                var persistent = Contexts.sharedInstance.persistent;
                locationType = ScenarioUtility.GetScenarioName(persistent.hasCombatScenarioKey ? DataMultiLinker<DataContainerScenario>.GetEntry(persistent.combatScenarioKey.s, true) : null);
            }
        }
        else if (gameState == "overworld")
        {
            activityFocus = "Overworld";
            var provincePersistent = IDUtility.GetPersistentEntity(IDUtility.playerBaseOverworld.provinceCurrent.persistentID);
            var provinceOverworld = IDUtility.GetLinkedOverworldEntity(provincePersistent);
            locationType = DataMultiLinker<DataContainerOverworldProvinceBlueprint>.GetEntry(provinceOverworld.dataLinkOverworldProvince.data.key, false).textName;
        }
        else if (gameState == "combat")
        {
            activityFocus = "Combat";
            int turn = Contexts.sharedInstance.combat.currentTurn.i;
            // In combat the detail is the current turn, for example "Turn: 4".
            locationType = $"Turn: {turn}";
        }

        var saveStateSuggestion = $"Day {day}, {time} - {activityFocus} ({locationType})";
        return saveStateSuggestion;
    }
}
