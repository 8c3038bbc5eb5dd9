/*
 * Holds the player's option selections and input bindings, loads and repairs them from YAML files
 * in the settings folder, and pushes them into the running game. LoadData reads options.yaml, or
 * upgrades the older settings.yaml when that is absent, and reconciles each entry against the
 * DataContainerGameSetting database. ApplyEverything sends every selection through ApplyOption to
 * the delegate registered for its key in Initialize, then rebuilds the Rewired maps from the
 * stored InputMap entries. Initialize and LoadData run lazily on first apply, guarded by static
 * flags, and SaveData writes the files back.
 */
using System.Text;
using System;
using UnityEngine;
using System.Collections.Generic;
using QFSW.QC;
using Rewired;

namespace PhantomBrigade.Data
{
    public static class SettingUtility
    {
        /// <summary>
        /// Reports demo mode from the debug forceDemoMode flag alone; nothing else in this class
        /// feeds into it.
        /// </summary>
        public static bool demoMode
        {
        	get
        	{
	        	bool demoModeDebug = DataShortcuts.debug.forceDemoMode;
	        	
	        	return demoModeDebug;
        	}
        }
        
        // See also: ApplyEverything
        
        private static bool loaded = false;
        /// <summary>
        /// Both flags gate lazy setup: ApplyOption and ApplyEverything call Initialize and LoadData
        /// themselves while these are false, so callers need no explicit startup order.
        /// </summary>
        private static bool initialized = false;
    
        /// <summary>
        /// Maps each setting key to the method that applies a raw string value. ApplyOption rejects
        /// keys that are absent here, so a database setting without an entry is stored and saved
        /// but never applied.
        /// </summary>
        private static Dictionary<string, SettingImplementationDelegate> implementations;
        private static Dictionary<string, SettingImplementationDifficultyDelegate> implementationsDifficulty;
        
        // type is the setting ID (first column in UI table), value is the raw value, sorted in alphabetical order by type string
        private static SortedDictionary<string, string> selections;
        /// <summary>
        /// Scratch set shared by LoadData and UpdateRewiredMapFromSerializedMap. It collects keys
        /// during enumeration so they can be removed afterwards, because a SortedDictionary can't
        /// be modified while it is being enumerated.
        /// </summary>
        private static HashSet<string> keysToRemove = new HashSet<string>();
        private static SortedDictionary<string, string> selectionEdits = new SortedDictionary<string, string>();
        
        // stores serialized input mappings which are used to update rewired control maps
        private static SortedDictionary<string, InputMap> inputMappings;
        /// <summary>
        /// Output list handed out by RemoveInputMappingDuplicates. Each call clears it, so callers
        /// must read its contents before making the next call.
        /// </summary>
        private static List<string> inputMappingKeysCleared = new List<string>();

        private static StringBuilder sbAsn = new StringBuilder();
        /// <summary>
        /// Reused by Print, so each call overwrites the text built by the previous one. The string
        /// that Print returns is its own copy.
        /// </summary>
        private static StringBuilder sb = new StringBuilder();
        
        private const bool demoModeInternal = false;
        
        /// <summary>
        /// The older file stores an integer per key. It is only ever read, as the source for a
        /// one-time upgrade when options.yaml is missing.
        /// </summary>
        private const string filenameOld = "settings.yaml";
        private const string filename = "options.yaml";
        /// <summary>
        /// Input bindings file, read and written only when input remapping is enabled in the debug
        /// data.
        /// </summary>
        private const string filenameInput = "input.yaml";

        /// <summary>
        /// Text forms the parsers below match against: booleans compare to this case-insensitively,
        /// and vectors must be wrapped in parentheses with components split on commas.
        /// </summary>
        private const string boolStringTrue = "true";
        private const string vectorParenthesesStart = "(";
        private const string vectorParenthesesEnd = ")";
        private const char vectorSeparator = ',';

        /// <summary>
        /// Stores the main display's native size as the resolution selection and applies it at
        /// once. For a 1920x1080 screen the value is "(1920, 1080)", which TryParseVector2 accepts:
        /// the parentheses are stripped, and NumberStyles.Float allows the space before 1080. It is
        /// only called from LoadData right after selections is created empty, so the Add branch is
        /// the one taken there.
        /// </summary>
        private static void AutoDetectResolution()
        {
            float resolutionX = Display.main.systemWidth;
            float resolutionY = Display.main.systemHeight;
            string keyValue = $"({resolutionX}, {resolutionY})";
            
            if (selections.TryGetValue("display_resolution", out string keyRawOld))
                selections["display_resolution"] = keyValue;
            else
                selections.Add("display_resolution", keyValue);
                
            // Goes through the full ApplyOption path. That path doesn't start another load,
            // because LoadData sets loaded before it calls this.
            ApplyOption("display_resolution", keyValue);
            Debug.Log($"Applying display_resolution settings for auto detected resolution: {keyValue}");
        }
        
        /// <summary>
        /// Builds a fresh registry on every call, so calling it again just replaces the dictionary.
        /// Dictionary.Add would throw only if the same key appeared twice in this list. Keys must
        /// match setting keys in the database for ApplyOption to reach them.
        /// </summary>
        public static void Initialize()
        {
            initialized = true;
            
            implementations = new Dictionary<string, SettingImplementationDelegate>();
            implementations.Add("display_fps_limit", SettingImplementations.Display_FramerateLimit);
            implementations.Add("display_mode", SettingImplementations.Display_Mode);
            implementations.Add("display_resolution", SettingImplementations.Display_Resolution);
            implementations.Add("display_sync", SettingImplementations.Display_Sync);
            implementations.Add("display_ui_scaling", SettingImplementations.Display_UI_Scaling);
            implementations.Add("display_ui_constraint", SettingImplementations.Display_UI_Constraint);
            implementations.Add("graphics_antialiasing", SettingImplementations.Graphics_AntiAliasing);
            implementations.Add("graphics_filter_brightness", SettingImplementations.Graphics_FilterBrightness);
            implementations.Add("graphics_filter_contrast", SettingImplementations.Graphics_FilterContrast);
            implementations.Add("graphics_pps_ao", SettingImplementations.Graphics_PostprocessingAO);
            implementations.Add("graphics_pps_bloom", SettingImplementations.Graphics_PostprocessingBloom);
            implementations.Add("graphics_pps_blur", SettingImplementations.Graphics_PostprocessingBlur);
            implementations.Add("graphics_pps_chromatic", SettingImplementations.Graphics_PostprocessingChromatic);
            implementations.Add("graphics_shadow_quality", SettingImplementations.Graphics_ShadowQuality);
            implementations.Add("graphics_texture_filtering", SettingImplementations.Graphics_TextureFiltering);
            implementations.Add("graphics_texture_quality", SettingImplementations.Graphics_TextureQuality);
            implementations.Add("graphics_pool_limit", SettingImplementations.Graphics_Pool_Limit);
            implementations.Add("graphics_replay_sampling_frequency", SettingImplementations.Graphics_Replay_SamplingFrequency);
            
            implementations.Add("game_language", SettingImplementations.Game_Language);
            implementations.Add("game_analytics", SettingImplementations.Game_Analytics);
            implementations.Add("game_combat_targeting_detailed", SettingImplementations.Game_Combat_TargetingDetailed);
            implementations.Add("game_combat_damage_numbers", SettingImplementations.Game_Combat_DamageNumbers);
            implementations.Add("game_combat_time_reset", SettingImplementations.Game_Combat_TimeReset);
            implementations.Add("game_combat_time_from_paths", SettingImplementations.Game_Combat_TimeFromPaths);
            implementations.Add("game_combat_event_log", SettingImplementations.Game_Combat_EventLog);
            implementations.Add("game_combat_prediction_projectiles", SettingImplementations.Game_Combat_PredictionProjectiles);
            implementations.Add("game_combat_prediction_decals", SettingImplementations.Game_Combat_PredictionDecals);
            
            implementations.Add("audio_volume_main", SettingImplementations.Audio_MainVolume);
            implementations.Add("audio_volume_music", SettingImplementations.Audio_MusicVolume);
            implementations.Add("audio_volume_sound", SettingImplementations.Audio_SoundVolume);
            implementations.Add("audio_volume_voice", SettingImplementations.Audio_VoiceVolume);
            implementations.Add("audio_mode_mono", SettingImplementations.Audio_ModeMono);
            implementations.Add("audio_mode_compressed", SettingImplementations.Audio_ModeCompressed);

            implementations.Add("input_gamepad_look_sensitivity_vertical", SettingImplementations.Input_GamepadLookSensitivityVertical);
            implementations.Add("input_gamepad_look_sensitivity_horizontal", SettingImplementations.Input_GamepadLookSensitivityHorizontal);
            implementations.Add("input_gamepad_look_invert_vertical", SettingImplementations.Input_GamepadLookInvertVertical);
            implementations.Add("input_gamepad_move_sensitivity", SettingImplementations.Input_GamepadMoveSensitivity);
            implementations.Add("input_gamepad_zoom_sensitivity", SettingImplementations.Input_GamepadZoomSensitivity);
            implementations.Add("input_gamepad_scrub_sensitivity", SettingImplementations.Input_GamepadScrubSensitivity);
            
            implementations.Add("input_mouse_edge_scrolling", SettingImplementations.Input_MouseEdgeScrolling);
            implementations.Add("input_mouse_lock_to_window", SettingImplementations.Input_MouseLockToWindow);
            implementations.Add("input_mouse_look_sensitivity_vertical", SettingImplementations.Input_MouseLookSensitivityVertical);
            implementations.Add("input_mouse_look_sensitivity_horizontal", SettingImplementations.Input_MouseLookSensitivityHorizontal);
            implementations.Add("input_mouse_look_invert_vertical", SettingImplementations.Input_MouseLookInvertVertical);
            implementations.Add("input_mouse_move_sensitivity", SettingImplementations.Input_MouseMoveSensitivity);
            implementations.Add("input_mouse_zoom_sensitivity", SettingImplementations.Input_MouseZoomSensitivity);
            
            implementations.Add("input_keyboard_look_sensitivity_vertical", SettingImplementations.Input_KeyboardLookSensitivityVertical);
            implementations.Add("input_keyboard_look_sensitivity_horizontal", SettingImplementations.Input_KeyboardLookSensitivityHorizontal);
            implementations.Add("input_keyboard_look_invert_vertical", SettingImplementations.Input_KeyboardLookInvertVertical);
            implementations.Add("input_keyboard_move_sensitivity", SettingImplementations.Input_KeyboardMoveSensitivity);
            implementations.Add("input_keyboard_zoom_sensitivity", SettingImplementations.Input_KeyboardZoomSensitivity);
            
            implementations.Add("access_flashing_reduction", SettingImplementations.Accessibility_FlashingReduction);
            implementations.Add("access_overworld_glitch_effect", SettingImplementations.Accessibility_OverworldGlitchEffect);
            implementations.Add("access_main_menu_video", SettingImplementations.Accessibility_MainMenuVideo);
            implementations.Add("access_base_motion", SettingImplementations.Accessibility_BaseMotion);
        }

        /// <summary>
        /// Returns the parsed value itself rather than a success flag. The result is true only for
        /// "true" in any letter case, and false for everything else, including null, "1" or "yes".
        /// </summary>
        public static bool TryParseBool(string valueRaw)
        {
            return String.Compare(valueRaw, boolStringTrue, StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// Parses with the invariant culture, so a saved value reads the same under any system
        /// locale. On failure it logs the raw text, returns false and leaves value at 0.
        /// </summary>
        public static bool TryParseInt(string valueRaw, out int value)
        {
            var conversionSuccess = Int32.TryParse(valueRaw, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out value);
            if (!conversionSuccess)
            {
                Debug.LogWarning("Failed to parse int - can't use raw value " + valueRaw);
                return false;
            }

            return true;
        }

        /// <summary>
        /// The invariant culture makes "0.75" parse with a dot as the decimal mark on every
        /// machine. NumberStyles.Float also accepts surrounding spaces, a sign and exponents such
        /// as "1e-3". On failure value is 0 and false is returned after a warning.
        /// </summary>
        public static bool TryParseFloat(string valueRaw, out float value)
        {
            var conversionSuccess = Single.TryParse(valueRaw, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value);
            if (!conversionSuccess)
            {
                Debug.LogWarning("Failed to parse float - can't use raw value " + valueRaw);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Expects text in the form "(x, y)", and valueRaw must not be null. The parentheses are
        /// required and exactly one comma must remain once they are removed: "(1,2,3)" fails on the
        /// count and "1,2" fails on the missing brackets. value stays Vector2.zero on every
        /// failure.
        /// </summary>
        public static bool TryParseVector2(string valueRaw, out Vector2 value)
        {
            value = Vector2.zero;

            if (valueRaw.StartsWith(vectorParenthesesStart) && valueRaw.EndsWith(vectorParenthesesEnd))
            {
                // Drops the first and last characters, which the check above proved are the
                // brackets, so "(0.5, 2)" becomes "0.5, 2".
                valueRaw = valueRaw.Substring(1, valueRaw.Length - 2);
            }
            else
            {
                Debug.LogWarning("Failed to parse Vector2 - can't use raw value " + valueRaw + " with missing parentheses");
                return false;
            }

            var valueStrings = valueRaw.Split(vectorSeparator);
            if (valueStrings.Length != 2)
            {
                Debug.LogWarning("Failed to parse Vector2 - can't use raw value " + valueRaw + " with invalid number of elements");
                return false;
            }

            // Each part may keep the space that followed the comma. NumberStyles.Float permits
            // leading and trailing white space, so " 2" parses as 2.
            var conversionSuccess1 = Single.TryParse(valueStrings[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float value1);
            var conversionSuccess2 = Single.TryParse(valueStrings[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float value2);

            if (!conversionSuccess1 || !conversionSuccess2)
            {
                Debug.LogWarning("Failed to parse Vector2 - can't use one of the components of raw value " + valueRaw);
                return false;
            }

            value = new Vector2(value1, value2);
            return true;
        }

        /// <summary>
        /// Follows the same rules as TryParseVector2 but needs exactly three comma-separated parts,
        /// as in "(1, 0, -2.5)". Vector2.zero converts implicitly to a Vector3 with z of 0, so
        /// value is the zero vector on each failure path.
        /// </summary>
        public static bool TryParseVector3(string valueRaw, out Vector3 value)
        {
            value = Vector2.zero;

            if (valueRaw.StartsWith(vectorParenthesesStart) && valueRaw.EndsWith(vectorParenthesesEnd))
            {
                valueRaw = valueRaw.Substring(1, valueRaw.Length - 2);
            }
            else
            {
                Debug.LogWarning("Failed to parse Vector3 - can't use raw value " + valueRaw + " with missing parentheses");
                return false;
            }

            var valueStrings = valueRaw.Split(vectorSeparator);
            if (valueStrings.Length != 3)
            {
                Debug.LogWarning("Failed to parse Vector3 - can't use raw value " + valueRaw + " with invalid number of elements");
                return false;
            }

            var conversionSuccess1 = Single.TryParse(valueStrings[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float value1);
            var conversionSuccess2 = Single.TryParse(valueStrings[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float value2);
            var conversionSuccess3 = Single.TryParse(valueStrings[2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float value3);

            if (!conversionSuccess1 || !conversionSuccess2 || !conversionSuccess3)
            {
                Debug.LogWarning("Failed to parse Vector3 - can't use one of the components of raw value " + valueRaw);
                return false;
            }

            value = new Vector3(value1, value2, value3);
            return true;
        }

        /// <summary>
        /// Writes every current key/value pair to the Quantum Console. Selections must already have
        /// been loaded.
        /// </summary>
        public static void PrintSelections()
        {
            string output = selections.ToStringFormattedKeyValuePairs();
            QuantumConsole.Instance.LogToConsole("Current game settings:\n" + output, true);
        }

        /// <summary>
        /// Returns the live dictionary, not a copy, so a caller's edits change what SaveData writes
        /// and what ApplyEverything applies.
        /// </summary>
        public static SortedDictionary<string, string> GetSelections()
        {
            return selections;
        }

        /// <summary>
        /// Also returns the live dictionary. It can still be null before input bindings have been
        /// loaded or reset.
        /// </summary>
        public static SortedDictionary<string, InputMap> GetInputMappings()
        {
            return inputMappings;
        }

        /// <summary>
        /// Writes whatever the two dictionaries hold at call time. The input file is written only
        /// when remapping is enabled, and nothing is applied here.
        /// </summary>
        public static void SaveData()
        {
            string folderPath = DataPathHelper.GetSettingsFolder();
            
            UtilitiesYAML.SaveDataToFile(folderPath, filename, selections, false);
            
            if (DataShortcuts.debug.enableInputRemapping)
                UtilitiesYAML.SaveDataToFile(folderPath, filenameInput, inputMappings, false);
        }

        /// <summary>
        /// Replaces the in-memory selections from disk and repairs them in a fixed order: load or
        /// upgrade, then drop keys with no definition, then fill empty, invalid or missing values
        /// from defaults. Each repair sets a flag that schedules SaveData, so the file is rewritten
        /// only when something changed. With an empty database, selections stays null and the
        /// method returns early; loaded is already true, so the ApplyOption overloads won't retry
        /// the load.
        /// </summary>
        public static void LoadData()
        {
            // Loads and, if required, corrects local selections for each option 
        
            selections = null;
            // Set before any work, so the ApplyOption call inside AutoDetectResolution doesn't
            // start a second, recursive LoadData.
            loaded = true;
            
            var implementationsSetting = DataMultiLinker<DataContainerGameSetting>.data;
            if (implementationsSetting == null || implementationsSetting.Count == 0)
            {
                Debug.LogWarning("Failed to load user game settings, no definitions found in the database");
                return;
            }

            bool applyDefaults = false;
            bool fixInputMapFile = false;
            string folderPath = DataPathHelper.GetSettingsFolder();
            
            // Selections
            selections = UtilitiesYAML.LoadDataFromFile<SortedDictionary<string, string>>(folderPath, filename, false, false);
            // When remapping is disabled the input file isn't read, and inputMappings keeps
            // whatever it held before.
            if (DataShortcuts.debug.enableInputRemapping)
                inputMappings = UtilitiesYAML.LoadDataFromFile<SortedDictionary<string, InputMap>>(folderPath, filenameInput, false, false);
            
            // Selections - attempted load failure recovery options
            if (selections == null)
            {
                // When nothing was loaded, this empty dictionary is filled by resolution
                // auto-detection, then the old-format upgrade, then the defaults pass below.
                selections = new SortedDictionary<string, string>();

                if (DataShortcuts.sim.autoResolution)
                    AutoDetectResolution();
                
                // Forces a re-save, so options.yaml gets created even if every value ends up at
                // its default.
                applyDefaults = true;
                Debug.LogWarning("Failed to load user game settings at " + folderPath + " due to missing file " + filename);

                // Each old integer is turned into a string and looked up in its definition's
                // upgrades table. An old entry with value 2, for example, takes the upgrade stored
                // under "2" as its new raw value. Entries whose key, table or mapping is missing
                // are skipped with a warning.
                var optionsOld = UtilitiesYAML.LoadDataFromFile<Dictionary<string, int>>(folderPath, filenameOld, false, false);
                if (optionsOld != null)
                {
                    Debug.LogWarning(
                        $"Attempting to upgrade game settings to new format using old config with {optionsOld.Count} entries:\n" +
                        $"{optionsOld.ToStringFormattedKeyValuePairs(true)}");

                    foreach (var optionsOldKVP in optionsOld)
                    {
                        var optionsOldKey = optionsOldKVP.Key;
                        var optionsOldValueRaw = optionsOldKVP.Value.ToString();

                        if (!implementationsSetting.ContainsKey(optionsOldKey))
                        {
                            Debug.LogWarning("Failed to upgrade old selection with key " + optionsOldKey + " - no definition for that key found in the database");
                            continue;
                        }

                        var implementationSettingValue = implementationsSetting[optionsOldKey];
                        if (implementationSettingValue.upgrades == null || implementationSettingValue.upgrades.Count == 0)
                        {
                            Debug.LogWarning("Failed to upgrade old selection with key " + optionsOldKey + " - that definition doesn't contain any upgrade information");
                            continue;
                        }

                        if (!implementationSettingValue.upgrades.ContainsKey(optionsOldValueRaw))
                        {
                            Debug.LogWarning("Failed to upgrade old selection with key " + optionsOldKey + " - level key " + optionsOldValueRaw + " not present in upgrade dictionary:\n" +
                                implementationSettingValue.upgrades.ToStringFormattedKeyValuePairs(true));
                            continue;
                        }

                        string implementationSettingValueNew = implementationSettingValue.upgrades[optionsOldValueRaw];
                        if (String.IsNullOrEmpty(implementationSettingValueNew))
                        {
                            Debug.LogWarning("Failed to upgrade old selection with key " + optionsOldKey + " - level key " + optionsOldValueRaw + " has upgrade entry but it's null or empty");
                            continue;
                        }

                        Debug.LogWarning("Successfully upgraded old selection with key " + optionsOldKey + " - level key " + optionsOldValueRaw + " maps to new raw value " + implementationSettingValueNew);
                        // The indexer replaces a key that resolution auto-detection may already
                        // have added.
                        selections[optionsOldKey] = implementationSettingValueNew;
                    }
                }
            }
            
            // Missing bindings are rebuilt from the action defaults and flagged, so the input file
            // is written out together with the options.
            if (DataShortcuts.debug.enableInputRemapping && inputMappings == null)
            {
                ResetInputMappings();
                fixInputMapFile = true;
            }
            
            // Selections - remove invalid and add missing entries
            keysToRemove.Clear();
            // Keys are only collected here and removed in the next loop, because removing from
            // selections during this enumeration would throw.
            foreach (var selectionKVP in selections)
            {
                var selectionKey = selectionKVP.Key;
                
                if (!implementationsSetting.ContainsKey(selectionKey))
                {
                    Debug.LogWarning("Removing selection with key " + selectionKey + " from loaded settings - found no definition matching that key");
                    keysToRemove.Add(selectionKey);
                    applyDefaults = true;
                    continue;
                }
            }

            if (keysToRemove.Count > 0)
            {
                foreach (var selectionKeyToRemove in keysToRemove)
                {
                    selections.Remove(selectionKeyToRemove);
                }
            }
            
            // Check all selections against the database itself
            foreach (var implementationSettingKVP in implementationsSetting)
            {
                var implementationSettingKey = implementationSettingKVP.Key;
                var implementationSetting = implementationSettingKVP.Value;

                // Checks each definition in turn: an existing selection is validated, and a
                // missing one is added from valueDefault. After this pass, every definition with a
                // non-empty default has a selection.
                if (selections.ContainsKey(implementationSettingKey))
                {
                    var implementationSettingValueRaw = selections[implementationSettingKey];
                    
                    // ApplyOption rejects an empty string, so an empty stored value is replaced by
                    // the default here.
                    if (String.IsNullOrEmpty(implementationSettingValueRaw))
                    {
                        Debug.LogWarning("Loaded option " + implementationSettingKey + " value is null or empty, resetting to default: " + implementationSetting.valueDefault);
                        selections[implementationSettingKey] = implementationSetting.valueDefault;
                        applyDefaults = true;
                    }
                    // Switch to default level if user has a raw value that's no longer supported
                    else if (implementationSetting.mode == SettingMode.String && implementationSetting.levelsUsedForInput)
                    {
                        // For level-based settings the stored value is a level key. An unknown key
                        // is swapped for the default only when the default is itself a valid
                        // level; otherwise the stale key stays and ApplyOption rejects it later.
                        // For example, with levels "low" and "high", default "high" and a stored
                        // "ultra", the selection becomes "high".
                        if (implementationSetting.levels == null || implementationSetting.levels.Count == 0)
                        {
                            Debug.LogWarning("Loaded option " + implementationSettingKey + " value " + implementationSettingValueRaw + " is a level key, but definition contains no levels");
                        }
                        else if (!implementationSetting.levels.ContainsKey(implementationSettingValueRaw))
                        {
                            if (!String.IsNullOrEmpty(implementationSetting.valueDefault) && implementationSetting.levels.ContainsKey(implementationSetting.valueDefault))
                            {
                                Debug.Log("Loaded option " + implementationSettingKey + " value " + implementationSettingValueRaw + " can't be used as a level key (key not found) " +
                                    "| Valid keys: " + implementationSetting.levels.Keys.ToStringFormatted(false, null, true) + " " + 
                                    "| Changing to default level: " + implementationSetting.valueDefault);
                                
                                selections[implementationSettingKey] = implementationSetting.valueDefault;
                                applyDefaults = true;
                            }
                        }
                    }
                }
                else
                {
                    // Add default if loaded selections haven't defined this setting yet
                    var logStringDefault = implementationSetting.valueDefault;
                    // Definitions without a default get no selection at all, so ApplyEverything
                    // skips them.
                    if (String.IsNullOrEmpty(logStringDefault))
                    {
                        Debug.LogWarning($"Encountered option {implementationSettingKey} with no current selection, but couldn't add a selection: raw value is null or empty | Levels used for input: {implementationSetting.levelsUsedForInput}");
                        continue;
                    }
                    
                    selections.Add(implementationSettingKey, implementationSetting.valueDefault);
                    applyDefaults = true;
                }
            }
            
            // Re-save only if anything was changed on load
            if (applyDefaults || fixInputMapFile)
            {
                Debug.LogWarning("Re-saving selections or inputs file due to changes on load (due to upgrading, removing unrecognized values or adding default values)");
                // Co.DelayFrames runs SaveData five frames later instead of inside this call.
                // Because SaveData reads the dictionaries when it runs, edits made to selections
                // during those frames are saved too.
                Co.DelayFrames(5, SaveData);
            }
        }

        /// <summary>
        /// Overwrites every selection that differs from its definition's valueDefault and adds
        /// missing keys along the way; selections must already exist. Keys with no definition are
        /// left alone. Nothing is applied or saved here, so ApplyOption or ApplyEverything, plus
        /// SaveData, must follow. A missing key whose default is null compares equal (null == null)
        /// and is not added.
        /// </summary>
        public static void ResetSelections()
        {
            var options = DataMultiLinker<DataContainerGameSetting>.data;
            if (options == null || options.Count == 0)
            {
                Debug.LogWarning("Failed to reset selections for game settings, no definitions found in the database");
                return;
            }
            
            foreach (var optionKVP in options)
            {
                var optionKey = optionKVP.Key;
                var optionDefaultValueRaw = optionKVP.Value.valueDefault;
                string selectedValueRaw = selections.ContainsKey(optionKey) ? selections[optionKey] : null;
                
                if (selectedValueRaw != optionDefaultValueRaw)
                {
                    Debug.LogWarning("Replaced setting " + optionKey + " with default value: " + selectedValueRaw + " -> " + optionDefaultValueRaw);
                    selections[optionKey] = optionDefaultValueRaw;
                }
            }
        }
        
        // Buttons only
        public static void RemoveInputMappingDuplicates(string actionKeyPreserved, out List<string> actionKeysModified)
        {
            // The out list is the static inputMappingKeysCleared, emptied on every call. The early
            // returns below therefore hand back an empty list.
            actionKeysModified = inputMappingKeysCleared;
            actionKeysModified.Clear();

            if (String.IsNullOrEmpty(actionKeyPreserved))
                return;
                
            if (!inputMappings.TryGetValue(actionKeyPreserved, out var inputMapPreserved))
                return;
            
            // The preserved action's definition supplies the group and subgroup that limit which
            // other actions count as conflicts. Without it, nothing is changed.
            DataContainerInputAction keyCheckDefinition = DataMultiLinker<DataContainerInputAction>.GetEntry(actionKeyPreserved, true);
            
            if (keyCheckDefinition == null)
                return;
            
            var keyGroup = keyCheckDefinition.group;
            var keySubGroup = keyCheckDefinition.subGroup;
            
            int k = inputMapPreserved.keyboard;
            int m = inputMapPreserved.mouse;
            int g = inputMapPreserved.gamepad;

            // Negative values mean the device slot is unbound, and unbound slots never conflict,
            // so two actions that both hold -1 are left alone.
            bool keyK = k >= 0;
            bool keyM = m >= 0;
            bool keyG = g >= 0;

            // These controllers are used only to turn element IDs into readable names for the
            // warnings below.
            var rewiredControllerK = ReInput.controllers.GetController(ControllerType.Keyboard, 0);
            var rewiredControllerM = ReInput.controllers.GetController(ControllerType.Mouse, 0);
            var rewiredControllerG = ReInput.controllers.GetController(ControllerType.Joystick, 0);

            // Ignore the preserved key itself and any key that isn't in the same group and subgroup
            foreach (var inputOtherKVP in inputMappings)
            {
                var inputOther = inputOtherKVP.Value;
                var actionKeyOther = inputOtherKVP.Key;
                
                if (actionKeyOther == actionKeyPreserved)
                    continue;
                
                // Actions without a definition are skipped rather than treated as conflicting.
                DataContainerInputAction mapCheckDefinition = DataMultiLinker<DataContainerInputAction>.GetEntry(actionKeyOther, false);

                if (mapCheckDefinition == null)
                    continue;

                if (mapCheckDefinition.group != keyGroup || mapCheckDefinition.subGroup != keySubGroup)
                    continue;

                bool conflictModified = false;
                
                if (keyK && inputOther.keyboard == k)
                {
                    var kPre = inputOther.keyboard;
                    // The edit lands on the InputMap object stored in inputMappings, so that
                    // action's keyboard binding is cleared in place.
                    inputOther.keyboard = -1;
                    conflictModified = true;

                    UnityEngine.Debug.LogWarning($"Erasing keyboard mapping for {actionKeyOther} ({kPre}, {GetValueTextForMapping(kPre, rewiredControllerK)}) due to conflict with {actionKeyPreserved}");
                }

                if (keyM && inputOther.mouse == m)
                {
                    var mPre = inputOther.mouse;
                    inputOther.mouse = -1;
                    conflictModified = true;

                    UnityEngine.Debug.LogWarning($"Erasing mouse mapping for {actionKeyOther} ({mPre}, {GetValueTextForMapping(mPre, rewiredControllerM)}) due to conflict with {actionKeyPreserved}");
                }
                
                if (keyG && inputOther.gamepad == g)
                {
                    var gPre = inputOther.gamepad;
                    inputOther.gamepad = -1;
                    conflictModified = true;

                    UnityEngine.Debug.LogWarning($"Erasing gamepad mapping for {actionKeyOther} ({gPre}, {GetValueTextForMapping(gPre, rewiredControllerG)}) due to conflict with {actionKeyPreserved}");
                }

                if (conflictModified)
                    actionKeysModified.Add(actionKeyOther);
            }
        }
        
        // Buttons only
        public static void ResetInputMappings()
        {
            if (inputMappings == null)
                inputMappings = new SortedDictionary<string, InputMap>();
            else
                inputMappings.Clear();
            
            SortedDictionary <string, DataContainerInputAction> definitionsData = DataMultiLinker<DataContainerInputAction>.data;
            UnityEngine.Debug.LogWarning($"Attempting to fill missing input mappings using defaults from {definitionsData.Count} defined input actions");
            
            foreach (var definitionKVP in definitionsData)
            {
                var actionKey = definitionKVP.Key;
                var definition = definitionKVP.Value;

                InputMap inputMap = new InputMap()
                {
                    keyboard = definition.defaultValueKeyboard, 
                    mouse = definition.defaultValueMouse, 
                    gamepad = definition.defaultValueGamepad, 
                };
                
                // Add can't collide here, because the dictionary was just emptied and the
                // definition keys are unique.
                inputMappings.Add(actionKey, inputMap);
            }
        }

        public static void UpdateSerializedMapFromRewiredMap()
        {
        }
        
        /// <summary>
        /// Makes the player's Rewired maps match inputMappings. Unknown actions are dropped and
        /// missing ones get defaults; then the first keyboard, mouse and joystick maps lose all
        /// element maps and are refilled from the stored IDs. Gamepad bindings are written only in
        /// developer mode, so otherwise the joystick map stays empty after the clear. Input hints
        /// are refreshed at the end so prompts show the new bindings.
        /// </summary>
        public static void UpdateRewiredMapFromSerializedMap()
        {
            var developerMode = DataShortcuts.debug.developerMode;

            var actionDefinitions = DataMultiLinker<DataContainerInputAction>.data;
            var keyboardMapOriginal = InputHelper.player.controllers.maps.GetMaps(ControllerType.Keyboard, 0);
            // Only the first map of each controller type is rebuilt. A device with no map yields
            // null, and AssignToMap then does nothing for it.
            var keyboardMap = (keyboardMapOriginal != null && keyboardMapOriginal.Count > 0) ? keyboardMapOriginal[0] : null;
            var mouseMapOriginal = InputHelper.player.controllers.maps.GetMaps(ControllerType.Mouse, 0);
            var mouseMap = (mouseMapOriginal != null && mouseMapOriginal.Count > 0) ? mouseMapOriginal[0] : null;
            var gamepadMapOriginal = InputHelper.player.controllers.maps.GetMaps(ControllerType.Joystick, 0);
            var gamepadMap = (gamepadMapOriginal != null && gamepadMapOriginal.Count > 0) ? gamepadMapOriginal[0] : null;
            
            // LoadData fills inputMappings only when remapping is enabled, so otherwise the first
            // call here builds it from defaults.
            if (inputMappings == null)
                ResetInputMappings();
            
            // Remove mappings for actions that are no longer defined in the database
            keysToRemove.Clear();
            foreach (var inputMapKVP in inputMappings)
            {
                var inputMapActionKey = inputMapKVP.Key;
                
                if (!actionDefinitions.ContainsKey(inputMapActionKey))
                {
                    UnityEngine.Debug.LogWarning("Input: Detected unrecognized action key " + inputMapActionKey + " in loaded input mappings, removing it...");
                    keysToRemove.Add(inputMapActionKey);
                    continue;
                }
            }

            // Removal happens after the enumeration for the same reason as in LoadData.
            foreach (var keyToRemove in keysToRemove)
            {
                inputMappings.Remove(keyToRemove);
            }
            
            // Add missing actions
            foreach (var actionDefinitionKVP in actionDefinitions)
            {
                var actionKey = actionDefinitionKVP.Key;
                var actionDefinition = actionDefinitionKVP.Value;
                
                if (!inputMappings.ContainsKey(actionKey))
                {
                    UnityEngine.Debug.LogWarning("Input: Detected missing action key " + actionKey + " in loaded input mappings, adding it...");
                    
                    InputMap newInputMap = new InputMap();
                    newInputMap.keyboard = actionDefinition.defaultValueKeyboard;
                    newInputMap.mouse = actionDefinition.defaultValueMouse;
                    newInputMap.gamepad = actionDefinition.defaultValueGamepad;
                    inputMappings.Add(actionKey, newInputMap);
                }
            }

            // Clearing first leaves the rebuilt maps holding exactly the bindings in
            // inputMappings, with nothing left over from earlier assignments.
            if (keyboardMap != null)
                keyboardMap.ClearElementMaps();
            if (mouseMap != null)
                mouseMap.ClearElementMaps();
            if (gamepadMap != null)
                gamepadMap.ClearElementMaps();

            foreach (var inputMapKVP in inputMappings)
            {
                var actionKey = inputMapKVP.Key;
                // The pruning and filling above guarantee that every key here has a definition, so
                // this indexer always finds one.
                var actionDefinition = actionDefinitions[actionKey];

                var inputMap = inputMapKVP.Value;
                // Keyboard and mouse slots are passed on unconditionally; AssignToMap skips
                // unbound (-1) slots and missing maps.
                AssignToMap(actionDefinition, keyboardMap, inputMap.keyboard);
                AssignToMap(actionDefinition, mouseMap, inputMap.mouse);
                
                if (developerMode)
                    AssignToMap(actionDefinition, gamepadMap, inputMap.gamepad);
            }
            
            CIViewLoader.RefreshInputHints();
        }

        /// <summary>
        /// Creates one element map on map for the given element ID, according to the action's type.
        /// Buttons bind to the positive pole and negative buttons to the negative pole; on a
        /// joystick with buttonAsAxisGamepad, both bind as a full axis instead. Axis actions bind a
        /// full axis with false as the last argument. A null map, a negative ID or any other action
        /// type creates nothing.
        /// </summary>
        private static void AssignToMap(DataContainerInputAction actionDefinition, ControllerMap map, int elementIdentifierID)
        {
            if (map != null)
            {
                int actionID = actionDefinition.actionID;
                            
                if (elementIdentifierID >= 0)
                {
                    if (actionDefinition.type == InputActionType.Button)
                    {
                        if (map.controllerType == ControllerType.Joystick && actionDefinition.buttonAsAxisGamepad)
                        {
                            var inputAssignment = Rewired.ElementAssignment.FullAxisAssignment(elementIdentifierID, actionID, false);
                            map.CreateElementMap(inputAssignment);
                        }
                        else
                        {
                            ElementAssignment inputAssignment = Rewired.ElementAssignment.ButtonAssignment(elementIdentifierID, actionID, Pole.Positive);
                            // Keyboard assignments also carry the key code looked up from the same
                            // ID.
                            if (map.controllerType == ControllerType.Keyboard)
                                inputAssignment.keyboardKey = ReInput.controllers.Keyboard.GetKeyCodeById(elementIdentifierID);
                            map.CreateElementMap(inputAssignment);
                        }
                    }
                    else if (actionDefinition.type == InputActionType.ButtonNegative)
                    {
                        if (map.controllerType == ControllerType.Joystick && actionDefinition.buttonAsAxisGamepad)
                        {
                            // Differs from the Button case only in passing true as the last
                            // argument, matching the Pole.Negative choice in the branch below.
                            var inputAssignment = Rewired.ElementAssignment.FullAxisAssignment(elementIdentifierID, actionID, true);
                            map.CreateElementMap(inputAssignment);
                        }
                        else
                        {
                            ElementAssignment inputAssignment = Rewired.ElementAssignment.ButtonAssignment(elementIdentifierID, actionID, Pole.Negative);
                            if (map.controllerType == ControllerType.Keyboard)
                                inputAssignment.keyboardKey = ReInput.controllers.Keyboard.GetKeyCodeById(elementIdentifierID);
                            map.CreateElementMap(inputAssignment);
                        }
                    }
                    else if (actionDefinition.type == InputActionType.Axis)
                    {
                        var inputAssignment = Rewired.ElementAssignment.FullAxisAssignment(elementIdentifierID, actionID, false);
                        map.CreateElementMap(inputAssignment);
                    }
                }
            }
        }

        /// <summary>
        /// Formats an action element map as three parts joined by separator: the action, the axis
        /// contribution and type, then the element type, index and identifier. The separator
        /// defaults to a newline plus indentation. A null map prints as "null".
        /// </summary>
        public static string Print(this ActionElementMap aem, string separator = "\n    ")
        {
            if (aem == null)
                return "null";
            
            sb.Clear();
            sb.Append($"Action: {aem.actionId} ({aem.actionDescriptiveName})" + separator);
            sb.Append($"Axis: {aem.axisContribution} / {aem.axisType}" + separator);
            sb.Append($"Element: {aem.elementType} / {aem.elementIndex} ({aem.elementIdentifierId}, {aem.elementIdentifierName})");

            return sb.ToString();
        }
        
        /// <summary>
        /// Builds display markup for an action's keyboard binding followed by its mouse binding,
        /// each wrapped in the [sp=b1][b] ... [/b][sp=b2] tags when spriteWrap is true. Gamepad
        /// bindings are never included. An unknown action, edit mode or a Rewired that isn't ready
        /// yields a bold "?". An action with neither keyboard nor mouse bound yields a single
        /// space, wrapped when spriteWrap is set.
        /// </summary>
        public static string GetValueTextForInputAction(string actionKey, bool spriteWrap = true)
        {
            if (DataMultiLinker<DataContainerInputAction>.GetEntry(actionKey, false) == null || !Application.isPlaying || !ReInput.isReady)
            {
                if (spriteWrap)
                    return "[sp=b1][b]?[/b][sp=b2]";
                else
                    return "[b]?[/b]";
            }

            var inputMappings = GetInputMappings();

            var controllerK = ReInput.controllers.GetController(ControllerType.Keyboard, 0);
            var controllerM = ReInput.controllers.GetController(ControllerType.Mouse, 0);
            var controllerG = ReInput.controllers.GetController(ControllerType.Joystick, 0);
            
            string mappings = String.Empty;
            var inputMap = inputMappings.ContainsKey(actionKey) ? inputMappings[actionKey] : null;
            
            if (inputMap != null)
            {
                // -1 marks an unbound slot. Any other value goes to GetValueTextForMapping, which
                // also handles IDs the controller doesn't know.
                if (inputMap.keyboard != -1)
                {
                    var elementTextK = GetValueTextForMapping(inputMap.keyboard, controllerK);
                    
                    if (spriteWrap)
                        mappings += $"[sp=b1][b]{elementTextK}[/b][sp=b2]";
                    else
                        mappings += $"{elementTextK}";
                }
                if (inputMap.mouse != -1)
                {
                    var elementTextM = GetValueTextForMapping(inputMap.mouse, controllerM);
                    
                    if (spriteWrap)
                        mappings += $"[sp=b1][b]{elementTextM}[/b][sp=b2]";
                    else
                        mappings += $"{elementTextM}";
                }
            }

            if (String.IsNullOrEmpty(mappings))    
            {
                if (spriteWrap) 
                    mappings += "[sp=b1] [sp=b2]"; 
                else
                    mappings += " ";
            }
            
            return mappings;
        }
        
        /// <summary>
        /// Turns an element ID into the controller's display name: axes use their full-range
        /// display name and other elements their identifier name. An ID of -1 or a null controller
        /// gives an empty string. An ID the controller doesn't recognise gives a marked-up "?"
        /// followed by the ID, such as "? 999".
        /// </summary>
        public static string GetValueTextForMapping(int id, Controller controller)
        {
            if (id == -1)
                return String.Empty;
            
            if (controller == null)
                return String.Empty;
                
            var ecid = controller.GetElementIdentifierById(id);
            if (ecid == null)
                return $"[ff9999]? {id}[-]";
            
            var element = controller.GetElementById(id);
            if (element == null)
                return $"[ff9999]? {id}[-]";

            if (element.type == ControllerElementType.Axis)
                return ecid.GetDisplayName(element.type, AxisRange.Full);
            else
                return ecid.name;
        }
        
        /// <summary>
        /// Initializes and loads if needed, then pushes every stored selection through ApplyOption
        /// in key order. It then rebuilds the Rewired maps from the stored bindings and, when a
        /// game is loaded, redraws the overworld hotbar. Unlike ApplyOption(key, forceApply), this
        /// ignores the instant flag, so non-instant settings are applied here too.
        /// </summary>
        public static void ApplyEverything()
        {
            if (!initialized)
                Initialize();
            
            if (!loaded)
                LoadData();
            
            foreach (var optionKVP in selections)
                ApplyOption(key: optionKVP.Key, valueRaw: optionKVP.Value);
            
            UpdateRewiredMapFromSerializedMap();
            
            if (IDUtility.IsGameLoaded())
            {
                CIViewOverworldHotbar.ins.RedrawAbilityList();
            }
        }
        
        /// <summary>
        /// Applies the stored selection for key, but only for settings marked instant unless
        /// forceApply is set; the rest wait for ApplyEverything. It returns silently for an empty
        /// key, a key with no definition, no stored value, or no selections yet, so it never causes
        /// a load on its own.
        /// </summary>
        public static void ApplyOption(string key, bool forceApply = false)
        {
            if (String.IsNullOrEmpty(key))
                return;
            
        	var data = DataMultiLinker<DataContainerGameSetting>.GetEntry(key, true);
        	if (data == null)
        		return;
        	
            if (selections == null)
                return;
	
        	if (!selections.ContainsKey(key))
        		return;

            // Reads the value by the definition's key, the same string that is then handed to the
            // other overload.
            var value = selections[data.key];
            
            if (data.instant || forceApply)
            	ApplyOption(data.key, value);
        }
        
        /// <summary>
        /// Runs the registered implementation for key with a raw value, after lazy initialization
        /// and loading. The value isn't written into selections, so callers that want it saved must
        /// update the dictionary themselves. A missing definition, a missing implementation or an
        /// empty value stops it, with at most a log line.
        /// </summary>
        public static void ApplyOption(string key, string valueRaw)
        {
            if (!initialized)
                Initialize();

            if (!loaded)
                LoadData();
        
            var data = DataMultiLinker<DataContainerGameSetting>.GetEntry(key, true);
            if (data == null)
                return;
            
            if (!implementations.ContainsKey(key) || implementations[key] == null)
            {
                Debug.Log("Failed to apply game setting " + key + " due to missing implementation");
                return;
            }
            
            if (String.IsNullOrEmpty(valueRaw))
            {
                Debug.LogWarning("Failed to apply game setting " + key + " due to null or empty value string");
                return;
            }

            // Settings using fixed levels resolve the selected level key to the raw value stored in that level
            if (data.mode == SettingMode.String && data.levelsUsedForInput)
            {
                if (data.levels == null || data.levels.Count == 0)
                {
                    Debug.LogWarning("Failed to apply game setting " + key + " that uses fixed levels due to null or empty level definitions");
                    return;
                }

                string valueRawLevel = valueRaw;
                
                // An unknown level key falls back to the default only when the default is a valid
                // level. For example, "medium" with levels "low" and "high" and default "high"
                // applies the raw value stored in the "high" level. With no valid default, nothing
                // is applied.
                if (!data.levels.ContainsKey(valueRawLevel))
                {
                    if (!String.IsNullOrEmpty(data.valueDefault) && data.levels.ContainsKey(data.valueDefault))
                    {
                        Debug.Log("Game setting " + key + " that uses fixed levels can't apply selected level " + valueRawLevel + " (key not found) " +
                            "| Valid keys: " + data.levels.Keys.ToStringFormatted(false, null, true) + " " + 
                            "| Changing to default level: " + data.valueDefault);

                        valueRawLevel = data.valueDefault;
                    }
                    else
                    {
                        Debug.Log("Failed to apply game setting " + key + " that uses fixed levels due to key " + valueRawLevel + " not being present in level definitions " +
                            "| Valid keys: " + data.levels.Keys.ToStringFormatted(false, null, true) + " " + 
                            "| No valid default level (" + data.valueDefault + "), cancelling application");
                        
                        return;
                    }
                }
                
                OptionLevel selectedLevel = data.levels[valueRawLevel];
                // A level that exists but holds no raw value also cancels the apply, instead of
                // passing an empty string on.
                if (selectedLevel == null)
                {
                    Debug.Log("Failed to apply game setting " + key + " that uses fixed levels due to key " + valueRawLevel + " having a null value");
                    return;
                }
                
                if (String.IsNullOrEmpty(selectedLevel.valueRaw))
                {
                    Debug.LogWarning("Failed to apply game setting " + key + " using level " + valueRawLevel + " due to null or empty value string in it");
                    return;
                }
                
                valueRaw = selectedLevel.valueRaw;
                
                if (DataShortcuts.debug.debugOptions)
                	Debug.Log("Applying option " + key + " | Mode: String | Value: " + valueRaw + " (from level " + valueRawLevel + ")");
            }
            else
            {
                if (DataShortcuts.debug.debugOptions)
                	Debug.Log($"Applying option {key} | Mode: {data.mode} | Value: {valueRaw}");
            }

            // The implementation receives the definition and the final string and parses the
            // string itself; in non-level modes valueRaw arrives unchanged.
            implementations[key].Invoke(data, valueRaw);
        }
    }
}
