/*
 * Builds a parallel behavior tree for a flanking unit with four looping branches: fire control,
 * movement-range upkeep, dash control and movement. The upkeep branch sets movement ranges from
 * the main attack's Min and Avg and clamps them to at least adjacentDistance. Fire control lets
 * the eject subtree and an overheat hold act first, then gates attacks on timing and line of
 * sight. Movement holds position when the current action forbids it. Otherwise it retreats inside
 * the Min movement range, approaches beyond the main attack's Avg engagement range, or strafes,
 * each only while the utility counter is within aiStrafeDuration.
 */
using PhantomBrigade.AI.BT.Nodes;
using PhantomBrigade.AI.Components;
using static PhantomBrigade.AI.BT.Nodes.BTBuilder;
using static PhantomBrigade.AI.BT.Subtrees.BTSubtrees;
using PhantomBrigade.Data;

namespace PhantomBrigade.AI.BT.Samples {
	public class Flanker : ISampleBehavior {
		/// <summary>
		/// Fixed display name for this sample, matching the class name.
		/// </summary>
		public string Name { get { return "Flanker"; } }

		/// <summary>
		/// Each Sequence, Selector and Parallel opened here needs its matching End call.
		/// RepeatForever and RepeatUntil have no End call and wrap only the next node. Comment
		/// labels the node opened just before it.
		/// </summary>
		public BehaviorTree MakeTree() {
			// In fire control, the overheat sequence idles while no equipment is in use, heat is
			// above zero and the main attack's heat check meets HeatMax. Otherwise it idles 1 then
			// 0.5, or only 0.5 when CheckIsRaining passes, then repeats the friendly-fire and LOS
			// range checks, both above 15, until they pass. In the Attacks selector, a passing
			// max-engagement-range check ends the round without firing; after it come ranged main
			// and secondary attacks, guard, and an unranged main attack. Dashing waits on a
			// RequireOne parallel of two zero-heat range loops and a random 5–15 idle, then dashes
			// to the target.
			return
				// Parent Selector Node
				Start().Parallel().RepeatForever().Comment("Fire control").SelectorDynamic()

					// EJECT
					.Subtree_EjectCheck()

					// ATTACK
					.SequenceDynamic().Comment("Overheated check")
						.CheckIsUsingEquipment(false)
						.CheckHeat(BTUtils.CompareType.GreaterThan, 0)
						.CheckActionHeat(AIActionType.AttackMain, BTUtils.CompareType.GreaterOrEqualTo, BTCondition_CheckActionHeat.ThresholdType.HeatMax)
						.Idle()
					.EndSequence()

					// Parallel fire control
					.Sequence()
						.Selector()
							.CheckIsRaining()
							.Idle(1f)
						.EndSelector()
						.Idle(0.5f)
						.RepeatUntil(true).Comment("LOS check")
							.Sequence()
								.CheckFriendlyFireLOS(BTBuilder.BBTarget, BTUtils.CompareType.GreaterThan, 15f)
								.CheckLOSRangeTo(BTBuilder.BBTarget, BTUtils.CompareType.GreaterThan, 15f)
							.EndSequence()
						.Selector().Comment("Attacks")
							.CheckMaxEngagementRange(BTBuilder.BBTarget, BTUtils.CompareType.GreaterThan, 1.5f, 90f)
							.Subtree_AttackCheckActionSequence(AIActionType.AttackMain)
							.Subtree_AttackCheckActionSequence(AIActionType.AttackSecondary)

							// GUARD
							.Subtree_GuardCheckActionSequence()

							.Subtree_DoAttack(AIActionType.AttackMain)
						.EndSelector()
					.EndSequence()

				.EndSelector()

				// Set the ranges of our weapons
				.RepeatForever().Comment("Movement Ranges")
					.Sequence()
						.SetMovementRanges(AIActionType.AttackMain, BTUtils.RangeType.Min, BTUtils.RangeType.Avg)
						.ClampMovementRanges(DataShortcuts.ai.adjacentDistance, (float.MaxValue))
				.EndSequence()

				// DASH
				.RepeatForever().Comment("Dash control")
					.Sequence()
						.CheckActionAvailable(AIActionType.Dash, true)
						.Parallel(BTComposite_Parallel.Policy.RequireOne)
							.RepeatUntil(true)
								.SequenceDynamic()
									.CheckHeat(BTUtils.CompareType.LessOrEqualTo, 0)
									.CheckMaxEngagementRange(BTBuilder.BBTarget, BTUtils.CompareType.GreaterThan, 1.5f, 90f)
								.EndSequence()
							.RepeatUntil(true)
								.SequenceDynamic()
									.CheckHeat(BTUtils.CompareType.LessOrEqualTo, 0)
									.CheckMaxEngagementRange(BTBuilder.BBTarget, BTUtils.CompareType.GreaterThan, 1f, 90f)
									.Idle(1f)
								.EndSequence()
							.IdleRandom(5f, 15f)
						.EndParallel()
						.RepeatUntil(true)
							.DashToTarget(BTBuilder.BBTarget)
					.EndSequence()


				// MOVEMENT
				.RepeatForever().Comment("Movement control")
					.SelectorDynamic()

							// LOCK IN CURRENT POSITION
							.CheckCurrentActionAllowsMovement(false)

							// Too close to target -> STRAFE
							.Sequence()
								.CheckIsStrafing(false)
								.CheckMovementRange(BTBuilder.BBTarget, BTUtils.CompareType.LessOrEqualTo, BTUtils.RangeType.Min)
								.CheckUtilityCounter(BTUtils.CompareType.LessOrEqualTo, DataShortcuts.ai.aiStrafeDuration)
								.RetreatFromTarget(
									BTBuilder.BBTarget,
									BTBuilder.BBIndividualTimeOffset(AIActionType.AttackMain)
								)
							.EndSequence()

							// Too far away: approach attack range
							.Sequence()
								.CheckIsStrafing(false)
								.CheckRangeTo(BTBuilder.BBTarget, BTUtils.CompareType.GreaterThan, DataShortcuts.ai.adjacentDistance)
								.CheckActionEngagementRangeTo(BTBuilder.BBTarget, BTUtils.CompareType.GreaterThan, BTUtils.RangeType.Avg, AIActionType.AttackMain)
								.CheckUtilityCounter(BTUtils.CompareType.LessOrEqualTo, DataShortcuts.ai.aiStrafeDuration)
												
								.MoveApproach(BTBuilder.BBTarget, BTBuilder.BBIndividualTimeOffset(AIActionType.AttackMain))
							.EndSequence()

							.Sequence()
								.CheckRangeTo(BTBuilder.BBTarget, BTUtils.CompareType.GreaterThan, DataShortcuts.ai.adjacentDistance)
								.CheckUtilityCounter(BTUtils.CompareType.LessOrEqualTo, DataShortcuts.ai.aiStrafeDuration)

								// Circle target at attack range
								.MoveStrafe(BTBuilder.BBTarget, BTBuilder.BBIndividualTimeOffset(AIActionType.AttackMain))
							.EndSequence()

							// DEFAULT: Close to target while in min range: APPROACH
							.CheckRangeTo(BTBuilder.BBTarget, BTUtils.CompareType.LessOrEqualTo, DataShortcuts.ai.adjacentDistance)
							.CheckUtilityCounter(BTUtils.CompareType.LessOrEqualTo, DataShortcuts.ai.aiStrafeDuration)
							
							.MoveApproach(BTBuilder.BBTarget, BTBuilder.BBIndividualTimeOffset(AIActionType.AttackMain))

					.EndSelector()

				.EndParallel()

				.Finish();
		}
	}
}
