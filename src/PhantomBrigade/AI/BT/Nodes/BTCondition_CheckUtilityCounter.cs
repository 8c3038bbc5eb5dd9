/*
 * Compares the integer utility counter on the agent's blackboard against m_checkThreshold.
 */
using System;
using YamlDotNet.Serialization;

namespace PhantomBrigade.AI.BT.Nodes
{
	[Serializable]
	public class BTCondition_CheckUtilityCounter: BTNodeWithoutState
	{
		[YamlForce]
		private BTUtils.CompareType m_checkType;
		[YamlForce]
		private int m_checkThreshold;

		public override string DebugText => $"CheckUtilityCounter({m_checkType}, {m_checkThreshold})";

		public BTCondition_CheckUtilityCounter()
		{
		}

		public BTCondition_CheckUtilityCounter(BTUtils.CompareType p_checkType, int p_checkThreshold)
		{
			this.m_checkType = p_checkType;
			this.m_checkThreshold = p_checkThreshold;
		}

		protected override BTStatus OnUpdate(AIEntity p_myEntity)
		{
			// Without a counter component the node fails for every comparison type, including ones
			// that would hold for zero.
			if (!p_myEntity.hasAgentBlackboardUtilityCounter)
				return BTStatus.Failed;

			if (!BTUtils.Compare(p_myEntity.agentBlackboardUtilityCounter.value, m_checkType, m_checkThreshold))
				return BTStatus.Failed;

			return BTStatus.Success;
		}
	}
}
