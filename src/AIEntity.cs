/*
 * Gives an AI entity typed access to every component it can carry. Each component sits at a fixed
 * index taken from AIComponentsLookup, and the storage is the base Entitas entity. Data components
 * get a getter, a has-check, and Add, Replace and Remove methods; each of these fills a pooled or
 * new instance from its arguments and hands it to the base class. Flag components get a single
 * bool property whose setter adds or removes the component. The listener component also has
 * per-item helpers that edit its list and then store it again. In Entitas, Add needs the component
 * absent, Remove needs it present, and Replace works either way.
 */
using System.Collections.Generic;
using PhantomBrigade.AI.BT;
using PhantomBrigade.AI.Components;
using PhantomBrigade.AI.Systems;
using Priority_Queue;
using UnityEngine;
using Entitas;

/// <summary>
/// The class adds no instance fields. Every per-entity value lives in the base entity's component
/// slots, and the only fields here are static fallback instances used by the flag properties. Each
/// member reaches its component through an index from AIComponentsLookup, so the same index must be
/// used for get, has, add, replace and remove of one component kind.
/// </summary>
public sealed class AIEntity : Entitas.Entity, IAssetEntity, IContextLinkCombatEntity, IContextLinkPersistentEntity, IDestroyedEntity, IHiddenEntity, IIdEntity {

    /// <summary>
    /// The getter casts whatever object sits at the listener index. In Entitas, GetComponent throws
    /// when the slot is empty, so check hasAIAnyAssetListener first. The per-item remove helper
    /// below reads this getter without such a check.
    /// </summary>
    public AIAnyAssetListenerComponent aIAnyAssetListener { get { return (AIAnyAssetListenerComponent)GetComponent(AIComponentsLookup.AIAnyAssetListener); } }
    /// <summary>
    /// This is only a slot test by index and does not look at the list. A component holding an
    /// empty list still reports true, which happens when the per-item remove runs with
    /// removeComponentWhenEmpty set to false.
    /// </summary>
    public bool hasAIAnyAssetListener { get { return HasComponent(AIComponentsLookup.AIAnyAssetListener); } }

    /// <summary>
    /// CreateComponent hands back either an instance popped from this index's pool or a new one.
    /// Only value is assigned here, so any stale value in a pooled instance is overwritten. The
    /// list is stored by reference, not copied. The per-item helpers below call list.Add and
    /// list.Remove on it, so they expect a non-null list.
    /// </summary>
    public void AddAIAnyAssetListener(List<IAIAnyAssetListener> newValue) {
        var index = AIComponentsLookup.AIAnyAssetListener;
        var component = (AIAnyAssetListenerComponent)CreateComponent(index, typeof(AIAnyAssetListenerComponent));
        component.value = newValue;
        // In Entitas, AddComponent throws if the slot is already filled. Use the Replace method
        // when the component may already be present.
        AddComponent(index, component);
    }

    /// <summary>
    /// Replace always builds a second instance rather than editing the one in the slot. In Entitas
    /// the previous instance goes back to the pool and a replaced event is raised, so do not keep
    /// references to an instance read through the getter across a Replace.
    /// </summary>
    public void ReplaceAIAnyAssetListener(List<IAIAnyAssetListener> newValue) {
        var index = AIComponentsLookup.AIAnyAssetListener;
        var component = (AIAnyAssetListenerComponent)CreateComponent(index, typeof(AIAnyAssetListenerComponent));
        component.value = newValue;
        // ReplaceComponent fills an empty slot as well as an occupied one. This is why the
        // per-item add below can call it when the list component did not exist before.
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// In Entitas, removing an absent component throws. The removed instance returns to the pool
    /// with its value field still pointing at the list until that instance is reused.
    /// </summary>
    public void RemoveAIAnyAssetListener() {
        RemoveComponent(AIComponentsLookup.AIAnyAssetListener);
    }

    /// <summary>
    /// Adds one listener and stores the result through Replace, so observers of the component see
    /// the change. With no component, a new list is made: [] becomes [a]. With an existing [a], the
    /// same list object grows to [a, b].
    /// </summary>
    public void AddAIAnyAssetListener(IAIAnyAssetListener value) {
        // The existing list is reused, not copied, so listeners registered earlier keep their
        // order. The component instance stored by the Replace call is still new, so the replaced
        // event fires as usual.
        var list = hasAIAnyAssetListener ? aIAnyAssetListener.value : new List<IAIAnyAssetListener>();
        // List.Add does not check for duplicates. Adding the same listener twice leaves two
        // entries, and the per-item remove then takes out only one of them per call.
        list.Add(value);
        ReplaceAIAnyAssetListener(list);
    }

    /// <summary>
    /// Removes one listener. The getter on the next line requires the component to exist, so
    /// calling this on an entity without listeners throws before anything changes.
    /// </summary>
    public void RemoveAIAnyAssetListener(IAIAnyAssetListener value, bool removeComponentWhenEmpty = true) {
        var list = aIAnyAssetListener.value;
        // List.Remove drops only the first matching entry. When the listener is not in the list,
        // it returns false and leaves the list as it was, and the code still goes on to the count
        // check.
        list.Remove(value);
        // Example: with [a], removing a leaves Count 0, so with the default flag the whole
        // component is removed and hasAIAnyAssetListener turns false. With [a, b], Count is 1 and
        // the list is stored again through Replace.
        if (removeComponentWhenEmpty && list.Count == 0) {
            RemoveAIAnyAssetListener();
        } else {
            // This branch also runs when removeComponentWhenEmpty is false and the list is empty,
            // which keeps a component with no listeners. It also runs when nothing was removed, so
            // a replaced event is raised even for an unchanged list.
            ReplaceAIAnyAssetListener(list);
        }
    }

    /// <summary>
    /// Holds a single phase value. Only one request can sit on an entity at a time, because the
    /// slot holds one component.
    /// </summary>
    public PhantomBrigade.AI.Components.AIPlanningRequest aIPlanningRequest { get { return (PhantomBrigade.AI.Components.AIPlanningRequest)GetComponent(AIComponentsLookup.AIPlanningRequest); } }
    public bool hasAIPlanningRequest { get { return HasComponent(AIComponentsLookup.AIPlanningRequest); } }

    /// <summary>
    /// Fails in Entitas if a request is already present. To switch the phase of a pending request,
    /// use ReplaceAIPlanningRequest.
    /// </summary>
    public void AddAIPlanningRequest(PhantomBrigade.AI.Components.AIPhase newPhase) {
        var index = AIComponentsLookup.AIPlanningRequest;
        var component = (PhantomBrigade.AI.Components.AIPlanningRequest)CreateComponent(index, typeof(PhantomBrigade.AI.Components.AIPlanningRequest));
        component.phase = newPhase;
        AddComponent(index, component);
    }

    /// <summary>
    /// Stores a pooled or new instance with the given phase and returns the old one to the pool.
    /// Listeners for this index see a replacement rather than an add when a request already
    /// existed.
    /// </summary>
    public void ReplaceAIPlanningRequest(PhantomBrigade.AI.Components.AIPhase newPhase) {
        var index = AIComponentsLookup.AIPlanningRequest;
        var component = (PhantomBrigade.AI.Components.AIPlanningRequest)CreateComponent(index, typeof(PhantomBrigade.AI.Components.AIPlanningRequest));
        component.phase = newPhase;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Removing clears the pending phase together with the component. Callers that want the phase
    /// afterwards must read aIPlanningRequest.phase before this call.
    /// </summary>
    public void RemoveAIPlanningRequest() {
        RemoveComponent(AIComponentsLookup.AIPlanningRequest);
    }

    /// <summary>
    /// The component carries two linked values: a priority queue of planning nodes and the node
    /// currently being worked on. Both are read through this one getter.
    /// </summary>
    public PhantomBrigade.AI.Components.AIProcessingQueue aIProcessingQueue { get { return (PhantomBrigade.AI.Components.AIProcessingQueue)GetComponent(AIComponentsLookup.AIProcessingQueue); } }
    public bool hasAIProcessingQueue { get { return HasComponent(AIComponentsLookup.AIProcessingQueue); } }

    /// <summary>
    /// The FastPriorityQueue from the Priority_Queue library is stored by reference. Enqueue and
    /// dequeue calls made later on that queue change the component's contents without any replace
    /// event.
    /// </summary>
    public void AddAIProcessingQueue(FastPriorityQueue<PhantomBrigade.AI.Systems.CombatAIBehaviorInvokeSystem.PlanningNode> newProcessingQueue, PhantomBrigade.AI.Systems.CombatAIBehaviorInvokeSystem.PlanningNode newInProgressNode) {
        var index = AIComponentsLookup.AIProcessingQueue;
        var component = (PhantomBrigade.AI.Components.AIProcessingQueue)CreateComponent(index, typeof(PhantomBrigade.AI.Components.AIProcessingQueue));
        component.processingQueue = newProcessingQueue;
        component.inProgressNode = newInProgressNode;
        AddComponent(index, component);
    }

    /// <summary>
    /// Both fields are overwritten on every call. To change only the in-progress node, pass the
    /// current queue back, for example ReplaceAIProcessingQueue(aIProcessingQueue.processingQueue,
    /// next). The argument is read before the old instance is released to the pool.
    /// </summary>
    public void ReplaceAIProcessingQueue(FastPriorityQueue<PhantomBrigade.AI.Systems.CombatAIBehaviorInvokeSystem.PlanningNode> newProcessingQueue, PhantomBrigade.AI.Systems.CombatAIBehaviorInvokeSystem.PlanningNode newInProgressNode) {
        var index = AIComponentsLookup.AIProcessingQueue;
        var component = (PhantomBrigade.AI.Components.AIProcessingQueue)CreateComponent(index, typeof(PhantomBrigade.AI.Components.AIProcessingQueue));
        component.processingQueue = newProcessingQueue;
        component.inProgressNode = newInProgressNode;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Drops the queue and the in-progress node together. Both stay reachable from the pooled
    /// instance until it is popped and refilled by a later Add or Replace at this index.
    /// </summary>
    public void RemoveAIProcessingQueue() {
        RemoveComponent(AIComponentsLookup.AIProcessingQueue);
    }

    /// <summary>
    /// Holds one dictionary from action type to string. Each action type can map to only one
    /// string, because dictionary keys are unique.
    /// </summary>
    public PhantomBrigade.AI.Components.ActionTable actionTable { get { return (PhantomBrigade.AI.Components.ActionTable)GetComponent(AIComponentsLookup.ActionTable); } }
    public bool hasActionTable { get { return HasComponent(AIComponentsLookup.ActionTable); } }

    /// <summary>
    /// The dictionary is stored by reference. Entries added to it afterwards appear in the
    /// component with no replace event; call ReplaceActionTable when observers must hear about a
    /// change.
    /// </summary>
    public void AddActionTable(Dictionary<PhantomBrigade.AI.Components.AIActionType, string> newTable) {
        var index = AIComponentsLookup.ActionTable;
        var component = (PhantomBrigade.AI.Components.ActionTable)CreateComponent(index, typeof(PhantomBrigade.AI.Components.ActionTable));
        component.table = newTable;
        AddComponent(index, component);
    }

    public void ReplaceActionTable(Dictionary<PhantomBrigade.AI.Components.AIActionType, string> newTable) {
        var index = AIComponentsLookup.ActionTable;
        var component = (PhantomBrigade.AI.Components.ActionTable)CreateComponent(index, typeof(PhantomBrigade.AI.Components.ActionTable));
        component.table = newTable;
        ReplaceComponent(index, component);
    }

    public void RemoveActionTable() {
        RemoveComponent(AIComponentsLookup.ActionTable);
    }

    /// <summary>
    /// This instance is shared by every entity and is used only when this index's pool is empty.
    /// Adding the flag therefore never allocates.
    /// </summary>
    static readonly PhantomBrigade.AI.Components.ActiveAgent activeAgentComponent = new PhantomBrigade.AI.Components.ActiveAgent();

    /// <summary>
    /// The getter is only a slot test. The setter acts on a change alone, so setting true twice
    /// adds once, and setting false on an entity without the flag does nothing and does not throw.
    /// </summary>
    public bool isActiveAgent {
        get { return HasComponent(AIComponentsLookup.ActiveAgent); }
        set {
            if (value != isActiveAgent) {
                var index = AIComponentsLookup.ActiveAgent;
                if (value) {
                    // The pool for this index holds instances released by earlier removals on
                    // entities of this context. Popping one reuses it instead of handing out the
                    // shared static instance.
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                            ? componentPool.Pop()
                            : activeAgentComponent;

                    // The earlier value check ensures the slot is empty here, so the Entitas rule
                    // that Add throws on an occupied slot is never hit through this setter.
                    AddComponent(index, component);
                } else {
                    // In Entitas the removed instance is pushed into the pool, and this can
                    // include the shared static instance. A later set to true may pop that same
                    // object again.
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Holds a single int target id. Nothing here checks that the id refers to an existing entity.
    /// </summary>
    public PhantomBrigade.AI.Components.AgentBehaviorBlackboard agentBehaviorBlackboard { get { return (PhantomBrigade.AI.Components.AgentBehaviorBlackboard)GetComponent(AIComponentsLookup.AgentBehaviorBlackboard); } }
    public bool hasAgentBehaviorBlackboard { get { return HasComponent(AIComponentsLookup.AgentBehaviorBlackboard); } }

    /// <summary>
    /// Zero or negative ids are stored as given. Any meaning for such values comes from the code
    /// that reads targetId.
    /// </summary>
    public void AddAgentBehaviorBlackboard(int newTargetId) {
        var index = AIComponentsLookup.AgentBehaviorBlackboard;
        var component = (PhantomBrigade.AI.Components.AgentBehaviorBlackboard)CreateComponent(index, typeof(PhantomBrigade.AI.Components.AgentBehaviorBlackboard));
        component.targetId = newTargetId;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replace is the way to retarget. For example, ReplaceAgentBehaviorBlackboard(7) stores a new
    /// instance with targetId 7 and returns the previous one to the pool.
    /// </summary>
    public void ReplaceAgentBehaviorBlackboard(int newTargetId) {
        var index = AIComponentsLookup.AgentBehaviorBlackboard;
        var component = (PhantomBrigade.AI.Components.AgentBehaviorBlackboard)CreateComponent(index, typeof(PhantomBrigade.AI.Components.AgentBehaviorBlackboard));
        component.targetId = newTargetId;
        ReplaceComponent(index, component);
    }

    public void RemoveAgentBehaviorBlackboard() {
        RemoveComponent(AIComponentsLookup.AgentBehaviorBlackboard);
    }

    /// <summary>
    /// The destination is kept in the v field of the component.
    /// </summary>
    public PhantomBrigade.AI.Components.AgentBehaviorDestination agentBehaviorDestination { get { return (PhantomBrigade.AI.Components.AgentBehaviorDestination)GetComponent(AIComponentsLookup.AgentBehaviorDestination); } }
    public bool hasAgentBehaviorDestination { get { return HasComponent(AIComponentsLookup.AgentBehaviorDestination); } }

    /// <summary>
    /// Vector3 is a struct, so the value is copied into the component. Later changes to the
    /// caller's variable do not affect it.
    /// </summary>
    public void AddAgentBehaviorDestination(Vector3 newV) {
        var index = AIComponentsLookup.AgentBehaviorDestination;
        var component = (PhantomBrigade.AI.Components.AgentBehaviorDestination)CreateComponent(index, typeof(PhantomBrigade.AI.Components.AgentBehaviorDestination));
        component.v = newV;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replace with a new Vector3 is the only way through this class to move the destination.
    /// Editing the vector read from the getter changes a copy, not the stored field.
    /// </summary>
    public void ReplaceAgentBehaviorDestination(Vector3 newV) {
        var index = AIComponentsLookup.AgentBehaviorDestination;
        var component = (PhantomBrigade.AI.Components.AgentBehaviorDestination)CreateComponent(index, typeof(PhantomBrigade.AI.Components.AgentBehaviorDestination));
        component.v = newV;
        ReplaceComponent(index, component);
    }

    public void RemoveAgentBehaviorDestination() {
        RemoveComponent(AIComponentsLookup.AgentBehaviorDestination);
    }

    /// <summary>
    /// The tree is kept in the t field of the component.
    /// </summary>
    public PhantomBrigade.AI.Components.AgentBehaviorTree agentBehaviorTree { get { return (PhantomBrigade.AI.Components.AgentBehaviorTree)GetComponent(AIComponentsLookup.AgentBehaviorTree); } }
    public bool hasAgentBehaviorTree { get { return HasComponent(AIComponentsLookup.AgentBehaviorTree); } }

    /// <summary>
    /// The BehaviorTree is stored by reference, so several entities given the same object share it.
    /// Any state inside the tree is then shared as well.
    /// </summary>
    public void AddAgentBehaviorTree(BehaviorTree newT) {
        var index = AIComponentsLookup.AgentBehaviorTree;
        var component = (PhantomBrigade.AI.Components.AgentBehaviorTree)CreateComponent(index, typeof(PhantomBrigade.AI.Components.AgentBehaviorTree));
        component.t = newT;
        AddComponent(index, component);
    }

    /// <summary>
    /// Swapping trees releases the old component to the pool. The old tree object stays alive as
    /// long as something else still references it.
    /// </summary>
    public void ReplaceAgentBehaviorTree(BehaviorTree newT) {
        var index = AIComponentsLookup.AgentBehaviorTree;
        var component = (PhantomBrigade.AI.Components.AgentBehaviorTree)CreateComponent(index, typeof(PhantomBrigade.AI.Components.AgentBehaviorTree));
        component.t = newT;
        ReplaceComponent(index, component);
    }

    public void RemoveAgentBehaviorTree() {
        RemoveComponent(AIComponentsLookup.AgentBehaviorTree);
    }

    /// <summary>
    /// Holds one float offset per entity in its value field.
    /// </summary>
    public PhantomBrigade.AI.Components.AgentBlackboardIndividualTimeOffset agentBlackboardIndividualTimeOffset { get { return (PhantomBrigade.AI.Components.AgentBlackboardIndividualTimeOffset)GetComponent(AIComponentsLookup.AgentBlackboardIndividualTimeOffset); } }
    public bool hasAgentBlackboardIndividualTimeOffset { get { return HasComponent(AIComponentsLookup.AgentBlackboardIndividualTimeOffset); } }

    /// <summary>
    /// No range check is made, so negative or zero offsets are stored as given.
    /// </summary>
    public void AddAgentBlackboardIndividualTimeOffset(float newValue) {
        var index = AIComponentsLookup.AgentBlackboardIndividualTimeOffset;
        var component = (PhantomBrigade.AI.Components.AgentBlackboardIndividualTimeOffset)CreateComponent(index, typeof(PhantomBrigade.AI.Components.AgentBlackboardIndividualTimeOffset));
        component.value = newValue;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replace always builds another instance. Repeated updates within one frame each push the
    /// previous instance to the pool and raise a replaced event.
    /// </summary>
    public void ReplaceAgentBlackboardIndividualTimeOffset(float newValue) {
        var index = AIComponentsLookup.AgentBlackboardIndividualTimeOffset;
        var component = (PhantomBrigade.AI.Components.AgentBlackboardIndividualTimeOffset)CreateComponent(index, typeof(PhantomBrigade.AI.Components.AgentBlackboardIndividualTimeOffset));
        component.value = newValue;
        ReplaceComponent(index, component);
    }

    public void RemoveAgentBlackboardIndividualTimeOffset() {
        RemoveComponent(AIComponentsLookup.AgentBlackboardIndividualTimeOffset);
    }

    /// <summary>
    /// Holds one int counter in its value field.
    /// </summary>
    public PhantomBrigade.AI.Components.AgentBlackboardUtilityCounter agentBlackboardUtilityCounter { get { return (PhantomBrigade.AI.Components.AgentBlackboardUtilityCounter)GetComponent(AIComponentsLookup.AgentBlackboardUtilityCounter); } }
    public bool hasAgentBlackboardUtilityCounter { get { return HasComponent(AIComponentsLookup.AgentBlackboardUtilityCounter); } }

    /// <summary>
    /// The initial count is whatever the caller passes. Zero is not assumed.
    /// </summary>
    public void AddAgentBlackboardUtilityCounter(int newValue) {
        var index = AIComponentsLookup.AgentBlackboardUtilityCounter;
        var component = (PhantomBrigade.AI.Components.AgentBlackboardUtilityCounter)CreateComponent(index, typeof(PhantomBrigade.AI.Components.AgentBlackboardUtilityCounter));
        component.value = newValue;
        AddComponent(index, component);
    }

    /// <summary>
    /// To increment, read and replace:
    /// ReplaceAgentBlackboardUtilityCounter(agentBlackboardUtilityCounter.value + 1) turns 4 into
    /// 5. In C#'s default unchecked context, int.MaxValue + 1 wraps to int.MinValue.
    /// </summary>
    public void ReplaceAgentBlackboardUtilityCounter(int newValue) {
        var index = AIComponentsLookup.AgentBlackboardUtilityCounter;
        var component = (PhantomBrigade.AI.Components.AgentBlackboardUtilityCounter)CreateComponent(index, typeof(PhantomBrigade.AI.Components.AgentBlackboardUtilityCounter));
        component.value = newValue;
        ReplaceComponent(index, component);
    }

    public void RemoveAgentBlackboardUtilityCounter() {
        RemoveComponent(AIComponentsLookup.AgentBlackboardUtilityCounter);
    }

    /// <summary>
    /// Shared fallback instance for the Agent flag, used when its pool is empty.
    /// </summary>
    static readonly PhantomBrigade.AI.Components.Agent agentComponent = new PhantomBrigade.AI.Components.Agent();

    /// <summary>
    /// This flag property follows the same change-only rule as the other flags. Setting Agent =
    /// true on an entity that already has it leaves the entity untouched.
    /// </summary>
    public bool Agent {
        get { return HasComponent(AIComponentsLookup.Agent); }
        set {
            if (value != Agent) {
                var index = AIComponentsLookup.Agent;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                            ? componentPool.Pop()
                            : agentComponent;

                    // The slot is known to be empty at this point, because the setter returns
                    // early when the value matches the current state.
                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// The string is kept in the s field of the component.
    /// </summary>
    public PhantomBrigade.Components.AssetComponent asset { get { return (PhantomBrigade.Components.AssetComponent)GetComponent(AIComponentsLookup.Asset); } }
    public bool hasAsset { get { return HasComponent(AIComponentsLookup.Asset); } }

    /// <summary>
    /// Nothing checks newS, so null and empty strings are stored exactly as passed.
    /// </summary>
    public void AddAsset(string newS) {
        var index = AIComponentsLookup.Asset;
        var component = (PhantomBrigade.Components.AssetComponent)CreateComponent(index, typeof(PhantomBrigade.Components.AssetComponent));
        component.s = newS;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replacing the asset string raises a replaced event for this index, even when the new string
    /// equals the old one.
    /// </summary>
    public void ReplaceAsset(string newS) {
        var index = AIComponentsLookup.Asset;
        var component = (PhantomBrigade.Components.AssetComponent)CreateComponent(index, typeof(PhantomBrigade.Components.AssetComponent));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    public void RemoveAsset() {
        RemoveComponent(AIComponentsLookup.Asset);
    }

    /// <summary>
    /// Two floats, a minimum and a maximum movement range, are stored together.
    /// </summary>
    public PhantomBrigade.AI.Components.BehaviorTempData behaviorTempData { get { return (PhantomBrigade.AI.Components.BehaviorTempData)GetComponent(AIComponentsLookup.BehaviorTempData); } }
    public bool hasBehaviorTempData { get { return HasComponent(AIComponentsLookup.BehaviorTempData); } }

    /// <summary>
    /// No ordering is enforced. Passing (10, 5) stores minMovementRange 10 and maxMovementRange 5
    /// unchanged, so any min &lt;= max rule is up to the callers.
    /// </summary>
    public void AddBehaviorTempData(float newMinMovementRange, float newMaxMovementRange) {
        var index = AIComponentsLookup.BehaviorTempData;
        var component = (PhantomBrigade.AI.Components.BehaviorTempData)CreateComponent(index, typeof(PhantomBrigade.AI.Components.BehaviorTempData));
        component.minMovementRange = newMinMovementRange;
        component.maxMovementRange = newMaxMovementRange;
        AddComponent(index, component);
    }

    /// <summary>
    /// Both ranges are overwritten together. To change one, pass the other back from
    /// behaviorTempData.
    /// </summary>
    public void ReplaceBehaviorTempData(float newMinMovementRange, float newMaxMovementRange) {
        var index = AIComponentsLookup.BehaviorTempData;
        var component = (PhantomBrigade.AI.Components.BehaviorTempData)CreateComponent(index, typeof(PhantomBrigade.AI.Components.BehaviorTempData));
        component.minMovementRange = newMinMovementRange;
        component.maxMovementRange = newMaxMovementRange;
        ReplaceComponent(index, component);
    }

    public void RemoveBehaviorTempData() {
        RemoveComponent(AIComponentsLookup.BehaviorTempData);
    }

    /// <summary>
    /// Holds one int id for the combat link.
    /// </summary>
    public PhantomBrigade.Components.ContextLinkCombat contextLinkCombat { get { return (PhantomBrigade.Components.ContextLinkCombat)GetComponent(AIComponentsLookup.ContextLinkCombat); } }
    public bool hasContextLinkCombat { get { return HasComponent(AIComponentsLookup.ContextLinkCombat); } }

    /// <summary>
    /// The id is stored as given, and this class does not look up or verify the linked entity.
    /// </summary>
    public void AddContextLinkCombat(int newId) {
        var index = AIComponentsLookup.ContextLinkCombat;
        var component = (PhantomBrigade.Components.ContextLinkCombat)CreateComponent(index, typeof(PhantomBrigade.Components.ContextLinkCombat));
        component.id = newId;
        AddComponent(index, component);
    }

    /// <summary>
    /// Relinking through Replace releases the previous instance to the pool and raises a replaced
    /// event.
    /// </summary>
    public void ReplaceContextLinkCombat(int newId) {
        var index = AIComponentsLookup.ContextLinkCombat;
        var component = (PhantomBrigade.Components.ContextLinkCombat)CreateComponent(index, typeof(PhantomBrigade.Components.ContextLinkCombat));
        component.id = newId;
        ReplaceComponent(index, component);
    }

    public void RemoveContextLinkCombat() {
        RemoveComponent(AIComponentsLookup.ContextLinkCombat);
    }

    /// <summary>
    /// Holds one int id for the persistent link, separate from the combat link above. An entity can
    /// carry both at once because they use different indices.
    /// </summary>
    public PhantomBrigade.Components.ContextLinkPersistent contextLinkPersistent { get { return (PhantomBrigade.Components.ContextLinkPersistent)GetComponent(AIComponentsLookup.ContextLinkPersistent); } }
    public bool hasContextLinkPersistent { get { return HasComponent(AIComponentsLookup.ContextLinkPersistent); } }

    /// <summary>
    /// Stores the id unchanged. In Entitas this throws if the entity already has a persistent link.
    /// </summary>
    public void AddContextLinkPersistent(int newId) {
        var index = AIComponentsLookup.ContextLinkPersistent;
        var component = (PhantomBrigade.Components.ContextLinkPersistent)CreateComponent(index, typeof(PhantomBrigade.Components.ContextLinkPersistent));
        component.id = newId;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replace points the link at a new id without first having to remove the old component.
    /// </summary>
    public void ReplaceContextLinkPersistent(int newId) {
        var index = AIComponentsLookup.ContextLinkPersistent;
        var component = (PhantomBrigade.Components.ContextLinkPersistent)CreateComponent(index, typeof(PhantomBrigade.Components.ContextLinkPersistent));
        component.id = newId;
        ReplaceComponent(index, component);
    }

    public void RemoveContextLinkPersistent() {
        RemoveComponent(AIComponentsLookup.ContextLinkPersistent);
    }

    /// <summary>
    /// Shared fallback instance for the Destroyed flag.
    /// </summary>
    static readonly PhantomBrigade.Components.DestroyedComponent destroyedComponent = new PhantomBrigade.Components.DestroyedComponent();

    /// <summary>
    /// Setting this only adds or removes the Destroyed component. It does not call the base
    /// entity's Destroy, so the entity stays live and usable until other code acts on the flag.
    /// </summary>
    public bool isDestroyed {
        get { return HasComponent(AIComponentsLookup.Destroyed); }
        set {
            if (value != isDestroyed) {
                var index = AIComponentsLookup.Destroyed;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                            ? componentPool.Pop()
                            : destroyedComponent;

                    // Add is reached only after the getter reported false, so the slot is empty
                    // here.
                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Two floats are stored together, a radius and a height.
    /// </summary>
    public PhantomBrigade.AI.Components.EstimatedCollisionVolume estimatedCollisionVolume { get { return (PhantomBrigade.AI.Components.EstimatedCollisionVolume)GetComponent(AIComponentsLookup.EstimatedCollisionVolume); } }
    public bool hasEstimatedCollisionVolume { get { return HasComponent(AIComponentsLookup.EstimatedCollisionVolume); } }

    /// <summary>
    /// No range checks are made, so zero or negative sizes are stored as passed.
    /// </summary>
    public void AddEstimatedCollisionVolume(float newRadius, float newHeight) {
        var index = AIComponentsLookup.EstimatedCollisionVolume;
        var component = (PhantomBrigade.AI.Components.EstimatedCollisionVolume)CreateComponent(index, typeof(PhantomBrigade.AI.Components.EstimatedCollisionVolume));
        component.radius = newRadius;
        component.height = newHeight;
        AddComponent(index, component);
    }

    /// <summary>
    /// Both fields are replaced together. Pass the current radius when only the height changes.
    /// </summary>
    public void ReplaceEstimatedCollisionVolume(float newRadius, float newHeight) {
        var index = AIComponentsLookup.EstimatedCollisionVolume;
        var component = (PhantomBrigade.AI.Components.EstimatedCollisionVolume)CreateComponent(index, typeof(PhantomBrigade.AI.Components.EstimatedCollisionVolume));
        component.radius = newRadius;
        component.height = newHeight;
        ReplaceComponent(index, component);
    }

    public void RemoveEstimatedCollisionVolume() {
        RemoveComponent(AIComponentsLookup.EstimatedCollisionVolume);
    }

    /// <summary>
    /// Holds a min and max pair for the dash range.
    /// </summary>
    public PhantomBrigade.AI.Components.EstimatedDashRange estimatedDashRange { get { return (PhantomBrigade.AI.Components.EstimatedDashRange)GetComponent(AIComponentsLookup.EstimatedDashRange); } }
    public bool hasEstimatedDashRange { get { return HasComponent(AIComponentsLookup.EstimatedDashRange); } }

    /// <summary>
    /// Values are stored without ordering checks. For example, (0, 12) gives min 0 and max 12, and
    /// (12, 0) is kept exactly as given.
    /// </summary>
    public void AddEstimatedDashRange(float newMin, float newMax) {
        var index = AIComponentsLookup.EstimatedDashRange;
        var component = (PhantomBrigade.AI.Components.EstimatedDashRange)CreateComponent(index, typeof(PhantomBrigade.AI.Components.EstimatedDashRange));
        component.min = newMin;
        component.max = newMax;
        AddComponent(index, component);
    }

    /// <summary>
    /// Both bounds are always written. There is no overload that updates only one of them.
    /// </summary>
    public void ReplaceEstimatedDashRange(float newMin, float newMax) {
        var index = AIComponentsLookup.EstimatedDashRange;
        var component = (PhantomBrigade.AI.Components.EstimatedDashRange)CreateComponent(index, typeof(PhantomBrigade.AI.Components.EstimatedDashRange));
        component.min = newMin;
        component.max = newMax;
        ReplaceComponent(index, component);
    }

    public void RemoveEstimatedDashRange() {
        RemoveComponent(AIComponentsLookup.EstimatedDashRange);
    }

    /// <summary>
    /// Holds a single speed float.
    /// </summary>
    public PhantomBrigade.AI.Components.EstimatedMovementSpeed estimatedMovementSpeed { get { return (PhantomBrigade.AI.Components.EstimatedMovementSpeed)GetComponent(AIComponentsLookup.EstimatedMovementSpeed); } }
    public bool hasEstimatedMovementSpeed { get { return HasComponent(AIComponentsLookup.EstimatedMovementSpeed); } }

    /// <summary>
    /// Any float is accepted, including zero, negatives and NaN.
    /// </summary>
    public void AddEstimatedMovementSpeed(float newSpeed) {
        var index = AIComponentsLookup.EstimatedMovementSpeed;
        var component = (PhantomBrigade.AI.Components.EstimatedMovementSpeed)CreateComponent(index, typeof(PhantomBrigade.AI.Components.EstimatedMovementSpeed));
        component.speed = newSpeed;
        AddComponent(index, component);
    }

    public void ReplaceEstimatedMovementSpeed(float newSpeed) {
        var index = AIComponentsLookup.EstimatedMovementSpeed;
        var component = (PhantomBrigade.AI.Components.EstimatedMovementSpeed)CreateComponent(index, typeof(PhantomBrigade.AI.Components.EstimatedMovementSpeed));
        component.speed = newSpeed;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// After removal, hasEstimatedMovementSpeed is false and reading the getter throws in Entitas.
    /// </summary>
    public void RemoveEstimatedMovementSpeed() {
        RemoveComponent(AIComponentsLookup.EstimatedMovementSpeed);
    }

    /// <summary>
    /// Holds a min and max pair for the primary range, stored at a different index from the
    /// secondary range below.
    /// </summary>
    public PhantomBrigade.AI.Components.EstimatedPrimaryRange estimatedPrimaryRange { get { return (PhantomBrigade.AI.Components.EstimatedPrimaryRange)GetComponent(AIComponentsLookup.EstimatedPrimaryRange); } }
    public bool hasEstimatedPrimaryRange { get { return HasComponent(AIComponentsLookup.EstimatedPrimaryRange); } }

    /// <summary>
    /// Bounds are stored in the order passed, and nothing checks that min does not exceed max.
    /// </summary>
    public void AddEstimatedPrimaryRange(float newMin, float newMax) {
        var index = AIComponentsLookup.EstimatedPrimaryRange;
        var component = (PhantomBrigade.AI.Components.EstimatedPrimaryRange)CreateComponent(index, typeof(PhantomBrigade.AI.Components.EstimatedPrimaryRange));
        component.min = newMin;
        component.max = newMax;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replace writes both bounds into a pooled or new instance and releases the old one.
    /// </summary>
    public void ReplaceEstimatedPrimaryRange(float newMin, float newMax) {
        var index = AIComponentsLookup.EstimatedPrimaryRange;
        var component = (PhantomBrigade.AI.Components.EstimatedPrimaryRange)CreateComponent(index, typeof(PhantomBrigade.AI.Components.EstimatedPrimaryRange));
        component.min = newMin;
        component.max = newMax;
        ReplaceComponent(index, component);
    }

    public void RemoveEstimatedPrimaryRange() {
        RemoveComponent(AIComponentsLookup.EstimatedPrimaryRange);
    }

    /// <summary>
    /// Holds a min and max pair for the secondary range. It has the same shape as the primary range
    /// but is stored under its own index.
    /// </summary>
    public PhantomBrigade.AI.Components.EstimatedSecondaryRange estimatedSecondaryRange { get { return (PhantomBrigade.AI.Components.EstimatedSecondaryRange)GetComponent(AIComponentsLookup.EstimatedSecondaryRange); } }
    public bool hasEstimatedSecondaryRange { get { return HasComponent(AIComponentsLookup.EstimatedSecondaryRange); } }

    /// <summary>
    /// Stores the bounds unchanged, and in Entitas this fails if a secondary range is already
    /// present.
    /// </summary>
    public void AddEstimatedSecondaryRange(float newMin, float newMax) {
        var index = AIComponentsLookup.EstimatedSecondaryRange;
        var component = (PhantomBrigade.AI.Components.EstimatedSecondaryRange)CreateComponent(index, typeof(PhantomBrigade.AI.Components.EstimatedSecondaryRange));
        component.min = newMin;
        component.max = newMax;
        AddComponent(index, component);
    }

    /// <summary>
    /// Use Replace to update a range that may or may not exist yet.
    /// </summary>
    public void ReplaceEstimatedSecondaryRange(float newMin, float newMax) {
        var index = AIComponentsLookup.EstimatedSecondaryRange;
        var component = (PhantomBrigade.AI.Components.EstimatedSecondaryRange)CreateComponent(index, typeof(PhantomBrigade.AI.Components.EstimatedSecondaryRange));
        component.min = newMin;
        component.max = newMax;
        ReplaceComponent(index, component);
    }

    public void RemoveEstimatedSecondaryRange() {
        RemoveComponent(AIComponentsLookup.EstimatedSecondaryRange);
    }

    /// <summary>
    /// Shared fallback instance for the FullReplanningRequest flag.
    /// </summary>
    static readonly PhantomBrigade.AI.Components.FullReplanningRequest fullReplanningRequestComponent = new PhantomBrigade.AI.Components.FullReplanningRequest();

    /// <summary>
    /// Setting the flag to true when it is already set makes no change and raises no event. To
    /// raise an add event again, set it to false first and then back to true.
    /// </summary>
    public bool isFullReplanningRequest {
        get { return HasComponent(AIComponentsLookup.FullReplanningRequest); }
        set {
            if (value != isFullReplanningRequest) {
                var index = AIComponentsLookup.FullReplanningRequest;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                            ? componentPool.Pop()
                            : fullReplanningRequestComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Shared fallback instance for the Hidden flag.
    /// </summary>
    static readonly PhantomBrigade.Components.HiddenComponent hiddenComponent = new PhantomBrigade.Components.HiddenComponent();

    /// <summary>
    /// The getter reports only whether the Hidden component is present. The setter adds or removes
    /// it, and only when the value differs from the current state.
    /// </summary>
    public bool isHidden {
        get { return HasComponent(AIComponentsLookup.Hidden); }
        set {
            if (value != isHidden) {
                var index = AIComponentsLookup.Hidden;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                            ? componentPool.Pop()
                            : hiddenComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Holds one int in its id field. The has-check and getter follow the same slot rules as the
    /// other data components.
    /// </summary>
    public PhantomBrigade.Components.Id id { get { return (PhantomBrigade.Components.Id)GetComponent(AIComponentsLookup.Id); } }
    public bool hasId { get { return HasComponent(AIComponentsLookup.Id); } }

    /// <summary>
    /// In Entitas this throws if an Id is already present. ReplaceId changes an existing one.
    /// </summary>
    public void AddId(int newId) {
        var index = AIComponentsLookup.Id;
        var component = (PhantomBrigade.Components.Id)CreateComponent(index, typeof(PhantomBrigade.Components.Id));
        component.id = newId;
        AddComponent(index, component);
    }

    public void ReplaceId(int newId) {
        var index = AIComponentsLookup.Id;
        var component = (PhantomBrigade.Components.Id)CreateComponent(index, typeof(PhantomBrigade.Components.Id));
        component.id = newId;
        ReplaceComponent(index, component);
    }

    public void RemoveId() {
        RemoveComponent(AIComponentsLookup.Id);
    }

    /// <summary>
    /// Holds one float in its f field.
    /// </summary>
    public PhantomBrigade.AI.Components.LastBehaviourRunTime lastBehaviourRunTime { get { return (PhantomBrigade.AI.Components.LastBehaviourRunTime)GetComponent(AIComponentsLookup.LastBehaviourRunTime); } }
    public bool hasLastBehaviourRunTime { get { return HasComponent(AIComponentsLookup.LastBehaviourRunTime); } }

    /// <summary>
    /// The float is stored as given. Any meaning of zero as a time comes from the callers.
    /// </summary>
    public void AddLastBehaviourRunTime(float newF) {
        var index = AIComponentsLookup.LastBehaviourRunTime;
        var component = (PhantomBrigade.AI.Components.LastBehaviourRunTime)CreateComponent(index, typeof(PhantomBrigade.AI.Components.LastBehaviourRunTime));
        component.f = newF;
        AddComponent(index, component);
    }

    public void ReplaceLastBehaviourRunTime(float newF) {
        var index = AIComponentsLookup.LastBehaviourRunTime;
        var component = (PhantomBrigade.AI.Components.LastBehaviourRunTime)CreateComponent(index, typeof(PhantomBrigade.AI.Components.LastBehaviourRunTime));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveLastBehaviourRunTime() {
        RemoveComponent(AIComponentsLookup.LastBehaviourRunTime);
    }

    /// <summary>
    /// Two values travel together here: a target position and a bool.
    /// </summary>
    public PhantomBrigade.AI.Components.LastMovementTarget lastMovementTarget { get { return (PhantomBrigade.AI.Components.LastMovementTarget)GetComponent(AIComponentsLookup.LastMovementTarget); } }
    public bool hasLastMovementTarget { get { return HasComponent(AIComponentsLookup.LastMovementTarget); } }

    /// <summary>
    /// The Vector3 is copied in and the bool is set alongside it. Both always change in the same
    /// call.
    /// </summary>
    public void AddLastMovementTarget(Vector3 newTarget, bool newApproach) {
        var index = AIComponentsLookup.LastMovementTarget;
        var component = (PhantomBrigade.AI.Components.LastMovementTarget)CreateComponent(index, typeof(PhantomBrigade.AI.Components.LastMovementTarget));
        component.target = newTarget;
        component.approach = newApproach;
        AddComponent(index, component);
    }

    /// <summary>
    /// To change only the bool, pass the current target back, for example
    /// ReplaceLastMovementTarget(lastMovementTarget.target, false).
    /// </summary>
    public void ReplaceLastMovementTarget(Vector3 newTarget, bool newApproach) {
        var index = AIComponentsLookup.LastMovementTarget;
        var component = (PhantomBrigade.AI.Components.LastMovementTarget)CreateComponent(index, typeof(PhantomBrigade.AI.Components.LastMovementTarget));
        component.target = newTarget;
        component.approach = newApproach;
        ReplaceComponent(index, component);
    }

    public void RemoveLastMovementTarget() {
        RemoveComponent(AIComponentsLookup.LastMovementTarget);
    }

    /// <summary>
    /// Holds one AIActionType value.
    /// </summary>
    public PhantomBrigade.AI.Components.LastPlannedActionType lastPlannedActionType { get { return (PhantomBrigade.AI.Components.LastPlannedActionType)GetComponent(AIComponentsLookup.LastPlannedActionType); } }
    public bool hasLastPlannedActionType { get { return HasComponent(AIComponentsLookup.LastPlannedActionType); } }

    /// <summary>
    /// Any AIActionType value is accepted, including one cast from an int that the enum does not
    /// name.
    /// </summary>
    public void AddLastPlannedActionType(PhantomBrigade.AI.Components.AIActionType newActionType) {
        var index = AIComponentsLookup.LastPlannedActionType;
        var component = (PhantomBrigade.AI.Components.LastPlannedActionType)CreateComponent(index, typeof(PhantomBrigade.AI.Components.LastPlannedActionType));
        component.actionType = newActionType;
        AddComponent(index, component);
    }

    public void ReplaceLastPlannedActionType(PhantomBrigade.AI.Components.AIActionType newActionType) {
        var index = AIComponentsLookup.LastPlannedActionType;
        var component = (PhantomBrigade.AI.Components.LastPlannedActionType)CreateComponent(index, typeof(PhantomBrigade.AI.Components.LastPlannedActionType));
        component.actionType = newActionType;
        ReplaceComponent(index, component);
    }

    public void RemoveLastPlannedActionType() {
        RemoveComponent(AIComponentsLookup.LastPlannedActionType);
    }

    /// <summary>
    /// Holds one float in its t field.
    /// </summary>
    public PhantomBrigade.AI.Components.LastSecondaryTrackActionTime lastSecondaryTrackActionTime { get { return (PhantomBrigade.AI.Components.LastSecondaryTrackActionTime)GetComponent(AIComponentsLookup.LastSecondaryTrackActionTime); } }
    public bool hasLastSecondaryTrackActionTime { get { return HasComponent(AIComponentsLookup.LastSecondaryTrackActionTime); } }

    /// <summary>
    /// The time is stored unchanged. No comparison is made with other time components on the
    /// entity.
    /// </summary>
    public void AddLastSecondaryTrackActionTime(float newT) {
        var index = AIComponentsLookup.LastSecondaryTrackActionTime;
        var component = (PhantomBrigade.AI.Components.LastSecondaryTrackActionTime)CreateComponent(index, typeof(PhantomBrigade.AI.Components.LastSecondaryTrackActionTime));
        component.t = newT;
        AddComponent(index, component);
    }

    public void ReplaceLastSecondaryTrackActionTime(float newT) {
        var index = AIComponentsLookup.LastSecondaryTrackActionTime;
        var component = (PhantomBrigade.AI.Components.LastSecondaryTrackActionTime)CreateComponent(index, typeof(PhantomBrigade.AI.Components.LastSecondaryTrackActionTime));
        component.t = newT;
        ReplaceComponent(index, component);
    }

    public void RemoveLastSecondaryTrackActionTime() {
        RemoveComponent(AIComponentsLookup.LastSecondaryTrackActionTime);
    }

    /// <summary>
    /// Holds a list of MovementBlocker entries.
    /// </summary>
    public PhantomBrigade.AI.Components.MovementBlockers movementBlockers { get { return (PhantomBrigade.AI.Components.MovementBlockers)GetComponent(AIComponentsLookup.MovementBlockers); } }
    public bool hasMovementBlockers { get { return HasComponent(AIComponentsLookup.MovementBlockers); } }

    /// <summary>
    /// The list is stored by reference. Items added to it afterwards are visible through
    /// movementBlockers.blockers without a replace event.
    /// </summary>
    public void AddMovementBlockers(List<PhantomBrigade.AI.Components.MovementBlocker> newBlockers) {
        var index = AIComponentsLookup.MovementBlockers;
        var component = (PhantomBrigade.AI.Components.MovementBlockers)CreateComponent(index, typeof(PhantomBrigade.AI.Components.MovementBlockers));
        component.blockers = newBlockers;
        AddComponent(index, component);
    }

    public void ReplaceMovementBlockers(List<PhantomBrigade.AI.Components.MovementBlocker> newBlockers) {
        var index = AIComponentsLookup.MovementBlockers;
        var component = (PhantomBrigade.AI.Components.MovementBlockers)CreateComponent(index, typeof(PhantomBrigade.AI.Components.MovementBlockers));
        component.blockers = newBlockers;
        ReplaceComponent(index, component);
    }

    public void RemoveMovementBlockers() {
        RemoveComponent(AIComponentsLookup.MovementBlockers);
    }

    /// <summary>
    /// Holds one uint in its id field.
    /// </summary>
    public PhantomBrigade.AI.Components.NextActionRefID nextActionRefID { get { return (PhantomBrigade.AI.Components.NextActionRefID)GetComponent(AIComponentsLookup.NextActionRefID); } }
    public bool hasNextActionRefID { get { return HasComponent(AIComponentsLookup.NextActionRefID); } }

    /// <summary>
    /// Because the field is unsigned, negative ids cannot be stored, and the starting value is
    /// whatever the caller passes.
    /// </summary>
    public void AddNextActionRefID(uint newId) {
        var index = AIComponentsLookup.NextActionRefID;
        var component = (PhantomBrigade.AI.Components.NextActionRefID)CreateComponent(index, typeof(PhantomBrigade.AI.Components.NextActionRefID));
        component.id = newId;
        AddComponent(index, component);
    }

    /// <summary>
    /// To advance the id, read and replace: ReplaceNextActionRefID(nextActionRefID.id + 1) turns 41
    /// into 42. In C#'s default unchecked context, uint.MaxValue + 1 wraps to 0.
    /// </summary>
    public void ReplaceNextActionRefID(uint newId) {
        var index = AIComponentsLookup.NextActionRefID;
        var component = (PhantomBrigade.AI.Components.NextActionRefID)CreateComponent(index, typeof(PhantomBrigade.AI.Components.NextActionRefID));
        component.id = newId;
        ReplaceComponent(index, component);
    }

    public void RemoveNextActionRefID() {
        RemoveComponent(AIComponentsLookup.NextActionRefID);
    }

    /// <summary>
    /// Shared fallback instance for the PilotActive flag.
    /// </summary>
    static readonly PhantomBrigade.AI.Components.PilotActive pilotActiveComponent = new PhantomBrigade.AI.Components.PilotActive();

    /// <summary>
    /// The setter follows the same change-only rule as the other flags. Only a real change adds or
    /// removes the component.
    /// </summary>
    public bool isPilotActive {
        get { return HasComponent(AIComponentsLookup.PilotActive); }
        set {
            if (value != isPilotActive) {
                var index = AIComponentsLookup.PilotActive;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                            ? componentPool.Pop()
                            : pilotActiveComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Holds a list of PlannedEquipmentUseRecord steps.
    /// </summary>
    public PhantomBrigade.AI.Components.PlannedEquipmentUse plannedEquipmentUse { get { return (PhantomBrigade.AI.Components.PlannedEquipmentUse)GetComponent(AIComponentsLookup.PlannedEquipmentUse); } }
    public bool hasPlannedEquipmentUse { get { return HasComponent(AIComponentsLookup.PlannedEquipmentUse); } }

    /// <summary>
    /// The steps list is stored by reference. Appending to it does not raise a replace event; call
    /// ReplacePlannedEquipmentUse for observers to hear about the change.
    /// </summary>
    public void AddPlannedEquipmentUse(List<PhantomBrigade.AI.Components.PlannedEquipmentUseRecord> newSteps) {
        var index = AIComponentsLookup.PlannedEquipmentUse;
        var component = (PhantomBrigade.AI.Components.PlannedEquipmentUse)CreateComponent(index, typeof(PhantomBrigade.AI.Components.PlannedEquipmentUse));
        component.steps = newSteps;
        AddComponent(index, component);
    }

    public void ReplacePlannedEquipmentUse(List<PhantomBrigade.AI.Components.PlannedEquipmentUseRecord> newSteps) {
        var index = AIComponentsLookup.PlannedEquipmentUse;
        var component = (PhantomBrigade.AI.Components.PlannedEquipmentUse)CreateComponent(index, typeof(PhantomBrigade.AI.Components.PlannedEquipmentUse));
        component.steps = newSteps;
        ReplaceComponent(index, component);
    }

    public void RemovePlannedEquipmentUse() {
        RemoveComponent(AIComponentsLookup.PlannedEquipmentUse);
    }

    /// <summary>
    /// Holds one float in its f field.
    /// </summary>
    public PhantomBrigade.AI.Components.PlannedHeat plannedHeat { get { return (PhantomBrigade.AI.Components.PlannedHeat)GetComponent(AIComponentsLookup.PlannedHeat); } }
    public bool hasPlannedHeat { get { return HasComponent(AIComponentsLookup.PlannedHeat); } }

    /// <summary>
    /// Any float is stored, and no bounds are enforced here.
    /// </summary>
    public void AddPlannedHeat(float newF) {
        var index = AIComponentsLookup.PlannedHeat;
        var component = (PhantomBrigade.AI.Components.PlannedHeat)CreateComponent(index, typeof(PhantomBrigade.AI.Components.PlannedHeat));
        component.f = newF;
        AddComponent(index, component);
    }

    public void ReplacePlannedHeat(float newF) {
        var index = AIComponentsLookup.PlannedHeat;
        var component = (PhantomBrigade.AI.Components.PlannedHeat)CreateComponent(index, typeof(PhantomBrigade.AI.Components.PlannedHeat));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemovePlannedHeat() {
        RemoveComponent(AIComponentsLookup.PlannedHeat);
    }

    /// <summary>
    /// Holds a list of PlannedMoveRecord steps.
    /// </summary>
    public PhantomBrigade.AI.Components.PlannedMovementSteps plannedMovementSteps { get { return (PhantomBrigade.AI.Components.PlannedMovementSteps)GetComponent(AIComponentsLookup.PlannedMovementSteps); } }
    public bool hasPlannedMovementSteps { get { return HasComponent(AIComponentsLookup.PlannedMovementSteps); } }

    /// <summary>
    /// The list is kept by reference, so the caller and the component share one list after this
    /// call.
    /// </summary>
    public void AddPlannedMovementSteps(List<PhantomBrigade.AI.Components.PlannedMoveRecord> newSteps) {
        var index = AIComponentsLookup.PlannedMovementSteps;
        var component = (PhantomBrigade.AI.Components.PlannedMovementSteps)CreateComponent(index, typeof(PhantomBrigade.AI.Components.PlannedMovementSteps));
        component.steps = newSteps;
        AddComponent(index, component);
    }

    /// <summary>
    /// Passing a new list replaces the reference. The previous list is left untouched and stays
    /// reachable from the pooled instance until that instance is reused.
    /// </summary>
    public void ReplacePlannedMovementSteps(List<PhantomBrigade.AI.Components.PlannedMoveRecord> newSteps) {
        var index = AIComponentsLookup.PlannedMovementSteps;
        var component = (PhantomBrigade.AI.Components.PlannedMovementSteps)CreateComponent(index, typeof(PhantomBrigade.AI.Components.PlannedMovementSteps));
        component.steps = newSteps;
        ReplaceComponent(index, component);
    }

    public void RemovePlannedMovementSteps() {
        RemoveComponent(AIComponentsLookup.PlannedMovementSteps);
    }

    /// <summary>
    /// Holds one Vector3 in its v field.
    /// </summary>
    public PhantomBrigade.AI.Components.PlannedPosition plannedPosition { get { return (PhantomBrigade.AI.Components.PlannedPosition)GetComponent(AIComponentsLookup.PlannedPosition); } }
    public bool hasPlannedPosition { get { return HasComponent(AIComponentsLookup.PlannedPosition); } }

    /// <summary>
    /// The vector is copied into the component, because Vector3 is a value type.
    /// </summary>
    public void AddPlannedPosition(Vector3 newV) {
        var index = AIComponentsLookup.PlannedPosition;
        var component = (PhantomBrigade.AI.Components.PlannedPosition)CreateComponent(index, typeof(PhantomBrigade.AI.Components.PlannedPosition));
        component.v = newV;
        AddComponent(index, component);
    }

    public void ReplacePlannedPosition(Vector3 newV) {
        var index = AIComponentsLookup.PlannedPosition;
        var component = (PhantomBrigade.AI.Components.PlannedPosition)CreateComponent(index, typeof(PhantomBrigade.AI.Components.PlannedPosition));
        component.v = newV;
        ReplaceComponent(index, component);
    }

    public void RemovePlannedPosition() {
        RemoveComponent(AIComponentsLookup.PlannedPosition);
    }

    /// <summary>
    /// Two floats are stored together: current and turnTime.
    /// </summary>
    public PhantomBrigade.AI.Components.PlanningTime planningTime { get { return (PhantomBrigade.AI.Components.PlanningTime)GetComponent(AIComponentsLookup.PlanningTime); } }
    public bool hasPlanningTime { get { return HasComponent(AIComponentsLookup.PlanningTime); } }

    /// <summary>
    /// Both values are stored as passed, with no check that current stays within turnTime.
    /// </summary>
    public void AddPlanningTime(float newCurrent, float newTurnTime) {
        var index = AIComponentsLookup.PlanningTime;
        var component = (PhantomBrigade.AI.Components.PlanningTime)CreateComponent(index, typeof(PhantomBrigade.AI.Components.PlanningTime));
        component.current = newCurrent;
        component.turnTime = newTurnTime;
        AddComponent(index, component);
    }

    /// <summary>
    /// Both fields are always written. To update only current, pass planningTime.turnTime back, for
    /// example ReplacePlanningTime(planningTime.current + 0.5f, planningTime.turnTime).
    /// </summary>
    public void ReplacePlanningTime(float newCurrent, float newTurnTime) {
        var index = AIComponentsLookup.PlanningTime;
        var component = (PhantomBrigade.AI.Components.PlanningTime)CreateComponent(index, typeof(PhantomBrigade.AI.Components.PlanningTime));
        component.current = newCurrent;
        component.turnTime = newTurnTime;
        ReplaceComponent(index, component);
    }

    public void RemovePlanningTime() {
        RemoveComponent(AIComponentsLookup.PlanningTime);
    }

    /// <summary>
    /// Holds one float in its f field.
    /// </summary>
    public PhantomBrigade.AI.Components.SimulationTime simulationTime { get { return (PhantomBrigade.AI.Components.SimulationTime)GetComponent(AIComponentsLookup.SimulationTime); } }
    public bool hasSimulationTime { get { return HasComponent(AIComponentsLookup.SimulationTime); } }

    /// <summary>
    /// Stores the float unchanged. In Entitas this fails if a SimulationTime component is already
    /// present.
    /// </summary>
    public void AddSimulationTime(float newF) {
        var index = AIComponentsLookup.SimulationTime;
        var component = (PhantomBrigade.AI.Components.SimulationTime)CreateComponent(index, typeof(PhantomBrigade.AI.Components.SimulationTime));
        component.f = newF;
        AddComponent(index, component);
    }

    public void ReplaceSimulationTime(float newF) {
        var index = AIComponentsLookup.SimulationTime;
        var component = (PhantomBrigade.AI.Components.SimulationTime)CreateComponent(index, typeof(PhantomBrigade.AI.Components.SimulationTime));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveSimulationTime() {
        RemoveComponent(AIComponentsLookup.SimulationTime);
    }

    /// <summary>
    /// Two Vector3 values are stored together: target and orbitPt.
    /// </summary>
    public PhantomBrigade.AI.Components.StrafeTarget strafeTarget { get { return (PhantomBrigade.AI.Components.StrafeTarget)GetComponent(AIComponentsLookup.StrafeTarget); } }
    public bool hasStrafeTarget { get { return HasComponent(AIComponentsLookup.StrafeTarget); } }

    /// <summary>
    /// Both vectors are copied in. Nothing checks that they differ, so equal points are accepted.
    /// </summary>
    public void AddStrafeTarget(Vector3 newTarget, Vector3 newOrbitPt) {
        var index = AIComponentsLookup.StrafeTarget;
        var component = (PhantomBrigade.AI.Components.StrafeTarget)CreateComponent(index, typeof(PhantomBrigade.AI.Components.StrafeTarget));
        component.target = newTarget;
        component.orbitPt = newOrbitPt;
        AddComponent(index, component);
    }

    /// <summary>
    /// Both points are always rewritten. Pass the current orbitPt back when only the target moves.
    /// </summary>
    public void ReplaceStrafeTarget(Vector3 newTarget, Vector3 newOrbitPt) {
        var index = AIComponentsLookup.StrafeTarget;
        var component = (PhantomBrigade.AI.Components.StrafeTarget)CreateComponent(index, typeof(PhantomBrigade.AI.Components.StrafeTarget));
        component.target = newTarget;
        component.orbitPt = newOrbitPt;
        ReplaceComponent(index, component);
    }

    public void RemoveStrafeTarget() {
        RemoveComponent(AIComponentsLookup.StrafeTarget);
    }

    /// <summary>
    /// Holds a list of DataBlockScenarioUnitChangeAction entries.
    /// </summary>
    public PhantomBrigade.AI.Components.SuggestedActions suggestedActions { get { return (PhantomBrigade.AI.Components.SuggestedActions)GetComponent(AIComponentsLookup.SuggestedActions); } }
    public bool hasSuggestedActions { get { return HasComponent(AIComponentsLookup.SuggestedActions); } }

    /// <summary>
    /// The list is stored by reference. An empty list still counts as present, so
    /// hasSuggestedActions stays true until the component is removed.
    /// </summary>
    public void AddSuggestedActions(List<PhantomBrigade.Data.DataBlockScenarioUnitChangeAction> newActions) {
        var index = AIComponentsLookup.SuggestedActions;
        var component = (PhantomBrigade.AI.Components.SuggestedActions)CreateComponent(index, typeof(PhantomBrigade.AI.Components.SuggestedActions));
        component.actions = newActions;
        AddComponent(index, component);
    }

    public void ReplaceSuggestedActions(List<PhantomBrigade.Data.DataBlockScenarioUnitChangeAction> newActions) {
        var index = AIComponentsLookup.SuggestedActions;
        var component = (PhantomBrigade.AI.Components.SuggestedActions)CreateComponent(index, typeof(PhantomBrigade.AI.Components.SuggestedActions));
        component.actions = newActions;
        ReplaceComponent(index, component);
    }

    public void RemoveSuggestedActions() {
        RemoveComponent(AIComponentsLookup.SuggestedActions);
    }

    /// <summary>
    /// Two Vector3 values are stored together, a from point and a to point.
    /// </summary>
    public PhantomBrigade.AI.Components.SuggestedDash suggestedDash { get { return (PhantomBrigade.AI.Components.SuggestedDash)GetComponent(AIComponentsLookup.SuggestedDash); } }
    public bool hasSuggestedDash { get { return HasComponent(AIComponentsLookup.SuggestedDash); } }

    /// <summary>
    /// Both endpoints are copied into the component, and nothing checks their order or distance.
    /// </summary>
    public void AddSuggestedDash(Vector3 newFrom, Vector3 newTo) {
        var index = AIComponentsLookup.SuggestedDash;
        var component = (PhantomBrigade.AI.Components.SuggestedDash)CreateComponent(index, typeof(PhantomBrigade.AI.Components.SuggestedDash));
        component.from = newFrom;
        component.to = newTo;
        AddComponent(index, component);
    }

    public void ReplaceSuggestedDash(Vector3 newFrom, Vector3 newTo) {
        var index = AIComponentsLookup.SuggestedDash;
        var component = (PhantomBrigade.AI.Components.SuggestedDash)CreateComponent(index, typeof(PhantomBrigade.AI.Components.SuggestedDash));
        component.from = newFrom;
        component.to = newTo;
        ReplaceComponent(index, component);
    }

    public void RemoveSuggestedDash() {
        RemoveComponent(AIComponentsLookup.SuggestedDash);
    }

    /// <summary>
    /// Holds one AIEquipmentUseSuggestion in its suggestion field.
    /// </summary>
    public PhantomBrigade.AI.Components.SuggestedEquipmentUse suggestedEquipmentUse { get { return (PhantomBrigade.AI.Components.SuggestedEquipmentUse)GetComponent(AIComponentsLookup.SuggestedEquipmentUse); } }
    public bool hasSuggestedEquipmentUse { get { return HasComponent(AIComponentsLookup.SuggestedEquipmentUse); } }

    /// <summary>
    /// The suggestion is assigned as passed. Whether it is copied depends on whether
    /// AIEquipmentUseSuggestion is a struct or a class.
    /// </summary>
    public void AddSuggestedEquipmentUse(PhantomBrigade.AI.Components.AIEquipmentUseSuggestion newSuggestion) {
        var index = AIComponentsLookup.SuggestedEquipmentUse;
        var component = (PhantomBrigade.AI.Components.SuggestedEquipmentUse)CreateComponent(index, typeof(PhantomBrigade.AI.Components.SuggestedEquipmentUse));
        component.suggestion = newSuggestion;
        AddComponent(index, component);
    }

    public void ReplaceSuggestedEquipmentUse(PhantomBrigade.AI.Components.AIEquipmentUseSuggestion newSuggestion) {
        var index = AIComponentsLookup.SuggestedEquipmentUse;
        var component = (PhantomBrigade.AI.Components.SuggestedEquipmentUse)CreateComponent(index, typeof(PhantomBrigade.AI.Components.SuggestedEquipmentUse));
        component.suggestion = newSuggestion;
        ReplaceComponent(index, component);
    }

    public void RemoveSuggestedEquipmentUse() {
        RemoveComponent(AIComponentsLookup.SuggestedEquipmentUse);
    }

    /// <summary>
    /// Holds a list of AIMoveOption entries.
    /// </summary>
    public PhantomBrigade.AI.Components.SuggestedMoveOptions suggestedMoveOptions { get { return (PhantomBrigade.AI.Components.SuggestedMoveOptions)GetComponent(AIComponentsLookup.SuggestedMoveOptions); } }
    public bool hasSuggestedMoveOptions { get { return HasComponent(AIComponentsLookup.SuggestedMoveOptions); } }

    /// <summary>
    /// The options list is stored by reference. Sorting or trimming it later changes what the
    /// component exposes, with no replace event.
    /// </summary>
    public void AddSuggestedMoveOptions(List<PhantomBrigade.AI.Components.AIMoveOption> newOptions) {
        var index = AIComponentsLookup.SuggestedMoveOptions;
        var component = (PhantomBrigade.AI.Components.SuggestedMoveOptions)CreateComponent(index, typeof(PhantomBrigade.AI.Components.SuggestedMoveOptions));
        component.options = newOptions;
        AddComponent(index, component);
    }

    public void ReplaceSuggestedMoveOptions(List<PhantomBrigade.AI.Components.AIMoveOption> newOptions) {
        var index = AIComponentsLookup.SuggestedMoveOptions;
        var component = (PhantomBrigade.AI.Components.SuggestedMoveOptions)CreateComponent(index, typeof(PhantomBrigade.AI.Components.SuggestedMoveOptions));
        component.options = newOptions;
        ReplaceComponent(index, component);
    }

    public void RemoveSuggestedMoveOptions() {
        RemoveComponent(AIComponentsLookup.SuggestedMoveOptions);
    }

    /// <summary>
    /// Shared fallback instance for the WaitedLastTime flag.
    /// </summary>
    static readonly PhantomBrigade.AI.Components.WaitedLastTime waitedLastTimeComponent = new PhantomBrigade.AI.Components.WaitedLastTime();

    /// <summary>
    /// The getter is only a slot test. The setter adds the flag only when it is absent and removes
    /// it only when it is present.
    /// </summary>
    public bool WaitedLastTime {
        get { return HasComponent(AIComponentsLookup.WaitedLastTime); }
        set {
            if (value != WaitedLastTime) {
                var index = AIComponentsLookup.WaitedLastTime;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                            ? componentPool.Pop()
                            : waitedLastTimeComponent;

                    // Add is reached only with an empty slot. It uses a pooled instance when one
                    // exists and the shared static one otherwise.
                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }
}
