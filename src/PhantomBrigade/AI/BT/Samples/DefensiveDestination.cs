/*
 * Builds a Parallel tree that mixes guarding, firing, ejecting and moving to BBDestination. Guard
 * behaviour comes from Subtree_GuardCheckIgnoreRangeActionSequence. The "Fire control" branch
 * repeats forever. It first checks for overheating: no equipment in use, heat at or above 0 and
 * AttackMain heat at or above HeatMax. Failing that, it waits for rain, a last action other than
 * AttackMain, or a 0.2-second idle. It then repeats the LOS check and tries the AttackMain and
 * then AttackSecondary attack subtrees. The eject sequence needs health at or below
 * lowHealthSurrenderThreshhold, idles a random 0 to 4 seconds, and checks health again before
 * using Eject.
 */
using PhantomBrigade.AI.BT.Nodes;
using PhantomBrigade.AI.BT.Subtrees;
using PhantomBrigade.AI.Components;
using PhantomBrigade.Data;
using static PhantomBrigade.AI.BT.BTUtils;
using static PhantomBrigade.AI.BT.Nodes.BTBuilder;
using static PhantomBrigade.AI.BT.Subtrees.BTSubtrees;

namespace PhantomBrigade.AI.BT.Samples {
    public class DefensiveDestination : ISampleBehavior {
        public string Name => "DefensiveDestination";
        /// <summary>
        /// The last branch moves toward BBDestination with last argument 0, gated by the same
        /// utility-counter check against aiStrafeDuration as the other samples.
        /// </summary>
        public BehaviorTree MakeTree() {
            return Start().Parallel()
                .Subtree_GuardCheckIgnoreRangeActionSequence()
                  .RepeatForever()
                    .Comment("Fire control")
                    .SelectorDynamic()
                      .SequenceDynamic()
                        .Comment("Overheated check")
                        .CheckIsUsingEquipment(false)
                        .CheckHeat(CompareType.GreaterOrEqualTo, 0f)
                        .CheckActionHeat(AIActionType.AttackMain, CompareType.GreaterOrEqualTo, BTCondition_CheckActionHeat.ThresholdType.HeatMax)
                      .EndSequence()
                      .Sequence()
                        .Selector()
                          .CheckIsRaining()
                          .Selector()
                            .CheckLastActionType(AIActionType.AttackMain, false)
                            .Idle(0.2f)
                          .EndSelector()
                        .EndSelector()
                        .RepeatUntil(true)
                          .Comment("LOS check")
                          .Sequence()
                            .CheckLOSRangeTo(BBTarget, CompareType.GreaterOrEqualTo, 15f)
                            .CheckMaxEngagementRange(BBTarget, CompareType.LessOrEqualTo, 1.5f, 0f)
                          .EndSequence()
                          .Selector()
                            .Comment("Attacks")
                            .Subtree_AttackCheckActionSequence(AIActionType.AttackMain)
                            .Subtree_AttackCheckActionSequence(AIActionType.AttackSecondary)
                          .EndSelector()
                        .EndSequence()
                      .EndSelector()
                    .Sequence()
                      .Comment("Subtree_EjectCheck")
                      .CheckIsUsingEquipment(false)
                      .Selector()
                        .CheckCriticalHealth(CompareType.LessOrEqualTo, DataShortcuts.ai.lowHealthSurrenderThreshhold)
                      .EndSelector()
                      .IdleRandom(0f, 4f)
                      .SequenceDynamic()
                        .Selector()
                          .CheckCriticalHealth(CompareType.LessOrEqualTo, DataShortcuts.ai.lowHealthSurrenderThreshhold)
                        .EndSelector()
                        .UseEquipment(AIActionType.Eject)
                      .EndSequence()
                    .EndSequence()
                    .SequenceDynamic()
                      .CheckUtilityCounter(CompareType.LessOrEqualTo, DataShortcuts.ai.aiStrafeDuration)
                      .MoveApproachDestination(BBDestination, BBIndividualTimeOffset(AIActionType.AttackMain), 0)
                    .EndSequence()
                .EndParallel()
              .Finish();
        }
    }
}
