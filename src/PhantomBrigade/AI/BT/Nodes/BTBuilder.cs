using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Mathematics;
using UnityEngine;

namespace PhantomBrigade.AI.BT.Nodes
{
    using Components;
    using static BTUtils;

    /// <summary>
    /// Fluent builder that assembles a behavior tree as a flat stack of open parent nodes. Every
    /// call appends one node under the innermost open parent. End calls close composites, and
    /// decorators close on their own once their child slot is filled.
    /// </summary>
    public class BTBuilder
    {
        // Public factory methods

        public static IVariableSource<int> BBTargetID => new VariableSource_BlackboardTargetID();
        /// <summary>
        /// Each access builds a new source object, so trees never share one instance through these
        /// properties.
        /// </summary>
        public static IVariableSource<CombatEntity> BBTarget => new VariableSource_BlackboardTarget();
        public static IVariableSource<Vector3> BBDestination => new VariableSource_BlackboardDestination();
        
        public static IVariableSource<float> BBIndividualTimeOffset() =>
            new VariableSource_IndividualTimeOffset();

        /// <summary>
        /// Same source as the parameterless overload, but it carries the action type it buffers
        /// for.
        /// </summary>
        public static IVariableSource<float> BBIndividualTimeOffset(AIActionType p_bufferForActionType) =>
            new VariableSource_IndividualTimeOffset(p_bufferForActionType);

        public static IVariableSource<float> BBConstant(float p_value) =>
            new VariableSource_Constant(p_value);

        private BTNode m_rootNode;
        /// <summary>
        /// Holds only the parent nodes that are still open, innermost last. Leaf nodes are never
        /// pushed here.
        /// </summary>
        private List<IBTNodeParent> m_btStack = new List<IBTNodeParent>();

        /// <summary>
        /// Returns null when the stack is empty. That happens before the first node is pushed and
        /// after the root has been closed.
        /// </summary>
        private IBTNodeParent LastItem => m_btStack.Count > 0 ? m_btStack[m_btStack.Count - 1] : null;

        /// <summary>
        /// Closes the innermost open parent. T must match its type, so a mismatched End call, or an
        /// End with nothing open, throws instead of closing the wrong node.
        /// </summary>
        void PopLastItem<T>()
        {
            // LastItem is null on an empty stack, so this check fails and the method throws.
            if (LastItem is T _)
                m_btStack.RemoveAt(m_btStack.Count - 1);
            else
                throw new InvalidOperationException($"Pop type check failed.  Expecting {typeof(T).Name}, got {LastItem?.GetType().Name}");

            // Closing a composite may complete the decorator that wraps it. Every parent whose
            // children are now all filled is closed as well, cascading outward.
            while (LastItem?.AreNodesPopulated ?? false)
                PopLastItem<BTNode>();
        }

        /// <summary>
        /// Attaches the node to the innermost open parent. If the node can itself hold children, it
        /// becomes the new innermost parent.
        /// </summary>
        void PushItem(BTNode p_node)
        {
            // On the very first push nothing is open, so the node is attached to no parent and
            // becomes the root below.
            LastItem?.AddNode(p_node);

            if (p_node is IBTNodeParent newParent)
                m_btStack.Add(newParent);

            // A leaf added under a decorator fills that decorator's only slot, so it is closed
            // right away, along with any parents this fills in turn.
            while (LastItem?.AreNodesPopulated ?? false)
                PopLastItem<BTNode>();

            // Only the first pushed node becomes the root. Any later top-level node is not
            // attached to anything.
            if (m_rootNode == null)
                m_rootNode = p_node;
        }

        // Public API

        public static BTBuilder Start() => new BTBuilder();

        /// <summary>
        /// Every composite must be closed before finishing. An unbalanced Sequence, Selector or
        /// Parallel makes this throw.
        /// </summary>
        public BehaviorTree Finish()
        {
            if (m_btStack.Count > 0)
                throw new InvalidOperationException("Stack has remaining nodes; should be 0");

            // If no node was ever pushed, the tree is built with a null root.
            return new BehaviorTree(m_rootNode);
        }

        /// <summary>
        /// Sets the comment on the innermost open parent, not on the node just added, because
        /// leaves are never kept on the stack. With no parent open, the call does nothing.
        /// </summary>
        public BTBuilder Comment(string text)
        {
            if (LastItem is BTNode node)
                node.Comment = text;

            return this;
        }

        #region Actions

        /// <summary>
        /// Move to the current blackboard destination
        /// </summary>
        /// <param name="p_threshold">Variable that controls the time threshold for each move step.  Rollouts will each run for this amount of time.</param>
        /// <param name="p_blockerSearchNSteps">Controls the amount of time we search for an alternative path around blockers,
        /// as a fraction of horizontalCost in our movement settings.  Set to 0 to disable blocker searching.</param>
        public BTBuilder MoveApproachDestination(IVariableSource<Vector3> p_targetSource, IVariableSource<float> p_threshold, uint p_blockerSearchNSteps = 0)
        {
            PushItem(new BTAction_MoveApproachDestination(p_targetSource, p_threshold, p_blockerSearchNSteps));
            return this;
        }

        public BTBuilder MoveApproachDestinationFlight(IVariableSource<Vector3> p_targetSource, IVariableSource<float> p_threshold)
        {
            PushItem(new BTAction_MoveApproachDestinationFlight(p_targetSource, p_threshold));
            return this;
        }

        /// <summary>
        /// Move towards target
        /// </summary>
        /// <param name="p_threshold">Variable that controls the time threshold for each move step.  Rollouts will each run for this amount of time.</param>
        /// <param name="p_blockerSearchNSteps">Controls the amount of time we search for an alternative path around blockers,
        /// as a fraction of horizontalCost in our movement settings.  Set to 0 to disable blocker searching.</param>
        public BTBuilder MoveApproach(IVariableSource<CombatEntity> p_targetSource, IVariableSource<float> p_threshold, uint p_blockerSearchNSteps = 0)
        {
            PushItem(new BTAction_MoveApproach(p_targetSource, p_threshold, p_blockerSearchNSteps));
            return this;
        }

        /// <summary>
        /// Add a value to the utility counter, which can be used to record things like attempts to attack the current target
        /// </summary>
        public BTBuilder ChangeUtilityCounter(int p_change)
        {
            PushItem(new BTAction_ChangeUtilityCounter(p_change));
            return this;
        }

        /// <summary>
        /// Limits the agent's movement range estimate.
        /// 
        /// When forming plans, we always use the max possible movement range permitted by the unit's loadout.
        /// This action can reduce that range based on other information we have (for example, an enemy running at us with a sword might close the distance
        /// before we had time to move around, reducing the effective movement range
        /// </summary>
        public BTBuilder ClampMovementRanges(float p_min, float p_max)
        {
            PushItem(new Action_ClampMovementRanges(p_min, p_max));
            return this;
        }

        public BTBuilder DashToTarget(IVariableSource<CombatEntity> p_targetSource)
        {
            PushItem(new Action_DashToTarget(p_targetSource));
            return this;
        }

        /// <summary>
        /// Wait in place for the given amount of time
        /// </summary>
        public BTBuilder Idle(float p_time = 1f)
        {
            PushItem(new BTAction_Idle(p_time));
            return this;
        }

        public BTBuilder IdleRandom(float p_timeMin, float p_timeMax)
        {
            PushItem(new BTAction_IdleRandom(p_timeMin, p_timeMax));
            return this;
        }

        public BTBuilder IdleWithinTurn(IVariableSource<float> p_threshold)
        {
            PushItem(new BTAction_IdleWithinTurn(p_threshold));
            return this;
        }

        /// <summary>
        /// Moves away from a target 
        /// </summary>
        /// <param name="p_threshold">Variable that controls the time threshold for each move step.  Rollouts will each run for this amount of time.</param>
        /// <param name="p_searchNSteps">Variable that controls how many rollouts to run in our queue before terminating the search.  Set to 0 to disable rollouts, yo</param>
        public BTBuilder RetreatFromTarget(IVariableSource<CombatEntity> p_targetSource, IVariableSource<float> p_threshold, uint p_searchNSteps = 0)
        {
            PushItem(new BTAction_RetreatFromTarget(p_targetSource, p_threshold, p_searchNSteps));
            return this;
        }

        /// <summary>
        /// Sets the agent's expected movement ranges when using the action that matches p_actionType
        /// </summary>
        public BTBuilder SetMovementRanges(AIActionType p_actionType, RangeType p_min, RangeType p_max)
        {
            PushItem(new Action_SetMovementRanges(p_actionType, p_min, p_max));
            return this;
        }

        /// <summary>
        /// Strafe around the target.
        /// </summary>
        /// <param name="p_threshold">Variable that controls the time threshold for each move step.  Rollouts will each run for this amount of time.</param>
        /// <param name="p_blockerSearchNSteps">Controls the amount of time we search for an alternative path around blockers,
        /// as a fraction of horizontalCost in our movement settings.  Set to 0 to disable blocker searching.</param>
        public BTBuilder MoveStrafe(IVariableSource<CombatEntity> p_targetSource, IVariableSource<float> p_threshold, uint p_blockerSearchNSteps = 0)
        {
            PushItem(new BTAction_MoveStrafe(p_targetSource, p_threshold, p_blockerSearchNSteps));
            return this;
        }

        public BTBuilder TestOut(string p_outInit, string p_outUpdate, string p_outTerminate, int p_numCallsToWait = 1, bool p_result = true)
        {
            PushItem(new BTAction_UnitTestOut(p_outInit, p_outUpdate, p_outTerminate, p_numCallsToWait, p_result));
            return this;
        }

        /// <summary>
        /// Fire the behavior's linked equipment at its target
        /// </summary>
        public BTBuilder UseEquipment(AIActionType p_actionType)
        {
            PushItem(new BTAction_UseEquipment(p_actionType));
            return this;
        }

        public BTBuilder UseEquipment(AIActionType p_actionType, IVariableSource<int> p_targetIDSource)
        {
            PushItem(new BTAction_UseEquipment(p_actionType, p_targetIDSource));
            return this;
        }

        #endregion

        #region Composites 

        public BTBuilder Parallel()
        {
            PushItem(new BTComposite_Parallel());
            return this;
        }

        public BTBuilder Parallel(BTComposite_Parallel.Policy p_policy)
        {
            PushItem(new BTComposite_Parallel(p_policy));
            return this;
        }

        public BTBuilder EndParallel()
        {
            PopLastItem<BTComposite_Parallel>();
            return this;
        }

        public BTBuilder Selector()
        {
            PushItem(new BTComposite_Selector(false));
            return this;
        }

        /// <summary>
        /// Passes true to the selector constructor, which is the only difference from Selector().
        /// </summary>
        public BTBuilder SelectorDynamic()
        {
            PushItem(new BTComposite_Selector(true));
            return this;
        }

        public BTBuilder EndSelector()
        {
            PopLastItem<BTComposite_Selector>();
            return this;
        }

        public BTBuilder Sequence()
        {
            PushItem(new BTComposite_Sequence(false));
            return this;
        }

        /// <summary>
        /// Passes true to the sequence constructor, which is the only difference from Sequence().
        /// </summary>
        public BTBuilder SequenceDynamic()
        {
            PushItem(new BTComposite_Sequence(true));
            return this;
        }

        public BTBuilder EndSequence()
        {
            PopLastItem<BTComposite_Sequence>();
            return this;
        }

        #endregion

        #region Conditions 

        /// <summary>
        /// Test node; always returns opposite value for each update
        /// </summary>
        public BTBuilder Alternate(bool p_result)
        {
            PushItem(new Condition_Alternate(p_result));
            return this;
        }

        public BTBuilder CheckActionAllowsMovement(AIActionType p_actionType, bool p_value)
        {
            PushItem(new BTCondition_CheckActionAllowsMovement(p_actionType, p_value));
            return this;
        }

        public BTBuilder CheckActionAvailable(AIActionType p_actionType, bool p_value)
        {
            PushItem(new BTCondition_CheckActionAvailable(p_actionType, p_value));
            return this;
        }

        /// <summary>
        /// Check the estimated range for the specified action type
        /// </summary>
        public BTBuilder CheckActionEngagementRangeTo(IVariableSource<CombatEntity> p_targetSource, CompareType p_checkType, RangeType p_rangeType, AIActionType p_actionType)
        {
            PushItem(new BTCondition_CheckActionEngagementRange(p_targetSource, p_checkType, p_rangeType, p_actionType));
            return this;
        }

        /// <summary>
        /// Check the action heat.
        /// ThresholdType can be Damage, in which case it will check against the equipment HP.
        /// </summary>
        public BTBuilder CheckActionHeat(AIActionType p_actionType, CompareType p_compareType, BTCondition_CheckActionHeat.ThresholdType p_thresholdType)
        {
            PushItem(new BTCondition_CheckActionHeat(p_actionType, p_compareType, p_thresholdType));
            return this;
        }

        public BTBuilder CheckCanUseWeapon(bool p_value)
        {
            PushItem(new BTCondition_CheckCanUseWeapon(p_value));
            return this;
        }

        public BTBuilder CheckCriticalHealth(CompareType p_compareType, float p_threshold)
        {
            PushItem(new BTCondition_CheckCriticalHealth(p_compareType, p_threshold));
            return this;
        }

        public BTBuilder CheckCurrentActionAllowsMovement(bool p_value)
        {
            PushItem(new BTCondition_CheckCurrentActionAllowsMovement(p_value));
            return this;
        }

        /// <summary>
        /// Check LOS from friendly to target - we want to check how safe it is to shoot the target.
        /// </summary>
        public BTBuilder CheckFriendlyFireLOS(IVariableSource<CombatEntity> p_targetSource, CompareType p_compareType, float p_threshold)
        {
            PushItem(new Condition_CheckFriendlyFireLOS(p_targetSource, p_compareType, p_threshold));
            return this;
        }

        public BTBuilder CheckHealth(CompareType p_compareType, float p_threshold)
        {
            PushItem(new BTCondition_CheckHealth(p_compareType, p_threshold));
            return this;
        }

        public BTBuilder CheckHeat(CompareType p_compareType, float p_threshold)
        {
            PushItem(new BTCondition_CheckHeat(p_compareType, p_threshold));
            return this;
        }

        public BTBuilder CheckIsMoving(bool p_value)
        {
            PushItem(new BTCondition_CheckIsMoving(p_value));
            return this;
        }

        public BTBuilder CheckIsRaining()
        {
            PushItem(new BTCondition_CheckIsRaining());
            return this;
        }

        public BTBuilder CheckIsStrafing(bool p_value)
        {
            PushItem(new BTCondition_CheckIsStrafing(p_value));
            return this;
        }

        public BTBuilder CheckIsUsingEquipment(bool p_value)
        {
            PushItem(new BTCondition_CheckIsUsingEquipment(p_value));
            return this;
        }

        /// <summary>
        /// Check the LOS combat distance to the specified target
        /// </summary>
        public BTBuilder CheckLOSRangeTo(IVariableSource<CombatEntity> p_targetSource, CompareType p_compareType, float p_threshold)
        {
            PushItem(new BTCondition_CheckLOSRangeToTarget(p_targetSource, p_compareType, p_threshold));
            return this;
        }

        public BTBuilder CheckLastActionType(AIActionType p_actionType, bool p_checkValue)
        {
            PushItem(new BTCondition_CheckLastActionType(p_actionType, p_checkValue));
            return this;
        }

        public BTBuilder CheckMaxEngagementRange(IVariableSource<CombatEntity> p_targetSource, CompareType p_checkType, float p_multiplier, float p_addend)
        {
            PushItem(new Condition_CheckMaxEngagementRange(p_targetSource, p_checkType, p_multiplier, p_addend));
            return this;
        }

        public BTBuilder CheckMovementRange(IVariableSource<CombatEntity> p_targetSource, CompareType p_checkType, RangeType p_rangeType)
        {
            PushItem(new BTCondition_CheckMovementRange(p_targetSource, p_checkType, p_rangeType));
            return this;
        }

        public BTBuilder CheckRangeTo(IVariableSource<CombatEntity> p_targetSource, CompareType p_compareType, float p_threshold)
        {
            PushItem(new BTCondition_CheckRangeTo(p_targetSource, p_compareType, p_threshold));
            return this;
        }

        /// <summary>
        /// Check to see if the current utility count is above/below a threshold
        /// </summary>
        public BTBuilder CheckUtilityCounter(CompareType p_checkType, int p_checkThreshold)
        {
            PushItem(new BTCondition_CheckUtilityCounter(p_checkType, p_checkThreshold));
            return this;
        }

        public BTBuilder CheckFixed(bool p_result)
        {
            PushItem(new Condition_Fixed(p_result));
            return this;
        }

        #endregion

        #region Decorators 

        /// <summary>
        /// Overrides the result of its child, to either Success or Failure
        /// Note: if child returns Running, this does not override that (since we don't have an actual result yet)
        /// </summary>
        public BTBuilder Override(bool p_success)
        {
            // The child is passed as null here. The builder attaches the next pushed node as its
            // child.
            PushItem(new BTDecorator_Override(null, p_success));
            return this;
        }

        public BTBuilder RepeatForever()
        {
            PushItem(new BTDecorator_Repeat());
            return this;
        }

        public BTBuilder RepeatTimes(int p_times)
        {
            // Child left null, to be filled by the next pushed node.
            PushItem(new BTDecorator_Repeat(null, p_times));
            return this;
        }

        public BTBuilder RepeatUntil(bool p_success)
        {
            // Child left null, to be filled by the next pushed node.
            PushItem(new BTDecorator_Repeat(null, p_success));
            return this;
        }

        #endregion
    }
}
