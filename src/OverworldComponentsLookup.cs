/// <summary>
/// Maps each overworld component to a fixed integer index and keeps two parallel arrays,
/// componentNames and componentTypes. Position i in each array describes the component whose
/// constant equals i. Entitas addresses an entity's components by such indices, so the constants
/// and both arrays must stay in the same order, and TotalComponents must equal the array length.
/// Entries are grouped by namespace: types without a namespace first, then
/// PhantomBrigade.Components, PhantomBrigade.Data and PhantomBrigade.Overworld.Components. Within
/// each group they are sorted by type name, ignoring case.
/// </summary>
public static class OverworldComponentsLookup {

    /// <summary>
    /// Each constant names its own slot in both arrays. For index 0, componentNames[0] is
    /// "AssetKey" and componentTypes[0] is typeof(AssetKey), and every later constant follows the
    /// same rule.
    /// </summary>
    public const int AssetKey = 0;
    /// <summary>
    /// Indices 0 to 6 hold the types written without a namespace. They sort ahead of every
    /// PhantomBrigade type because A and O come before P.
    /// </summary>
    public const int AssetLink = 1;
    /// <summary>
    /// Listener types keep the Component suffix, but their names do not. Here
    /// "OverworldAnyAssetListener" stands for typeof(OverworldAnyAssetListenerComponent).
    /// </summary>
    public const int OverworldAnyAssetListener = 2;
    /// <summary>
    /// This name pairs with Facing at 10, as the next three listeners pair with Position at 14,
    /// Rotation at 15 and Scale at 16. The link is by name only; the index numbers are unrelated.
    /// </summary>
    public const int OverworldFacingListener = 3;
    public const int OverworldPositionListener = 4;
    public const int OverworldRotationListener = 5;
    public const int OverworldScaleListener = 6;
    /// <summary>
    /// Index 7 opens the PhantomBrigade.Components group, which runs through 17. Its name "Asset"
    /// stands for AssetComponent, and no name in componentNames keeps that trailing Component.
    /// </summary>
    public const int Asset = 7;
    /// <summary>
    /// ContextLinkPersistent falls between AssetComponent and DestroyedComponent purely by type
    /// name within its namespace.
    /// </summary>
    public const int ContextLinkPersistent = 8;
    /// <summary>
    /// DestroyDestroyedOverworldSystem matches OverworldMatcher.Destroyed and destroys each match
    /// at cleanup, running last in OverworldCleanupSystems. This slot is separate from
    /// DestroyedLater at 60.
    /// </summary>
    public const int Destroyed = 9;
    public const int Facing = 10;
    public const int Hidden = 11;
    /// <summary>
    /// Id at 12 and ObjectIdentification at 98 are separate slots with types in different
    /// namespaces; only their names look alike.
    /// </summary>
    public const int Id = 12;
    public const int NameInternal = 13;
    /// <summary>
    /// Position at 14 is a separate slot from PositionDetectedLast, PositionTarget and
    /// PositionUnchecked at 124 to 126, which sit in another namespace and merely share the prefix.
    /// </summary>
    public const int Position = 14;
    public const int Rotation = 15;
    public const int Scale = 16;
    /// <summary>
    /// TransformLink at 17 closes the PhantomBrigade.Components group. A new type in that namespace
    /// would go by name somewhere inside 7 to 17 and shift every later index by one.
    /// </summary>
    public const int TransformLink = 17;
    /// <summary>
    /// Indices 18 to 21 form the PhantomBrigade.Data group. Each of OverworldEntityBlueprint and
    /// OverworldProvince has a DataKey and a DataLink entry, with both keys sorting before both
    /// links.
    /// </summary>
    public const int DataKeyOverworldEntityBlueprint = 18;
    public const int DataKeyOverworldProvince = 19;
    public const int DataLinkOverworldEntityBlueprint = 20;
    public const int DataLinkOverworldProvince = 21;
    /// <summary>
    /// AbilityRainSensorTime at 22 starts the PhantomBrigade.Overworld.Components group, which
    /// fills every remaining index through 185, 164 entries in all.
    /// </summary>
    public const int AbilityRainSensorTime = 22;
    public const int ActiveMovementMode = 23;
    public const int AgentAIState = 24;
    public const int AgentBehavior = 25;
    public const int AgentDataBlackboard = 26;
    public const int AgentEntityBlackboard = 27;
    public const int AgentStateMachine = 28;
    /// <summary>
    /// The order here shows that the sort ignores case. AgentStateMachine at 28 precedes AIAgent at
    /// 29 because g comes before i, whereas a case-sensitive ordinal sort would put the AI names
    /// first.
    /// </summary>
    public const int AIAgent = 29;
    public const int AIAgentTestPosition = 30;
    public const int AICommanderNotification = 31;
    /// <summary>
    /// The lowercase i does not move this entry: compared without case, "aicon" falls after "aicom"
    /// at 31 and before "aiint" at 33.
    /// </summary>
    public const int AiControllable = 32;
    public const int AIIntelSource = 33;
    public const int AIIntelTarget = 34;
    public const int AITargetable = 35;
    public const int AITargetableVisibilityMultiplier = 36;
    public const int AlliedScoreDecayTimer = 37;
    /// <summary>
    /// Squad entries are scattered by their leading word: AssaultSquad at 38, ConvoySquad at 53,
    /// PatrolSquad at 115 and ResponseSquad at 156.
    /// </summary>
    public const int AssaultSquad = 38;
    public const int BaseAbilitiesActive = 39;
    /// <summary>
    /// A name sorts directly before any longer name that starts with it. That is why each Refresh
    /// entry, such as BaseAbilitiesAvailableRefresh at 41, follows its shorter partner.
    /// </summary>
    public const int BaseAbilitiesAvailable = 40;
    public const int BaseAbilitiesAvailableRefresh = 41;
    public const int BaseAbilitiesUnlocked = 42;
    public const int BaseAbilitiesUnlockedRefresh = 43;
    public const int BasePartsInstalled = 44;
    public const int BaseStats = 45;
    public const int BattleSite = 46;
    /// <summary>
    /// Spawning timers are likewise spread out by name: BattleSiteSpawningTimer at 47,
    /// ConvoySpawningTimer at 52, PatrolSpawningTimer at 114 and WarBaseSpawningTimer at 181.
    /// </summary>
    public const int BattleSiteSpawningTimer = 47;
    public const int Blip = 48;
    /// <summary>
    /// CameraFocusRequest is not among the six matchers cleared by OverworldCleanupSystems, unlike
    /// MovementAttemptRequest, TargetingAttemptRequest and GraphLoadRequest.
    /// </summary>
    public const int CameraFocusRequest = 49;
    public const int CameraFollowTarget = 50;
    public const int Cloaked = 51;
    public const int ConvoySpawningTimer = 52;
    public const int ConvoySquad = 53;
    public const int CurrentAIOrder = 54;
    public const int Deployed = 55;
    public const int DestinationEntity = 56;
    public const int DestinationNodeId = 57;
    public const int DestinationPosition = 58;
    public const int DestinationReached = 59;
    /// <summary>
    /// DestroyedLater lives in PhantomBrigade.Overworld.Components, while Destroyed at 9 lives in
    /// PhantomBrigade.Components. No system in OverworldCleanupSystems matches on DestroyedLater.
    /// </summary>
    public const int DestroyedLater = 60;
    public const int Detectable = 61;
    public const int DirectionTarget = 62;
    public const int EntitySpawningManager = 63;
    public const int EventAvailabilityRefresh = 64;
    /// <summary>
    /// The three cooldown variants sit alphabetically: Long at 65, Medium at 66 and Short at 67.
    /// </summary>
    public const int EventEvaluationCooldownLong = 65;
    public const int EventEvaluationCooldownMedium = 66;
    public const int EventEvaluationCooldownShort = 67;
    public const int EventHistory = 68;
    /// <summary>
    /// EventInProgress at 69 and its variants at 70 to 74 are adjacent only because the names share
    /// a prefix. EventsAvailable follows at 75 since i sorts before s.
    /// </summary>
    public const int EventInProgress = 69;
    public const int EventInProgressActorPilots = 70;
    public const int EventInProgressActorUnits = 71;
    public const int EventInProgressActorWorld = 72;
    public const int EventInProgressPersistentLookup = 73;
    public const int EventInProgressSpawns = 74;
    public const int EventsAvailable = 75;
    public const int EventsCompleted = 76;
    public const int EventsEntered = 77;
    public const int ExpirationTimer = 78;
    public const int GeneratedSite = 79;
    /// <summary>
    /// Entities matched by OverworldMatcher.GraphLoadRequest are destroyed whole at cleanup by
    /// DestroyGraphLoadRequestOverworldSystem, the third system added to OverworldCleanupSystems.
    /// </summary>
    public const int GraphLoadRequest = 80;
    public const int Hope = 81;
    public const int HoveredEntity = 82;
    public const int InPlayerInteractionRange = 83;
    public const int InPlayerVisionRange = 84;
    public const int InSecondaryInteraction = 85;
    public const int IntelLocked = 86;
    public const int Interactable = 87;
    public const int InteractingCurrently = 88;
    public const int InteractionCooldown = 89;
    public const int InteractionEventLock = 90;
    public const int LastKnownPlayerLocation = 91;
    public const int Movable = 92;
    /// <summary>
    /// Entities matched by OverworldMatcher.MovementAttemptRequest are destroyed by
    /// DestroyMovementAttemptRequestOverworldSystem, which OverworldCleanupSystems adds first.
    /// </summary>
    public const int MovementAttemptRequest = 93;
    /// <summary>
    /// The four MovementSpeed entries at 94 to 97 follow MovementAttemptRequest because "movementa"
    /// sorts before "movements".
    /// </summary>
    public const int MovementSpeedCurrent = 94;
    public const int MovementSpeedLimit = 95;
    public const int MovementSpeedMultiplier = 96;
    public const int MovementSpeedMultiplierTween = 97;
    public const int ObjectIdentification = 98;
    public const int Observable = 99;
    public const int Observer = 100;
    public const int ObserverVisionRangeMultiplier = 101;
    /// <summary>
    /// The name drops the suffix of OverworldViewComponent, the only type in this namespace group
    /// whose name ends in Component.
    /// </summary>
    public const int OverworldView = 102;
    public const int OverworldViewFromSquad = 103;
    public const int OverworldViewVariantIndex = 104;
    public const int PaintedAbilityTarget = 105;
    public const int Parent = 106;
    /// <summary>
    /// Pathfinding entries at 109 to 111 come before PathLength at 112 and PathRequestFailed at
    /// 113, since f precedes l and r when case is ignored.
    /// </summary>
    public const int Path = 107;
    public const int PathComplete = 108;
    public const int PathfindingLink = 109;
    /// <summary>
    /// PathfindingRequest is another request name that no system in OverworldCleanupSystems clears.
    /// </summary>
    public const int PathfindingRequest = 110;
    public const int PathfindingSeeker = 111;
    public const int PathLength = 112;
    public const int PathRequestFailed = 113;
    public const int PatrolSpawningTimer = 114;
    public const int PatrolSquad = 115;
    public const int Permanent = 116;
    public const int PlayerControllable = 117;
    public const int PlayerDetectionMeter = 118;
    public const int PlayerDetectionStatus = 119;
    public const int PlayerKnown = 120;
    public const int PlayerRecognized = 121;
    public const int PlayerSensorContactTimestamp = 122;
    public const int PlayerWeather = 123;
    public const int PositionDetectedLast = 124;
    public const int PositionTarget = 125;
    public const int PositionUnchecked = 126;
    /// <summary>
    /// PostCombatOverworldEntityID follows PositionUnchecked because, after the shared "pos", t
    /// sorts after i.
    /// </summary>
    public const int PostCombatOverworldEntityID = 127;
    public const int PreviousAIOrder = 128;
    public const int Producer = 129;
    public const int ProductionActive = 130;
    public const int ProductionCountdown = 131;
    public const int ProductionOutputStored = 132;
    /// <summary>
    /// ProvinceAtWar at 133 begins eighteen adjacent Province entries that end with
    /// ProvinceWarCheckRequested at 150.
    /// </summary>
    public const int ProvinceAtWar = 133;
    public const int ProvinceAtWarCandidate = 134;
    public const int ProvinceCurrent = 135;
    public const int ProvinceDistances = 136;
    public const int ProvinceEscalation = 137;
    public const int ProvinceEscalationLevel = 138;
    /// <summary>
    /// ProvinceFactionApplicationRequest at 139 is not among the names the cleanup systems match
    /// on.
    /// </summary>
    public const int ProvinceFactionApplicationRequest = 139;
    public const int ProvinceLevel = 140;
    public const int ProvinceLiberatedEventRefresh = 141;
    public const int ProvinceOwnershipRefresh = 142;
    public const int ProvinceResidentSpawnInfo = 143;
    public const int ProvinceResidentStatic = 144;
    public const int ProvinceSimulationAwake = 145;
    public const int ProvinceSleepTimer = 146;
    public const int ProvinceSpawnAvailability = 147;
    public const int ProvinceSpawnOwner = 148;
    public const int ProvinceTracked = 149;
    public const int ProvinceWarCheckRequested = 150;
    public const int RecaptureProgress = 151;
    public const int RecaptureTimer = 152;
    /// <summary>
    /// Recognisable at 153 and PlayerRecognized at 121 are distinct slots. componentNames keeps
    /// each spelling exactly as its type name has it.
    /// </summary>
    public const int Recognisable = 153;
    public const int RecoveryCooldown = 154;
    public const int ReinforcementCooldown = 155;
    public const int ResponseSquad = 156;
    public const int ResupplySite = 157;
    public const int ResupplySiteActive = 158;
    public const int RotateToFacing = 159;
    public const int RotationDampingVelocity = 160;
    public const int Selectable = 161;
    public const int SelectedEntity = 162;
    /// <summary>
    /// SimulateOneFrame at 163 precedes the five Simulation entries at 164 to 168, because
    /// "simulate" sorts before "simulation".
    /// </summary>
    public const int SimulateOneFrame = 163;
    public const int SimulationDeltaTime = 164;
    public const int SimulationLockCountdown = 165;
    public const int SimulationTime = 166;
    public const int SimulationTimeScale = 167;
    public const int SimulationTimeScaleBackUp = 168;
    public const int StateMachineMessages = 169;
    public const int TargetedBy = 170;
    /// <summary>
    /// Entities matched by OverworldMatcher.TargetingAttemptRequest are destroyed by
    /// DestroyTargetingAttemptRequestOverworldSystem, the second system added to
    /// OverworldCleanupSystems.
    /// </summary>
    public const int TargetingAttemptRequest = 171;
    /// <summary>
    /// The TimeOfDay entries at 172 to 174 come before TimeOfLastUpkeep at 175, since "timeofd"
    /// sorts before "timeofl".
    /// </summary>
    public const int TimeOfDay = 172;
    public const int TimeOfDayNight = 173;
    public const int TimeOfDayRenderedLast = 174;
    public const int TimeOfLastUpkeep = 175;
    public const int Trackable = 176;
    /// <summary>
    /// Entities matched by OverworldMatcher.TriggerEnter are destroyed at cleanup by
    /// DestroyTriggerEnterOverworldSystem.
    /// </summary>
    public const int TriggerEnter = 177;
    /// <summary>
    /// TriggerEventOtherEntity and TriggerEventParentEntity at 178 and 179 sit between TriggerEnter
    /// and TriggerExit by name. Neither is matched by a cleanup system.
    /// </summary>
    public const int TriggerEventOtherEntity = 178;
    public const int TriggerEventParentEntity = 179;
    /// <summary>
    /// Entities matched by OverworldMatcher.TriggerExit are destroyed by
    /// DestroyTriggerExitOverworldSystem, the fifth system added, just before the Destroyed
    /// cleanup.
    /// </summary>
    public const int TriggerExit = 180;
    public const int WarBaseSpawningTimer = 181;
    public const int WarObjective = 182;
    public const int WarObjectiveDecisive = 183;
    public const int WarObjectiveTimer = 184;
    /// <summary>
    /// WarScores at 185 is the last index, one less than TotalComponents.
    /// </summary>
    public const int WarScores = 185;

    /// <summary>
    /// Equals the count of constants above, 0 through 185, and the length of both arrays. Adding a
    /// component means raising it by one, so that any component array sized from it has a slot for
    /// the new index.
    /// </summary>
    public const int TotalComponents = 186;

    /// <summary>
    /// Each name is the type name without namespace and without a trailing Component, in index
    /// order. For example, componentNames[Destroyed], that is [9], reads "Destroyed" for
    /// typeof(DestroyedComponent).
    /// </summary>
    public static readonly string[] componentNames = {
        "AssetKey",
        "AssetLink",
        "OverworldAnyAssetListener",
        "OverworldFacingListener",
        "OverworldPositionListener",
        "OverworldRotationListener",
        "OverworldScaleListener",
        "Asset",
        "ContextLinkPersistent",
        "Destroyed",
        "Facing",
        "Hidden",
        "Id",
        "NameInternal",
        "Position",
        "Rotation",
        "Scale",
        "TransformLink",
        "DataKeyOverworldEntityBlueprint",
        "DataKeyOverworldProvince",
        "DataLinkOverworldEntityBlueprint",
        "DataLinkOverworldProvince",
        "AbilityRainSensorTime",
        "ActiveMovementMode",
        "AgentAIState",
        "AgentBehavior",
        "AgentDataBlackboard",
        "AgentEntityBlackboard",
        "AgentStateMachine",
        "AIAgent",
        "AIAgentTestPosition",
        "AICommanderNotification",
        "AiControllable",
        "AIIntelSource",
        "AIIntelTarget",
        "AITargetable",
        "AITargetableVisibilityMultiplier",
        "AlliedScoreDecayTimer",
        "AssaultSquad",
        "BaseAbilitiesActive",
        "BaseAbilitiesAvailable",
        "BaseAbilitiesAvailableRefresh",
        "BaseAbilitiesUnlocked",
        "BaseAbilitiesUnlockedRefresh",
        "BasePartsInstalled",
        "BaseStats",
        "BattleSite",
        "BattleSiteSpawningTimer",
        "Blip",
        "CameraFocusRequest",
        "CameraFollowTarget",
        "Cloaked",
        "ConvoySpawningTimer",
        "ConvoySquad",
        "CurrentAIOrder",
        "Deployed",
        "DestinationEntity",
        "DestinationNodeId",
        "DestinationPosition",
        "DestinationReached",
        "DestroyedLater",
        "Detectable",
        "DirectionTarget",
        "EntitySpawningManager",
        "EventAvailabilityRefresh",
        "EventEvaluationCooldownLong",
        "EventEvaluationCooldownMedium",
        "EventEvaluationCooldownShort",
        "EventHistory",
        "EventInProgress",
        "EventInProgressActorPilots",
        "EventInProgressActorUnits",
        "EventInProgressActorWorld",
        "EventInProgressPersistentLookup",
        "EventInProgressSpawns",
        "EventsAvailable",
        "EventsCompleted",
        "EventsEntered",
        "ExpirationTimer",
        "GeneratedSite",
        "GraphLoadRequest",
        "Hope",
        "HoveredEntity",
        "InPlayerInteractionRange",
        "InPlayerVisionRange",
        "InSecondaryInteraction",
        "IntelLocked",
        "Interactable",
        "InteractingCurrently",
        "InteractionCooldown",
        "InteractionEventLock",
        "LastKnownPlayerLocation",
        "Movable",
        "MovementAttemptRequest",
        "MovementSpeedCurrent",
        "MovementSpeedLimit",
        "MovementSpeedMultiplier",
        "MovementSpeedMultiplierTween",
        "ObjectIdentification",
        "Observable",
        "Observer",
        "ObserverVisionRangeMultiplier",
        "OverworldView",
        "OverworldViewFromSquad",
        "OverworldViewVariantIndex",
        "PaintedAbilityTarget",
        "Parent",
        "Path",
        "PathComplete",
        "PathfindingLink",
        "PathfindingRequest",
        "PathfindingSeeker",
        "PathLength",
        "PathRequestFailed",
        "PatrolSpawningTimer",
        "PatrolSquad",
        "Permanent",
        "PlayerControllable",
        "PlayerDetectionMeter",
        "PlayerDetectionStatus",
        "PlayerKnown",
        "PlayerRecognized",
        "PlayerSensorContactTimestamp",
        "PlayerWeather",
        "PositionDetectedLast",
        "PositionTarget",
        "PositionUnchecked",
        "PostCombatOverworldEntityID",
        "PreviousAIOrder",
        "Producer",
        "ProductionActive",
        "ProductionCountdown",
        "ProductionOutputStored",
        "ProvinceAtWar",
        "ProvinceAtWarCandidate",
        "ProvinceCurrent",
        "ProvinceDistances",
        "ProvinceEscalation",
        "ProvinceEscalationLevel",
        "ProvinceFactionApplicationRequest",
        "ProvinceLevel",
        "ProvinceLiberatedEventRefresh",
        "ProvinceOwnershipRefresh",
        "ProvinceResidentSpawnInfo",
        "ProvinceResidentStatic",
        "ProvinceSimulationAwake",
        "ProvinceSleepTimer",
        "ProvinceSpawnAvailability",
        "ProvinceSpawnOwner",
        "ProvinceTracked",
        "ProvinceWarCheckRequested",
        "RecaptureProgress",
        "RecaptureTimer",
        "Recognisable",
        "RecoveryCooldown",
        "ReinforcementCooldown",
        "ResponseSquad",
        "ResupplySite",
        "ResupplySiteActive",
        "RotateToFacing",
        "RotationDampingVelocity",
        "Selectable",
        "SelectedEntity",
        "SimulateOneFrame",
        "SimulationDeltaTime",
        "SimulationLockCountdown",
        "SimulationTime",
        "SimulationTimeScale",
        "SimulationTimeScaleBackUp",
        "StateMachineMessages",
        "TargetedBy",
        "TargetingAttemptRequest",
        "TimeOfDay",
        "TimeOfDayNight",
        "TimeOfDayRenderedLast",
        "TimeOfLastUpkeep",
        "Trackable",
        "TriggerEnter",
        "TriggerEventOtherEntity",
        "TriggerEventParentEntity",
        "TriggerExit",
        "WarBaseSpawningTimer",
        "WarObjective",
        "WarObjectiveDecisive",
        "WarObjectiveTimer",
        "WarScores"
    };

    /// <summary>
    /// Holds the component Type for each index, in the same order as componentNames. Slot 102, for
    /// example, holds typeof(OverworldViewComponent) while componentNames[102] reads
    /// "OverworldView". A type placed at the wrong position would pair a constant with the wrong
    /// component class.
    /// </summary>
    public static readonly System.Type[] componentTypes = {
        typeof(AssetKey),
        typeof(AssetLink),
        typeof(OverworldAnyAssetListenerComponent),
        typeof(OverworldFacingListenerComponent),
        typeof(OverworldPositionListenerComponent),
        typeof(OverworldRotationListenerComponent),
        typeof(OverworldScaleListenerComponent),
        typeof(PhantomBrigade.Components.AssetComponent),
        typeof(PhantomBrigade.Components.ContextLinkPersistent),
        typeof(PhantomBrigade.Components.DestroyedComponent),
        typeof(PhantomBrigade.Components.FacingComponent),
        typeof(PhantomBrigade.Components.HiddenComponent),
        typeof(PhantomBrigade.Components.Id),
        typeof(PhantomBrigade.Components.NameInternal),
        typeof(PhantomBrigade.Components.PositionComponent),
        typeof(PhantomBrigade.Components.RotationComponent),
        typeof(PhantomBrigade.Components.ScaleComponent),
        typeof(PhantomBrigade.Components.TransformLink),
        typeof(PhantomBrigade.Data.DataKeyOverworldEntityBlueprint),
        typeof(PhantomBrigade.Data.DataKeyOverworldProvince),
        typeof(PhantomBrigade.Data.DataLinkOverworldEntityBlueprint),
        typeof(PhantomBrigade.Data.DataLinkOverworldProvince),
        typeof(PhantomBrigade.Overworld.Components.AbilityRainSensorTime),
        typeof(PhantomBrigade.Overworld.Components.ActiveMovementMode),
        typeof(PhantomBrigade.Overworld.Components.AgentAIState),
        typeof(PhantomBrigade.Overworld.Components.AgentBehavior),
        typeof(PhantomBrigade.Overworld.Components.AgentDataBlackboard),
        typeof(PhantomBrigade.Overworld.Components.AgentEntityBlackboard),
        typeof(PhantomBrigade.Overworld.Components.AgentStateMachine),
        typeof(PhantomBrigade.Overworld.Components.AIAgent),
        typeof(PhantomBrigade.Overworld.Components.AIAgentTestPosition),
        typeof(PhantomBrigade.Overworld.Components.AICommanderNotification),
        typeof(PhantomBrigade.Overworld.Components.AiControllable),
        typeof(PhantomBrigade.Overworld.Components.AIIntelSource),
        typeof(PhantomBrigade.Overworld.Components.AIIntelTarget),
        typeof(PhantomBrigade.Overworld.Components.AITargetable),
        typeof(PhantomBrigade.Overworld.Components.AITargetableVisibilityMultiplier),
        typeof(PhantomBrigade.Overworld.Components.AlliedScoreDecayTimer),
        typeof(PhantomBrigade.Overworld.Components.AssaultSquad),
        typeof(PhantomBrigade.Overworld.Components.BaseAbilitiesActive),
        typeof(PhantomBrigade.Overworld.Components.BaseAbilitiesAvailable),
        typeof(PhantomBrigade.Overworld.Components.BaseAbilitiesAvailableRefresh),
        typeof(PhantomBrigade.Overworld.Components.BaseAbilitiesUnlocked),
        typeof(PhantomBrigade.Overworld.Components.BaseAbilitiesUnlockedRefresh),
        typeof(PhantomBrigade.Overworld.Components.BasePartsInstalled),
        typeof(PhantomBrigade.Overworld.Components.BaseStats),
        typeof(PhantomBrigade.Overworld.Components.BattleSite),
        typeof(PhantomBrigade.Overworld.Components.BattleSiteSpawningTimer),
        typeof(PhantomBrigade.Overworld.Components.Blip),
        typeof(PhantomBrigade.Overworld.Components.CameraFocusRequest),
        typeof(PhantomBrigade.Overworld.Components.CameraFollowTarget),
        typeof(PhantomBrigade.Overworld.Components.Cloaked),
        typeof(PhantomBrigade.Overworld.Components.ConvoySpawningTimer),
        typeof(PhantomBrigade.Overworld.Components.ConvoySquad),
        typeof(PhantomBrigade.Overworld.Components.CurrentAIOrder),
        typeof(PhantomBrigade.Overworld.Components.Deployed),
        typeof(PhantomBrigade.Overworld.Components.DestinationEntity),
        typeof(PhantomBrigade.Overworld.Components.DestinationNodeId),
        typeof(PhantomBrigade.Overworld.Components.DestinationPosition),
        typeof(PhantomBrigade.Overworld.Components.DestinationReached),
        typeof(PhantomBrigade.Overworld.Components.DestroyedLater),
        typeof(PhantomBrigade.Overworld.Components.Detectable),
        typeof(PhantomBrigade.Overworld.Components.DirectionTarget),
        typeof(PhantomBrigade.Overworld.Components.EntitySpawningManager),
        typeof(PhantomBrigade.Overworld.Components.EventAvailabilityRefresh),
        typeof(PhantomBrigade.Overworld.Components.EventEvaluationCooldownLong),
        typeof(PhantomBrigade.Overworld.Components.EventEvaluationCooldownMedium),
        typeof(PhantomBrigade.Overworld.Components.EventEvaluationCooldownShort),
        typeof(PhantomBrigade.Overworld.Components.EventHistory),
        typeof(PhantomBrigade.Overworld.Components.EventInProgress),
        typeof(PhantomBrigade.Overworld.Components.EventInProgressActorPilots),
        typeof(PhantomBrigade.Overworld.Components.EventInProgressActorUnits),
        typeof(PhantomBrigade.Overworld.Components.EventInProgressActorWorld),
        typeof(PhantomBrigade.Overworld.Components.EventInProgressPersistentLookup),
        typeof(PhantomBrigade.Overworld.Components.EventInProgressSpawns),
        typeof(PhantomBrigade.Overworld.Components.EventsAvailable),
        typeof(PhantomBrigade.Overworld.Components.EventsCompleted),
        typeof(PhantomBrigade.Overworld.Components.EventsEntered),
        typeof(PhantomBrigade.Overworld.Components.ExpirationTimer),
        typeof(PhantomBrigade.Overworld.Components.GeneratedSite),
        typeof(PhantomBrigade.Overworld.Components.GraphLoadRequest),
        typeof(PhantomBrigade.Overworld.Components.Hope),
        typeof(PhantomBrigade.Overworld.Components.HoveredEntity),
        typeof(PhantomBrigade.Overworld.Components.InPlayerInteractionRange),
        typeof(PhantomBrigade.Overworld.Components.InPlayerVisionRange),
        typeof(PhantomBrigade.Overworld.Components.InSecondaryInteraction),
        typeof(PhantomBrigade.Overworld.Components.IntelLocked),
        typeof(PhantomBrigade.Overworld.Components.Interactable),
        typeof(PhantomBrigade.Overworld.Components.InteractingCurrently),
        typeof(PhantomBrigade.Overworld.Components.InteractionCooldown),
        typeof(PhantomBrigade.Overworld.Components.InteractionEventLock),
        typeof(PhantomBrigade.Overworld.Components.LastKnownPlayerLocation),
        typeof(PhantomBrigade.Overworld.Components.Movable),
        typeof(PhantomBrigade.Overworld.Components.MovementAttemptRequest),
        typeof(PhantomBrigade.Overworld.Components.MovementSpeedCurrent),
        typeof(PhantomBrigade.Overworld.Components.MovementSpeedLimit),
        typeof(PhantomBrigade.Overworld.Components.MovementSpeedMultiplier),
        typeof(PhantomBrigade.Overworld.Components.MovementSpeedMultiplierTween),
        typeof(PhantomBrigade.Overworld.Components.ObjectIdentification),
        typeof(PhantomBrigade.Overworld.Components.Observable),
        typeof(PhantomBrigade.Overworld.Components.Observer),
        typeof(PhantomBrigade.Overworld.Components.ObserverVisionRangeMultiplier),
        typeof(PhantomBrigade.Overworld.Components.OverworldViewComponent),
        typeof(PhantomBrigade.Overworld.Components.OverworldViewFromSquad),
        typeof(PhantomBrigade.Overworld.Components.OverworldViewVariantIndex),
        typeof(PhantomBrigade.Overworld.Components.PaintedAbilityTarget),
        typeof(PhantomBrigade.Overworld.Components.Parent),
        typeof(PhantomBrigade.Overworld.Components.Path),
        typeof(PhantomBrigade.Overworld.Components.PathComplete),
        typeof(PhantomBrigade.Overworld.Components.PathfindingLink),
        typeof(PhantomBrigade.Overworld.Components.PathfindingRequest),
        typeof(PhantomBrigade.Overworld.Components.PathfindingSeeker),
        typeof(PhantomBrigade.Overworld.Components.PathLength),
        typeof(PhantomBrigade.Overworld.Components.PathRequestFailed),
        typeof(PhantomBrigade.Overworld.Components.PatrolSpawningTimer),
        typeof(PhantomBrigade.Overworld.Components.PatrolSquad),
        typeof(PhantomBrigade.Overworld.Components.Permanent),
        typeof(PhantomBrigade.Overworld.Components.PlayerControllable),
        typeof(PhantomBrigade.Overworld.Components.PlayerDetectionMeter),
        typeof(PhantomBrigade.Overworld.Components.PlayerDetectionStatus),
        typeof(PhantomBrigade.Overworld.Components.PlayerKnown),
        typeof(PhantomBrigade.Overworld.Components.PlayerRecognized),
        typeof(PhantomBrigade.Overworld.Components.PlayerSensorContactTimestamp),
        typeof(PhantomBrigade.Overworld.Components.PlayerWeather),
        typeof(PhantomBrigade.Overworld.Components.PositionDetectedLast),
        typeof(PhantomBrigade.Overworld.Components.PositionTarget),
        typeof(PhantomBrigade.Overworld.Components.PositionUnchecked),
        typeof(PhantomBrigade.Overworld.Components.PostCombatOverworldEntityID),
        typeof(PhantomBrigade.Overworld.Components.PreviousAIOrder),
        typeof(PhantomBrigade.Overworld.Components.Producer),
        typeof(PhantomBrigade.Overworld.Components.ProductionActive),
        typeof(PhantomBrigade.Overworld.Components.ProductionCountdown),
        typeof(PhantomBrigade.Overworld.Components.ProductionOutputStored),
        typeof(PhantomBrigade.Overworld.Components.ProvinceAtWar),
        typeof(PhantomBrigade.Overworld.Components.ProvinceAtWarCandidate),
        typeof(PhantomBrigade.Overworld.Components.ProvinceCurrent),
        typeof(PhantomBrigade.Overworld.Components.ProvinceDistances),
        typeof(PhantomBrigade.Overworld.Components.ProvinceEscalation),
        typeof(PhantomBrigade.Overworld.Components.ProvinceEscalationLevel),
        typeof(PhantomBrigade.Overworld.Components.ProvinceFactionApplicationRequest),
        typeof(PhantomBrigade.Overworld.Components.ProvinceLevel),
        typeof(PhantomBrigade.Overworld.Components.ProvinceLiberatedEventRefresh),
        typeof(PhantomBrigade.Overworld.Components.ProvinceOwnershipRefresh),
        typeof(PhantomBrigade.Overworld.Components.ProvinceResidentSpawnInfo),
        typeof(PhantomBrigade.Overworld.Components.ProvinceResidentStatic),
        typeof(PhantomBrigade.Overworld.Components.ProvinceSimulationAwake),
        typeof(PhantomBrigade.Overworld.Components.ProvinceSleepTimer),
        typeof(PhantomBrigade.Overworld.Components.ProvinceSpawnAvailability),
        typeof(PhantomBrigade.Overworld.Components.ProvinceSpawnOwner),
        typeof(PhantomBrigade.Overworld.Components.ProvinceTracked),
        typeof(PhantomBrigade.Overworld.Components.ProvinceWarCheckRequested),
        typeof(PhantomBrigade.Overworld.Components.RecaptureProgress),
        typeof(PhantomBrigade.Overworld.Components.RecaptureTimer),
        typeof(PhantomBrigade.Overworld.Components.Recognisable),
        typeof(PhantomBrigade.Overworld.Components.RecoveryCooldown),
        typeof(PhantomBrigade.Overworld.Components.ReinforcementCooldown),
        typeof(PhantomBrigade.Overworld.Components.ResponseSquad),
        typeof(PhantomBrigade.Overworld.Components.ResupplySite),
        typeof(PhantomBrigade.Overworld.Components.ResupplySiteActive),
        typeof(PhantomBrigade.Overworld.Components.RotateToFacing),
        typeof(PhantomBrigade.Overworld.Components.RotationDampingVelocity),
        typeof(PhantomBrigade.Overworld.Components.Selectable),
        typeof(PhantomBrigade.Overworld.Components.SelectedEntity),
        typeof(PhantomBrigade.Overworld.Components.SimulateOneFrame),
        typeof(PhantomBrigade.Overworld.Components.SimulationDeltaTime),
        typeof(PhantomBrigade.Overworld.Components.SimulationLockCountdown),
        typeof(PhantomBrigade.Overworld.Components.SimulationTime),
        typeof(PhantomBrigade.Overworld.Components.SimulationTimeScale),
        typeof(PhantomBrigade.Overworld.Components.SimulationTimeScaleBackUp),
        typeof(PhantomBrigade.Overworld.Components.StateMachineMessages),
        typeof(PhantomBrigade.Overworld.Components.TargetedBy),
        typeof(PhantomBrigade.Overworld.Components.TargetingAttemptRequest),
        typeof(PhantomBrigade.Overworld.Components.TimeOfDay),
        typeof(PhantomBrigade.Overworld.Components.TimeOfDayNight),
        typeof(PhantomBrigade.Overworld.Components.TimeOfDayRenderedLast),
        typeof(PhantomBrigade.Overworld.Components.TimeOfLastUpkeep),
        typeof(PhantomBrigade.Overworld.Components.Trackable),
        typeof(PhantomBrigade.Overworld.Components.TriggerEnter),
        typeof(PhantomBrigade.Overworld.Components.TriggerEventOtherEntity),
        typeof(PhantomBrigade.Overworld.Components.TriggerEventParentEntity),
        typeof(PhantomBrigade.Overworld.Components.TriggerExit),
        typeof(PhantomBrigade.Overworld.Components.WarBaseSpawningTimer),
        typeof(PhantomBrigade.Overworld.Components.WarObjective),
        typeof(PhantomBrigade.Overworld.Components.WarObjectiveDecisive),
        typeof(PhantomBrigade.Overworld.Components.WarObjectiveTimer),
        typeof(PhantomBrigade.Overworld.Components.WarScores)
    };
}
