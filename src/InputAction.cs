/*
 * Gives names to the integer action IDs that InputHelper passes to Rewired player queries. It also
 * names the input-context strings, whose priorities decide the order of InputHelper's context
 * list, with the highest number first.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// These are static readonly, not const, so they cannot be used as switch case labels.
/// </summary>
public static class InputAction
{
    public static readonly int Confirm = 2;
    public static readonly int Cancel = 3;

    /// <summary>
    /// GetInputForMovement reads these two axes as the x and z of its result.
    /// </summary>
    public static readonly int MoveHorizontal = 0;
    public static readonly int MoveVertical = 1;

    /// <summary>
    /// GetInputForRotation reads these two axes; the vertical axis ends up in the x component of
    /// its result.
    /// </summary>
    public static readonly int CameraHorizontal = 4;
    public static readonly int CameraVertical = 5;

    /// <summary>
    /// GetInputForZoom negates this axis before scaling it.
    /// </summary>
    public static readonly int CameraZoom = 132;

    public static readonly int DirectionLeft = 71;
    public static readonly int DirectionRight = 72;
    public static readonly int DirectionUp = 73;
    public static readonly int DirectionDown = 74;

    /// <summary>
    /// These two axes affect camera rotation only in the non-gamepad branch, and only while
    /// MouseMiddle is held.
    /// </summary>
    public static readonly int MouseHorizontal = 12;
    public static readonly int MouseVertical = 13;
    public static readonly int MousePrimary = 10;
    public static readonly int MouseSecondary = 11;
    /// <summary>
    /// Read with GetButton, so it counts on every frame it is held, not only on the frame it is
    /// pressed.
    /// </summary>
    public static readonly int MouseMiddle = 68;

    public static readonly int GamepadActionLeft = 60;
    public static readonly int GamepadActionTop = 61;
    public static readonly int GamepadStickLeft = 9;
    public static readonly int GamepadStickRight = 67;

    // UI - general

    public static readonly int UIVisibilityToggle = 147;

    public static readonly int UITabPrevious = 41;
    public static readonly int UITabNext = 42;

    public static readonly int UITabOverworld = 93;
    public static readonly int UITabPilots = 94;
    public static readonly int UITabUnits = 95;
    public static readonly int UITabInventory = 96;
    public static readonly int UITabWorkshop = 97;
    public static readonly int UITabUpgrades = 98;
    public static readonly int UITabBriefing = 99;

    // Common

    public static readonly int BaseSelectModifier = 135;

    // Overworld

    public static readonly int WorldSelectionReset = 112;

    public static readonly int WorldTimeToggle = 100;
    public static readonly int WorldTimePause = 133;
    public static readonly int WorldTime1x = 102;
    public static readonly int WorldTime2x = 103;
    public static readonly int WorldTime3x = 104;
    public static readonly int WorldActionStop = 105;
    public static readonly int WorldActionStealth = 106;
    public static readonly int WorldActionNormal = 107;
    public static readonly int WorldActionOverdrive = 108;

    /// <summary>
    /// Consecutive values 136 to 139.
    /// </summary>
    public static readonly int WorldEventOption1 = 136;
    public static readonly int WorldEventOption2 = 137;
    public static readonly int WorldEventOption3 = 138;
    public static readonly int WorldEventOption4 = 139;

    // Combat

    public static readonly int CombatNextUnit = 134;
    /// <summary>
    /// CombatUnit1 to CombatUnit6 are consecutive (141 to 146). CombatAction1 to CombatAction7 are
    /// not, because they jump from 114 to 120. Code must not compute an action ID by adding an
    /// offset to CombatAction1.
    /// </summary>
    public static readonly int CombatUnit1 = 141;
    public static readonly int CombatUnit2 = 142;
    public static readonly int CombatUnit3 = 143;
    public static readonly int CombatUnit4 = 144;
    public static readonly int CombatUnit5 = 145;
    public static readonly int CombatUnit6 = 146;

    public static readonly int CombatToggleOverlay = 125;
    public static readonly int CombatToggleTarget = 140;
    public static readonly int CombatToggleReplay = 126;

    public static readonly int CombatTimeToggle = 127;
    public static readonly int CombatTimePause = 128;
    public static readonly int CombatTimeSlow = 129;
    public static readonly int CombatTimeHalf = 130;
    public static readonly int CombatTimeFull = 131;

    public static readonly int CombatAction1 = 113;
    public static readonly int CombatAction2 = 114;
    public static readonly int CombatAction3 = 120;
    public static readonly int CombatAction4 = 121;
    public static readonly int CombatAction5 = 122;
    public static readonly int CombatAction6 = 123;
    public static readonly int CombatAction7 = 124;
}

/// <summary>
/// These strings are the entries of InputHelper.inputContextsByPriority, which are matched with
/// ordinal, case-sensitive comparison.
/// </summary>
public static class InputActionContext
{
    /// <summary>
    /// Unknown has no entry in priorities, so the comparer treats it as priority 0. It therefore
    /// ties with the Main contexts, and the tie is broken by name.
    /// </summary>
    public const string Unknown = "Unknown";

    // first screen
    public const string SplashScreen = "SplashScreen";

    // major
    public const string Cutscene = "Cutscene";

    // shared 
    public const string SharedPause = "SharedPause";
    public const string SharedReporter = "SharedReporter";
    public const string SharedTutorial = "SharedTutorial";
    public const string SharedConfirmationDialog = "SharedConfirmationDialog";

    // overworld
    public const string OverworldMain = "OverworldMain";
    public const string OverworldTargeting = "OverworldTargeting";
    public const string OverworldEvent = "OverworldEvent";
    public const string OverworldLoot = "OverworldLoot";
    public const string OverworldInventory = "OverworldInventory";

    // base combat
    public const string BaseMain = "BaseMain";
    public const string BasePilotEditor = "BasePilotEditor";
    public const string BaseCustomizationRoot = "BaseCustomizationRoot";
    public const string BaseParts = "BaseParts";

    // combat specific 
    public const string CombatMain = "CombatMain";
    public const string CombatSpawner = "CombatSpawner";
    public const string CombatIntro = "CombatIntro";

    /// <summary>
    /// DebugConsole is also missing from priorities and sorts as priority 0.
    /// </summary>
    public const string DebugConsole = "DebugConsole";

    /// <summary>
    /// A higher number sorts nearer index 0, the top of the stack. SharedPause (50) sits above
    /// OverworldMain (0), and CombatIntro (90) sits above every shared dialog but below Cutscene
    /// (100). The Overworld and Base numbers overlap, with OverworldLoot and BasePilotEditor both
    /// at 3. If both are present, the ordinal name comparison puts BasePilotEditor first.
    /// </summary>
    public static readonly Dictionary<string, int> priorities = new Dictionary<string, int>
    {
        { SplashScreen, 200 },

        { Cutscene, 100 },

        { SharedConfirmationDialog, 70 },
        { SharedReporter, 60 },
        { SharedPause, 50 },
        { SharedTutorial, 40 },

        { OverworldInventory, 4},
        { OverworldLoot, 3 },
        { OverworldEvent, 2 },
        { OverworldTargeting, 1 },
        { OverworldMain, 0 },

        { BasePilotEditor, 3},
        { BaseCustomizationRoot, 2},
        { BaseParts, 1},
        { BaseMain, 0},

        { CombatIntro, 90 },
        { CombatSpawner, 1 },
        { CombatMain, 0 }
    };
}
