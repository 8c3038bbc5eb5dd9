/*
 * Extension methods that splice reusable subtrees into a BTBuilder chain. Each opens a labelled
 * Sequence, appends its checks and actions, closes it, and returns the builder so chaining
 * continues.
 */
using PhantomBrigade.AI.BT.Nodes;
using PhantomBrigade.AI.Components;
using PhantomBrigade.Data;

namespace PhantomBrigade.AI.BT.Subtrees {
	public static class BTSubtrees {
		/// <summary>
		/// The eject condition, low critical health or no usable weapon, is checked before a random
		/// 0–4 wait and again in a dynamic sequence, so a unit that no longer qualifies after the
		/// wait does not eject.
		/// </summary>
		public static BTBuilder Subtree_EjectCheck(this BTBuilder p_builder) {
			return p_builder
					.Sequence().Comment("Subtree_EjectCheck")
						.CheckIsUsingEquipment(false)
						.Selector()
							.CheckCriticalHealth(BTUtils.CompareType.LessOrEqualTo, DataShortcuts.ai.lowHealthSurrenderThreshhold)
							.CheckCanUseWeapon(false)
						.EndSelector()
						.IdleRandom(0f, 4f)
						.SequenceDynamic()
							.Selector()
								.CheckCriticalHealth(BTUtils.CompareType.LessOrEqualTo, DataShortcuts.ai.lowHealthSurrenderThreshhold)
								.CheckCanUseWeapon(false)
							.EndSelector()
							.UseEquipment(AIActionType.Eject)
						.EndSequence()
					.EndSequence();
		}
		/// <summary>
		/// Fires only when the target's engagement distance for p_actionType lies within that
		/// action's Min–Max, both ends included.
		/// </summary>
		public static BTBuilder Subtree_AttackCheckActionSequence(this BTBuilder p_builder, AIActionType p_actionType) {
			return p_builder
				.Sequence().Comment("Subtree_AttackCheckActionSequence")
					.CheckActionEngagementRangeTo(BTBuilder.BBTarget, BTUtils.CompareType.LessOrEqualTo, BTUtils.RangeType.Max, p_actionType)
					.CheckActionEngagementRangeTo(BTBuilder.BBTarget, BTUtils.CompareType.GreaterOrEqualTo, BTUtils.RangeType.Min, p_actionType)
					.Subtree_DoAttack(p_actionType)
				.EndSequence();
		}

		/// <summary>
		/// Actions that allow movement fire at once; others repeat the not-moving check until the
		/// unit stops, then fire at the blackboard target id.
		/// </summary>
		public static BTBuilder Subtree_DoAttack(this BTBuilder p_builder, AIActionType p_actionType) {
			return p_builder
				.Sequence().Comment("Subtree_DoAttack")
					.Selector()
						.CheckActionAllowsMovement(p_actionType, true)
						.RepeatUntil(true)
							.CheckIsMoving(false)
					.EndSelector()
					.UseEquipment(p_actionType, BTBuilder.BBTargetID)
				.EndSequence();
		}

		/// <summary>
		/// Guards only when the last action wasn't a guard and the target is inside both attacks'
		/// Min engagement range.
		/// </summary>
		public static BTBuilder Subtree_GuardCheckActionSequence(this BTBuilder p_builder) {
			return p_builder
					.Sequence().Comment("Subtree_GuardCheckActionSequence")
						.CheckLastActionType(AIActionType.Guard, false)
						.CheckActionEngagementRangeTo(BTBuilder.BBTarget, BTUtils.CompareType.LessThan, BTUtils.RangeType.Min, AIActionType.AttackMain)
						.CheckActionEngagementRangeTo(BTBuilder.BBTarget, BTUtils.CompareType.LessThan, BTUtils.RangeType.Min, AIActionType.AttackSecondary)
						.UseEquipment(AIActionType.Guard, BTBuilder.BBTargetID)
					.EndSequence();
		}

		/// <summary>
		/// Skips range checks; after a previous guard, it first idles a random 1–2 before guarding
		/// again.
		/// </summary>
		public static BTBuilder Subtree_GuardCheckIgnoreRangeActionSequence(this BTBuilder p_builder) {
			return p_builder
					.Sequence().Comment("Subtree_GuardCheckIgnoreRangeActionSequence")
						.Selector()
							.CheckLastActionType(AIActionType.Guard, false)
							.IdleRandom(1f, 2f)
						.EndSelector()
						.UseEquipment(AIActionType.Guard, BTBuilder.BBTargetID)
					.EndSequence();
		}
	}
}
