/*
 * Each frame, while the overworld scene is active, snaps entities flagged with an unchecked
 * position onto the terrain height. It casts a ray straight down from y = 200 for 400 units,
 * covering heights from 200 down to -200. Entities already within 0.1 units of the ground keep
 * their position. A missed raycast logs a warning and draws the ray in red for 10 seconds.
 */
using Entitas;
using PhantomBrigade.Data;
using UnityEngine;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldPositionValidationSystem : IExecuteSystem
    {
        private readonly IGroup<OverworldEntity> positionUncheckedGroup;

        public OverworldPositionValidationSystem(Contexts context)
        {
            positionUncheckedGroup = context.overworld.GetGroup(OverworldMatcher.PositionUnchecked);
        }

        public void Execute()
        {
            if (!OverworldSceneHelper.IsActive())
                return;

            // The array is a snapshot, so clearing the flag below removes entities from the group
            // without disturbing the loop.
            var e1 = positionUncheckedGroup.GetEntities();
            for (int k = 0, kCount = e1.Length; k < kCount; k++)
            {
                var e = e1[k];
                // The flag is cleared before the raycast, so each entity is checked once even if
                // the terrain is missed.
                e.isPositionUnchecked = false;
                var positionCurrent = e.position.v;
                var positionRaycast = new Vector3(positionCurrent.x, 200, positionCurrent.z);

                RaycastHit hit;
                if (Physics.Raycast(new Ray(positionRaycast, Vector3.down), out hit, 400, LayerMasks.environmentMask))
                {
                    float gap = Mathf.Abs(positionCurrent.y - hit.point.y);
                    // Example: y = 5 over ground at 4.95 gives a gap of 0.05 and stays; over
                    // ground at 3 it snaps to 3.
                    if (gap >= 0.1f)
                    {
                        e.ReplacePosition(new Vector3(positionCurrent.x, hit.point.y, positionCurrent.z));
                        // The target is set to the snapped position so the entity doesn't move
                        // back toward the old height.
                        e.ReplacePositionTarget(e.position.v);
                    }
                }
                else
                {
                    Debug.LogWarning($"Failed to validate position of static object {e.nameInternal.s}, raycast couldn't reach terrain from {positionRaycast}");
                    Debug.DrawLine(positionRaycast, positionRaycast + Vector3.down * 400, Color.red, 10);
                }
            }
        }
    }
}
