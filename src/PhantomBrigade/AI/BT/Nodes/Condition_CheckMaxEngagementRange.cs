/*
 * Compares the target's distance from this unit's planned position with a range based on the
 * longer of the unit's estimated primary and secondary maximum ranges. That range is scaled by
 * m_multiplier and then offset by m_addend.
 */
using System;
using PhantomBrigade.AI.Components;
using PhantomBrigade.Data;
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.AI.BT.Nodes
{
	[Serializable]
	public class Condition_CheckMaxEngagementRange: BTNodeWithoutState
	{
		[YamlForce]
		private IVariableSource<CombatEntity> m_targetSource;
		[YamlForce]
		private BTUtils.CompareType m_checkType;
		[YamlForce]
		private float m_multiplier;
		[YamlForce]
		private float m_addend;

		public override string DebugText => $"CheckMaxEngagementRange({m_targetSource}, {m_checkType}, *{m_multiplier:N}, {m_addend:N})";

		public Condition_CheckMaxEngagementRange()
		{
		}

		public Condition_CheckMaxEngagementRange(IVariableSource<CombatEntity> p_targetSource, BTUtils.CompareType p_checkType, float p_multiplier, float p_addend)
		{
			this.m_targetSource = p_targetSource;
			this.m_checkType = p_checkType;
			this.m_multiplier = p_multiplier;
			this.m_addend = p_addend;
		}

		protected override BTStatus OnUpdate(AIEntity p_myEntity)
		{
			var target = m_targetSource.GetValue(p_myEntity);

			if (target == null || !target.hasPosition)
				return BTStatus.Failed;

			var targetPosition = target.position.v;
			var myPosition = AIUtility.GetPlannedPosition(p_myEntity);

			var distanceToTargetSq = (targetPosition - myPosition).sqrMagnitude;

			// At least one estimate is required. A missing one counts as 0, so the other alone
			// decides the range.
			if (!p_myEntity.hasEstimatedPrimaryRange && !p_myEntity.hasEstimatedSecondaryRange)
				return BTStatus.Failed;

			var primaryRange = p_myEntity.hasEstimatedPrimaryRange ? p_myEntity.estimatedPrimaryRange.max : 0f;
			var secondaryRange = p_myEntity.hasEstimatedSecondaryRange ? p_myEntity.estimatedSecondaryRange.max : 0f;
			// For example, primary 40, secondary 25, multiplier 0.8 and addend 5 give 40 × 0.8 + 5
			// = 37, compared squared as 1369.
			var wantedRange = Mathf.Max(primaryRange, secondaryRange) * m_multiplier + m_addend;
			if (!BTUtils.Compare(distanceToTargetSq, m_checkType, wantedRange * wantedRange))
				return BTStatus.Failed;

			return BTStatus.Success;
		}
	}
}
