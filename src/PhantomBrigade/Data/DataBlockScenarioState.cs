using System;
using System.Collections.Generic;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Functions;
using PhantomBrigade.Game;
using PhantomBrigade.Overworld.Components;
using UnityEngine;
using Sirenix.OdinInspector;
using YamlDotNet.Serialization;
using PhantomBrigade.Data.DataEditor;

namespace PhantomBrigade.Data
{
    public class DataBlockScenarioStateUI
    {
        // State settings

        // NOTE: unimplemented
        public bool briefingHidden;

        // Style of "X/Y" or "!X/Y" checkbox. Setting to "false" changes style to linear progress bar with percentage.
        // - For progress checkboxes: Value 'X' is current progress and desired target of checkbox is value 'Y'.
        // - For general stuff: Desired target of checkbox is value 'X', regardless of whether it's 'true' or 'false'.
        public bool checkboxUsed;

        // Whether inverted members of checkboxed should be used when presenting the checkbox progress (i.e. when presenting "X/Y" progress events that not only need to happen, but should not happen)
        // NOTE: unimplemented
        public bool progressInverted;

        // Whether reaching okay or credit limit should bring 'X/Y' display to a stop.
        public bool progressLimitHidden;

        // If required, the progress checkbox can be hidden until a progress value greater than 0 is set
        public bool progressHiddenAtZero;

        // Each scenario can be assigned a certain intensity based on what's going on when its state is active
        public DataBlockFloat01 moodIntensityNormal;
        public DataBlockFloat01 moodIntensityProgress;

        // prototype of finished state progress limits
        public DataBlockInt progressLimitOverride;
        public string progressLimitMemory;

        /// <summary>
        /// If this value is set, the sprite will be displayed as text suffix in the scenario state list instead of the usual number
        /// </summary>
        [SpriteName(true, 32f)]
        public string progressSuffixSprite;
    }

    public class DataBlockScenarioStateText
    {
        public string textNameKey;
        public string textDescKey;
    }

    /// <summary>
    /// One scenario state: its texts, priorities, subchecks, state values and reactions. Key and
    /// parentScenario are filled in at runtime and are not serialized.
    /// </summary>
    public class DataBlockScenarioState
    {
        public DataBlockComment comment;

         // Generated at runtime, ignored when checking file data differences
        [YamlIgnore]
        public string textName;
        [YamlIgnore]
        [TextArea(1, 10)]
        public string textDesc;

        #region Text keys

        /// <summary>
        /// These defaults are not empty, so the generated per-scenario key is used only when a key
        /// is cleared on purpose.
        /// </summary>
        public string textNameKey = "generic_unknown_header";
        public string textDescKey = "generic_unknown_text";
        public DataBlockScenarioStateText textOnCompletion;

        #endregion

        #region Primary core values

        // If true, the state is active by default as soon as scenario is initiated
        public bool startInScope;

        // Position of externally generated scenario state in the ordered list, 'priorityGeneration'
        public int priorityGeneration;

        // Position of scenario state in the prioritized and ordered state array
        public int priority;

        // Position of scenario state in the displayed and ordered state array. Also used for some filtering purposes.
        public int priorityDisplay;

        public int mood;

        #endregion

        public DataBlockScenarioStateUI ui;

        #region Evaluation checks

        /// <summary>
        /// Adds extra checks to the evaluations of the state in addition to specific subevaluations declared in reactions of the state.
        /// </summary>
        public DataBlockOverworldEventSubcheckBool evaluationOnOutcome;

        // If true, state is evaluated once per ticking; if not met, the state is skipped during the rest of the execution without removal
        // Creates a sort of filtering effect where certain reactions are skipped but the state remains in the scenario
        public bool evaluated = true; // NOTE: Not used at the moment

        #endregion

        #region Subchecks

        public DataBlockScenarioSubcheckTurn turn;
        public DataBlockScenarioSubcheckTurnModulus turnModulus;

        /// <summary>
        /// List of all checks with different flags that the state requires to consider itself valid. Only combat tags can be checked, not generic tags.
        /// </summary>
        public List<DataBlockScenarioSubcheckUnitCounted> unitChecks;

        public DataBlockScenarioSubcheckUnit unitCheckLinked;

        public DataBlockScenarioStateLocation location;
        public DataBlockScenarioStateLocationRetreat locationRetreat;

        #endregion

        public DataBlockScenarioVolume volume;

        #region State values

        /// <summary> A list of logical toggles (tags) this state contains - some can be set by the implementation, others by reactions of other states </summary>
        /// <remarks> E.g. an 'fov' combat state can set a 'fov' state here if location check passes fine; only active during execution </remarks>
        public SortedDictionary<string, bool> stateValues;

        #endregion

        #region Memory values

        public DataBlockOverworldMemoryCheckGroup memoryBase;

        #endregion

        /// <summary>
        /// List of functions that are called when the state is allowed to evaluate and its context matches
        /// </summary>
        public List<ICombatStateValidationFunction> functions;

        #region Behaviors

        public DataBlockScenarioStateReactions reactions;

        #endregion

        [System.NonSerialized]
        [HideInInspector]
        [YamlIgnore]
        public DataContainerScenario parentScenario;

        [HideInInspector]
        [YamlIgnore]
        public string key;

        public Color GetStateColor()
        {
            // The hue comes from priority. Priority 0 gives 0.6; priority 3 gives 0.35; priority
            // 12 gives |0.6 - 1| = 0.4; priority 24 gives 1.4 % 1 = 0.4. Colors therefore repeat
            // across priorities.
            return Color.HSVToRGB(Mathf.Abs((0.6f - (priority / 12f))) % 1f, 0.1f, 1f);
        }

        public bool visible = true;

        public void ResolveText()
        {
            // Invisible states keep whatever text they already have.
            if (!visible)
                return;

            // Both a parent scenario and a key are needed to build the fallback text keys.
            if (parentScenario == null || string.IsNullOrEmpty(key))
            {
                Debug.LogWarning("Failed to resolve text for scenario state | Scenario: " + (parentScenario != null ? parentScenario.key : "null") + " | Key: " + key);
                return;
            }
            
            string scenarioKey = parentScenario.key;

            // Name text
            
            bool hasNameKey = !string.IsNullOrEmpty(textNameKey);
            // A set key is read from the shared sector. An empty key falls back to the embedded
            // sector, with a key such as "scn__state_k_0c_header" for scenario "scn" and state
            // "k".
            string nameTextSector = hasNameKey ? "scenario_states_shared" : "scenario_embedded";
            string nameTextKey = hasNameKey ? textNameKey : scenarioKey + "__state_" + key + "_0c_header";
            textName = DataManagerText.GetText(nameTextSector, nameTextKey, true);

            // Description text
            
            bool hasDescKey = !string.IsNullOrEmpty(textDescKey);
            string descTextSector = hasDescKey ? "scenario_states_shared" : "scenario_embedded";
            string descTextKey = hasDescKey ? textDescKey : scenarioKey + "__state_" + key + "_0c_text";
            textDesc = DataManagerText.GetText(descTextSector, descTextKey, true);
        }

        /// <summary>
        /// When should the state be evaluated? Only applies to implied state evaluation; internal evaluation checks can be run at any time. Not exposed but internally managed.
        /// </summary>
        public ScenarioStateRefreshContext evaluationContext = ScenarioStateRefreshContext.OnExecutionEnd;
    }

    /// <summary>
    /// Defines all the effects of a scenario state being active/inactive.
    /// </summary>
    public class DataBlockScenarioStateReactions
    {
        public bool expectedValue;
        public bool scopeRemovalOnLimit;

        // Indicates how many times the state has to do the 'expected thing' before the reaction enacts
        // (1 = like a regular resolution; >1 = repeated action)
        [Min(1)]
        public int triggerLimit;

        // Whether the reaction is evaluated every time the counter advances or when the counter hits the limit
        public bool triggerIncrement;

        /// <summary>
        /// Defines behavior for each ticking of the state; number of entries essentially determines the total number of times the state can tick before being dropped (step 0 - step N-1)
        /// </summary>
        public Dictionary<int, DataBlockScenarioStateReaction> effectsPerIncrement;
        
        /// <summary>
        /// The default is one reaction entry keyed 1, matching the default trigger limit of 1, with
        /// removal from scope once the limit is reached.
        /// </summary>
        public DataBlockScenarioStateReactions()
        {
            expectedValue = true;
            scopeRemovalOnLimit = true;
            triggerLimit = 1;
            triggerIncrement = true;
            effectsPerIncrement = new Dictionary<int, DataBlockScenarioStateReaction>() { { 1, new DataBlockScenarioStateReaction() }, };
        }
    }

    public class DataBlockScenarioStateOutcomeMask
    {
        public bool outcomeVictory;
        public bool outcomeDefeat;

        public bool caseEarly;
        public bool caseTotal;
    }

    public class DataBlockScenarioTransitionFromState
    {
        // If defined, a particular step of the scenario can be activated or deactivated as a result of the state's final reaction (tied to the ticking limit)
        public string stepKey;
    }

    public class DataBlockScenarioStateReaction
    {
        // Unstructured tags to categorize reactions depending on their context
        public HashSet<string> tags;

        // If set to 'team' or 'enemy', the state is completed when every unit handled by the state is defeated. It can also be restricted to victory-only or loss-only scenario state outcomes
        public DataBlockScenarioStateOutcomeMask executionOnOutcome;

        // If enabled, specific scenario step will be activated or deactivated
        public DataBlockScenarioTransitionFromState stepTransition;

        /// <summary>
        /// Scenario messages/dialogues asset to be presented as an effect of reaction being evaluated to true.
        /// </summary>
        public List<DataBlockScenarioCommLink> commsOnStart;

        public List<DataBlockMemoryChangeGroupScenario> memoryChanges;

        public SortedDictionary<string, bool> stateScopeChanges;
        public SortedDictionary<string, bool> stateValueChanges;
        public SortedDictionary<string, bool> memoryDisplayChanges;
        public SortedDictionary<string, bool> unitTagDisplayChanges;

        #region Active effects

        public Dictionary<string, int> rewards;

        /// <summary>
        /// List of action call keys to be called immediately as a result of the state reaction being evaluated to true.
        /// </summary>
        public List<string> callsImmediate;

        /// <summary>
        /// List of action call keys to be called after a period of time as a result of the state reaction being evaluated to true.
        /// </summary>
        public List<string> callsDelayed;

        public List<ICombatFunction> functions;
        #endregion

        public DataBlockScenarioFunctionsPerUnit functionsPerUnit;
        /// <summary>
        /// Unified way of defining unit groups anywhere for use with immedidate/repeated functions and spawning and who knows what else in the future
        /// </summary>
        public List<DataBlockScenarioUnitGroup> unitGroups;

        // If present, the outcome change will happen after the execution of the state as a part of executing its reactions
        public DataBlockScenarioOutcome outcome;

        // Control call delay
        public bool callsDelayedOutcomeCheck; // If true, all delayed calls will be deactivated if outcome changing to victory or defeat happens
        public CombatOutcome callsDelayedOutcomeRequired; // Outcome which will allow call eval

        /// <summary>
        /// Labels each group with its index before running its deserialization hook. This expects
        /// every list entry to be non-null.
        /// </summary>
        public void UpdateUnitGroups()
        {
            if (unitGroups != null)
            {
                for (int i = 0; i < unitGroups.Count; i++)
                {
                    DataBlockScenarioUnitGroup group = unitGroups[i];
                    group.origin = $"reaction group {i}";
                    group.OnAfterDeserialization();
                }
            }
        }
    }
}
