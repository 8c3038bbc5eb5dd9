/*
 * Tells the roster view whether resupply is available, driven by the ResupplySiteActive component
 * being added or removed.
 */
using System.Collections.Generic;
using Entitas;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldUILinkResupplySystem : ReactiveSystem<OverworldEntity>
    {
        readonly OverworldContext overworld;

        public OverworldUILinkResupplySystem(Contexts contexts) : base(contexts.overworld)
        {
            overworld = contexts.overworld;
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.ResupplySiteActive.AddedOrRemoved());
        }

        protected override bool Filter(OverworldEntity entity)
        {
            return true;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            // Reads the context's flag after the changes, so additions and removals in one batch
            // collapse into one call with the final state.
            bool isResupply = overworld.hasResupplySiteActive;
            CIViewOverworldRoster.ins.OnResupplyAvailable(isResupply);
        }
    }
}
