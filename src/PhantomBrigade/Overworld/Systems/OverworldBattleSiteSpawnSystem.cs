/*
 * Once per overworld simulation tick, this system drains the player's war score after a grace
 * delay. For an automated war province, it also spawns battle sites in that province at intervals.
 * Two timers on the overworld context drive it. The first is a score decay delay that counts down
 * once and then stays at zero. The second is a spawning timer that is reset to the update interval
 * on every spawn attempt. Both timers are created on the first run, before the war check, so they
 * exist even while no province is at war.
 */
using System.Collections.Generic;
using PhantomBrigade.Data;
using PhantomBrigade.Game;
using UnityEngine;
using Entitas;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldBattleSiteSpawnSystem : ReactiveSystem<OverworldEntity>
    {
        private readonly OverworldContext overworld;
        /// <summary>
        /// Live battle sites, excluding destroyed ones; its count is what gets compared against the
        /// escalation quota.
        /// </summary>
        private readonly IGroup<OverworldEntity> battleSites;

        public OverworldBattleSiteSpawnSystem(Contexts contexts) : base(contexts.overworld)
        {
            overworld = contexts.overworld;

            battleSites = contexts.overworld.GetGroup(
                OverworldMatcher
                    .AllOf(OverworldMatcher.DataLinkOverworldEntityBlueprint, OverworldMatcher.BattleSite, OverworldMatcher.Position)
                    .NoneOf(OverworldMatcher.Destroyed)
            );
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            // The collector fires whenever SimulationTime is added or replaced, so Execute runs
            // once per tick and works on the context and group rather than on the triggering
            // entities.
            return context.CreateCollector(OverworldMatcher.SimulationTime);
        }

        protected override bool Filter(OverworldEntity entity)
        {
            return entity.hasSimulationTime && entity.isEnabled;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            float deltaTime = overworld.simulationDeltaTime.f;

            // Initial one-time score decay delay

            if (!overworld.hasAlliedScoreDecayTimer)
            {
                overworld.ReplaceAlliedScoreDecayTimer(DataShortcuts.escalation.playerWarScoreDecayDelay);
            }

            if (!overworld.hasBattleSiteSpawningTimer)
            {
                overworld.ReplaceBattleSiteSpawningTimer(DataShortcuts.escalation.battleSiteStartDelay);
            }

            // With no province at war, or a paused or negative delta, the method returns after
            // timer setup, so neither timer counts down.
            if (!overworld.hasProvinceAtWar || overworld.simulationDeltaTime.f <= 0f)
                return;

            // Resolves the war province from persistent ID to persistent entity to linked
            // overworld entity; nothing below checks that province for null.
            var providerOverworldProvince = IDUtility.GetLinkedOverworldEntity(IDUtility.GetPersistentEntity(overworld.provinceAtWar.persistentID));
            var data = providerOverworldProvince.dataLinkOverworldProvince.data;

            // Handle score decay when resolution isn't actively happening

            float playerWarScore = overworld.hasWarScores ? overworld.warScores.playerWarScore : 0f;
            float playerScoreMax = DataShortcuts.escalation.playerMaxWarScore;

            float scoreDecayDelay = overworld.alliedScoreDecayTimer.timerLeft;
            // Clamped so the delay never goes negative, e.g. 0.3 left with a delta of 0.5 gives 0.
            scoreDecayDelay = Mathf.Max(0f, scoreDecayDelay - deltaTime);

            if (scoreDecayDelay > 0f)
            {
                overworld.ReplaceAlliedScoreDecayTimer(scoreDecayDelay);
            }
            else
            {
                // Once expired, the delay stays at zero, so decay is applied every frame, scaled by
                // elapsed time.
                overworld.ReplaceAlliedScoreDecayTimer(0f);

                // Once the grace period is over, we can begin slowly draining points

                float playerWarScoreDecayRate = DataShortcuts.escalation.playerWarScoreDecayRate;
                // The difficulty multiplier scales the drain; if it makes the rate zero or less,
                // the score is left untouched.
                float difficultyMultiplier = DifficultyUtility.GetMultiplier("overworld_rate_war_score_drain");
                playerWarScoreDecayRate *= difficultyMultiplier;

                if (playerWarScoreDecayRate > 0f)
                {
                    // The floor is 0 when the province sets warDefeatScoreDecay, otherwise 10% of
                    // the max; e.g. max 100, score 12, rate 5, delta 1 gives max(10, 7) = 10. The
                    // enemy score is written back unchanged.
                    playerWarScore = Mathf.Max(data.warDefeatScoreDecay ? 0f : playerScoreMax * 0.1f, playerWarScore - playerWarScoreDecayRate * deltaTime);

                    float enemyWarScore = overworld.hasWarScores ? overworld.warScores.enemyWarScore : 0f;
                    overworld.ReplaceWarScores(playerWarScore, enemyWarScore);
                }
            }

            // Handle progression via battle sites if resolution is happening automatically

            if (!data.warAutomated)
                return;

            // Handle generation of new battle sites when score is low

            if (playerWarScore > playerScoreMax * 0.9f)
                return;

            // This check runs after the 90% check above, which uses the score after this tick's
            // decay; while either condition returns, the spawning timer is frozen.
            if (battleSites.count >= DataShortcuts.escalation.battleSiteQuota)
                return;

            float spawningTimer = overworld.battleSiteSpawningTimer.timerLeft;
            spawningTimer = Mathf.Max(0f, spawningTimer - deltaTime);

            if (spawningTimer > 0f)
            {
                overworld.ReplaceBattleSiteSpawningTimer(spawningTimer);
                return;
            }
            else
            {
                // The timer is reset before the attempt, so a missing settings entry or a failed
                // instantiation still waits a full interval before retrying.
                spawningTimer = DataShortcuts.escalation.battleSiteUpdateInterval;
                overworld.ReplaceBattleSiteSpawningTimer(spawningTimer);
            }

            DataContainerOverworldSiteGenerationSettings settings = DataMultiLinker<DataContainerOverworldSiteGenerationSettings>.GetEntry("war_battlesite");

            if (settings == null)
                return;

            // Picks a site by the settings' tags inside the war province; a null result means
            // nothing is marked, logged or counted this interval.
            var providerSite = OverworldUtility.InstantiateFromTagsInProvince(providerOverworldProvince, settings.siteTags, "battlesite", "Invaders");

            if (providerSite != null)
            {
                // The site is marked known, recognized, in vision range and intel-locked, with its
                // last detected position set to its current one, so the player sees it at once.
                providerSite.isPlayerKnown = true;
                providerSite.isPlayerRecognized = true;
                providerSite.isInPlayerVisionRange = true;
                providerSite.isIntelLocked = true;

                providerSite.ReplacePositionDetectedLast(providerSite.position.v);

                string memoryBlock = "world_auto_war_battlesite";
                // The value 1 in this memory block on the site's persistent entity tags it as an
                // automatic war battle site.
                OverworldUtility.SetMemoryFloat(providerSite.GetLinkedPersistentEntity(), memoryBlock, 1f);

                // Add a log message about the newly created battle site

                CIViewOverworldLog.AddMessage(data.textName + ": " + Txt.Get("ui_overworld", "log_war_battlesite_spawn"), "faction_enemy", UIColorType.Hover, true);
                // World memory counter of automatic battle sites created, paired with the loss
                // counter in the timeout system.
                OverworldUtility.IncrementWorldMemory("world_auto_province_war_battles_created");
                Debug.LogWarning($"New war battle site: {providerSite.ToLog()} | ");

                AudioUtility.CreateAudioEvent(AudioEventUIOverworld.UIMapContestButtonSitePopup);
            }
        }
    }
}
