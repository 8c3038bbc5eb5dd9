/*
 * Sends a combat entity's projected position to its projection view through IProjectedPositionLink
 * whenever ProjectedPosition is added or replaced on a non-destroyed entity that has one.
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Combat.View;
using PhantomBrigade.Linking;
using UnityEngine;

namespace PhantomBrigade.Combat.Systems
{
    public class ProjectedPositionLinkSystem : ReactiveSystem<CombatEntity>
    {
        public ProjectedPositionLinkSystem(Contexts contexts) : base(contexts.combat)
        {
        }

        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
        {
            return context.CreateCollector(CombatMatcher
                .AllOf(CombatMatcher.ProjectedPosition)
                .AnyOf(CombatMatcher.ProjectionView)
                .NoneOf(CombatMatcher.Destroyed));
        }

        protected override bool Filter(CombatEntity entity)
        {
            // The collector keeps entities that lost their projection view after being collected,
            // so the view is rechecked here; Destroyed is not.
            return entity.hasProjectionView;
        }

        protected override void Execute(List<CombatEntity> entities)
        {
            for (int i = 0; i < entities.Count; i++)
            {
                CombatEntity entity = entities[i];
                Vector3 v = entity.projectedPosition.v;
                
                // A null view casts to null and the call is skipped.
                ProjectedCombatView viewInstance = entity.hasProjectionView ? entity.projectionView.view : null;
                ((IProjectedPositionLink)viewInstance)?.OnProjectedPosition(v);
            }
        }
    }
}
