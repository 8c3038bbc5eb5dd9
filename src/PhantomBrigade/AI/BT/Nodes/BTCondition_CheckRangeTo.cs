/*
 * Compares the distance from this unit's planned position to the target's current position against
 * a fixed threshold in world units.
 */
using System;
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.AI.BT.Nodes
{
	[Serializable]
	public class BTCondition_CheckRangeTo: BTNodeWithoutState
	{
		[YamlForce]
		private IVariableSource<CombatEntity> m_targetSource;
		[YamlForce]
		private BTUtils.CompareType m_checkType;
		[YamlForce]
		private float m_checkThreshold;

		public override string DebugText => $"CheckRangeTo({m_targetSource}, {m_checkType}, {m_checkThreshold})";

		public BTCondition_CheckRangeTo()
		{
		}

		public BTCondition_CheckRangeTo(IVariableSource<CombatEntity> p_targetSource, BTUtils.CompareType p_checkType, float p_checkThreshold)
		{
			m_targetSource = p_targetSource;
			m_checkType = p_checkType;
			m_checkThreshold = p_checkThreshold;
		}

		protected override BTStatus OnUpdate(AIEntity p_myEntity)
		{
			var target = m_targetSource.GetValue(p_myEntity);

			if (target == null || !target.hasPosition)
				return BTStatus.Failed;

			var targetPosition = target.position.v;
			var myPosition = AIUtility.GetPlannedPosition(p_myEntity);

			var distanceToTargetSq = (targetPosition - myPosition).sqrMagnitude;

			// The threshold is squared to match the squared distance. For example, a threshold of
			// 25 becomes 625, so a target at distance 20, giving 400, is compared as 400 against
			// 625.
			if (!BTUtils.Compare(distanceToTargetSq, m_checkType, m_checkThreshold * m_checkThreshold))
				return BTStatus.Failed;

			return BTStatus.Success;
		}
	}
}
