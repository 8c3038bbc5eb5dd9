/*
 * Whenever the night flag of the overworld context is added or removed, tells every entity with an
 * overworld view, and the camera linker, whether it is now night.
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Data;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldViewNightfallSystem : ReactiveSystem<OverworldEntity>
    {
        private readonly OverworldContext overworld;

        private readonly IGroup<OverworldEntity> viewGroup;

        public OverworldViewNightfallSystem(Contexts context) : base(context.overworld)
        {
            overworld = context.overworld;
            // All entities with a view, whether the player knows them or not.
            viewGroup = overworld.GetGroup(OverworldMatcher.OverworldView);
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.TimeOfDayNight.AddedOrRemoved());
        }

        protected override bool Filter(OverworldEntity entity)
        {
            // Every collected entity passes, so daybreak (the flag's removal) propagates as well
            // as nightfall.
            return true;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            bool isTimeOfDayNight = overworld.isTimeOfDayNight;

            foreach (OverworldEntity e in viewGroup.GetEntities())
            {
                e.overworldView.view.OnTimeOfDayChange(isTimeOfDayNight);
            }

            UtilityCameraLinker.OnNightfall(isTimeOfDayNight);
        }
    }
}
