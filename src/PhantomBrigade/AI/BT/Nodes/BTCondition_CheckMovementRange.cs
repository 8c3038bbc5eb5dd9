/*
 * Compares the distance from this unit's planned position to the target's current position against
 * a range chosen from the min and max movement ranges. Those ranges are stored in the unit's
 * behaviorTempData. Without that component the node fails.
 */
using System;
using PhantomBrigade.AI.Components;
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.AI.BT.Nodes
{
	[Serializable]
	public class BTCondition_CheckMovementRange: BTNodeWithoutState
	{
		[YamlForce]
		private IVariableSource<CombatEntity> m_targetSource;
		[YamlForce]
		private BTUtils.CompareType m_checkType;
		[YamlForce]
		private BTUtils.RangeType m_rangeType;

		public override string DebugText => $"CheckMovementRange({m_targetSource}, {m_checkType}, {m_rangeType})";

		public BTCondition_CheckMovementRange()
		{
		}

		public BTCondition_CheckMovementRange(IVariableSource<CombatEntity> p_targetSource, BTUtils.CompareType p_checkType, BTUtils.RangeType p_rangeType)
		{
			m_targetSource = p_targetSource;
			m_checkType = p_checkType;
			m_rangeType = p_rangeType;
		}

		protected override BTStatus OnUpdate(AIEntity p_myEntity)
		{
			var target = m_targetSource.GetValue(p_myEntity);

			if (target == null || !target.hasPosition)
				return BTStatus.Failed;

			var targetPosition = target.position.v;
			var myPosition = AIUtility.GetPlannedPosition(p_myEntity);

			var distanceToTargetSq = (targetPosition - myPosition).sqrMagnitude;

			// The distance has already been computed, but the node still fails here when the temp
			// data is absent.
			if (!p_myEntity.hasBehaviorTempData)
				return BTStatus.Failed;

			var closeRangeMin = p_myEntity.behaviorTempData;

			// m_rangeType picks a value between or from minMovementRange and maxMovementRange via
			// BTUtils.GetRangeByType.
			var wantedRange = BTUtils.GetRangeByType(closeRangeMin.minMovementRange, closeRangeMin.maxMovementRange, m_rangeType);
			// Both sides are squared, as in the other range checks.
			if (!BTUtils.Compare(distanceToTargetSq, m_checkType, wantedRange * wantedRange))
				return BTStatus.Failed;

			return BTStatus.Success;
		}
	}
}
