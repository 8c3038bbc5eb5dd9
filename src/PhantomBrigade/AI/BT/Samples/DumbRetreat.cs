/*
 * Builds one dynamic sequence with no Parallel. It retreats from BBTarget with last argument 5,
 * but only while the target is within 40 and the utility counter is at most aiStrafeDuration.
 */
using PhantomBrigade.AI.BT.Nodes;
using PhantomBrigade.AI.BT.Subtrees;
using PhantomBrigade.AI.Components;
using PhantomBrigade.Data;
using static PhantomBrigade.AI.BT.BTUtils;
using static PhantomBrigade.AI.BT.Nodes.BTBuilder;
using static PhantomBrigade.AI.BT.Subtrees.BTSubtrees;

namespace PhantomBrigade.AI.BT.Samples {
    public class DumbRetreat : ISampleBehavior {
        public string Name => "DumbRetreat";
        public BehaviorTree MakeTree() {
            return Start()
              .SequenceDynamic()
                .CheckRangeTo(BBTarget, CompareType.LessOrEqualTo, 40f)
                .CheckUtilityCounter(CompareType.LessOrEqualTo, DataShortcuts.ai.aiStrafeDuration)
                .RetreatFromTarget(BBTarget, BBIndividualTimeOffset(AIActionType.AttackMain), 5)
              .EndSequence()
              .Finish();
        }
    }
}
