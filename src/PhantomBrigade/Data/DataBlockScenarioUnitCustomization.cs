/*
 * Serializable configuration blocks that describe how a scenario produces and customizes units.
 * DataBlockScenarioUnitResolver names a unit preset by key and adds a count range, a level offset
 * range, quality and livery keys, AI strings and an optional DataBlockScenarioUnitCustomization.
 * That customization groups optional sub-blocks for naming, spawning, landing, control flags,
 * faction, speed, pilot setup, stat modifiers, functions and combat tags. Each block left null is
 * simply absent. The resolver's parent references are excluded from YAML, so they stay null unless
 * code assigns them after loading.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Functions;
using PhantomBrigade.Overworld.Components;
using Sirenix.OdinInspector;
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    [Serializable]
    public class DataBlockScenarioUnitCustomization
    {
        // Naming

        #region Naming and callsign

        public DataBlockScenarioUnitCustomName name;

        /// <summary>
        /// DataBlockScenarioUnitCustomID holds only a YAML-ignored name override, so a copy read
        /// from YAML carries no name text of its own.
        /// </summary>
        public DataBlockScenarioUnitCustomID id;
        /// <summary>
        /// Resolved through DataBlockLocString, which looks up its key in a text sector that
        /// defaults to ui_combat.
        /// </summary>
        public DataBlockLocString idReused;

        /// <summary>
        /// As with id, both override strings in this type are YAML-ignored and are never read from
        /// file data.
        /// </summary>
        public DataBlockScenarioPilotCustomID idPilot;
        public string role;

        #endregion

        #region Unit spawning


        public DataBlockScenarioUnitCustomSpawn spawn;
        public DataBlockScenarioUnitCustomLanding landing;
        public DataBlockScenarioUnitCustomFlags flags;
        public DataBlockScenarioUnitCustomFaction faction;

        #endregion

        #region Stats and setup

        public DataBlockScenarioUnitCustomSpeed speed;

        #endregion

        #region Advanced properties
        public DataBlockScenarioUnitUncrewed uncrewed;
        public DataBlockScenarioPilotAppearance pilotAppearance;
        public DataBlockScenarioPilotStats pilotStats;
        public DataBlockUnitPredictionLimit predictionLimit;
        public DataBlockUnitAnimationOverrides animationOverrides;
        /// <summary>
        /// Maps a stat name to a multiplier; as a SortedDictionary, it enumerates in sorted key
        /// order and rejects duplicate keys.
        /// </summary>
        public SortedDictionary<string, float> statMultipliers;
        public SortedDictionary<string, float> hitDirectionModifiers;
        public List<ICombatFunctionTargeted> functions;
        /// <summary>
        /// Being a HashSet, duplicate tag strings collapse into one entry.
        /// </summary>
        public HashSet<string> combatTags;

        #endregion
    }

    [Serializable]
    public class DataBlockUnitPredictionLimit
    {
        public float limit;
    }

    [Serializable]
    public class DataBlockScenarioUnitCustomName
    {
        public string name;
    }

    /// <summary>
    /// Carries YAML-ignored back-references to its scenario and unit group, which are set in code
    /// rather than loaded.
    /// </summary>
    [Serializable]
    public class DataBlockScenarioUnitResolver
    {
        [YamlIgnore]
        [HideInInspector]
        public DataContainerScenario parentScenario;

        [YamlIgnore]
        [HideInInspector]
        public DataContainerCombatUnitGroup parentContainer;

        // Resolution

        /// <summary>
        /// If true, preset key will be resolved from overworld memory table (currentMemory, currentMemoryString, currentMemoryStringBefore)
        /// </summary>
        public bool keyExternal;
        public string key;

        /// <summary>
        /// If true, unit count will be selected at random from a min-max range, same logic as pilots
        /// </summary>
        [HideInInspector]
        public bool countRandom;

        /// <summary>
        /// countMin and countMax both default to 1, so the default range is exactly one unit;
        /// countMax and countRandom are hidden in the inspector.
        /// </summary>
        public int countMin = 1;
        [HideInInspector]
        public int countMax = 1;

        /// <summary>
        /// Both offset bounds default to 0 and randomness is off, so by default no level offset is
        /// applied.
        /// </summary>
        public int levelOffsetMin = 0;
        [HideInInspector]
        public int levelOffsetMax = 0;
        [HideInInspector]
        public bool levelOffsetRandom = false;

        // Quality and livery presets

        public string qualityTableKey;
        public string liveryPreset;

        // Unit filter

        public DataBlockScenarioUnitCustomization custom;

        // Behavioral tags

        public string aiBehavior = "";

        public string aiTargeting = "";

        /// <summary>
        /// Not stored: every read performs a fresh DataMultiLinker lookup using the current key.
        /// </summary>
        public DataContainerUnitPreset presetPreview => DataMultiLinker<DataContainerUnitPreset>.GetEntry(key, false);

        /// <summary>
        /// After-load hook that only calls RefreshLiveryPresetPreview.
        /// </summary>
        public void OnAfterDeserialization()
        {
            RefreshLiveryPresetPreview();
        }

        public void OnBeforeSerialization()
        {
          
        }

        // Preset displays

        public void RefreshLiveryPresetPreview()
        {
        }
    }

    [Serializable]
    public class DataBlockScenarioUnitCustomSpawn
    {
        /// <summary>
        /// Defaults to -1, which lies outside any zero-based index range.
        /// </summary>
        public int index = -1;
    }

    [Serializable]
    public class DataBlockScenarioUnitCustomLanding
    {
        public DataBlockScenarioUnitCustomLandingData landingData;
        /// <summary>
        /// Defaults to true, so a landing block is in use unless it is turned off.
        /// </summary>
        public bool landingUsed = true;
    }

    [Serializable]
    public class DataBlockScenarioUnitCustomLandingData
    {
        public bool convertToAction;
        /// <summary>
        /// Defaults to a duration of 3.0, zero start position and rotation, and easing on.
        /// </summary>
        public float duration = 3.0f;
        public Vector3 positionStart = new Vector3(0f, 0f, 0f);
        public Vector3 rotationStart = new Vector3(0f, 0f, 0f);
        public bool easing = true;
    }

    [Serializable]
    public class DataBlockScenarioUnitCustomFlags
    {
        public bool controlByPlayer;
        public bool controlledByAI;
        public bool uncrewed;
    }

    [Serializable]
    public class DataBlockScenarioUnitCustomFaction
    {
        public string faction; // Faction ID to use for this unit or null to use the referenced preset's default faction
    }

    [Serializable]
    public class DataBlockScenarioUnitCustomSpeed
    {
        public float speed;
        /// <summary>
        /// Defaults to true, like landingUsed.
        /// </summary>
        public bool libraryUsed = true;
    }

    [Serializable]
    public class DataBlockScenarioUnitCustomID
    {
        [YamlIgnore]
        public string nameOverride;
    }

    [Serializable]
    public class DataBlockLocString
    {
        public string textKey;

        /// <summary>
        /// Computed on each read by passing textSector and textKey to DataManagerText.GetText; only
        /// the two string fields are serialized.
        /// </summary>
        [YamlIgnore]
        public string text => DataManagerText.GetText(textSector, textKey, true);
        public string textSector = "ui_combat";
    }

    /// <summary>
    /// Used simultaneously to set up appearance of pilots and to control whether a pilot is present in a unit at all
    /// </summary>
    [Serializable]
    public class DataBlockScenarioPilotAppearance
    {
        public string presetKey;
    }

    [Serializable]
    public class DataBlockScenarioUnitUncrewed
    {
        public string portraitKey;
    }

    [Serializable]
    public class DataBlockScenarioPilotStats
    {
        /// <summary>
        /// Health defaults to full, at 100 of a 100 limit.
        /// </summary>
        public int healthCurrent = 100;
        public int healthLimit = 100;

        /// <summary> Value added to limit in relation to recent concussion value higher than 0 </summary>
        public int concussionOffset = 20;
    }

    [Serializable]
    public class DataBlockScenarioPilotCustomID
    {
        /// <summary>
        /// Neither override is written to or read from YAML.
        /// </summary>
        [YamlIgnore]
        public string nameOverride;
        [YamlIgnore]
        public string callsignOverride;
    }
}
