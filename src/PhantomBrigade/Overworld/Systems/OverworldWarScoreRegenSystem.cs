/*
 * Outside of war, recovers the player war score at the configured rate per unit of simulation
 * delta time, capped at the maximum, while keeping the enemy score. With a score of 40, rate 2 and
 * delta 3, the score becomes 46. A missing score counts as 0. The replace triggers the war score
 * reactions such as OverworldWarCandidateSystem and OverworldUILinkWarSystem.
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Data;
using UnityEngine;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldWarScoreRegenSystem : ReactiveSystem<OverworldEntity>
    {
        private readonly OverworldContext overworld;
        private readonly PersistentContext persistent;

        public OverworldWarScoreRegenSystem(Contexts contexts) : base(contexts.overworld)
        {
            overworld = contexts.overworld;
            persistent = contexts.persistent;
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.SimulationTime);
        }

        protected override bool Filter(OverworldEntity entity)
        {
            return entity.isEnabled && !entity.isDestroyed;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            if (overworld.hasProvinceAtWar)
                return;

            float playerWarScoreMax = DataShortcuts.escalation.playerMaxWarScore;
            float playerWarScore = overworld.hasWarScores ? overworld.warScores.playerWarScore : 0f;

            // At or above the maximum there is no replace, so no war score reactions fire.
            if (playerWarScore >= playerWarScoreMax)
                return;

            float regenRate = DataShortcuts.escalation.playerWarScoreRecoveryRate;
            float timeSpan = overworld.simulationDeltaTime.f;

            playerWarScore = Mathf.Min(playerWarScoreMax, playerWarScore + timeSpan * regenRate);
            float enemyWarScore = overworld.hasWarScores ? overworld.warScores.enemyWarScore : 0f;

            overworld.ReplaceWarScores(playerWarScore, enemyWarScore);
        }
    }
}
