/*
 * Builds a two-loop parallel tree that closes to standoff distance and fires. Movement approaches
 * only while the target is over 15 away, beyond the main attack's Avg engagement range, and the
 * utility counter is within aiStrafeDuration.
 */
using PhantomBrigade.AI.BT.Nodes;
using PhantomBrigade.AI.Components;
using static PhantomBrigade.AI.BT.Nodes.BTBuilder;
using static PhantomBrigade.AI.BT.Subtrees.BTSubtrees;
using PhantomBrigade.Data;

namespace PhantomBrigade.AI.BT.Samples {
	public class StandoffAttack : ISampleBehavior {
		public string Name { get { return "StandoffAttack"; } }

		public BehaviorTree MakeTree() {
			// The attack selector vents heat instead of firing when no equipment is in use and the
			// main attack's heat check meets HeatMax. Otherwise it idles 2 and fires at the
			// blackboard target id.
			return
				// Parent Selector Node
				Start().Parallel().RepeatForever().SequenceDynamic()
						.CheckRangeTo(BTBuilder.BBTarget, BTUtils.CompareType.GreaterThan, 15f)
						.CheckActionEngagementRangeTo(BTBuilder.BBTarget, BTUtils.CompareType.GreaterThan, BTUtils.RangeType.Avg, AIActionType.AttackMain)
						.CheckUtilityCounter(BTUtils.CompareType.LessOrEqualTo, DataShortcuts.ai.aiStrafeDuration)								
						.MoveApproach(BTBuilder.BBTarget, BTBuilder.BBIndividualTimeOffset(AIActionType.AttackMain))
					.EndSequence()

				.RepeatForever().SelectorDynamic()
					// Standoff attacks
					.SequenceDynamic()
						.CheckIsUsingEquipment(false)
						.CheckActionHeat(AIActionType.AttackMain, BTUtils.CompareType.GreaterOrEqualTo, BTCondition_CheckActionHeat.ThresholdType.HeatMax)			
						.UseEquipment(AIActionType.VentHeat)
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
