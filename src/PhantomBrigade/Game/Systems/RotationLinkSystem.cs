/*
 * Each late update, turns every linked target transform about one chosen local axis by the angle,
 * measured in the plane across that axis, to the reference transform's forward direction. An
 * entity whose reference or target transform has gone null is flagged destroyed.
 */
using Entitas;
using UnityEngine;
using RootMotion;

namespace PhantomBrigade.Game.Systems
{
    public class RotationLinkSystem : ILateExecuteSystem
    {
        public IGroup<GameEntity> linkedEntities;

        public RotationLinkSystem(Contexts contexts)
        {
            linkedEntities = contexts.game.GetGroup(GameMatcher.AllOf(GameMatcher.ReferenceTransform, GameMatcher.TargetTransform, GameMatcher.RotationAxisLink).NoneOf(GameMatcher.Destroyed));
        }

        public void LateExecute()
        {
            foreach (var entity in linkedEntities.GetEntities())
            {
                if (entity != null)
                {
                    if (entity.referenceTransform.t == null || entity.targetTransform.t == null)
                    {
                        entity.isDestroyed = true;
                        break;
                    }

                    // The reference forward is expressed in the target's local space, so the angle
                    // is relative to the target's current pose.
                    Vector3 dirOut = entity.targetTransform.t.InverseTransformDirection(entity.referenceTransform.t.forward);
                    float deltaAngle = 0f;
                    Vector3 angleAxis = Vector3.zero;
                    switch (entity.rotationAxisLink.e)
                    {
                        case Axis.X:
                            angleAxis = Vector3.right;
                            deltaAngle = Mathf.Atan2(-dirOut.y, dirOut.z) * Mathf.Rad2Deg;
                            break;
                        case Axis.Y:
                            angleAxis = Vector3.up;
                            // Example for Y: dirOut (1,0,1) gives atan2(1,1) = 45, so the target
                            // turns 45 degrees about its local up. On the next frame dirOut lies
                            // along local forward and the delta is 0.
                            deltaAngle = Mathf.Atan2(dirOut.x, dirOut.z) * Mathf.Rad2Deg;
                            break;
                        case Axis.Z:
                            angleAxis = Vector3.forward;
                            deltaAngle = Mathf.Atan2(dirOut.x, dirOut.y) * Mathf.Rad2Deg;
                            break;
                    }
                    // Multiplying on the right applies the delta in local space. An enum value
                    // other than X, Y or Z leaves angleAxis at zero, so no rotation happens.
                    entity.targetTransform.t.rotation *= Quaternion.Euler(angleAxis * deltaAngle);                    
                }
            }
        }
    }
}
