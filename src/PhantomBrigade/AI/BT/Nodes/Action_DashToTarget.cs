/*
 * Behavior-tree action that proposes a dash along the navigation cost graph toward the agent's
 * last movement target. It turns the dash down if the dash would cross the engagement band around
 * a target. OnInitialize works out that band once from the main attack's optimal range. OnUpdate
 * waits while a planned move or equipment use is still in progress, then requests the cost graph
 * and fast-forwards by the middle of the estimated dash range. It writes the start and end points
 * as a suggested dash.
 */
using UnityEngine;
using PhantomBrigade.Data;
using UnityEngine.Profiling;
using System;
using YamlDotNet.Serialization;

namespace PhantomBrigade.AI.BT.Nodes
{
    using Components;

    [Serializable]
    public class Action_DashToTarget : BTNodeWithoutState
    {
        [YamlForce] private IVariableSource<CombatEntity> m_targetSource;
        /// <summary>
        /// Lower edge of the band: the optimal range's x, but never closer than the configured
        /// adjacent distance. It is set in OnInitialize and is not serialized.
        /// </summary>
        private float m_minRange;
        /// <summary>
        /// Midpoint of the optimal range. For example, an optimal range of (10, 30) gives 20.
        /// </summary>
        private float m_maxRange;

        public Action_DashToTarget() { }

        public Action_DashToTarget(IVariableSource<CombatEntity> p_targetSource)
        {
            this.m_targetSource = p_targetSource;
        }

        public override string DebugText => $"DashToTarget({m_targetSource})";

        protected override void OnInitialize(AIEntity p_myEntity)
        {
            Vector2 optimalRange = AIUtility.GetOptimalRangeForAction(p_myEntity, AIActionType.AttackMain);
            m_minRange = Mathf.Max(optimalRange.x, DataShortcuts.ai.adjacentDistance);
            m_maxRange = ( optimalRange.x + optimalRange.y ) / 2;
        }

        protected override BTStatus OnUpdate(AIEntity p_myEntity)
        {
            if (!p_myEntity.hasLastMovementTarget)
                return BTStatus.Failed;

            if (!p_myEntity.hasEstimatedDashRange)
                return BTStatus.Failed;

            if (AIUtility.GetIsInMiddleOfPlannedMove(p_myEntity))
                return BTStatus.Running;

            if (AIUtility.GetIsInMiddleOfPlannedEquipmentUse(p_myEntity))
                return BTStatus.Running;

            var targetPos = p_myEntity.lastMovementTarget.target;
            var myPos = AIUtility.GetPlannedPosition(p_myEntity);
            var restricted = AIUtility.GetIsMovementRestricted(p_myEntity);

            // A Busy answer means the graph is not ready on this tick, so the node reports Blocked
            // instead of Failed.
            if (AINavigationService.ins.RequestCostGraph(targetPos, restricted, false) == AINavigationService.RequestStatus.Busy)
                return BTStatus.Blocked;

            var costGraph = AINavigationService.ins.GetCostGraph(targetPos, restricted);

            if (costGraph == null)
                return BTStatus.Error;

            int startIndex = AINavigationService.ins.GetNodeIndexClosestTo(myPos).GetNodeIndex();

            // Aims for the middle of the estimated dash range, so 8..12 gives 10. The range's max
            // is passed to the graph as the hard limit.
            float dashDistance = (p_myEntity.estimatedDashRange.min + p_myEntity.estimatedDashRange.max) / 2;

            // The last argument is the inverse of the stored approach flag. If no forward position
            // is found, the node fails.
            if ( !costGraph.GetFastForwardPos(myPos, startIndex, dashDistance, p_myEntity.estimatedDashRange.max, !p_myEntity.lastMovementTarget.approach, out var endPoint) )
                return BTStatus.Failed;

            float outActualDistance = (endPoint - myPos).magnitude;

            // A missing target, or one without a position, skips the band check, and the dash is
            // suggested anyway.
            var target = m_targetSource.GetValue(p_myEntity);
            if ( target != null && target.hasPosition )
            {
                var targetPosition = target.position.v;
                float distToTargetFrom = (targetPosition - myPos).magnitude;
                float distToTargetTo = (targetPosition - endPoint).magnitude;
                // Rejects a dash that carries the agent from outside the minimum range to inside
                // it. With a band of 10..20, a dash that starts 25 away and ends 8 away fails.
                if (distToTargetFrom > m_minRange && distToTargetTo < m_minRange)
                    return BTStatus.Failed;
                // Also rejects a dash that leaves the maximum range. For example, starting 15 away
                // and ending 22 away fails.
                if (distToTargetFrom < m_maxRange && distToTargetTo > m_maxRange)
                    return BTStatus.Failed;
            }

            p_myEntity.ReplaceSuggestedDash(myPos, endPoint);

            return BTStatus.Success;
        }
    }
}
