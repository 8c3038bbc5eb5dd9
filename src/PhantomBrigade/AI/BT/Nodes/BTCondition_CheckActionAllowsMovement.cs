/*
 * A condition that returns Success when AIUtility.GetActionAllowsMovement for the configured
 * action type equals m_value, and Failed otherwise. It never returns Running.
 */
using System;
using YamlDotNet.Serialization;

namespace PhantomBrigade.AI.BT.Nodes
{
    [Serializable]
    public class BTCondition_CheckActionAllowsMovement : BTNodeWithoutState
    {
        [YamlForce]
        private Components.AIActionType m_actionType;
        [YamlForce]
        private bool m_value;

        public override string DebugText { get { return string.Format("CheckActionAllowsMovement({0}, {1})", m_actionType, m_value); } }

        public BTCondition_CheckActionAllowsMovement() { }
        public BTCondition_CheckActionAllowsMovement(Components.AIActionType p_actionType, bool p_value)
        {
            m_actionType = p_actionType;
            m_value = p_value;
        }
        
        private bool IsMovementAllowed(AIEntity p_myEntity)
        {
            return AIUtility.GetActionAllowsMovement(m_actionType, p_myEntity);
        }

        protected override BTStatus OnUpdate(AIEntity p_myEntity)
        {
            // Example: with m_value false and movement allowed, the values differ and the node
            // fails.
            if (m_value != IsMovementAllowed(p_myEntity))
            {
                return BTStatus.Failed;
            }

            return BTStatus.Success;
        }
    }
}
