/*
 * Asks the entity to use equipment of one action type, then waits for that use to finish. The
 * first update that passes the checks suggests the use and stores the UID it returns in
 * m_currentState. Later updates compare that UID with the entity's last planned equipment action
 * and set a flag once they match. The node returns Running while the last action is still
 * happening at planning time, and Success once its own action exists and is no longer happening.
 * Every update first checks that the action type is available and returns Failed if it isn't.
 */
using System;
using PhantomBrigade.AI.Components;
using YamlDotNet.Serialization;

namespace PhantomBrigade.AI.BT.Nodes
{
    [Serializable]
    public class BTAction_UseEquipment : BTNodeWithState<BTState_UseEquipment>
    {
        [YamlForce]
        private AIActionType m_actionType;

        [YamlForce]
        private IVariableSource<int> m_targetIDSource;

        public BTAction_UseEquipment() { }
        public BTAction_UseEquipment(AIActionType p_actionType)
        {
            m_actionType = p_actionType;
        }
        public override string DebugText
        {
            get
            { 
                if (m_targetIDSource != null)
                {
                    return string.Format("UseEquipment({0}, {1})", m_actionType, m_targetIDSource);
                }
                else
                {
                    return string.Format("UseEquipment({0})", m_actionType);
                }
            }
        }

        public BTAction_UseEquipment(AIActionType p_actionType, IVariableSource<int> p_targetIDSource)
        {
            m_actionType = p_actionType;
            m_targetIDSource = p_targetIDSource;
        }

        protected override void OnInitialize(AIEntity p_myEntity)
        {
            // Clears the UID and flag so a new run suggests a fresh use.
            m_currentState.m_equipmentUseRefUID = 0;
            m_currentState.m_myActionHasBeenCreated = false;
        }

        protected override BTStatus OnUpdate(AIEntity p_myEntity)
        {                                        
            // This is checked before anything else, so even an already created action can end in
            // Failed if availability is lost.
            if (!AIUtility.CheckActionAvailable(p_myEntity, m_actionType))
            {
                return BTStatus.Failed;
            }

            var lastAction = AIUtility.GetLastPlannedEquipmentAction(p_myEntity);
            if (lastAction != null)
            {
                // Check to see if the last action is my action
                if (AIUtility.IsPlannedActionUIDValid(m_currentState.m_equipmentUseRefUID) && lastAction.m_useRefUID == m_currentState.m_equipmentUseRefUID)
                {
                    m_currentState.m_myActionHasBeenCreated = true;
                }

                // return running if still carrying out action
                if (lastAction.IsHappeningAtTime(AIUtility.PlanningTime()))
                {
                    return BTStatus.Running;
                }
            }

            if (m_currentState.m_myActionHasBeenCreated)
            {
                return BTStatus.Success;
            }

            // The target ID is read only when the use is suggested. Without a source, the invalid
            // ID is passed.
            if (m_targetIDSource != null)
            {
                m_currentState.m_equipmentUseRefUID = AIUtility.AddSuggestedEquipmentUse(p_myEntity, m_actionType, m_targetIDSource.GetValue(p_myEntity));
            }
            else
            {
                m_currentState.m_equipmentUseRefUID = AIUtility.AddSuggestedEquipmentUse(p_myEntity, m_actionType, IDUtility.invalidID);
            }

            // Until a last action with the stored UID is seen, each update that reaches this point
            // suggests again and overwrites the stored UID.
            return BTStatus.Running;
        }

    }
}
