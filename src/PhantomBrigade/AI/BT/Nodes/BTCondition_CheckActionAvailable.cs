/*
 * A condition that returns Success when the availability of the configured action type equals
 * m_value, and Failed otherwise. With m_value false it succeeds only while the action is
 * unavailable.
 */
using System;
using YamlDotNet.Serialization;

namespace PhantomBrigade.AI.BT.Nodes
{
    [Serializable]
    public class BTCondition_CheckActionAvailable : BTNodeWithoutState
    {
        [YamlForce]
        private Components.AIActionType m_actionType;
        [YamlForce]
        private bool m_value;

        public override string DebugText { get { return string.Format("CheckActionAvailable({0}, {1})", m_actionType, m_value); } }
    
        public BTCondition_CheckActionAvailable() { }
        public BTCondition_CheckActionAvailable(Components.AIActionType p_actionType, bool p_value)
        {
            m_actionType = p_actionType;
            m_value = p_value;
        }
        
        protected override BTStatus OnUpdate(AIEntity p_myEntity)
        {
            if (AIUtility.CheckActionAvailable(p_myEntity, m_actionType) != m_value)
            {
                return BTStatus.Failed;
            }

            return BTStatus.Success;
        }
    }
}
