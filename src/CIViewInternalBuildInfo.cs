/*
 * Shows a debug label with the build identity, active mods and developer mode, and moves it to a
 * fixed spot chosen from the current game state and the open views. Refresh builds the text from
 * the build info string, or from the assembly's linker time when that string is empty.
 * RefreshPosition runs on each scaling refresh. A threaded log hook shows the error and clear
 * buttons when an exception is logged on the main thread. The error button opens the debug
 * console, and the clear button hides both buttons again.
 */
using UnityEngine;
using System.Reflection;
using PhantomBrigade.Data;
using System.Threading;
using PhantomBrigade;
using PhantomBrigade.Mods;

public class CIViewInternalBuildInfo : CIView, IViewScaled
{
    public static CIViewInternalBuildInfo ins;

    public UILabel labelMain;
    public Transform holderMain;
    public Vector3 posDefault;
    public Vector3 posPauseMenu;
    public Vector3 posOverworld;
    public Vector3 posOverworldUnderActions;
    public Vector3 posOverworldEvent;
    public Vector3 posDebriefing;
    public Vector3 posBase;
    public Vector3 posBaseCombat;
    public Vector3 posBaseWorkshop;
    public Vector3 posCombatInternalSpawn;
    public Vector3 posCombat;
    public Vector3 posCombatEventLog;
    public Vector3 posTarget;

    public CIButton buttonError;
    public CIButton buttonClear;

    /// <summary>
    /// These are the positions of the fields in the build info string after it is split on '-'.
    /// </summary>
    public const int indexYear = 0;
    public const int indexMonth = 1;
    public const int indexDay = 2;
    public const int indexTime = 3;
    public const int indexNumber = 4;
    public const int indexBuild = 5;
    public const int indexBuildVersion = 0;
    public const int indexBuildStore = 1;
    public const int indexCommit = 6;

    /// <summary>
    /// Captured in Awake so the log hook can ignore messages raised from other threads.
    /// </summary>
    private Thread mainThread;

    private static bool IsSafe()
    {
        return ins != null && Application.isPlaying;
    }

    protected override void Awake()
    {
        base.Awake();
        ins = this;
        mainThread = Thread.CurrentThread;
    }

    protected override void Start()
    {
        base.Start();
        Refresh();
        
        buttonError.callbackOnClick = new UICallback(OnErrorButton);
        buttonClear.callbackOnClick = new UICallback(OnClearButton);

        // The threaded event can fire on any thread, and OnLogReceiver filters for the main one.
        Application.logMessageReceivedThreaded += OnLogReceiver;
    }
        
    public override void TryEntry()
    {
        // The label only appears when version display is enabled in the debug data or the player
        // is a debug build.
        if (!(DataShortcuts.debug.enableVersionDisplay || Debug.isDebugBuild))
            return;
            
        if (entered)
            return;

        base.TryEntry();
        
        Refresh();
    }

    public void Refresh()
    {
        var reflectedTime = UtilityIO.GetLinkerTimestampUtc(Assembly.GetExecutingAssembly());
        string reflectedTimeString = $"{reflectedTime.Year}.{reflectedTime.Month:D2}.{reflectedTime.Day:D2} {reflectedTime.Hour}:{reflectedTime.Minute}";
        
        string displayBuildInfo = Content.Code.Utility.BuildInfoHelper.GetBuildInfo();
        string displayString = "";
        bool isBuildExperimental = Content.Code.Utility.BuildInfoHelper.IsBuildExperimental();

        if (string.IsNullOrEmpty(displayBuildInfo))
        {
            Debug.LogWarning($"Failed to find build info | Reflected build date/time: {reflectedTimeString}");
            displayString = $"Custom build\n{reflectedTimeString}";
        }
        else
        {
            // Missing fields get placeholders instead of failing. For an input like
            // Y-M-D-1530-h1-b42, the time becomes 15:30, the hash is h1, and the build number
            // drops its leading b to give 42.
            string[] displayBuildInfoSplit = displayBuildInfo.Split('-');
            string year = UtilityMath.IsValidIndex(indexYear, displayBuildInfoSplit) ? displayBuildInfoSplit[indexYear] : "----";
            string month = UtilityMath.IsValidIndex(indexMonth, displayBuildInfoSplit) ? displayBuildInfoSplit[indexMonth] : "--";
            string day = UtilityMath.IsValidIndex(indexDay, displayBuildInfoSplit) ? displayBuildInfoSplit[indexDay] : "--";
            string time = UtilityMath.IsValidIndex(indexTime, displayBuildInfoSplit) ? displayBuildInfoSplit[indexTime] : "--:--";

            // Inserts a colon after the hour digits. A time of two characters or fewer is left as
            // it is.
            if (time.Length > 2)
                time = time.Insert(2, ":");
            string hash = UtilityMath.IsValidIndex(indexNumber, displayBuildInfoSplit) ? displayBuildInfoSplit[indexNumber] : "-.-.-";
            string buildNumber = UtilityMath.IsValidIndex(indexBuild, displayBuildInfoSplit) ? displayBuildInfoSplit[indexBuild] : "unknown build";

            if (buildNumber.StartsWith("b"))
                buildNumber = buildNumber.Substring(1, buildNumber.Length - 1);

            if (isBuildExperimental)
            {
                displayString = $"{hash} ({buildNumber}) [bb]EXP\n{year}.{month}.{day} {time}";
            }
            else
            {
                displayString = $"{hash} ({buildNumber})\n[bb]{year}.{month}.{day} {time}";
            }
        }

        string displayEntries = "\n";
        bool displayEntriesAny = false;

        // Optional modifiers go on an extra line, separated by commas. With three mods and
        // developer mode the line reads "mods (3), dev mode", and with neither no line is added.
        if (ModManager.AreModsActive(out int modCount) && modCount > 0)
        {
            displayEntries += $"mods ({modCount})";
            displayEntriesAny = true;
        }

        if (DataShortcuts.debug.developerMode)
        {
            if (displayEntriesAny)
                displayEntries += ", ";
            displayEntries += $"dev mode";
            displayEntriesAny = true;
        }

        if (displayEntriesAny)
        {
            displayString += displayEntries;
        }

        labelMain.text = displayString;
        Debug.Log($"Build info:\n{displayString}");
    }

    public void RefreshPosition()
    {
        // Checks run in priority order: the main menu or the pause menu wins over any state, then
        // the first matching open view within the state, then the state's default.
        string state = Contexts.sharedInstance.game.gameControllerStateCurrent.s;
        bool inPauseMenu = CIViewPauseRoot.ins.IsEntered();

        if (state == "mainmenu" || inPauseMenu)
            posTarget = posPauseMenu;

        else if (state == "overworld")
        {
            if (CIViewDebriefingSalvage.ins.IsEntered())
                posTarget = posDebriefing;
            else if (CIViewOverworldEvent.ins.IsEntered())
                posTarget = posOverworldEvent;
            else if (CIViewOverworldProcess.ins.IsEntered())
            {
                // Lowered by the process panel's current height, so the offset follows that
                // panel's size.
                posTarget = posOverworldUnderActions;
                posTarget -= new Vector3(0f, CIViewOverworldProcess.ins.GetHeight(), 0f);
            }
            else
                posTarget = posOverworld;
        }

        else if (state == "basecrawler")
        {
            if (CIViewBaseLoadout.ins.IsEntered())
                posTarget = posBase + new Vector3(-512f, 512f, 0f);
            else if (Contexts.sharedInstance.persistent.isCombatIncoming)
                posTarget = posBaseCombat;
            else
            {
                posTarget = posBase;

                // The workshop position applies only when no combat is incoming and the loadout
                // view is closed.
                if (CIViewBaseWorkshopV2.ins.IsEntered())
                    posTarget = posBaseWorkshop;
            }
        }

        else if (state == "combat")
        {
            if (CIViewInternalCombatSpawn.ins.IsEntered())
                posTarget = posCombatInternalSpawn;
            else if (CIViewCombatEventLog.ins.IsEntered())
                posTarget = posCombatEventLog;
            else
                posTarget = posCombat;
        }

        else
            posTarget = posDefault;

        holderMain.localPosition = posTarget;
    }

    public void OnLogReceiver(string msg, string stackTrace, LogType logType)
    {
        // Unity's overloaded equality reports a destroyed component as null, so a callback that
        // arrives after destruction returns here.
        if (this == null)
            return;
            
        // Only main-thread messages go on, so the button objects below are touched only from the
        // main thread.
        if (mainThread != Thread.CurrentThread)
            return;
                
        if (!Application.isPlaying)
            return;
        
        // Warnings, errors and asserts are ignored. Only exceptions show the buttons.
        if (logType != LogType.Exception)
            return;
        
        buttonError.gameObject.SetActive(true);
        buttonClear.gameObject.SetActive(true);
    }
        
    private void OnErrorButton()
    {
        // Opens the debug panel on its console tab when a debug instance exists.
        if (SRDebug.Instance != null)
        {
            SRDebug.Instance.ShowDebugPanel(SRDebugger.DefaultTabs.Console, true);
        }
    }

    private void OnClearButton()
    {
        // Hides both buttons until the next exception is logged.
        buttonError.gameObject.SetActive(false);
        buttonClear.gameObject.SetActive(false);
    }

    int screenHeight = 1080;

    public void RefreshScaling(UIRoot root)
    {
        var res = UIHelper.GetUIResolution(root, true);
        // The UI resolution height is stored before the position is recomputed.
        screenHeight = res.y;

        RefreshPosition();
    }
}
