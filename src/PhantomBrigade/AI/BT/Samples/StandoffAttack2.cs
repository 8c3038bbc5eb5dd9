/*
 * Builds a two-loop parallel tree that keeps the target around the main attack's Max engagement
 * range. Movement retreats while within Max and approaches when the target is over 15 away and
 * beyond Avg. The attack loop idles 1 while overheated; otherwise it idles 2 and fires the main
 * attack at the blackboard target id.
 */
using PhantomBrigade.AI.BT.Nodes;
using PhantomBrigade.AI.Components;
using static PhantomBrigade.AI.BT.Nodes.BTBuilder;
using static PhantomBrigade.AI.BT.Subtrees.BTSubtrees;
using PhantomBrigade.Data;

namespace PhantomBrigade.AI.BT.Samples {
	public class StandoffAttack2 : ISampleBehavior {
		public string Name { get { return "StandoffAttack2"; } }

		public BehaviorTree MakeTree() {
			// Retreat is listed first, so it wins where the two ranges overlap: with Avg 30 and
			// Max 50, a target at 40 passes both branches' range checks yet triggers retreat, and
			// approach runs only beyond 50. Unlike StandoffAttack, overheating idles rather than
			// venting.
			return
				// Parent Selector Node
				Start().Parallel().RepeatForever().SelectorDynamic()
					.SequenceDynamic()
						.CheckActionEngagementRangeTo(BTBuilder.BBTarget, BTUtils.CompareType.LessOrEqualTo, BTUtils.RangeType.Max, AIActionType.AttackMain)
						.CheckUtilityCounter(BTUtils.CompareType.LessOrEqualTo, DataShortcuts.ai.aiStrafeDuration)								
						.RetreatFromTarget(BTBuilder.BBTarget, BTBuilder.BBIndividualTimeOffset(AIActionType.AttackMain))
					.EndSequence()
						.SequenceDynamic()
						.CheckRangeTo(BTBuilder.BBTarget, BTUtils.CompareType.GreaterThan, 15f)
						.CheckActionEngagementRangeTo(BTBuilder.BBTarget, BTUtils.CompareType.GreaterThan, BTUtils.RangeType.Avg, AIActionType.AttackMain)
						.CheckUtilityCounter(BTUtils.CompareType.LessOrEqualTo, DataShortcuts.ai.aiStrafeDuration)								
						.MoveApproach(BTBuilder.BBTarget, BTBuilder.BBIndividualTimeOffset(AIActionType.AttackMain))
					.EndSequence()
				.EndSelector()

				.RepeatForever().SelectorDynamic()
					// Standoff attacks
					.SequenceDynamic()
						.CheckIsUsingEquipment(false)
						.CheckHeat(BTUtils.CompareType.GreaterThan, 0)
						.CheckActionHeat(AIActionType.AttackMain, BTUtils.CompareType.GreaterOrEqualTo, BTCondition_CheckActionHeat.ThresholdType.HeatMax)			
						.Idle(1f)
					.EndSequence()
					.Sequence()
						.Idle(2f)
						.UseEquipment(AIActionType.AttackMain, BTBuilder.BBTargetID)
					.EndSequence()
				.EndSelector()
				.EndParallel()

				.Finish();
		}
	}
}
