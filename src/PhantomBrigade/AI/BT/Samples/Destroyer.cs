/*
 * Builds a Parallel tree with two RepeatForever dynamic selectors, one for firing and one for
 * movement. Firing tries Subtree_EjectCheck first, then idles 1 second when overheated (no
 * equipment in use, heat above 0, AttackMain heat at or above HeatMax). Otherwise it idles 1.5
 * seconds and tries the AttackMain, AttackSecondary and guard subtrees, with
 * Subtree_DoAttack(AttackMain) last. Movement first checks
 * CheckCurrentActionAllowsMovement(false). It then retreats when the target is within the Min
 * engagement range of AttackMain, or approaches when the target is beyond both adjacentDistance
 * and the Avg range. For an engagement range of (10, 30), GetRangeByType gives Min 10 and Avg 20.
 */
using PhantomBrigade.AI.BT.Nodes;
using PhantomBrigade.AI.BT.Subtrees;
using PhantomBrigade.AI.Components;
using PhantomBrigade.Data;
using static PhantomBrigade.AI.BT.BTUtils;
using static PhantomBrigade.AI.BT.Nodes.BTBuilder;
using static PhantomBrigade.AI.BT.Subtrees.BTSubtrees;

namespace PhantomBrigade.AI.BT.Samples {
    public class Destroyer : ISampleBehavior {
        public string Name => "Destroyer";
        public BehaviorTree MakeTree() {
            return Start().Parallel()
                .RepeatForever().SelectorDynamic()
                  .Subtree_EjectCheck()
                  .SequenceDynamic()
                    .CheckIsUsingEquipment(false)
                    .CheckHeat(CompareType.GreaterThan, 0f)
                    .CheckActionHeat(AIActionType.AttackMain, CompareType.GreaterOrEqualTo, BTCondition_CheckActionHeat.ThresholdType.HeatMax)
                    .Idle(1f)
                  .EndSequence()
                  .Sequence()
                    .Idle(1.5f)
                    .Selector()
                      .Subtree_AttackCheckActionSequence(AIActionType.AttackMain)
                      .Subtree_AttackCheckActionSequence(AIActionType.AttackSecondary)
                      .Subtree_GuardCheckActionSequence()
                      .Subtree_DoAttack(AIActionType.AttackMain)
                    .EndSelector()
                  .EndSequence()
                .EndSelector()
                .RepeatForever().SelectorDynamic()
                  .CheckCurrentActionAllowsMovement(false)
                  .SequenceDynamic()
                    .CheckActionEngagementRangeTo(BBTarget, CompareType.LessOrEqualTo, RangeType.Min, AIActionType.AttackMain)
                    .CheckUtilityCounter(CompareType.LessOrEqualTo, DataShortcuts.ai.aiStrafeDuration)
                    .RetreatFromTarget(BBTarget, BBIndividualTimeOffset(AIActionType.AttackMain), 15)
                  .EndSequence()
                  .SequenceDynamic()
                    .CheckRangeTo(BBTarget, CompareType.GreaterThan, DataShortcuts.ai.adjacentDistance)
                    .CheckActionEngagementRangeTo(BBTarget, CompareType.GreaterThan, RangeType.Avg, AIActionType.AttackMain)
                    .CheckUtilityCounter(CompareType.LessOrEqualTo, DataShortcuts.ai.aiStrafeDuration)
                    .MoveApproach(BBTarget, BBIndividualTimeOffset(AIActionType.AttackMain), 10)
                  .EndSequence()
                .EndSelector().EndParallel().Finish();
        }
    }
}
