/*
 * On each simulation time change, the system updates composite roots and commits finished child
 * animations. Roots with a simple visual manager get the time, the delta and whether their
 * persistent entity is linked and not wrecked. A child whose animation has ended has its target
 * pose written back as its new base, and the animation component is removed.
 */
using Entitas;
using System.Collections.Generic;

using PhantomBrigade.Combat.Systems;
using PhantomBrigade.Combat.View;

namespace PhantomBrigade.Combat.Systems
{
    public class CompositeTimeLinkSystem : ReactiveSystem<CombatEntity>
    {
        private readonly CombatContext combat;
        /// <summary>
        /// Composite roots and children that have a link component and are not destroyed.
        /// </summary>
        private readonly IGroup<CombatEntity> compositeRootsGroup;
        private readonly IGroup<CombatEntity> compositeChildGroup;

        public CompositeTimeLinkSystem(Contexts contexts) : base(contexts.combat)
        {
            this.combat = contexts.combat;

            this.compositeRootsGroup = combat.GetGroup
            (
                CombatMatcher.AllOf
                (
                    CombatMatcher.UnitCompositeRoot,
                    CombatMatcher.UnitCompositeLink
                )
                .NoneOf(CombatMatcher.Destroyed)
            );
            
            this.compositeChildGroup = combat.GetGroup
            (
                CombatMatcher.AllOf
                (
                    CombatMatcher.UnitCompositeChild,
                    CombatMatcher.UnitCompositeLink
                )
                .NoneOf(CombatMatcher.Destroyed)
            );
        }

        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
        {
            return context.CreateCollector(CombatMatcher.SimulationTime);
        }

        protected override bool Filter(CombatEntity entity)
        {
            return entity.hasSimulationTime;
        }

        protected override void Execute(List<CombatEntity> entities)
        {
            float time = combat.simulationTime.f;
            float timeDelta = combat.simulationDeltaTime.f;

            foreach(CombatEntity entity in this.compositeRootsGroup)
            {
                PersistentEntity connector = IDUtility.GetLinkedPersistentEntity(entity);

                // A root counts as simulated only when it is linked to a persistent entity that is
                // not wrecked.
                bool isSimulated = connector != null && !connector.isWrecked;

                if (entity.hasCombatView)
                {
                    CombatView view = entity.combatView.view;

                    // Only UnitVisualManagerSimple views get composite time updates; other
                    // managers are skipped.
                    UnitVisualManagerSimple simpleVisual = view.visualManager as UnitVisualManagerSimple;

                    if (simpleVisual != null)
                    {
                        simpleVisual.OnTimeChangeComposite(time, timeDelta, isSimulated);
                    }
                }
            }

            foreach(CombatEntity entity in this.compositeChildGroup)
            {
                if (entity.hasUnitCompositeChildAnimation)
                {
                    var animation = entity.unitCompositeChildAnimation;
                    float animationEnd = animation.startTime + animation.duration;

                    // The check is inclusive: start 5 and duration 2 commit at time 7. Replacing
                    // UnitCompositeChild then triggers CompositeChildLinkSystem, which places the
                    // child from its new base.
                    if (time >= animationEnd)
                    {
                        int id = entity.unitCompositeChild.combatID;
                        entity.ReplaceUnitCompositeChild(id, animation.positionTarget, animation.rotationTarget);
                        entity.RemoveUnitCompositeChildAnimation();
                    }
                }
            }
        }
    }
}
