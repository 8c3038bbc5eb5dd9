/*
 * Shows or hides every view a combat entity holds (combat, projection and puppet) through
 * IVisibilityLink whenever the Hidden flag is set or cleared.
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Combat.View;
using PhantomBrigade.Linking;

namespace PhantomBrigade.Combat.Systems
{
    public class VisibilityLinkSystem : ReactiveSystem<CombatEntity>
    {
        public VisibilityLinkSystem(Contexts contexts) : base(contexts.combat)
        {
        }

        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
        {
            return CollectorContextExtension.CreateCollector(context,
                CombatMatcher.Hidden.AddedOrRemoved());
        }

        protected override bool Filter(CombatEntity entity)
        {
            // Entities with none of the three views are dropped before Execute.
            return entity.hasCombatView || entity.hasProjectionView || entity.hasPuppetView;
        }

        protected override void Execute(List<CombatEntity> entities)
        {
            for (int i = 0; i < entities.Count; i++)
            {
                CombatEntity entity = entities[i];
                // Inverted from the current flag: setting Hidden sends false and clearing it sends
                // true, so one collector covers both edges.
                bool isVisible = !entity.isHidden;

                CombatView view = entity.hasCombatView ? entity.combatView.view : null;
                ((IVisibilityLink)view)?.OnVisibility(isVisible);

                // Each view is notified independently; a missing or null view is skipped.
                ProjectedCombatView projection = entity.hasProjectionView ? entity.projectionView.view : null;
                ((IVisibilityLink)projection)?.OnVisibility(isVisible);
                
                CombatPuppetView puppet = entity.hasPuppetView ? entity.puppetView.view : null;
                ((IVisibilityLink)puppet)?.OnVisibility(isVisible);
            }
        }
    }
}
