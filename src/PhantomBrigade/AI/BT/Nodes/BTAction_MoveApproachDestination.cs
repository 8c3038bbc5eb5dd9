/*
 * Behavior-tree action that moves the agent toward its blackboard destination point over several
 * updates, adding suggested move options until no graph move lowers the cost. The goal point is
 * read from the entity's behavior destination component. Each update either follows a detour
 * around movement blockers or suggests the cost-reducing moves from the destination's cost graph.
 * A unit tagged uncollideable searches its detour without the blocker list. Detour mode and its
 * success threshold are per-run state reset by OnInitialize, and the options list is a static
 * buffer shared across instances.
 */
using UnityEngine;
using System.Collections.Generic;
using PhantomBrigade.Data;
using System;
using System.Linq;
using PhantomBrigade.Functions;
using YamlDotNet.Serialization;

namespace PhantomBrigade.AI.BT.Nodes
{
    using Components;

    [Serializable]
    public class BTAction_MoveApproachDestination : BTNodeWithState<BTState_MoveApproachDestination>
    {
        [YamlForce] private IVariableSource<Vector3> m_targetSource;
        /// <summary>
        /// Detour search budget, in multiples of the area's horizontal cost. A value of 0 gives a
        /// zero budget.
        /// </summary>
        [YamlForce] private uint m_blockerSearchNSteps;
        /// <summary>
        /// Turn-time limit below which a detour step is still suggested.
        /// </summary>
        [YamlForce] private IVariableSource<float> m_threshold;

        public BTAction_MoveApproachDestination() { }

        public BTAction_MoveApproachDestination(IVariableSource<Vector3> p_targetSource, IVariableSource<float> p_threshold, uint p_blockerSearchNSteps = 0)
        {
            this.m_targetSource = p_targetSource;
            this.m_threshold = p_threshold;
            this.m_blockerSearchNSteps = p_blockerSearchNSteps;
        }

        public override string DebugText => $"MoveApproachDestination({m_targetSource}, {m_threshold}, {m_blockerSearchNSteps})";

        (Vector3 position, bool valid) GetTargetPos(AIEntity p_myEntity)
        {
            // Without a destination component, the node fails on this update.
            if (!p_myEntity.hasAgentBehaviorDestination)
                return (Vector3.zero, false);

            return (p_myEntity.agentBehaviorDestination.v, true);
        }

        protected override void OnInitialize(AIEntity p_myEntity)
        {
            m_currentState.m_pathAroundBlockersMode = false;
            // Stays MaxValue until the first detour search sets it to the cost at the start node.
            m_currentState.m_successThreshold = uint.MaxValue;
        }

        protected override BTStatus OnUpdate(AIEntity p_myEntity)
        {
            // A move that is still being carried out keeps the node Running without re-planning.
            if (AIUtility.GetIsInMiddleOfPlannedMove(p_myEntity))
                return BTStatus.Running;

            var (targetPos, isValid) = GetTargetPos(p_myEntity);
            if (!isValid)
                return BTStatus.Failed;

            var myPos = AIUtility.GetPlannedPosition(p_myEntity);
            var restricted = AIUtility.GetIsMovementRestricted(p_myEntity);

            // A cost table still being built ends this update with Blocked, before any move is
            // suggested.
            if (AINavigationService.ins.RequestCostGraph(targetPos, restricted, false) == AINavigationService.RequestStatus.Busy)
                return BTStatus.Blocked;

            // Recorded as an approach target for the rest of this run. OnTerminate removes it.
            p_myEntity.ReplaceLastMovementTarget(targetPos, true);

            var aiContext = Contexts.sharedInstance.aI;

            s_options.Clear();

            float turnTime;
            if (aiContext.hasMovementBlockers)
            {
                // Detours are searched only when blockers exist and either the agent waited last
                // time or it is already following a detour.
                if (p_myEntity.WaitedLastTime || m_currentState.m_pathAroundBlockersMode)
                {
                    var costGraph = AINavigationService.ins.GetCostGraph(targetPos, restricted);

                    if (costGraph == null)
                        return BTStatus.Error;

                    int startIndex = AINavigationService.ins.GetNodeIndexClosestTo(myPos).GetNodeIndex();

                    // Captured only when entering detour mode, so every later search is judged
                    // against the cost at the detour's starting node.
                    if (!m_currentState.m_pathAroundBlockersMode)
                       m_currentState.m_successThreshold = costGraph.GetCostForIndex(startIndex);

                    var blockers = aiContext.movementBlockers.blockers;

                    // A linked combat unit tagged flag_uncollideable passes null instead of the
                    // blocker list, so other units are not treated as obstacles in its search.
                    var linkedEntity = IDUtility.GetLinkedCombatEntity(p_myEntity);
                    if (linkedEntity != null && ScenarioUtility.IsUnitTagged(linkedEntity, "flag_uncollideable"))
                        blockers = null;

                    // The budget is horizontalCost × m_blockerSearchNSteps, for example 10 × 3 =
                    // 30. Found options are written into s_options.
                    costGraph.GetPathAroundBlockers(myPos, startIndex, blockers, p_myEntity.id.id, p_myEntity.estimatedCollisionVolume.radius, s_options, (uint)DataLinker<DataContainerSettingsArea>.data.horizontalCost * m_blockerSearchNSteps, m_currentState.m_successThreshold);

                    // An empty result leaves detour mode, and the node uses ordinary graph moves
                    // instead.
                    if (s_options.Count <= 0)
                        m_currentState.m_pathAroundBlockersMode = false;
                    else
                        m_currentState.m_pathAroundBlockersMode = true;
                }
            }

            turnTime = AIUtility.TurnTime();

            if (m_currentState.m_pathAroundBlockersMode && s_options.Count > 0)
            {
                // Only the last detour option is suggested, and only while the turn time stays
                // below the threshold.
                if (turnTime < m_threshold.GetValue(p_myEntity))
                {
                    AIUtility.AddSuggestedMoveOption(p_myEntity, s_options[s_options.Count - 1]);
                    return BTStatus.Running;
                }
            }
            else
            {
                m_currentState.m_pathAroundBlockersMode = false;

                AINavigationService.ins.GetPossibleMovesFrom(targetPos, restricted, myPos, s_options);

                s_options.Sort((a, b) => - a.m_linkType.CompareTo(b.m_linkType));
                // Options end up ordered by combined cost, cheapest first.
                s_options.Sort((a, b) => a.CostCombined.CompareTo(b.CostCombined));

                bool validMoveFound = false;

                foreach (var moveOption in s_options)
                {
                    // A move counts only if its base cost is below the cost at its origin, which
                    // means it reduces the remaining cost to the destination.
                    if (moveOption.m_costBase < moveOption.m_fromCost)
                    {
                        AIUtility.AddSuggestedMoveOption(p_myEntity, moveOption);
                        validMoveFound = true;
                    }
                }

                // When no move reduces the cost, the destination is treated as reached and the
                // node succeeds.
                if (!validMoveFound)
                    return BTStatus.Success;

                return BTStatus.Running;
            }

            // Reached when detour options exist but the turn time has hit the threshold.
            return BTStatus.Success;
        }

        protected override void OnTerminate(AIEntity p_myEntity)
        {
            if (p_myEntity.hasLastMovementTarget)
                p_myEntity.RemoveLastMovementTarget();
        }

        /// <summary>
        /// Static buffer shared by every instance. Each OnUpdate clears it before use.
        /// </summary>
        static List<PhantomBrigade.AI.Components.AIMoveOption> s_options = new List<AIMoveOption>();
    }
}
