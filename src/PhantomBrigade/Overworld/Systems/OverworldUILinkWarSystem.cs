/*
 * When war scores are added or removed on an enabled, live overworld entity, copies the context's
 * player and enemy war scores into the player base's memory. It then sends both scores, with the
 * escalation maxima, to the overworld state view.
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Data;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldUILinkWarSystem : ReactiveSystem<OverworldEntity>
    {
        public OverworldUILinkWarSystem(Contexts contexts) : base(contexts.overworld)
        {

        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.WarScores.AddedOrRemoved());
        }

        protected override bool Filter(OverworldEntity entity)
        {
            // Requiring hasWarScores filters out a pure removal, since the entity no longer holds
            // the component.
            return entity.hasWarScores && entity.isEnabled && !entity.isDestroyed;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            var contextOverworld = Contexts.sharedInstance.overworld;
            var settings = DataLinker<DataContainerSettingsEscalation>.data;

            var saveEntity = IDUtility.playerBasePersistent;
            // Without a player base the memory writes are skipped, but the view is still updated.
            if (saveEntity != null)
            {
                OverworldUtility.SetMemoryFloat(saveEntity, "world_auto_war_score_player", contextOverworld.warScores.playerWarScore);
                OverworldUtility.SetMemoryFloat(saveEntity, "world_auto_war_score_enemy", contextOverworld.warScores.enemyWarScore);
            }

            CIViewOverworldState.ins.OnWarScoresChanged
            (
                contextOverworld.warScores.playerWarScore, 
                contextOverworld.warScores.enemyWarScore,
                settings.playerMaxWarScore,
                settings.enemyMaxWarScore
            );
        }
    }
}
