/*
 * Mirrors the war-objective flag onto the view, refreshes the overlay, and refreshes the selection
 * info if this entity is the current one, each time the flag is added or removed.
 */
using System.Collections.Generic;
using Entitas;

namespace PhantomBrigade.Overworld.Systems
{
    public class WarObjectiveLinkSystem : ReactiveSystem<OverworldEntity>
    {
        public WarObjectiveLinkSystem(Contexts contexts) : base(contexts.overworld)
        {
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.WarObjective.AddedOrRemoved()); 
        }

        protected override bool Filter(OverworldEntity entity)
        {
            return entity.hasOverworldView;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            for (var i = 0; i < entities.Count; i++)
            {
                var e = entities[i];

                // Reads the flag's current value, so on removal every consumer sees false.
                var state = e.isWarObjective;
                e.overworldView.view?.OnWarObjectiveChange(state);
                CIViewOverworldOverlays.ins.OnEntityChange(e);
                CIViewOverworldSelectionInfo.ins.OnEntityRefreshIfCurrent(e);
            }
        }
    }
}
