/*
 * On every simulation time change, passes the current simulation time to the view of each entity
 * that has an overworld view and is known to the player.
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Data;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldViewTimeSystem : ReactiveSystem<OverworldEntity>
    {
        private readonly OverworldContext overworld;
        private readonly IGroup<OverworldEntity> viewGroup;
        /// <summary>
        /// Reused list that the group refills on each Execute, avoiding a new allocation per time
        /// step.
        /// </summary>
        private readonly List<OverworldEntity> entityBuffer = new List<OverworldEntity>();

        public OverworldViewTimeSystem(Contexts context) : base(context.overworld)
        {
            overworld = context.overworld;
            // Views of entities the player does not know are not updated with the time.
            viewGroup = overworld.GetGroup(OverworldMatcher.AllOf(
                OverworldMatcher.OverworldView,
                OverworldMatcher.PlayerKnown
                ));
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.SimulationTime);
        }

        protected override bool Filter(OverworldEntity entity)
        {
            return true;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            float simulationTime = overworld.simulationTime.f;
            var entitiesToUpdate = viewGroup.GetEntities(entityBuffer);

            for (int i = 0; i < entitiesToUpdate.Count; i++)
            {
                entitiesToUpdate[i].overworldView.view.OnSimulationTime(simulationTime);
            }
        }
    }
}
