using System;
using System.Collections.Generic;

using Entitas.CodeGeneration.Attributes;
using UnityEngine;

using PhantomBrigade.Data;
using PhantomBrigade.Combat.Components;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Snapshot of a running combat scenario. Steps, states, delayed calls and queued audio are
    /// stored so a loaded combat can pick up where it stopped.
    /// </summary>
    [Serializable]
    public class DataContainerSavedCombat : DataContainerUnique
    {
        // Turn number
        public float time;
        public int turn;

        // Steps/states data
        
        public string stepCurrent;
        public float stepElapsedRealTime;
        public int destructionCount;
        public Dictionary<string, ScenarioStepStartInfo> stepsStartInfo;
        
        /// <summary>
        /// The sorted dictionaries keep state keys in a fixed order, so the same states always
        /// serialize in the same order.
        /// </summary>
        public SortedDictionary<string, bool> stateValues;
        public Dictionary<string, ScenarioStateScopeMetadata> statesInScope;
        public SortedDictionary<string, int> stateTriggerCount;
        
        public List<ScenarioStateCallDescription> stateCallsDelayed;
        /// <summary>
        /// Delayed rewards are kept by key with an integer amount.
        /// </summary>
        public Dictionary<string, int> stateRewardsDelayed;
        
        // Comms
        public DataBlockSavedComms commsInfo;

        // Queued audio: used to restore state changes that haven't been played on scenario start
        public List<DataBlockScenarioAudioEvent> queueAudioEvents;
        public List<DataBlockScenarioAudioState> queueAudioStates;
        public List<DataBlockScenarioAudioSync> queueAudioSyncs;

        // Camera focus and orientation
        public DataBlockSavedCameraState cameraState;
        
        // Selected unit persistent key
        public string unitSelected;
        
        // Retreat state
        public DataBlockSavedScenarioRetreatState retreatState;

        // Shield/armor scales
        public List<DataBlockAreaIntegrity> areaIntegrity;

        // Saves memories already displayed in some way - also includes tags
        public System.Collections.Generic.HashSet<string> memoriesDisplayed;
        /// <summary>
        /// Tags are tracked in their own set, apart from memories, so the two key spaces never
        /// collide.
        /// </summary>
        public System.Collections.Generic.HashSet<string> unitTagsDisplayed;

        /// <summary>
        /// The combat actions of the save, which the save keeps beside the combat state; linked
        /// here by the save after loading.
        /// </summary>
        [YamlDotNet.Serialization.YamlIgnore]
        public SortedDictionary<string, DataContainerSavedAction> combatActions;
    }
}
