/*
 * Behavior-tree action that adds a fixed signed amount to the agent's blackboard utility counter.
 * It fails without changing anything when the entity has no such counter.
 */
using YamlDotNet.Serialization;

namespace PhantomBrigade.AI.BT.Nodes
{
    [System.Serializable]
    public class BTAction_ChangeUtilityCounter : BTNodeWithoutState
    {
        [YamlForce] private int m_change;

        public BTAction_ChangeUtilityCounter()
        {
        }

        public BTAction_ChangeUtilityCounter(int p_change)
        {
            this.m_change = p_change;
        }

        public override string DebugText => $"ChangeUtilityCounter({m_change})";

        protected override BTStatus OnUpdate(AIEntity p_myEntity)
        {
            if (!p_myEntity.hasAgentBlackboardUtilityCounter)
                return BTStatus.Failed;

            // The counter is replaced with the sum, so a counter of 3 with a change of -1 becomes
            // 2. Nothing here clamps the result, so it can drop below zero.
            p_myEntity.ReplaceAgentBlackboardUtilityCounter(p_myEntity.agentBlackboardUtilityCounter.value +
                                                            m_change);
            return BTStatus.Success;
        }
    }
}
