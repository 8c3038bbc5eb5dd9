/*
 * Whenever a BattleSite component is added to or removed from an enabled overworld entity, gives
 * the overworld state view the full current set of battle-site entities, not just the changed
 * ones.
 */
using System.Collections.Generic;
using Entitas;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldUILinkBattleSiteSystem : ReactiveSystem<OverworldEntity>
    {
        IGroup<OverworldEntity> groupActiveBattlesites;
        readonly List<OverworldEntity> entitiesActiveBattlesites = new List<OverworldEntity>();

        public OverworldUILinkBattleSiteSystem(Contexts contexts) : base(contexts.overworld)
        {
            groupActiveBattlesites = contexts.overworld.GetGroup(OverworldMatcher.BattleSite);
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.BattleSite.AddedOrRemoved());
        }

        protected override bool Filter(OverworldEntity entity)
        {
            return entity.isEnabled;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            // Fills the reused list field with the group's current members, which avoids a new
            // array on each call.
            var entitiesActive = groupActiveBattlesites.GetEntities(entitiesActiveBattlesites);
            CIViewOverworldState.ins.OnWarBattleSiteChanges(entitiesActive);
        }
    }
}
