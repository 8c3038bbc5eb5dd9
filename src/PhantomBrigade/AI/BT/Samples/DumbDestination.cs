/*
 * Builds a Parallel holding a single dynamic sequence: a utility-counter check against
 * aiStrafeDuration, then MoveApproachDestination toward BBDestination with the AttackMain time
 * offset and last argument 0.
 */
using PhantomBrigade.AI.BT.Nodes;
using PhantomBrigade.AI.BT.Subtrees;
using PhantomBrigade.AI.Components;
using PhantomBrigade.Data;
using static PhantomBrigade.AI.BT.BTUtils;
using static PhantomBrigade.AI.BT.Nodes.BTBuilder;
using static PhantomBrigade.AI.BT.Subtrees.BTSubtrees;

namespace PhantomBrigade.AI.BT.Samples {
    public class DumbDestination : ISampleBehavior {
        public string Name => "DumbDestination";
        public BehaviorTree MakeTree() {
            return Start()
              .Parallel()
              .SequenceDynamic()
                .CheckUtilityCounter(CompareType.LessOrEqualTo, DataShortcuts.ai.aiStrafeDuration)
                .MoveApproachDestination(BBDestination, BBIndividualTimeOffset(AIActionType.AttackMain), 0)
              .EndSequence()
              .EndParallel()
              .Finish();
        }
    }
}
