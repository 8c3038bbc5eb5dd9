/*
 * A static input hub. One instance fetches the Rewired player and loads multiplier settings from
 * YAML in Awake, then each LateUpdate checks whether the last active controller is a joystick. A
 * list of context names, re-sorted by priority after every enter or exit, decides which caller
 * counts as on top at index 0. Every query first requires inputAvailable. CheckAndConsumeAction
 * and BlockFrame set the game's isInputBlocked flag, which makes inputAvailable false until that
 * flag is reset. Axis readers scale each raw axis by a settings multiplier and then by a
 * per-device sensitivity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PhantomBrigade;
using PhantomBrigade.Data;
using QFSW.QC;
using Rewired;
using UnityEngine;

public class InputHelper : MonoBehaviour
{
    /// <summary>
    /// Defaults used when input.yaml cannot be loaded; serialized field by field to and from YAML.
    /// </summary>
    [Serializable]
    public class InputHelperSettings
    {
        /// <summary>
        /// The default of -1 flips gamepad vertical look. If gamepadLookInvertVertical is also set,
        /// the two sign flips cancel out.
        /// </summary>
        public float gamepadLookMultiplierVertical = -1.0f;
        public float gamepadLookMultiplierHorizontal = 1.0f;
        public float gamepadMoveMultiplier = 1.0f;
        public float gamepadZoomMultiplier = 1.0f;
        public float gamepadScrubMultiplier = 0.2f;

        public float mouseLookMultiplierVertical = 1.0f;
        public float mouseLookMultiplierHorizontal = 1.0f;
        /// <summary>
        /// Used only for the CIHelperSidescroll contribution to movement, not for mouse look.
        /// </summary>
        public float mouseMoveMultiplier = 0.5f;
        public float mouseZoomMultiplier = 3.0f;

        public float keyboardLookMultiplierVertical = 10.0f;
        public float keyboardLookMultiplierHorizontal = 10.0f;
        public float keyboardMoveMultiplier = 1.0f;
        public float keyboardZoomMultiplier = 10.0f;
    }

    /// <summary>
    /// Shared by every instance; each Awake reloads it and overwrites the previous value.
    /// </summary>
    public static InputHelperSettings settings;
        
    public static bool inputActive = true;
        
    private static ControllerType lastControllerType;
    private static Controller lastController;
        
    /// <summary>
    /// Picks the gamepad branch in the axis readers. It can be true only when gamepadEnabled is
    /// set.
    /// </summary>
    public static bool gamepad;
    
    /// <summary>
    /// Copied from developerMode in Awake. When it is false, a joystick still gets the keyboard and
    /// mouse scaling.
    /// </summary>
    private static bool gamepadEnabled;

    /// <summary>
    /// These start at 0, and every axis result is multiplied by one of them. A sensitivity left at
    /// 0 makes the matching output 0.
    /// </summary>
    public static float gamepadLookSensitivityVertical;
    public static float gamepadLookSensitivityHorizontal;
    public static bool gamepadLookInvertVertical;
    public static float gamepadMoveSensitivity;
    public static float gamepadZoomSensitivity;
    public static float gamepadScrubSensitivity;

    public static float mouseLookSensitivityVertical;
    public static float mouseLookSensitivityHorizontal;
    public static bool mouseLookInvertVertical;
    public static float mouseMoveSensitivity;
    public static float mouseZoomSensitivity;

    public static float keyboardLookSensitivityVertical;
    public static float keyboardLookSensitivityHorizontal;
    public static bool keyboardLookInvertVertical;
    public static float keyboardMoveSensitivity;
    public static float keyboardZoomSensitivity;

    public static Player player;

    public static bool inputHintsEnabled = true;

    public static bool inputAvailable
    {
        get
        {
            // Requiring at least one context means no input is read at all until some context has
            // been entered.
            return 
                inputActive && 
                player != null &&
                IsAnyInputContextPresent() &&
                !Contexts.sharedInstance.game.isInputBlocked && 
                !QuantumConsole.IsActiveSafe;
                
        }
    }

    private static int playerID = 0;

    // Input contexts. Should be added to a central context for fallback, which means popups should get a priority in execution and block other requests.

    public static List<string> inputContextsByPriority = new List<string>();
    public static bool inputContextLog = false;
        
    // Main
    
    void Awake()
    {
        player = ReInput.players.GetPlayer(playerID);
        LoadSettings();

        // LoadSettings leaves settings null when the file is not loaded, and later axis reads
        // would then dereference null.
        if (settings == null)
        {
            Debug.LogWarning("TacticalCameraInput | Failed for find the settings file at Configs/Systems/input.yaml, using default values!");
            settings = new InputHelperSettings();
        }

        gamepadEnabled = DataShortcuts.debug.developerMode;
        if (gamepadEnabled)
            Debug.LogWarning("Gamepad is enabled!");
    }

    void LateUpdate()
    {
        // gamepad is recomputed only when the controller type changes, so switching from one
        // joystick to another leaves it as it was.
        lastController = player.controllers.GetLastActiveController();

        if (lastController != null)
        {
            if (lastControllerType != lastController.type)
            {
                gamepad = gamepadEnabled && lastController.type == ControllerType.Joystick;
                lastControllerType = lastController.type;
            }
        }
    }
        
    // Input context management
        
    static string inputContextTop => !Application.isPlaying || !IsAnyInputContextPresent() ? "?" : inputContextsByPriority[0];
        
    /// <summary>
    /// Orders nulls first, then higher priority first, then by ordinal name. For ("OverworldMain",
    /// "SharedPause"), p1 = 0 and p2 = 50, so 50.CompareTo(0) = 1 and OverworldMain sorts after
    /// SharedPause.
    /// </summary>
    static int CompareInputContexts(string key1, string key2)
    {
        bool e1Null = key1 == null;
        bool e2Null = key2 == null;

        if (e1Null)
        {
            if (e2Null)
                return 0;
            return -1;
        }

        if (e2Null)
            return 1;

        Dictionary<string, int> dict = InputActionContext.priorities;

        // A key missing from the dictionary leaves its priority at the default of 0.
        dict.TryGetValue(key1, out int p1);
        dict.TryGetValue(key2, out int p2);

        // The operands are swapped so that the list sorts in descending priority.
        int c = p2.CompareTo(p1);
        if (c != 0)
            return c;

        // The tie-break gives equal-priority contexts a fixed order regardless of insertion order.
        return String.Compare(key1, key2, StringComparison.Ordinal);
    }
        
    public static void EnterInputContext(string context)
    {
        // Entering is not counted: entering twice and exiting once leaves the context absent.
        if (inputContextsByPriority.Contains(context))
            return;
            
        inputContextsByPriority.Add(context);
        inputContextsByPriority.Sort(CompareInputContexts);

        if (inputContextLog)
        {
            Debug.Log("Entered input context " + context + " | New stack state: " + UtilityString.ToStringFormatted(inputContextsByPriority, false, null, true, null));
        }
    }
        
    public static void ExitInputContext(string context)
    {
        if (!inputContextsByPriority.Contains(context))
        {
            Debug.LogWarning("Input context " + context + " is not in the stack and can't be removed | Stack state: " + UtilityString.ToStringFormatted(inputContextsByPriority, false, null, true, null));
            return;
        }

        int contextIndex = inputContextsByPriority.IndexOf(context);
        inputContextsByPriority.RemoveAt(contextIndex);
        inputContextsByPriority.Sort(CompareInputContexts);

        if (inputContextLog)
        {
            Debug.Log("Removing input context " + context + " | New stack state: " + UtilityString.ToStringFormatted(inputContextsByPriority, false, null, true, null));
        }
    }

    public static bool IsAnyInputContextPresent()
    {
        return inputContextsByPriority != null && inputContextsByPriority.Count > 0;
    }

    public static string GetInputContextAtTop()
    {
        return inputContextsByPriority == null || inputContextsByPriority.Count == 0 ? null : inputContextsByPriority[0];
    }

    public static bool IsInputContextAtTop(string context)
    {
        return !(inputContextsByPriority == null || inputContextsByPriority.Count == 0) && string.Equals(inputContextsByPriority[0], context, StringComparison.Ordinal);
    }

    public static bool IsInputContextPresent(string context)
    {
        return !(inputContextsByPriority == null || inputContextsByPriority.Count == 0) && inputContextsByPriority.Contains(context);
    }
    
    // App state
    
    public static bool CheckAndConsumeAction(int actionID, string context = null, bool contextOnTop = true)
    {
        // An empty or null context skips the context check, so any context accepts the press.
        if (!inputAvailable)
            return false;

        // The button check comes before the context check, and a press rejected by the context
        // does not set the block flag.
        if (!player.GetButtonDown(actionID))
            return false;
            
        if (!String.IsNullOrEmpty(context))
        {
            if (contextOnTop)
            {
                if (!IsInputContextAtTop(context))
                    return false;
            }
            else
            {
                if (!IsInputContextPresent(context))
                    return false;
            }
        }
            
        // Blocks the press so that later checks that require inputAvailable fail, until the flag
        // is reset.
        Contexts.sharedInstance.game.isInputBlocked = true;

        return true;
    }

    /// <summary>
    /// Unlike CheckAndConsumeAction, this blocks without a button press and without checking
    /// inputAvailable.
    /// </summary>
    public static void BlockFrame(string context = null, bool contextOnTop = true)
    {
        if (!String.IsNullOrEmpty(context))
        {
            if (contextOnTop)
            {
                if (!IsInputContextAtTop(context))
                    return;
            }
            else
            {
                if (!IsInputContextPresent(context))
                    return;
            }
        }

        Contexts.sharedInstance.game.isInputBlocked = true;
    }
    
    public static bool IsInputAvailableInContext(string context, bool contextOnTop = true)
    {
        // Here an empty context means unavailable, whereas in CheckAndConsumeAction it means any
        // context.
        if (!inputAvailable || String.IsNullOrEmpty(context))
            return false;

        if (contextOnTop)
        {
            if (!IsInputContextAtTop(context))
                return false;
        }
        else
        {
            if (!IsInputContextPresent(context))
                return false;
        }

        return true;
    }
    
    // Utilities
    
    public static Vector3 GetInputForMovement()
    {
        if (!inputAvailable)
            return Vector3.zero;
            
        float horizontalMovement = player.GetAxis(InputAction.MoveHorizontal);
        float verticalMovement = player.GetAxis(InputAction.MoveVertical);

        if (gamepad)
        {
            horizontalMovement *= settings.gamepadMoveMultiplier;
            verticalMovement *= settings.gamepadMoveMultiplier;

            horizontalMovement *= gamepadMoveSensitivity;
            verticalMovement *= gamepadMoveSensitivity;
        }
        else
        {
            // The keyboard branch covers all non-gamepad input. With multiplier 1 and sensitivity
            // 2, an axis value of 1 becomes 2.
            horizontalMovement *= settings.keyboardMoveMultiplier;
            verticalMovement *= settings.keyboardMoveMultiplier;

            horizontalMovement *= keyboardMoveSensitivity;
            verticalMovement *= keyboardMoveSensitivity;

            if (CIHelperSidescroll.active)
            {
                // Adds the edge contribution to the keyboard value. With inputRight 1, inputLeft
                // 0, multiplier 0.5 and sensitivity 2, this adds 1, so the 2 above becomes 3.
                horizontalMovement += (CIHelperSidescroll.inputRight - CIHelperSidescroll.inputLeft) * settings.mouseMoveMultiplier * mouseMoveSensitivity;
                verticalMovement += (CIHelperSidescroll.inputTop - CIHelperSidescroll.inputBottom) * settings.mouseMoveMultiplier * mouseMoveSensitivity;
            }
        }

        // Movement is placed on the ground plane, with y fixed at 0.
        return new Vector3(horizontalMovement, 0.0f, verticalMovement);
    }

    public static Vector3 GetInputForRotation()
    {
        if (!inputAvailable)
            return Vector3.zero;

        float verticalLook = player.GetAxis(InputAction.CameraVertical);
        float horizontalLook = player.GetAxis(InputAction.CameraHorizontal);
                
        if (gamepad)
        {
            // The settings multiplier is applied before the invert flag.
            verticalLook *= settings.gamepadLookMultiplierVertical;
            horizontalLook *= settings.gamepadLookMultiplierHorizontal;
                
            verticalLook *= gamepadLookSensitivityVertical;
            if (gamepadLookInvertVertical)
                verticalLook *= -1.0f;
                    
            horizontalLook *= gamepadLookSensitivityHorizontal;
        }
        else
        {
            verticalLook *= settings.keyboardLookMultiplierVertical;
            horizontalLook *= settings.keyboardLookMultiplierHorizontal;
                
            verticalLook *= keyboardLookSensitivityVertical;
            if (keyboardLookInvertVertical)
                verticalLook *= -1.0f;
                    
            horizontalLook *= keyboardLookSensitivityHorizontal;

            // Mouse look is added on top of keyboard look, and only while the middle button is
            // held.
            if (player.GetButton(InputAction.MouseMiddle))
            {
                float mouseLookVertical = player.GetAxis(InputAction.MouseVertical);
                float mouseLookHorizontal = player.GetAxis(InputAction.MouseHorizontal);

                mouseLookVertical *= settings.mouseLookMultiplierVertical;
                mouseLookHorizontal *= settings.mouseLookMultiplierHorizontal;

                mouseLookVertical *= mouseLookSensitivityVertical;
                if (mouseLookInvertVertical)
                    mouseLookVertical *= -1.0f;

                mouseLookHorizontal *= mouseLookSensitivityHorizontal;

                verticalLook += mouseLookVertical;
                horizontalLook += mouseLookHorizontal;
            }
        }

        // Vertical look goes into x and horizontal look into y.
        return new Vector3(verticalLook, horizontalLook, 0.0f);
    }

    public static float GetInputForZoom()
    {
        if (!inputAvailable)
            return 0.0f;

        float zoom = -player.GetAxis(InputAction.CameraZoom);

        if (gamepad)
        {
            zoom *= settings.gamepadZoomMultiplier;
            zoom *= gamepadZoomSensitivity;

            //Disabling zoom if in timeline focus 
            var input = Contexts.sharedInstance.input;
            // Only gamepad zoom is zeroed when combat has the timeline focused; mouse zoom is not
            // affected.
            if (IDUtility.IsGameState("combat") && input.isTimelineFocused)
            {
                zoom = 0f;
            }
        }
        else
        {
            zoom *= settings.mouseZoomMultiplier;
            zoom *= mouseZoomSensitivity;
        }

        return zoom;
    }

    private void LoadSettings()
    {
        // May return null, which Awake handles by creating default settings.
        settings = UtilitiesYAML.LoadDataFromFile<InputHelperSettings>("Configs/Systems", "input.yaml", true, true);
    }

    private void SaveSettings()
    {
        UtilitiesYAML.SaveDataToFile("Configs/Systems", "input.yaml", settings, true);
    }
}
