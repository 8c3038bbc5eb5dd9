/*
 * Builds a two-branch parallel tree for a sniper unit: a fire-control loop and a movement loop.
 * Fire control tries the eject subtree, then idles while overheated. Otherwise it waits 1.5 and
 * tries main and secondary attacks within their engagement ranges, then a guard, and finally a
 * main attack with no range check. Movement follows the main attack's engagement band: it retreats
 * at or inside Min, approaches beyond Avg when past adjacentDistance, and otherwise strafes.
 */
using PhantomBrigade.AI.BT.Nodes;
using PhantomBrigade.AI.Components;
using static PhantomBrigade.AI.BT.Nodes.BTBuilder;
using static PhantomBrigade.AI.BT.Subtrees.BTSubtrees;
using PhantomBrigade.Data;

namespace PhantomBrigade.AI.BT.Samples {
	public class Sniper : ISampleBehavior {
		public string Name { get { return "Sniper"; } }

		/// <summary>
		/// Every movement branch also requires the utility counter to be at most aiStrafeDuration,
		/// and the retreat and approach branches require that the unit is not already strafing.
		/// </summary>
		public BehaviorTree MakeTree() {

			// Compared with Flanker, there is no dash loop, no line-of-sight gate, no
			// rain-dependent wait and no movement-range upkeep. Retreat here compares the main
			// attack's engagement range against Min rather than the movement range, and no branch
			// targets positions within adjacentDistance.
			return
				// Parent Selector Node
				Start()
					.Parallel().RepeatForever()
						.SelectorDynamic()

							// EJECT
							.Subtree_EjectCheck()

							// ATTACKS
							.SequenceDynamic()
								.CheckIsUsingEquipment(false)
								.CheckHeat(BTUtils.CompareType.GreaterThan, 0)
								.CheckActionHeat(AIActionType.AttackMain, BTUtils.CompareType.GreaterOrEqualTo, BTCondition_CheckActionHeat.ThresholdType.HeatMax)
								.Idle()
							.EndSequence()

							// Parallel fire control
							.Sequence().Idle(1.5f).Selector()
								.Subtree_AttackCheckActionSequence(AIActionType.AttackMain)
								.Subtree_AttackCheckActionSequence(AIActionType.AttackSecondary)
								.Subtree_GuardCheckActionSequence()
								.Subtree_DoAttack(AIActionType.AttackMain)
							.EndSelector().EndSequence()
						.EndSelector()

				.RepeatForever()
					.SelectorDynamic()

						// LOCK IN CURRENT POSITION
						.CheckCurrentActionAllowsMovement(false)

						// Too close to target -> STRAFE
						.SequenceDynamic()
							.CheckIsStrafing(false)
							.CheckActionEngagementRangeTo(BTBuilder.BBTarget, 
								BTUtils.CompareType.LessOrEqualTo, BTUtils.RangeType.Min, AIActionType.AttackMain)
							.CheckUtilityCounter(BTUtils.CompareType.LessOrEqualTo, DataShortcuts.ai.aiStrafeDuration)
							
							.RetreatFromTarget(
								BTBuilder.BBTarget,
								BTBuilder.BBIndividualTimeOffset(AIActionType.AttackMain)
							)
						.EndSequence()

						// Too far away: approach attack range
						.SequenceDynamic()
							.CheckIsStrafing(false)
							.CheckRangeTo(BTBuilder.BBTarget, BTUtils.CompareType.GreaterThan, DataShortcuts.ai.adjacentDistance)
							.CheckActionEngagementRangeTo(BTBuilder.BBTarget, BTUtils.CompareType.GreaterThan, BTUtils.RangeType.Avg, AIActionType.AttackMain)
							.CheckUtilityCounter(BTUtils.CompareType.LessOrEqualTo, DataShortcuts.ai.aiStrafeDuration)
							
							.MoveApproach(BTBuilder.BBTarget, BTBuilder.BBIndividualTimeOffset(AIActionType.AttackMain))
						.EndSequence()

						// STRAFE
						.SequenceDynamic()
							.CheckRangeTo(BTBuilder.BBTarget, BTUtils.CompareType.GreaterThan, DataShortcuts.ai.adjacentDistance)
							.CheckUtilityCounter(BTUtils.CompareType.LessOrEqualTo, DataShortcuts.ai.aiStrafeDuration)
							
							// Circle target at attack range
							.MoveStrafe(BTBuilder.BBTarget, BTBuilder.BBIndividualTimeOffset(AIActionType.AttackMain))
						.EndSequence()

					.EndSelector()

				.EndParallel()

				.Finish();
		}
	}
}
