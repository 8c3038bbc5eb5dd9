/*
 * Builds a tree with no composite opened: a utility-counter check against aiStrafeDuration
 * followed by MoveApproach toward BBTarget with the AttackMain time offset and last argument 0.
 */
using PhantomBrigade.AI.BT.Nodes;
using PhantomBrigade.AI.BT.Subtrees;
using PhantomBrigade.AI.Components;
using PhantomBrigade.Data;
using static PhantomBrigade.AI.BT.BTUtils;
using static PhantomBrigade.AI.BT.Nodes.BTBuilder;
using static PhantomBrigade.AI.BT.Subtrees.BTSubtrees;

namespace PhantomBrigade.AI.BT.Samples {
    public class DumbAdvance : ISampleBehavior {
        public string Name => "DumbAdvance";
        public BehaviorTree MakeTree() {
            return Start()
                .CheckUtilityCounter(CompareType.LessOrEqualTo, DataShortcuts.ai.aiStrafeDuration)
                .MoveApproach(BBTarget, BBIndividualTimeOffset(AIActionType.AttackMain), 0).Finish();
        }
    }
}
