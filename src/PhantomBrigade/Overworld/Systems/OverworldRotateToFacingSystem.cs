/*
 * On each simulation time change, snaps every overworld entity that has rotation, facing and
 * rotate-to-facing, and is neither destroyed nor deployed, to look along its facing vector. The
 * rotation is replaced outright, with no turning speed or interpolation.
 */
using System.Collections.Generic;
using UnityEngine;
using Entitas;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldRotateToFacingSystem : ReactiveSystem<OverworldEntity>
    {
        static List<OverworldEntity> entityBuffer = new List<OverworldEntity>();
        private readonly IGroup<OverworldEntity> facingEntities;

        public OverworldRotateToFacingSystem(Contexts context) : base(context.overworld)
        {
            OverworldContext overworld = context.overworld;
            facingEntities = overworld.GetGroup(OverworldMatcher
                .AllOf(OverworldMatcher.Rotation,
                    OverworldMatcher.Facing, OverworldMatcher.RotateToFacing)
                .NoneOf(OverworldMatcher.Destroyed, OverworldMatcher.Deployed));
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.SimulationTime);
        }

        protected override bool Filter(OverworldEntity entity)
        {
            return entity.hasSimulationTime;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            // The triggering entities are not used; the facing group is read into a static buffer
            // instead.
            var es = facingEntities.GetEntities(entityBuffer);

            for (int i = 0; i < es.Count; i++)
            {
                OverworldEntity e = es[i];

                Vector3 facingDir = e.facing.v;

                // A zero-length facing has no direction to look along, so the entity keeps its
                // current rotation.
                if (facingDir.magnitude <= 0f) continue;

                Quaternion targetRotation = Quaternion.LookRotation(facingDir);
                e.ReplaceRotation(targetRotation);
            }
        }
    }
}
