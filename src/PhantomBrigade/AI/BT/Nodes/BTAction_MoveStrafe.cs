/*
 * Action_SetMovementRanges writes a minimum and maximum movement range, taken from the entity's
 * optimal range for an action type, into the entity's behaviorTempData. BTAction_MoveStrafe moves
 * the entity sideways around a target. It rotates the vector from its planned position to the
 * target by plus or minus the configured strafe angle, snaps both resulting orbit points to the
 * nearest navigation nodes, and heads for one of them. Each update waits until the navigation
 * service has a cost graph for the chosen point. It then either searches a path around movement
 * blockers or suggests cost-reducing moves. The StrafeTarget component stores the chosen point
 * between updates and is removed on success.
 */
using System;
using PhantomBrigade.AI.Components;
using System.Collections.Generic;
using Area;

using UnityEngine;
using PhantomBrigade.Data;
using YamlDotNet.Serialization;

namespace PhantomBrigade.AI.BT.Nodes
{
    [Serializable]
    public class Action_SetMovementRanges : BTNodeWithoutState
    {
        [YamlForce]
        private BTUtils.RangeType m_rangeTypeMin;
        [YamlForce]
        private BTUtils.RangeType m_rangeTypeMax = BTUtils.RangeType.Max;
        [YamlForce]
        private AIActionType m_actionType;

        public Action_SetMovementRanges() { }
        public Action_SetMovementRanges(AIActionType p_actionType, BTUtils.RangeType p_min, BTUtils.RangeType p_max)
        {
            m_actionType = p_actionType;
            m_rangeTypeMin = p_min;
            m_rangeTypeMax = p_max;
        }

        public override string DebugText { get { return string.Format("SetMovementRanges({0}, {1}, {2})", m_actionType, m_rangeTypeMin, m_rangeTypeMax); } }

        protected override BTStatus OnUpdate(AIEntity p_myEntity)
        {
            // Both bounds are picked out of the same action range by their range types, so min and
            // max can name any two parts of that range.
            var actionRange = AIUtility.GetOptimalRangeForAction(p_myEntity, m_actionType);

            float min = BTUtils.GetRangeByType(actionRange, m_rangeTypeMin);
            float max = BTUtils.GetRangeByType(actionRange, m_rangeTypeMax);

            // On first use the component is created with these values; the assignments below then
            // write the same values again.
            if(!p_myEntity.hasBehaviorTempData)
            {
                p_myEntity.AddBehaviorTempData(min, max);
            }

            var tempData = p_myEntity.behaviorTempData;

            tempData.minMovementRange = min;
            tempData.maxMovementRange = max;

            return BTStatus.Success;
        }
    }

    [Serializable]
    public class BTAction_MoveStrafe : BTNodeWithState<BTState_MoveStrafe>
    {
        [YamlForce]
        private IVariableSource<CombatEntity> m_targetSource;

        /// <summary>
        /// Multiplied by the area settings' horizontal cost to form the blocker search budget. The
        /// default of 0 gives a budget of 0.
        /// </summary>
        [YamlForce]
        private uint m_blockerSearchNSteps;

        [YamlForce]
        private IVariableSource<float> m_threshold;

        /// <summary>
        /// Nav-node positions of the two orbit points, filled by GetTargetPos. When a strafe target
        /// is resumed, only the left one is refreshed and the right one keeps its earlier value.
        /// </summary>
        private Vector3 m_leftTargetPos;
        private Vector3 m_rightTargetPos;
        /// <summary>
        /// Instance fields rather than per-entity state, so the chosen side carries over between
        /// runs, and both fields are shared by every entity using this node.
        /// </summary>
        private bool canSwapOrientations = true;
        private bool useRight;

        const float c_orbitPosCheckThreshold = 12f;

        public BTAction_MoveStrafe() { }
        public BTAction_MoveStrafe(IVariableSource<CombatEntity> p_targetSource, IVariableSource<float> p_threshold, uint p_blockerSearchNSteps = 0)
        {
            m_targetSource = p_targetSource;
            m_threshold = p_threshold;
            m_blockerSearchNSteps = p_blockerSearchNSteps;
            // Only this constructor picks a random starting side; the parameterless one leaves
            // useRight false, which is the left side.
            useRight = UnityEngine.Random.value > 0.5f;
        }

        public override string DebugText { get { return string.Format("MoveStrafe({0}, {1}, {2})", m_targetSource, m_threshold, m_blockerSearchNSteps); } }

        /// <summary>
        /// One list for all instances, cleared at the start of each update before it is filled
        /// again.
        /// </summary>
        private static List<AIMoveOption> s_options = new List<AIMoveOption>();

        /// <summary>
        /// Returns false, and leaves p_orbitPos at zero, when there is no blackboard or no
        /// positioned target. A stored strafe target is resumed by forcing the left side and
        /// disabling the swap. Otherwise both orbit points are recomputed, and p_orbitPos is the
        /// target's current position, which is later stored as the strafe target's orbit point.
        /// </summary>
        protected bool GetTargetPos(AIEntity p_myEntity, out Vector3 p_orbitPos)
        {
            p_orbitPos = Vector3.zero;
            if (!p_myEntity.hasAgentBehaviorBlackboard)
            {
                return false;
            }

            CombatEntity eTarget = m_targetSource.GetValue(p_myEntity);
            if (eTarget == null || !eTarget.hasPosition)
            {
                return false;
            }

            Vector3 target = eTarget.position.v;

            if (p_myEntity.hasStrafeTarget)
            {
                p_orbitPos = p_myEntity.strafeTarget.orbitPt;
                m_leftTargetPos = p_myEntity.strafeTarget.target;
                useRight = false;
                canSwapOrientations = false;
                return true;
            }

            var plannedPosition = AIUtility.GetPlannedPosition(p_myEntity);

            Vector3 v = target - plannedPosition;

            // The rotated vector has the same length as the vector to the target, so the orbit
            // point is as far away as the target. Example: with a 90 degree angle and v = (10, 0,
            // 0), the left point is the planned position plus (0, 0, -10).
            var leftOrbitPos = plannedPosition + Quaternion.AngleAxis(DataShortcuts.ai.strafeAngle, Vector3.up) * v;
            var rightOrbitPos = plannedPosition + Quaternion.AngleAxis(-DataShortcuts.ai.strafeAngle, Vector3.up) * v;

            IAreaNavNode leftOrbitNode = AINavigationService.ins.GetNodeIndexClosestTo(leftOrbitPos);
            IAreaNavNode rightOrbitNode = AINavigationService.ins.GetNodeIndexClosestTo(rightOrbitPos);

            m_leftTargetPos = leftOrbitNode.GetPosition();
            m_rightTargetPos = rightOrbitNode.GetPosition();

            p_orbitPos = target;

            return true;
        }

        /// <summary>
        /// A move counts as valid when its direction is under 90 degrees from the direction between
        /// its start node and targetPos. Example: a move due east toward a target to the north-east
        /// is 45 degrees and passes; a move due west fails.
        /// </summary>
        protected bool IsValidMoveOption(AIMoveOption option, Vector3 targetPos)
        {
            Vector3 v1 = option.m_toNode.GetPosition() - option.m_fromNode.GetPosition();
            Vector3 v2 = targetPos - option.m_fromNode.GetPosition();
            float angleDiff = Vector3.Angle(v1, v2);
            return angleDiff < 90.0f;
        }

        protected override void OnInitialize(AIEntity p_myEntity)
        {            
            m_currentState.m_pathAroundBlockersMode = false;
            // Placeholder only; the cost of the current node replaces it when blocker mode is
            // first entered, before any search uses it.
            m_currentState.m_successThreshold = uint.MaxValue;
            // Each run may flip sides once again.
            canSwapOrientations = true;
        }

        protected override BTStatus OnUpdate(AIEntity p_myEntity)
        {
            if (AIUtility.GetIsInMiddleOfPlannedMove(p_myEntity)) // return running because top-down evaluator in entity processor will cause us to hit the same node twice
            {
                return BTStatus.Running;
            }

            Vector3 targetPos;
            if (GetTargetPos(p_myEntity, out targetPos) == false)
            {
                return BTStatus.Failed;
            }

            Vector3 plannedPosition = AIUtility.GetPlannedPosition(p_myEntity);
            Vector3 target = useRight ? m_rightTargetPos : m_leftTargetPos;

            // don't bother moving until the cost table for the target position is built
            bool movementRestricted = AIUtility.GetIsMovementRestricted(p_myEntity);
            if (AINavigationService.ins.RequestCostGraph(target, movementRestricted) == AINavigationService.RequestStatus.Busy)
            {
                return BTStatus.Blocked;
            }

            // Set on every update that gets past the cost-graph wait and removed in OnTerminate.
            p_myEntity.ReplaceLastMovementTarget(target, true);
            AIContext context = Contexts.sharedInstance.aI;

            s_options.Clear();
            if (context.hasMovementBlockers)
            {
                // The blocker path is searched only after the entity waited on its last move or
                // while blocker mode is already on.
                if (p_myEntity.WaitedLastTime || m_currentState.m_pathAroundBlockersMode)
                {
                   
                    var costTable = AINavigationService.ins.GetCostGraph(target, movementRestricted);
                    if (costTable == null)
                    {
                        return BTStatus.Error;
                    }

                    int nodeIndex = AINavigationService.ins.GetNodeIndexClosestTo(plannedPosition).GetNodeIndex();

                    if (!m_currentState.m_pathAroundBlockersMode)
                    {
                        // The success threshold is fixed to the cost at the node where blocker
                        // mode starts, and later searches in the same mode reuse it.
                        m_currentState.m_successThreshold = costTable.GetCostForIndex(nodeIndex);
                    }

                    // The search budget is horizontalCost * m_blockerSearchNSteps. Results go into
                    // s_options, and their last entry is used as the next move.
                    costTable.GetPathAroundBlockers(plannedPosition, nodeIndex, context.movementBlockers.blockers, p_myEntity.id.id, p_myEntity.estimatedCollisionVolume.radius, s_options, (uint)DataLinker<DataContainerSettingsArea>.data.horizontalCost * m_blockerSearchNSteps, m_currentState.m_successThreshold);

                    if (s_options.Count <= 0)
                    {
                        // With no path around the blockers, mode turns off and this update falls
                        // through to the ordinary move search below.
                        m_currentState.m_pathAroundBlockersMode = false;
                    }
                    else
                    {
                        m_currentState.m_pathAroundBlockersMode = true;
                    }
                }
            }

            float timeNow = AIUtility.TurnTime();
            if (m_currentState.m_pathAroundBlockersMode && s_options.Count > 0)
            {
                // Once turn time reaches the threshold in blocker mode, no move is suggested and
                // the method falls through to the final Success.
                if (timeNow < m_threshold.GetValue(p_myEntity))
                {
                    AIUtility.AddSuggestedMoveOption(p_myEntity, s_options[s_options.Count - 1]);
                    canSwapOrientations = false;
                    // Reaching the chosen nav point ends the strafe and clears the stored target.
                    if (s_options[s_options.Count - 1].m_toNode.GetPosition() == target)
                    {
                        if (p_myEntity.hasStrafeTarget)
                        {
                            p_myEntity.RemoveStrafeTarget();
                        }
                        return BTStatus.Success;
                    }
                    else
                    {
                        p_myEntity.ReplaceStrafeTarget(target, targetPos);
                        return BTStatus.Running;
                    }
                }
            }
            else
            {
                m_currentState.m_pathAroundBlockersMode = false;

                // Fills s_options with moves from the planned position, scored against the cost
                // graph for the target point.
                AINavigationService.ins.GetPossibleMovesFrom(target, movementRestricted, plannedPosition, s_options);

                // sort by link type and then by cost
                s_options.Sort((AIMoveOption a, AIMoveOption b) => (-a.m_linkType.CompareTo(b.m_linkType)));
                // The options are suggested in ascending combined cost.
                s_options.Sort((AIMoveOption a, AIMoveOption b) => (a.CostCombined.CompareTo(b.CostCombined)));

                bool foundMove = false;
                bool gotGoalNode = false;

                foreach (var option in s_options)
                {
                    // Only moves that lower the cost toward the target qualify, and every
                    // qualifying move is suggested, not just the cheapest.
                    if (option.m_costBase < option.m_fromCost)
                    {
                        // The direction filter applies only while a side swap is still allowed;
                        // after committing to a side, any cost-reducing move is accepted.
                        if (!canSwapOrientations || IsValidMoveOption(option, target))
                        {
                            AIUtility.AddSuggestedMoveOption(p_myEntity, option);
                            foundMove = true;
                            if (option.m_toNode.GetPosition() == target)
                            {
                                gotGoalNode = true;
                            }
                        }
                    }
                }

                if (!foundMove)
                {
                    if (p_myEntity.hasStrafeTarget)
                    {
                        p_myEntity.RemoveStrafeTarget();
                    }

                    // Flips to the other side once and re-runs the whole update. The flag is
                    // cleared first, so the retry cannot recurse again. If the second side also
                    // yields no move, the retry returns Failed.
                    if (canSwapOrientations)
                    {
                        canSwapOrientations = false;
                        useRight = !useRight;
                        return OnUpdate(p_myEntity);
                    }
                    else
                    {
                        return BTStatus.Failed;
                    }
                }
                else
                {
                    // After a move is suggested, the side is locked for the rest of the run.
                    canSwapOrientations = false;
                    if (gotGoalNode)
                    {
                        if (p_myEntity.hasStrafeTarget)
                        {
                            p_myEntity.RemoveStrafeTarget();
                        }
                        return BTStatus.Success;
                    }
                    else
                    {
                        // Stores the nav point and the orbit position so GetTargetPos resumes this
                        // side on the next update.
                        p_myEntity.ReplaceStrafeTarget(target, targetPos);
                        return BTStatus.Running;
                    }
                }
            }

            return BTStatus.Success;
        }

        protected override void OnTerminate(AIEntity p_myEntity)
        {
            if (p_myEntity.hasLastMovementTarget)
            {
                p_myEntity.RemoveLastMovementTarget();
            }
        }
    }

}
