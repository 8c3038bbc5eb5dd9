/*
 * Moves the entity away from a target. It reads the target's position and waits until the
 * navigation service has a cost graph for it. It then asks that graph for a retreat path from the
 * node nearest the entity's planned position and suggests the path's last entry. The node returns
 * Running while a path exists and turn time is under the threshold, and Success otherwise. It
 * returns Failed without a blackboard or positioned target, Blocked while the graph is busy, and
 * Error when no graph is returned.
 */
using System;
using System.Collections.Generic;
using PhantomBrigade.AI.Components;
using Area;

using UnityEngine;

using PhantomBrigade.Data;
using YamlDotNet.Serialization;

namespace PhantomBrigade.AI.BT.Nodes
{
    [Serializable]
    public class BTAction_RetreatFromTarget : BTNodeWithoutState
    {
        [YamlForce]
        private IVariableSource<CombatEntity> m_targetSource;

        [YamlForce]
        private uint m_searchNSteps;

        [YamlForce]
        private IVariableSource<float> m_threshold;

        public BTAction_RetreatFromTarget() { }
        public BTAction_RetreatFromTarget(IVariableSource<CombatEntity> p_targetSource, IVariableSource<float> p_threshold, uint p_searchNSteps = 0)
        {
            m_targetSource = p_targetSource;
            m_searchNSteps = p_searchNSteps;
            m_threshold = p_threshold;
        }

        public override string DebugText { get { return string.Format("RetreatFromTarget({0}, {1}, {2})", m_targetSource, m_threshold, m_searchNSteps); } }

        private static List<AIMoveOption> s_options = new List<AIMoveOption>();

        // get target position   
        private Tuple<Vector3, bool> GetTargetPos(AIEntity p_myEntity)
        {
            if (!p_myEntity.hasAgentBehaviorBlackboard)
            {
                // The bool marks whether the position is usable; the zero vector is only filler
                // for the failure case.
                return Tuple.Create(Vector3.zero, false);
            }

            CombatEntity eTarget = m_targetSource.GetValue(p_myEntity);
            if (eTarget == null || !eTarget.hasPosition)
            {
                return Tuple.Create(Vector3.zero, false);
            }

            return Tuple.Create(eTarget.position.v, true);
        }

        protected override void OnInitialize(AIEntity p_myEntity)
        {
        }

        protected override BTStatus OnUpdate(AIEntity p_myEntity)
        {
            // Keeps the node alive until the current planned move is over, without suggesting
            // another one.
            if (AIUtility.GetIsInMiddleOfPlannedMove(p_myEntity))
            {
                return BTStatus.Running;
            }

            var targetPosResult = GetTargetPos(p_myEntity);
            var targetPos = targetPosResult.Item1;
            if (!targetPosResult.Item2)
            {
                return BTStatus.Failed;
            }

            var start = AIUtility.GetPlannedPosition(p_myEntity);
            bool movementRestricted = AIUtility.GetIsMovementRestricted(p_myEntity);
            // The cost graph is built around the target position; while it is still being built
            // the retreat is blocked and no path is searched.
            if (AINavigationService.ins.RequestCostGraph(targetPos, movementRestricted) == AINavigationService.RequestStatus.Busy)
            {
                return BTStatus.Blocked;
            }

            // Recorded for this retreat and removed again in OnTerminate.
            p_myEntity.ReplaceLastMovementTarget(targetPos, false);

            AIContext context = Contexts.sharedInstance.aI;

            s_options.Clear();
            var costGraph = AINavigationService.ins.GetCostGraph(targetPos, movementRestricted);
            if (costGraph == null)
            {
                return BTStatus.Error;
            }

            int nodeIndex = AINavigationService.ins.GetNodeIndexClosestTo(start).GetNodeIndex();
            // The search budget is horizontalCost * m_searchNSteps. Example: a horizontal cost of
            // 10 and 3 steps give 30. The default of 0 steps gives a budget of 0.
            costGraph.GetRetreatPath(start, nodeIndex, s_options, (uint)DataLinker<DataContainerSettingsArea>.data.horizontalCost * m_searchNSteps);
            // Success covers both an empty path and a turn clock at or past the threshold, so the
            // retreat ends when time runs out, even with path left.
            if (s_options.Count > 0 && AIUtility.TurnTime() < m_threshold.GetValue(p_myEntity))
            {
                AIUtility.AddSuggestedMoveOption(p_myEntity, s_options[s_options.Count - 1]); // take last entry in retreat path
                return BTStatus.Running;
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
