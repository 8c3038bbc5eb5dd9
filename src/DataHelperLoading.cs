/*
 * Loads a save into the running game and keeps the real-time and simulation-time records that
 * saves use. TryLoading refuses overlapping loads and returns to the main menu if needed.
 * LoadingStart then reads and upgrades the save data, shows the loading screen, and after the
 * screen's fade calls LoadingOverworld to build overworld entities. ContinueLoadingWorld,
 * ContinueLoadingBase and ContinueLoadingCombat push game states ten frames apart and finish in
 * LoadingEnd, which clears the loading flag, runs the stored callback once and refreshes the UI.
 * Timestamp helpers use the persistent context's keyed dictionary, and static fields track pause
 * and combat-execution real time.
 */
using System.Collections.Generic;
using UnityEngine;
using PhantomBrigade;
using PhantomBrigade.Data;
using PhantomBrigade.Game;
using PhantomBrigade.Mods;
using PhantomBrigade.Overworld;

public static class DataHelperLoading
{
    /// <summary>
    /// Real time captured by RecordTimeAtPause; ShiftTimeStampsAfterPause measures the pause length
    /// from it.
    /// </summary>
    private static double realtimeOnPauseEntry = 0f;
    /// <summary>
    /// Real time at the start of the current combat execution phase, set by OnCombatExecutionStart.
    /// </summary>
    private static double realtimeOnCombatExecution = 0f;
    /// <summary>
    /// Sum of real time spent across all combat execution phases since the last
    /// ResetTimeInCombatExecution.
    /// </summary>
    private static double realtimeAccumulatedInCombatExecution = 0f;
    /// <summary>
    /// Reusable key buffer for ShiftTimeStampsAfterPause, cleared before each use.
    /// </summary>
    private static List<string> keysTemp = new List<string>();

    /// <summary>
    /// Stored by TryLoading and run once by LoadingEnd, then cleared.
    /// </summary>
    private static System.Action callbackAfterLoading;
    /// <summary>
    /// When true, LoadingEnd leaves the loading screen up.
    /// </summary>
    private static bool screenAfterLoading;

    /// <summary>
    /// Checked and reset by LoadingOverworld; when set, that step clears the loading flag and
    /// returns without scheduling overworld audio.
    /// </summary>
    private static bool scheduleOverworldAudio = false;

    public static int campaignID;
    public static int loadID;
    public static string loadingStartType;
    public static string loadingStartContext;

    public static void RecordLoadingOrigin(string startType, string startContext)
    {
        loadingStartType = startType;
        loadingStartContext = startContext;
    }

    public static void GenerateCampaignID()
    {
        // Unity's integer Random.Range excludes its upper bound, so the ID lies in 1 to
        // int.MaxValue - 2 and is never zero.
        campaignID = Random.Range(1, int.MaxValue - 1);
        Debug.Log($"New campaign ID: {campaignID}");
    }

    public static void GenerateLoadID()
    {
        loadID = Random.Range(1, int.MaxValue - 1);
        Debug.Log($"New loaded session ID: {loadID}");
    }

    public static void RecordTimeAtPause()
    {
        // Must be called before ShiftTimeStampsAfterPause, which measures the pause from this
        // value.
        realtimeOnPauseEntry = Time.realtimeSinceStartupAsDouble;
    }

    /// <summary>
    /// Adds the length of the pause to every stamp's real time so that real time since a stamp
    /// leaves out paused time; simulation times stay as they were. Example: paused at 100.0 and
    /// resumed at 130.5 gives a difference of 30.5, so a stamp at 90.0 becomes 120.5.
    /// </summary>
    public static void ShiftTimeStampsAfterPause()
    {
        var persistent = Contexts.sharedInstance.persistent;
        if (!persistent.hasTimeStamps)
            return;

        double timeDifference = Time.realtimeSinceStartupAsDouble - realtimeOnPauseEntry;
        var dictionaryTimeByRealtime = persistent.timeStamps.s;
        // Keys are copied first so the dictionary is not written to while it is being enumerated.
        keysTemp.Clear();

        foreach (var kvp in dictionaryTimeByRealtime)
        {
            keysTemp.Add(kvp.Key);
        }

        foreach (var t in keysTemp)
        {
            var ts = dictionaryTimeByRealtime[t];
            double tsNewReal = ts.timeReal + timeDifference;
            dictionaryTimeByRealtime[t] = new TimeStamp { timeSimulation = ts.timeSimulation, timeReal = tsNewReal };
        }

        Debug.Log($"Shifted all RT timestamps forward by {timeDifference:F1} to account for pause");
    }

    public static void ResetTimeInCombatExecution()
    {
        // Call before a fight's first execution phase so earlier phases are not counted.
        realtimeAccumulatedInCombatExecution = 0;
    }

    public static void OnCombatExecutionStart()
    {
        realtimeOnCombatExecution = Time.realtimeSinceStartupAsDouble;
    }

    /// <summary>
    /// Adds this phase's length to the running total; phases of 3.0 s and 4.5 s give a total of 7.5
    /// s. Needs a matching OnCombatExecutionStart first, or the interval is measured from an older
    /// start.
    /// </summary>
    public static void OnCombatExecutionEnd()
    {
        double dif = Time.realtimeSinceStartupAsDouble - realtimeOnCombatExecution;
        realtimeAccumulatedInCombatExecution += dif;
    }

    public static double GetTimeRealInCombatExecution()
    {
        return realtimeAccumulatedInCombatExecution;
    }

    /// <summary>
    /// Writes or overwrites the stamp for key with the current real time and overworld simulation
    /// time, using 0 when the overworld has no simulation time. Empty keys, and a persistent
    /// context without timestamps, are ignored.
    /// </summary>
    public static void UpdateTimeStamp(string key)
    {
        if (string.IsNullOrEmpty(key))
            return;

        var persistent = Contexts.sharedInstance.persistent;
        var contextOverworld = Contexts.sharedInstance.overworld;
        if (!persistent.hasTimeStamps)
            return;

        var dictionaryTimeByRealtime = persistent.timeStamps.s;
        double timeReal = Time.realtimeSinceStartupAsDouble;
        float timeSimulation = contextOverworld.hasSimulationTime ? contextOverworld.simulationTime.f : default;
        dictionaryTimeByRealtime[key] = new TimeStamp { timeReal = timeReal, timeSimulation = timeSimulation };
    }

    /// <summary>
    /// Returns 0 for an empty or missing key, or when the persistent context lacks timestamps or a
    /// save key.
    /// </summary>
    public static float GetTimeStampSimulation(string key)
    {
        if (string.IsNullOrEmpty(key))
            return 0f;

        var persistent = Contexts.sharedInstance.persistent;
        if (!persistent.hasTimeStamps || !persistent.hasDataKeySave)
            return 0f;

        var dictionaryTimeByRealtime = persistent.timeStamps.s;
        if (!dictionaryTimeByRealtime.ContainsKey(key))
            return 0f;

        return dictionaryTimeByRealtime[key].timeSimulation;
    }

    /// <summary>
    /// Falls back to the current real time whenever data is missing, so GetTimeRealSinceStamp then
    /// reports about zero elapsed.
    /// </summary>
    public static double GetTimeStampReal(string key)
    {
        if (string.IsNullOrEmpty(key))
            return Time.realtimeSinceStartupAsDouble;

        var persistent = Contexts.sharedInstance.persistent;
        if (!persistent.hasTimeStamps || !persistent.hasDataKeySave)
            return Time.realtimeSinceStartupAsDouble;

        var dictionaryTimeByRealtime = persistent.timeStamps.s;
        if (!dictionaryTimeByRealtime.ContainsKey(key))
            return Time.realtimeSinceStartupAsDouble;

        return dictionaryTimeByRealtime[key].timeReal;
    }

    /// <summary>
    /// Returns a default TimeStamp, with both times zero, when the key, the timestamps, the save
    /// key or the entry is missing.
    /// </summary>
    public static TimeStamp GetTimeStamp(string key)
    {
        if (string.IsNullOrEmpty(key))
            return default;

        var persistent = Contexts.sharedInstance.persistent;
        if (!persistent.hasTimeStamps || !persistent.hasDataKeySave)
            return default;

        var dictionaryTimeByRealtime = persistent.timeStamps.s;
        if (!dictionaryTimeByRealtime.ContainsKey(key))
            return default;

        return dictionaryTimeByRealtime[key];
    }

    /// <summary>
    /// Elapsed simulation time since the stamp, clamped at zero. A missing stamp reads as 0, so the
    /// result is the whole current simulation time; a stamp at 50 with a current time of 42 gives
    /// 0.
    /// </summary>
    public static float GetTimeSimulationSinceStamp(string key)
    {
        float stampTime = GetTimeStampSimulation(key);
        var contextOverworld = Contexts.sharedInstance.overworld;
        float currentTime = contextOverworld.hasSimulationTime ? contextOverworld.simulationTime.f : 0f;
        return Mathf.Max(0f, currentTime - stampTime);
    }

    /// <summary>
    /// Elapsed real time since the stamp, clamped at zero; a missing stamp gives roughly zero
    /// because the fallback is the current time.
    /// </summary>
    public static double GetTimeRealSinceStamp(string key)
    {
        double stampTime = GetTimeStampReal(key);
        double currentTime = Time.realtimeSinceStartupAsDouble;
        return System.Math.Max(0f, currentTime - stampTime);
    }

    /// <summary>
    /// Entry point for loading a save by key. Refuses while a campaign teardown is pending or
    /// another load is running. Outside the main menu it requests teardown, pops to the main menu
    /// and waits two frames before LoadingStart, which checks the state again.
    /// </summary>
    public static void TryLoading(string key, DataManagerSave.SaveLocation saveLocation = DataManagerSave.SaveLocation.Normal, 
        System.Action callbackOnEnd = null, bool keepScreenAfterLoading = false, bool isScheduleOverworldAudio = false)
    {
        var context = Contexts.sharedInstance.game;
        if (context.isTeardownOfCampaignRequested || context.isLoadingInProgress)
        {
            Debug.LogWarning($"Failed to load save {key} due to continued presence of campaign unload request ({context.isTeardownOfCampaignRequested}) or in progress loading {context.isLoadingInProgress}");
            return;
        }

        callbackAfterLoading = callbackOnEnd;
        screenAfterLoading = keepScreenAfterLoading;
        // Set before any delay so that a second call during the wait is refused.
        context.isLoadingInProgress = true;

        if (context.gameControllerStateCurrent.s != "mainmenu")
        {
            context.isTeardownOfCampaignRequested = true;
            context.ReplaceGameControllerStatePopRequest("mainmenu");
            Co.DelayFrames(2, () =>
            {
                LoadingStart(key, saveLocation);
            });
        }
        else
        {
            LoadingStart(key, saveLocation);
        }
    }

    private static void LoadingStart(string key, DataManagerSave.SaveLocation saveLocation)
    {
        // Checked again because the pop to the main menu that TryLoading requested may not have
        // finished within the two-frame delay.
        string gameState = Contexts.sharedInstance.game.gameControllerStateCurrent.s;
        GameContext context = Contexts.sharedInstance.game;
        if (gameState != "mainmenu")
        {
            Debug.LogWarning($"Failed to load save {key} due to wrong game state ({gameState})");
            context.isLoadingInProgress = false;
            return;
        }

        Debug.Log($"Attempting to load save data and bootstrap ECS using save name {key}");
        // Each failure branch after this clears isLoadingInProgress so that later TryLoading calls
        // are not refused.
        DataManagerSave.SetSaveName(key);

        //Try to load and initialize save data
        if (!DataManagerSave.LoadData(saveLocation) || DataManagerSave.data == null)
        {
            Debug.LogWarning($"Failed to load save {key} due to nonexistent data");
            context.isLoadingInProgress = false;
            return;
        }

        //Perform data migration to ensure the key is up to date with the current version
        if (!DataManagerSave.TryKeyUpgrading())
        {
            Debug.LogWarning($"Failed to load save {key} due to error during key upgrade step");
            context.isLoadingInProgress = false;
            return;
        }

        // Set again after the checks; the flag stays set until LoadingEnd, or a failure in
        // LoadingOverworld, clears it.
        context.isLoadingInProgress = true;

        CIViewPauseRoot.ins.TryExit();
        CIViewBackgroundLoading.ins.TryEntry();
        CIViewBackgroundLoading.ins.SetProgressText(DataManagerText.GetText("ui_pause", "loading_to_lowlevel"));
        // Stops all audio before the loading screen; overworld music is started again later by the
        // delayed audio schedule.
        AudioUtility.CreateAudioEvent("stop_all");

        // Waits for the loading screen's fade duration before building overworld entities.
        Co.Delay(CIViewBackgroundLoading.ins.hideableMainHolder.duration, LoadingOverworld);

        string key1 = "first_time_boot_complete";
        if (!PlayerPrefs.HasKey(key1))
        {
            Debug.LogWarning($"No player prefs flag {key1} indicating completion of first time boot found, saving");
            PlayerPrefs.SetInt(key1, 1);
        }
    }

    private static void LoadingOverworld()
    {
        GameContext context = Contexts.sharedInstance.game;
        AudioUtility.CreateAudioEvent("ui_title_loadgame");
        CIViewBackgroundLoading.ins.SetProgressText(DataManagerText.GetText("ui_pause", "loading_to_campaign"));

        // On failure the loading screen is removed and the flag cleared; no callback runs and no
        // game state is pushed.
        if (!DataManagerSave.TryLoadingOverworldEntities())
        {
            CIViewBackgroundLoading.ins.TryExit();
            context.isLoadingInProgress = false;
            return;
        }

        if (scheduleOverworldAudio)
        {
            scheduleOverworldAudio = false;
            context.isLoadingInProgress = false;
            return;
        }

        // Music starts two seconds later, and only if the game is then in the overworld or base
        // state.
        ScheduleDelayedAudioOverworld(2f);
    }

    /// <summary>
    /// Pushes the overworld state and, ten frames later, either ends loading or goes on to the base
    /// stage. Example: finalStage false and finalStageIsBase true pushes overworld, then
    /// basecrawler, and ends about twenty frames after the first push.
    /// </summary>
    public static void ContinueLoadingWorld(bool finalStage, bool finalStageIsBase)
    {
        GameContext context = Contexts.sharedInstance.game;
        context.ReplaceGameControllerStatePushRequest("overworld");

        Co.DelayFrames(10, () =>
        {
            CIViewBackgroundLoading.ins.SetProgressText(DataManagerText.GetText("ui_pause", "loading_to_overworld"));
            if (finalStage)
            {
                LoadingEnd();
                return;
            }
            else
            {
                ContinueLoadingBase(finalStageIsBase);
                return;
            }
        });
    }

    /// <summary>
    /// Pushes the basecrawler state; ten frames later it ends loading or goes on to combat.
    /// </summary>
    public static void ContinueLoadingBase(bool finalStage)
    {
        GameContext context = Contexts.sharedInstance.game;
        context.ReplaceGameControllerStatePushRequest("basecrawler");

        Co.DelayFrames(10, () =>
        {
            CIViewBackgroundLoading.ins.SetProgressText(DataManagerText.GetText("ui_pause", "loading_to_base"));
            if (finalStage)
            {
                LoadingEnd();
                return;
            }
            else
            {
                ContinueLoadingCombat();
                return;
            }
        });
    }

    /// <summary>
    /// Last stage: pushes combat and ends loading ten frames later.
    /// </summary>
    public static void ContinueLoadingCombat()
    {
        GameContext context = Contexts.sharedInstance.game;
        context.ReplaceGameControllerStatePushRequest("combat");

        CIViewBackgroundLoading.ins.SetProgressText(DataManagerText.GetText("ui_pause", "loading_to_combat"));

        Co.DelayFrames(10, LoadingEnd);
    }

    /// <summary>
    /// Shared final step of every successful path. Clears the loading flag, resets the pause and
    /// load UI, and hides the loading screen unless keepScreenAfterLoading was passed.
    /// </summary>
    private static void LoadingEnd()
    {
        Debug.Log("Finished loading save");
        Contexts.sharedInstance.game.isLoadingInProgress = false;
        CIViewPauseRoot.ins.mainMode = false;
        CIViewPauseLoad.ins.saveInfoHelper.buttonConfirm.available = true;

        CIViewOverworldLog.ins.ClearAndExit();

        CIViewLoader.RefreshGameplayUI();
        if (!screenAfterLoading)
            CIViewBackgroundLoading.ins.TryExit();

        // The callback runs before it is cleared, so each stored callback runs at most once per
        // load.
        if (callbackAfterLoading != null)
        {
            callbackAfterLoading();
            callbackAfterLoading = null;
        }

        if (IDUtility.IsGameState("overworld"))
        {
            // The overworld is left paused after loading, and a province war check is requested.
            CIViewOverworldRoot.ForceTimeScale(0f, true);
            Contexts.sharedInstance.overworld.isProvinceWarCheckRequested = true;
        }
        
        OverworldUtility.RefreshFeatureDependentUI();

        // Checked once per run of the program because the flag is static; the achievement unlocks
        // only when mods are active and at least one is loaded.
        if (!checkedModAchievement)
        {
            checkedModAchievement = true;
            if (ModManager.AreModsActive() && ModManager.loadedMods != null && ModManager.loadedMods.Count > 0)
            {
                AchievementHelper.UnlockAchievement("mod_installed");
            }
        }
    }

    private static bool checkedModAchievement = false;
    private static Coroutine delayedAudioOverworld;

    public static void CancelDelayedAudioOverworld()
    {
        if (delayedAudioOverworld != null)
        {
            Co.StopAndClear(ref delayedAudioOverworld);
        }
    }

    /// <summary>
    /// Stops any pending schedule first, so only the latest delay can start the music.
    /// </summary>
    public static void ScheduleDelayedAudioOverworld(float delay)
    {
        if (delayedAudioOverworld != null)
        {
            Co.StopAndClear(ref delayedAudioOverworld);
        }
        delayedAudioOverworld = Co.Delay(delay, StartDelayedAudioOverworld);
    }

    private static void StartDelayedAudioOverworld()
    {
        // The handle is cleared first so that later Cancel or Schedule calls do not try to stop a
        // finished coroutine.
        delayedAudioOverworld = null;
        string state = IDUtility.GetGameState();
        // Music plays only if the game state at the moment the delay ends is overworld or
        // basecrawler.
        if (string.Equals(state, "overworld") || string.Equals(state, "basecrawler"))
        {
            AudioUtility.CreateAudioEvent("music_worldmap");
            AudioUtility.CreateAudioEvent("ambience_worldmap");
        }
    }
}
