/*
 * Starts combat music once a scenario is activated, picking one of three modes from the current
 * scenario data. A custom linear state key comes first. The dynamic cinematic mode is next, and it
 * first clears leftover mood, intensity and permission state. Reactive linear music is the
 * fallback, seeded from the configured starting progress, and it leaves a status component that
 * CombatMusicSystem later steps turn by turn.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Data;
using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.Combat.Systems
{
    public class CombatMusicStartupSystem : ReactiveSystem<CombatEntity>
    {
        private readonly PersistentContext persistent;
        private IGroup<PersistentEntity> combatParticipants;
        private readonly CombatContext combat;

        public CombatMusicStartupSystem(Contexts contexts) : base(contexts.combat)
        {
            this.combat = contexts.combat;
            this.persistent = contexts.persistent;
            this.combatParticipants = contexts.persistent.GetGroup(PersistentMatcher.AllOf(PersistentMatcher.UnitTag, PersistentMatcher.CombatParticipant));
        }

        protected override bool Filter(CombatEntity entity)
        {
            return true;
        }

        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
        {
            // Only the addition of ScenarioActivated triggers this, so music starts once per
            // activation.
            return context.CreateCollector(CombatMatcher.ScenarioActivated.Added());
        }

        protected override void Execute(List<CombatEntity> entities)
        {
            var combatScenarioData = ScenarioUtility.GetCurrentScenario(true);
            
            if (combatScenarioData == null)
            {
                return;
            }

            // A musicCustom entry with an empty linearStateKey does not count, and execution falls
            // through to the dynamic and reactive checks.
            if (combatScenarioData.coreProc.musicCustom != null && !string.IsNullOrEmpty(combatScenarioData.coreProc.musicCustom.linearStateKey))
            {
                AudioUtility.CreateAudioEvent("music_combat_linear");
                AudioUtility.CreateAudioStateEvent("music_linear_state", combatScenarioData.coreProc.musicCustom.linearStateKey);
                AudioUtility.CreateAudioSyncUpdate("music_combat_linear_state", 0.0f);
                AudioUtility.CreateAudioSyncUpdate("music_combat_linear_intensity", 0.0f);
                return;
            }
            
            // Removing mood and intensity makes CombatMusicSystem fall back to its defaults:
            // "uncertainty" mood and turn-based intensity.
            if (combatScenarioData.coreProc.musicDynamic)
            {
                if (combat.hasMusicDynamicMood)
                {
                    combat.RemoveMusicDynamicMood();
                }
            
                if (combat.hasMusicDynamicIntensity)
                {
                    combat.RemoveMusicDynamicIntensity();
                }

                if (combat.isMusicDynamicExecutionAllowed)
                {
                    combat.isMusicDynamicExecutionAllowed = false;
                }

                AudioUtility.CreateAudioEvent("music_combat_cinematic_01");
                string stateGroup = "music_cinematic_state";
                string mood = "uncertainty";
                // Both the "_start" and "_turns" states are posted, in that order, for the same
                // mood.
                AudioUtility.CreateAudioStateEvent(stateGroup, mood + "_start");
                AudioUtility.CreateAudioStateEvent(stateGroup, mood + "_turns");
                AudioUtility.CreateAudioSyncUpdate("music_combat_cinematic_intensity", 0.0f);
                Debug.Log("Starting dynamic combat music");
                return;
            }

            int progress = DataShortcuts.music.startingMusicProgress;
            // Turns the configured starting progress into a mood threshold; an invalid result
            // falls to the neutral branch.
            var settingsMusicMood = ReactiveMusicUtility.GetThresholdByProgress(progress);

            if (settingsMusicMood.IsValid)
            {
                StartCombatMusic(settingsMusicMood.mood);

                // Turn is seeded as -1 so the first reactive update on turn 0 or later passes the
                // once-per-turn check in CombatMusicSystem.
                combat.ReplaceMusicReactiveStatus(-1, progress);
            }
            else
            {
                StartCombatMusic("neutral");
                
                if (combat.hasMusicReactiveStatus)
                {
                    // Without the status component, reactive updates in CombatMusicSystem return
                    // at once, so the music stays neutral.
                    combat.RemoveMusicReactiveStatus();
                }
                
                Debug.LogWarning("ReactiveMusic | CombatMusicStartupSystem | Failed to init reactive music due to invalid progress value.");
            }
        }
        
        /// <summary>
        /// Starts the linear music event in the given state, with the state and intensity
        /// parameters set to 0.
        /// </summary>
        private void StartCombatMusic(string selectedMood)
        {
            AudioUtility.CreateAudioEvent("music_combat_linear");
            AudioUtility.CreateAudioStateEvent("music_linear_state", selectedMood);
            AudioUtility.CreateAudioSyncUpdate("music_combat_linear_state", 0.0f);
            AudioUtility.CreateAudioSyncUpdate("music_combat_linear_intensity", 0.0f);
        }
        
    }
}
