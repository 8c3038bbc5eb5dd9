/*
 * Behavior-tree action for flight that records the blackboard destination as the last movement
 * target and succeeds straight away. It does not consult a cost graph or suggest any move. It
 * waits while a planned move is in progress, fails when no destination is set, and clears the
 * recorded target in OnTerminate.
 */
using UnityEngine;
using PhantomBrigade.Data;
using System;
using PhantomBrigade.Functions;
using YamlDotNet.Serialization;

namespace PhantomBrigade.AI.BT.Nodes
{
    using Components;

    [Serializable]
    public class BTAction_MoveApproachDestinationFlight : BTNodeWithState<BTState_MoveApproachDestinationFlight>
    {
        [YamlForce] private IVariableSource<Vector3> m_targetSource;
        [YamlForce] private IVariableSource<float> m_threshold;

        public BTAction_MoveApproachDestinationFlight() { }

        public BTAction_MoveApproachDestinationFlight(IVariableSource<Vector3> p_targetSource, IVariableSource<float> p_threshold)
        {
            this.m_targetSource = p_targetSource;
            this.m_threshold = p_threshold;
        }

        public override string DebugText => $"MoveApproachDestinationFlight({m_targetSource}, {m_threshold})";

        (Vector3 position, bool valid) GetTargetPos(AIEntity p_myEntity)
        {
            // Without a destination component, the node fails on this update.
            if (!p_myEntity.hasAgentBehaviorDestination)
                return (Vector3.zero, false);

            return (p_myEntity.agentBehaviorDestination.v, true);
        }

        protected override void OnInitialize(AIEntity p_myEntity)
        {
        }

        protected override BTStatus OnUpdate(AIEntity p_myEntity)
        {
            // A move that is already in progress keeps the node Running.
            if (AIUtility.GetIsInMiddleOfPlannedMove(p_myEntity))
                return BTStatus.Running;

            var (targetPos, isValid) = GetTargetPos(p_myEntity);
            if (!isValid)
                return BTStatus.Failed;

            var myPos = AIUtility.GetPlannedPosition(p_myEntity);
            var restricted = AIUtility.GetIsMovementRestricted(p_myEntity);

            // Stored as an approach target. It stays set only until OnTerminate removes it.
            p_myEntity.ReplaceLastMovementTarget(targetPos, true);

            float turnTime = AIUtility.TurnTime();

            return BTStatus.Success;
        }

        protected override void OnTerminate(AIEntity p_myEntity)
        {
            if (p_myEntity.hasLastMovementTarget)
                p_myEntity.RemoveLastMovementTarget();
        }
    }
}
