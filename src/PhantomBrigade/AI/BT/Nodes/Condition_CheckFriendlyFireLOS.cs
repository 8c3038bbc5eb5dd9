/*
 * Tests whether an allied planned position lies on the line from this unit's planned position to
 * the target. If one does, the node fails. All AI entities with a planned position are collected
 * into a static list and handed to AIUtility.TestPlannedPositionLOS with the offset endpoints. The
 * list is then emptied.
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
	public class Condition_CheckFriendlyFireLOS: BTNodeWithoutState
	{
		/// <summary>
		/// This static list is shared by every instance of this class as scratch space, so it is
		/// filled and cleared within one update.
		/// </summary>
		private static List<AIEntity> m_plannedPositionEnts = new List<AIEntity>();

		[YamlForce]
		private IVariableSource<CombatEntity> m_targetSource;
		[YamlForce]
		private BTUtils.CompareType m_checkType;
		[YamlForce]
		private float m_checkThreshold;

		private IGroup<AIEntity> m_plannedPositionGroup;

		public override string DebugText => $"CheckFriendlyFireLOS({m_targetSource}, {m_checkType}, {m_checkThreshold})";

		public Condition_CheckFriendlyFireLOS()
		{
		}

		public Condition_CheckFriendlyFireLOS(IVariableSource<CombatEntity> p_targetSource, BTUtils.CompareType p_checkType, float p_checkThreshold)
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

			var combat = IDUtility.GetCombatEntity(p_myEntity.contextLinkCombat.id);

			if (combat == null || !combat.hasPosition)
				return BTStatus.Failed;

			// The group is looked up once and cached on this instance.
			if (m_plannedPositionGroup == null)
				m_plannedPositionGroup = Contexts.sharedInstance.aI.GetGroup(AIMatcher.PlannedPosition);

			m_plannedPositionGroup.GetEntities(m_plannedPositionEnts);
			var plannedPositionUnit = UnitUtilities.OffsetUsingCenter(AIUtility.GetPlannedPosition(p_myEntity), combat);
			var target2Offset = UnitUtilities.OffsetUsingCenter(target.position.v, target);
			var declaredFriendlyFireLOSAllyData = AIUtility.TestPlannedPositionLOS(m_plannedPositionEnts, p_myEntity, plannedPositionUnit, target2Offset);
			// Clearing right after the test stops the shared list from holding entity references
			// between updates.
			m_plannedPositionEnts.Clear();

			// A non-null first item means the test found an ally in the way.
			if (declaredFriendlyFireLOSAllyData.Item1 != null)
				return BTStatus.Failed;

			return BTStatus.Success;
		}
	}
}
