/*
 * Holds the active difficulty options in two static tables, flags and multipliers, which are
 * filled from the selections kept in the game context's difficulty component.
 * ResetDifficultySelections fills that component with every definition's default and then applies
 * it. ApplyDifficultyOption sends each value to one table according to its definition's mode. A
 * String setting that uses levels first swaps the chosen level key for that level's raw value. The
 * getters return neutral values for empty or unknown keys, so reading an option before it is
 * applied has no effect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using PhantomBrigade;
using PhantomBrigade.Functions;
using PhantomBrigade.Data;
using Entitas;

namespace PhantomBrigade.Data
{
    public static class DifficultyUtility
    {
        /// <summary>
        /// Shared static tables keyed by definition key. Entries are overwritten on each apply but
        /// never removed in this class.
        /// </summary>
        public static Dictionary<string, bool> flags = new Dictionary<string, bool>();
        public static Dictionary<string, float> multipliers = new Dictionary<string, float>();

        /// <summary>
        /// A null definition is ignored. The parse result is stored whatever the text was.
        /// </summary>
        public static void UpdateFlag(DataContainerDifficultySetting definition, string valueRaw)
        {
            if (definition == null)
                return;

            bool value = SettingUtility.TryParseBool(valueRaw);
            flags[definition.key] = value;
        }

        /// <summary>
        /// Unlike the flag path, unparsable text leaves the previous multiplier for that key
        /// unchanged.
        /// </summary>
        public static void UpdateMultiplier(DataContainerDifficultySetting definition, string valueRaw)
        {
            if (!SettingUtility.TryParseFloat(valueRaw, out var value))
                return;

            multipliers[definition.key] = value;
        }

        /// <summary>
        /// Empty or unknown keys return true, so a missing flag never switches anything off.
        /// </summary>
        public static bool GetFlag(string key)
        {
            if (string.IsNullOrEmpty(key))
                return true;

            if (!flags.ContainsKey(key))
                return true;

            return flags[key];
        }

        /// <summary>
        /// Empty or unknown keys return 1, so an unapplied multiplier scales nothing: for example,
        /// a value of 40 stays 40.
        /// </summary>
        public static float GetMultiplier(string key)
        {
            if (string.IsNullOrEmpty(key))
                return 1f;

            if (!multipliers.ContainsKey(key))
                return 1f;

            return multipliers[key];
        }

        /// <summary>
        /// Fills in defaults lazily when the game context has no difficulty component yet. The
        /// returned dictionary is the component's own instance, not a copy.
        /// </summary>
        public static SortedDictionary<string, string> GetDifficultySelections()
        {
            var gameC = Contexts.sharedInstance.game;
            if (!gameC.hasDifficulty)
            {
                ResetDifficultySelections();
            }

            return gameC.difficulty.data;
        }

        /// <summary>
        /// Reuses the existing dictionary when the component is present, clears it and refills it
        /// with every definition's default. The component is then replaced, and all values are
        /// applied.
        /// </summary>
        public static void ResetDifficultySelections()
        {
            var definitions = DataMultiLinker<DataContainerDifficultySetting>.data;
            if (!(definitions != null && definitions.Count > 0))
            {
                Debug.LogWarning("Failed to load difficulty settings, no definitions found in the database");
                return;
            }

            var gameC = Contexts.sharedInstance.game;
            var dataRef = gameC.hasDifficulty
                ? gameC.difficulty.data
                : new SortedDictionary<string, string>();
            dataRef.Clear();

            foreach (var kvp in definitions)
            {
                dataRef.Add(kvp.Key, kvp.Value.valueDefault);
            }
            gameC.ReplaceDifficulty(dataRef);

            ApplyDifficultySelections();
        }

        /// <summary>
        /// On the first call without a component, GetDifficultySelections resets, and the reset
        /// applies every option itself. The loop then applies the same values a second time.
        /// </summary>
        public static void ApplyDifficultySelections()
        {
            foreach (var kvp in GetDifficultySelections())
            {
                ApplyDifficultyOption(kvp.Key, kvp.Value);
            }
        }

        /// <summary>
        /// Settings without a definition are skipped silently. A String setting with levels maps
        /// its stored level key to that level's raw text. Because only Bool mode goes to flags,
        /// that text must parse as a float: a level holding "1.5" becomes a multiplier of 1.5.
        /// </summary>
        public static void ApplyDifficultyOption(string key, string valueRaw)
        {
            var definition = DataMultiLinker<DataContainerDifficultySetting>.GetEntry(key, true);
            if (definition == null)
                return;

            if (string.IsNullOrEmpty(valueRaw))
            {
                Debug.LogWarning($"Failed to apply difficulty setting {key} due to null or empty value string");
                return;
            }

            if (definition.mode == SettingMode.String && definition.levelsUsedForInput)
            {
                if (definition.levels == null || definition.levels.Count == 0)
                {
                    Debug.LogWarning($"Failed to apply difficulty setting {key} that uses fixed levels due to null or empty level definitions");
                    return;
                }

                string levelKey = valueRaw;

                if (!definition.levels.ContainsKey(levelKey))
                {
                    Debug.Log($"Failed to apply difficulty setting {key} that uses fixed levels due to key {levelKey} not being present in level definitions | Valid keys: {UtilityString.ToStringFormatted(definition.levels.Keys, false, null, true, null)}");
                    return;
                }

                var level = definition.levels[levelKey];
                if (level == null)
                {
                    Debug.Log($"Failed to apply difficulty setting {key} that uses fixed levels due to key {levelKey} having a null value");
                    return;
                }
                else if (string.IsNullOrEmpty(level.valueRaw))
                {
                    Debug.LogWarning($"Failed to apply difficulty setting {key} using level {levelKey} due to null or empty value string in it");
                    return;
                }

                valueRaw = level.valueRaw;

                if (DataShortcuts.debug.debugOptions)
                    Debug.Log($"Applying difficulty setting {key} | Mode: String | Value: {valueRaw} (from level {levelKey})");
            }
            else
            {
                if (DataShortcuts.debug.debugOptions)
                    Debug.Log($"Applying difficulty setting {key} | Mode: {definition.mode} | Value: {valueRaw}");
            }

            // Every mode other than Bool, including String, goes through the float parse into
            // multipliers.
            if (definition.mode == SettingMode.Bool)
            {
                UpdateFlag(definition, valueRaw);
            }
            else
            {
                UpdateMultiplier(definition, valueRaw);
            }
        }
    }
}
