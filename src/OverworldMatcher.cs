/// <summary>
/// Hands out cached Entitas matchers for OverworldEntity, one static property per component index
/// defined in OverworldComponentsLookup, plus four pass-through factories that combine indices or
/// matchers. Each property pairs with a private static backing field. The first read finds the
/// field null, builds an all-of matcher on that single index, attaches the lookup's component name
/// table, stores the result and returns it. Every later read returns that same stored instance. No
/// call order is required, because every field starts null and fills on first read. Callers needing
/// more than one component pass several of these properties, or raw indices, to AllOf or AnyOf.
/// </summary>
public sealed class OverworldMatcher {
    /// <summary>
    /// Backing store for AIAgent, like every _matcher field below. It is null until the matching
    /// getter first runs, and nothing in this class sets it back to null afterwards. Being static,
    /// one instance serves every caller in the process.
    /// </summary>
    static Entitas.IMatcher<OverworldEntity> _matcherAIAgent;
    /// <summary>
    /// Each field belongs to exactly one property of the same suffix. Renaming a component in the
    /// lookup means renaming both the field and its property, or the getter will read one field and
    /// write another.
    /// </summary>
    static Entitas.IMatcher<OverworldEntity> _matcherAIAgentTestPosition;
    static Entitas.IMatcher<OverworldEntity> _matcherAICommanderNotification;
    static Entitas.IMatcher<OverworldEntity> _matcherAIIntelSource;
    static Entitas.IMatcher<OverworldEntity> _matcherAIIntelTarget;
    static Entitas.IMatcher<OverworldEntity> _matcherAITargetable;
    static Entitas.IMatcher<OverworldEntity> _matcherAITargetableVisibilityMultiplier;
    static Entitas.IMatcher<OverworldEntity> _matcherAbilityRainSensorTime;
    static Entitas.IMatcher<OverworldEntity> _matcherActiveMovementMode;
    static Entitas.IMatcher<OverworldEntity> _matcherAgentAIState;
    static Entitas.IMatcher<OverworldEntity> _matcherAgentBehavior;
    static Entitas.IMatcher<OverworldEntity> _matcherAgentDataBlackboard;
    static Entitas.IMatcher<OverworldEntity> _matcherAgentEntityBlackboard;
    static Entitas.IMatcher<OverworldEntity> _matcherAgentStateMachine;
    static Entitas.IMatcher<OverworldEntity> _matcherAiControllable;
    static Entitas.IMatcher<OverworldEntity> _matcherAlliedScoreDecayTimer;
    static Entitas.IMatcher<OverworldEntity> _matcherAssaultSquad;
    static Entitas.IMatcher<OverworldEntity> _matcherAsset;
    static Entitas.IMatcher<OverworldEntity> _matcherAssetKey;
    static Entitas.IMatcher<OverworldEntity> _matcherAssetLink;
    static Entitas.IMatcher<OverworldEntity> _matcherBaseAbilitiesActive;
    static Entitas.IMatcher<OverworldEntity> _matcherBaseAbilitiesAvailable;
    static Entitas.IMatcher<OverworldEntity> _matcherBaseAbilitiesAvailableRefresh;
    static Entitas.IMatcher<OverworldEntity> _matcherBaseAbilitiesUnlocked;
    static Entitas.IMatcher<OverworldEntity> _matcherBaseAbilitiesUnlockedRefresh;
    static Entitas.IMatcher<OverworldEntity> _matcherBasePartsInstalled;
    static Entitas.IMatcher<OverworldEntity> _matcherBaseStats;
    static Entitas.IMatcher<OverworldEntity> _matcherBattleSite;
    static Entitas.IMatcher<OverworldEntity> _matcherBattleSiteSpawningTimer;
    static Entitas.IMatcher<OverworldEntity> _matcherBlip;
    static Entitas.IMatcher<OverworldEntity> _matcherCameraFocusRequest;
    static Entitas.IMatcher<OverworldEntity> _matcherCameraFollowTarget;
    static Entitas.IMatcher<OverworldEntity> _matcherCloaked;
    static Entitas.IMatcher<OverworldEntity> _matcherContextLinkPersistent;
    static Entitas.IMatcher<OverworldEntity> _matcherConvoySpawningTimer;
    static Entitas.IMatcher<OverworldEntity> _matcherConvoySquad;
    static Entitas.IMatcher<OverworldEntity> _matcherCurrentAIOrder;
    static Entitas.IMatcher<OverworldEntity> _matcherDataKeyOverworldEntityBlueprint;
    static Entitas.IMatcher<OverworldEntity> _matcherDataKeyOverworldProvince;
    static Entitas.IMatcher<OverworldEntity> _matcherDataLinkOverworldEntityBlueprint;
    static Entitas.IMatcher<OverworldEntity> _matcherDataLinkOverworldProvince;
    static Entitas.IMatcher<OverworldEntity> _matcherDeployed;
    static Entitas.IMatcher<OverworldEntity> _matcherDestinationEntity;
    static Entitas.IMatcher<OverworldEntity> _matcherDestinationNodeId;
    static Entitas.IMatcher<OverworldEntity> _matcherDestinationPosition;
    static Entitas.IMatcher<OverworldEntity> _matcherDestinationReached;
    static Entitas.IMatcher<OverworldEntity> _matcherDestroyed;
    static Entitas.IMatcher<OverworldEntity> _matcherDestroyedLater;
    static Entitas.IMatcher<OverworldEntity> _matcherDetectable;
    static Entitas.IMatcher<OverworldEntity> _matcherDirectionTarget;
    static Entitas.IMatcher<OverworldEntity> _matcherEntitySpawningManager;
    static Entitas.IMatcher<OverworldEntity> _matcherEventAvailabilityRefresh;
    static Entitas.IMatcher<OverworldEntity> _matcherEventEvaluationCooldownLong;
    static Entitas.IMatcher<OverworldEntity> _matcherEventEvaluationCooldownMedium;
    static Entitas.IMatcher<OverworldEntity> _matcherEventEvaluationCooldownShort;
    static Entitas.IMatcher<OverworldEntity> _matcherEventHistory;
    static Entitas.IMatcher<OverworldEntity> _matcherEventInProgressActorPilots;
    static Entitas.IMatcher<OverworldEntity> _matcherEventInProgressActorUnits;
    static Entitas.IMatcher<OverworldEntity> _matcherEventInProgressActorWorld;
    /// <summary>
    /// Declared after the EventInProgressActor fields rather than in strict alphabetical order.
    /// Field order has no effect, because each matcher's index comes from OverworldComponentsLookup
    /// and not from its position here.
    /// </summary>
    static Entitas.IMatcher<OverworldEntity> _matcherEventInProgress;
    static Entitas.IMatcher<OverworldEntity> _matcherEventInProgressPersistentLookup;
    static Entitas.IMatcher<OverworldEntity> _matcherEventInProgressSpawns;
    static Entitas.IMatcher<OverworldEntity> _matcherEventsAvailable;
    static Entitas.IMatcher<OverworldEntity> _matcherEventsCompleted;
    static Entitas.IMatcher<OverworldEntity> _matcherEventsEntered;
    static Entitas.IMatcher<OverworldEntity> _matcherExpirationTimer;
    static Entitas.IMatcher<OverworldEntity> _matcherFacing;
    static Entitas.IMatcher<OverworldEntity> _matcherGeneratedSite;
    static Entitas.IMatcher<OverworldEntity> _matcherGraphLoadRequest;
    static Entitas.IMatcher<OverworldEntity> _matcherHidden;
    static Entitas.IMatcher<OverworldEntity> _matcherHope;
    static Entitas.IMatcher<OverworldEntity> _matcherHoveredEntity;
    static Entitas.IMatcher<OverworldEntity> _matcherId;
    static Entitas.IMatcher<OverworldEntity> _matcherInPlayerInteractionRange;
    static Entitas.IMatcher<OverworldEntity> _matcherInPlayerVisionRange;
    static Entitas.IMatcher<OverworldEntity> _matcherInSecondaryInteraction;
    static Entitas.IMatcher<OverworldEntity> _matcherIntelLocked;
    static Entitas.IMatcher<OverworldEntity> _matcherInteractable;
    static Entitas.IMatcher<OverworldEntity> _matcherInteractingCurrently;
    static Entitas.IMatcher<OverworldEntity> _matcherInteractionCooldown;
    static Entitas.IMatcher<OverworldEntity> _matcherInteractionEventLock;
    static Entitas.IMatcher<OverworldEntity> _matcherLastKnownPlayerLocation;
    static Entitas.IMatcher<OverworldEntity> _matcherMovable;
    static Entitas.IMatcher<OverworldEntity> _matcherMovementAttemptRequest;
    static Entitas.IMatcher<OverworldEntity> _matcherMovementSpeedCurrent;
    static Entitas.IMatcher<OverworldEntity> _matcherMovementSpeedLimit;
    static Entitas.IMatcher<OverworldEntity> _matcherMovementSpeedMultiplier;
    static Entitas.IMatcher<OverworldEntity> _matcherMovementSpeedMultiplierTween;
    static Entitas.IMatcher<OverworldEntity> _matcherNameInternal;
    static Entitas.IMatcher<OverworldEntity> _matcherObjectIdentification;
    static Entitas.IMatcher<OverworldEntity> _matcherObservable;
    static Entitas.IMatcher<OverworldEntity> _matcherObserver;
    static Entitas.IMatcher<OverworldEntity> _matcherObserverVisionRangeMultiplier;
    static Entitas.IMatcher<OverworldEntity> _matcherOverworldAnyAssetListener;
    static Entitas.IMatcher<OverworldEntity> _matcherOverworldFacingListener;
    static Entitas.IMatcher<OverworldEntity> _matcherOverworldPositionListener;
    static Entitas.IMatcher<OverworldEntity> _matcherOverworldRotationListener;
    static Entitas.IMatcher<OverworldEntity> _matcherOverworldScaleListener;
    static Entitas.IMatcher<OverworldEntity> _matcherOverworldView;
    static Entitas.IMatcher<OverworldEntity> _matcherOverworldViewFromSquad;
    static Entitas.IMatcher<OverworldEntity> _matcherOverworldViewVariantIndex;
    static Entitas.IMatcher<OverworldEntity> _matcherPaintedAbilityTarget;
    static Entitas.IMatcher<OverworldEntity> _matcherParent;
    static Entitas.IMatcher<OverworldEntity> _matcherPathComplete;
    /// <summary>
    /// Path follows PathComplete here. The order is cosmetic, since each getter names its own index
    /// explicitly.
    /// </summary>
    static Entitas.IMatcher<OverworldEntity> _matcherPath;
    static Entitas.IMatcher<OverworldEntity> _matcherPathLength;
    static Entitas.IMatcher<OverworldEntity> _matcherPathRequestFailed;
    static Entitas.IMatcher<OverworldEntity> _matcherPathfindingLink;
    static Entitas.IMatcher<OverworldEntity> _matcherPathfindingRequest;
    static Entitas.IMatcher<OverworldEntity> _matcherPathfindingSeeker;
    static Entitas.IMatcher<OverworldEntity> _matcherPatrolSpawningTimer;
    static Entitas.IMatcher<OverworldEntity> _matcherPatrolSquad;
    static Entitas.IMatcher<OverworldEntity> _matcherPermanent;
    static Entitas.IMatcher<OverworldEntity> _matcherPlayerControllable;
    static Entitas.IMatcher<OverworldEntity> _matcherPlayerDetectionMeter;
    static Entitas.IMatcher<OverworldEntity> _matcherPlayerDetectionStatus;
    static Entitas.IMatcher<OverworldEntity> _matcherPlayerKnown;
    static Entitas.IMatcher<OverworldEntity> _matcherPlayerRecognized;
    static Entitas.IMatcher<OverworldEntity> _matcherPlayerSensorContactTimestamp;
    static Entitas.IMatcher<OverworldEntity> _matcherPlayerWeather;
    static Entitas.IMatcher<OverworldEntity> _matcherPosition;
    static Entitas.IMatcher<OverworldEntity> _matcherPositionDetectedLast;
    static Entitas.IMatcher<OverworldEntity> _matcherPositionTarget;
    static Entitas.IMatcher<OverworldEntity> _matcherPositionUnchecked;
    static Entitas.IMatcher<OverworldEntity> _matcherPostCombatOverworldEntityID;
    static Entitas.IMatcher<OverworldEntity> _matcherPreviousAIOrder;
    static Entitas.IMatcher<OverworldEntity> _matcherProducer;
    static Entitas.IMatcher<OverworldEntity> _matcherProductionActive;
    static Entitas.IMatcher<OverworldEntity> _matcherProductionCountdown;
    static Entitas.IMatcher<OverworldEntity> _matcherProductionOutputStored;
    static Entitas.IMatcher<OverworldEntity> _matcherProvinceAtWarCandidate;
    static Entitas.IMatcher<OverworldEntity> _matcherProvinceAtWar;
    static Entitas.IMatcher<OverworldEntity> _matcherProvinceCurrent;
    static Entitas.IMatcher<OverworldEntity> _matcherProvinceDistances;
    static Entitas.IMatcher<OverworldEntity> _matcherProvinceEscalation;
    static Entitas.IMatcher<OverworldEntity> _matcherProvinceEscalationLevel;
    static Entitas.IMatcher<OverworldEntity> _matcherProvinceFactionApplicationRequest;
    static Entitas.IMatcher<OverworldEntity> _matcherProvinceLevel;
    static Entitas.IMatcher<OverworldEntity> _matcherProvinceLiberatedEventRefresh;
    static Entitas.IMatcher<OverworldEntity> _matcherProvinceOwnershipRefresh;
    static Entitas.IMatcher<OverworldEntity> _matcherProvinceResidentSpawnInfo;
    static Entitas.IMatcher<OverworldEntity> _matcherProvinceResidentStatic;
    static Entitas.IMatcher<OverworldEntity> _matcherProvinceSimulationAwake;
    static Entitas.IMatcher<OverworldEntity> _matcherProvinceSleepTimer;
    static Entitas.IMatcher<OverworldEntity> _matcherProvinceSpawnAvailability;
    static Entitas.IMatcher<OverworldEntity> _matcherProvinceSpawnOwner;
    static Entitas.IMatcher<OverworldEntity> _matcherProvinceTracked;
    static Entitas.IMatcher<OverworldEntity> _matcherProvinceWarCheckRequested;
    static Entitas.IMatcher<OverworldEntity> _matcherRecaptureProgress;
    static Entitas.IMatcher<OverworldEntity> _matcherRecaptureTimer;
    static Entitas.IMatcher<OverworldEntity> _matcherRecognisable;
    static Entitas.IMatcher<OverworldEntity> _matcherRecoveryCooldown;
    static Entitas.IMatcher<OverworldEntity> _matcherReinforcementCooldown;
    static Entitas.IMatcher<OverworldEntity> _matcherResponseSquad;
    static Entitas.IMatcher<OverworldEntity> _matcherResupplySiteActive;
    static Entitas.IMatcher<OverworldEntity> _matcherResupplySite;
    static Entitas.IMatcher<OverworldEntity> _matcherRotateToFacing;
    static Entitas.IMatcher<OverworldEntity> _matcherRotation;
    static Entitas.IMatcher<OverworldEntity> _matcherRotationDampingVelocity;
    static Entitas.IMatcher<OverworldEntity> _matcherScale;
    static Entitas.IMatcher<OverworldEntity> _matcherSelectable;
    static Entitas.IMatcher<OverworldEntity> _matcherSelectedEntity;
    static Entitas.IMatcher<OverworldEntity> _matcherSimulateOneFrame;
    static Entitas.IMatcher<OverworldEntity> _matcherSimulationDeltaTime;
    static Entitas.IMatcher<OverworldEntity> _matcherSimulationLockCountdown;
    static Entitas.IMatcher<OverworldEntity> _matcherSimulationTime;
    static Entitas.IMatcher<OverworldEntity> _matcherSimulationTimeScaleBackUp;
    static Entitas.IMatcher<OverworldEntity> _matcherSimulationTimeScale;
    static Entitas.IMatcher<OverworldEntity> _matcherStateMachineMessages;
    static Entitas.IMatcher<OverworldEntity> _matcherTargetedBy;
    static Entitas.IMatcher<OverworldEntity> _matcherTargetingAttemptRequest;
    static Entitas.IMatcher<OverworldEntity> _matcherTimeOfDay;
    static Entitas.IMatcher<OverworldEntity> _matcherTimeOfDayNight;
    static Entitas.IMatcher<OverworldEntity> _matcherTimeOfDayRenderedLast;
    static Entitas.IMatcher<OverworldEntity> _matcherTimeOfLastUpkeep;
    static Entitas.IMatcher<OverworldEntity> _matcherTrackable;
    static Entitas.IMatcher<OverworldEntity> _matcherTransformLink;
    static Entitas.IMatcher<OverworldEntity> _matcherTriggerEnter;
    static Entitas.IMatcher<OverworldEntity> _matcherTriggerEventOtherEntity;
    static Entitas.IMatcher<OverworldEntity> _matcherTriggerEventParentEntity;
    static Entitas.IMatcher<OverworldEntity> _matcherTriggerExit;
    static Entitas.IMatcher<OverworldEntity> _matcherWarBaseSpawningTimer;
    static Entitas.IMatcher<OverworldEntity> _matcherWarObjective;
    static Entitas.IMatcher<OverworldEntity> _matcherWarObjectiveDecisive;
    static Entitas.IMatcher<OverworldEntity> _matcherWarObjectiveTimer;
    static Entitas.IMatcher<OverworldEntity> _matcherWarScores;

    /// <summary>
    /// Matches every entity that holds the component at OverworldComponentsLookup.AIAgent, whatever
    /// other components it also carries. The instance is built on the first read and reused on each
    /// read after that.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> AIAgent {
        get {
            // A null field means this is the first read. Once the field is assigned, the block is
            // skipped and no further matcher is allocated for this property.
            if (_matcherAIAgent == null) {
                // Matcher.AllOf returns an interface type, so it is cast to the concrete Matcher
                // class. Only that class exposes the componentNames member assigned on the next
                // line. With a single index, an entity matches as soon as it holds that one
                // component.
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.AIAgent);
                // Supplies the lookup's name table, so the matcher's text form shows component
                // names instead of bare index numbers. Matching itself depends only on the index.
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                // Stores the fully configured matcher. Only after this assignment do later reads
                // take the fast path.
                _matcherAIAgent = matcher;
            }

            // Returns the cached instance. Two reads of AIAgent therefore give reference-equal
            // objects.
            return _matcherAIAgent;
        }
    }

    /// <summary>
    /// Single-index matcher on OverworldComponentsLookup.AIAgentTestPosition. An entity holding
    /// both AIAgent and AIAgentTestPosition matches this matcher and AIAgent alike, because each
    /// one checks only its own index.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> AIAgentTestPosition {
        get {
            if (_matcherAIAgentTestPosition == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.AIAgentTestPosition);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherAIAgentTestPosition = matcher;
            }

            return _matcherAIAgentTestPosition;
        }
    }

    /// <summary>
    /// Selects entities holding the AICommanderNotification component. The matcher is allocated
    /// once, on the first read, and kept in _matcherAICommanderNotification for every later read.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> AICommanderNotification {
        get {
            if (_matcherAICommanderNotification == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.AICommanderNotification);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherAICommanderNotification = matcher;
            }

            return _matcherAICommanderNotification;
        }
    }

    /// <summary>
    /// Requires the AIIntelSource index only. To require both a source and a target, pass this and
    /// AIIntelTarget to AllOf.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> AIIntelSource {
        get {
            if (_matcherAIIntelSource == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.AIIntelSource);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherAIIntelSource = matcher;
            }

            return _matcherAIIntelSource;
        }
    }

    /// <summary>
    /// Matches on OverworldComponentsLookup.AIIntelTarget alone. It is separate from AIIntelSource,
    /// so an entity holding only the source component is excluded here.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> AIIntelTarget {
        get {
            if (_matcherAIIntelTarget == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.AIIntelTarget);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherAIIntelTarget = matcher;
            }

            return _matcherAIIntelTarget;
        }
    }

    /// <summary>
    /// Lazily built matcher for the AITargetable index. An entity that also holds
    /// AITargetableVisibilityMultiplier still matches, since extra components never disqualify an
    /// all-of matcher.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> AITargetable {
        get {
            if (_matcherAITargetable == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.AITargetable);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherAITargetable = matcher;
            }

            return _matcherAITargetable;
        }
    }

    /// <summary>
    /// Matches entities holding AITargetableVisibilityMultiplier. That is its own index, so an
    /// entity holding only AITargetable does not match here.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> AITargetableVisibilityMultiplier {
        get {
            if (_matcherAITargetableVisibilityMultiplier == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.AITargetableVisibilityMultiplier);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherAITargetableVisibilityMultiplier = matcher;
            }

            return _matcherAITargetableVisibilityMultiplier;
        }
    }

    /// <summary>
    /// Matcher on the AbilityRainSensorTime index, cached after its first construction. The
    /// component name table is attached so the matcher prints readable names.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> AbilityRainSensorTime {
        get {
            if (_matcherAbilityRainSensorTime == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.AbilityRainSensorTime);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherAbilityRainSensorTime = matcher;
            }

            return _matcherAbilityRainSensorTime;
        }
    }

    /// <summary>
    /// Selects entities carrying ActiveMovementMode. The getter returns an IMatcher, so adding
    /// exclusions means going through the AllOf factory at the bottom of the class, which returns a
    /// chainable all-of matcher.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> ActiveMovementMode {
        get {
            if (_matcherActiveMovementMode == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.ActiveMovementMode);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherActiveMovementMode = matcher;
            }

            return _matcherActiveMovementMode;
        }
    }

    /// <summary>
    /// Single-component matcher for AgentAIState. The first read allocates it; later reads return
    /// the same object without rebuilding.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> AgentAIState {
        get {
            if (_matcherAgentAIState == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.AgentAIState);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherAgentAIState = matcher;
            }

            return _matcherAgentAIState;
        }
    }

    /// <summary>
    /// Matches any entity holding the AgentBehavior component, regardless of what else it holds.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> AgentBehavior {
        get {
            if (_matcherAgentBehavior == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.AgentBehavior);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherAgentBehavior = matcher;
            }

            return _matcherAgentBehavior;
        }
    }

    /// <summary>
    /// Matcher for AgentDataBlackboard. It is distinct from AgentEntityBlackboard: each checks only
    /// its own index, so an entity with one blackboard component matches just one of the two.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> AgentDataBlackboard {
        get {
            if (_matcherAgentDataBlackboard == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.AgentDataBlackboard);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherAgentDataBlackboard = matcher;
            }

            return _matcherAgentDataBlackboard;
        }
    }

    /// <summary>
    /// Matches on AgentEntityBlackboard. To match entities that hold either blackboard, pass this
    /// and AgentDataBlackboard to AnyOf.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> AgentEntityBlackboard {
        get {
            if (_matcherAgentEntityBlackboard == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.AgentEntityBlackboard);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherAgentEntityBlackboard = matcher;
            }

            return _matcherAgentEntityBlackboard;
        }
    }

    /// <summary>
    /// Built lazily on the AgentStateMachine index and cached in _matcherAgentStateMachine.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> AgentStateMachine {
        get {
            if (_matcherAgentStateMachine == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.AgentStateMachine);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherAgentStateMachine = matcher;
            }

            return _matcherAgentStateMachine;
        }
    }

    /// <summary>
    /// Matcher for the AiControllable index, spelled as it stands in the lookup. It is a separate
    /// index from PlayerControllable, so the two matchers select independently.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> AiControllable {
        get {
            if (_matcherAiControllable == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.AiControllable);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherAiControllable = matcher;
            }

            return _matcherAiControllable;
        }
    }

    /// <summary>
    /// Selects entities with AlliedScoreDecayTimer. The cached instance is reused, so callers never
    /// trigger repeated allocations.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> AlliedScoreDecayTimer {
        get {
            if (_matcherAlliedScoreDecayTimer == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.AlliedScoreDecayTimer);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherAlliedScoreDecayTimer = matcher;
            }

            return _matcherAlliedScoreDecayTimer;
        }
    }

    /// <summary>
    /// Matches on the AssaultSquad index only. Other squad kinds such as ConvoySquad or PatrolSquad
    /// use their own indices and are not matched here.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> AssaultSquad {
        get {
            if (_matcherAssaultSquad == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.AssaultSquad);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherAssaultSquad = matcher;
            }

            return _matcherAssaultSquad;
        }
    }

    /// <summary>
    /// Matcher for the Asset component. Asset, AssetKey and AssetLink are three separate indices,
    /// so this one ignores whether the other two are present.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> Asset {
        get {
            if (_matcherAsset == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.Asset);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherAsset = matcher;
            }

            return _matcherAsset;
        }
    }

    /// <summary>
    /// Matches entities holding AssetKey. The instance is constructed on the first read only.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> AssetKey {
        get {
            if (_matcherAssetKey == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.AssetKey);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherAssetKey = matcher;
            }

            return _matcherAssetKey;
        }
    }

    /// <summary>
    /// Single-index matcher for AssetLink. For an entity that has AssetKey but no AssetLink,
    /// AssetKey matches and this matcher does not.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> AssetLink {
        get {
            if (_matcherAssetLink == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.AssetLink);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherAssetLink = matcher;
            }

            return _matcherAssetLink;
        }
    }

    /// <summary>
    /// Matches on BaseAbilitiesActive. It does not imply or require BaseAbilitiesAvailable or
    /// BaseAbilitiesUnlocked, which have their own matchers.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> BaseAbilitiesActive {
        get {
            if (_matcherBaseAbilitiesActive == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.BaseAbilitiesActive);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherBaseAbilitiesActive = matcher;
            }

            return _matcherBaseAbilitiesActive;
        }
    }

    /// <summary>
    /// Selects entities holding BaseAbilitiesAvailable. The name table attached on first build
    /// keeps diagnostics readable.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> BaseAbilitiesAvailable {
        get {
            if (_matcherBaseAbilitiesAvailable == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.BaseAbilitiesAvailable);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherBaseAbilitiesAvailable = matcher;
            }

            return _matcherBaseAbilitiesAvailable;
        }
    }

    /// <summary>
    /// Matcher for BaseAbilitiesAvailableRefresh. It is a separate index from
    /// BaseAbilitiesAvailable, so holding the refresh component alone is enough to match here.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> BaseAbilitiesAvailableRefresh {
        get {
            if (_matcherBaseAbilitiesAvailableRefresh == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.BaseAbilitiesAvailableRefresh);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherBaseAbilitiesAvailableRefresh = matcher;
            }

            return _matcherBaseAbilitiesAvailableRefresh;
        }
    }

    /// <summary>
    /// Matches the BaseAbilitiesUnlocked index. It is built once, then returned from
    /// _matcherBaseAbilitiesUnlocked on every read.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> BaseAbilitiesUnlocked {
        get {
            if (_matcherBaseAbilitiesUnlocked == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.BaseAbilitiesUnlocked);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherBaseAbilitiesUnlocked = matcher;
            }

            return _matcherBaseAbilitiesUnlocked;
        }
    }

    /// <summary>
    /// Single-index matcher for BaseAbilitiesUnlockedRefresh. To match entities that hold both this
    /// and BaseAbilitiesUnlocked, pass both properties to AllOf.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> BaseAbilitiesUnlockedRefresh {
        get {
            if (_matcherBaseAbilitiesUnlockedRefresh == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.BaseAbilitiesUnlockedRefresh);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherBaseAbilitiesUnlockedRefresh = matcher;
            }

            return _matcherBaseAbilitiesUnlockedRefresh;
        }
    }

    /// <summary>
    /// Matches entities carrying BasePartsInstalled, with any other components allowed.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> BasePartsInstalled {
        get {
            if (_matcherBasePartsInstalled == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.BasePartsInstalled);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherBasePartsInstalled = matcher;
            }

            return _matcherBasePartsInstalled;
        }
    }

    /// <summary>
    /// Matcher for the BaseStats index, lazily created and cached for the life of the process.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> BaseStats {
        get {
            if (_matcherBaseStats == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.BaseStats);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherBaseStats = matcher;
            }

            return _matcherBaseStats;
        }
    }

    /// <summary>
    /// Selects entities holding BattleSite. BattleSiteSpawningTimer is a different index and is not
    /// required.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> BattleSite {
        get {
            if (_matcherBattleSite == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.BattleSite);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherBattleSite = matcher;
            }

            return _matcherBattleSite;
        }
    }

    /// <summary>
    /// Matches on BattleSiteSpawningTimer alone. An entity holding both this and BattleSite matches
    /// this matcher and BattleSite alike.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> BattleSiteSpawningTimer {
        get {
            if (_matcherBattleSiteSpawningTimer == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.BattleSiteSpawningTimer);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherBattleSiteSpawningTimer = matcher;
            }

            return _matcherBattleSiteSpawningTimer;
        }
    }

    /// <summary>
    /// Matcher for the Blip index, allocated on first read.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> Blip {
        get {
            if (_matcherBlip == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.Blip);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherBlip = matcher;
            }

            return _matcherBlip;
        }
    }

    /// <summary>
    /// Selects entities with CameraFocusRequest. The getter reads the index from
    /// OverworldComponentsLookup, so a renumbered lookup is picked up without changes here.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> CameraFocusRequest {
        get {
            if (_matcherCameraFocusRequest == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.CameraFocusRequest);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherCameraFocusRequest = matcher;
            }

            return _matcherCameraFocusRequest;
        }
    }

    /// <summary>
    /// Matches the CameraFollowTarget index. Its cached instance is reference-equal across reads.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> CameraFollowTarget {
        get {
            if (_matcherCameraFollowTarget == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.CameraFollowTarget);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherCameraFollowTarget = matcher;
            }

            return _matcherCameraFollowTarget;
        }
    }

    /// <summary>
    /// Single-component matcher for Cloaked, built lazily and kept in _matcherCloaked.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> Cloaked {
        get {
            if (_matcherCloaked == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.Cloaked);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherCloaked = matcher;
            }

            return _matcherCloaked;
        }
    }

    /// <summary>
    /// Matches entities holding ContextLinkPersistent, whatever else they hold.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> ContextLinkPersistent {
        get {
            if (_matcherContextLinkPersistent == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.ContextLinkPersistent);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherContextLinkPersistent = matcher;
            }

            return _matcherContextLinkPersistent;
        }
    }

    /// <summary>
    /// Matcher for ConvoySpawningTimer. It is distinct from ConvoySquad, so each index is matched
    /// independently.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> ConvoySpawningTimer {
        get {
            if (_matcherConvoySpawningTimer == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.ConvoySpawningTimer);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherConvoySpawningTimer = matcher;
            }

            return _matcherConvoySpawningTimer;
        }
    }

    /// <summary>
    /// Selects entities holding ConvoySquad. To match any squad kind, pass this, AssaultSquad,
    /// PatrolSquad and ResponseSquad to AnyOf.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> ConvoySquad {
        get {
            if (_matcherConvoySquad == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.ConvoySquad);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherConvoySquad = matcher;
            }

            return _matcherConvoySquad;
        }
    }

    /// <summary>
    /// Matcher for CurrentAIOrder. PreviousAIOrder is a separate index, so an entity holding only
    /// the previous order is excluded here.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> CurrentAIOrder {
        get {
            if (_matcherCurrentAIOrder == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.CurrentAIOrder);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherCurrentAIOrder = matcher;
            }

            return _matcherCurrentAIOrder;
        }
    }

    /// <summary>
    /// Matches on DataKeyOverworldEntityBlueprint. The key and link variants are separate indices,
    /// so this ignores DataLinkOverworldEntityBlueprint.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> DataKeyOverworldEntityBlueprint {
        get {
            if (_matcherDataKeyOverworldEntityBlueprint == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.DataKeyOverworldEntityBlueprint);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherDataKeyOverworldEntityBlueprint = matcher;
            }

            return _matcherDataKeyOverworldEntityBlueprint;
        }
    }

    /// <summary>
    /// Single-index matcher for DataKeyOverworldProvince, built on first access.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> DataKeyOverworldProvince {
        get {
            if (_matcherDataKeyOverworldProvince == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.DataKeyOverworldProvince);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherDataKeyOverworldProvince = matcher;
            }

            return _matcherDataKeyOverworldProvince;
        }
    }

    /// <summary>
    /// Selects entities holding DataLinkOverworldEntityBlueprint. An entity with the key but not
    /// the link matches the DataKey matcher only.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> DataLinkOverworldEntityBlueprint {
        get {
            if (_matcherDataLinkOverworldEntityBlueprint == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.DataLinkOverworldEntityBlueprint);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherDataLinkOverworldEntityBlueprint = matcher;
            }

            return _matcherDataLinkOverworldEntityBlueprint;
        }
    }

    /// <summary>
    /// Matcher for DataLinkOverworldProvince. To require both key and link, pass it together with
    /// DataKeyOverworldProvince to AllOf.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> DataLinkOverworldProvince {
        get {
            if (_matcherDataLinkOverworldProvince == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.DataLinkOverworldProvince);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherDataLinkOverworldProvince = matcher;
            }

            return _matcherDataLinkOverworldProvince;
        }
    }

    /// <summary>
    /// Matches entities holding Deployed, cached after its first build.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> Deployed {
        get {
            if (_matcherDeployed == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.Deployed);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherDeployed = matcher;
            }

            return _matcherDeployed;
        }
    }

    /// <summary>
    /// Matcher for DestinationEntity. DestinationNodeId and DestinationPosition are different
    /// indices and are not consulted.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> DestinationEntity {
        get {
            if (_matcherDestinationEntity == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.DestinationEntity);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherDestinationEntity = matcher;
            }

            return _matcherDestinationEntity;
        }
    }

    /// <summary>
    /// Selects entities with DestinationNodeId. The matcher is created once and reused afterwards.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> DestinationNodeId {
        get {
            if (_matcherDestinationNodeId == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.DestinationNodeId);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherDestinationNodeId = matcher;
            }

            return _matcherDestinationNodeId;
        }
    }

    /// <summary>
    /// Matches on DestinationPosition alone. For entities holding any of the three destination
    /// components, pass DestinationEntity, DestinationNodeId and this to AnyOf.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> DestinationPosition {
        get {
            if (_matcherDestinationPosition == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.DestinationPosition);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherDestinationPosition = matcher;
            }

            return _matcherDestinationPosition;
        }
    }

    /// <summary>
    /// Single-index matcher for DestinationReached, built lazily.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> DestinationReached {
        get {
            if (_matcherDestinationReached == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.DestinationReached);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherDestinationReached = matcher;
            }

            return _matcherDestinationReached;
        }
    }

    /// <summary>
    /// Matcher for Destroyed. DestroyedLater is its own index, so an entity holding only
    /// DestroyedLater does not match here.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> Destroyed {
        get {
            if (_matcherDestroyed == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.Destroyed);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherDestroyed = matcher;
            }

            return _matcherDestroyed;
        }
    }

    /// <summary>
    /// Selects entities with DestroyedLater, independently of whether Destroyed is present.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> DestroyedLater {
        get {
            if (_matcherDestroyedLater == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.DestroyedLater);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherDestroyedLater = matcher;
            }

            return _matcherDestroyedLater;
        }
    }

    /// <summary>
    /// Matches entities holding Detectable. The name table is attached so printed matchers list the
    /// component by name.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> Detectable {
        get {
            if (_matcherDetectable == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.Detectable);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherDetectable = matcher;
            }

            return _matcherDetectable;
        }
    }

    /// <summary>
    /// Matcher for the DirectionTarget index, cached in _matcherDirectionTarget after the first
    /// read.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> DirectionTarget {
        get {
            if (_matcherDirectionTarget == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.DirectionTarget);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherDirectionTarget = matcher;
            }

            return _matcherDirectionTarget;
        }
    }

    /// <summary>
    /// Selects entities holding EntitySpawningManager, with any other components allowed.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> EntitySpawningManager {
        get {
            if (_matcherEntitySpawningManager == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.EntitySpawningManager);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherEntitySpawningManager = matcher;
            }

            return _matcherEntitySpawningManager;
        }
    }

    /// <summary>
    /// Matcher for EventAvailabilityRefresh. It is separate from EventsAvailable, so the two never
    /// match on each other's component.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> EventAvailabilityRefresh {
        get {
            if (_matcherEventAvailabilityRefresh == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.EventAvailabilityRefresh);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherEventAvailabilityRefresh = matcher;
            }

            return _matcherEventAvailabilityRefresh;
        }
    }

    /// <summary>
    /// Matches on EventEvaluationCooldownLong only. The Medium and Short cooldowns have their own
    /// indices and matchers.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> EventEvaluationCooldownLong {
        get {
            if (_matcherEventEvaluationCooldownLong == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.EventEvaluationCooldownLong);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherEventEvaluationCooldownLong = matcher;
            }

            return _matcherEventEvaluationCooldownLong;
        }
    }

    /// <summary>
    /// Single-index matcher for EventEvaluationCooldownMedium, built on its first read.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> EventEvaluationCooldownMedium {
        get {
            if (_matcherEventEvaluationCooldownMedium == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.EventEvaluationCooldownMedium);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherEventEvaluationCooldownMedium = matcher;
            }

            return _matcherEventEvaluationCooldownMedium;
        }
    }

    /// <summary>
    /// Selects entities with EventEvaluationCooldownShort. To catch any of the three cooldowns,
    /// pass this, Medium and Long to AnyOf.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> EventEvaluationCooldownShort {
        get {
            if (_matcherEventEvaluationCooldownShort == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.EventEvaluationCooldownShort);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherEventEvaluationCooldownShort = matcher;
            }

            return _matcherEventEvaluationCooldownShort;
        }
    }

    /// <summary>
    /// Matcher for the EventHistory index, reused after it is first created.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> EventHistory {
        get {
            if (_matcherEventHistory == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.EventHistory);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherEventHistory = matcher;
            }

            return _matcherEventHistory;
        }
    }

    /// <summary>
    /// Matches entities holding EventInProgressActorPilots. Holding it does not make an entity
    /// match EventInProgress, which is a separate index.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> EventInProgressActorPilots {
        get {
            if (_matcherEventInProgressActorPilots == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.EventInProgressActorPilots);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherEventInProgressActorPilots = matcher;
            }

            return _matcherEventInProgressActorPilots;
        }
    }

    /// <summary>
    /// Matcher for EventInProgressActorUnits, built lazily and cached.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> EventInProgressActorUnits {
        get {
            if (_matcherEventInProgressActorUnits == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.EventInProgressActorUnits);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherEventInProgressActorUnits = matcher;
            }

            return _matcherEventInProgressActorUnits;
        }
    }

    /// <summary>
    /// Selects entities holding EventInProgressActorWorld, whatever else they carry.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> EventInProgressActorWorld {
        get {
            if (_matcherEventInProgressActorWorld == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.EventInProgressActorWorld);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherEventInProgressActorWorld = matcher;
            }

            return _matcherEventInProgressActorWorld;
        }
    }

    /// <summary>
    /// Matches on the EventInProgress index. To require it together with EventInProgressSpawns,
    /// pass both to AllOf.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> EventInProgress {
        get {
            if (_matcherEventInProgress == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.EventInProgress);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherEventInProgress = matcher;
            }

            return _matcherEventInProgress;
        }
    }

    /// <summary>
    /// Matcher for EventInProgressPersistentLookup, allocated on the first read only.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> EventInProgressPersistentLookup {
        get {
            if (_matcherEventInProgressPersistentLookup == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.EventInProgressPersistentLookup);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherEventInProgressPersistentLookup = matcher;
            }

            return _matcherEventInProgressPersistentLookup;
        }
    }

    /// <summary>
    /// Single-component matcher for EventInProgressSpawns.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> EventInProgressSpawns {
        get {
            if (_matcherEventInProgressSpawns == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.EventInProgressSpawns);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherEventInProgressSpawns = matcher;
            }

            return _matcherEventInProgressSpawns;
        }
    }

    /// <summary>
    /// Selects entities holding EventsAvailable. EventsCompleted and EventsEntered are separate
    /// indices and are not required.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> EventsAvailable {
        get {
            if (_matcherEventsAvailable == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.EventsAvailable);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherEventsAvailable = matcher;
            }

            return _matcherEventsAvailable;
        }
    }

    /// <summary>
    /// Matcher for EventsCompleted, cached after the first build.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> EventsCompleted {
        get {
            if (_matcherEventsCompleted == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.EventsCompleted);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherEventsCompleted = matcher;
            }

            return _matcherEventsCompleted;
        }
    }

    /// <summary>
    /// Matches on EventsEntered alone. An entity holding both this and EventsCompleted matches both
    /// matchers.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> EventsEntered {
        get {
            if (_matcherEventsEntered == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.EventsEntered);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherEventsEntered = matcher;
            }

            return _matcherEventsEntered;
        }
    }

    /// <summary>
    /// Matcher for ExpirationTimer, created on first read and returned unchanged afterwards.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> ExpirationTimer {
        get {
            if (_matcherExpirationTimer == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.ExpirationTimer);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherExpirationTimer = matcher;
            }

            return _matcherExpirationTimer;
        }
    }

    /// <summary>
    /// Selects entities holding Facing. It is a separate index from RotateToFacing and from
    /// OverworldFacingListener.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> Facing {
        get {
            if (_matcherFacing == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.Facing);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherFacing = matcher;
            }

            return _matcherFacing;
        }
    }

    /// <summary>
    /// Matcher for the GeneratedSite index.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> GeneratedSite {
        get {
            if (_matcherGeneratedSite == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.GeneratedSite);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherGeneratedSite = matcher;
            }

            return _matcherGeneratedSite;
        }
    }

    /// <summary>
    /// Matches entities with GraphLoadRequest, built once and cached.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> GraphLoadRequest {
        get {
            if (_matcherGraphLoadRequest == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.GraphLoadRequest);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherGraphLoadRequest = matcher;
            }

            return _matcherGraphLoadRequest;
        }
    }

    /// <summary>
    /// Single-index matcher for Hidden. An entity also holding Cloaked still matches, since extra
    /// components never disqualify an all-of matcher.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> Hidden {
        get {
            if (_matcherHidden == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.Hidden);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherHidden = matcher;
            }

            return _matcherHidden;
        }
    }

    /// <summary>
    /// Matcher on the Hope index, as named in the lookup, cached after its first read.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> Hope {
        get {
            if (_matcherHope == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.Hope);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherHope = matcher;
            }

            return _matcherHope;
        }
    }

    /// <summary>
    /// Selects entities holding HoveredEntity. SelectedEntity is a separate index.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> HoveredEntity {
        get {
            if (_matcherHoveredEntity == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.HoveredEntity);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherHoveredEntity = matcher;
            }

            return _matcherHoveredEntity;
        }
    }

    /// <summary>
    /// Matcher for the Id index. It does not read the component's value, only whether the component
    /// is present.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> Id {
        get {
            if (_matcherId == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.Id);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherId = matcher;
            }

            return _matcherId;
        }
    }

    /// <summary>
    /// Matches entities holding InPlayerInteractionRange. InPlayerVisionRange is a different index.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> InPlayerInteractionRange {
        get {
            if (_matcherInPlayerInteractionRange == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.InPlayerInteractionRange);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherInPlayerInteractionRange = matcher;
            }

            return _matcherInPlayerInteractionRange;
        }
    }

    /// <summary>
    /// Matcher for InPlayerVisionRange. To require both range components, pass this and
    /// InPlayerInteractionRange to AllOf.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> InPlayerVisionRange {
        get {
            if (_matcherInPlayerVisionRange == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.InPlayerVisionRange);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherInPlayerVisionRange = matcher;
            }

            return _matcherInPlayerVisionRange;
        }
    }

    /// <summary>
    /// Selects entities carrying InSecondaryInteraction.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> InSecondaryInteraction {
        get {
            if (_matcherInSecondaryInteraction == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.InSecondaryInteraction);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherInSecondaryInteraction = matcher;
            }

            return _matcherInSecondaryInteraction;
        }
    }

    /// <summary>
    /// Single-index matcher for IntelLocked, lazily constructed.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> IntelLocked {
        get {
            if (_matcherIntelLocked == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.IntelLocked);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherIntelLocked = matcher;
            }

            return _matcherIntelLocked;
        }
    }

    /// <summary>
    /// Matches on Interactable alone. InteractingCurrently, InteractionCooldown and
    /// InteractionEventLock each need their own matcher.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> Interactable {
        get {
            if (_matcherInteractable == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.Interactable);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherInteractable = matcher;
            }

            return _matcherInteractable;
        }
    }

    /// <summary>
    /// Matcher for InteractingCurrently, built once and reused.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> InteractingCurrently {
        get {
            if (_matcherInteractingCurrently == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.InteractingCurrently);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherInteractingCurrently = matcher;
            }

            return _matcherInteractingCurrently;
        }
    }

    /// <summary>
    /// Selects entities holding InteractionCooldown, whatever else they hold.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> InteractionCooldown {
        get {
            if (_matcherInteractionCooldown == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.InteractionCooldown);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherInteractionCooldown = matcher;
            }

            return _matcherInteractionCooldown;
        }
    }

    /// <summary>
    /// Matcher for InteractionEventLock, cached in _matcherInteractionEventLock.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> InteractionEventLock {
        get {
            if (_matcherInteractionEventLock == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.InteractionEventLock);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherInteractionEventLock = matcher;
            }

            return _matcherInteractionEventLock;
        }
    }

    /// <summary>
    /// Matches entities holding LastKnownPlayerLocation. The index comes from
    /// OverworldComponentsLookup at first build.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> LastKnownPlayerLocation {
        get {
            if (_matcherLastKnownPlayerLocation == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.LastKnownPlayerLocation);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherLastKnownPlayerLocation = matcher;
            }

            return _matcherLastKnownPlayerLocation;
        }
    }

    /// <summary>
    /// Matcher for Movable. MovementAttemptRequest and the speed components use other indices.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> Movable {
        get {
            if (_matcherMovable == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.Movable);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherMovable = matcher;
            }

            return _matcherMovable;
        }
    }

    /// <summary>
    /// Selects entities with MovementAttemptRequest, built lazily.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> MovementAttemptRequest {
        get {
            if (_matcherMovementAttemptRequest == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.MovementAttemptRequest);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherMovementAttemptRequest = matcher;
            }

            return _matcherMovementAttemptRequest;
        }
    }

    /// <summary>
    /// Matcher for MovementSpeedCurrent. An entity holding MovementSpeedCurrent and
    /// MovementSpeedLimit matches both matchers, while one holding only the limit matches
    /// MovementSpeedLimit alone.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> MovementSpeedCurrent {
        get {
            if (_matcherMovementSpeedCurrent == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.MovementSpeedCurrent);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherMovementSpeedCurrent = matcher;
            }

            return _matcherMovementSpeedCurrent;
        }
    }

    /// <summary>
    /// Single-index matcher for MovementSpeedLimit.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> MovementSpeedLimit {
        get {
            if (_matcherMovementSpeedLimit == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.MovementSpeedLimit);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherMovementSpeedLimit = matcher;
            }

            return _matcherMovementSpeedLimit;
        }
    }

    /// <summary>
    /// Matches on MovementSpeedMultiplier. MovementSpeedMultiplierTween is its own index and is not
    /// implied.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> MovementSpeedMultiplier {
        get {
            if (_matcherMovementSpeedMultiplier == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.MovementSpeedMultiplier);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherMovementSpeedMultiplier = matcher;
            }

            return _matcherMovementSpeedMultiplier;
        }
    }

    /// <summary>
    /// Matcher for MovementSpeedMultiplierTween. To require it together with the plain multiplier,
    /// pass both to AllOf.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> MovementSpeedMultiplierTween {
        get {
            if (_matcherMovementSpeedMultiplierTween == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.MovementSpeedMultiplierTween);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherMovementSpeedMultiplierTween = matcher;
            }

            return _matcherMovementSpeedMultiplierTween;
        }
    }

    /// <summary>
    /// Selects entities holding NameInternal, cached after the first read.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> NameInternal {
        get {
            if (_matcherNameInternal == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.NameInternal);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherNameInternal = matcher;
            }

            return _matcherNameInternal;
        }
    }

    /// <summary>
    /// Matcher for ObjectIdentification, allocated once.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> ObjectIdentification {
        get {
            if (_matcherObjectIdentification == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.ObjectIdentification);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherObjectIdentification = matcher;
            }

            return _matcherObjectIdentification;
        }
    }

    /// <summary>
    /// Matches entities holding Observable. Observer is a different index, so an entity holding
    /// only Observer does not match here.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> Observable {
        get {
            if (_matcherObservable == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.Observable);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherObservable = matcher;
            }

            return _matcherObservable;
        }
    }

    /// <summary>
    /// Matcher for Observer. ObserverVisionRangeMultiplier is separate and not required.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> Observer {
        get {
            if (_matcherObserver == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.Observer);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherObserver = matcher;
            }

            return _matcherObserver;
        }
    }

    /// <summary>
    /// Selects entities with ObserverVisionRangeMultiplier, independently of Observer.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> ObserverVisionRangeMultiplier {
        get {
            if (_matcherObserverVisionRangeMultiplier == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.ObserverVisionRangeMultiplier);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherObserverVisionRangeMultiplier = matcher;
            }

            return _matcherObserverVisionRangeMultiplier;
        }
    }

    /// <summary>
    /// Matcher for OverworldAnyAssetListener. It is a separate index from Asset, so it matches on
    /// the listener component alone.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> OverworldAnyAssetListener {
        get {
            if (_matcherOverworldAnyAssetListener == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.OverworldAnyAssetListener);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherOverworldAnyAssetListener = matcher;
            }

            return _matcherOverworldAnyAssetListener;
        }
    }

    /// <summary>
    /// Single-index matcher for OverworldFacingListener.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> OverworldFacingListener {
        get {
            if (_matcherOverworldFacingListener == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.OverworldFacingListener);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherOverworldFacingListener = matcher;
            }

            return _matcherOverworldFacingListener;
        }
    }

    /// <summary>
    /// Matches entities holding OverworldPositionListener. Position itself is not required.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> OverworldPositionListener {
        get {
            if (_matcherOverworldPositionListener == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.OverworldPositionListener);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherOverworldPositionListener = matcher;
            }

            return _matcherOverworldPositionListener;
        }
    }

    /// <summary>
    /// Matcher for OverworldRotationListener, built on first read.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> OverworldRotationListener {
        get {
            if (_matcherOverworldRotationListener == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.OverworldRotationListener);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherOverworldRotationListener = matcher;
            }

            return _matcherOverworldRotationListener;
        }
    }

    /// <summary>
    /// Selects entities with OverworldScaleListener. To match any of the transform listeners, pass
    /// the facing, position, rotation and scale listener matchers to AnyOf.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> OverworldScaleListener {
        get {
            if (_matcherOverworldScaleListener == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.OverworldScaleListener);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherOverworldScaleListener = matcher;
            }

            return _matcherOverworldScaleListener;
        }
    }

    /// <summary>
    /// Matcher for OverworldView. OverworldViewFromSquad and OverworldViewVariantIndex are separate
    /// indices.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> OverworldView {
        get {
            if (_matcherOverworldView == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.OverworldView);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherOverworldView = matcher;
            }

            return _matcherOverworldView;
        }
    }

    /// <summary>
    /// Matches on OverworldViewFromSquad alone, cached after construction.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> OverworldViewFromSquad {
        get {
            if (_matcherOverworldViewFromSquad == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.OverworldViewFromSquad);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherOverworldViewFromSquad = matcher;
            }

            return _matcherOverworldViewFromSquad;
        }
    }

    /// <summary>
    /// Matcher for OverworldViewVariantIndex. Only the presence of the component is tested; its
    /// stored value plays no part in matching.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> OverworldViewVariantIndex {
        get {
            if (_matcherOverworldViewVariantIndex == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.OverworldViewVariantIndex);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherOverworldViewVariantIndex = matcher;
            }

            return _matcherOverworldViewVariantIndex;
        }
    }

    /// <summary>
    /// Selects entities holding PaintedAbilityTarget.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> PaintedAbilityTarget {
        get {
            if (_matcherPaintedAbilityTarget == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.PaintedAbilityTarget);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherPaintedAbilityTarget = matcher;
            }

            return _matcherPaintedAbilityTarget;
        }
    }

    /// <summary>
    /// Single-index matcher for Parent, lazily created.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> Parent {
        get {
            if (_matcherParent == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.Parent);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherParent = matcher;
            }

            return _matcherParent;
        }
    }

    /// <summary>
    /// Matcher for PathComplete. It sits before Path here, which has no effect, since indices come
    /// from the lookup.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> PathComplete {
        get {
            if (_matcherPathComplete == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.PathComplete);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherPathComplete = matcher;
            }

            return _matcherPathComplete;
        }
    }

    /// <summary>
    /// Matches entities holding Path, regardless of PathLength, PathComplete or PathRequestFailed.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> Path {
        get {
            if (_matcherPath == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.Path);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherPath = matcher;
            }

            return _matcherPath;
        }
    }

    /// <summary>
    /// Matcher for PathLength, built once and reused.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> PathLength {
        get {
            if (_matcherPathLength == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.PathLength);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherPathLength = matcher;
            }

            return _matcherPathLength;
        }
    }

    /// <summary>
    /// Selects entities with PathRequestFailed. To react to either a finished path or a failed
    /// request, pass this and PathComplete to AnyOf.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> PathRequestFailed {
        get {
            if (_matcherPathRequestFailed == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.PathRequestFailed);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherPathRequestFailed = matcher;
            }

            return _matcherPathRequestFailed;
        }
    }

    /// <summary>
    /// Matcher for PathfindingLink, cached in its backing field.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> PathfindingLink {
        get {
            if (_matcherPathfindingLink == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.PathfindingLink);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherPathfindingLink = matcher;
            }

            return _matcherPathfindingLink;
        }
    }

    /// <summary>
    /// Matches on PathfindingRequest alone. PathfindingSeeker is a different index.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> PathfindingRequest {
        get {
            if (_matcherPathfindingRequest == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.PathfindingRequest);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherPathfindingRequest = matcher;
            }

            return _matcherPathfindingRequest;
        }
    }

    /// <summary>
    /// Single-index matcher for PathfindingSeeker.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> PathfindingSeeker {
        get {
            if (_matcherPathfindingSeeker == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.PathfindingSeeker);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherPathfindingSeeker = matcher;
            }

            return _matcherPathfindingSeeker;
        }
    }

    /// <summary>
    /// Matcher for PatrolSpawningTimer, separate from PatrolSquad.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> PatrolSpawningTimer {
        get {
            if (_matcherPatrolSpawningTimer == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.PatrolSpawningTimer);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherPatrolSpawningTimer = matcher;
            }

            return _matcherPatrolSpawningTimer;
        }
    }

    /// <summary>
    /// Selects entities holding PatrolSquad, built on first access.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> PatrolSquad {
        get {
            if (_matcherPatrolSquad == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.PatrolSquad);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherPatrolSquad = matcher;
            }

            return _matcherPatrolSquad;
        }
    }

    /// <summary>
    /// Matcher for the Permanent index.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> Permanent {
        get {
            if (_matcherPermanent == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.Permanent);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherPermanent = matcher;
            }

            return _matcherPermanent;
        }
    }

    /// <summary>
    /// Matches entities holding PlayerControllable. It is independent of AiControllable, so an
    /// entity with both matches both matchers.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> PlayerControllable {
        get {
            if (_matcherPlayerControllable == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.PlayerControllable);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherPlayerControllable = matcher;
            }

            return _matcherPlayerControllable;
        }
    }

    /// <summary>
    /// Matcher for PlayerDetectionMeter, cached after the first build.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> PlayerDetectionMeter {
        get {
            if (_matcherPlayerDetectionMeter == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.PlayerDetectionMeter);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherPlayerDetectionMeter = matcher;
            }

            return _matcherPlayerDetectionMeter;
        }
    }

    /// <summary>
    /// Selects entities with PlayerDetectionStatus. Only presence is tested, not the status value.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> PlayerDetectionStatus {
        get {
            if (_matcherPlayerDetectionStatus == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.PlayerDetectionStatus);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherPlayerDetectionStatus = matcher;
            }

            return _matcherPlayerDetectionStatus;
        }
    }

    /// <summary>
    /// Single-index matcher for PlayerKnown. PlayerRecognized is a separate index.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> PlayerKnown {
        get {
            if (_matcherPlayerKnown == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.PlayerKnown);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherPlayerKnown = matcher;
            }

            return _matcherPlayerKnown;
        }
    }

    /// <summary>
    /// Matcher for PlayerRecognized, independent of PlayerKnown and Recognisable.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> PlayerRecognized {
        get {
            if (_matcherPlayerRecognized == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.PlayerRecognized);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherPlayerRecognized = matcher;
            }

            return _matcherPlayerRecognized;
        }
    }

    /// <summary>
    /// Matches entities holding PlayerSensorContactTimestamp.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> PlayerSensorContactTimestamp {
        get {
            if (_matcherPlayerSensorContactTimestamp == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.PlayerSensorContactTimestamp);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherPlayerSensorContactTimestamp = matcher;
            }

            return _matcherPlayerSensorContactTimestamp;
        }
    }

    /// <summary>
    /// Matcher for PlayerWeather, allocated on first read.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> PlayerWeather {
        get {
            if (_matcherPlayerWeather == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.PlayerWeather);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherPlayerWeather = matcher;
            }

            return _matcherPlayerWeather;
        }
    }

    /// <summary>
    /// Selects entities holding Position. PositionDetectedLast, PositionTarget and
    /// PositionUnchecked are distinct indices, so none of them satisfies this matcher.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> Position {
        get {
            if (_matcherPosition == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.Position);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherPosition = matcher;
            }

            return _matcherPosition;
        }
    }

    /// <summary>
    /// Matcher for PositionDetectedLast, built lazily.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> PositionDetectedLast {
        get {
            if (_matcherPositionDetectedLast == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.PositionDetectedLast);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherPositionDetectedLast = matcher;
            }

            return _matcherPositionDetectedLast;
        }
    }

    /// <summary>
    /// Matches on PositionTarget. To require both a position and a target, pass this and Position
    /// to AllOf.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> PositionTarget {
        get {
            if (_matcherPositionTarget == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.PositionTarget);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherPositionTarget = matcher;
            }

            return _matcherPositionTarget;
        }
    }

    /// <summary>
    /// Single-index matcher for PositionUnchecked. An entity with this but no Position matches here
    /// and not in the Position matcher.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> PositionUnchecked {
        get {
            if (_matcherPositionUnchecked == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.PositionUnchecked);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherPositionUnchecked = matcher;
            }

            return _matcherPositionUnchecked;
        }
    }

    /// <summary>
    /// Matcher for PostCombatOverworldEntityID, cached once built.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> PostCombatOverworldEntityID {
        get {
            if (_matcherPostCombatOverworldEntityID == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.PostCombatOverworldEntityID);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherPostCombatOverworldEntityID = matcher;
            }

            return _matcherPostCombatOverworldEntityID;
        }
    }

    /// <summary>
    /// Selects entities holding PreviousAIOrder, independently of CurrentAIOrder.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> PreviousAIOrder {
        get {
            if (_matcherPreviousAIOrder == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.PreviousAIOrder);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherPreviousAIOrder = matcher;
            }

            return _matcherPreviousAIOrder;
        }
    }

    /// <summary>
    /// Matcher for Producer. The production components below use their own indices.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> Producer {
        get {
            if (_matcherProducer == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.Producer);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherProducer = matcher;
            }

            return _matcherProducer;
        }
    }

    /// <summary>
    /// Matches entities holding ProductionActive.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> ProductionActive {
        get {
            if (_matcherProductionActive == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.ProductionActive);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherProductionActive = matcher;
            }

            return _matcherProductionActive;
        }
    }

    /// <summary>
    /// Matcher for ProductionCountdown. To require both it and ProductionActive, pass both to
    /// AllOf.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> ProductionCountdown {
        get {
            if (_matcherProductionCountdown == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.ProductionCountdown);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherProductionCountdown = matcher;
            }

            return _matcherProductionCountdown;
        }
    }

    /// <summary>
    /// Single-index matcher for ProductionOutputStored.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> ProductionOutputStored {
        get {
            if (_matcherProductionOutputStored == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.ProductionOutputStored);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherProductionOutputStored = matcher;
            }

            return _matcherProductionOutputStored;
        }
    }

    /// <summary>
    /// Matcher for ProvinceAtWarCandidate. It is a different index from ProvinceAtWar, so holding
    /// the candidate component alone does not match ProvinceAtWar.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> ProvinceAtWarCandidate {
        get {
            if (_matcherProvinceAtWarCandidate == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.ProvinceAtWarCandidate);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherProvinceAtWarCandidate = matcher;
            }

            return _matcherProvinceAtWarCandidate;
        }
    }

    /// <summary>
    /// Selects entities holding ProvinceAtWar, built on first read.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> ProvinceAtWar {
        get {
            if (_matcherProvinceAtWar == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.ProvinceAtWar);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherProvinceAtWar = matcher;
            }

            return _matcherProvinceAtWar;
        }
    }

    /// <summary>
    /// Matcher for ProvinceCurrent, cached in _matcherProvinceCurrent.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> ProvinceCurrent {
        get {
            if (_matcherProvinceCurrent == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.ProvinceCurrent);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherProvinceCurrent = matcher;
            }

            return _matcherProvinceCurrent;
        }
    }

    /// <summary>
    /// Matches entities with ProvinceDistances.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> ProvinceDistances {
        get {
            if (_matcherProvinceDistances == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.ProvinceDistances);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherProvinceDistances = matcher;
            }

            return _matcherProvinceDistances;
        }
    }

    /// <summary>
    /// Matcher for ProvinceEscalation. ProvinceEscalationLevel is a separate index and is not
    /// required.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> ProvinceEscalation {
        get {
            if (_matcherProvinceEscalation == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.ProvinceEscalation);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherProvinceEscalation = matcher;
            }

            return _matcherProvinceEscalation;
        }
    }

    /// <summary>
    /// Single-index matcher for ProvinceEscalationLevel.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> ProvinceEscalationLevel {
        get {
            if (_matcherProvinceEscalationLevel == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.ProvinceEscalationLevel);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherProvinceEscalationLevel = matcher;
            }

            return _matcherProvinceEscalationLevel;
        }
    }

    /// <summary>
    /// Matcher for ProvinceFactionApplicationRequest, built lazily.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> ProvinceFactionApplicationRequest {
        get {
            if (_matcherProvinceFactionApplicationRequest == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.ProvinceFactionApplicationRequest);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherProvinceFactionApplicationRequest = matcher;
            }

            return _matcherProvinceFactionApplicationRequest;
        }
    }

    /// <summary>
    /// Selects entities holding ProvinceLevel, independently of ProvinceEscalationLevel.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> ProvinceLevel {
        get {
            if (_matcherProvinceLevel == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.ProvinceLevel);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherProvinceLevel = matcher;
            }

            return _matcherProvinceLevel;
        }
    }

    /// <summary>
    /// Matcher for ProvinceLiberatedEventRefresh, allocated once.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> ProvinceLiberatedEventRefresh {
        get {
            if (_matcherProvinceLiberatedEventRefresh == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.ProvinceLiberatedEventRefresh);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherProvinceLiberatedEventRefresh = matcher;
            }

            return _matcherProvinceLiberatedEventRefresh;
        }
    }

    /// <summary>
    /// Matches entities holding ProvinceOwnershipRefresh.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> ProvinceOwnershipRefresh {
        get {
            if (_matcherProvinceOwnershipRefresh == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.ProvinceOwnershipRefresh);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherProvinceOwnershipRefresh = matcher;
            }

            return _matcherProvinceOwnershipRefresh;
        }
    }

    /// <summary>
    /// Matcher for ProvinceResidentSpawnInfo. ProvinceResidentStatic has its own index.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> ProvinceResidentSpawnInfo {
        get {
            if (_matcherProvinceResidentSpawnInfo == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.ProvinceResidentSpawnInfo);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherProvinceResidentSpawnInfo = matcher;
            }

            return _matcherProvinceResidentSpawnInfo;
        }
    }

    /// <summary>
    /// Selects entities with ProvinceResidentStatic.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> ProvinceResidentStatic {
        get {
            if (_matcherProvinceResidentStatic == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.ProvinceResidentStatic);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherProvinceResidentStatic = matcher;
            }

            return _matcherProvinceResidentStatic;
        }
    }

    /// <summary>
    /// Matcher for ProvinceSimulationAwake. ProvinceSleepTimer is a separate index, so an entity
    /// can match either, both or neither.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> ProvinceSimulationAwake {
        get {
            if (_matcherProvinceSimulationAwake == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.ProvinceSimulationAwake);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherProvinceSimulationAwake = matcher;
            }

            return _matcherProvinceSimulationAwake;
        }
    }

    /// <summary>
    /// Single-index matcher for ProvinceSleepTimer, cached after first use.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> ProvinceSleepTimer {
        get {
            if (_matcherProvinceSleepTimer == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.ProvinceSleepTimer);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherProvinceSleepTimer = matcher;
            }

            return _matcherProvinceSleepTimer;
        }
    }

    /// <summary>
    /// Matcher for ProvinceSpawnAvailability.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> ProvinceSpawnAvailability {
        get {
            if (_matcherProvinceSpawnAvailability == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.ProvinceSpawnAvailability);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherProvinceSpawnAvailability = matcher;
            }

            return _matcherProvinceSpawnAvailability;
        }
    }

    /// <summary>
    /// Matches entities holding ProvinceSpawnOwner.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> ProvinceSpawnOwner {
        get {
            if (_matcherProvinceSpawnOwner == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.ProvinceSpawnOwner);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherProvinceSpawnOwner = matcher;
            }

            return _matcherProvinceSpawnOwner;
        }
    }

    /// <summary>
    /// Matcher for ProvinceTracked, built on its first read.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> ProvinceTracked {
        get {
            if (_matcherProvinceTracked == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.ProvinceTracked);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherProvinceTracked = matcher;
            }

            return _matcherProvinceTracked;
        }
    }

    /// <summary>
    /// Selects entities with ProvinceWarCheckRequested. It is independent of ProvinceAtWar and
    /// ProvinceAtWarCandidate.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> ProvinceWarCheckRequested {
        get {
            if (_matcherProvinceWarCheckRequested == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.ProvinceWarCheckRequested);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherProvinceWarCheckRequested = matcher;
            }

            return _matcherProvinceWarCheckRequested;
        }
    }

    /// <summary>
    /// Matcher for RecaptureProgress. RecaptureTimer is a separate index.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> RecaptureProgress {
        get {
            if (_matcherRecaptureProgress == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.RecaptureProgress);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherRecaptureProgress = matcher;
            }

            return _matcherRecaptureProgress;
        }
    }

    /// <summary>
    /// Single-index matcher for RecaptureTimer. To require both recapture components, pass this and
    /// RecaptureProgress to AllOf.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> RecaptureTimer {
        get {
            if (_matcherRecaptureTimer == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.RecaptureTimer);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherRecaptureTimer = matcher;
            }

            return _matcherRecaptureTimer;
        }
    }

    /// <summary>
    /// Matcher for Recognisable, spelled as it stands in the lookup.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> Recognisable {
        get {
            if (_matcherRecognisable == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.Recognisable);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherRecognisable = matcher;
            }

            return _matcherRecognisable;
        }
    }

    /// <summary>
    /// Matches entities holding RecoveryCooldown, cached once built.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> RecoveryCooldown {
        get {
            if (_matcherRecoveryCooldown == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.RecoveryCooldown);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherRecoveryCooldown = matcher;
            }

            return _matcherRecoveryCooldown;
        }
    }

    /// <summary>
    /// Matcher for ReinforcementCooldown, independent of RecoveryCooldown.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> ReinforcementCooldown {
        get {
            if (_matcherReinforcementCooldown == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.ReinforcementCooldown);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherReinforcementCooldown = matcher;
            }

            return _matcherReinforcementCooldown;
        }
    }

    /// <summary>
    /// Selects entities holding ResponseSquad.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> ResponseSquad {
        get {
            if (_matcherResponseSquad == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.ResponseSquad);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherResponseSquad = matcher;
            }

            return _matcherResponseSquad;
        }
    }

    /// <summary>
    /// Matcher for ResupplySiteActive. Holding it does not satisfy the ResupplySite matcher, which
    /// checks a different index.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> ResupplySiteActive {
        get {
            if (_matcherResupplySiteActive == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.ResupplySiteActive);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherResupplySiteActive = matcher;
            }

            return _matcherResupplySiteActive;
        }
    }

    /// <summary>
    /// Matches entities holding ResupplySite. To require an active site, pass this and
    /// ResupplySiteActive to AllOf.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> ResupplySite {
        get {
            if (_matcherResupplySite == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.ResupplySite);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherResupplySite = matcher;
            }

            return _matcherResupplySite;
        }
    }

    /// <summary>
    /// Matcher for RotateToFacing, separate from Facing and Rotation.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> RotateToFacing {
        get {
            if (_matcherRotateToFacing == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.RotateToFacing);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherRotateToFacing = matcher;
            }

            return _matcherRotateToFacing;
        }
    }

    /// <summary>
    /// Single-index matcher for Rotation. An entity with Rotation and RotationDampingVelocity
    /// matches this and the damping matcher alike.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> Rotation {
        get {
            if (_matcherRotation == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.Rotation);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherRotation = matcher;
            }

            return _matcherRotation;
        }
    }

    /// <summary>
    /// Matcher for RotationDampingVelocity, built lazily.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> RotationDampingVelocity {
        get {
            if (_matcherRotationDampingVelocity == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.RotationDampingVelocity);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherRotationDampingVelocity = matcher;
            }

            return _matcherRotationDampingVelocity;
        }
    }

    /// <summary>
    /// Selects entities holding Scale.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> Scale {
        get {
            if (_matcherScale == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.Scale);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherScale = matcher;
            }

            return _matcherScale;
        }
    }

    /// <summary>
    /// Matcher for Selectable. SelectedEntity is a distinct index.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> Selectable {
        get {
            if (_matcherSelectable == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.Selectable);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherSelectable = matcher;
            }

            return _matcherSelectable;
        }
    }

    /// <summary>
    /// Matches entities holding SelectedEntity, cached after the first build.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> SelectedEntity {
        get {
            if (_matcherSelectedEntity == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.SelectedEntity);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherSelectedEntity = matcher;
            }

            return _matcherSelectedEntity;
        }
    }

    /// <summary>
    /// Matcher for SimulateOneFrame.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> SimulateOneFrame {
        get {
            if (_matcherSimulateOneFrame == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.SimulateOneFrame);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherSimulateOneFrame = matcher;
            }

            return _matcherSimulateOneFrame;
        }
    }

    /// <summary>
    /// Selects entities with SimulationDeltaTime. Only presence is tested, not the stored time.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> SimulationDeltaTime {
        get {
            if (_matcherSimulationDeltaTime == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.SimulationDeltaTime);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherSimulationDeltaTime = matcher;
            }

            return _matcherSimulationDeltaTime;
        }
    }

    /// <summary>
    /// Matcher for SimulationLockCountdown, allocated on first read.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> SimulationLockCountdown {
        get {
            if (_matcherSimulationLockCountdown == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.SimulationLockCountdown);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherSimulationLockCountdown = matcher;
            }

            return _matcherSimulationLockCountdown;
        }
    }

    /// <summary>
    /// Matches entities holding SimulationTime.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> SimulationTime {
        get {
            if (_matcherSimulationTime == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.SimulationTime);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherSimulationTime = matcher;
            }

            return _matcherSimulationTime;
        }
    }

    /// <summary>
    /// Matcher for SimulationTimeScaleBackUp. It is separate from SimulationTimeScale, so either
    /// can be present without the other matching.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> SimulationTimeScaleBackUp {
        get {
            if (_matcherSimulationTimeScaleBackUp == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.SimulationTimeScaleBackUp);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherSimulationTimeScaleBackUp = matcher;
            }

            return _matcherSimulationTimeScaleBackUp;
        }
    }

    /// <summary>
    /// Single-index matcher for SimulationTimeScale.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> SimulationTimeScale {
        get {
            if (_matcherSimulationTimeScale == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.SimulationTimeScale);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherSimulationTimeScale = matcher;
            }

            return _matcherSimulationTimeScale;
        }
    }

    /// <summary>
    /// Matcher for StateMachineMessages, built once and reused.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> StateMachineMessages {
        get {
            if (_matcherStateMachineMessages == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.StateMachineMessages);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherStateMachineMessages = matcher;
            }

            return _matcherStateMachineMessages;
        }
    }

    /// <summary>
    /// Selects entities holding TargetedBy.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> TargetedBy {
        get {
            if (_matcherTargetedBy == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.TargetedBy);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherTargetedBy = matcher;
            }

            return _matcherTargetedBy;
        }
    }

    /// <summary>
    /// Matcher for TargetingAttemptRequest, independent of TargetedBy.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> TargetingAttemptRequest {
        get {
            if (_matcherTargetingAttemptRequest == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.TargetingAttemptRequest);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherTargetingAttemptRequest = matcher;
            }

            return _matcherTargetingAttemptRequest;
        }
    }

    /// <summary>
    /// Matches entities holding TimeOfDay. TimeOfDayNight and TimeOfDayRenderedLast have their own
    /// indices.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> TimeOfDay {
        get {
            if (_matcherTimeOfDay == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.TimeOfDay);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherTimeOfDay = matcher;
            }

            return _matcherTimeOfDay;
        }
    }

    /// <summary>
    /// Matcher for TimeOfDayNight, cached after construction.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> TimeOfDayNight {
        get {
            if (_matcherTimeOfDayNight == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.TimeOfDayNight);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherTimeOfDayNight = matcher;
            }

            return _matcherTimeOfDayNight;
        }
    }

    /// <summary>
    /// Selects entities with TimeOfDayRenderedLast. To require it together with TimeOfDay, pass
    /// both to AllOf.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> TimeOfDayRenderedLast {
        get {
            if (_matcherTimeOfDayRenderedLast == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.TimeOfDayRenderedLast);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherTimeOfDayRenderedLast = matcher;
            }

            return _matcherTimeOfDayRenderedLast;
        }
    }

    /// <summary>
    /// Matcher for TimeOfLastUpkeep.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> TimeOfLastUpkeep {
        get {
            if (_matcherTimeOfLastUpkeep == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.TimeOfLastUpkeep);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherTimeOfLastUpkeep = matcher;
            }

            return _matcherTimeOfLastUpkeep;
        }
    }

    /// <summary>
    /// Single-index matcher for Trackable, independent of ProvinceTracked.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> Trackable {
        get {
            if (_matcherTrackable == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.Trackable);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherTrackable = matcher;
            }

            return _matcherTrackable;
        }
    }

    /// <summary>
    /// Matcher for TransformLink, built on first read.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> TransformLink {
        get {
            if (_matcherTransformLink == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.TransformLink);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherTransformLink = matcher;
            }

            return _matcherTransformLink;
        }
    }

    /// <summary>
    /// Matches entities holding TriggerEnter. TriggerExit is separate, so to react to either one,
    /// pass both to AnyOf.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> TriggerEnter {
        get {
            if (_matcherTriggerEnter == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.TriggerEnter);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherTriggerEnter = matcher;
            }

            return _matcherTriggerEnter;
        }
    }

    /// <summary>
    /// Matcher for TriggerEventOtherEntity.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> TriggerEventOtherEntity {
        get {
            if (_matcherTriggerEventOtherEntity == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.TriggerEventOtherEntity);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherTriggerEventOtherEntity = matcher;
            }

            return _matcherTriggerEventOtherEntity;
        }
    }

    /// <summary>
    /// Selects entities with TriggerEventParentEntity, independent of TriggerEventOtherEntity.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> TriggerEventParentEntity {
        get {
            if (_matcherTriggerEventParentEntity == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.TriggerEventParentEntity);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherTriggerEventParentEntity = matcher;
            }

            return _matcherTriggerEventParentEntity;
        }
    }

    /// <summary>
    /// Matcher for TriggerExit, cached once built.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> TriggerExit {
        get {
            if (_matcherTriggerExit == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.TriggerExit);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherTriggerExit = matcher;
            }

            return _matcherTriggerExit;
        }
    }

    /// <summary>
    /// Matches entities holding WarBaseSpawningTimer.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> WarBaseSpawningTimer {
        get {
            if (_matcherWarBaseSpawningTimer == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.WarBaseSpawningTimer);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherWarBaseSpawningTimer = matcher;
            }

            return _matcherWarBaseSpawningTimer;
        }
    }

    /// <summary>
    /// Matcher for WarObjective. WarObjectiveDecisive and WarObjectiveTimer are separate indices.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> WarObjective {
        get {
            if (_matcherWarObjective == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.WarObjective);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherWarObjective = matcher;
            }

            return _matcherWarObjective;
        }
    }

    /// <summary>
    /// Single-index matcher for WarObjectiveDecisive. An entity holding it without WarObjective
    /// does not match WarObjective.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> WarObjectiveDecisive {
        get {
            if (_matcherWarObjectiveDecisive == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.WarObjectiveDecisive);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherWarObjectiveDecisive = matcher;
            }

            return _matcherWarObjectiveDecisive;
        }
    }

    /// <summary>
    /// Matcher for WarObjectiveTimer, built lazily.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> WarObjectiveTimer {
        get {
            if (_matcherWarObjectiveTimer == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.WarObjectiveTimer);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherWarObjectiveTimer = matcher;
            }

            return _matcherWarObjectiveTimer;
        }
    }

    /// <summary>
    /// Selects entities holding WarScores, with any other components allowed.
    /// </summary>
    public static Entitas.IMatcher<OverworldEntity> WarScores {
        get {
            if (_matcherWarScores == null) {
                var matcher = (Entitas.Matcher<OverworldEntity>)Entitas.Matcher<OverworldEntity>.AllOf(OverworldComponentsLookup.WarScores);
                matcher.componentNames = OverworldComponentsLookup.componentNames;
                _matcherWarScores = matcher;
            }

            return _matcherWarScores;
        }
    }

    /// <summary>
    /// Builds a fresh all-of matcher from raw component indices on every call, with no caching. For
    /// example, AllOf(OverworldComponentsLookup.Position, OverworldComponentsLookup.Rotation)
    /// matches only entities holding both. No name table is attached here, so the result prints
    /// indices rather than names. It returns IAllOfMatcher, which allows chaining AnyOf or NoneOf.
    /// </summary>
    public static Entitas.IAllOfMatcher<OverworldEntity> AllOf(params int[] indices) {
        return Entitas.Matcher<OverworldEntity>.AllOf(indices);
    }

    /// <summary>
    /// Combines existing matchers into a new all-of matcher by merging their component indices. For
    /// example, AllOf(Position, Rotation) built from the cached properties matches an entity with
    /// both components and rejects one with only Position. A new object is created on each call.
    /// </summary>
    public static Entitas.IAllOfMatcher<OverworldEntity> AllOf(params Entitas.IMatcher<OverworldEntity>[] matchers) {
        return Entitas.Matcher<OverworldEntity>.AllOf(matchers);
    }

    /// <summary>
    /// Builds an any-of matcher from raw indices, so an entity qualifies by holding at least one of
    /// them. For example, with TriggerEnter and TriggerExit indices, an entity holding just
    /// TriggerExit matches. The result is not cached.
    /// </summary>
    public static Entitas.IAnyOfMatcher<OverworldEntity> AnyOf(params int[] indices) {
        return Entitas.Matcher<OverworldEntity>.AnyOf(indices);
    }

    /// <summary>
    /// Merges the indices of the given matchers into an any-of matcher. For example,
    /// AnyOf(AssaultSquad, ConvoySquad) matches an entity holding either squad component, or both.
    /// </summary>
    public static Entitas.IAnyOfMatcher<OverworldEntity> AnyOf(params Entitas.IMatcher<OverworldEntity>[] matchers) {
        return Entitas.Matcher<OverworldEntity>.AnyOf(matchers);
    }
}
