/*
 * Builds a turret tree that waits 5, then loops a reactive main attack timed within the turn.
 */
using PhantomBrigade.AI.BT.Nodes;
using PhantomBrigade.AI.Components;
using static PhantomBrigade.AI.BT.Nodes.BTBuilder;
using static PhantomBrigade.AI.BT.Subtrees.BTSubtrees;
using PhantomBrigade.Data;

namespace PhantomBrigade.AI.BT.Samples {
	public class Turret : ISampleBehavior {
		public string Name { get { return "Turret"; } }

		public BehaviorTree MakeTree() {
			// Each shot needs the utility counter at most 0 and raises it by 1, so later passes
			// stall until the counter drops back.
			return
				// Parent Selector Node
				Start().Sequence()
					.Idle(5f)
					.RepeatForever().Comment("Fire control")
						.Sequence()
							.CheckUtilityCounter(BTUtils.CompareType.LessOrEqualTo, 0)
							.IdleWithinTurn(BTBuilder.BBIndividualTimeOffset(AIActionType.ReactiveAttackMain))
							.ChangeUtilityCounter(1)
							.UseEquipment(AIActionType.ReactiveAttackMain)
						.EndSequence()
					.EndSequence()

				.Finish();
		}
	}
}
