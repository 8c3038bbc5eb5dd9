/*
 * Counts down a war base spawn timer by simulation delta time while a province is at war and time
 * is running. When the timer reaches zero, it restarts at the full spawn interval. If the enemy
 * war score is then above zero, it asks OverworldUtility to try spawning war bases.
 */
using Entitas;
using System.Collections.Generic;
using UnityEngine;
using PhantomBrigade.Data;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldWarBaseSpawnSystem : ReactiveSystem<OverworldEntity>
    {
        private readonly OverworldContext overworld;
        private readonly IGroup<OverworldEntity> battleSites;

        public OverworldWarBaseSpawnSystem(Contexts contexts) : base(contexts.overworld)
        {
            overworld = contexts.overworld;

            battleSites = contexts.overworld.GetGroup(OverworldMatcher.AllOf(
                OverworldMatcher.DataLinkOverworldEntityBlueprint,
                OverworldMatcher.BattleSite,
                OverworldMatcher.Position)
                .NoneOf(
                OverworldMatcher.Destroyed));
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.SimulationTime);
        }

        protected override bool Filter(OverworldEntity entity)
        {
            return entity.hasSimulationTime && entity.isEnabled;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            // Created at the full interval on the first run, before the war check, so it exists
            // during peace. It does not count down then, nor while the delta is zero.
            if (!overworld.hasWarBaseSpawningTimer)
                overworld.ReplaceWarBaseSpawningTimer(DataShortcuts.escalation.warBaseSpawnInterval);

            if (!overworld.hasProvinceAtWar || overworld.simulationDeltaTime.f <= 0f)
                return;

            // Wait for next spawn

            float timerTimeLeft = overworld.warBaseSpawningTimer.timerLeft;
            // Clamped at zero: 3 left with a delta of 5 gives 0 and triggers on this call. The
            // overshoot of 2 is dropped, so the next period starts at the full interval.
            timerTimeLeft = Mathf.Max(0f, timerTimeLeft - overworld.simulationDeltaTime.f);

            if (timerTimeLeft > 0f)
            {
                overworld.ReplaceWarBaseSpawningTimer(timerTimeLeft);
                return;
            }

            // Reset timer and check if spawn is appropriate
            timerTimeLeft = DataShortcuts.escalation.warBaseSpawnInterval;
            overworld.ReplaceWarBaseSpawningTimer(timerTimeLeft);
            float warScoreEnemy = overworld.hasWarScores ? overworld.warScores.enemyWarScore : 0f;

            // The timer was already reset above, so a zero enemy score skips a whole interval.
            if (warScoreEnemy <= 0f)
                return;

            // Attempt to spawn a new enemy object in the province

            OverworldUtility.TrySpawnWarBases();
        }
    }
}
