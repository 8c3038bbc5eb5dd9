/*
 * Compares the lowest normalized critical health of this unit's combat entity against a fixed
 * threshold.
 */
using System;
using PhantomBrigade.Data;
using YamlDotNet.Serialization;

namespace PhantomBrigade.AI.BT.Nodes
{
	[Serializable]
	public class BTCondition_CheckCriticalHealth: BTNodeWithoutState
	{
		[YamlForce]
		private BTUtils.CompareType m_checkType;
		[YamlForce]
		private float m_checkThreshold;

		public override string DebugText => $"CheckCriticalHealth({m_checkType}, {m_checkThreshold})";

		public BTCondition_CheckCriticalHealth()
		{
		}

		public BTCondition_CheckCriticalHealth(BTUtils.CompareType p_checkType, float p_checkThreshold)
		{
			m_checkType = p_checkType;
			m_checkThreshold = p_checkThreshold;
		}

		protected override BTStatus OnUpdate(AIEntity p_myEntity)
		{
			// The AI entity reaches its combat entity through the context link. If that link
			// resolves to nothing, the node fails.
			var combat = IDUtility.GetCombatEntity(p_myEntity.contextLinkCombat.id);
			if (combat == null)
				return BTStatus.Failed;

			var healthInfo = AIUtility.GetHealthInfo(combat);
			// Only the minimum critical value is compared here, so one weak critical part decides
			// the result.
			if (!BTUtils.Compare(healthInfo.minCriticalHealthNormalized, m_checkType, m_checkThreshold))
				return BTStatus.Failed;

			return BTStatus.Success;
		}
	}
}
