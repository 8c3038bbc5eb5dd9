/*
 * Every overworld simulation tick, this system counts down all battle sites and resolves expired
 * ones as player losses. The countdown speed is scaled by the escalation decay multiplier. An
 * expired site costs a random war score from its blueprint's range, reduced by hope, and costs
 * nothing if the war province is not automated. The site and its persistent entity are flagged
 * destroyed, and a log line, memory counter and sound are emitted. The shared spawning timer used
 * by the spawn system is then pushed back by one update interval.
 */
using System.Collections.Generic;
using PhantomBrigade.Data;
using PhantomBrigade.Game;
using Entitas;
using UnityEngine;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldBattleSiteTimeoutSystem : ReactiveSystem<OverworldEntity>
    {
        /// <summary>
        /// Matches every BattleSite entity; unlike the spawn system's group, it does not exclude
        /// Destroyed.
        /// </summary>
        private readonly IGroup<OverworldEntity> battleSites;

        public OverworldBattleSiteTimeoutSystem(Contexts contexts) : base(contexts.overworld)
        {
            battleSites = contexts.overworld.GetGroup(
                OverworldMatcher.BattleSite
            );
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.SimulationTime);
        }

        protected override bool Filter(OverworldEntity entity)
        {
            // Only isEnabled is checked here, while the spawn system also requires
            // hasSimulationTime.
            return entity.isEnabled;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            float deltaTime = Contexts.sharedInstance.overworld.simulationDeltaTime.f;
            float timerSpeed = DataShortcuts.escalation.battleSiteDecayMultiplier;

            foreach (var battleSite in battleSites)
            {
                // E.g. 10 remaining, delta 0.5, multiplier 2 gives 9.
                float timer = battleSite.battleSite.timeRemaining - (deltaTime * timerSpeed);
                battleSite.ReplaceBattleSite(timer);

                if (timer <= 0f)
                {
                    var settings = battleSite.dataLinkOverworldEntityBlueprint.data;
                    var overworld = Contexts.sharedInstance.overworld;

                    // Remove war score
                    float warScore = UnityEngine.Random.Range(settings.battleSiteProcessed.warScoreLostMin, settings.battleSiteProcessed.warScoreLostMax);
                    // E.g. hope 2 with scale 0.1 gives a factor of 0.8, so a rolled loss of 10
                    // becomes 8; a factor of zero or below yields no deduction.
                    float hope = 1f - overworld.hope.i * DataShortcuts.escalation.hopeWarScoreScale;
                    warScore *= hope;

                    // Passes null when no province is at war; the `?.` on the next line keeps
                    // dataProvince null in that case.
                    var overworldProvince = IDUtility.GetLinkedOverworldEntity(overworld.hasProvinceAtWar ? IDUtility.GetPersistentEntity(overworld.provinceAtWar.persistentID) : null);
                    var dataProvince = overworldProvince?.dataLinkOverworldProvince.data;

                    // A non-automated province cancels the score loss, but the site is still
                    // logged, destroyed and delays spawning.
                    if (dataProvince != null && !dataProvince.warAutomated)
                    {
                        warScore = 0f;
                    }

                    if (warScore > 0f)
                    {
                        // The deduction has no floor here, unlike the decay in the spawn system.
                        overworld.ReplaceWarScores(overworld.warScores.playerWarScore - warScore, overworld.warScores.enemyWarScore);
                    }

                    // Add a log message about the auto loss

                    if (dataProvince != null)
                    {
                        CIViewOverworldLog.AddMessage(dataProvince.textName + ": " + Txt.Get("ui_overworld", "log_war_battlesite_loss"), "faction_enemy", UIColorType.Hover, true);
                        OverworldUtility.IncrementWorldMemory("world_auto_province_war_battles_lost");
                    }

                    // Destroy the overworld and persistent entities

                    if (OverworldUtility.TryGetPersistentEntity(battleSite, out var battleSitePersistent))
                    {
                        // Destroyed flags are set only when the linked persistent entity is found.
                        battleSite.isDestroyed = true;
                        battleSitePersistent.isDestroyed = true;
                    }

                    AudioUtility.CreateAudioEvent(AudioEventUIOverworld.UIMapContestButtonSiteTimeout);

                    // Delay spawning time for a new battle site

                    float spawningTimer = overworld.hasBattleSiteSpawningTimer ? overworld.battleSiteSpawningTimer.timerLeft : 0f;
                    // Adds to whatever time is left rather than resetting it, treating a missing
                    // timer as 0, so several timeouts stack their delays.
                    overworld.ReplaceBattleSiteSpawningTimer(spawningTimer + DataShortcuts.escalation.battleSiteUpdateInterval);
                }
            }
        }
    }
}
