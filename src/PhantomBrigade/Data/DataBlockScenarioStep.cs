using System;
using System.Collections.Generic;
using System.Diagnostics;
using Newtonsoft.Json;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Functions;
using PhantomBrigade.Overworld.Components;
using UnityEngine;
using Sirenix.OdinInspector;
using YamlDotNet.Serialization;
using Debug = UnityEngine.Debug;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Text, colour and outcome flags for a step. ResolveText needs parentStep, with its scenario
    /// and key, to be linked first.
    /// </summary>
    public class DataBlockScenarioStepCore
    {
        #region Templates

        // Generated at runtime, ignored when checking file data differences
        [YamlIgnore]
        public string textHeader;

        // Generated at runtime, ignored when checking file data differences
        [YamlIgnore]
        [TextArea(1, 10)]
        public string textDesc;

        public string textCurrentPrimaryKey = "generic_unknown_header";
        public string textCurrentSecondaryKey = "generic_unknown_text";

        [ColorUsage(false)]
        public Color color = Color.white;

        /// <summary>
        /// If true the step text header and text body will be ignored and the name and description of the first scenario group will be used instead, unless that group is hidden
        /// </summary>
        public bool textFromScenarioGroup;

        #endregion

        public bool unitsRevealed;
        public bool executionAllowed;

        // Controls whether the step is considered to be a possible victory point or a possible loss point (can be useful to morph the UI though when not visible/active)
        public float threatRatingPercentage = 1f;
        public bool allowOutcomeVictory = true;
        public bool allowOutcomeDefeat = true;

        // Controls whether the step is shown in the UI
        public bool visible = true;

        #region Cached references

        [System.NonSerialized]
        [YamlIgnore]
        [HideInInspector]
        public DataBlockScenarioStep parentStep;

        #endregion

        /// <summary>
        /// Clearing the key switches the header to the generated embedded key, and the text is
        /// resolved again right away.
        /// </summary>
        private void ResetTextHeaderKey()
        {
            textCurrentPrimaryKey = string.Empty;
            ResolveText();
        }

        /// <summary>
        /// Clearing the key switches the description to the generated embedded key, and the text is
        /// resolved again right away.
        /// </summary>
        private void ResetTextDescKey()
        {
            textCurrentSecondaryKey = string.Empty;
            ResolveText();
        }

        public void ResolveText()
        {
            if(parentStep == null || parentStep.parentScenario == null || string.IsNullOrEmpty(parentStep.key))
            {
                Debug.LogWarning("Failed to resolve text for scenario step | Parent step: " + UtilityString.ToStringNullCheck(parentStep) + " | Parent scenario: " + (parentStep != null ? UtilityString.ToStringNullCheck(parentStep.parentScenario) : null) + " | Key: " + parentStep?.key);
                return;
            }

            // Both texts end up empty when the scenario has no groups, when the first group is
            // missing, or when it is hidden.
            if (textFromScenarioGroup)
            {
                textHeader = string.Empty;
                textDesc = string.Empty;

                List<string> scenarioGroupKeys = parentStep?.parentScenario?.groupKeys;
                if (scenarioGroupKeys != null && scenarioGroupKeys.Count > 0)
                {
                    string firstGroupKey = scenarioGroupKeys[0];
                    
                    DataContainerScenarioGroup firstGroup = DataMultiLinker<DataContainerScenarioGroup>.GetEntry(firstGroupKey, false);
                    if (firstGroup != null && !firstGroup.hidden)
                    {
                        textHeader = firstGroup.textName;
                        textDesc = firstGroup.textDesc;
                    }
                }
            }
            else
            {
                string stepKey = parentStep.key;
                string scenarioKey = parentStep.parentScenario.key;
                
                // Header
                bool hasKeyPrimary = !string.IsNullOrEmpty(textCurrentPrimaryKey);
                string textSectorPrimary = hasKeyPrimary ? "scenario_steps_shared" : "scenario_embedded";
                // For scenario "scn" and step "st" the fallback key is "scn__step_st_0c_header" in
                // the embedded sector.
                string textKeyPrimary = hasKeyPrimary ? textCurrentPrimaryKey : scenarioKey + "__step_" + stepKey + "_0c_header";
                textHeader = DataManagerText.GetText(textSectorPrimary, textKeyPrimary, true);
                
                // Long description text
                bool hasKeySecondary = !string.IsNullOrEmpty(textCurrentSecondaryKey);
                string textSectorSecondary = hasKeySecondary ? "scenario_steps_shared" : "scenario_embedded";
                string textKeySecondary = hasKeySecondary ? textCurrentSecondaryKey : scenarioKey  + "__step_" + stepKey + "_0c_text";
                textDesc = DataManagerText.GetText(textSectorSecondary, textKeySecondary, true);
            }
        }
    }

    public class DataBlockScenarioStepTransitions
    {
        public ScenarioTransitionEvaluation transitionMode = ScenarioTransitionEvaluation.OnExecutionEnd;
        public bool transitionBasedScope = true;

        /// <summary>
        /// Standard transitions are shown for every mode except real-time evaluation.
        /// </summary>
        private bool AreStandardTransitionsVisible => transitionMode != ScenarioTransitionEvaluation.OnRealTime;
        public bool transitionLocksExecution;
        
        public List<DataBlockScenarioTransitionStateBased> transitionsStateBased;
        public DataBlockScenarioTransitionTimeBased transitionTimeBased;
    }

    /// <summary>
    /// One scenario step. Key and parentScenario are filled in at runtime and are not serialized.
    /// </summary>
    public class DataBlockScenarioStep
    {
        public DataBlockComment comment;

        public DataBlockScenarioStepCore core;

        #region Encounter specs

        public HashSet<string> tags;
        public List<DataBlockScenarioUnitGroup> unitGroups;

        #endregion

        #region Step effects

        public SortedDictionary<string, bool> stateScopeChanges;
        public SortedDictionary<string, bool> stateValueChanges;
        public SortedDictionary<string, bool> memoryDisplayChanges;
        public SortedDictionary<string, bool> unitTagDisplayChanges;
        public List<DataBlockScenarioUnitChangeChecked> unitChanges;

        public DataBlockScenarioRetreat retreat;
        public DataBlockScenarioActionRestrictions actionRestrictions;

        #endregion

        #region UI and media

        /// <summary>
        /// Scenario cinematic cutscene video file asset to be played as effect of step being set as active on scenario start or the step that activated it.
        /// </summary>
        public DataBlockScenarioCutsceneVideo cutsceneVideoOnStart;

        /// <summary>
        /// Scenario atmosphere (weather/time/fx) asset to be applied as effect of step being set as active on scenario start or the step that activated it.
        /// </summary>
        public DataBlockScenarioAtmosphere atmosphereOnStart;

        /// <summary>
        /// Active hints will cycle through these messages from bottom left to bottom right.
        /// </summary>
        public List<DataBlockScenarioHintConditional> hintsConditional;

        #endregion

        #region Player tools

        public DataBlockScenarioUnitSelection unitSelection;
        public DataBlockScenarioCamera camera;

        #endregion

        #region Music and audio

        public DataBlockScenarioMusicMood musicMood;
        public DataBlockSavedFloat musicIntensity;
        public DataBlockScenarioReactiveMusic musicReactive;

        /// <summary>
        /// Scenario messages/dialogues asset to be presented as effect of step being set as active on scenario start or the step that activated it.
        /// </summary>
        public List<DataBlockScenarioCommLink> commsOnStart;

        /// <summary>
        /// Instantly played one-shot or looped permanent events - audio stingers, radio chatter via script. Not music - FOW could probably use that to play enemy sounds for example.
        /// </summary>
        public List<DataBlockScenarioAudioEvent> audioEventsOnStart;

        /// <summary>
        /// General-purpose/tracked via script sounds, states, parameters, effects, snapshots.
        /// </summary>
        public List<DataBlockScenarioAudioState> audioStatesOnStart;

        /// <summary>
        /// Synchronization with events triggered on timeline after some period of time, or after other timeline events are played - for example, radio chatter activation using cues after initiating the state.
        /// </summary>
        public List<DataBlockScenarioAudioSync> audioSyncsOnStart;

        #endregion
        
        public List<ICombatFunction> functions;
        
        #region Advancement management

        public DataBlockScenarioOutcome outcome;
        public DataBlockScenarioStepTransitions transitions;

        #endregion

        [NonSerialized]
        [YamlIgnore]
        [HideInInspector]
        public DataContainerScenario parentScenario;

        // Generated at runtime, ignored when checking file data differences
        [YamlIgnore]
        [HideInInspector]
        public string key;

        private const string boxGroupStats = "stats";
        private const string boxGroupCore = "core";
        private const string boxGroupTransition = "transition";

        public void UpdateUnitGroups()
        {
            if (unitGroups != null)
            {
                for (int i = 0; i < unitGroups.Count; i++)
                {
                    DataBlockScenarioUnitGroup group = unitGroups[i];
                    // Null entries are skipped. The origin label carries the step key so that each
                    // group can be told apart.
                    if (group != null)
                    {
                        group.origin = $"step {key} group {i}";
                        group.OnAfterDeserialization();
                    }
                }
            }
        }
    }
}
