/*
 * Runs the pause-menu load page, which lists player saves, loads or deletes them and holds the
 * entry points for starting new games from internal saves. TryEntry and deletion rebuild the list
 * through RefreshSaveList. That method reads the save headers, orders them newest first and reuses
 * pooled scroll elements. Two frames later it scrolls to the save named in `saveNameToMove`.
 * Selecting an entry records its name and fills the info panel. Load and delete each read the save
 * name back from the current entry's callback argument and ask for confirmation before
 * ConfirmLoading or ConfirmDelete act. Each new-game method sets the tutorial flag and starts
 * loading an internal save, passing a follow-up method such as OnNewGameTutorialFull to the
 * loader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using PhantomBrigade;
using PhantomBrigade.Data;
using PhantomBrigade.Overworld;

public class CIViewPauseLoad : CIViewPausePage
{
	public static CIViewPauseLoad ins;

    private WaitForEndOfFrame wait = new WaitForEndOfFrame();

    public CIScrollView scrollView;
    public CIHelperSaveGameInfo saveInfoHelper;

    /// <summary>
    /// Name of the save to scroll back to: cleared on entry, set on selection, and moved to a
    /// neighbour by ConfirmDelete.
    /// </summary>
    private string saveNameSelectedLast;
    /// <summary>
    /// Copy of `saveNameSelectedLast` taken during RefreshSaveList and read by the delayed scroll
    /// two frames later.
    /// </summary>
    private string saveNameToMove;

    private List<SaveHeaderInfo> saveHeadersFiltered = new List<SaveHeaderInfo>();
    /// <summary>
    /// Maps save name to its list element so MoveToLastEntryDelayed can find the element to scroll
    /// to.
    /// </summary>
    private Dictionary<string, CIScrollViewElement> saveInstances = new Dictionary<string, CIScrollViewElement>();
    /// <summary>
    /// Elements kept between refreshes and reused instead of recreated each time the list is
    /// rebuilt.
    /// </summary>
    private List<CIScrollViewElement> savePool = new List<CIScrollViewElement>();

    /// <summary>
    /// A class, so the `as` casts in the delete and load handlers can test the callback argument
    /// against null.
    /// </summary>
    private class SaveCallbackInfo
    {
        public string saveName;
        public bool experimentalMode;

        public SaveCallbackInfo(string _saveName, bool _experimentalMode)
        {
            saveName = _saveName;
            experimentalMode = _experimentalMode;
        }
    }

    /// <summary>
    /// One list row's data; RefreshSaveList builds every instance with `experimental` set to false.
    /// </summary>
    private struct SaveHeaderInfo
    {
        public string saveName;
        public DataContainerSavedMetadata metadata;
        public bool experimental;

        public SaveHeaderInfo(string _saveName, DataContainerSavedMetadata _metadata, bool _experimental)
        {
            saveName = _saveName;
            metadata = _metadata;
            experimental = _experimental;
        }
    }

    private static bool IsSafe()
    {
        if (ins == null || !Application.isPlaying)
            return false;
        return true;
    }
	
	protected override void Awake()
	{
		base.Awake();
		
		ins = this;
        // Confirm loads the selected save and the secondary button deletes it; both act on the
        // scroll view's current entry.
        saveInfoHelper.buttonConfirm.callbackOnClick = new UICallback(OnLoadButton);
        saveInfoHelper.buttonSecondary.callbackOnClick = new UICallback(OnDeleteButton);
    }

    public override void TryEntry()
    {

        if (!CIViewPauseRoot.ins.IsEntered())
            return;
        if (entered)
            return;

        base.TryEntry();
        // Cleared so the rebuilt list scrolls to its first entry rather than a save picked during
        // an earlier visit.
        saveNameSelectedLast = null;

        CIViewPauseRoot.ins.TryExitSubordinates(this);

        // The root Load button stays unavailable while this page is open; TryExit makes it
        // available again.
        CIViewPauseRoot.ins.buttonLoad.available = false;
        CIViewPauseRoot.ins.labelHeader.text = DataManagerText.GetText("ui_pause", "root_button_load", false);

        // Unlike the info page, this page hides the footer.
        CIViewPauseFooter.ins.TryExit();

        RefreshSaveList();

        var labelConfirm = saveInfoHelper.buttonConfirm.TryGetLabel(0);
        if (labelConfirm != null)
        {
            labelConfirm.text = DataManagerText.GetText("ui_pause", "save_button_load", false);
        }
    }

    public override void TryExit(Action callbackOnComplete = null)
    {
        if (!entered)
            return;

        base.TryExit(callbackOnComplete);

        CIViewPauseRoot.ins.buttonLoad.available = true;
    }

    protected override void UpdateActive()
    {
        base.UpdateActive();

        // Keys are not handled while a confirmation dialog is open, so Delete or Confirm pressed
        // then do not open a second dialog from here.
        if (CIViewDialogConfirmation.ins.IsEntered())
            return;

        // Delete key works only when the delete button is available and a save has been selected
        // this visit.
        if (saveInfoHelper.buttonSecondary.available && Input.GetKeyDown(KeyCode.Delete))
        {
            if (!string.IsNullOrEmpty(saveNameSelectedLast))
                OnDeleteButton();
        }

        if (saveInfoHelper.buttonConfirm.available && InputHelper.CheckAndConsumeAction(InputAction.Confirm))
        {
            OnLoadButton();
        }
    }

    private void RefreshSaveList()
    {
        //Clear up list and prepare it for repopulation
        scrollView.ClearEntries(false);
        saveInstances.Clear();

        //New user interface elements will use panel of scroll view as their parent
        Transform panelTransform = scrollView.panel.transform;

        //Cache all currently visible elements
        int poolCurrent;
        int poolCount;
        int poolUsed;
        UIHelper.PrepareForPoolIteration(ref savePool, out poolCurrent, out poolCount, out poolUsed);

        //Filter saves
        var saves = DataManagerSave.GetSaveHeaders(true);
        saveHeadersFiltered.Clear();
        foreach (var kvp in saves)
        {
            saveHeadersFiltered.Add(new SaveHeaderInfo(kvp.Key, kvp.Value, false));
        }

        //Update limit text
        saveInfoHelper.RefreshSaveLimit(saves.Count);

        //We want to move to last used save file list entry, so we sort based on file time (just to be safe)
        //It's possible the cached file time value is different from the on in the file
        saveHeadersFiltered.Sort((x, y) => y.metadata.timeInSystem.CompareTo(x.metadata.timeInSystem));

        //Go through filtered entries and populate list
        CIScrollViewElement templateEntry = scrollView.entryPrefab;
        foreach (SaveHeaderInfo entry in saveHeadersFiltered)
        {
            //Reuse or create element
            var newEntry = UIHelper.GetInstanceFromPool(savePool, templateEntry, panelTransform, poolCurrent, ref poolCount, ref poolUsed);
            newEntry.gameObject.name = entry.saveName;
            scrollView.entries.Add(newEntry);

            // The save name rides on the select callback; the load and delete handlers later read
            // it back from `scrollView.entryCurrent`.
            newEntry.callbackOnSelect = new UICallback(OnSaveSelected, new SaveCallbackInfo(entry.saveName, entry.experimental));

            CIUtilitySaveGameInfo.SetupScrollEntry(newEntry as CIScrollViewElementSimple, entry.saveName, entry.metadata);

            // Indexer assignment, so a repeated name replaces the earlier element instead of
            // throwing.
            saveInstances[entry.saveName] = newEntry;
        }

        saveNameToMove = saveNameSelectedLast;
        // Pooled elements left over from a longer previous list are hidden, not destroyed.
        UIHelper.HideUnusedPoolInstances(savePool, poolUsed);
        scrollView.OnEntryListChanged(false, true, false);
        RefreshColliderList();

        //Reset current entry and if nothing is present after list refresh, reset save game info widget
        //Whenever list changes, current entry might be invalid and should be cleared
        if (saveHeadersFiltered.Count == 0)
        {
            // No saves: placeholder info, loading disabled and the empty-folder warning shown.
            saveInfoHelper.Setup(null, "—", "", "—", "", "—\n—\n—");
            saveInfoHelper.buttonConfirm.available = false;
            saveInfoHelper.SetWarningActive(true, 0, DataManagerText.GetText("ui_pause", "save_warning_empty_folder", false));

            // Delete button is hidden when there is nothing to delete.
            saveInfoHelper.buttonSecondary.gameObject.SetActive(false);
        }
        else
        {
            saveInfoHelper.buttonSecondary.gameObject.SetActive(true);

            //We need to wait for at least two frames before moving list to entry or the scroll view will shake weirdly
            Co.DelayFrames(2, MoveToLastEntryDelayed);
        }
    }

    /// <summary>
    /// Scrolls to the remembered save if it still exists; otherwise, or with no name, it scrolls to
    /// the first entry, which also covers a save that was just deleted.
    /// </summary>
    private void MoveToLastEntryDelayed()
    {
        if (!string.IsNullOrEmpty(saveNameToMove))
        {
            if (saveInstances.ContainsKey(saveNameToMove))
            {
                CIScrollViewElement entryLast = saveInstances[saveNameToMove];
                scrollView.MoveToEntry(entryLast);
            }
            else
            {
                //If entry was last one in the list and is missing now, move to first one in the list
                scrollView.MoveToEntry(0);
            }
        }
        else
        {
            scrollView.MoveToEntry(0);
        }
    }

    private void OnSaveSelected(object arg)
    {
        // Ignores any argument that is not SaveCallbackInfo.
        if (!(arg is SaveCallbackInfo callbackInfo))
            return;

        saveNameSelectedLast = callbackInfo.saveName;
        saveInfoHelper.Setup(callbackInfo.saveName, callbackInfo.experimentalMode);
        UpdateLoadAvailability();
    }

    /// <summary>
    /// Enables loading and clears the warning once a save is selected.
    /// </summary>
    public void UpdateLoadAvailability()
    {
        saveInfoHelper.buttonConfirm.available = true;
        saveInfoHelper.SetWarningActive(false);
    }

    /// <summary>
    /// Confirm is disabled while the delete dialog is open; ConfirmDelete or CancelDelete makes it
    /// available again.
    /// </summary>
    public void OnDeleteButton()
    {
        var entry = scrollView.entryCurrent;
        if (entry == null)
            return;

        var callbackInfo = entry.callbackOnSelect.argumentObject as SaveCallbackInfo;
        if (callbackInfo == null || string.IsNullOrEmpty(callbackInfo.saveName))
            return;

        saveInfoHelper.buttonConfirm.available = false;
        CIViewDialogConfirmation.ins.Open(DataManagerText.GetText("ui_pause", "save_dialog_delete_header", false), DataManagerText.GetText("ui_pause", "save_dialog_delete_text", false), ConfirmDelete, CancelDelete);
    }

    public void ConfirmDelete()
    {
        // The current entry is read again here instead of being kept from OnDeleteButton.
        var entry = scrollView.entryCurrent;
        if (entry == null)
            return;

        var callbackInfo = entry.callbackOnSelect.argumentObject as SaveCallbackInfo;
        if (callbackInfo == null || string.IsNullOrEmpty(callbackInfo.saveName))
            return;

        DataManagerSave.DeleteSaveData(callbackInfo.saveName, DataManagerSave.SaveLocation.Normal);

        //Whenever list changes, current entry might be invalid and should be cleared
        //Select entry that comes after the one that's being deleted (or the last one in the list)
        if (saveHeadersFiltered != null && saveHeadersFiltered.Count > 1)
        {
            for (int i = 0, iLimit = saveHeadersFiltered.Count; i < iLimit; i++)
            {
                if (saveHeadersFiltered[i].saveName.Equals(callbackInfo.saveName))
                {
                    if (i >= iLimit - 1)
                    {
                        if (i > 0)
                        {
                            var saveNextToSelect = saveHeadersFiltered[i - 1];
                            saveNameSelectedLast = saveNextToSelect.saveName;
                        }
                        else
                        {
                            break;
                        }
                    }
                    else
                    {
                        var saveNextToSelect = saveHeadersFiltered[i + 1];
                        saveNameSelectedLast = saveNextToSelect.saveName;
                    }

                    break;
                }
            }
        }

        // Rebuilds the list without the deleted save and scrolls to the neighbour chosen above.
        RefreshSaveList();
        saveInfoHelper.buttonConfirm.available = true;
    }

    private void CancelDelete()
    {
        saveInfoHelper.buttonConfirm.available = true;
    }

    public void OnLoadButton()
    {
        var entry = scrollView.entryCurrent;
        if (entry == null)
            return;

        var callbackInfo = entry.callbackOnSelect.argumentObject as SaveCallbackInfo;
        if (callbackInfo == null)
            return;

        // In demo mode an incompatible save only gets an information dialog; no load callbacks are
        // attached and Confirm stays available.
        if (SettingUtility.demoMode && !DataManagerSave.IsLoadingAllowedInDemo(callbackInfo.saveName, DataManagerSave.SaveLocation.Normal))
        {
            CIViewDialogConfirmation.ins.Open(Txt.Get("ui_pause", "dialog_demo_save_incompatible_header"), Txt.Get("ui_pause", "dialog_demo_save_incompatible_text"));
        }
        else
        {
            // Appends the save name in bold markup on its own line below the prompt.
            string loadText = DataManagerText.GetText("ui_pause", "save_dialog_load_text", false) + "\n— [b]" + callbackInfo.saveName + "[/b]";
            saveInfoHelper.buttonConfirm.available = false;
            CIViewDialogConfirmation.ins.Open(DataManagerText.GetText("ui_pause", "save_dialog_load_header", false), loadText, ConfirmLoading, CancelLoading, null, null, 0.55f);
        }
    }

    public void ConfirmLoading()
    {
        var entry = scrollView.entryCurrent;
        if (entry == null)
            return;

        var callbackInfo = entry.callbackOnSelect.argumentObject as SaveCallbackInfo;
        if (callbackInfo == null)
            return;

        // Blocks a second load request while this one runs.
        saveInfoHelper.buttonConfirm.available = false;

        // Outside the main menu the running campaign is announced as exiting, for events and
        // analytics, before the load starts.
        if (!IDUtility.IsGameState("mainmenu"))
        {
            GameEventUtility.OnEventGeneral(GameEventGeneral.CampaignExit);
            AnalyticsWrapper.CampaignExit("load", IDUtility.gameState);
        }
        
        // Records that this load came from the load page along with the current game state.
        DataHelperLoading.RecordLoadingOrigin("load", IDUtility.gameState);
        DataHelperLoading.TryLoading(callbackInfo.saveName, DataManagerSave.SaveLocation.Normal, null, false, false);
    }

    void CancelLoading()
    {
        saveInfoHelper.buttonConfirm.available = true;
    }
    
    public void TryNewGameTutorialFull()
    {
        // Tutorials are off for the load itself; OnNewGameTutorialFull turns them back on after
        // queuing the intro combat.
        Contexts.sharedInstance.persistent.areTutorialsAllowed = false;

        DataHelperLoading.RecordLoadingOrigin("new-tutorial", IDUtility.gameState);
        DataHelperLoading.TryLoading("save_internal_newgame", DataManagerSave.SaveLocation.Internal, OnNewGameTutorialFull, true, false);

        // Unlocked when loading is requested, not after it completes.
        AchievementHelper.UnlockAchievement("new_game");
    }
    
    public void TryNewGameTutorialOverworld()
    {
        // Tutorials stay on; OnNewGameTutorialOverworld then skips past the intro.
        Contexts.sharedInstance.persistent.areTutorialsAllowed = true;

        DataHelperLoading.RecordLoadingOrigin("new", IDUtility.gameState);
        DataHelperLoading.TryLoading("save_internal_newgame", DataManagerSave.SaveLocation.Internal, OnNewGameTutorialOverworld, false, true);

        AchievementHelper.UnlockAchievement("new_game");
    }

    public void TryNewGameQuick()
    {
        // Quick start loads a different internal save and runs OnNewGameQuick afterwards.
        Contexts.sharedInstance.persistent.areTutorialsAllowed = false;

        DataHelperLoading.RecordLoadingOrigin("new-quick", IDUtility.gameState);
        DataHelperLoading.TryLoading("save_internal_quickstart", DataManagerSave.SaveLocation.Internal, OnNewGameQuick, false, true);

        AchievementHelper.UnlockAchievement("new_game");
    }

    public void TryNewGameWithTest()
    {
        Contexts.sharedInstance.persistent.areTutorialsAllowed = false;

        // Unlike the other new-game paths, no loading origin is recorded and no achievement is
        // unlocked.
        DataHelperLoading.TryLoading("save_internal_quickstart", DataManagerSave.SaveLocation.Internal, OnNewGameWithTest, true, false);
    }

    public void OnNewGameTutorialFull()
    {
        string state = Contexts.sharedInstance.game.gameControllerStateCurrent.s;
        var gameContext = Contexts.sharedInstance.game;
        // Proceeds only in the overworld state with no campaign teardown pending; otherwise it
        // logs and stops before queuing combat.
        if (state != "overworld" || gameContext.isTeardownOfCampaignRequested)
        {
            Debug.LogWarning($"Failed to start intro due to wrong game state ({state}) or continued presence of campaign unload request ({gameContext.isTeardownOfCampaignRequested})");
            return;
        }
            
        string scenarioKey = "unique_intro";
        var entryScenario = DataMultiLinker<DataContainerScenario>.GetEntry(scenarioKey, true);
        if (entryScenario == null)
        {
            Debug.LogWarning("Failed to start intro due to missing scenario data for key " + scenarioKey);
            return;
        }

        string siteKey = "site_intro";
        var siteEntity = IDUtility.GetPersistentEntity(siteKey);
        if (siteEntity == null)
        {
            Debug.LogWarning("Failed to start intro due to missing site entity " + siteKey);
            return;
        }
        
        CIViewLoader.SetGameplayUIVisible(false);
        var persistentContext = Contexts.sharedInstance.persistent;
        // Queues the intro scenario at the intro site with seed 0.
        persistentContext.ReplaceCombatRequest(true, scenarioKey, 0, null, siteEntity.id.id, null, false);
        persistentContext.areTutorialsAllowed = true;
        OverworldUtility.SetMemoryFloat(IDUtility.playerBasePersistent, "feature_check", 1f);
        CIViewBackgroundLoading.ins.SetProgressText(DataManagerText.GetText("ui_pause", "loading_to_tutorial", false));

        // Ten frames later the loading screen is closed.
        Co.DelayFrames(10, () =>
        {
            CIViewBackgroundLoading.ins.TryExit();
        });
    }

    public void OnNewGameWithTest()
    {
        string state = Contexts.sharedInstance.game.gameControllerStateCurrent.s;
        var gameContext = Contexts.sharedInstance.game;
        if (state != "overworld" || gameContext.isTeardownOfCampaignRequested)
        {
            Debug.LogWarning($"Failed to start test due to wrong game state ({state}) or continued presence of campaign unload request ({gameContext.isTeardownOfCampaignRequested})");
            return;
        }

        // Scenario key and seed come from debug settings instead of fixed values.
        string scenarioKey = DataShortcuts.debug.combatScenarioLoadedKey;
        int scenarioSeed = DataShortcuts.debug.combatScenarioLoadedSeed;
        var entryScenario = DataMultiLinker<DataContainerScenario>.GetEntry(scenarioKey, true);
        if (entryScenario == null)
        {
            Debug.LogWarning("Failed to start test due to missing scenario data for key " + scenarioKey);
            return;
        }

        string siteKey = "site_intro";
        var siteEntity = IDUtility.GetPersistentEntity(siteKey);
        if (siteEntity == null)
        {
            Debug.LogWarning("Failed to start test due to missing site entity " + siteKey);
            return;
        }

        // Unlike the tutorial path, gameplay UI stays visible and the "feature_check" memory is
        // not set.
        var persistentContext = Contexts.sharedInstance.persistent;
        persistentContext.ReplaceCombatRequest(true, scenarioKey, scenarioSeed, null, siteEntity.id.id, null, false);
        persistentContext.areTutorialsAllowed = true;
        CIViewBackgroundLoading.ins.SetProgressText(DataManagerText.GetText("ui_pause", "loading_to_test", false));

        Co.DelayFrames(10, () =>
        {
            CIViewBackgroundLoading.ins.TryExit();
        });
    }

    public void OnNewGameTutorialOverworld()
    {
        CIViewLoader.SetGameplayUIVisible(false);
        OverworldUtility.SetMemoryFloat(IDUtility.playerBasePersistent, "feature_check", 1f);
        // Sets the same "feature_check" memory as the full tutorial, then runs the scenario
        // function that ends the intro.
        ScenarioFunctionUtility.InvokeFunction("OnEndTutorialIntro", true, null, null);
    }

    public void OnNewGameQuick()
    {
        // Province 00 is captured for the player; if it is missing, the method logs and does
        // nothing.
        var provinceEntity = IDUtility.GetPersistentEntity("province_00");
        if (provinceEntity == null)
        {
            Debug.LogWarning("Failed to find province 00 to liberate");
            return;
        }

        OverworldUtility.CaptureProvince(provinceEntity, true, false);
        var overworldContext = Contexts.sharedInstance.overworld;
        // Both the backup and the current time scale are set to 1 so the simulation runs at normal
        // speed.
        overworldContext.ReplaceSimulationTimeScaleBackUp(1f);
        overworldContext.ReplaceSimulationTimeScale(1f);
    }

    public void OnQuickLoadGame()
    {
        DataManagerSave.QuickLoad();
        // The force flag is cleared and the debug settings are saved, so the cleared value is
        // written back.
        DataShortcuts.debug.forceQuickLoad = false;
        DataLinker<DataContainerSettingsDebug>.SaveData();
    }
}
