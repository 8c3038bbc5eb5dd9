/*
 * Behavior-tree action that moves the agent toward a combat target over several updates, adding
 * suggested move options until no graph move lowers the cost any further. Each update reads the
 * target's position and requests the cost graph for it. It then either follows a detour around
 * movement blockers or suggests the moves that reduce cost. Detour mode and its success threshold
 * are per-run state reset by OnInitialize. The option list is a static buffer that every instance
 * shares and that each update clears. OnTerminate removes the movement target recorded during the
 * updates.
 */
using UnityEngine;
using System.Collections.Generic;
using PhantomBrigade.Data;
using System;
using System.Linq;
using YamlDotNet.Serialization;

namespace PhantomBrigade.AI.BT.Nodes
{
    using Components;

    [Serializable]
    public class BTAction_MoveApproach : BTNodeWithState<BTState_MoveApproach>
    {
        [YamlForce] private IVariableSource<CombatEntity> m_targetSource;
        /// <summary>
        /// Budget for the detour search, multiplied by the area's horizontal cost. A value of 0
        /// gives a zero budget.
        /// </summary>
        [YamlForce] private uint m_blockerSearchNSteps;
        /// <summary>
        /// Turn-time limit, read on each update. A detour step is suggested only while the turn
        /// time is below it.
        /// </summary>
        [YamlForce] private IVariableSource<float> m_threshold;

        public BTAction_MoveApproach() { }

        public BTAction_MoveApproach(IVariableSource<CombatEntity> p_targetSource, IVariableSource<float> p_threshold, uint p_blockerSearchNSteps = 0)
        {
            this.m_targetSource = p_targetSource;
            this.m_threshold = p_threshold;
            this.m_blockerSearchNSteps = p_blockerSearchNSteps;
        }

        public override string DebugText => $"MoveApproach({m_targetSource}, {m_threshold}, {m_blockerSearchNSteps})";

        (Vector3 position, bool valid) GetTargetPos(AIEntity p_myEntity)
        {
            // With no behavior blackboard, the target counts as invalid even before the source is
            // asked for it.
            if (!p_myEntity.hasAgentBehaviorBlackboard)
                return (Vector3.zero, false);

            var target = m_targetSource.GetValue(p_myEntity);

            if (target == null || !target.hasPosition)
                return (Vector3.zero, false);

            return (target.position.v, true);
        }

        protected override void OnInitialize(AIEntity p_myEntity)
        {
            m_currentState.m_pathAroundBlockersMode = false;
            // Stays MaxValue until the first detour search, which replaces it with the cost at the
            // start node.
            m_currentState.m_successThreshold = uint.MaxValue;
        }

        protected override BTStatus OnUpdate(AIEntity p_myEntity)
        {
            // While a planned move is still being carried out, the node stays Running and does not
            // re-plan.
            if (AIUtility.GetIsInMiddleOfPlannedMove(p_myEntity))
                return BTStatus.Running;

            var (targetPos, isValid) = GetTargetPos(p_myEntity);
            if (!isValid)
                return BTStatus.Failed;

            var myPos = AIUtility.GetPlannedPosition(p_myEntity);
            var restricted = AIUtility.GetIsMovementRestricted(p_myEntity);

            if (AINavigationService.ins.RequestCostGraph(targetPos, restricted, false) == AINavigationService.RequestStatus.Busy)
                return BTStatus.Blocked;

            // The target is recorded before planning, marked as an approach. OnTerminate removes
            // it again.
            p_myEntity.ReplaceLastMovementTarget(targetPos, true);

            var aiContext = Contexts.sharedInstance.aI;

            s_options.Clear();

            float turnTime;
            if (aiContext.hasMovementBlockers)
            {
                // The detour search runs only when blockers exist and either the agent waited last
                // time or a detour is already being followed.
                if (p_myEntity.WaitedLastTime || m_currentState.m_pathAroundBlockersMode)
                {
                    var costGraph = AINavigationService.ins.GetCostGraph(targetPos, restricted);

                    if (costGraph == null)
                        return BTStatus.Error;

                    int startIndex = AINavigationService.ins.GetNodeIndexClosestTo(myPos).GetNodeIndex();

                    // The threshold is captured only when entering detour mode. Later searches are
                    // judged against the cost where the detour began, so a start cost of 50 stays
                    // 50.
                    if (!m_currentState.m_pathAroundBlockersMode)
                       m_currentState.m_successThreshold = costGraph.GetCostForIndex(startIndex);

                    // The budget is horizontalCost × m_blockerSearchNSteps, so 10 × 3 gives 30.
                    // Results are written into s_options.
                    costGraph.GetPathAroundBlockers(myPos, startIndex, aiContext.movementBlockers.blockers, p_myEntity.id.id, p_myEntity.estimatedCollisionVolume.radius, s_options, (uint)DataLinker<DataContainerSettingsArea>.data.horizontalCost * m_blockerSearchNSteps, m_currentState.m_successThreshold);

                    // An empty result leaves detour mode, so the ordinary graph moves below are
                    // used instead.
                    if (s_options.Count <= 0)
                        m_currentState.m_pathAroundBlockersMode = false;
                    else
                        m_currentState.m_pathAroundBlockersMode = true;
                }
            }

            turnTime = AIUtility.TurnTime();

            if (m_currentState.m_pathAroundBlockersMode && s_options.Count > 0)
            {
                // Only the last option is suggested, and only while the turn time is below the
                // threshold. Otherwise the node falls through to Success.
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
                // The final order is by combined cost, cheapest first.
                s_options.Sort((a, b) => a.CostCombined.CompareTo(b.CostCombined));

                bool validMoveFound = false;

                foreach (var moveOption in s_options)
                {
                    // Only options whose base cost is below the cost at their origin are
                    // suggested, meaning moves that bring the agent lower on the target's cost
                    // graph.
                    if (moveOption.m_costBase < moveOption.m_fromCost)
                    {
                        AIUtility.AddSuggestedMoveOption(p_myEntity, moveOption);
                        validMoveFound = true;
                    }
                }

                // When no move reduces the cost, the agent is treated as arrived and the node
                // succeeds.
                if (!validMoveFound)
                    return BTStatus.Success;

                return BTStatus.Running;
            }

            return BTStatus.Success;
        }

        protected override void OnTerminate(AIEntity p_myEntity)
        {
            if (p_myEntity.hasLastMovementTarget)
                p_myEntity.RemoveLastMovementTarget();
        }

        /// <summary>
        /// Shared by every instance of this node. Each OnUpdate clears it before filling it again.
        /// </summary>
        static List<PhantomBrigade.AI.Components.AIMoveOption> s_options = new List<AIMoveOption>();
    }
}
