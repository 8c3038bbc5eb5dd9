/*
 * Passes a combat entity's painted state to its combat view whenever the Painted flag is set or
 * cleared.
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Combat.View;
using PhantomBrigade.Linking;

namespace PhantomBrigade.Combat.Systems
{
    public class PaintingLinkSystem : ReactiveSystem<CombatEntity>
    {
        public PaintingLinkSystem(Contexts contexts) : base(contexts.combat)
        {
        }

        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
        {
            return CollectorContextExtension.CreateCollector(context,
                CombatMatcher.Painted.AddedOrRemoved());
        }

        protected override bool Filter(CombatEntity entity)
        {
            // Entities with none of the three views are dropped, though only the combat view is
            // notified below.
            return entity.hasCombatView || entity.hasProjectionView || entity.hasPuppetView;
        }

        protected override void Execute(List<CombatEntity> entities)
        {
            for (int i = 0; i < entities.Count; i++)
            {
                CombatEntity entity = entities[i];
                // Reads the current flag rather than assuming it was added, because removal also
                // triggers: clearing Painted sends false.
                bool isVisible = entity.isPainted;

                CombatView view = entity.hasCombatView ? entity.combatView.view : null;
                ((IPaintingLink)view)?.OnPainted(isVisible);
            }
        }
    }
}
