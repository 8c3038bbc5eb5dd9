/*
 * Casts a line against environment geometry from this unit's planned position to the target. Both
 * endpoints are first passed through UnitUtilities.OffsetUsingCenter with their own entity. A
 * clear line always succeeds. When geometry blocks it, the distance to the first hit is compared
 * with m_checkThreshold.
 */
using System;
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Data;
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.AI.BT.Nodes
{
	[Serializable]
	public class BTCondition_CheckLOSRangeToTarget: BTNodeWithoutState
	{
		private static List<AIEntity> m_plannedPositionEnts = new List<AIEntity>();

		[YamlForce]
		private IVariableSource<CombatEntity> m_targetSource;
		[YamlForce]
		private BTUtils.CompareType m_checkType;
		[YamlForce]
		private float m_checkThreshold;

		/// <summary>
		/// The group is fetched on first update and cached on this instance.
		/// </summary>
		private IGroup<AIEntity> m_plannedPositionGroup;

		public override string DebugText => $"CheckLOSRangeTo({m_targetSource}, {m_checkType}, {m_checkThreshold})";

		public BTCondition_CheckLOSRangeToTarget()
		{
		}

		public BTCondition_CheckLOSRangeToTarget(IVariableSource<CombatEntity> p_targetSource, BTUtils.CompareType p_checkType, float p_checkThreshold)
		{
			m_targetSource = p_targetSource;
			m_checkType = p_checkType;
			m_checkThreshold = p_checkThreshold;
		}

		protected override BTStatus OnUpdate(AIEntity p_myEntity)
		{
			var target = m_targetSource.GetValue(p_myEntity);

			// Fails before any physics work if the target or this unit's combat entity has no
			// position.
			if (target == null || !target.hasPosition)
				return BTStatus.Failed;

			var combat = IDUtility.GetCombatEntity(p_myEntity.contextLinkCombat.id);

			if (combat == null || !combat.hasPosition)
				return BTStatus.Failed;

			if (m_plannedPositionGroup == null)
				m_plannedPositionGroup = Contexts.sharedInstance.aI.GetGroup(AIMatcher.PlannedPosition);

			m_plannedPositionGroup.GetEntities(m_plannedPositionEnts);
			var plannedPositionUnit = UnitUtilities.OffsetUsingCenter(AIUtility.GetPlannedPosition(p_myEntity), combat);
			var target2Offset = UnitUtilities.OffsetUsingCenter(target.position.v, target);

			// result.distance is measured from the start point, which is this unit's planned
			// position, to the blocking hit. It is not the distance to the target, and it is
			// compared unsquared.
			if (Physics.Linecast(plannedPositionUnit, target2Offset, out var result, LayerMasks.environmentMask))
			{
				if (!BTUtils.Compare(result.distance, m_checkType, m_checkThreshold))
					return BTStatus.Failed;

				return BTStatus.Success;
			}

			// No environment hit means an unobstructed line, so the threshold is not consulted.
			return BTStatus.Success;
		}
	}
}
