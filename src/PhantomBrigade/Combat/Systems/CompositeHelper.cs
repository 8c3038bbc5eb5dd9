/*
 * Works out the world pose of composite child entities from their parent's pose and their own
 * local offset. When a child has a timed animation, the local pose is eased from the stored base
 * toward a target and then held at the target. GetChildTransform only returns values.
 * OnCompositeParentUpdate writes the pose for every child of a parent, and OnCompositeChildUpdate
 * writes it for one child from its parent. Each of the three repeats the same animation step, so a
 * change to it has to be made in all three places.
 */
using System.Linq;
using Entitas;
using UnityEngine;
using PhantomBrigade.Combat.Systems;

namespace PhantomBrigade.Combat.Systems
{
    public static class CompositeHelper
    {
        /// <summary>
        /// Evaluates the child's animation at the given time, then hands the local pose to the
        /// second overload; the entity itself is not modified.
        /// </summary>
        public static void GetChildTransform(Vector3 rootPosition, Quaternion rootRotation, CombatEntity entityChild, float time, out Vector3 childPosition, out Vector3 childDirection)
        {
            var child = entityChild.unitCompositeChild;

            var childPositionLocal = child.position;
            var childRotationLocal = child.rotation;

            // If there's an animation on the child, update the position and rotation first
            if (entityChild.hasUnitCompositeChildAnimation)
            {
                var childAnimation = entityChild.unitCompositeChildAnimation;

                // At or before startTime the stored base pose is used unchanged.
                if (time > childAnimation.startTime)
                {
                    float childAnimationTime = time - childAnimation.startTime;
                    float childAnimationStop = childAnimation.startTime + childAnimation.duration;

                    // Animation has already stopped
                    if (time > childAnimationStop)
                    {
                        childPositionLocal = childAnimation.positionTarget;
                        childRotationLocal = childAnimation.rotationTarget;
                    }
                    // Animation is still active
                    else
                    {
                        // The 0.01 floor keeps the division defined; with start 2, duration 4 and
                        // time 3 the value is 0.25 before easing.
                        float childAnimationTimeNormalized = Mathf.Clamp01(childAnimationTime / Mathf.Max(0.01f, childAnimation.duration));
                        childAnimationTimeNormalized = UtilityMath.EaseInOutSine(childAnimationTimeNormalized, 0f, 1f);

                        // Blends from the stored base pose, which stays unchanged here, toward the
                        // target.
                        childPositionLocal = Vector3.Lerp(childPositionLocal, childAnimation.positionTarget, childAnimationTimeNormalized);
                        childRotationLocal = Quaternion.Lerp(childRotationLocal, childAnimation.rotationTarget, childAnimationTimeNormalized);
                    }
                }
            }

            GetChildTransform(rootPosition, rootRotation, childPositionLocal, childRotationLocal, out childPosition, out childDirection);
        }

        /// <summary>
        /// With the root at (10,0,0) turned 90° around Y and a local offset of (0,0,2), the offset
        /// becomes (2,0,0) and the child lands at (12,0,0); direction is the forward of the
        /// combined rotation.
        /// </summary>
        public static void GetChildTransform(Vector3 rootPosition, Quaternion rootRotation, Vector3 localPosition, Quaternion localRotation, out Vector3 childPosition, out Vector3 childDirection)
        {
            var localRotationWorld = (rootRotation * localRotation);

            childPosition = rootPosition + rootRotation * localPosition;
            childDirection = localRotationWorld * Vector3.forward;
        }

        public static void OnCompositeParentUpdate(CombatEntity parent, float time)
        {
            // Only an enabled, non-destroyed composite parent with both position and rotation
            // places children.
            if (parent == null || parent.isDestroyed || !parent.isEnabled || !parent.isUnitCompositeParent || !parent.hasPosition || !parent.hasRotation)
            {
                return;
            }

            CombatContext c = Contexts.sharedInstance.combat;

            float timeDelta = c.simulationDeltaTime.f;

            var rootPosition = parent.position.v;
            var rootRotation = parent.rotation.q;

            // Children are looked up through the index keyed by the parent's id.
            foreach (var entityChild in c.GetEntitiesWithUnitCompositeChild(parent.id.id))
            {
                if (entityChild == null || entityChild.isDestroyed || !entityChild.isEnabled || !entityChild.hasUnitCompositeChild || !entityChild.hasPosition || !entityChild.hasRotation)
                {
                    // Skips this child so the remaining children are still placed.
                    continue;
                }

                var compositeChild = entityChild.unitCompositeChild;

                var childPositionLocal = compositeChild.position;
                var childRotationLocal = compositeChild.rotation;

                // If there's an animation on the child, update the position and rotation first
                if (entityChild.hasUnitCompositeChildAnimation)
                {
                    var childAnimation = entityChild.unitCompositeChildAnimation;

                    if (time > childAnimation.startTime)
                    {
                        float childAnimationTime = time - childAnimation.startTime;
                        float childAnimationStop = childAnimation.startTime + childAnimation.duration;

                        // Animation has already stopped
                        if (time > childAnimationStop)
                        {
                            childPositionLocal = childAnimation.positionTarget;
                            childRotationLocal = childAnimation.rotationTarget;
                        }
                        // Animation is still active
                        else
                        {
                            float childAnimationTimeNormalized = Mathf.Clamp01(childAnimationTime / Mathf.Max(0.01f, childAnimation.duration));
                            childAnimationTimeNormalized = UtilityMath.EaseInOutSine(childAnimationTimeNormalized, 0f, 1f);

                            childPositionLocal = Vector3.Lerp(childPositionLocal, childAnimation.positionTarget, childAnimationTimeNormalized);
                            childRotationLocal = Quaternion.Lerp(childRotationLocal, childAnimation.rotationTarget, childAnimationTimeNormalized);
                        }
                    }
                }

                // The world rotation is the parent rotation composed with the local one, and the
                // local offset is turned by the parent rotation before being added.
                var rotation = rootRotation * childRotationLocal;
                var position = rootPosition + rootRotation * childPositionLocal;

                entityChild.ReplacePosition(position);
                entityChild.ReplaceRotation(rotation);
                // Only the parent-driven path also sets the primary direction target, with 0 as
                // the second argument.
                entityChild.ReplaceDirectionTargetPrimary(rotation * Vector3.forward, 0f);
            }
        }

        public static void OnCompositeChildUpdate(CombatEntity child, float time)
        {
            if (child == null || child.isDestroyed || !child.isEnabled || !child.hasUnitCompositeChild || !child.hasPosition || !child.hasRotation)
            {
                return;
            }

            var compositeChild = child.unitCompositeChild;
            // The parent is found by the id stored on the child and must pass the same checks as
            // in the parent-driven update.
            var parent = IDUtility.GetCombatEntity(compositeChild.combatID);

            if (parent == null || parent.isDestroyed || !parent.isEnabled || !parent.isUnitCompositeParent || !parent.hasPosition || !parent.hasRotation)
            {
                return;
            }

            var rootPosition = parent.position.v;
            var rootRotation = parent.rotation.q;

            var childPositionLocal = compositeChild.position;
            var childRotationLocal = compositeChild.rotation;

            // If there's an animation on the child, update the position and rotation first
            if (child.hasUnitCompositeChildAnimation)
            {
                var childAnimation = child.unitCompositeChildAnimation;

                if (time > childAnimation.startTime)
                {
                    float childAnimationTime = time - childAnimation.startTime;
                    float childAnimationStop = childAnimation.startTime + childAnimation.duration;

                    // Animation has already stopped
                    if (time > childAnimationStop)
                    {
                        childPositionLocal = childAnimation.positionTarget;
                        childRotationLocal = childAnimation.rotationTarget;
                    }
                    // Animation is still active
                    else
                    {
                        float childAnimationTimeNormalized = Mathf.Clamp01(childAnimationTime / Mathf.Max(0.01f, childAnimation.duration));
                        childAnimationTimeNormalized = UtilityMath.EaseInOutSine(childAnimationTimeNormalized, 0f, 1f);

                        childPositionLocal = Vector3.Lerp(childPositionLocal, childAnimation.positionTarget, childAnimationTimeNormalized);
                        childRotationLocal = Quaternion.Lerp(childRotationLocal, childAnimation.rotationTarget, childAnimationTimeNormalized);
                    }
                }
            }

            var rotation = rootRotation * childRotationLocal;
            var position = rootPosition + rootRotation * childPositionLocal;

            // Unlike the parent-driven update, this path does not set a direction target.
            child.ReplacePosition(position);
            child.ReplaceRotation(rotation);
        }
    }
}
