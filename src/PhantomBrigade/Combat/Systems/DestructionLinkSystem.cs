/*
 * Tells each view a destroyed combat entity still holds to run its destroy hook through
 * IOnDestroyLink. An entity is collected when it gains Destroyed while holding a combat,
 * projection or puppet view, or when it gains one of those views while already destroyed.
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Combat.View;
using PhantomBrigade.Linking;

namespace PhantomBrigade.Combat.Systems
{
    public class DestructionLinkSystem : ReactiveSystem<CombatEntity>
    {
        public DestructionLinkSystem(Contexts contexts) : base(contexts.combat)
        {
        }

        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
        {
            return context.CreateCollector(CombatMatcher
                .AllOf(CombatMatcher.Destroyed)
                .AnyOf(CombatMatcher.CombatView, CombatMatcher.ProjectionView, CombatMatcher.PuppetView));
        }

        protected override bool Filter(CombatEntity entity)
        {
            // Nothing is rechecked here; the has-checks in Execute cover views removed after
            // collection.
            return true;
        }

        protected override void Execute(List<CombatEntity> entities)
        {
            for (int i = 0; i < entities.Count; i++)
            {
                CombatEntity entity = entities[i];
                CombatView viewInstance = entity.hasCombatView ? entity.combatView.view : null;
                ((IOnDestroyLink)viewInstance)?.OnDestroyLink();

                ProjectedCombatView projectionView = entity.hasProjectionView ? entity.projectionView.view : null;
                ((IOnDestroyLink)projectionView)?.OnDestroyLink();
                
                CombatPuppetView puppetView = entity.hasPuppetView ? entity.puppetView.view : null;
                ((IOnDestroyLink)puppetView)?.OnDestroyLink();
                
                // The tank animation view is not in the trigger, so it is reached only on entities
                // that also hold one of the three views above.
                CombatTankAnimationView tankAnimationView = entity.hasTankAnimationView ? entity.tankAnimationView.view : null;
                ((IOnDestroyLink)tankAnimationView)?.OnDestroyLink();
            }
        }
    }
}
