/*
 * Sends a combat entity's projected rotation to its projection view through IProjectedRotationLink
 * whenever ProjectedRotation is added or replaced on a non-destroyed entity that has one.
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Combat.View;
using PhantomBrigade.Linking;
using UnityEngine;

namespace PhantomBrigade.Combat.Systems
{
    public class ProjectedRotationLinkSystem : ReactiveSystem<CombatEntity>
    {
        public ProjectedRotationLinkSystem(Contexts contexts) : base(contexts.combat)
        {
        }

        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
        {
            return context.CreateCollector(CombatMatcher
                .AllOf(CombatMatcher.ProjectedRotation)
                .AnyOf(CombatMatcher.ProjectionView)
                .NoneOf(CombatMatcher.Destroyed));
        }

        protected override bool Filter(CombatEntity entity)
        {
            // Rechecks the view because collected entities may have lost it before Execute runs;
            // an entity destroyed in between still passes.
            return entity.hasProjectionView;
        }

        protected override void Execute(List<CombatEntity> entities)
        {
            for (int i = 0; i < entities.Count; i++)
            {
                CombatEntity entity = entities[i];
                Quaternion q = entity.projectedRotation.q;
                
                // If the component holds a null view, the cast yields null and no call is made.
                ProjectedCombatView viewInstance = entity.hasProjectionView ? entity.projectionView.view : null;
                ((IProjectedRotationLink)viewInstance)?.OnProjectedRotation(q);
            }
        }
    }
}
