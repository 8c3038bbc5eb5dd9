/*
 * Refreshes combat music whenever MusicRefreshRequired is added, then clears the flag.
 * Custom-music scenarios only switch the linear state between simulation (1) and planning (0).
 * Dynamic scenarios post a cinematic mood state and intensity, and work the mood out from damage
 * taken per side when none is set. All others set linear state and intensity, and in planning move
 * reactive progress at most one step per turn toward a target from the balance of power.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Data;
using Rewired;
using System.Collections.Generic;
using UnityEngine;
using PhantomBrigade.Data.UI;

namespace PhantomBrigade.Combat.Systems
{
    public class CombatMusicSystem : ReactiveSystem<CombatEntity>
    {
        private readonly PersistentContext persistent;
        private IGroup<ActionEntity> targetedActionsGroup;
        private IGroup<PersistentEntity> unitsGroup;
        private readonly CombatContext combat;

        public CombatMusicSystem(Contexts contexts) : base(contexts.combat)
        {
            this.combat = contexts.combat;
            this.persistent = contexts.persistent;
            this.targetedActionsGroup = contexts.action.GetGroup(
                    ActionMatcher.AllOf(
                        ActionMatcher.DataLinkActionEquipment)
                        .AnyOf(
                            ActionMatcher.TargetedPart,
                            ActionMatcher.TargetedPoint,
                            ActionMatcher.TargetedSystem,
                            ActionMatcher.TargetedEntity));
            // Combat participants whose damage history decides the dynamic mood.
            this.unitsGroup = contexts.persistent.GetGroup(PersistentMatcher.AllOf(PersistentMatcher.UnitTag, PersistentMatcher.CombatParticipant));
        }

        protected override bool Filter(CombatEntity entity)
        {
            return true;
        }

        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
        {
            // Execute clears the flag, so setting it again adds it again and triggers another
            // refresh.
            return context.CreateCollector(CombatMatcher.MusicRefreshRequired.Added());
        }
        
        private void UpdateDynamicMusic()
        {
            int currentTurn = combat.currentTurn.i;
            
            string stateGroup = "music_cinematic_state";
            string mood = combat.hasMusicDynamicMood ? 
                combat.musicDynamicMood.s : 
                "uncertainty";

            // Without an explicit value, intensity rises 0.2 per turn: turn 3 gives 0.6, and turn
            // 5 onward is capped at 1.
            float intensity = combat.hasMusicDynamicIntensity ? 
                Mathf.Clamp01(combat.musicDynamicIntensity.f) : 
                Mathf.Clamp01(currentTurn * 0.2f);
                
            // During simulation only the "_cine" state is posted; mood is not worked out again.
            if (combat.Simulating)
            {
                string turnType = "_cine";
                AudioUtility.CreateAudioStateEvent(stateGroup, mood + turnType);
                AudioUtility.CreateAudioSyncUpdate("music_combat_cinematic_intensity", intensity);
                return;
            }
            
            string turnIndicator = "_turns";
            
            // An explicit mood component overrides the damage comparison below.
            if (!combat.hasMusicDynamicMood)
            {
                PersistentEntity[] persistentEntities = this.unitsGroup.GetEntities();
                float playerHealth = 0;
                float enemyHealth = 0;

                foreach (PersistentEntity entity in persistentEntities)
                {
                    bool isFriendly = CombatUIUtility.IsUnitFriendly(entity);
                    var combatEntity = IDUtility.GetLinkedCombatEntity(entity);
                    var executionHistory = combatEntity.executionHistory;
                    
                    // Despite their names, playerHealth and enemyHealth add up barrier and
                    // integrity lost by each side, not health left.
                    float lostBarriers = executionHistory.values.lostBarrier;
                    float lostIntegrity = executionHistory.values.lostIntegrity;
                    var totalHealthLost = lostBarriers + lostIntegrity;
                    
                    if (isFriendly)
                    {
                        playerHealth += totalHealthLost;
                    }
                    else
                    {
                        enemyHealth += totalHealthLost;
                    }
                }

                // Margin of 100: enemies losing 350 against 200 for friendlies exceeds 300 and
                // gives "optimism"; a gap within 100 either way gives "uncertainty".
                float se = 100f;

                if (enemyHealth > playerHealth + se)
                {
                    mood = "optimism";
                }
                else if (playerHealth > enemyHealth + se)
                {
                    mood = "fear";
                }
                else
                {
                    mood = "uncertainty";
                }
            }
            
            AudioUtility.CreateAudioStateEvent(stateGroup, mood + turnIndicator);
            AudioUtility.CreateAudioSyncUpdate("music_combat_cinematic_intensity", intensity);
        }
        
        private void UpdateReactiveMusic()
        {
            if (!combat.hasMusicReactiveStatus)
            {
                return;
            }

            var musicStatus = combat.musicReactiveStatus;

            // The status records the last evaluated turn, so later refreshes in the same turn
            // return here.
            if (musicStatus.turn >= combat.currentTurn.i)
            {
                return;
            }
            
            // The turn is recorded before the modifier and evaluation steps, so an early return
            // below still uses up this turn.
            musicStatus.turn = combat.currentTurn.i;

            int progressChangeBiasByModifier = 0;

            if (combat.hasMusicReactiveModifier)
            {
                var modifier = combat.musicReactiveModifier;
                // Each evaluated turn uses one modifier turn; with 2 left it drops to 1 and
                // applies now, and the next turn it reaches 0 and is removed without applying.
                modifier.numberOfTurns--;
                
                if (modifier.numberOfTurns <= 0)
                {
                    combat.RemoveMusicReactiveModifier();
                }
                else
                {
                    if (modifier.mode == MusicReactiveModifier.Mode.Relative)
                    {
                        progressChangeBiasByModifier = modifier.value;
                    }
                    
                    if (modifier.pauseEvaluation)
                    {
                        // A pausing modifier skips evaluation and leaves progress unchanged for
                        // this turn.
                        return;
                    }
                }
            }

            var balanceOfPower = ReactiveMusicUtility.CalcBalanceOfPower();

            if (!ReactiveMusicUtility.GetProgressFromBalanceOfPower(balanceOfPower, out int progressTargetCore))
            {
                return;
            }
            
            progressTargetCore += progressChangeBiasByModifier;

            if (balanceOfPower.numFriendlies >= DataShortcuts.music.teamIntactThreshold)
            {
                // While enough friendlies remain, the target cannot fall below the configured
                // floor.
                progressTargetCore = Mathf.Max(progressTargetCore, DataShortcuts.music.minProgressWhileTeamIntact);
            }

            int changeDirection = progressTargetCore > musicStatus.progress ? 1 : -1;
            int deltaToTarget = Mathf.Abs(progressTargetCore - musicStatus.progress);

            // Progress moves at most maxStep per turn: from 3 toward 7 with maxStep 2 it becomes
            // 5. When target equals progress the delta is 0 and nothing changes.
            int deltaToApply = Mathf.Min(DataShortcuts.music.maxStep, deltaToTarget) * changeDirection;

            ReactiveMusicUtility.SetProgress(musicStatus.progress + deltaToApply);
        }

        protected override void Execute(List<CombatEntity> entities)
        {
            // The flag is cleared first so every early return below still resets it.
            combat.isMusicRefreshRequired = false;

            if (!combat.hasCurrentTurn)
            {
                return;
            }
            // Configure combat mood music intensity
            var game = Contexts.sharedInstance.game;
            if (game.isCutsceneInProgress)
            {
                return;
            }
            var combatScenarioData = ScenarioUtility.GetCurrentScenario(true);
            
            if (combatScenarioData == null)
            {
                return;
            }
            if (combatScenarioData.coreProc.musicCustom != null)
            {
                if (combat.Simulating)
                {
                    // Custom music only switches the linear state: 1 while simulating, 0 in
                    // planning.
                    AudioUtility.CreateAudioSyncUpdate("music_combat_linear_state", +1.0f);
                }
                else
                {
                    AudioUtility.CreateAudioSyncUpdate("music_combat_linear_state", 0.0f);
                }
                return;
            }
            if (combatScenarioData.coreProc.musicDynamic)
            {
                UpdateDynamicMusic();
                return;
            }
            // Same default as in the dynamic path: 0.2 per turn, clamped to 1.
            float intensity = combat.hasMusicDynamicIntensity ? Mathf.Clamp01(combat.musicDynamicIntensity.f) : Mathf.Clamp01(combat.currentTurn.i * 0.2f);

            if (combat.Simulating)
            {
                AudioUtility.CreateAudioSyncUpdate("music_combat_linear_state", 1.0f);
                AudioUtility.CreateAudioSyncUpdate("music_combat_linear_intensity", intensity);
            }
            else
            {
                AudioUtility.CreateAudioSyncUpdate("music_combat_linear_state", 0.0f);
                AudioUtility.CreateAudioSyncUpdate("music_combat_linear_intensity", intensity);
            }

            // Reactive progress is only evaluated in planning, and only when it is not disabled.
            if (!combat.isMusicReactiveDisabled && !combat.Simulating)
            {
                UpdateReactiveMusic();
            }
        }
    }
}
