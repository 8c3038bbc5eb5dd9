/*
 * Behavior-tree action that squeezes both ends of the agent's temporary movement range estimate
 * into a fixed window. It fails only when the entity has no temporary behavior data.
 */
using UnityEngine;
using System;
using YamlDotNet.Serialization;

namespace PhantomBrigade.AI.BT.Nodes
{
    using Components;

    [Serializable]
    public class Action_ClampMovementRanges : BTNodeWithoutState
    {
        [YamlForce] private float m_min;
        [YamlForce] private float m_max;

        public Action_ClampMovementRanges() { }

        public Action_ClampMovementRanges(float p_min, float p_max)
        {
            m_min = p_min;
            m_max = p_max;
        }

        public override string DebugText => $"ClampMovementRanges({m_min}, {m_max})";

        protected override BTStatus OnUpdate(AIEntity p_myEntity)
        {
            if ( !p_myEntity.hasBehaviorTempData )
                return BTStatus.Failed;

            var d = p_myEntity.behaviorTempData;
            // Each bound is clamped on its own. With a window of (5, 30), a range of 2..40 becomes
            // 5..30, and 10..20 is left unchanged.
            d.minMovementRange = Mathf.Clamp( d.minMovementRange, m_min, m_max );
            d.maxMovementRange = Mathf.Clamp( d.maxMovementRange, m_min, m_max );
            return BTStatus.Success;
        }
    }
}
