/*
 * Offers a fluent builder that assembles a behavior tree from chained calls, plus variable sources
 * that read an agent's blackboards. Each builder method creates one node and hands it to PushItem.
 * PushItem attaches the node to the innermost open parent and opens a new scope when the node is
 * itself a parent. The End methods close scopes with a type check, and parents reporting
 * AreNodesPopulated close on their own. The first node pushed becomes the root, and Finish throws
 * unless every scope is closed. Example:
 * Start().Sequence().Delay(1).MoveToDestination("d").EndSequence().Finish() roots the tree at a
 * sequence holding both actions, provided the sequence does not report itself populated first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.AIOverworld.BT.Nodes {
    /// <summary>
    /// Reads an entity ID from the entity blackboard and resolves it; returns null when the agent
    /// is null, lacks the blackboard, or has no value under the key.
    /// </summary>
    [System.Serializable]
    public class VariableSource_BlackboardEntity : IVariableSource<OverworldEntity> {

        public OverworldEntity GetValue(string key, OverworldEntity entity) {
            if (entity == null || !entity.hasAgentEntityBlackboard) {
                return null;
            }
  
            if (!entity.agentEntityBlackboard.entityData.ContainsKey(key)) {
                return null;
            }

            return IDUtility.GetOverworldEntity(entity.agentEntityBlackboard.entityData[key]);
        }

        public override string ToString() {
            return VariableSourceUtility.GetVariableDebugString("Blackboard Entity Data");
        }
    }
    /// <summary>
    /// Returns 0 when the agent, its data blackboard or the key is missing, so callers cannot tell
    /// a stored 0 from a missing value.
    /// </summary>
    [System.Serializable]
    public class VariableSource_BlackboardFloatData : IVariableSource<float> {

        public float GetValue(string key, OverworldEntity entity) {
            if (entity == null || !entity.hasAgentDataBlackboard) {
                return 0.0f;
            }

            if (!entity.agentDataBlackboard.floatData.ContainsKey(key)) {
                return 0.0f;
            }

            return entity.agentDataBlackboard.floatData[key];
        }

        public override string ToString() {
            return VariableSourceUtility.GetVariableDebugString("Blackboard Float Data");
        }
    }

    /// <summary>
    /// Returns Vector3.zero under the same conditions as the float source.
    /// </summary>
    [System.Serializable]
    public class VariableSource_BlackboardVectorData : IVariableSource<Vector3> {

        public Vector3 GetValue(string key, OverworldEntity entity) {
            if (entity == null || !entity.hasAgentDataBlackboard) {
                return Vector3.zero;
            }

            if (!entity.agentDataBlackboard.vectorData.ContainsKey(key)) {
                return Vector3.zero;
            }

            return entity.agentDataBlackboard.vectorData[key];
        }

        public override string ToString() {
            return VariableSourceUtility.GetVariableDebugString("Blackboard Vector Data");
        }
    }


    public class BTBuilder {
        /// <summary>
        /// Stack of open parent scopes; its last element receives the next pushed node.
        /// </summary>
        private List<IBTNodeParent> m_btStack = new List<IBTNodeParent>();
        /// <summary>
        /// Set only by the first PushItem; nodes pushed later while no scope is open are attached
        /// to nothing.
        /// </summary>
        private BTNode m_rootNode;

        private IBTNodeParent LastItem {
            get {
                return m_btStack.Count > 0 ? m_btStack[m_btStack.Count - 1] : null;
            }
        }

        /// <summary>
        /// Throws when the innermost scope is not a T, e.g. EndSequence while a selector is open.
        /// After removing it, the loop also closes any enclosing parents that now report
        /// AreNodesPopulated, checking each against BTNode.
        /// </summary>
        private void PopLastItem<T>() {
            if (!(LastItem is T)) {
                throw new InvalidOperationException("Pop type check failed.  Expecting " + typeof(T).Name + ", got " + (LastItem?.GetType().Name));
            }
            m_btStack.RemoveAt(m_btStack.Count - 1);
            while (LastItem?.AreNodesPopulated ?? false) {
                PopLastItem<BTNode>();
            }
        }

        private void PushItem(BTNode p_node) {
            // With no open scope nothing receives the node; this is how the root is placed.
            LastItem?.AddNode(p_node);

            // A parent node opens a scope, so the following pushes become its children.
            if (p_node is IBTNodeParent p_parent) {
                m_btStack.Add(p_parent);
            }
            // Closes parents that are now full. For example, a parent that reports populated after
            // one child closes right after that child is pushed, and closing can cascade outward
            // through PopLastItem.
            while (LastItem?.AreNodesPopulated ?? false) {
                PopLastItem<BTNode>();
            }
            if (m_rootNode == null) {
                m_rootNode = p_node;
            }
        }

        public static BTBuilder Start() {
            return new BTBuilder();
        }

        /// <summary>
        /// Unclosed scopes throw here; the tree is built from m_rootNode, which stays null if
        /// nothing was pushed.
        /// </summary>
        public BehaviorTree Finish() {
            if (m_btStack.Count > 0) {
                throw new InvalidOperationException("Stack has remaining nodes; should be 0");
            }
            return new BehaviorTree(m_rootNode);
        }

        /// <summary>
        /// Each access creates a new source instance.
        /// </summary>
        public static IVariableSource<OverworldEntity> BBEntity => new VariableSource_BlackboardEntity();

        public static IVariableSource<float> BBfloatData => new VariableSource_BlackboardFloatData();

        public static IVariableSource<Vector3> BBVectorData => new VariableSource_BlackboardVectorData();

        public BTBuilder CallForHelp(string targetEntity, string fallbackVector) {
            PushItem(new BTAction_CallForHelp(targetEntity, fallbackVector));
            return this;
        }

        public BTBuilder CaptureTargetOnArrival(string destinationEntityKey, string actionKey, float distanceThreshold) {
            PushItem(new BTAction_InstantiateActionOnArrival(destinationEntityKey, actionKey, distanceThreshold));
            return this;
        }

        public BTBuilder CheckAtWar(bool value) {
            PushItem(new BTAction_CheckAtWar(value));
            return this;
        }

        public BTBuilder Delay(float delay) {
            PushItem(new BTAction_Delay(delay));
            return this;
        }

        public BTBuilder DestroyOnArrival(string destinationVectorKey, float distanceThreshold) {
            PushItem(new BTAction_DestroyOnArrival(destinationVectorKey, distanceThreshold));
            return this;
        }

        public BTBuilder FleeEntity(string targetEntity, string fallbackVector, string outputVector) {
            PushItem(new BTAction_FleeEntity(targetEntity, fallbackVector, outputVector));
            return this;
        }

        public BTBuilder InstantiateActionOnArrival(string destinationEntityKey, string actionKey, float distanceThreshold) {
            PushItem(new BTAction_InstantiateActionOnArrival(destinationEntityKey, actionKey, distanceThreshold));
            return this;
        }

        public BTBuilder MessageFSM(string msg) {
            PushItem(new BTAction_MessageFSM(msg));
            return this;
        }

        public BTBuilder MoveToDestination(string destinationKey, bool allowRepath = false) {
            PushItem(new BTAction_MoveToDestination(destinationKey, allowRepath));
            return this;
        }

        public BTBuilder MoveToEntity(string targetEntity, string fallbackVector, string outputVector) {
            PushItem(new BTAction_MoveToEntity(targetEntity, fallbackVector, outputVector));
            return this;
        }

        public BTBuilder NotifyCommander(string notificationKey) {
            PushItem(new BTAction_NotifyCommander(notificationKey));
            return this;
        }

        public BTBuilder SelectDestination(string originKey, string targetPositionKey) {
            PushItem(new BTAction_SelectDestinationAroundPoint(originKey, targetPositionKey));
            return this;
        }

        public BTBuilder WaitForNewTarget(string entityBlackboardKey) {
            PushItem(new BTAction_WaitForNewTarget(entityBlackboardKey));
            return this;
        }

        public BTBuilder DebugArrived() {
            PushItem(new BTAction_DebugArrived());
            return this;
        }

        public BTBuilder MoveTest(Vector3 p_destination) {
            PushItem(new BTAction_MoveTest(p_destination ));
            return this;
        }

        public BTBuilder Parallel() {
            PushItem(new BTComposite_Parallel());
            return this;
        }

        public BTBuilder Parallel(BTComposite_Parallel.Policy p_policy) {
            PushItem(new BTComposite_Parallel(p_policy));
            return this;
        }

        /// <summary>
        /// EndParallel, EndSelector and EndSequence throw InvalidOperationException when the
        /// innermost open scope is of another type.
        /// </summary>
        public BTBuilder EndParallel() {
            PopLastItem<BTComposite_Parallel>();
            return this;
        }

        /// <summary>
        /// Selector and SelectorDynamic differ only in the flag passed to the constructor; the same
        /// holds for Sequence and SequenceDynamic.
        /// </summary>
        public BTBuilder Selector() {
            PushItem(new BTComposite_Selector(false));
            return this;
        }

        public BTBuilder SelectorDynamic() {
            PushItem(new BTComposite_Selector(true));
            return this;
        }

        public BTBuilder EndSelector() {
            PopLastItem<BTComposite_Selector>();
            return this;
        }

        public BTBuilder Sequence() {
            PushItem(new BTComposite_Sequence(false));
            return this;
        }

        public BTBuilder SequenceDynamic() {
            PushItem(new BTComposite_Sequence(true));
            return this;
        }

        public BTBuilder EndSequence() {
            PopLastItem<BTComposite_Sequence>();
            return this;
        }

        public BTBuilder ForceResult(bool p_success) {
            PushItem(new BTDecorator_ForceResult(p_success));
            return this;
        }

        public BTBuilder RepeatForever() {
            PushItem(new BTDecorator_Repeat());
            return this;
        }

        public BTBuilder RepeatTimes(int p_times) {
            PushItem(new BTDecorator_Repeat(null, p_times));
            return this;
        }

        public BTBuilder RepeatUntil(bool p_success) {
            PushItem(new BTDecorator_Repeat(null, p_success));
            return this;
        }
    }
}
