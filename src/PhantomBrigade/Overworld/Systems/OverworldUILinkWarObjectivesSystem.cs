/*
 * Whenever a WarObjective component is added to or removed from an enabled overworld entity, sends
 * the full current set of war objective entities to the overworld state view.
 */
using System.Collections.Generic;
using Entitas;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldUILinkWarObjectivesSystem : ReactiveSystem<OverworldEntity>
    {
        IGroup<OverworldEntity> groupActiveObjectives;
        readonly List<OverworldEntity> entitiesActiveObjectives = new List<OverworldEntity>();

        public OverworldUILinkWarObjectivesSystem(Contexts contexts) : base(contexts.overworld)
        {
            groupActiveObjectives = contexts.overworld.GetGroup(OverworldMatcher.WarObjective);
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.WarObjective.AddedOrRemoved());
        }

        protected override bool Filter(OverworldEntity entity)
        {
            return entity.isEnabled;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            // Refills the reused list from the group, so the view always gets every current
            // objective, not just the changed ones.
            var entitiesActive = groupActiveObjectives.GetEntities(entitiesActiveObjectives);
            CIViewOverworldState.ins.OnWarObjectiveChanges(entitiesActive);
        }
    }
}
