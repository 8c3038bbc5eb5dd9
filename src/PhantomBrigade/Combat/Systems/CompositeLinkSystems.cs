/*
 * Reapplies composite placement whenever the components it depends on change, using the current
 * simulation time. The parent system repositions all children of a parent whose position, rotation
 * or parent flag changed. The child system places a single child when its composite child data is
 * added or replaced.
 */
using System.Collections.Generic;
using Entitas;

namespace PhantomBrigade.Combat.Systems
{
    public class CompositeParentLinkSystem : ReactiveSystem<CombatEntity>
    {
        public CompositeParentLinkSystem(Contexts contexts) : base(contexts.combat)
        {
        }

        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
        {
            // Child entities also trigger this collector when their position is replaced, but the
            // filter drops any that are not composite parents.
            return context.CreateCollector(CombatMatcher.AnyOf(
                CombatMatcher.Position,
                CombatMatcher.Rotation,
                CombatMatcher.UnitCompositeParent));
        }

        protected override bool Filter(CombatEntity entity)
        {
            // Needs an id, since children are found by the parent's id.
            return entity.hasId && !entity.isDestroyed && entity.isUnitCompositeParent && entity.hasPosition && entity.hasRotation;
        }


        protected override void Execute(List<CombatEntity> entities)
        {
            float time = Contexts.sharedInstance.combat.simulationTime.f;

            for (int i = 0, iCount = entities.Count; i < iCount; i++)
            {
                CompositeHelper.OnCompositeParentUpdate(entities[i], time);
            }
        }
    }

    public class CompositeChildLinkSystem : ReactiveSystem<CombatEntity>
    {
        public CompositeChildLinkSystem(Contexts contexts) : base(contexts.combat)
        {
        }

        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
        {
            // Only UnitCompositeChild changes trigger this, so a child's own position writes do
            // not re-run it.
            return context.CreateCollector(CombatMatcher.UnitCompositeChild);
        }

        protected override bool Filter(CombatEntity entity)
        {
            return entity.hasId && !entity.isDestroyed && entity.hasUnitCompositeChild && entity.hasPosition && entity.hasRotation;
        }

        protected override void Execute(List<CombatEntity> entities)
        {
            float time = Contexts.sharedInstance.combat.simulationTime.f;

            for (int i = 0, iCount = entities.Count; i < iCount; i++)
            {
                CompositeHelper.OnCompositeChildUpdate(entities[i], time);
            }
        }
    }
}
