/*
 * Whenever the decisive war objective marker is added to or removed from an enabled overworld
 * entity, gathers every entity currently marked as a war objective, decisive or not, and passes
 * that list to the overworld state view.
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Data;
using UnityEngine;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldUILinkWarObjectivesDecisiveSystem : ReactiveSystem<OverworldEntity>
    {
        private IGroup<OverworldEntity> groupActiveObjectives;

        /// <summary>
        /// Reused buffer; the group refills it on each Execute instead of allocating a new list.
        /// </summary>
        private List<OverworldEntity> entitiesActiveObjectives = new List<OverworldEntity>();

        public OverworldUILinkWarObjectivesDecisiveSystem(Contexts contexts) : base(contexts.overworld)
        {
            groupActiveObjectives = contexts.overworld.GetGroup(OverworldMatcher.WarObjective);
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.WarObjectiveDecisive.AddedOrRemoved());
        }

        protected override bool Filter(OverworldEntity entity)
        {
            return entity.isEnabled;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            List<OverworldEntity> eligibleObjectives = groupActiveObjectives.GetEntities(entitiesActiveObjectives);
            CIViewOverworldState.ins.OnWarObjectiveChanges(eligibleObjectives);
        }
    }
}
