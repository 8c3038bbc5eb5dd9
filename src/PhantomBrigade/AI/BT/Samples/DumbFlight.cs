/*
 * Same shape as DumbDestination: a Parallel with one dynamic sequence. Here the move step is
 * MoveApproachDestinationFlight toward BBDestination, which takes no third argument.
 */
using PhantomBrigade.AI.BT.Nodes;
using PhantomBrigade.AI.BT.Subtrees;
using PhantomBrigade.AI.Components;
using PhantomBrigade.Data;
using static PhantomBrigade.AI.BT.BTUtils;
using static PhantomBrigade.AI.BT.Nodes.BTBuilder;
using static PhantomBrigade.AI.BT.Subtrees.BTSubtrees;

namespace PhantomBrigade.AI.BT.Samples {
    public class DumbFlight : ISampleBehavior {
        public string Name => "DumbFlight";
        public BehaviorTree MakeTree() {
            return Start()
                .Parallel()
                .SequenceDynamic()
                .CheckUtilityCounter(CompareType.LessOrEqualTo, DataShortcuts.ai.aiStrafeDuration)
                .MoveApproachDestinationFlight(BBDestination, BBIndividualTimeOffset(AIActionType.AttackMain))
                .EndSequence()
                .EndParallel()
                .Finish();
        }
    }
}
