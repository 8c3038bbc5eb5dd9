/*
 * Maps each AI-context component to a fixed index and keeps that index in step with a display name
 * and a runtime type. The constants, componentNames and componentTypes are parallel tables:
 * constant value i selects entry i of both arrays, and AIContext hands both arrays and the count
 * to Entitas when it is built. Index 0 is a listener type in the global namespace, 1 to 36 are
 * PhantomBrigade.AI.Components types, and 37 to 42 are PhantomBrigade.Components types that this
 * context also uses. Adding, removing or reordering a component means changing all three tables
 * and TotalComponents together.
 */
using Entitas;

public static class AIComponentsLookup {

    /// <summary>
    /// Names drop a trailing Component from the type name, as here with AIAnyAssetListenerComponent
    /// and later with AssetComponent, DestroyedComponent and HiddenComponent; the other types have
    /// no such suffix, so their names match the type names.
    /// </summary>
    public const int AIAnyAssetListener = 0;
    /// <summary>
    /// Each value picks a component slot on every AIEntity, so the values must stay unique and run
    /// from 0 to TotalComponents - 1 with no gaps.
    /// </summary>
    public const int ActionTable = 1;
    public const int ActiveAgent = 2;
    public const int Agent = 3;
    public const int AgentBehaviorBlackboard = 4;
    public const int AgentBehaviorDestination = 5;
    public const int AgentBehaviorTree = 6;
    public const int AgentBlackboardIndividualTimeOffset = 7;
    public const int AgentBlackboardUtilityCounter = 8;
    public const int AIPlanningRequest = 9;
    public const int AIProcessingQueue = 10;
    public const int BehaviorTempData = 11;
    public const int EstimatedCollisionVolume = 12;
    public const int EstimatedDashRange = 13;
    public const int EstimatedMovementSpeed = 14;
    public const int EstimatedPrimaryRange = 15;
    public const int EstimatedSecondaryRange = 16;
    public const int FullReplanningRequest = 17;
    public const int LastBehaviourRunTime = 18;
    public const int LastMovementTarget = 19;
    public const int LastPlannedActionType = 20;
    public const int LastSecondaryTrackActionTime = 21;
    public const int MovementBlockers = 22;
    public const int NextActionRefID = 23;
    public const int PilotActive = 24;
    public const int PlannedEquipmentUse = 25;
    public const int PlannedHeat = 26;
    public const int PlannedMovementSteps = 27;
    public const int PlannedPosition = 28;
    public const int PlanningTime = 29;
    public const int SimulationTime = 30;
    public const int StrafeTarget = 31;
    public const int SuggestedActions = 32;
    public const int SuggestedDash = 33;
    public const int SuggestedEquipmentUse = 34;
    public const int SuggestedMoveOptions = 35;
    public const int WaitedLastTime = 36;
    /// <summary>
    /// From here to Id the types come from PhantomBrigade.Components rather than the AI namespace;
    /// these indices belong to this context alone and need not match the indices other contexts
    /// give the same types.
    /// </summary>
    public const int Asset = 37;
    public const int ContextLinkCombat = 38;
    public const int ContextLinkPersistent = 39;
    /// <summary>
    /// Worked example: componentNames[Destroyed] is "Destroyed" and componentTypes[40] is
    /// DestroyedComponent, because both arrays list it at position 40.
    /// </summary>
    public const int Destroyed = 40;
    public const int Hidden = 41;
    public const int Id = 42;

    /// <summary>
    /// Equals the number of constants above (0 through 42) and the length of each array; AIContext
    /// passes the same 43 to its base constructor, so a mismatch leaves an index without a slot or
    /// a slot without a name.
    /// </summary>
    public const int TotalComponents = 43;

    /// <summary>
    /// Names in index order; Entitas receives them through ContextInfo, for example for its error
    /// messages, so each entry should match the constant at the same index.
    /// </summary>
    public static readonly string[] componentNames = {
        "AIAnyAssetListener",
        "ActionTable",
        "ActiveAgent",
        "Agent",
        "AgentBehaviorBlackboard",
        "AgentBehaviorDestination",
        "AgentBehaviorTree",
        "AgentBlackboardIndividualTimeOffset",
        "AgentBlackboardUtilityCounter",
        "AIPlanningRequest",
        "AIProcessingQueue",
        "BehaviorTempData",
        "EstimatedCollisionVolume",
        "EstimatedDashRange",
        "EstimatedMovementSpeed",
        "EstimatedPrimaryRange",
        "EstimatedSecondaryRange",
        "FullReplanningRequest",
        "LastBehaviourRunTime",
        "LastMovementTarget",
        "LastPlannedActionType",
        "LastSecondaryTrackActionTime",
        "MovementBlockers",
        "NextActionRefID",
        "PilotActive",
        "PlannedEquipmentUse",
        "PlannedHeat",
        "PlannedMovementSteps",
        "PlannedPosition",
        "PlanningTime",
        "SimulationTime",
        "StrafeTarget",
        "SuggestedActions",
        "SuggestedDash",
        "SuggestedEquipmentUse",
        "SuggestedMoveOptions",
        "WaitedLastTime",
        "Asset",
        "ContextLinkCombat",
        "ContextLinkPersistent",
        "Destroyed",
        "Hidden",
        "Id"
    };

    /// <summary>
    /// Types in index order; entry i must be the class that constant i stands for, because the
    /// context receives this array through ContextInfo alongside the names.
    /// </summary>
    public static readonly System.Type[] componentTypes = {
        typeof(AIAnyAssetListenerComponent),
        typeof(PhantomBrigade.AI.Components.ActionTable),
        typeof(PhantomBrigade.AI.Components.ActiveAgent),
        typeof(PhantomBrigade.AI.Components.Agent),
        typeof(PhantomBrigade.AI.Components.AgentBehaviorBlackboard),
        typeof(PhantomBrigade.AI.Components.AgentBehaviorDestination),
        typeof(PhantomBrigade.AI.Components.AgentBehaviorTree),
        typeof(PhantomBrigade.AI.Components.AgentBlackboardIndividualTimeOffset),
        typeof(PhantomBrigade.AI.Components.AgentBlackboardUtilityCounter),
        typeof(PhantomBrigade.AI.Components.AIPlanningRequest),
        typeof(PhantomBrigade.AI.Components.AIProcessingQueue),
        typeof(PhantomBrigade.AI.Components.BehaviorTempData),
        typeof(PhantomBrigade.AI.Components.EstimatedCollisionVolume),
        typeof(PhantomBrigade.AI.Components.EstimatedDashRange),
        typeof(PhantomBrigade.AI.Components.EstimatedMovementSpeed),
        typeof(PhantomBrigade.AI.Components.EstimatedPrimaryRange),
        typeof(PhantomBrigade.AI.Components.EstimatedSecondaryRange),
        typeof(PhantomBrigade.AI.Components.FullReplanningRequest),
        typeof(PhantomBrigade.AI.Components.LastBehaviourRunTime),
        typeof(PhantomBrigade.AI.Components.LastMovementTarget),
        typeof(PhantomBrigade.AI.Components.LastPlannedActionType),
        typeof(PhantomBrigade.AI.Components.LastSecondaryTrackActionTime),
        typeof(PhantomBrigade.AI.Components.MovementBlockers),
        typeof(PhantomBrigade.AI.Components.NextActionRefID),
        typeof(PhantomBrigade.AI.Components.PilotActive),
        typeof(PhantomBrigade.AI.Components.PlannedEquipmentUse),
        typeof(PhantomBrigade.AI.Components.PlannedHeat),
        typeof(PhantomBrigade.AI.Components.PlannedMovementSteps),
        typeof(PhantomBrigade.AI.Components.PlannedPosition),
        typeof(PhantomBrigade.AI.Components.PlanningTime),
        typeof(PhantomBrigade.AI.Components.SimulationTime),
        typeof(PhantomBrigade.AI.Components.StrafeTarget),
        typeof(PhantomBrigade.AI.Components.SuggestedActions),
        typeof(PhantomBrigade.AI.Components.SuggestedDash),
        typeof(PhantomBrigade.AI.Components.SuggestedEquipmentUse),
        typeof(PhantomBrigade.AI.Components.SuggestedMoveOptions),
        typeof(PhantomBrigade.AI.Components.WaitedLastTime),
        typeof(PhantomBrigade.Components.AssetComponent),
        typeof(PhantomBrigade.Components.ContextLinkCombat),
        typeof(PhantomBrigade.Components.ContextLinkPersistent),
        typeof(PhantomBrigade.Components.DestroyedComponent),
        typeof(PhantomBrigade.Components.HiddenComponent),
        typeof(PhantomBrigade.Components.Id)
    };
}
