/*
 * Builds the AI world's Entitas context and gives typed access to seven components that each live
 * on at most one entity: planning request, processing queue, full-replanning flag, movement
 * blockers, next action ref ID, planning time and simulation time. Each value component follows
 * the same pattern: an entity property finds the holder through a cached group, a value property
 * and a has-check read through it, Set creates a new entity and refuses a second one, Replace
 * updates the holder or creates it, and Remove destroys the holder. The flag component is read and
 * written through one bool property instead. Indices, names and types come from
 * AIComponentsLookup, so its arrays and the count passed to the base constructor must stay in
 * step.
 */
using System.Collections.Generic;
using Entitas;

public sealed class AIContext : Entitas.Context<AIEntity> {

    /// <summary>
    /// Passes 43 as the component count and 0 as the first creation index; 43 must equal
    /// AIComponentsLookup.TotalComponents, since Entitas sizes each entity's component slots from
    /// it. SafeAERC tracks each owner that retains an entity, and the last lambda builds a new
    /// AIEntity when no destroyed one is left to reuse.
    /// </summary>
    public AIContext() : base(43, 0, new Entitas.ContextInfo("AI", AIComponentsLookup.componentNames, AIComponentsLookup.componentTypes), entity => new Entitas.SafeAERC(entity), () => new AIEntity()) {
    }

    /// <summary>
    /// GetSingleEntity returns null when no entity has the component and throws when two or more
    /// do, so every other member for this component depends on this property.
    /// </summary>
    public AIEntity aIPlanningRequestEntity { get { return GetGroup(AIMatcher.AIPlanningRequest).GetSingleEntity(); } }
    /// <summary>
    /// Reads the component straight off the holder; with no holder the entity is null and this
    /// throws, so check hasAIPlanningRequest first.
    /// </summary>
    public PhantomBrigade.AI.Components.AIPlanningRequest aIPlanningRequest { get { return aIPlanningRequestEntity.aIPlanningRequest; } }
    public bool hasAIPlanningRequest { get { return aIPlanningRequestEntity != null; } }

    /// <summary>
    /// Throws rather than overwriting, so calling Set twice without a Remove in between fails on
    /// the second call; the new entity carries only this component.
    /// </summary>
    public AIEntity SetAIPlanningRequest(PhantomBrigade.AI.Components.AIPhase newPhase) {
        if (hasAIPlanningRequest) {
            throw new Entitas.EntitasException("Could not set AIPlanningRequest!\n" + this + " already has an entity with PhantomBrigade.AI.Components.AIPlanningRequest!",
                "You should check if the context already has a aIPlanningRequestEntity before setting it or use context.ReplaceAIPlanningRequest().");
        }
        var entity = CreateEntity();
        entity.AddAIPlanningRequest(newPhase);
        return entity;
    }

    /// <summary>
    /// With no holder it falls back to SetAIPlanningRequest; otherwise it replaces the component on
    /// the existing entity, so the holder keeps its identity.
    /// </summary>
    public void ReplaceAIPlanningRequest(PhantomBrigade.AI.Components.AIPhase newPhase) {
        var entity = aIPlanningRequestEntity;
        if (entity == null) {
            entity = SetAIPlanningRequest(newPhase);
        } else {
            entity.ReplaceAIPlanningRequest(newPhase);
        }
    }

    /// <summary>
    /// Destroys the whole holder entity, not just the component, so anything else attached to it
    /// goes too; with no holder this throws on the null entity.
    /// </summary>
    public void RemoveAIPlanningRequest() {
        aIPlanningRequestEntity.Destroy();
    }

    /// <summary>
    /// Uses the same single-holder pattern as the planning request, keyed on AIProcessingQueue.
    /// </summary>
    public AIEntity aIProcessingQueueEntity { get { return GetGroup(AIMatcher.AIProcessingQueue).GetSingleEntity(); } }
    public PhantomBrigade.AI.Components.AIProcessingQueue aIProcessingQueue { get { return aIProcessingQueueEntity.aIProcessingQueue; } }
    public bool hasAIProcessingQueue { get { return aIProcessingQueueEntity != null; } }

    /// <summary>
    /// Stores the priority queue together with the node in progress on one entity, so the two are
    /// always set and replaced as a pair.
    /// </summary>
    public AIEntity SetAIProcessingQueue(Priority_Queue.FastPriorityQueue<PhantomBrigade.AI.Systems.CombatAIBehaviorInvokeSystem.PlanningNode> newProcessingQueue, PhantomBrigade.AI.Systems.CombatAIBehaviorInvokeSystem.PlanningNode newInProgressNode) {
        if (hasAIProcessingQueue) {
            throw new Entitas.EntitasException("Could not set AIProcessingQueue!\n" + this + " already has an entity with PhantomBrigade.AI.Components.AIProcessingQueue!",
                "You should check if the context already has a aIProcessingQueueEntity before setting it or use context.ReplaceAIProcessingQueue().");
        }
        var entity = CreateEntity();
        entity.AddAIProcessingQueue(newProcessingQueue, newInProgressNode);
        return entity;
    }

    public void ReplaceAIProcessingQueue(Priority_Queue.FastPriorityQueue<PhantomBrigade.AI.Systems.CombatAIBehaviorInvokeSystem.PlanningNode> newProcessingQueue, PhantomBrigade.AI.Systems.CombatAIBehaviorInvokeSystem.PlanningNode newInProgressNode) {
        var entity = aIProcessingQueueEntity;
        if (entity == null) {
            entity = SetAIProcessingQueue(newProcessingQueue, newInProgressNode);
        } else {
            entity.ReplaceAIProcessingQueue(newProcessingQueue, newInProgressNode);
        }
    }

    public void RemoveAIProcessingQueue() {
        aIProcessingQueueEntity.Destroy();
    }

    /// <summary>
    /// Flag component: it carries no data, so whether a holder entity exists is the whole state.
    /// </summary>
    public AIEntity fullReplanningRequestEntity { get { return GetGroup(AIMatcher.FullReplanningRequest).GetSingleEntity(); } }
    public bool isFullReplanningRequest {
        get { return fullReplanningRequestEntity != null; }
        set {
            var entity = fullReplanningRequestEntity;
            // Acts only when the requested state differs from the current one: setting true twice
            // creates one entity, not two, and setting false with no holder does nothing.
            if (value != (entity != null)) {
                if (value) {
                    // Creates a fresh entity whose only job is to carry the flag.
                    CreateEntity().isFullReplanningRequest = true;
                } else {
                    // Clearing the flag destroys the holder entity rather than unsetting the flag
                    // on it.
                    entity.Destroy();
                }
            }
        }
    }

    public AIEntity movementBlockersEntity { get { return GetGroup(AIMatcher.MovementBlockers).GetSingleEntity(); } }
    public PhantomBrigade.AI.Components.MovementBlockers movementBlockers { get { return movementBlockersEntity.movementBlockers; } }
    public bool hasMovementBlockers { get { return movementBlockersEntity != null; } }

    /// <summary>
    /// Fails like the other Set methods when a holder already exists, so code that rebuilds the
    /// blocker list on each pass should call ReplaceMovementBlockers instead.
    /// </summary>
    public AIEntity SetMovementBlockers(System.Collections.Generic.List<PhantomBrigade.AI.Components.MovementBlocker> newBlockers) {
        if (hasMovementBlockers) {
            throw new Entitas.EntitasException("Could not set MovementBlockers!\n" + this + " already has an entity with PhantomBrigade.AI.Components.MovementBlockers!",
                "You should check if the context already has a movementBlockersEntity before setting it or use context.ReplaceMovementBlockers().");
        }
        var entity = CreateEntity();
        entity.AddMovementBlockers(newBlockers);
        return entity;
    }

    public void ReplaceMovementBlockers(System.Collections.Generic.List<PhantomBrigade.AI.Components.MovementBlocker> newBlockers) {
        var entity = movementBlockersEntity;
        if (entity == null) {
            entity = SetMovementBlockers(newBlockers);
        } else {
            entity.ReplaceMovementBlockers(newBlockers);
        }
    }

    public void RemoveMovementBlockers() {
        movementBlockersEntity.Destroy();
    }

    public AIEntity nextActionRefIDEntity { get { return GetGroup(AIMatcher.NextActionRefID).GetSingleEntity(); } }
    public PhantomBrigade.AI.Components.NextActionRefID nextActionRefID { get { return nextActionRefIDEntity.nextActionRefID; } }
    public bool hasNextActionRefID { get { return nextActionRefIDEntity != null; } }

    /// <summary>
    /// Holds a single uint; reading nextActionRefID before any Set or Replace throws, so
    /// hasNextActionRefID should guard the first read.
    /// </summary>
    public AIEntity SetNextActionRefID(uint newId) {
        if (hasNextActionRefID) {
            throw new Entitas.EntitasException("Could not set NextActionRefID!\n" + this + " already has an entity with PhantomBrigade.AI.Components.NextActionRefID!",
                "You should check if the context already has a nextActionRefIDEntity before setting it or use context.ReplaceNextActionRefID().");
        }
        var entity = CreateEntity();
        entity.AddNextActionRefID(newId);
        return entity;
    }

    public void ReplaceNextActionRefID(uint newId) {
        var entity = nextActionRefIDEntity;
        if (entity == null) {
            entity = SetNextActionRefID(newId);
        } else {
            entity.ReplaceNextActionRefID(newId);
        }
    }

    public void RemoveNextActionRefID() {
        nextActionRefIDEntity.Destroy();
    }

    public AIEntity planningTimeEntity { get { return GetGroup(AIMatcher.PlanningTime).GetSingleEntity(); } }
    public PhantomBrigade.AI.Components.PlanningTime planningTime { get { return planningTimeEntity.planningTime; } }
    public bool hasPlanningTime { get { return planningTimeEntity != null; } }

    /// <summary>
    /// Takes the current value and the turn time as two floats stored on one component, so Replace
    /// always updates both together.
    /// </summary>
    public AIEntity SetPlanningTime(float newCurrent, float newTurnTime) {
        if (hasPlanningTime) {
            throw new Entitas.EntitasException("Could not set PlanningTime!\n" + this + " already has an entity with PhantomBrigade.AI.Components.PlanningTime!",
                "You should check if the context already has a planningTimeEntity before setting it or use context.ReplacePlanningTime().");
        }
        var entity = CreateEntity();
        entity.AddPlanningTime(newCurrent, newTurnTime);
        return entity;
    }

    public void ReplacePlanningTime(float newCurrent, float newTurnTime) {
        var entity = planningTimeEntity;
        if (entity == null) {
            entity = SetPlanningTime(newCurrent, newTurnTime);
        } else {
            entity.ReplacePlanningTime(newCurrent, newTurnTime);
        }
    }

    public void RemovePlanningTime() {
        planningTimeEntity.Destroy();
    }

    public AIEntity simulationTimeEntity { get { return GetGroup(AIMatcher.SimulationTime).GetSingleEntity(); } }
    public PhantomBrigade.AI.Components.SimulationTime simulationTime { get { return simulationTimeEntity.simulationTime; } }
    public bool hasSimulationTime { get { return simulationTimeEntity != null; } }

    /// <summary>
    /// Takes one float, newF; Set and Replace behave as they do for the other single-holder
    /// components.
    /// </summary>
    public AIEntity SetSimulationTime(float newF) {
        if (hasSimulationTime) {
            throw new Entitas.EntitasException("Could not set SimulationTime!\n" + this + " already has an entity with PhantomBrigade.AI.Components.SimulationTime!",
                "You should check if the context already has a simulationTimeEntity before setting it or use context.ReplaceSimulationTime().");
        }
        var entity = CreateEntity();
        entity.AddSimulationTime(newF);
        return entity;
    }

    public void ReplaceSimulationTime(float newF) {
        var entity = simulationTimeEntity;
        if (entity == null) {
            entity = SetSimulationTime(newF);
        } else {
            entity.ReplaceSimulationTime(newF);
        }
    }

    public void RemoveSimulationTime() {
        // Like the other Remove methods, this needs a holder: with none, simulationTimeEntity is
        // null and the Destroy call throws.
        simulationTimeEntity.Destroy();
    }
}
