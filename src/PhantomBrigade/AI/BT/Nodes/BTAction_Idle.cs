/*
 * Three behavior-tree leaf actions that keep returning Running until a time point passes and then
 * return Success. BTAction_Idle and BTAction_IdleRandom keep a deadline in planning time in
 * m_currentState. Initialization clears it, and the first update that reaches the time check sets
 * it. BTAction_IdleWithinTurn keeps no state and compares turn time against a threshold read from
 * a variable source on each update. All three return Running while the entity is in the middle of
 * a planned equipment use, so the wait cannot end during one.
 */
using System;
using PhantomBrigade.AI.Components;
using YamlDotNet.Serialization;

using UnityEngine;

namespace PhantomBrigade.AI.BT.Nodes
{
    [Serializable]
    public class BTAction_Idle : BTNodeWithState<BTState_Idle>
    {
        [YamlForce]
        private float m_duration;

        public BTAction_Idle() { }
        public BTAction_Idle(float p_duration)
        {
            m_duration = p_duration;
        }

        public override string DebugText { get { return string.Format("Idle({0})", m_duration); } }

        protected override void OnInitialize(AIEntity p_myEntity)
        {
            // Any negative value means "no deadline yet", so the next update that gets past the
            // equipment-use check sets the real deadline.
            m_currentState.m_waitThreshold = -1.0f;
        }

        protected override BTStatus OnUpdate(AIEntity p_myEntity)
        {
            // While this check holds, the deadline is neither set nor tested.
            if (AIUtility.GetIsInMiddleOfPlannedEquipmentUse(p_myEntity))
            {
                return BTStatus.Running;
            }

            float thresholdTime = AIUtility.PlanningTime();

            if (m_currentState.m_waitThreshold < 0f)
            {
                // Example: planning time 3.0 and m_duration 2 give a deadline of 5.0, so the node
                // returns Running until planning time reaches 5.0. With m_duration 0 the deadline
                // equals the current time, and the test below succeeds on the same update.
                m_currentState.m_waitThreshold = thresholdTime + m_duration;
            }

            if (thresholdTime < m_currentState.m_waitThreshold)
            {
                return BTStatus.Running;
            }

            return BTStatus.Success;
        }
    }

    [Serializable]
    public class BTAction_IdleRandom : BTNodeWithState<BTState_Idle>
    {
        [YamlForce]
        private float m_durationMin;

        [YamlForce]
        private float m_durationMax;

        public BTAction_IdleRandom() { }
        public BTAction_IdleRandom(float p_durationMin, float p_durationMax)
        {
            m_durationMin = p_durationMin;
            m_durationMax = p_durationMax;
        }

        public override string DebugText { get { return string.Format("IdleRandom({0}, {1})", m_durationMin, m_durationMax); } }

        protected override void OnInitialize(AIEntity p_myEntity)
        {
            m_currentState.m_waitThreshold = -1.0f;
        }

        protected override BTStatus OnUpdate(AIEntity p_myEntity)
        {
            if (AIUtility.GetIsInMiddleOfPlannedEquipmentUse(p_myEntity))
            {
                return BTStatus.Running;
            }

            float timeNow = AIUtility.PlanningTime();

            if (m_currentState.m_waitThreshold < 0f)
            {
                // The duration is drawn once per run, when the deadline is set. Example: min 1,
                // max 3 at time 10 gives a deadline between 11 and 13.
                m_currentState.m_waitThreshold = timeNow + UnityEngine.Random.Range(m_durationMin, m_durationMax);
            }

            if (timeNow < m_currentState.m_waitThreshold)
            {
                return BTStatus.Running;
            }

            return BTStatus.Success;
        }
    }

    [Serializable]
    public class BTAction_IdleWithinTurn : BTNodeWithoutState
    {
        [YamlForce]
        private IVariableSource<float> m_threshold;

        public BTAction_IdleWithinTurn() { }
        public BTAction_IdleWithinTurn(IVariableSource<float> p_threshold)
        {
            m_threshold = p_threshold;
        }

        public override string DebugText { get { return string.Format("IdleWithinTurn({0})", m_threshold); } }

        protected override BTStatus OnUpdate(AIEntity p_myEntity)
        {
            if (AIUtility.GetIsInMiddleOfPlannedEquipmentUse(p_myEntity))
            {
                return BTStatus.Running;
            }

            // This uses time since the turn started, not planning time, so the node finishes once
            // the turn clock passes the threshold, however long the node itself has run.
            float timeSinceTurnStart = AIUtility.TurnTime();

            // The threshold is read on every update, so a source whose value changes moves the end
            // point.
            if (timeSinceTurnStart < m_threshold.GetValue(p_myEntity)) // if threshold has not be reached, keep running
            {
                return BTStatus.Running;
            }

            return BTStatus.Success;
        }

    }
}
