/*
 * Builds a tree with a Parallel root holding two RepeatForever branches. The movement branch
 * approaches BBTarget only while range to it is above 15 and the utility counter is at most
 * aiStrafeDuration. The firing branch first tries venting heat when no equipment is in use and
 * AttackMain heat reaches the HeatMax threshold. Otherwise it idles 2 seconds and then uses
 * AttackMain on BBTargetID.
 */
using PhantomBrigade.AI.BT.Nodes;
using PhantomBrigade.AI.Components;
using PhantomBrigade.Data;
using static PhantomBrigade.AI.BT.BTUtils;
using static PhantomBrigade.AI.BT.Nodes.BTBuilder;

namespace PhantomBrigade.AI.BT.Samples {
    public class BasicAttack : ISampleBehavior {
        public string Name => "BasicAttack";
        public BehaviorTree MakeTree() {
            return Start().Parallel()
              .RepeatForever().SequenceDynamic()
                .CheckRangeTo(BBTarget, CompareType.GreaterThan, 15f)
                .CheckUtilityCounter(CompareType.LessOrEqualTo, DataShortcuts.ai.aiStrafeDuration)
                .MoveApproach(BBTarget, BBIndividualTimeOffset(AIActionType.AttackMain), 10)
              .EndSequence()
              .RepeatForever().SelectorDynamic()
                .SequenceDynamic()
                  .CheckIsUsingEquipment(false)
                  .CheckActionHeat(AIActionType.AttackMain, CompareType.GreaterOrEqualTo, BTCondition_CheckActionHeat.ThresholdType.HeatMax)
                  .UseEquipment(AIActionType.VentHeat)
                .EndSequence()
                .Sequence()
                  .Idle(2f)
                  .UseEquipment(AIActionType.AttackMain, BBTargetID)
                .EndSequence()
              .EndSelector().EndParallel().Finish();
        }
    }
}
