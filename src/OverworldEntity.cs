/*
 * Gives OverworldEntity typed accessors for its overworld components on top of the Entitas Entity
 * API, with each component found by its index in OverworldComponentsLookup. Data-carrying
 * components get a getter, a has-check and Add/Replace methods; most also get a Remove method. Add
 * and Replace both take an instance from CreateComponent, write every field, then hand it to
 * AddComponent or ReplaceComponent. Marker components with no data are bool properties whose
 * setter adds or removes the component. The entity's component pools are the only state shared
 * between these members, so a component instance may be reused after it is replaced or removed.
 */
using PhantomBrigade.Overworld.Components;
using System.Collections.Generic;
using PhantomBrigade.AI;
using PhantomBrigade.AIOverworld;
using PhantomBrigade.AIOverworld.BT;
using PhantomBrigade.Components;
using UnityEngine;

public sealed partial class OverworldEntity : Entitas.Entity, IAssetEntity, IAssetKeyEntity, IAssetLinkEntity, IContextLinkPersistentEntity, IDestroyedEntity, IFacingEntity, IHiddenEntity, IIdEntity, INameInternalEntity, IPositionEntity, IRotationEntity, IScaleEntity, ITransformLinkEntity {

    /// <summary>
    /// Marker property: the entity counts as an AI agent exactly while the AIAgent component is
    /// attached, so reading it is a has-check and writing it attaches or detaches the component.
    /// </summary>
    public bool isAIAgent {
        get { return HasComponent(OverworldComponentsLookup.AIAgent); }
        set {
            // Compares against the current state first, because Entitas throws on AddComponent for
            // a component already present and on RemoveComponent for one that is absent; assigning
            // true twice in a row therefore does nothing the second time.
            if (value != isAIAgent) {
                var index = OverworldComponentsLookup.AIAgent;
                if (value) {
                    // Reuses a pooled instance when one exists. For example, with two instances
                    // pooled, setting true pops one and leaves one; with an empty pool it falls
                    // back to aIAgentComponent.
                    var componentPool = GetComponentPool(index);
                    var component = (componentPool.Count > 0)
                            ? componentPool.Pop()
                            : aIAgentComponent;

                    // Attaching fires the entity's component-added event, which lets Entitas
                    // groups that match on AIAgent pick the entity up.
                    AddComponent(index, component);
                } else {
                    // Detaching returns the instance to the pool for this index, so later writes
                    // to true can get that same object back.
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// The cast getter goes through Entitas GetComponent, which throws when the component is
    /// absent; check hasAIAgentTestPosition first when the component may not be attached.
    /// </summary>
    public PhantomBrigade.Overworld.Components.AIAgentTestPosition aIAgentTestPosition { get { return (PhantomBrigade.Overworld.Components.AIAgentTestPosition)GetComponent(OverworldComponentsLookup.AIAgentTestPosition); } }
    public bool hasAIAgentTestPosition { get { return HasComponent(OverworldComponentsLookup.AIAgentTestPosition); } }

    /// <summary>
    /// Attaches a new test-position component carrying the given vector; fails if the entity
    /// already has one, so use the Replace method when unsure.
    /// </summary>
    public void AddAIAgentTestPosition(UnityEngine.Vector3 newV) {
        var index = OverworldComponentsLookup.AIAgentTestPosition;
        // CreateComponent may hand back a pooled instance that still holds an earlier vector,
        // which is why the field is always overwritten before attaching.
        var component = (PhantomBrigade.Overworld.Components.AIAgentTestPosition)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.AIAgentTestPosition));
        component.v = newV;
        AddComponent(index, component);
    }

    /// <summary>
    /// Sets the test position whether or not the component exists: ReplaceComponent adds it when
    /// missing and swaps it in when present.
    /// </summary>
    public void ReplaceAIAgentTestPosition(UnityEngine.Vector3 newV) {
        var index = OverworldComponentsLookup.AIAgentTestPosition;
        var component = (PhantomBrigade.Overworld.Components.AIAgentTestPosition)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.AIAgentTestPosition));
        component.v = newV;
        // The previous instance is different from the new one, so Entitas pushes it back into the
        // pool; any reference kept to the old component may later see another entity's data.
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Throws if no test position is attached, unlike Replace, which tolerates absence.
    /// </summary>
    public void RemoveAIAgentTestPosition() {
        RemoveComponent(OverworldComponentsLookup.AIAgentTestPosition);
    }

    /// <summary>
    /// Reads the commander notification; as with every getter here, the component must be attached
    /// or the call throws.
    /// </summary>
    public PhantomBrigade.Overworld.Components.AICommanderNotification aICommanderNotification { get { return (PhantomBrigade.Overworld.Components.AICommanderNotification)GetComponent(OverworldComponentsLookup.AICommanderNotification); } }
    public bool hasAICommanderNotification { get { return HasComponent(OverworldComponentsLookup.AICommanderNotification); } }

    /// <summary>
    /// Stores the message string as given; no check for null or empty text happens in this method.
    /// </summary>
    public void AddAICommanderNotification(string newMessage) {
        var index = OverworldComponentsLookup.AICommanderNotification;
        var component = (PhantomBrigade.Overworld.Components.AICommanderNotification)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.AICommanderNotification));
        component.message = newMessage;
        AddComponent(index, component);
    }

    /// <summary>
    /// Swapping the notification fires a replace event rather than remove-then-add, so listeners
    /// see one change per call.
    /// </summary>
    public void ReplaceAICommanderNotification(string newMessage) {
        var index = OverworldComponentsLookup.AICommanderNotification;
        var component = (PhantomBrigade.Overworld.Components.AICommanderNotification)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.AICommanderNotification));
        component.message = newMessage;
        ReplaceComponent(index, component);
    }

    public void RemoveAICommanderNotification() {
        RemoveComponent(OverworldComponentsLookup.AICommanderNotification);
    }

    /// <summary>
    /// The intel source is held as an integer overworldID only, not an entity reference, so readers
    /// must resolve the id themselves.
    /// </summary>
    public PhantomBrigade.Overworld.Components.AIIntelSource aIIntelSource { get { return (PhantomBrigade.Overworld.Components.AIIntelSource)GetComponent(OverworldComponentsLookup.AIIntelSource); } }
    public bool hasAIIntelSource { get { return HasComponent(OverworldComponentsLookup.AIIntelSource); } }

    /// <summary>
    /// Records the id as passed, with no check that an entity with that id exists; for example
    /// AddAIIntelSource(12) stores 12 even if nothing carries that id.
    /// </summary>
    public void AddAIIntelSource(int newOverworldID) {
        var index = OverworldComponentsLookup.AIIntelSource;
        var component = (PhantomBrigade.Overworld.Components.AIIntelSource)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.AIIntelSource));
        component.overworldID = newOverworldID;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replaces the stored id, adding the component if it was missing, so repeated calls keep just
    /// the latest id.
    /// </summary>
    public void ReplaceAIIntelSource(int newOverworldID) {
        var index = OverworldComponentsLookup.AIIntelSource;
        var component = (PhantomBrigade.Overworld.Components.AIIntelSource)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.AIIntelSource));
        component.overworldID = newOverworldID;
        ReplaceComponent(index, component);
    }

    public void RemoveAIIntelSource() {
        RemoveComponent(OverworldComponentsLookup.AIIntelSource);
    }

    /// <summary>
    /// Counterpart of the intel source, also holding a bare overworldID integer.
    /// </summary>
    public PhantomBrigade.Overworld.Components.AIIntelTarget aIIntelTarget { get { return (PhantomBrigade.Overworld.Components.AIIntelTarget)GetComponent(OverworldComponentsLookup.AIIntelTarget); } }
    public bool hasAIIntelTarget { get { return HasComponent(OverworldComponentsLookup.AIIntelTarget); } }

    /// <summary>
    /// Attaches the target id as given; throws if an intel target is already attached.
    /// </summary>
    public void AddAIIntelTarget(int newOverworldID) {
        var index = OverworldComponentsLookup.AIIntelTarget;
        var component = (PhantomBrigade.Overworld.Components.AIIntelTarget)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.AIIntelTarget));
        component.overworldID = newOverworldID;
        AddComponent(index, component);
    }

    /// <summary>
    /// Use this instead of Add when the entity may already carry an intel target, since Replace
    /// covers both the present and absent cases.
    /// </summary>
    public void ReplaceAIIntelTarget(int newOverworldID) {
        var index = OverworldComponentsLookup.AIIntelTarget;
        var component = (PhantomBrigade.Overworld.Components.AIIntelTarget)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.AIIntelTarget));
        component.overworldID = newOverworldID;
        ReplaceComponent(index, component);
    }

    public void RemoveAIIntelTarget() {
        RemoveComponent(OverworldComponentsLookup.AIIntelTarget);
    }

    /// <summary>
    /// Reads the targetable component, whose priority value is an integer chosen by the caller.
    /// </summary>
    public PhantomBrigade.Overworld.Components.AITargetable aITargetable { get { return (PhantomBrigade.Overworld.Components.AITargetable)GetComponent(OverworldComponentsLookup.AITargetable); } }
    public bool hasAITargetable { get { return HasComponent(OverworldComponentsLookup.AITargetable); } }

    /// <summary>
    /// Priority is stored without clamping, so negative or very large values pass straight through.
    /// </summary>
    public void AddAITargetable(int newPriority) {
        var index = OverworldComponentsLookup.AITargetable;
        var component = (PhantomBrigade.Overworld.Components.AITargetable)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.AITargetable));
        component.priority = newPriority;
        AddComponent(index, component);
    }

    /// <summary>
    /// For example, calling this with 5 on an entity whose priority is 3 attaches a fresh component
    /// holding 5, and the component that held 3 goes back to the pool.
    /// </summary>
    public void ReplaceAITargetable(int newPriority) {
        var index = OverworldComponentsLookup.AITargetable;
        var component = (PhantomBrigade.Overworld.Components.AITargetable)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.AITargetable));
        component.priority = newPriority;
        ReplaceComponent(index, component);
    }

    public void RemoveAITargetable() {
        RemoveComponent(OverworldComponentsLookup.AITargetable);
    }

    /// <summary>
    /// Holds two floats, current and target, which are always written together by the methods
    /// below.
    /// </summary>
    public PhantomBrigade.Overworld.Components.AITargetableVisibilityMultiplier aITargetableVisibilityMultiplier { get { return (PhantomBrigade.Overworld.Components.AITargetableVisibilityMultiplier)GetComponent(OverworldComponentsLookup.AITargetableVisibilityMultiplier); } }
    public bool hasAITargetableVisibilityMultiplier { get { return HasComponent(OverworldComponentsLookup.AITargetableVisibilityMultiplier); } }

    /// <summary>
    /// Both values must be supplied; no relation between them such as a range or ordering is
    /// enforced here.
    /// </summary>
    public void AddAITargetableVisibilityMultiplier(float newCurrent, float newTarget) {
        var index = OverworldComponentsLookup.AITargetableVisibilityMultiplier;
        var component = (PhantomBrigade.Overworld.Components.AITargetableVisibilityMultiplier)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.AITargetableVisibilityMultiplier));
        component.current = newCurrent;
        component.target = newTarget;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replace takes both fields, so changing only target still needs the present current value,
    /// e.g. ReplaceAITargetableVisibilityMultiplier(m.current, 0.5f) where m is the component read
    /// first.
    /// </summary>
    public void ReplaceAITargetableVisibilityMultiplier(float newCurrent, float newTarget) {
        var index = OverworldComponentsLookup.AITargetableVisibilityMultiplier;
        var component = (PhantomBrigade.Overworld.Components.AITargetableVisibilityMultiplier)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.AITargetableVisibilityMultiplier));
        // Every field is assigned because a pooled instance could still carry values from its
        // previous owner.
        component.current = newCurrent;
        component.target = newTarget;
        ReplaceComponent(index, component);
    }

    public void RemoveAITargetableVisibilityMultiplier() {
        RemoveComponent(OverworldComponentsLookup.AITargetableVisibilityMultiplier);
    }

    /// <summary>
    /// Stores a start time and a duration as two plain floats; the methods here do not compute an
    /// end time.
    /// </summary>
    public PhantomBrigade.Overworld.Components.AbilityRainSensorTime abilityRainSensorTime { get { return (PhantomBrigade.Overworld.Components.AbilityRainSensorTime)GetComponent(OverworldComponentsLookup.AbilityRainSensorTime); } }
    public bool hasAbilityRainSensorTime { get { return HasComponent(OverworldComponentsLookup.AbilityRainSensorTime); } }

    /// <summary>
    /// Neither value is validated, so a zero or negative duration is stored as given.
    /// </summary>
    public void AddAbilityRainSensorTime(float newStartTime, float newDuration) {
        var index = OverworldComponentsLookup.AbilityRainSensorTime;
        var component = (PhantomBrigade.Overworld.Components.AbilityRainSensorTime)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.AbilityRainSensorTime));
        component.startTime = newStartTime;
        component.duration = newDuration;
        AddComponent(index, component);
    }

    /// <summary>
    /// Overwrites both fields at once; to extend only the duration, pass the old startTime back in.
    /// </summary>
    public void ReplaceAbilityRainSensorTime(float newStartTime, float newDuration) {
        var index = OverworldComponentsLookup.AbilityRainSensorTime;
        var component = (PhantomBrigade.Overworld.Components.AbilityRainSensorTime)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.AbilityRainSensorTime));
        component.startTime = newStartTime;
        component.duration = newDuration;
        ReplaceComponent(index, component);
    }

    public void RemoveAbilityRainSensorTime() {
        RemoveComponent(OverworldComponentsLookup.AbilityRainSensorTime);
    }

    /// <summary>
    /// The active movement mode is held as a string key, so whatever reads it must match keys by
    /// exact text.
    /// </summary>
    public PhantomBrigade.Overworld.Components.ActiveMovementMode activeMovementMode { get { return (PhantomBrigade.Overworld.Components.ActiveMovementMode)GetComponent(OverworldComponentsLookup.ActiveMovementMode); } }
    public bool hasActiveMovementMode { get { return HasComponent(OverworldComponentsLookup.ActiveMovementMode); } }

    /// <summary>
    /// Attaches the key as passed, null or empty included, and throws if a movement mode is already
    /// attached.
    /// </summary>
    public void AddActiveMovementMode(string newKey) {
        var index = OverworldComponentsLookup.ActiveMovementMode;
        var component = (PhantomBrigade.Overworld.Components.ActiveMovementMode)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.ActiveMovementMode));
        component.key = newKey;
        AddComponent(index, component);
    }

    /// <summary>
    /// Switching modes goes through Replace, which also covers an entity that had no mode yet.
    /// </summary>
    public void ReplaceActiveMovementMode(string newKey) {
        var index = OverworldComponentsLookup.ActiveMovementMode;
        var component = (PhantomBrigade.Overworld.Components.ActiveMovementMode)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.ActiveMovementMode));
        component.key = newKey;
        ReplaceComponent(index, component);
    }

    public void RemoveActiveMovementMode() {
        RemoveComponent(OverworldComponentsLookup.ActiveMovementMode);
    }

    /// <summary>
    /// The AI state is kept as a StateDescription value nested in the AgentAIState component type.
    /// </summary>
    public PhantomBrigade.Overworld.Components.AgentAIState agentAIState { get { return (PhantomBrigade.Overworld.Components.AgentAIState)GetComponent(OverworldComponentsLookup.AgentAIState); } }
    public bool hasAgentAIState { get { return HasComponent(OverworldComponentsLookup.AgentAIState); } }

    /// <summary>
    /// Assigns the state directly into the component; whether a copy is made depends on what
    /// StateDescription is.
    /// </summary>
    public void AddAgentAIState(PhantomBrigade.Overworld.Components.AgentAIState.StateDescription newState) {
        var index = OverworldComponentsLookup.AgentAIState;
        var component = (PhantomBrigade.Overworld.Components.AgentAIState)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.AgentAIState));
        component.state = newState;
        AddComponent(index, component);
    }

    public void ReplaceAgentAIState(PhantomBrigade.Overworld.Components.AgentAIState.StateDescription newState) {
        var index = OverworldComponentsLookup.AgentAIState;
        var component = (PhantomBrigade.Overworld.Components.AgentAIState)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.AgentAIState));
        component.state = newState;
        ReplaceComponent(index, component);
    }

    public void RemoveAgentAIState() {
        RemoveComponent(OverworldComponentsLookup.AgentAIState);
    }

    /// <summary>
    /// The behavior component wraps a BehaviorTree reference in its Tree field.
    /// </summary>
    public PhantomBrigade.Overworld.Components.AgentBehavior agentBehavior { get { return (PhantomBrigade.Overworld.Components.AgentBehavior)GetComponent(OverworldComponentsLookup.AgentBehavior); } }
    public bool hasAgentBehavior { get { return HasComponent(OverworldComponentsLookup.AgentBehavior); } }

    /// <summary>
    /// The tree object is stored by reference, not copied, so passing the same tree to two entities
    /// makes them share it.
    /// </summary>
    public void AddAgentBehavior(PhantomBrigade.AIOverworld.BT.BehaviorTree newTree) {
        var index = OverworldComponentsLookup.AgentBehavior;
        var component = (PhantomBrigade.Overworld.Components.AgentBehavior)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.AgentBehavior));
        component.Tree = newTree;
        AddComponent(index, component);
    }

    /// <summary>
    /// Swaps in another tree; the old component goes back to the pool while the old tree object
    /// itself is left untouched.
    /// </summary>
    public void ReplaceAgentBehavior(PhantomBrigade.AIOverworld.BT.BehaviorTree newTree) {
        var index = OverworldComponentsLookup.AgentBehavior;
        var component = (PhantomBrigade.Overworld.Components.AgentBehavior)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.AgentBehavior));
        component.Tree = newTree;
        ReplaceComponent(index, component);
    }

    public void RemoveAgentBehavior() {
        RemoveComponent(OverworldComponentsLookup.AgentBehavior);
    }

    /// <summary>
    /// The data blackboard holds two string-keyed dictionaries, one of floats and one of Vector3
    /// values.
    /// </summary>
    public PhantomBrigade.Overworld.Components.AgentDataBlackboard agentDataBlackboard { get { return (PhantomBrigade.Overworld.Components.AgentDataBlackboard)GetComponent(OverworldComponentsLookup.AgentDataBlackboard); } }
    public bool hasAgentDataBlackboard { get { return HasComponent(OverworldComponentsLookup.AgentDataBlackboard); } }

    /// <summary>
    /// Both dictionaries are stored by reference: later edits to them through the caller's
    /// variables show up on the entity without firing any component event.
    /// </summary>
    public void AddAgentDataBlackboard(System.Collections.Generic.Dictionary<string, float> newFloatData, System.Collections.Generic.Dictionary<string, UnityEngine.Vector3> newVectorData) {
        var index = OverworldComponentsLookup.AgentDataBlackboard;
        var component = (PhantomBrigade.Overworld.Components.AgentDataBlackboard)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.AgentDataBlackboard));
        component.floatData = newFloatData;
        component.vectorData = newVectorData;
        AddComponent(index, component);
    }

    /// <summary>
    /// Because the dictionaries are not copied, editing them in place and then calling Replace with
    /// the same two objects is how a change gets announced through the replace event.
    /// </summary>
    public void ReplaceAgentDataBlackboard(System.Collections.Generic.Dictionary<string, float> newFloatData, System.Collections.Generic.Dictionary<string, UnityEngine.Vector3> newVectorData) {
        var index = OverworldComponentsLookup.AgentDataBlackboard;
        var component = (PhantomBrigade.Overworld.Components.AgentDataBlackboard)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.AgentDataBlackboard));
        component.floatData = newFloatData;
        component.vectorData = newVectorData;
        ReplaceComponent(index, component);
    }

    public void RemoveAgentDataBlackboard() {
        RemoveComponent(OverworldComponentsLookup.AgentDataBlackboard);
    }

    /// <summary>
    /// The entity blackboard maps string keys to integer ids, not to entity objects.
    /// </summary>
    public PhantomBrigade.Overworld.Components.AgentEntityBlackboard agentEntityBlackboard { get { return (PhantomBrigade.Overworld.Components.AgentEntityBlackboard)GetComponent(OverworldComponentsLookup.AgentEntityBlackboard); } }
    public bool hasAgentEntityBlackboard { get { return HasComponent(OverworldComponentsLookup.AgentEntityBlackboard); } }

    /// <summary>
    /// Stores the dictionary reference as given; a null dictionary is not rejected here.
    /// </summary>
    public void AddAgentEntityBlackboard(System.Collections.Generic.Dictionary<string, int> newEntityData) {
        var index = OverworldComponentsLookup.AgentEntityBlackboard;
        var component = (PhantomBrigade.Overworld.Components.AgentEntityBlackboard)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.AgentEntityBlackboard));
        component.entityData = newEntityData;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replaces the whole map reference at once; individual keys are not merged with the earlier
    /// map.
    /// </summary>
    public void ReplaceAgentEntityBlackboard(System.Collections.Generic.Dictionary<string, int> newEntityData) {
        var index = OverworldComponentsLookup.AgentEntityBlackboard;
        var component = (PhantomBrigade.Overworld.Components.AgentEntityBlackboard)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.AgentEntityBlackboard));
        component.entityData = newEntityData;
        ReplaceComponent(index, component);
    }

    public void RemoveAgentEntityBlackboard() {
        RemoveComponent(OverworldComponentsLookup.AgentEntityBlackboard);
    }

    /// <summary>
    /// Bundles a FastFSM instance with two integers, currentStateId and stateGenId, which are
    /// always written together.
    /// </summary>
    public PhantomBrigade.Overworld.Components.AgentStateMachine agentStateMachine { get { return (PhantomBrigade.Overworld.Components.AgentStateMachine)GetComponent(OverworldComponentsLookup.AgentStateMachine); } }
    public bool hasAgentStateMachine { get { return HasComponent(OverworldComponentsLookup.AgentStateMachine); } }

    /// <summary>
    /// All three values come from the caller; this method does not check that currentStateId
    /// matches the machine's own current state.
    /// </summary>
    public void AddAgentStateMachine(PhantomBrigade.AI.FastFSM<PhantomBrigade.AIOverworld.OverworldFSMData> newStateMachine, int newCurrentStateId, int newStateGenId) {
        var index = OverworldComponentsLookup.AgentStateMachine;
        var component = (PhantomBrigade.Overworld.Components.AgentStateMachine)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.AgentStateMachine));
        component.stateMachine = newStateMachine;
        component.currentStateId = newCurrentStateId;
        component.stateGenId = newStateGenId;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replace must restate the machine reference too, so changing only the ids still passes the
    /// existing stateMachine back in.
    /// </summary>
    public void ReplaceAgentStateMachine(PhantomBrigade.AI.FastFSM<PhantomBrigade.AIOverworld.OverworldFSMData> newStateMachine, int newCurrentStateId, int newStateGenId) {
        var index = OverworldComponentsLookup.AgentStateMachine;
        var component = (PhantomBrigade.Overworld.Components.AgentStateMachine)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.AgentStateMachine));
        component.stateMachine = newStateMachine;
        component.currentStateId = newCurrentStateId;
        component.stateGenId = newStateGenId;
        ReplaceComponent(index, component);
    }

    public void RemoveAgentStateMachine() {
        RemoveComponent(OverworldComponentsLookup.AgentStateMachine);
    }

    /// <summary>
    /// Marker for AI control, following the same add-or-remove pattern as isAIAgent, with
    /// aiControllableComponent as the fallback instance when the pool is empty.
    /// </summary>
    public bool isAiControllable {
        get { return HasComponent(OverworldComponentsLookup.AiControllable); }
        set {
            // Guarded in the same way, so assigning the value it already has raises no exception
            // and fires no event.
            if (value != isAiControllable) {
                var index = OverworldComponentsLookup.AiControllable;
                if (value) {
                    // Pooled instances carry no data, so reuse cannot leak state from another
                    // entity.
                    var componentPool = GetComponentPool(index);
                    var component = (componentPool.Count > 0)
                            ? componentPool.Pop()
                            : aiControllableComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// A single float, timerLeft, is all the decay timer component carries.
    /// </summary>
    public PhantomBrigade.Overworld.Components.AlliedScoreDecayTimer alliedScoreDecayTimer { get { return (PhantomBrigade.Overworld.Components.AlliedScoreDecayTimer)GetComponent(OverworldComponentsLookup.AlliedScoreDecayTimer); } }
    public bool hasAlliedScoreDecayTimer { get { return HasComponent(OverworldComponentsLookup.AlliedScoreDecayTimer); } }

    /// <summary>
    /// The remaining time is stored as given; nothing in this method counts it down or clamps it at
    /// zero.
    /// </summary>
    public void AddAlliedScoreDecayTimer(float newTimerLeft) {
        var index = OverworldComponentsLookup.AlliedScoreDecayTimer;
        var component = (PhantomBrigade.Overworld.Components.AlliedScoreDecayTimer)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.AlliedScoreDecayTimer));
        component.timerLeft = newTimerLeft;
        AddComponent(index, component);
    }

    /// <summary>
    /// Each update of the timer goes through Replace, producing a replace event every time it is
    /// called.
    /// </summary>
    public void ReplaceAlliedScoreDecayTimer(float newTimerLeft) {
        var index = OverworldComponentsLookup.AlliedScoreDecayTimer;
        var component = (PhantomBrigade.Overworld.Components.AlliedScoreDecayTimer)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.AlliedScoreDecayTimer));
        component.timerLeft = newTimerLeft;
        ReplaceComponent(index, component);
    }

    public void RemoveAlliedScoreDecayTimer() {
        RemoveComponent(OverworldComponentsLookup.AlliedScoreDecayTimer);
    }

    /// <summary>
    /// Marker for assault squads; the getter is only a has-check and costs no allocation.
    /// </summary>
    public bool isAssaultSquad {
        get { return HasComponent(OverworldComponentsLookup.AssaultSquad); }
        set {
            // Same guard as the other markers, preventing a double add or a remove of an absent
            // component.
            if (value != isAssaultSquad) {
                var index = OverworldComponentsLookup.AssaultSquad;
                if (value) {
                    // Falls back to assaultSquadComponent only when the pool for this index is
                    // empty.
                    var componentPool = GetComponentPool(index);
                    var component = (componentPool.Count > 0)
                            ? componentPool.Pop()
                            : assaultSquadComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// The asset component comes from PhantomBrigade.Components, a different namespace from most
    /// components in this file, and holds one string in its field s.
    /// </summary>
    public PhantomBrigade.Components.AssetComponent asset { get { return (PhantomBrigade.Components.AssetComponent)GetComponent(OverworldComponentsLookup.Asset); } }
    public bool hasAsset { get { return HasComponent(OverworldComponentsLookup.Asset); } }

    /// <summary>
    /// Stores the string as given; what it refers to is decided by whoever reads it.
    /// </summary>
    public void AddAsset(string newS) {
        var index = OverworldComponentsLookup.Asset;
        var component = (PhantomBrigade.Components.AssetComponent)CreateComponent(index, typeof(PhantomBrigade.Components.AssetComponent));
        component.s = newS;
        AddComponent(index, component);
    }

    public void ReplaceAsset(string newS) {
        var index = OverworldComponentsLookup.Asset;
        var component = (PhantomBrigade.Components.AssetComponent)CreateComponent(index, typeof(PhantomBrigade.Components.AssetComponent));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    public void RemoveAsset() {
        RemoveComponent(OverworldComponentsLookup.Asset);
    }

    /// <summary>
    /// AssetKey is used without a namespace prefix, so it resolves through the usings or the global
    /// namespace.
    /// </summary>
    public AssetKey assetKey { get { return (AssetKey)GetComponent(OverworldComponentsLookup.AssetKey); } }
    public bool hasAssetKey { get { return HasComponent(OverworldComponentsLookup.AssetKey); } }

    /// <summary>
    /// Attaches the key string; throws if the entity already has an asset key.
    /// </summary>
    public void AddAssetKey(string newKey) {
        var index = OverworldComponentsLookup.AssetKey;
        var component = (AssetKey)CreateComponent(index, typeof(AssetKey));
        component.key = newKey;
        AddComponent(index, component);
    }

    public void ReplaceAssetKey(string newKey) {
        var index = OverworldComponentsLookup.AssetKey;
        var component = (AssetKey)CreateComponent(index, typeof(AssetKey));
        component.key = newKey;
        ReplaceComponent(index, component);
    }

    public void RemoveAssetKey() {
        RemoveComponent(OverworldComponentsLookup.AssetKey);
    }

    /// <summary>
    /// Pairs a string key with an AssetLinker instance in one component.
    /// </summary>
    public AssetLink assetLink { get { return (AssetLink)GetComponent(OverworldComponentsLookup.AssetLink); } }
    public bool hasAssetLink { get { return HasComponent(OverworldComponentsLookup.AssetLink); } }

    /// <summary>
    /// Both the key and the linker are written by the caller; the code here never checks that they
    /// agree.
    /// </summary>
    public void AddAssetLink(string newKey, AssetLinker newInstance) {
        var index = OverworldComponentsLookup.AssetLink;
        var component = (AssetLink)CreateComponent(index, typeof(AssetLink));
        component.key = newKey;
        component.instance = newInstance;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replacing swaps in a new component holding both values; the old linker object is not changed
    /// by this call.
    /// </summary>
    public void ReplaceAssetLink(string newKey, AssetLinker newInstance) {
        var index = OverworldComponentsLookup.AssetLink;
        var component = (AssetLink)CreateComponent(index, typeof(AssetLink));
        component.key = newKey;
        component.instance = newInstance;
        ReplaceComponent(index, component);
    }

    public void RemoveAssetLink() {
        RemoveComponent(OverworldComponentsLookup.AssetLink);
    }

    /// <summary>
    /// The active base abilities are a HashSet of strings, stored by reference.
    /// </summary>
    public PhantomBrigade.Overworld.Components.BaseAbilitiesActive baseAbilitiesActive { get { return (PhantomBrigade.Overworld.Components.BaseAbilitiesActive)GetComponent(OverworldComponentsLookup.BaseAbilitiesActive); } }
    public bool hasBaseAbilitiesActive { get { return HasComponent(OverworldComponentsLookup.BaseAbilitiesActive); } }

    /// <summary>
    /// Edits made to the passed set afterwards change the entity's data directly, without a
    /// component event.
    /// </summary>
    public void AddBaseAbilitiesActive(System.Collections.Generic.HashSet<string> newS) {
        var index = OverworldComponentsLookup.BaseAbilitiesActive;
        var component = (PhantomBrigade.Overworld.Components.BaseAbilitiesActive)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.BaseAbilitiesActive));
        component.s = newS;
        AddComponent(index, component);
    }

    public void ReplaceBaseAbilitiesActive(System.Collections.Generic.HashSet<string> newS) {
        var index = OverworldComponentsLookup.BaseAbilitiesActive;
        var component = (PhantomBrigade.Overworld.Components.BaseAbilitiesActive)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.BaseAbilitiesActive));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    public void RemoveBaseAbilitiesActive() {
        RemoveComponent(OverworldComponentsLookup.BaseAbilitiesActive);
    }

    /// <summary>
    /// Available base abilities, another string set with the same storage rules as the active set.
    /// </summary>
    public PhantomBrigade.Overworld.Components.BaseAbilitiesAvailable baseAbilitiesAvailable { get { return (PhantomBrigade.Overworld.Components.BaseAbilitiesAvailable)GetComponent(OverworldComponentsLookup.BaseAbilitiesAvailable); } }
    public bool hasBaseAbilitiesAvailable { get { return HasComponent(OverworldComponentsLookup.BaseAbilitiesAvailable); } }

    /// <summary>
    /// The set is not copied, so handing the same HashSet to both Available and Active would make
    /// them one object.
    /// </summary>
    public void AddBaseAbilitiesAvailable(System.Collections.Generic.HashSet<string> newS) {
        var index = OverworldComponentsLookup.BaseAbilitiesAvailable;
        var component = (PhantomBrigade.Overworld.Components.BaseAbilitiesAvailable)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.BaseAbilitiesAvailable));
        component.s = newS;
        AddComponent(index, component);
    }

    public void ReplaceBaseAbilitiesAvailable(System.Collections.Generic.HashSet<string> newS) {
        var index = OverworldComponentsLookup.BaseAbilitiesAvailable;
        var component = (PhantomBrigade.Overworld.Components.BaseAbilitiesAvailable)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.BaseAbilitiesAvailable));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    public void RemoveBaseAbilitiesAvailable() {
        RemoveComponent(OverworldComponentsLookup.BaseAbilitiesAvailable);
    }

    /// <summary>
    /// Marker with no data, set and cleared with the same guarded pattern as the other markers.
    /// </summary>
    public bool isBaseAbilitiesAvailableRefresh {
        get { return HasComponent(OverworldComponentsLookup.BaseAbilitiesAvailableRefresh); }
        set {
            if (value != isBaseAbilitiesAvailableRefresh) {
                var index = OverworldComponentsLookup.BaseAbilitiesAvailableRefresh;
                if (value) {
                    // Pops a pooled instance when there is one, otherwise uses
                    // baseAbilitiesAvailableRefreshComponent.
                    var componentPool = GetComponentPool(index);
                    var component = (componentPool.Count > 0)
                            ? componentPool.Pop()
                            : baseAbilitiesAvailableRefreshComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Unlocked base abilities, held as a string set by reference like the other ability sets.
    /// </summary>
    public PhantomBrigade.Overworld.Components.BaseAbilitiesUnlocked baseAbilitiesUnlocked { get { return (PhantomBrigade.Overworld.Components.BaseAbilitiesUnlocked)GetComponent(OverworldComponentsLookup.BaseAbilitiesUnlocked); } }
    public bool hasBaseAbilitiesUnlocked { get { return HasComponent(OverworldComponentsLookup.BaseAbilitiesUnlocked); } }

    /// <summary>
    /// Attaching throws when an unlocked set is already present; use Replace to overwrite it.
    /// </summary>
    public void AddBaseAbilitiesUnlocked(System.Collections.Generic.HashSet<string> newS) {
        var index = OverworldComponentsLookup.BaseAbilitiesUnlocked;
        var component = (PhantomBrigade.Overworld.Components.BaseAbilitiesUnlocked)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.BaseAbilitiesUnlocked));
        component.s = newS;
        AddComponent(index, component);
    }

    public void ReplaceBaseAbilitiesUnlocked(System.Collections.Generic.HashSet<string> newS) {
        var index = OverworldComponentsLookup.BaseAbilitiesUnlocked;
        var component = (PhantomBrigade.Overworld.Components.BaseAbilitiesUnlocked)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.BaseAbilitiesUnlocked));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    public void RemoveBaseAbilitiesUnlocked() {
        RemoveComponent(OverworldComponentsLookup.BaseAbilitiesUnlocked);
    }

    /// <summary>
    /// Marker with no data for the unlocked set, toggled with the same add-or-remove guard.
    /// </summary>
    public bool isBaseAbilitiesUnlockedRefresh {
        get { return HasComponent(OverworldComponentsLookup.BaseAbilitiesUnlockedRefresh); }
        set {
            if (value != isBaseAbilitiesUnlockedRefresh) {
                var index = OverworldComponentsLookup.BaseAbilitiesUnlockedRefresh;
                if (value) {
                    // Same pool-then-fallback order, here falling back to
                    // baseAbilitiesUnlockedRefreshComponent.
                    var componentPool = GetComponentPool(index);
                    var component = (componentPool.Count > 0)
                            ? componentPool.Pop()
                            : baseAbilitiesUnlockedRefreshComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Installed parts map string keys to integer values in a SortedDictionary, so iterating it
    /// visits keys in sorted order.
    /// </summary>
    public PhantomBrigade.Overworld.Components.BasePartsInstalled basePartsInstalled { get { return (PhantomBrigade.Overworld.Components.BasePartsInstalled)GetComponent(OverworldComponentsLookup.BasePartsInstalled); } }
    public bool hasBasePartsInstalled { get { return HasComponent(OverworldComponentsLookup.BasePartsInstalled); } }

    /// <summary>
    /// The sorted dictionary is stored by reference; its ordering comes from the comparer it was
    /// built with, not from this method.
    /// </summary>
    public void AddBasePartsInstalled(System.Collections.Generic.SortedDictionary<string, int> newS) {
        var index = OverworldComponentsLookup.BasePartsInstalled;
        var component = (PhantomBrigade.Overworld.Components.BasePartsInstalled)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.BasePartsInstalled));
        component.s = newS;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replacing installs a new dictionary reference; counts from the earlier dictionary are not
    /// carried over.
    /// </summary>
    public void ReplaceBasePartsInstalled(System.Collections.Generic.SortedDictionary<string, int> newS) {
        var index = OverworldComponentsLookup.BasePartsInstalled;
        var component = (PhantomBrigade.Overworld.Components.BasePartsInstalled)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.BasePartsInstalled));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    public void RemoveBasePartsInstalled() {
        RemoveComponent(OverworldComponentsLookup.BasePartsInstalled);
    }

    /// <summary>
    /// Base stats map string keys to float values, also in a SortedDictionary stored by reference.
    /// </summary>
    public PhantomBrigade.Overworld.Components.BaseStats baseStats { get { return (PhantomBrigade.Overworld.Components.BaseStats)GetComponent(OverworldComponentsLookup.BaseStats); } }
    public bool hasBaseStats { get { return HasComponent(OverworldComponentsLookup.BaseStats); } }

    /// <summary>
    /// Attaches the stats map as passed; no key or value is checked, so empty maps and negative
    /// values are accepted.
    /// </summary>
    public void AddBaseStats(System.Collections.Generic.SortedDictionary<string, float> newS) {
        var index = OverworldComponentsLookup.BaseStats;
        var component = (PhantomBrigade.Overworld.Components.BaseStats)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.BaseStats));
        component.s = newS;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replace works whether or not stats are already attached, so it can be used to set stats for
    /// the first time.
    /// </summary>
    public void ReplaceBaseStats(System.Collections.Generic.SortedDictionary<string, float> newS) {
        var index = OverworldComponentsLookup.BaseStats;
        var component = (PhantomBrigade.Overworld.Components.BaseStats)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.BaseStats));
        component.s = newS;
        ReplaceComponent(index, component);
    }
}
