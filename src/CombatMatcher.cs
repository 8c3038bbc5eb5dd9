/*
 * Supplies ready-made Entitas matchers over CombatEntity, one for each component index that
 * CombatComponentsLookup exposes, plus thin AllOf and AnyOf wrappers that combine indices or
 * matchers. Each property builds a single-index AllOf matcher the first time it is read. It
 * attaches the lookup's componentNames so the matcher's text shows component names, then stores
 * the matcher in a private static field that every later read returns. Callers can pass these
 * single-index matchers to the AllOf and AnyOf overloads to require several components at once.
 * The class holds no other state, and nothing in it requires any order of calls.
 */
using Entitas;

/// <summary>
/// Sealed, with only static members, so it works as a namespace of matcher accessors; each property
/// and its backing field are paired by name, and both are paired with the same-named index constant
/// in CombatComponentsLookup.
/// </summary>
public sealed class CombatMatcher {
    /// <summary>
    /// Each _matcher field below starts null and is filled by the property of the same name on its
    /// first read; nothing in this class resets any of them, so a built matcher stays for as long
    /// as the static field exists.
    /// </summary>
    static Entitas.IMatcher<CombatEntity> _matcherAIBehaviorKey;
    static Entitas.IMatcher<CombatEntity> _matcherAIControllable;
    static Entitas.IMatcher<CombatEntity> _matcherAIControllableNextTurn;
    static Entitas.IMatcher<CombatEntity> _matcherAITargetingProfileKey;
    static Entitas.IMatcher<CombatEntity> _matcherAirliftData;
    static Entitas.IMatcher<CombatEntity> _matcherAlliesOverheat;
    static Entitas.IMatcher<CombatEntity> _matcherAngularVelocity;
    static Entitas.IMatcher<CombatEntity> _matcherAngularVelocityHistory;
    static Entitas.IMatcher<CombatEntity> _matcherAnimationTimer;
    static Entitas.IMatcher<CombatEntity> _matcherArrivalTime;
    static Entitas.IMatcher<CombatEntity> _matcherAsset;
    static Entitas.IMatcher<CombatEntity> _matcherAssetKey;
    static Entitas.IMatcher<CombatEntity> _matcherAssetLink;
    static Entitas.IMatcher<CombatEntity> _matcherAuthoritativeRigidbody;
    static Entitas.IMatcher<CombatEntity> _matcherBarrierDamaged;
    static Entitas.IMatcher<CombatEntity> _matcherBarrierRegenerating;
    static Entitas.IMatcher<CombatEntity> _matcherBeamChild;
    static Entitas.IMatcher<CombatEntity> _matcherBeamDamageTickAccumulator;
    static Entitas.IMatcher<CombatEntity> _matcherBeamDamageVulnerability;
    static Entitas.IMatcher<CombatEntity> _matcherBeamEmitter;
    static Entitas.IMatcher<CombatEntity> _matcherBeamParent;
    static Entitas.IMatcher<CombatEntity> _matcherBeamReflector;
    static Entitas.IMatcher<CombatEntity> _matcherBeamStats;
    static Entitas.IMatcher<CombatEntity> _matcherBoxCollision;
    static Entitas.IMatcher<CombatEntity> _matcherChildEntityLink;
    static Entitas.IMatcher<CombatEntity> _matcherCollidedEntity;
    static Entitas.IMatcher<CombatEntity> _matcherCollisionContactPoint;
    static Entitas.IMatcher<CombatEntity> _matcherCollisionDamageScale;
    static Entitas.IMatcher<CombatEntity> _matcherCollisionEnter;
    static Entitas.IMatcher<CombatEntity> _matcherCollisionImpactVector;
    static Entitas.IMatcher<CombatEntity> _matcherCollisionImpulse;
    static Entitas.IMatcher<CombatEntity> _matcherCollisionOther;
    static Entitas.IMatcher<CombatEntity> _matcherCollisionPenetrating;
    static Entitas.IMatcher<CombatEntity> _matcherCollisionRelativeVelocity;
    static Entitas.IMatcher<CombatEntity> _matcherCollisionSource;
    static Entitas.IMatcher<CombatEntity> _matcherCombatAnyAssetListener;
    static Entitas.IMatcher<CombatEntity> _matcherCombatFacingListener;
    static Entitas.IMatcher<CombatEntity> _matcherCombatFinishRequest;
    static Entitas.IMatcher<CombatEntity> _matcherCombatListener;
    static Entitas.IMatcher<CombatEntity> _matcherCombatPositionListener;
    static Entitas.IMatcher<CombatEntity> _matcherCombatRotationListener;
    static Entitas.IMatcher<CombatEntity> _matcherCombatScaleListener;
    static Entitas.IMatcher<CombatEntity> _matcherCombatView;
    static Entitas.IMatcher<CombatEntity> _matcherConcussed;
    static Entitas.IMatcher<CombatEntity> _matcherContextLinkPersistent;
    static Entitas.IMatcher<CombatEntity> _matcherCrashable;
    static Entitas.IMatcher<CombatEntity> _matcherCrashing;
    static Entitas.IMatcher<CombatEntity> _matcherCreationTime;
    static Entitas.IMatcher<CombatEntity> _matcherCurrentDashAction;
    static Entitas.IMatcher<CombatEntity> _matcherCurrentEquipmentAction;
    static Entitas.IMatcher<CombatEntity> _matcherCurrentEquipmentActionGeneral;
    static Entitas.IMatcher<CombatEntity> _matcherCurrentMeleeAction;
    static Entitas.IMatcher<CombatEntity> _matcherCurrentMovementAction;
    static Entitas.IMatcher<CombatEntity> _matcherCurrentMovementActionOutput;
    static Entitas.IMatcher<CombatEntity> _matcherCurrentTurn;
    static Entitas.IMatcher<CombatEntity> _matcherCurrentWaitAction;
    static Entitas.IMatcher<CombatEntity> _matcherDamageDispersed;
    static Entitas.IMatcher<CombatEntity> _matcherDamageEvent;
    static Entitas.IMatcher<CombatEntity> _matcherDamageEventInternal;
    static Entitas.IMatcher<CombatEntity> _matcherDamageEventShielded;
    static Entitas.IMatcher<CombatEntity> _matcherDamageFromRicochet;
    static Entitas.IMatcher<CombatEntity> _matcherDamageGroup;
    static Entitas.IMatcher<CombatEntity> _matcherDamageHeat;
    static Entitas.IMatcher<CombatEntity> _matcherDamageOptimal;
    static Entitas.IMatcher<CombatEntity> _matcherDamageSplash;
    static Entitas.IMatcher<CombatEntity> _matcherDataLinkSubsystemProjectile;
    static Entitas.IMatcher<CombatEntity> _matcherDelay;
    static Entitas.IMatcher<CombatEntity> _matcherDependentRigidbody;
    static Entitas.IMatcher<CombatEntity> _matcherDestroyed;
    static Entitas.IMatcher<CombatEntity> _matcherDestructionCount;
    static Entitas.IMatcher<CombatEntity> _matcherDirectionActionPrimary;
    static Entitas.IMatcher<CombatEntity> _matcherDirectionActionSecondary;
    static Entitas.IMatcher<CombatEntity> _matcherDirectionTargetPrimary;
    static Entitas.IMatcher<CombatEntity> _matcherDirectionTargetSecondary;
    static Entitas.IMatcher<CombatEntity> _matcherDirectionTargetSource;
    static Entitas.IMatcher<CombatEntity> _matcherDisposalTime;
    static Entitas.IMatcher<CombatEntity> _matcherDuration;
    static Entitas.IMatcher<CombatEntity> _matcherEmergencyVenting;
    static Entitas.IMatcher<CombatEntity> _matcherEnergyBeamEmission;
    static Entitas.IMatcher<CombatEntity> _matcherEnergyBeamProjection;
    static Entitas.IMatcher<CombatEntity> _matcherEnvironmentalCrashDamageCooldown;
    static Entitas.IMatcher<CombatEntity> _matcherEventSourceEntity;
    static Entitas.IMatcher<CombatEntity> _matcherEventTargetEntity;
    static Entitas.IMatcher<CombatEntity> _matcherExecutionHistory;
    static Entitas.IMatcher<CombatEntity> _matcherFacing;
    static Entitas.IMatcher<CombatEntity> _matcherFlightInfo;
    static Entitas.IMatcher<CombatEntity> _matcherFragmentationTime;
    static Entitas.IMatcher<CombatEntity> _matcherHeat;
    static Entitas.IMatcher<CombatEntity> _matcherHidden;
    static Entitas.IMatcher<CombatEntity> _matcherHitAnimationVector;
    static Entitas.IMatcher<CombatEntity> _matcherHitDirectionModifiers;
    static Entitas.IMatcher<CombatEntity> _matcherId;
    static Entitas.IMatcher<CombatEntity> _matcherIdlingTimer;
    static Entitas.IMatcher<CombatEntity> _matcherImpactSound;
    static Entitas.IMatcher<CombatEntity> _matcherImpactSplash;
    static Entitas.IMatcher<CombatEntity> _matcherImpactSplashOnDamage;
    static Entitas.IMatcher<CombatEntity> _matcherInflictedBuildup;
    static Entitas.IMatcher<CombatEntity> _matcherInflictedConcussion;
    static Entitas.IMatcher<CombatEntity> _matcherInflictedDamage;
    static Entitas.IMatcher<CombatEntity> _matcherInflictedDamageNormalized;
    static Entitas.IMatcher<CombatEntity> _matcherInflictedHeat;
    static Entitas.IMatcher<CombatEntity> _matcherInflictedImpact;
    static Entitas.IMatcher<CombatEntity> _matcherInflictedStagger;
    static Entitas.IMatcher<CombatEntity> _matcherLandingData;
    static Entitas.IMatcher<CombatEntity> _matcherLandingDataCustom;
    static Entitas.IMatcher<CombatEntity> _matcherLastDamagedTime;
    static Entitas.IMatcher<CombatEntity> _matcherLevel;
    static Entitas.IMatcher<CombatEntity> _matcherLocalCenterPoint;
    static Entitas.IMatcher<CombatEntity> _matcherMapBounds;
    static Entitas.IMatcher<CombatEntity> _matcherMass;
    static Entitas.IMatcher<CombatEntity> _matcherMechAnimationView;
    static Entitas.IMatcher<CombatEntity> _matcherMovementRepairScheduled;
    static Entitas.IMatcher<CombatEntity> _matcherMovementRestricted;
    static Entitas.IMatcher<CombatEntity> _matcherMovementSpeedCurrent;
    static Entitas.IMatcher<CombatEntity> _matcherMusicDynamic;
    static Entitas.IMatcher<CombatEntity> _matcherMusicDynamicExecutionAllowed;
    static Entitas.IMatcher<CombatEntity> _matcherMusicDynamicIntensity;
    static Entitas.IMatcher<CombatEntity> _matcherMusicDynamicMood;
    static Entitas.IMatcher<CombatEntity> _matcherMusicReactiveDisabled;
    static Entitas.IMatcher<CombatEntity> _matcherMusicReactiveModifier;
    static Entitas.IMatcher<CombatEntity> _matcherMusicReactiveStatus;
    static Entitas.IMatcher<CombatEntity> _matcherMusicRefreshRequired;
    static Entitas.IMatcher<CombatEntity> _matcherNavigationLinkCurrent;
    static Entitas.IMatcher<CombatEntity> _matcherOverheating;
    static Entitas.IMatcher<CombatEntity> _matcherOwnerAllied;
    static Entitas.IMatcher<CombatEntity> _matcherOwnerEntity;
    static Entitas.IMatcher<CombatEntity> _matcherPainted;
    static Entitas.IMatcher<CombatEntity> _matcherParentAction;
    static Entitas.IMatcher<CombatEntity> _matcherParentEntityLink;
    static Entitas.IMatcher<CombatEntity> _matcherParentPart;
    static Entitas.IMatcher<CombatEntity> _matcherParentSubsystem;
    static Entitas.IMatcher<CombatEntity> _matcherParentTrackingRequest;
    static Entitas.IMatcher<CombatEntity> _matcherPathRescanRequest;
    static Entitas.IMatcher<CombatEntity> _matcherPathfindingLink;
    static Entitas.IMatcher<CombatEntity> _matcherPhysicsLink;
    static Entitas.IMatcher<CombatEntity> _matcherPhysicsStep;
    static Entitas.IMatcher<CombatEntity> _matcherPhysicsStepLength;
    static Entitas.IMatcher<CombatEntity> _matcherPlayerControllable;
    static Entitas.IMatcher<CombatEntity> _matcherPlayerIdle;
    static Entitas.IMatcher<CombatEntity> _matcherPosition;
    static Entitas.IMatcher<CombatEntity> _matcherPositionFilterFactor;
    static Entitas.IMatcher<CombatEntity> _matcherPositionFilterVelocity;
    static Entitas.IMatcher<CombatEntity> _matcherPositionTarget;
    static Entitas.IMatcher<CombatEntity> _matcherPredictionBootable;
    static Entitas.IMatcher<CombatEntity> _matcherPredictionEnabled;
    static Entitas.IMatcher<CombatEntity> _matcherPredictionTime;
    static Entitas.IMatcher<CombatEntity> _matcherPredictionTimeHorizon;
    static Entitas.IMatcher<CombatEntity> _matcherPredictionTimeTarget;
    static Entitas.IMatcher<CombatEntity> _matcherPreviousPosition;
    static Entitas.IMatcher<CombatEntity> _matcherPreviousRotation;
    static Entitas.IMatcher<CombatEntity> _matcherProjectedPosition;
    static Entitas.IMatcher<CombatEntity> _matcherProjectedRotation;
    static Entitas.IMatcher<CombatEntity> _matcherProjectileCollision;
    static Entitas.IMatcher<CombatEntity> _matcherProjectileDestructionPosition;
    static Entitas.IMatcher<CombatEntity> _matcherProjectileDestructionProgress;
    static Entitas.IMatcher<CombatEntity> _matcherProjectileFalloffAnimated;
    static Entitas.IMatcher<CombatEntity> _matcherProjectileGuidancePID;
    static Entitas.IMatcher<CombatEntity> _matcherProjectileGuidanceProgress;
    static Entitas.IMatcher<CombatEntity> _matcherProjectileGuidanceSuspended;
    static Entitas.IMatcher<CombatEntity> _matcherProjectileGuidanceTargetBlend;
    static Entitas.IMatcher<CombatEntity> _matcherProjectileGuidanceTargetOffset;
    static Entitas.IMatcher<CombatEntity> _matcherProjectileGuidanceTargetPosition;
    static Entitas.IMatcher<CombatEntity> _matcherProjectileIndex;
    static Entitas.IMatcher<CombatEntity> _matcherProjectilePenetrationInfo;
    static Entitas.IMatcher<CombatEntity> _matcherProjectilePrimed;
    static Entitas.IMatcher<CombatEntity> _matcherProjectilePrimingAnimated;
    static Entitas.IMatcher<CombatEntity> _matcherProjectileProximityFuse;
    static Entitas.IMatcher<CombatEntity> _matcherProjectileRigidbodyDriverInput;
    static Entitas.IMatcher<CombatEntity> _matcherProjectileStartPosition;
    static Entitas.IMatcher<CombatEntity> _matcherProjectileTargetEntity;
    static Entitas.IMatcher<CombatEntity> _matcherProjectileTargetFollowFactors;
    static Entitas.IMatcher<CombatEntity> _matcherProjectileTargetPosition;
    static Entitas.IMatcher<CombatEntity> _matcherProjectionView;
    static Entitas.IMatcher<CombatEntity> _matcherPuppetView;
    static Entitas.IMatcher<CombatEntity> _matcherRealTimeAtStepStart;
    static Entitas.IMatcher<CombatEntity> _matcherRealTimeAtTurnStart;
    static Entitas.IMatcher<CombatEntity> _matcherRetreated;
    static Entitas.IMatcher<CombatEntity> _matcherRicochetChance;
    static Entitas.IMatcher<CombatEntity> _matcherRotation;
    static Entitas.IMatcher<CombatEntity> _matcherRotationFilterVelocity;
    static Entitas.IMatcher<CombatEntity> _matcherRotationSpeedCurrent;
    static Entitas.IMatcher<CombatEntity> _matcherRotationSpeedPrimaryOverride;
    static Entitas.IMatcher<CombatEntity> _matcherSavedAnimationState;
    static Entitas.IMatcher<CombatEntity> _matcherScale;
    static Entitas.IMatcher<CombatEntity> _matcherScenarioActivated;
    static Entitas.IMatcher<CombatEntity> _matcherScenarioAllowingExecution;
    static Entitas.IMatcher<CombatEntity> _matcherScenarioIntroInProgress;
    static Entitas.IMatcher<CombatEntity> _matcherScenarioMemoryDisplayed;
    static Entitas.IMatcher<CombatEntity> _matcherScenarioPlaybackQueueAudioEvent;
    static Entitas.IMatcher<CombatEntity> _matcherScenarioPlaybackQueueAudioState;
    static Entitas.IMatcher<CombatEntity> _matcherScenarioPlaybackQueueAudioSync;
    static Entitas.IMatcher<CombatEntity> _matcherScenarioPlaybackQueueComms;
    static Entitas.IMatcher<CombatEntity> _matcherScenarioStateLocations;
    static Entitas.IMatcher<CombatEntity> _matcherScenarioStateRefresh;
    static Entitas.IMatcher<CombatEntity> _matcherScenarioStateScope;
    static Entitas.IMatcher<CombatEntity> _matcherScenarioStateScopeLast;
    static Entitas.IMatcher<CombatEntity> _matcherScenarioStateTriggerCounts;
    static Entitas.IMatcher<CombatEntity> _matcherScenarioStateValues;
    static Entitas.IMatcher<CombatEntity> _matcherScenarioStateValuesLast;
    static Entitas.IMatcher<CombatEntity> _matcherScenarioStateVisuals;
    static Entitas.IMatcher<CombatEntity> _matcherScenarioStateVolume;
    static Entitas.IMatcher<CombatEntity> _matcherScenarioStepCurrent;
    static Entitas.IMatcher<CombatEntity> _matcherScenarioStepsStartInfo;
    static Entitas.IMatcher<CombatEntity> _matcherScenarioTransitionCleared;
    static Entitas.IMatcher<CombatEntity> _matcherScenarioTransitionRefresh;
    static Entitas.IMatcher<CombatEntity> _matcherScenarioUnitLookup;
    static Entitas.IMatcher<CombatEntity> _matcherScenarioUnitLookupStates;
    static Entitas.IMatcher<CombatEntity> _matcherScenarioUnitTagsDisplayed;
    static Entitas.IMatcher<CombatEntity> _matcherSecondaryRotation;
    static Entitas.IMatcher<CombatEntity> _matcherSecondaryRotationSpeedCurrent;
    static Entitas.IMatcher<CombatEntity> _matcherSensor;
    static Entitas.IMatcher<CombatEntity> _matcherSimpleFaceMotion;
    static Entitas.IMatcher<CombatEntity> _matcherSimpleForce;
    static Entitas.IMatcher<CombatEntity> _matcherSimpleMovement;
    static Entitas.IMatcher<CombatEntity> _matcherSimulating;
    static Entitas.IMatcher<CombatEntity> _matcherSimulationDeltaTime;
    static Entitas.IMatcher<CombatEntity> _matcherSimulationStandardTimeScale;
    static Entitas.IMatcher<CombatEntity> _matcherSimulationTargetTime;
    static Entitas.IMatcher<CombatEntity> _matcherSimulationTargetTimeScale;
    static Entitas.IMatcher<CombatEntity> _matcherSimulationTime;
    static Entitas.IMatcher<CombatEntity> _matcherSimulationTimeScale;
    static Entitas.IMatcher<CombatEntity> _matcherSourceEntity;
    static Entitas.IMatcher<CombatEntity> _matcherSpawnLookupPerGroup;
    static Entitas.IMatcher<CombatEntity> _matcherSpawnPoint;
    static Entitas.IMatcher<CombatEntity> _matcherSpawnRequest;
    static Entitas.IMatcher<CombatEntity> _matcherStaggerDebuff;
    static Entitas.IMatcher<CombatEntity> _matcherStartTime;
    static Entitas.IMatcher<CombatEntity> _matcherStateVisual;
    static Entitas.IMatcher<CombatEntity> _matcherTakenEnvironmentalCrashDamage;
    static Entitas.IMatcher<CombatEntity> _matcherTakenUnitCrashDamage;
    static Entitas.IMatcher<CombatEntity> _matcherTankAnimationView;
    static Entitas.IMatcher<CombatEntity> _matcherTargetFacing;
    static Entitas.IMatcher<CombatEntity> _matcherTimeOfDay;
    static Entitas.IMatcher<CombatEntity> _matcherTimeToLive;
    static Entitas.IMatcher<CombatEntity> _matcherTotalEnemiesDestroyedThisTurn;
    static Entitas.IMatcher<CombatEntity> _matcherTrackedPosition;
    static Entitas.IMatcher<CombatEntity> _matcherTrackedRotation;
    static Entitas.IMatcher<CombatEntity> _matcherTrackedTransform;
    static Entitas.IMatcher<CombatEntity> _matcherTransformLink;
    static Entitas.IMatcher<CombatEntity> _matcherTriggerEnter;
    static Entitas.IMatcher<CombatEntity> _matcherTriggerEventKey;
    static Entitas.IMatcher<CombatEntity> _matcherTriggerExit;
    static Entitas.IMatcher<CombatEntity> _matcherTriggerOtherCollision;
    static Entitas.IMatcher<CombatEntity> _matcherTriggerOther;
    static Entitas.IMatcher<CombatEntity> _matcherTriggerSource;
    static Entitas.IMatcher<CombatEntity> _matcherTriggerStay;
    static Entitas.IMatcher<CombatEntity> _matcherTurnLength;
    static Entitas.IMatcher<CombatEntity> _matcherUnitAnimationOverrideFixedPitch;
    static Entitas.IMatcher<CombatEntity> _matcherUnitAnimationOverrides;
    static Entitas.IMatcher<CombatEntity> _matcherUnitBlackboardEntities;
    static Entitas.IMatcher<CombatEntity> _matcherUnitCompositeChildAnimation;
    static Entitas.IMatcher<CombatEntity> _matcherUnitCompositeChild;
    static Entitas.IMatcher<CombatEntity> _matcherUnitCompositeDamageSender;
    static Entitas.IMatcher<CombatEntity> _matcherUnitCompositeEventsAssignedDeath;
    static Entitas.IMatcher<CombatEntity> _matcherUnitCompositeLink;
    static Entitas.IMatcher<CombatEntity> _matcherUnitCompositeLinkRefresh;
    static Entitas.IMatcher<CombatEntity> _matcherUnitCompositeParent;
    static Entitas.IMatcher<CombatEntity> _matcherUnitCompositeRoot;
    static Entitas.IMatcher<CombatEntity> _matcherUnitCrashDamageCooldown;
    static Entitas.IMatcher<CombatEntity> _matcherUnitHit;
    static Entitas.IMatcher<CombatEntity> _matcherUnitScenarioTags;
    static Entitas.IMatcher<CombatEntity> _matcherUnitSelected;
    static Entitas.IMatcher<CombatEntity> _matcherUnitStatusBuildups;
    static Entitas.IMatcher<CombatEntity> _matcherUnitStatusStates;
    static Entitas.IMatcher<CombatEntity> _matcherUnitTag;
    static Entitas.IMatcher<CombatEntity> _matcherUnitTargetCandidate;
    static Entitas.IMatcher<CombatEntity> _matcherUnitTargeted;
    static Entitas.IMatcher<CombatEntity> _matcherUnitUncrewed;
    static Entitas.IMatcher<CombatEntity> _matcherUnlockAchievementCombat;
    static Entitas.IMatcher<CombatEntity> _matcherUpcomingDashAction;
    static Entitas.IMatcher<CombatEntity> _matcherUpcomingEquipmentAction;
    static Entitas.IMatcher<CombatEntity> _matcherUpcomingEquipmentActionGeneral;
    static Entitas.IMatcher<CombatEntity> _matcherUpcomingMeleeAction;
    static Entitas.IMatcher<CombatEntity> _matcherUpcomingMovementAction;
    static Entitas.IMatcher<CombatEntity> _matcherUpcomingStart;
    static Entitas.IMatcher<CombatEntity> _matcherUpcomingStop;
    static Entitas.IMatcher<CombatEntity> _matcherUpcomingWaitAction;
    static Entitas.IMatcher<CombatEntity> _matcherUpdateAmbient;
    static Entitas.IMatcher<CombatEntity> _matcherUpdateReflection;
    static Entitas.IMatcher<CombatEntity> _matcherUpdateSettings;
    static Entitas.IMatcher<CombatEntity> _matcherVelocity;
    static Entitas.IMatcher<CombatEntity> _matcherVelocityDirection;
    static Entitas.IMatcher<CombatEntity> _matcherVelocityVertical;
    static Entitas.IMatcher<CombatEntity> _matcherWeightClassIndexBody;
    static Entitas.IMatcher<CombatEntity> _matcherWeightClassIndex;

    /// <summary>
    /// Forwards raw component indices to Entitas; the matcher it returns has no componentNames, so
    /// its text lists numbers, and Entitas removes duplicate indices, so AllOf(i, i) matches the
    /// same entities as AllOf(i).
    /// </summary>
    public static Entitas.IAllOfMatcher<CombatEntity> AllOf(params int[] indices) {
        return Entitas.Matcher<CombatEntity>.AllOf(indices);
    }

    /// <summary>
    /// Merges the indices of the given matchers, so AllOf(CombatMatcher.Position,
    /// CombatMatcher.Rotation) matches only entities holding both components; Entitas accepts only
    /// matchers with exactly one index here, which every property below satisfies, and takes
    /// display names from the matchers passed in.
    /// </summary>
    public static Entitas.IAllOfMatcher<CombatEntity> AllOf(params Entitas.IMatcher<CombatEntity>[] matchers) {
        return Entitas.Matcher<CombatEntity>.AllOf(matchers);
    }

    /// <summary>
    /// Forwards raw indices to Entitas for an any-of test: an entity matches when it holds at least
    /// one of the listed components; the result still allows a NoneOf clause to be chained on.
    /// </summary>
    public static Entitas.IAnyOfMatcher<CombatEntity> AnyOf(params int[] indices) {
        return Entitas.Matcher<CombatEntity>.AnyOf(indices);
    }

    /// <summary>
    /// Merges single-index matchers into an any-of test, so AnyOf(CombatMatcher.Position,
    /// CombatMatcher.Rotation) matches an entity that has either component or both; as with AllOf,
    /// each matcher passed in must carry exactly one index.
    /// </summary>
    public static Entitas.IAnyOfMatcher<CombatEntity> AnyOf(params Entitas.IMatcher<CombatEntity>[] matchers) {
        return Entitas.Matcher<CombatEntity>.AnyOf(matchers);
    }

    /// <summary>
    /// Returns the shared matcher for CombatComponentsLookup.AIBehaviorKey and builds it on the
    /// first read; an entity matches when it has that one component, whatever other components it
    /// also carries.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> AIBehaviorKey {
        get {
            // A null field means no matcher has been built yet, so the first read takes this
            // branch and every later read goes straight to the return.
            if (_matcherAIBehaviorKey == null) {
                // Matcher.AllOf returns the IAllOfMatcher interface, which has no componentNames
                // member, so the result is cast to the concrete Matcher<CombatEntity> that Entitas
                // builds.
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.AIBehaviorKey);
                // Only the display names change here; matching still uses the index alone, and
                // without this line the matcher's ToString would list raw index numbers.
                matcher.componentNames = CombatComponentsLookup.componentNames;
                // The field is assigned only after the names are attached, so the instance kept in
                // the cache is already fully set up.
                _matcherAIBehaviorKey = matcher;
            }

            // Later reads return this same object, so every caller shares one matcher for this
            // component.
            return _matcherAIBehaviorKey;
        }
    }

    /// <summary>
    /// The first read builds an AllOf matcher on CombatComponentsLookup.AIControllable and stores
    /// it in _matcherAIControllable, so every later caller gets that same instance and no new one
    /// is allocated.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> AIControllable {
        get {
            if (_matcherAIControllable == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.AIControllable);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherAIControllable = matcher;
            }

            return _matcherAIControllable;
        }
    }

    /// <summary>
    /// Carries exactly one index, CombatComponentsLookup.AIControllableNextTurn, so it can be
    /// handed to the AllOf or AnyOf overloads that merge matchers, which accept only single-index
    /// matchers.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> AIControllableNextTurn {
        get {
            if (_matcherAIControllableNextTurn == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.AIControllableNextTurn);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherAIControllableNextTurn = matcher;
            }

            return _matcherAIControllableNextTurn;
        }
    }

    /// <summary>
    /// Builds a filter on CombatComponentsLookup.AITargetingProfileKey when first read; the
    /// componentNames attached before caching make its ToString name the component rather than
    /// print its bare index.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> AITargetingProfileKey {
        get {
            if (_matcherAITargetingProfileKey == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.AITargetingProfileKey);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherAITargetingProfileKey = matcher;
            }

            return _matcherAITargetingProfileKey;
        }
    }

    /// <summary>
    /// Reads CombatComponentsLookup.AirliftData only while _matcherAirliftData is still null, then
    /// serves the stored matcher; an entity without that component never matches it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> AirliftData {
        get {
            if (_matcherAirliftData == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.AirliftData);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherAirliftData = matcher;
            }

            return _matcherAirliftData;
        }
    }

    /// <summary>
    /// Single-component AllOf matcher for CombatComponentsLookup.AlliesOverheat, created once and
    /// then held in its static field for the rest of the run, since nothing here clears it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> AlliesOverheat {
        get {
            if (_matcherAlliesOverheat == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.AlliesOverheat);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherAlliesOverheat = matcher;
            }

            return _matcherAlliesOverheat;
        }
    }

    /// <summary>
    /// Wraps CombatComponentsLookup.AngularVelocity in a named AllOf matcher and caches it; to
    /// require this component together with others, merge it with their matchers through AllOf.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> AngularVelocity {
        get {
            if (_matcherAngularVelocity == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.AngularVelocity);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherAngularVelocity = matcher;
            }

            return _matcherAngularVelocity;
        }
    }

    /// <summary>
    /// Returns the shared matcher for CombatComponentsLookup.AngularVelocityHistory and builds it
    /// on the first read; an entity matches when it has that one component, whatever else it
    /// carries.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> AngularVelocityHistory {
        get {
            if (_matcherAngularVelocityHistory == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.AngularVelocityHistory);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherAngularVelocityHistory = matcher;
            }

            return _matcherAngularVelocityHistory;
        }
    }

    /// <summary>
    /// The first read builds an AllOf matcher on CombatComponentsLookup.AnimationTimer and stores
    /// it in _matcherAnimationTimer, so every later caller gets that same instance.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> AnimationTimer {
        get {
            if (_matcherAnimationTimer == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.AnimationTimer);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherAnimationTimer = matcher;
            }

            return _matcherAnimationTimer;
        }
    }

    /// <summary>
    /// Carries exactly one index, CombatComponentsLookup.ArrivalTime, so it can be handed to the
    /// AllOf or AnyOf overloads that merge matchers, which accept only single-index matchers.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> ArrivalTime {
        get {
            if (_matcherArrivalTime == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.ArrivalTime);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherArrivalTime = matcher;
            }

            return _matcherArrivalTime;
        }
    }

    /// <summary>
    /// Builds a filter on CombatComponentsLookup.Asset when first read; the componentNames attached
    /// before caching make its ToString name the component rather than print its bare index.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> Asset {
        get {
            if (_matcherAsset == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.Asset);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherAsset = matcher;
            }

            return _matcherAsset;
        }
    }

    /// <summary>
    /// Reads CombatComponentsLookup.AssetKey only while _matcherAssetKey is still null, then serves
    /// the stored matcher; an entity without that component never matches it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> AssetKey {
        get {
            if (_matcherAssetKey == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.AssetKey);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherAssetKey = matcher;
            }

            return _matcherAssetKey;
        }
    }

    /// <summary>
    /// Single-component AllOf matcher for CombatComponentsLookup.AssetLink, created once and then
    /// held in its static field for the rest of the run, since nothing here clears it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> AssetLink {
        get {
            if (_matcherAssetLink == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.AssetLink);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherAssetLink = matcher;
            }

            return _matcherAssetLink;
        }
    }

    /// <summary>
    /// Wraps CombatComponentsLookup.AuthoritativeRigidbody in a named AllOf matcher and caches it;
    /// to require this component together with others, merge it with their matchers through AllOf.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> AuthoritativeRigidbody {
        get {
            if (_matcherAuthoritativeRigidbody == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.AuthoritativeRigidbody);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherAuthoritativeRigidbody = matcher;
            }

            return _matcherAuthoritativeRigidbody;
        }
    }

    /// <summary>
    /// Returns the shared matcher for CombatComponentsLookup.BarrierDamaged and builds it on the
    /// first read; an entity matches when it has that one component, whatever else it carries.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> BarrierDamaged {
        get {
            if (_matcherBarrierDamaged == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.BarrierDamaged);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherBarrierDamaged = matcher;
            }

            return _matcherBarrierDamaged;
        }
    }

    /// <summary>
    /// The first read builds an AllOf matcher on CombatComponentsLookup.BarrierRegenerating and
    /// stores it in _matcherBarrierRegenerating, so every later caller gets that same instance.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> BarrierRegenerating {
        get {
            if (_matcherBarrierRegenerating == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.BarrierRegenerating);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherBarrierRegenerating = matcher;
            }

            return _matcherBarrierRegenerating;
        }
    }

    /// <summary>
    /// Carries exactly one index, CombatComponentsLookup.BeamChild, so it can be handed to the
    /// AllOf or AnyOf overloads that merge matchers, which accept only single-index matchers.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> BeamChild {
        get {
            if (_matcherBeamChild == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.BeamChild);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherBeamChild = matcher;
            }

            return _matcherBeamChild;
        }
    }

    /// <summary>
    /// Builds a filter on CombatComponentsLookup.BeamDamageTickAccumulator when first read; the
    /// componentNames attached before caching make its ToString name the component rather than
    /// print its bare index.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> BeamDamageTickAccumulator {
        get {
            if (_matcherBeamDamageTickAccumulator == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.BeamDamageTickAccumulator);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherBeamDamageTickAccumulator = matcher;
            }

            return _matcherBeamDamageTickAccumulator;
        }
    }

    /// <summary>
    /// Reads CombatComponentsLookup.BeamDamageVulnerability only while
    /// _matcherBeamDamageVulnerability is still null, then serves the stored matcher; an entity
    /// without that component never matches it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> BeamDamageVulnerability {
        get {
            if (_matcherBeamDamageVulnerability == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.BeamDamageVulnerability);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherBeamDamageVulnerability = matcher;
            }

            return _matcherBeamDamageVulnerability;
        }
    }

    /// <summary>
    /// Single-component AllOf matcher for CombatComponentsLookup.BeamEmitter, created once and then
    /// held in its static field for the rest of the run, since nothing here clears it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> BeamEmitter {
        get {
            if (_matcherBeamEmitter == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.BeamEmitter);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherBeamEmitter = matcher;
            }

            return _matcherBeamEmitter;
        }
    }

    /// <summary>
    /// Wraps CombatComponentsLookup.BeamParent in a named AllOf matcher and caches it; to require
    /// this component together with others, merge it with their matchers through AllOf.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> BeamParent {
        get {
            if (_matcherBeamParent == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.BeamParent);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherBeamParent = matcher;
            }

            return _matcherBeamParent;
        }
    }

    /// <summary>
    /// Returns the shared matcher for CombatComponentsLookup.BeamReflector and builds it on the
    /// first read; an entity matches when it has that one component, whatever else it carries.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> BeamReflector {
        get {
            if (_matcherBeamReflector == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.BeamReflector);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherBeamReflector = matcher;
            }

            return _matcherBeamReflector;
        }
    }

    /// <summary>
    /// The first read builds an AllOf matcher on CombatComponentsLookup.BeamStats and stores it in
    /// _matcherBeamStats, so every later caller gets that same instance.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> BeamStats {
        get {
            if (_matcherBeamStats == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.BeamStats);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherBeamStats = matcher;
            }

            return _matcherBeamStats;
        }
    }

    /// <summary>
    /// Carries exactly one index, CombatComponentsLookup.BoxCollision, so it can be handed to the
    /// AllOf or AnyOf overloads that merge matchers, which accept only single-index matchers.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> BoxCollision {
        get {
            if (_matcherBoxCollision == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.BoxCollision);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherBoxCollision = matcher;
            }

            return _matcherBoxCollision;
        }
    }

    /// <summary>
    /// Builds a filter on CombatComponentsLookup.ChildEntityLink when first read; the
    /// componentNames attached before caching make its ToString name the component rather than
    /// print its bare index.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> ChildEntityLink {
        get {
            if (_matcherChildEntityLink == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.ChildEntityLink);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherChildEntityLink = matcher;
            }

            return _matcherChildEntityLink;
        }
    }

    /// <summary>
    /// Reads CombatComponentsLookup.CollidedEntity only while _matcherCollidedEntity is still null,
    /// then serves the stored matcher; an entity without that component never matches it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> CollidedEntity {
        get {
            if (_matcherCollidedEntity == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.CollidedEntity);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherCollidedEntity = matcher;
            }

            return _matcherCollidedEntity;
        }
    }

    /// <summary>
    /// Single-component AllOf matcher for CombatComponentsLookup.CollisionContactPoint, created
    /// once and then held in its static field for the rest of the run, since nothing here clears
    /// it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> CollisionContactPoint {
        get {
            if (_matcherCollisionContactPoint == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.CollisionContactPoint);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherCollisionContactPoint = matcher;
            }

            return _matcherCollisionContactPoint;
        }
    }

    /// <summary>
    /// Wraps CombatComponentsLookup.CollisionDamageScale in a named AllOf matcher and caches it; to
    /// require this component together with others, merge it with their matchers through AllOf.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> CollisionDamageScale {
        get {
            if (_matcherCollisionDamageScale == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.CollisionDamageScale);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherCollisionDamageScale = matcher;
            }

            return _matcherCollisionDamageScale;
        }
    }

    /// <summary>
    /// Returns the shared matcher for CombatComponentsLookup.CollisionEnter and builds it on the
    /// first read; an entity matches when it has that one component, whatever else it carries.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> CollisionEnter {
        get {
            if (_matcherCollisionEnter == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.CollisionEnter);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherCollisionEnter = matcher;
            }

            return _matcherCollisionEnter;
        }
    }

    /// <summary>
    /// The first read builds an AllOf matcher on CombatComponentsLookup.CollisionImpactVector and
    /// stores it in _matcherCollisionImpactVector, so every later caller gets that same instance.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> CollisionImpactVector {
        get {
            if (_matcherCollisionImpactVector == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.CollisionImpactVector);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherCollisionImpactVector = matcher;
            }

            return _matcherCollisionImpactVector;
        }
    }

    /// <summary>
    /// Carries exactly one index, CombatComponentsLookup.CollisionImpulse, so it can be handed to
    /// the AllOf or AnyOf overloads that merge matchers, which accept only single-index matchers.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> CollisionImpulse {
        get {
            if (_matcherCollisionImpulse == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.CollisionImpulse);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherCollisionImpulse = matcher;
            }

            return _matcherCollisionImpulse;
        }
    }

    /// <summary>
    /// Builds a filter on CombatComponentsLookup.CollisionOther when first read; the componentNames
    /// attached before caching make its ToString name the component rather than print its bare
    /// index.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> CollisionOther {
        get {
            if (_matcherCollisionOther == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.CollisionOther);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherCollisionOther = matcher;
            }

            return _matcherCollisionOther;
        }
    }

    /// <summary>
    /// Reads CombatComponentsLookup.CollisionPenetrating only while _matcherCollisionPenetrating is
    /// still null, then serves the stored matcher; an entity without that component never matches
    /// it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> CollisionPenetrating {
        get {
            if (_matcherCollisionPenetrating == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.CollisionPenetrating);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherCollisionPenetrating = matcher;
            }

            return _matcherCollisionPenetrating;
        }
    }

    /// <summary>
    /// Single-component AllOf matcher for CombatComponentsLookup.CollisionRelativeVelocity, created
    /// once and then held in its static field for the rest of the run, since nothing here clears
    /// it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> CollisionRelativeVelocity {
        get {
            if (_matcherCollisionRelativeVelocity == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.CollisionRelativeVelocity);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherCollisionRelativeVelocity = matcher;
            }

            return _matcherCollisionRelativeVelocity;
        }
    }

    /// <summary>
    /// Wraps CombatComponentsLookup.CollisionSource in a named AllOf matcher and caches it; to
    /// require this component together with others, merge it with their matchers through AllOf.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> CollisionSource {
        get {
            if (_matcherCollisionSource == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.CollisionSource);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherCollisionSource = matcher;
            }

            return _matcherCollisionSource;
        }
    }

    /// <summary>
    /// Returns the shared matcher for CombatComponentsLookup.CombatAnyAssetListener and builds it
    /// on the first read; an entity matches when it has that one component, whatever else it
    /// carries.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> CombatAnyAssetListener {
        get {
            if (_matcherCombatAnyAssetListener == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.CombatAnyAssetListener);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherCombatAnyAssetListener = matcher;
            }

            return _matcherCombatAnyAssetListener;
        }
    }

    /// <summary>
    /// The first read builds an AllOf matcher on CombatComponentsLookup.CombatFacingListener and
    /// stores it in _matcherCombatFacingListener, so every later caller gets that same instance.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> CombatFacingListener {
        get {
            if (_matcherCombatFacingListener == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.CombatFacingListener);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherCombatFacingListener = matcher;
            }

            return _matcherCombatFacingListener;
        }
    }

    /// <summary>
    /// Carries exactly one index, CombatComponentsLookup.CombatFinishRequest, so it can be handed
    /// to the AllOf or AnyOf overloads that merge matchers, which accept only single-index
    /// matchers.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> CombatFinishRequest {
        get {
            if (_matcherCombatFinishRequest == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.CombatFinishRequest);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherCombatFinishRequest = matcher;
            }

            return _matcherCombatFinishRequest;
        }
    }

    /// <summary>
    /// Builds a filter on CombatComponentsLookup.CombatListener when first read; the componentNames
    /// attached before caching make its ToString name the component rather than print its bare
    /// index.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> CombatListener {
        get {
            if (_matcherCombatListener == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.CombatListener);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherCombatListener = matcher;
            }

            return _matcherCombatListener;
        }
    }

    /// <summary>
    /// Reads CombatComponentsLookup.CombatPositionListener only while
    /// _matcherCombatPositionListener is still null, then serves the stored matcher; an entity
    /// without that component never matches it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> CombatPositionListener {
        get {
            if (_matcherCombatPositionListener == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.CombatPositionListener);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherCombatPositionListener = matcher;
            }

            return _matcherCombatPositionListener;
        }
    }

    /// <summary>
    /// Single-component AllOf matcher for CombatComponentsLookup.CombatRotationListener, created
    /// once and then held in its static field for the rest of the run, since nothing here clears
    /// it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> CombatRotationListener {
        get {
            if (_matcherCombatRotationListener == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.CombatRotationListener);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherCombatRotationListener = matcher;
            }

            return _matcherCombatRotationListener;
        }
    }

    /// <summary>
    /// Wraps CombatComponentsLookup.CombatScaleListener in a named AllOf matcher and caches it; to
    /// require this component together with others, merge it with their matchers through AllOf.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> CombatScaleListener {
        get {
            if (_matcherCombatScaleListener == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.CombatScaleListener);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherCombatScaleListener = matcher;
            }

            return _matcherCombatScaleListener;
        }
    }

    /// <summary>
    /// Returns the shared matcher for CombatComponentsLookup.CombatView and builds it on the first
    /// read; an entity matches when it has that one component, whatever else it carries.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> CombatView {
        get {
            if (_matcherCombatView == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.CombatView);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherCombatView = matcher;
            }

            return _matcherCombatView;
        }
    }

    /// <summary>
    /// The first read builds an AllOf matcher on CombatComponentsLookup.Concussed and stores it in
    /// _matcherConcussed, so every later caller gets that same instance.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> Concussed {
        get {
            if (_matcherConcussed == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.Concussed);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherConcussed = matcher;
            }

            return _matcherConcussed;
        }
    }

    /// <summary>
    /// Carries exactly one index, CombatComponentsLookup.ContextLinkPersistent, so it can be handed
    /// to the AllOf or AnyOf overloads that merge matchers, which accept only single-index
    /// matchers.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> ContextLinkPersistent {
        get {
            if (_matcherContextLinkPersistent == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.ContextLinkPersistent);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherContextLinkPersistent = matcher;
            }

            return _matcherContextLinkPersistent;
        }
    }

    /// <summary>
    /// Builds a filter on CombatComponentsLookup.Crashable when first read; the componentNames
    /// attached before caching make its ToString name the component rather than print its bare
    /// index.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> Crashable {
        get {
            if (_matcherCrashable == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.Crashable);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherCrashable = matcher;
            }

            return _matcherCrashable;
        }
    }

    /// <summary>
    /// Reads CombatComponentsLookup.Crashing only while _matcherCrashing is still null, then serves
    /// the stored matcher; an entity without that component never matches it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> Crashing {
        get {
            if (_matcherCrashing == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.Crashing);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherCrashing = matcher;
            }

            return _matcherCrashing;
        }
    }

    /// <summary>
    /// Single-component AllOf matcher for CombatComponentsLookup.CreationTime, created once and
    /// then held in its static field for the rest of the run, since nothing here clears it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> CreationTime {
        get {
            if (_matcherCreationTime == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.CreationTime);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherCreationTime = matcher;
            }

            return _matcherCreationTime;
        }
    }

    /// <summary>
    /// Wraps CombatComponentsLookup.CurrentDashAction in a named AllOf matcher and caches it; to
    /// require this component together with others, merge it with their matchers through AllOf.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> CurrentDashAction {
        get {
            if (_matcherCurrentDashAction == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.CurrentDashAction);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherCurrentDashAction = matcher;
            }

            return _matcherCurrentDashAction;
        }
    }

    /// <summary>
    /// Returns the shared matcher for CombatComponentsLookup.CurrentEquipmentAction and builds it
    /// on the first read; an entity matches when it has that one component, whatever else it
    /// carries.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> CurrentEquipmentAction {
        get {
            if (_matcherCurrentEquipmentAction == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.CurrentEquipmentAction);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherCurrentEquipmentAction = matcher;
            }

            return _matcherCurrentEquipmentAction;
        }
    }

    /// <summary>
    /// The first read builds an AllOf matcher on
    /// CombatComponentsLookup.CurrentEquipmentActionGeneral and stores it in
    /// _matcherCurrentEquipmentActionGeneral, so every later caller gets that same instance.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> CurrentEquipmentActionGeneral {
        get {
            if (_matcherCurrentEquipmentActionGeneral == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.CurrentEquipmentActionGeneral);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherCurrentEquipmentActionGeneral = matcher;
            }

            return _matcherCurrentEquipmentActionGeneral;
        }
    }

    /// <summary>
    /// Carries exactly one index, CombatComponentsLookup.CurrentMeleeAction, so it can be handed to
    /// the AllOf or AnyOf overloads that merge matchers, which accept only single-index matchers.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> CurrentMeleeAction {
        get {
            if (_matcherCurrentMeleeAction == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.CurrentMeleeAction);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherCurrentMeleeAction = matcher;
            }

            return _matcherCurrentMeleeAction;
        }
    }

    /// <summary>
    /// Builds a filter on CombatComponentsLookup.CurrentMovementAction when first read; the
    /// componentNames attached before caching make its ToString name the component rather than
    /// print its bare index.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> CurrentMovementAction {
        get {
            if (_matcherCurrentMovementAction == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.CurrentMovementAction);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherCurrentMovementAction = matcher;
            }

            return _matcherCurrentMovementAction;
        }
    }

    /// <summary>
    /// Reads CombatComponentsLookup.CurrentMovementActionOutput only while
    /// _matcherCurrentMovementActionOutput is still null, then serves the stored matcher; an entity
    /// without that component never matches it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> CurrentMovementActionOutput {
        get {
            if (_matcherCurrentMovementActionOutput == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.CurrentMovementActionOutput);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherCurrentMovementActionOutput = matcher;
            }

            return _matcherCurrentMovementActionOutput;
        }
    }

    /// <summary>
    /// Single-component AllOf matcher for CombatComponentsLookup.CurrentTurn, created once and then
    /// held in its static field for the rest of the run, since nothing here clears it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> CurrentTurn {
        get {
            if (_matcherCurrentTurn == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.CurrentTurn);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherCurrentTurn = matcher;
            }

            return _matcherCurrentTurn;
        }
    }

    /// <summary>
    /// Wraps CombatComponentsLookup.CurrentWaitAction in a named AllOf matcher and caches it; to
    /// require this component together with others, merge it with their matchers through AllOf.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> CurrentWaitAction {
        get {
            if (_matcherCurrentWaitAction == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.CurrentWaitAction);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherCurrentWaitAction = matcher;
            }

            return _matcherCurrentWaitAction;
        }
    }

    /// <summary>
    /// Returns the shared matcher for CombatComponentsLookup.DamageDispersed and builds it on the
    /// first read; an entity matches when it has that one component, whatever else it carries.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> DamageDispersed {
        get {
            if (_matcherDamageDispersed == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.DamageDispersed);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherDamageDispersed = matcher;
            }

            return _matcherDamageDispersed;
        }
    }

    /// <summary>
    /// The first read builds an AllOf matcher on CombatComponentsLookup.DamageEvent and stores it
    /// in _matcherDamageEvent, so every later caller gets that same instance.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> DamageEvent {
        get {
            if (_matcherDamageEvent == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.DamageEvent);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherDamageEvent = matcher;
            }

            return _matcherDamageEvent;
        }
    }

    /// <summary>
    /// Carries exactly one index, CombatComponentsLookup.DamageEventInternal, so it can be handed
    /// to the AllOf or AnyOf overloads that merge matchers, which accept only single-index
    /// matchers.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> DamageEventInternal {
        get {
            if (_matcherDamageEventInternal == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.DamageEventInternal);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherDamageEventInternal = matcher;
            }

            return _matcherDamageEventInternal;
        }
    }

    /// <summary>
    /// Builds a filter on CombatComponentsLookup.DamageEventShielded when first read; the
    /// componentNames attached before caching make its ToString name the component rather than
    /// print its bare index.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> DamageEventShielded {
        get {
            if (_matcherDamageEventShielded == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.DamageEventShielded);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherDamageEventShielded = matcher;
            }

            return _matcherDamageEventShielded;
        }
    }

    /// <summary>
    /// Reads CombatComponentsLookup.DamageFromRicochet only while _matcherDamageFromRicochet is
    /// still null, then serves the stored matcher; an entity without that component never matches
    /// it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> DamageFromRicochet {
        get {
            if (_matcherDamageFromRicochet == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.DamageFromRicochet);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherDamageFromRicochet = matcher;
            }

            return _matcherDamageFromRicochet;
        }
    }

    /// <summary>
    /// Single-component AllOf matcher for CombatComponentsLookup.DamageGroup, created once and then
    /// held in its static field for the rest of the run, since nothing here clears it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> DamageGroup {
        get {
            if (_matcherDamageGroup == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.DamageGroup);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherDamageGroup = matcher;
            }

            return _matcherDamageGroup;
        }
    }

    /// <summary>
    /// Wraps CombatComponentsLookup.DamageHeat in a named AllOf matcher and caches it; to require
    /// this component together with others, merge it with their matchers through AllOf.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> DamageHeat {
        get {
            if (_matcherDamageHeat == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.DamageHeat);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherDamageHeat = matcher;
            }

            return _matcherDamageHeat;
        }
    }

    /// <summary>
    /// Returns the shared matcher for CombatComponentsLookup.DamageOptimal and builds it on the
    /// first read; an entity matches when it has that one component, whatever else it carries.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> DamageOptimal {
        get {
            if (_matcherDamageOptimal == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.DamageOptimal);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherDamageOptimal = matcher;
            }

            return _matcherDamageOptimal;
        }
    }

    /// <summary>
    /// The first read builds an AllOf matcher on CombatComponentsLookup.DamageSplash and stores it
    /// in _matcherDamageSplash, so every later caller gets that same instance.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> DamageSplash {
        get {
            if (_matcherDamageSplash == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.DamageSplash);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherDamageSplash = matcher;
            }

            return _matcherDamageSplash;
        }
    }

    /// <summary>
    /// Carries exactly one index, CombatComponentsLookup.DataLinkSubsystemProjectile, so it can be
    /// handed to the AllOf or AnyOf overloads that merge matchers, which accept only single-index
    /// matchers.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> DataLinkSubsystemProjectile {
        get {
            if (_matcherDataLinkSubsystemProjectile == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.DataLinkSubsystemProjectile);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherDataLinkSubsystemProjectile = matcher;
            }

            return _matcherDataLinkSubsystemProjectile;
        }
    }

    /// <summary>
    /// Builds a filter on CombatComponentsLookup.Delay when first read; the componentNames attached
    /// before caching make its ToString name the component rather than print its bare index.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> Delay {
        get {
            if (_matcherDelay == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.Delay);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherDelay = matcher;
            }

            return _matcherDelay;
        }
    }

    /// <summary>
    /// Reads CombatComponentsLookup.DependentRigidbody only while _matcherDependentRigidbody is
    /// still null, then serves the stored matcher; an entity without that component never matches
    /// it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> DependentRigidbody {
        get {
            if (_matcherDependentRigidbody == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.DependentRigidbody);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherDependentRigidbody = matcher;
            }

            return _matcherDependentRigidbody;
        }
    }

    /// <summary>
    /// Single-component AllOf matcher for CombatComponentsLookup.Destroyed, created once and then
    /// held in its static field for the rest of the run, since nothing here clears it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> Destroyed {
        get {
            if (_matcherDestroyed == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.Destroyed);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherDestroyed = matcher;
            }

            return _matcherDestroyed;
        }
    }

    /// <summary>
    /// Wraps CombatComponentsLookup.DestructionCount in a named AllOf matcher and caches it; to
    /// require this component together with others, merge it with their matchers through AllOf.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> DestructionCount {
        get {
            if (_matcherDestructionCount == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.DestructionCount);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherDestructionCount = matcher;
            }

            return _matcherDestructionCount;
        }
    }

    /// <summary>
    /// Returns the shared matcher for CombatComponentsLookup.DirectionActionPrimary and builds it
    /// on the first read; an entity matches when it has that one component, whatever else it
    /// carries.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> DirectionActionPrimary {
        get {
            if (_matcherDirectionActionPrimary == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.DirectionActionPrimary);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherDirectionActionPrimary = matcher;
            }

            return _matcherDirectionActionPrimary;
        }
    }

    /// <summary>
    /// The first read builds an AllOf matcher on CombatComponentsLookup.DirectionActionSecondary
    /// and stores it in _matcherDirectionActionSecondary, so every later caller gets that same
    /// instance.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> DirectionActionSecondary {
        get {
            if (_matcherDirectionActionSecondary == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.DirectionActionSecondary);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherDirectionActionSecondary = matcher;
            }

            return _matcherDirectionActionSecondary;
        }
    }

    /// <summary>
    /// Carries exactly one index, CombatComponentsLookup.DirectionTargetPrimary, so it can be
    /// handed to the AllOf or AnyOf overloads that merge matchers, which accept only single-index
    /// matchers.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> DirectionTargetPrimary {
        get {
            if (_matcherDirectionTargetPrimary == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.DirectionTargetPrimary);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherDirectionTargetPrimary = matcher;
            }

            return _matcherDirectionTargetPrimary;
        }
    }

    /// <summary>
    /// Builds a filter on CombatComponentsLookup.DirectionTargetSecondary when first read; the
    /// componentNames attached before caching make its ToString name the component rather than
    /// print its bare index.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> DirectionTargetSecondary {
        get {
            if (_matcherDirectionTargetSecondary == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.DirectionTargetSecondary);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherDirectionTargetSecondary = matcher;
            }

            return _matcherDirectionTargetSecondary;
        }
    }

    /// <summary>
    /// Reads CombatComponentsLookup.DirectionTargetSource only while _matcherDirectionTargetSource
    /// is still null, then serves the stored matcher; an entity without that component never
    /// matches it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> DirectionTargetSource {
        get {
            if (_matcherDirectionTargetSource == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.DirectionTargetSource);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherDirectionTargetSource = matcher;
            }

            return _matcherDirectionTargetSource;
        }
    }

    /// <summary>
    /// Single-component AllOf matcher for CombatComponentsLookup.DisposalTime, created once and
    /// then held in its static field for the rest of the run, since nothing here clears it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> DisposalTime {
        get {
            if (_matcherDisposalTime == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.DisposalTime);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherDisposalTime = matcher;
            }

            return _matcherDisposalTime;
        }
    }

    /// <summary>
    /// Wraps CombatComponentsLookup.Duration in a named AllOf matcher and caches it; to require
    /// this component together with others, merge it with their matchers through AllOf.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> Duration {
        get {
            if (_matcherDuration == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.Duration);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherDuration = matcher;
            }

            return _matcherDuration;
        }
    }

    /// <summary>
    /// Returns the shared matcher for CombatComponentsLookup.EmergencyVenting and builds it on the
    /// first read; an entity matches when it has that one component, whatever else it carries.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> EmergencyVenting {
        get {
            if (_matcherEmergencyVenting == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.EmergencyVenting);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherEmergencyVenting = matcher;
            }

            return _matcherEmergencyVenting;
        }
    }

    /// <summary>
    /// The first read builds an AllOf matcher on CombatComponentsLookup.EnergyBeamEmission and
    /// stores it in _matcherEnergyBeamEmission, so every later caller gets that same instance.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> EnergyBeamEmission {
        get {
            if (_matcherEnergyBeamEmission == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.EnergyBeamEmission);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherEnergyBeamEmission = matcher;
            }

            return _matcherEnergyBeamEmission;
        }
    }

    /// <summary>
    /// Carries exactly one index, CombatComponentsLookup.EnergyBeamProjection, so it can be handed
    /// to the AllOf or AnyOf overloads that merge matchers, which accept only single-index
    /// matchers.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> EnergyBeamProjection {
        get {
            if (_matcherEnergyBeamProjection == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.EnergyBeamProjection);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherEnergyBeamProjection = matcher;
            }

            return _matcherEnergyBeamProjection;
        }
    }

    /// <summary>
    /// Builds a filter on CombatComponentsLookup.EnvironmentalCrashDamageCooldown when first read;
    /// the componentNames attached before caching make its ToString name the component rather than
    /// print its bare index.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> EnvironmentalCrashDamageCooldown {
        get {
            if (_matcherEnvironmentalCrashDamageCooldown == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.EnvironmentalCrashDamageCooldown);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherEnvironmentalCrashDamageCooldown = matcher;
            }

            return _matcherEnvironmentalCrashDamageCooldown;
        }
    }

    /// <summary>
    /// Reads CombatComponentsLookup.EventSourceEntity only while _matcherEventSourceEntity is still
    /// null, then serves the stored matcher; an entity without that component never matches it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> EventSourceEntity {
        get {
            if (_matcherEventSourceEntity == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.EventSourceEntity);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherEventSourceEntity = matcher;
            }

            return _matcherEventSourceEntity;
        }
    }

    /// <summary>
    /// Single-component AllOf matcher for CombatComponentsLookup.EventTargetEntity, created once
    /// and then held in its static field for the rest of the run, since nothing here clears it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> EventTargetEntity {
        get {
            if (_matcherEventTargetEntity == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.EventTargetEntity);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherEventTargetEntity = matcher;
            }

            return _matcherEventTargetEntity;
        }
    }

    /// <summary>
    /// Wraps CombatComponentsLookup.ExecutionHistory in a named AllOf matcher and caches it; to
    /// require this component together with others, merge it with their matchers through AllOf.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> ExecutionHistory {
        get {
            if (_matcherExecutionHistory == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.ExecutionHistory);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherExecutionHistory = matcher;
            }

            return _matcherExecutionHistory;
        }
    }

    /// <summary>
    /// Returns the shared matcher for CombatComponentsLookup.Facing and builds it on the first
    /// read; an entity matches when it has that one component, whatever else it carries.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> Facing {
        get {
            if (_matcherFacing == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.Facing);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherFacing = matcher;
            }

            return _matcherFacing;
        }
    }

    /// <summary>
    /// The first read builds an AllOf matcher on CombatComponentsLookup.FlightInfo and stores it in
    /// _matcherFlightInfo, so every later caller gets that same instance.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> FlightInfo {
        get {
            if (_matcherFlightInfo == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.FlightInfo);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherFlightInfo = matcher;
            }

            return _matcherFlightInfo;
        }
    }

    /// <summary>
    /// Carries exactly one index, CombatComponentsLookup.FragmentationTime, so it can be handed to
    /// the AllOf or AnyOf overloads that merge matchers, which accept only single-index matchers.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> FragmentationTime {
        get {
            if (_matcherFragmentationTime == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.FragmentationTime);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherFragmentationTime = matcher;
            }

            return _matcherFragmentationTime;
        }
    }

    /// <summary>
    /// Builds a filter on CombatComponentsLookup.Heat when first read; the componentNames attached
    /// before caching make its ToString name the component rather than print its bare index.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> Heat {
        get {
            if (_matcherHeat == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.Heat);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherHeat = matcher;
            }

            return _matcherHeat;
        }
    }

    /// <summary>
    /// Reads CombatComponentsLookup.Hidden only while _matcherHidden is still null, then serves the
    /// stored matcher; an entity without that component never matches it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> Hidden {
        get {
            if (_matcherHidden == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.Hidden);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherHidden = matcher;
            }

            return _matcherHidden;
        }
    }

    /// <summary>
    /// Single-component AllOf matcher for CombatComponentsLookup.HitAnimationVector, created once
    /// and then held in its static field for the rest of the run, since nothing here clears it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> HitAnimationVector {
        get {
            if (_matcherHitAnimationVector == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.HitAnimationVector);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherHitAnimationVector = matcher;
            }

            return _matcherHitAnimationVector;
        }
    }

    /// <summary>
    /// Wraps CombatComponentsLookup.HitDirectionModifiers in a named AllOf matcher and caches it;
    /// to require this component together with others, merge it with their matchers through AllOf.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> HitDirectionModifiers {
        get {
            if (_matcherHitDirectionModifiers == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.HitDirectionModifiers);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherHitDirectionModifiers = matcher;
            }

            return _matcherHitDirectionModifiers;
        }
    }

    /// <summary>
    /// Returns the shared matcher for CombatComponentsLookup.Id and builds it on the first read; an
    /// entity matches when it has that one component, whatever else it carries.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> Id {
        get {
            if (_matcherId == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.Id);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherId = matcher;
            }

            return _matcherId;
        }
    }

    /// <summary>
    /// The first read builds an AllOf matcher on CombatComponentsLookup.IdlingTimer and stores it
    /// in _matcherIdlingTimer, so every later caller gets that same instance.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> IdlingTimer {
        get {
            if (_matcherIdlingTimer == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.IdlingTimer);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherIdlingTimer = matcher;
            }

            return _matcherIdlingTimer;
        }
    }

    /// <summary>
    /// Carries exactly one index, CombatComponentsLookup.ImpactSound, so it can be handed to the
    /// AllOf or AnyOf overloads that merge matchers, which accept only single-index matchers.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> ImpactSound {
        get {
            if (_matcherImpactSound == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.ImpactSound);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherImpactSound = matcher;
            }

            return _matcherImpactSound;
        }
    }

    /// <summary>
    /// Builds a filter on CombatComponentsLookup.ImpactSplash when first read; the componentNames
    /// attached before caching make its ToString name the component rather than print its bare
    /// index.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> ImpactSplash {
        get {
            if (_matcherImpactSplash == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.ImpactSplash);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherImpactSplash = matcher;
            }

            return _matcherImpactSplash;
        }
    }

    /// <summary>
    /// Reads CombatComponentsLookup.ImpactSplashOnDamage only while _matcherImpactSplashOnDamage is
    /// still null, then serves the stored matcher; an entity without that component never matches
    /// it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> ImpactSplashOnDamage {
        get {
            if (_matcherImpactSplashOnDamage == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.ImpactSplashOnDamage);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherImpactSplashOnDamage = matcher;
            }

            return _matcherImpactSplashOnDamage;
        }
    }

    /// <summary>
    /// Single-component AllOf matcher for CombatComponentsLookup.InflictedBuildup, created once and
    /// then held in its static field for the rest of the run, since nothing here clears it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> InflictedBuildup {
        get {
            if (_matcherInflictedBuildup == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.InflictedBuildup);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherInflictedBuildup = matcher;
            }

            return _matcherInflictedBuildup;
        }
    }

    /// <summary>
    /// Wraps CombatComponentsLookup.InflictedConcussion in a named AllOf matcher and caches it; to
    /// require this component together with others, merge it with their matchers through AllOf.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> InflictedConcussion {
        get {
            if (_matcherInflictedConcussion == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.InflictedConcussion);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherInflictedConcussion = matcher;
            }

            return _matcherInflictedConcussion;
        }
    }

    /// <summary>
    /// Returns the shared matcher for CombatComponentsLookup.InflictedDamage and builds it on the
    /// first read; an entity matches when it has that one component, whatever else it carries.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> InflictedDamage {
        get {
            if (_matcherInflictedDamage == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.InflictedDamage);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherInflictedDamage = matcher;
            }

            return _matcherInflictedDamage;
        }
    }

    /// <summary>
    /// The first read builds an AllOf matcher on CombatComponentsLookup.InflictedDamageNormalized
    /// and stores it in _matcherInflictedDamageNormalized, so every later caller gets that same
    /// instance.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> InflictedDamageNormalized {
        get {
            if (_matcherInflictedDamageNormalized == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.InflictedDamageNormalized);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherInflictedDamageNormalized = matcher;
            }

            return _matcherInflictedDamageNormalized;
        }
    }

    /// <summary>
    /// Carries exactly one index, CombatComponentsLookup.InflictedHeat, so it can be handed to the
    /// AllOf or AnyOf overloads that merge matchers, which accept only single-index matchers.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> InflictedHeat {
        get {
            if (_matcherInflictedHeat == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.InflictedHeat);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherInflictedHeat = matcher;
            }

            return _matcherInflictedHeat;
        }
    }

    /// <summary>
    /// Builds a filter on CombatComponentsLookup.InflictedImpact when first read; the
    /// componentNames attached before caching make its ToString name the component rather than
    /// print its bare index.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> InflictedImpact {
        get {
            if (_matcherInflictedImpact == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.InflictedImpact);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherInflictedImpact = matcher;
            }

            return _matcherInflictedImpact;
        }
    }

    /// <summary>
    /// Reads CombatComponentsLookup.InflictedStagger only while _matcherInflictedStagger is still
    /// null, then serves the stored matcher; an entity without that component never matches it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> InflictedStagger {
        get {
            if (_matcherInflictedStagger == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.InflictedStagger);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherInflictedStagger = matcher;
            }

            return _matcherInflictedStagger;
        }
    }

    /// <summary>
    /// Single-component AllOf matcher for CombatComponentsLookup.LandingData, created once and then
    /// held in its static field for the rest of the run, since nothing here clears it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> LandingData {
        get {
            if (_matcherLandingData == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.LandingData);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherLandingData = matcher;
            }

            return _matcherLandingData;
        }
    }

    /// <summary>
    /// Wraps CombatComponentsLookup.LandingDataCustom in a named AllOf matcher and caches it; it
    /// tests only its own index, so an entity holding LandingData alone does not match it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> LandingDataCustom {
        get {
            if (_matcherLandingDataCustom == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.LandingDataCustom);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherLandingDataCustom = matcher;
            }

            return _matcherLandingDataCustom;
        }
    }

    /// <summary>
    /// Returns the shared matcher for CombatComponentsLookup.LastDamagedTime and builds it on the
    /// first read; an entity matches when it has that one component, whatever else it carries.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> LastDamagedTime {
        get {
            if (_matcherLastDamagedTime == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.LastDamagedTime);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherLastDamagedTime = matcher;
            }

            return _matcherLastDamagedTime;
        }
    }

    /// <summary>
    /// The first read builds an AllOf matcher on CombatComponentsLookup.Level and stores it in
    /// _matcherLevel, so every later caller gets that same instance.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> Level {
        get {
            if (_matcherLevel == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.Level);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherLevel = matcher;
            }

            return _matcherLevel;
        }
    }

    /// <summary>
    /// Carries exactly one index, CombatComponentsLookup.LocalCenterPoint, so it can be handed to
    /// the AllOf or AnyOf overloads that merge matchers, which accept only single-index matchers.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> LocalCenterPoint {
        get {
            if (_matcherLocalCenterPoint == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.LocalCenterPoint);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherLocalCenterPoint = matcher;
            }

            return _matcherLocalCenterPoint;
        }
    }

    /// <summary>
    /// Builds a filter on CombatComponentsLookup.MapBounds when first read; the componentNames
    /// attached before caching make its ToString name the component rather than print its bare
    /// index.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> MapBounds {
        get {
            if (_matcherMapBounds == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.MapBounds);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherMapBounds = matcher;
            }

            return _matcherMapBounds;
        }
    }

    /// <summary>
    /// Reads CombatComponentsLookup.Mass only while _matcherMass is still null, then serves the
    /// stored matcher; an entity without that component never matches it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> Mass {
        get {
            if (_matcherMass == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.Mass);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherMass = matcher;
            }

            return _matcherMass;
        }
    }

    /// <summary>
    /// Single-component AllOf matcher for CombatComponentsLookup.MechAnimationView, created once
    /// and then held in its static field for the rest of the run, since nothing here clears it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> MechAnimationView {
        get {
            if (_matcherMechAnimationView == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.MechAnimationView);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherMechAnimationView = matcher;
            }

            return _matcherMechAnimationView;
        }
    }

    /// <summary>
    /// Wraps CombatComponentsLookup.MovementRepairScheduled in a named AllOf matcher and caches it;
    /// to require this component together with others, merge it with their matchers through AllOf.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> MovementRepairScheduled {
        get {
            if (_matcherMovementRepairScheduled == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.MovementRepairScheduled);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherMovementRepairScheduled = matcher;
            }

            return _matcherMovementRepairScheduled;
        }
    }

    /// <summary>
    /// Returns the shared matcher for CombatComponentsLookup.MovementRestricted and builds it on
    /// the first read; an entity matches when it has that one component, whatever else it carries.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> MovementRestricted {
        get {
            if (_matcherMovementRestricted == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.MovementRestricted);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherMovementRestricted = matcher;
            }

            return _matcherMovementRestricted;
        }
    }

    /// <summary>
    /// The first read builds an AllOf matcher on CombatComponentsLookup.MovementSpeedCurrent and
    /// stores it in _matcherMovementSpeedCurrent, so every later caller gets that same instance.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> MovementSpeedCurrent {
        get {
            if (_matcherMovementSpeedCurrent == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.MovementSpeedCurrent);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherMovementSpeedCurrent = matcher;
            }

            return _matcherMovementSpeedCurrent;
        }
    }

    /// <summary>
    /// Carries exactly one index, CombatComponentsLookup.MusicDynamic, so it can be handed to the
    /// AllOf or AnyOf overloads that merge matchers, which accept only single-index matchers.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> MusicDynamic {
        get {
            if (_matcherMusicDynamic == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.MusicDynamic);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherMusicDynamic = matcher;
            }

            return _matcherMusicDynamic;
        }
    }

    /// <summary>
    /// Builds a filter on CombatComponentsLookup.MusicDynamicExecutionAllowed when first read; the
    /// componentNames attached before caching make its ToString name the component rather than
    /// print its bare index.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> MusicDynamicExecutionAllowed {
        get {
            if (_matcherMusicDynamicExecutionAllowed == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.MusicDynamicExecutionAllowed);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherMusicDynamicExecutionAllowed = matcher;
            }

            return _matcherMusicDynamicExecutionAllowed;
        }
    }

    /// <summary>
    /// Reads CombatComponentsLookup.MusicDynamicIntensity only while _matcherMusicDynamicIntensity
    /// is still null, then serves the stored matcher; an entity without that component never
    /// matches it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> MusicDynamicIntensity {
        get {
            if (_matcherMusicDynamicIntensity == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.MusicDynamicIntensity);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherMusicDynamicIntensity = matcher;
            }

            return _matcherMusicDynamicIntensity;
        }
    }

    /// <summary>
    /// Single-component AllOf matcher for CombatComponentsLookup.MusicDynamicMood, created once and
    /// then held in its static field for the rest of the run, since nothing here clears it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> MusicDynamicMood {
        get {
            if (_matcherMusicDynamicMood == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.MusicDynamicMood);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherMusicDynamicMood = matcher;
            }

            return _matcherMusicDynamicMood;
        }
    }

    /// <summary>
    /// Wraps CombatComponentsLookup.MusicReactiveDisabled in a named AllOf matcher and caches it;
    /// to require this component together with others, merge it with their matchers through AllOf.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> MusicReactiveDisabled {
        get {
            if (_matcherMusicReactiveDisabled == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.MusicReactiveDisabled);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherMusicReactiveDisabled = matcher;
            }

            return _matcherMusicReactiveDisabled;
        }
    }

    /// <summary>
    /// Returns the shared matcher for CombatComponentsLookup.MusicReactiveModifier and builds it on
    /// the first read; an entity matches when it has that one component, whatever else it carries.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> MusicReactiveModifier {
        get {
            if (_matcherMusicReactiveModifier == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.MusicReactiveModifier);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherMusicReactiveModifier = matcher;
            }

            return _matcherMusicReactiveModifier;
        }
    }

    /// <summary>
    /// The first read builds an AllOf matcher on CombatComponentsLookup.MusicReactiveStatus and
    /// stores it in _matcherMusicReactiveStatus, so every later caller gets that same instance.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> MusicReactiveStatus {
        get {
            if (_matcherMusicReactiveStatus == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.MusicReactiveStatus);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherMusicReactiveStatus = matcher;
            }

            return _matcherMusicReactiveStatus;
        }
    }

    /// <summary>
    /// Carries exactly one index, CombatComponentsLookup.MusicRefreshRequired, so it can be handed
    /// to the AllOf or AnyOf overloads that merge matchers, which accept only single-index
    /// matchers.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> MusicRefreshRequired {
        get {
            if (_matcherMusicRefreshRequired == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.MusicRefreshRequired);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherMusicRefreshRequired = matcher;
            }

            return _matcherMusicRefreshRequired;
        }
    }

    /// <summary>
    /// Builds a filter on CombatComponentsLookup.NavigationLinkCurrent when first read; the
    /// componentNames attached before caching make its ToString name the component rather than
    /// print its bare index.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> NavigationLinkCurrent {
        get {
            if (_matcherNavigationLinkCurrent == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.NavigationLinkCurrent);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherNavigationLinkCurrent = matcher;
            }

            return _matcherNavigationLinkCurrent;
        }
    }

    /// <summary>
    /// Reads CombatComponentsLookup.Overheating only while _matcherOverheating is still null, then
    /// serves the stored matcher; an entity without that component never matches it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> Overheating {
        get {
            if (_matcherOverheating == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.Overheating);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherOverheating = matcher;
            }

            return _matcherOverheating;
        }
    }

    /// <summary>
    /// Single-component AllOf matcher for CombatComponentsLookup.OwnerAllied, created once and then
    /// held in its static field for the rest of the run, since nothing here clears it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> OwnerAllied {
        get {
            if (_matcherOwnerAllied == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.OwnerAllied);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherOwnerAllied = matcher;
            }

            return _matcherOwnerAllied;
        }
    }

    /// <summary>
    /// Wraps CombatComponentsLookup.OwnerEntity in a named AllOf matcher and caches it; to require
    /// this component together with others, merge it with their matchers through AllOf.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> OwnerEntity {
        get {
            if (_matcherOwnerEntity == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.OwnerEntity);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherOwnerEntity = matcher;
            }

            return _matcherOwnerEntity;
        }
    }

    /// <summary>
    /// Returns the shared matcher for CombatComponentsLookup.Painted and builds it on the first
    /// read; an entity matches when it has that one component, whatever else it carries.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> Painted {
        get {
            if (_matcherPainted == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.Painted);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherPainted = matcher;
            }

            return _matcherPainted;
        }
    }

    /// <summary>
    /// The first read builds an AllOf matcher on CombatComponentsLookup.ParentAction and stores it
    /// in _matcherParentAction, so every later caller gets that same instance.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> ParentAction {
        get {
            if (_matcherParentAction == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.ParentAction);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherParentAction = matcher;
            }

            return _matcherParentAction;
        }
    }

    /// <summary>
    /// Carries exactly one index, CombatComponentsLookup.ParentEntityLink, so it can be handed to
    /// the AllOf or AnyOf overloads that merge matchers, which accept only single-index matchers.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> ParentEntityLink {
        get {
            if (_matcherParentEntityLink == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.ParentEntityLink);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherParentEntityLink = matcher;
            }

            return _matcherParentEntityLink;
        }
    }

    /// <summary>
    /// Builds a filter on CombatComponentsLookup.ParentPart when first read; the componentNames
    /// attached before caching make its ToString name the component rather than print its bare
    /// index.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> ParentPart {
        get {
            if (_matcherParentPart == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.ParentPart);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherParentPart = matcher;
            }

            return _matcherParentPart;
        }
    }

    /// <summary>
    /// Reads CombatComponentsLookup.ParentSubsystem only while _matcherParentSubsystem is still
    /// null, then serves the stored matcher; an entity without that component never matches it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> ParentSubsystem {
        get {
            if (_matcherParentSubsystem == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.ParentSubsystem);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherParentSubsystem = matcher;
            }

            return _matcherParentSubsystem;
        }
    }

    /// <summary>
    /// Single-component AllOf matcher for CombatComponentsLookup.ParentTrackingRequest, created
    /// once and then held in its static field for the rest of the run, since nothing here clears
    /// it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> ParentTrackingRequest {
        get {
            if (_matcherParentTrackingRequest == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.ParentTrackingRequest);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherParentTrackingRequest = matcher;
            }

            return _matcherParentTrackingRequest;
        }
    }

    /// <summary>
    /// Wraps CombatComponentsLookup.PathRescanRequest in a named AllOf matcher and caches it; to
    /// require this component together with others, merge it with their matchers through AllOf.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> PathRescanRequest {
        get {
            if (_matcherPathRescanRequest == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.PathRescanRequest);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherPathRescanRequest = matcher;
            }

            return _matcherPathRescanRequest;
        }
    }

    /// <summary>
    /// Returns the shared matcher for CombatComponentsLookup.PathfindingLink and builds it on the
    /// first read; an entity matches when it has that one component, whatever else it carries.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> PathfindingLink {
        get {
            if (_matcherPathfindingLink == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.PathfindingLink);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherPathfindingLink = matcher;
            }

            return _matcherPathfindingLink;
        }
    }

    /// <summary>
    /// The first read builds an AllOf matcher on CombatComponentsLookup.PhysicsLink and stores it
    /// in _matcherPhysicsLink, so every later caller gets that same instance.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> PhysicsLink {
        get {
            if (_matcherPhysicsLink == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.PhysicsLink);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherPhysicsLink = matcher;
            }

            return _matcherPhysicsLink;
        }
    }

    /// <summary>
    /// Carries exactly one index, CombatComponentsLookup.PhysicsStep, so it can be handed to the
    /// AllOf or AnyOf overloads that merge matchers, which accept only single-index matchers.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> PhysicsStep {
        get {
            if (_matcherPhysicsStep == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.PhysicsStep);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherPhysicsStep = matcher;
            }

            return _matcherPhysicsStep;
        }
    }

    /// <summary>
    /// Builds a filter on CombatComponentsLookup.PhysicsStepLength when first read; the
    /// componentNames attached before caching make its ToString name the component rather than
    /// print its bare index.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> PhysicsStepLength {
        get {
            if (_matcherPhysicsStepLength == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.PhysicsStepLength);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherPhysicsStepLength = matcher;
            }

            return _matcherPhysicsStepLength;
        }
    }

    /// <summary>
    /// Reads CombatComponentsLookup.PlayerControllable only while _matcherPlayerControllable is
    /// still null, then serves the stored matcher; an entity without that component never matches
    /// it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> PlayerControllable {
        get {
            if (_matcherPlayerControllable == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.PlayerControllable);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherPlayerControllable = matcher;
            }

            return _matcherPlayerControllable;
        }
    }

    /// <summary>
    /// Single-component AllOf matcher for CombatComponentsLookup.PlayerIdle, created once and then
    /// held in its static field for the rest of the run, since nothing here clears it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> PlayerIdle {
        get {
            if (_matcherPlayerIdle == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.PlayerIdle);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherPlayerIdle = matcher;
            }

            return _matcherPlayerIdle;
        }
    }

    /// <summary>
    /// Wraps CombatComponentsLookup.Position in a named AllOf matcher and caches it;
    /// AllOf(CombatMatcher.Position, CombatMatcher.Rotation), for example, narrows it to entities
    /// that also hold a rotation component.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> Position {
        get {
            if (_matcherPosition == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.Position);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherPosition = matcher;
            }

            return _matcherPosition;
        }
    }

    /// <summary>
    /// Returns the shared matcher for CombatComponentsLookup.PositionFilterFactor and builds it on
    /// the first read; an entity matches when it has that one component, whatever else it carries.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> PositionFilterFactor {
        get {
            if (_matcherPositionFilterFactor == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.PositionFilterFactor);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherPositionFilterFactor = matcher;
            }

            return _matcherPositionFilterFactor;
        }
    }

    /// <summary>
    /// The first read builds an AllOf matcher on CombatComponentsLookup.PositionFilterVelocity and
    /// stores it in _matcherPositionFilterVelocity, so every later caller gets that same instance.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> PositionFilterVelocity {
        get {
            if (_matcherPositionFilterVelocity == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.PositionFilterVelocity);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherPositionFilterVelocity = matcher;
            }

            return _matcherPositionFilterVelocity;
        }
    }

    /// <summary>
    /// Carries exactly one index, CombatComponentsLookup.PositionTarget, so it can be handed to the
    /// AllOf or AnyOf overloads that merge matchers, which accept only single-index matchers.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> PositionTarget {
        get {
            if (_matcherPositionTarget == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.PositionTarget);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherPositionTarget = matcher;
            }

            return _matcherPositionTarget;
        }
    }

    /// <summary>
    /// Builds a filter on CombatComponentsLookup.PredictionBootable when first read; the
    /// componentNames attached before caching make its ToString name the component rather than
    /// print its bare index.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> PredictionBootable {
        get {
            if (_matcherPredictionBootable == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.PredictionBootable);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherPredictionBootable = matcher;
            }

            return _matcherPredictionBootable;
        }
    }

    /// <summary>
    /// Reads CombatComponentsLookup.PredictionEnabled only while _matcherPredictionEnabled is still
    /// null, then serves the stored matcher; an entity without that component never matches it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> PredictionEnabled {
        get {
            if (_matcherPredictionEnabled == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.PredictionEnabled);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherPredictionEnabled = matcher;
            }

            return _matcherPredictionEnabled;
        }
    }

    /// <summary>
    /// Single-component AllOf matcher for CombatComponentsLookup.PredictionTime, created once and
    /// then held in its static field for the rest of the run, since nothing here clears it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> PredictionTime {
        get {
            if (_matcherPredictionTime == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.PredictionTime);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherPredictionTime = matcher;
            }

            return _matcherPredictionTime;
        }
    }

    /// <summary>
    /// Wraps CombatComponentsLookup.PredictionTimeHorizon in a named AllOf matcher and caches it;
    /// to require this component together with others, merge it with their matchers through AllOf.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> PredictionTimeHorizon {
        get {
            if (_matcherPredictionTimeHorizon == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.PredictionTimeHorizon);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherPredictionTimeHorizon = matcher;
            }

            return _matcherPredictionTimeHorizon;
        }
    }

    /// <summary>
    /// Returns the shared matcher for CombatComponentsLookup.PredictionTimeTarget and builds it on
    /// the first read; an entity matches when it has that one component, whatever else it carries.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> PredictionTimeTarget {
        get {
            if (_matcherPredictionTimeTarget == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.PredictionTimeTarget);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherPredictionTimeTarget = matcher;
            }

            return _matcherPredictionTimeTarget;
        }
    }

    /// <summary>
    /// The first read builds an AllOf matcher on CombatComponentsLookup.PreviousPosition and stores
    /// it in _matcherPreviousPosition, so every later caller gets that same instance.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> PreviousPosition {
        get {
            if (_matcherPreviousPosition == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.PreviousPosition);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherPreviousPosition = matcher;
            }

            return _matcherPreviousPosition;
        }
    }

    /// <summary>
    /// Carries exactly one index, CombatComponentsLookup.PreviousRotation, so it can be handed to
    /// the AllOf or AnyOf overloads that merge matchers, which accept only single-index matchers.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> PreviousRotation {
        get {
            if (_matcherPreviousRotation == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.PreviousRotation);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherPreviousRotation = matcher;
            }

            return _matcherPreviousRotation;
        }
    }

    /// <summary>
    /// Builds a filter on CombatComponentsLookup.ProjectedPosition when first read; the
    /// componentNames attached before caching make its ToString name the component rather than
    /// print its bare index.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> ProjectedPosition {
        get {
            if (_matcherProjectedPosition == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.ProjectedPosition);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherProjectedPosition = matcher;
            }

            return _matcherProjectedPosition;
        }
    }

    /// <summary>
    /// Reads CombatComponentsLookup.ProjectedRotation only while _matcherProjectedRotation is still
    /// null, then serves the stored matcher; an entity without that component never matches it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> ProjectedRotation {
        get {
            if (_matcherProjectedRotation == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.ProjectedRotation);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherProjectedRotation = matcher;
            }

            return _matcherProjectedRotation;
        }
    }

    /// <summary>
    /// Single-component AllOf matcher for CombatComponentsLookup.ProjectileCollision, created once
    /// and then held in its static field for the rest of the run, since nothing here clears it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> ProjectileCollision {
        get {
            if (_matcherProjectileCollision == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.ProjectileCollision);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherProjectileCollision = matcher;
            }

            return _matcherProjectileCollision;
        }
    }

    /// <summary>
    /// Wraps CombatComponentsLookup.ProjectileDestructionPosition in a named AllOf matcher and
    /// caches it; to require this component together with others, merge it with their matchers
    /// through AllOf.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> ProjectileDestructionPosition {
        get {
            if (_matcherProjectileDestructionPosition == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.ProjectileDestructionPosition);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherProjectileDestructionPosition = matcher;
            }

            return _matcherProjectileDestructionPosition;
        }
    }

    /// <summary>
    /// Returns the shared matcher for CombatComponentsLookup.ProjectileDestructionProgress and
    /// builds it on the first read; an entity matches when it has that one component, whatever else
    /// it carries.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> ProjectileDestructionProgress {
        get {
            if (_matcherProjectileDestructionProgress == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.ProjectileDestructionProgress);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherProjectileDestructionProgress = matcher;
            }

            return _matcherProjectileDestructionProgress;
        }
    }

    /// <summary>
    /// The first read builds an AllOf matcher on CombatComponentsLookup.ProjectileFalloffAnimated
    /// and stores it in _matcherProjectileFalloffAnimated, so every later caller gets that same
    /// instance.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> ProjectileFalloffAnimated {
        get {
            if (_matcherProjectileFalloffAnimated == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.ProjectileFalloffAnimated);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherProjectileFalloffAnimated = matcher;
            }

            return _matcherProjectileFalloffAnimated;
        }
    }

    /// <summary>
    /// Carries exactly one index, CombatComponentsLookup.ProjectileGuidancePID, so it can be handed
    /// to the AllOf or AnyOf overloads that merge matchers, which accept only single-index
    /// matchers.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> ProjectileGuidancePID {
        get {
            if (_matcherProjectileGuidancePID == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.ProjectileGuidancePID);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherProjectileGuidancePID = matcher;
            }

            return _matcherProjectileGuidancePID;
        }
    }

    /// <summary>
    /// Builds a filter on CombatComponentsLookup.ProjectileGuidanceProgress when first read; the
    /// componentNames attached before caching make its ToString name the component rather than
    /// print its bare index.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> ProjectileGuidanceProgress {
        get {
            if (_matcherProjectileGuidanceProgress == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.ProjectileGuidanceProgress);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherProjectileGuidanceProgress = matcher;
            }

            return _matcherProjectileGuidanceProgress;
        }
    }

    /// <summary>
    /// Reads CombatComponentsLookup.ProjectileGuidanceSuspended only while
    /// _matcherProjectileGuidanceSuspended is still null, then serves the stored matcher; an entity
    /// without that component never matches it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> ProjectileGuidanceSuspended {
        get {
            if (_matcherProjectileGuidanceSuspended == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.ProjectileGuidanceSuspended);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherProjectileGuidanceSuspended = matcher;
            }

            return _matcherProjectileGuidanceSuspended;
        }
    }

    /// <summary>
    /// Single-component AllOf matcher for CombatComponentsLookup.ProjectileGuidanceTargetBlend,
    /// created once and then held in its static field for the rest of the run, since nothing here
    /// clears it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> ProjectileGuidanceTargetBlend {
        get {
            if (_matcherProjectileGuidanceTargetBlend == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.ProjectileGuidanceTargetBlend);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherProjectileGuidanceTargetBlend = matcher;
            }

            return _matcherProjectileGuidanceTargetBlend;
        }
    }

    /// <summary>
    /// Wraps CombatComponentsLookup.ProjectileGuidanceTargetOffset in a named AllOf matcher and
    /// caches it; to require this component together with others, merge it with their matchers
    /// through AllOf.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> ProjectileGuidanceTargetOffset {
        get {
            if (_matcherProjectileGuidanceTargetOffset == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.ProjectileGuidanceTargetOffset);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherProjectileGuidanceTargetOffset = matcher;
            }

            return _matcherProjectileGuidanceTargetOffset;
        }
    }

    /// <summary>
    /// Returns the shared matcher for CombatComponentsLookup.ProjectileGuidanceTargetPosition and
    /// builds it on the first read; an entity matches when it has that one component, whatever else
    /// it carries.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> ProjectileGuidanceTargetPosition {
        get {
            if (_matcherProjectileGuidanceTargetPosition == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.ProjectileGuidanceTargetPosition);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherProjectileGuidanceTargetPosition = matcher;
            }

            return _matcherProjectileGuidanceTargetPosition;
        }
    }

    /// <summary>
    /// The first read builds an AllOf matcher on CombatComponentsLookup.ProjectileIndex and stores
    /// it in _matcherProjectileIndex, so every later caller gets that same instance.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> ProjectileIndex {
        get {
            if (_matcherProjectileIndex == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.ProjectileIndex);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherProjectileIndex = matcher;
            }

            return _matcherProjectileIndex;
        }
    }

    /// <summary>
    /// Carries exactly one index, CombatComponentsLookup.ProjectilePenetrationInfo, so it can be
    /// handed to the AllOf or AnyOf overloads that merge matchers, which accept only single-index
    /// matchers.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> ProjectilePenetrationInfo {
        get {
            if (_matcherProjectilePenetrationInfo == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.ProjectilePenetrationInfo);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherProjectilePenetrationInfo = matcher;
            }

            return _matcherProjectilePenetrationInfo;
        }
    }

    /// <summary>
    /// Builds a filter on CombatComponentsLookup.ProjectilePrimed when first read; the
    /// componentNames attached before caching make its ToString name the component rather than
    /// print its bare index.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> ProjectilePrimed {
        get {
            if (_matcherProjectilePrimed == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.ProjectilePrimed);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherProjectilePrimed = matcher;
            }

            return _matcherProjectilePrimed;
        }
    }

    /// <summary>
    /// Reads CombatComponentsLookup.ProjectilePrimingAnimated only while
    /// _matcherProjectilePrimingAnimated is still null, then serves the stored matcher; an entity
    /// without that component never matches it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> ProjectilePrimingAnimated {
        get {
            if (_matcherProjectilePrimingAnimated == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.ProjectilePrimingAnimated);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherProjectilePrimingAnimated = matcher;
            }

            return _matcherProjectilePrimingAnimated;
        }
    }

    /// <summary>
    /// Single-component AllOf matcher for CombatComponentsLookup.ProjectileProximityFuse, created
    /// once and then held in its static field for the rest of the run, since nothing here clears
    /// it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> ProjectileProximityFuse {
        get {
            if (_matcherProjectileProximityFuse == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.ProjectileProximityFuse);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherProjectileProximityFuse = matcher;
            }

            return _matcherProjectileProximityFuse;
        }
    }

    /// <summary>
    /// Wraps CombatComponentsLookup.ProjectileRigidbodyDriverInput in a named AllOf matcher and
    /// caches it; to require this component together with others, merge it with their matchers
    /// through AllOf.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> ProjectileRigidbodyDriverInput {
        get {
            if (_matcherProjectileRigidbodyDriverInput == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.ProjectileRigidbodyDriverInput);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherProjectileRigidbodyDriverInput = matcher;
            }

            return _matcherProjectileRigidbodyDriverInput;
        }
    }

    /// <summary>
    /// Returns the shared matcher for CombatComponentsLookup.ProjectileStartPosition and builds it
    /// on the first read; an entity matches when it has that one component, whatever else it
    /// carries.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> ProjectileStartPosition {
        get {
            if (_matcherProjectileStartPosition == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.ProjectileStartPosition);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherProjectileStartPosition = matcher;
            }

            return _matcherProjectileStartPosition;
        }
    }

    /// <summary>
    /// The first read builds an AllOf matcher on CombatComponentsLookup.ProjectileTargetEntity and
    /// stores it in _matcherProjectileTargetEntity, so every later caller gets that same instance.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> ProjectileTargetEntity {
        get {
            if (_matcherProjectileTargetEntity == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.ProjectileTargetEntity);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherProjectileTargetEntity = matcher;
            }

            return _matcherProjectileTargetEntity;
        }
    }

    /// <summary>
    /// Carries exactly one index, CombatComponentsLookup.ProjectileTargetFollowFactors, so it can
    /// be handed to the AllOf or AnyOf overloads that merge matchers, which accept only
    /// single-index matchers.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> ProjectileTargetFollowFactors {
        get {
            if (_matcherProjectileTargetFollowFactors == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.ProjectileTargetFollowFactors);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherProjectileTargetFollowFactors = matcher;
            }

            return _matcherProjectileTargetFollowFactors;
        }
    }

    /// <summary>
    /// Builds a filter on CombatComponentsLookup.ProjectileTargetPosition when first read; the
    /// componentNames attached before caching make its ToString name the component rather than
    /// print its bare index.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> ProjectileTargetPosition {
        get {
            if (_matcherProjectileTargetPosition == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.ProjectileTargetPosition);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherProjectileTargetPosition = matcher;
            }

            return _matcherProjectileTargetPosition;
        }
    }

    /// <summary>
    /// Reads CombatComponentsLookup.ProjectionView only while _matcherProjectionView is still null,
    /// then serves the stored matcher; an entity without that component never matches it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> ProjectionView {
        get {
            if (_matcherProjectionView == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.ProjectionView);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherProjectionView = matcher;
            }

            return _matcherProjectionView;
        }
    }

    /// <summary>
    /// Single-component AllOf matcher for CombatComponentsLookup.PuppetView, created once and then
    /// held in its static field for the rest of the run, since nothing here clears it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> PuppetView {
        get {
            if (_matcherPuppetView == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.PuppetView);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherPuppetView = matcher;
            }

            return _matcherPuppetView;
        }
    }

    /// <summary>
    /// Wraps CombatComponentsLookup.RealTimeAtStepStart in a named AllOf matcher and caches it; to
    /// require this component together with others, merge it with their matchers through AllOf.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> RealTimeAtStepStart {
        get {
            if (_matcherRealTimeAtStepStart == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.RealTimeAtStepStart);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherRealTimeAtStepStart = matcher;
            }

            return _matcherRealTimeAtStepStart;
        }
    }

    /// <summary>
    /// Returns the shared matcher for CombatComponentsLookup.RealTimeAtTurnStart and builds it on
    /// the first read; an entity matches when it has that one component, whatever else it carries.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> RealTimeAtTurnStart {
        get {
            if (_matcherRealTimeAtTurnStart == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.RealTimeAtTurnStart);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherRealTimeAtTurnStart = matcher;
            }

            return _matcherRealTimeAtTurnStart;
        }
    }

    /// <summary>
    /// The first read builds an AllOf matcher on CombatComponentsLookup.Retreated and stores it in
    /// _matcherRetreated, so every later caller gets that same instance.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> Retreated {
        get {
            if (_matcherRetreated == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.Retreated);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherRetreated = matcher;
            }

            return _matcherRetreated;
        }
    }

    /// <summary>
    /// Carries exactly one index, CombatComponentsLookup.RicochetChance, so it can be handed to the
    /// AllOf or AnyOf overloads that merge matchers, which accept only single-index matchers.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> RicochetChance {
        get {
            if (_matcherRicochetChance == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.RicochetChance);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherRicochetChance = matcher;
            }

            return _matcherRicochetChance;
        }
    }

    /// <summary>
    /// Builds a filter on CombatComponentsLookup.Rotation when first read; the componentNames
    /// attached before caching make its ToString name the component rather than print its bare
    /// index.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> Rotation {
        get {
            if (_matcherRotation == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.Rotation);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherRotation = matcher;
            }

            return _matcherRotation;
        }
    }

    /// <summary>
    /// Reads CombatComponentsLookup.RotationFilterVelocity only while
    /// _matcherRotationFilterVelocity is still null, then serves the stored matcher; an entity
    /// without that component never matches it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> RotationFilterVelocity {
        get {
            if (_matcherRotationFilterVelocity == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.RotationFilterVelocity);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherRotationFilterVelocity = matcher;
            }

            return _matcherRotationFilterVelocity;
        }
    }

    /// <summary>
    /// Single-component AllOf matcher for CombatComponentsLookup.RotationSpeedCurrent, created once
    /// and then held in its static field for the rest of the run, since nothing here clears it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> RotationSpeedCurrent {
        get {
            if (_matcherRotationSpeedCurrent == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.RotationSpeedCurrent);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherRotationSpeedCurrent = matcher;
            }

            return _matcherRotationSpeedCurrent;
        }
    }

    /// <summary>
    /// Wraps CombatComponentsLookup.RotationSpeedPrimaryOverride in a named AllOf matcher and
    /// caches it; to require this component together with others, merge it with their matchers
    /// through AllOf.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> RotationSpeedPrimaryOverride {
        get {
            if (_matcherRotationSpeedPrimaryOverride == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.RotationSpeedPrimaryOverride);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherRotationSpeedPrimaryOverride = matcher;
            }

            return _matcherRotationSpeedPrimaryOverride;
        }
    }

    /// <summary>
    /// Returns the shared matcher for CombatComponentsLookup.SavedAnimationState and builds it on
    /// the first read; an entity matches when it has that one component, whatever else it carries.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> SavedAnimationState {
        get {
            if (_matcherSavedAnimationState == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.SavedAnimationState);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherSavedAnimationState = matcher;
            }

            return _matcherSavedAnimationState;
        }
    }

    /// <summary>
    /// The first read builds an AllOf matcher on CombatComponentsLookup.Scale and stores it in
    /// _matcherScale, so every later caller gets that same instance.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> Scale {
        get {
            if (_matcherScale == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.Scale);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherScale = matcher;
            }

            return _matcherScale;
        }
    }

    /// <summary>
    /// Carries exactly one index, CombatComponentsLookup.ScenarioActivated, so it can be handed to
    /// the AllOf or AnyOf overloads that merge matchers, which accept only single-index matchers.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> ScenarioActivated {
        get {
            if (_matcherScenarioActivated == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.ScenarioActivated);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherScenarioActivated = matcher;
            }

            return _matcherScenarioActivated;
        }
    }

    /// <summary>
    /// Builds a filter on CombatComponentsLookup.ScenarioAllowingExecution when first read; the
    /// componentNames attached before caching make its ToString name the component rather than
    /// print its bare index.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> ScenarioAllowingExecution {
        get {
            if (_matcherScenarioAllowingExecution == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.ScenarioAllowingExecution);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherScenarioAllowingExecution = matcher;
            }

            return _matcherScenarioAllowingExecution;
        }
    }

    /// <summary>
    /// Reads CombatComponentsLookup.ScenarioIntroInProgress only while
    /// _matcherScenarioIntroInProgress is still null, then serves the stored matcher; an entity
    /// without that component never matches it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> ScenarioIntroInProgress {
        get {
            if (_matcherScenarioIntroInProgress == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.ScenarioIntroInProgress);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherScenarioIntroInProgress = matcher;
            }

            return _matcherScenarioIntroInProgress;
        }
    }

    /// <summary>
    /// Single-component AllOf matcher for CombatComponentsLookup.ScenarioMemoryDisplayed, created
    /// once and then held in its static field for the rest of the run, since nothing here clears
    /// it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> ScenarioMemoryDisplayed {
        get {
            if (_matcherScenarioMemoryDisplayed == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.ScenarioMemoryDisplayed);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherScenarioMemoryDisplayed = matcher;
            }

            return _matcherScenarioMemoryDisplayed;
        }
    }

    /// <summary>
    /// Wraps CombatComponentsLookup.ScenarioPlaybackQueueAudioEvent in a named AllOf matcher and
    /// caches it; to require this component together with others, merge it with their matchers
    /// through AllOf.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> ScenarioPlaybackQueueAudioEvent {
        get {
            if (_matcherScenarioPlaybackQueueAudioEvent == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.ScenarioPlaybackQueueAudioEvent);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherScenarioPlaybackQueueAudioEvent = matcher;
            }

            return _matcherScenarioPlaybackQueueAudioEvent;
        }
    }

    /// <summary>
    /// Returns the shared matcher for CombatComponentsLookup.ScenarioPlaybackQueueAudioState and
    /// builds it on the first read; an entity matches when it has that one component, whatever else
    /// it carries.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> ScenarioPlaybackQueueAudioState {
        get {
            if (_matcherScenarioPlaybackQueueAudioState == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.ScenarioPlaybackQueueAudioState);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherScenarioPlaybackQueueAudioState = matcher;
            }

            return _matcherScenarioPlaybackQueueAudioState;
        }
    }

    /// <summary>
    /// The first read builds an AllOf matcher on
    /// CombatComponentsLookup.ScenarioPlaybackQueueAudioSync and stores it in
    /// _matcherScenarioPlaybackQueueAudioSync, so every later caller gets that same instance.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> ScenarioPlaybackQueueAudioSync {
        get {
            if (_matcherScenarioPlaybackQueueAudioSync == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.ScenarioPlaybackQueueAudioSync);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherScenarioPlaybackQueueAudioSync = matcher;
            }

            return _matcherScenarioPlaybackQueueAudioSync;
        }
    }

    /// <summary>
    /// Carries exactly one index, CombatComponentsLookup.ScenarioPlaybackQueueComms, so it can be
    /// handed to the AllOf or AnyOf overloads that merge matchers, which accept only single-index
    /// matchers.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> ScenarioPlaybackQueueComms {
        get {
            if (_matcherScenarioPlaybackQueueComms == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.ScenarioPlaybackQueueComms);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherScenarioPlaybackQueueComms = matcher;
            }

            return _matcherScenarioPlaybackQueueComms;
        }
    }

    /// <summary>
    /// Builds a filter on CombatComponentsLookup.ScenarioStateLocations when first read; the
    /// componentNames attached before caching make its ToString name the component rather than
    /// print its bare index.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> ScenarioStateLocations {
        get {
            if (_matcherScenarioStateLocations == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.ScenarioStateLocations);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherScenarioStateLocations = matcher;
            }

            return _matcherScenarioStateLocations;
        }
    }

    /// <summary>
    /// Reads CombatComponentsLookup.ScenarioStateRefresh only while _matcherScenarioStateRefresh is
    /// still null, then serves the stored matcher; an entity without that component never matches
    /// it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> ScenarioStateRefresh {
        get {
            if (_matcherScenarioStateRefresh == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.ScenarioStateRefresh);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherScenarioStateRefresh = matcher;
            }

            return _matcherScenarioStateRefresh;
        }
    }

    /// <summary>
    /// Single-component AllOf matcher for CombatComponentsLookup.ScenarioStateScope, created once
    /// and then held in its static field for the rest of the run, since nothing here clears it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> ScenarioStateScope {
        get {
            if (_matcherScenarioStateScope == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.ScenarioStateScope);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherScenarioStateScope = matcher;
            }

            return _matcherScenarioStateScope;
        }
    }

    /// <summary>
    /// Wraps CombatComponentsLookup.ScenarioStateScopeLast in a named AllOf matcher and caches it;
    /// it tests only its own index, so an entity holding ScenarioStateScope alone does not match
    /// it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> ScenarioStateScopeLast {
        get {
            if (_matcherScenarioStateScopeLast == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.ScenarioStateScopeLast);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherScenarioStateScopeLast = matcher;
            }

            return _matcherScenarioStateScopeLast;
        }
    }

    /// <summary>
    /// Returns the shared matcher for CombatComponentsLookup.ScenarioStateTriggerCounts and builds
    /// it on the first read; an entity matches when it has that one component, whatever else it
    /// carries.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> ScenarioStateTriggerCounts {
        get {
            if (_matcherScenarioStateTriggerCounts == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.ScenarioStateTriggerCounts);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherScenarioStateTriggerCounts = matcher;
            }

            return _matcherScenarioStateTriggerCounts;
        }
    }

    /// <summary>
    /// The first read builds an AllOf matcher on CombatComponentsLookup.ScenarioStateValues and
    /// stores it in _matcherScenarioStateValues, so every later caller gets that same instance.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> ScenarioStateValues {
        get {
            if (_matcherScenarioStateValues == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.ScenarioStateValues);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherScenarioStateValues = matcher;
            }

            return _matcherScenarioStateValues;
        }
    }

    /// <summary>
    /// Carries exactly one index, CombatComponentsLookup.ScenarioStateValuesLast, so it can be
    /// handed to the AllOf or AnyOf overloads that merge matchers; AnyOf with ScenarioStateValues
    /// would match an entity holding either of the two.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> ScenarioStateValuesLast {
        get {
            if (_matcherScenarioStateValuesLast == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.ScenarioStateValuesLast);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherScenarioStateValuesLast = matcher;
            }

            return _matcherScenarioStateValuesLast;
        }
    }

    /// <summary>
    /// Builds a filter on CombatComponentsLookup.ScenarioStateVisuals when first read; the
    /// componentNames attached before caching make its ToString name the component rather than
    /// print its bare index.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> ScenarioStateVisuals {
        get {
            if (_matcherScenarioStateVisuals == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.ScenarioStateVisuals);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherScenarioStateVisuals = matcher;
            }

            return _matcherScenarioStateVisuals;
        }
    }

    /// <summary>
    /// Reads CombatComponentsLookup.ScenarioStateVolume only while _matcherScenarioStateVolume is
    /// still null, then serves the stored matcher; an entity without that component never matches
    /// it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> ScenarioStateVolume {
        get {
            if (_matcherScenarioStateVolume == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.ScenarioStateVolume);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherScenarioStateVolume = matcher;
            }

            return _matcherScenarioStateVolume;
        }
    }

    /// <summary>
    /// Single-component AllOf matcher for CombatComponentsLookup.ScenarioStepCurrent, created once
    /// and then held in its static field for the rest of the run, since nothing here clears it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> ScenarioStepCurrent {
        get {
            if (_matcherScenarioStepCurrent == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.ScenarioStepCurrent);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherScenarioStepCurrent = matcher;
            }

            return _matcherScenarioStepCurrent;
        }
    }

    /// <summary>
    /// Wraps CombatComponentsLookup.ScenarioStepsStartInfo in a named AllOf matcher and caches it;
    /// to require this component together with others, merge it with their matchers through AllOf.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> ScenarioStepsStartInfo {
        get {
            if (_matcherScenarioStepsStartInfo == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.ScenarioStepsStartInfo);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherScenarioStepsStartInfo = matcher;
            }

            return _matcherScenarioStepsStartInfo;
        }
    }

    /// <summary>
    /// Returns the shared matcher for CombatComponentsLookup.ScenarioTransitionCleared and builds
    /// it on the first read; an entity matches when it has that one component, whatever else it
    /// carries.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> ScenarioTransitionCleared {
        get {
            if (_matcherScenarioTransitionCleared == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.ScenarioTransitionCleared);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherScenarioTransitionCleared = matcher;
            }

            return _matcherScenarioTransitionCleared;
        }
    }

    /// <summary>
    /// The first read builds an AllOf matcher on CombatComponentsLookup.ScenarioTransitionRefresh
    /// and stores it in _matcherScenarioTransitionRefresh, so every later caller gets that same
    /// instance.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> ScenarioTransitionRefresh {
        get {
            if (_matcherScenarioTransitionRefresh == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.ScenarioTransitionRefresh);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherScenarioTransitionRefresh = matcher;
            }

            return _matcherScenarioTransitionRefresh;
        }
    }

    /// <summary>
    /// Carries exactly one index, CombatComponentsLookup.ScenarioUnitLookup, so it can be handed to
    /// the AllOf or AnyOf overloads that merge matchers, which accept only single-index matchers.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> ScenarioUnitLookup {
        get {
            if (_matcherScenarioUnitLookup == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.ScenarioUnitLookup);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherScenarioUnitLookup = matcher;
            }

            return _matcherScenarioUnitLookup;
        }
    }

    /// <summary>
    /// Builds a filter on CombatComponentsLookup.ScenarioUnitLookupStates when first read; the
    /// componentNames attached before caching make its ToString name the component rather than
    /// print its bare index.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> ScenarioUnitLookupStates {
        get {
            if (_matcherScenarioUnitLookupStates == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.ScenarioUnitLookupStates);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherScenarioUnitLookupStates = matcher;
            }

            return _matcherScenarioUnitLookupStates;
        }
    }

    /// <summary>
    /// Reads CombatComponentsLookup.ScenarioUnitTagsDisplayed only while
    /// _matcherScenarioUnitTagsDisplayed is still null, then serves the stored matcher; an entity
    /// without that component never matches it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> ScenarioUnitTagsDisplayed {
        get {
            if (_matcherScenarioUnitTagsDisplayed == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.ScenarioUnitTagsDisplayed);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherScenarioUnitTagsDisplayed = matcher;
            }

            return _matcherScenarioUnitTagsDisplayed;
        }
    }

    /// <summary>
    /// Single-component AllOf matcher for CombatComponentsLookup.SecondaryRotation, created once
    /// and then held in its static field for the rest of the run, since nothing here clears it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> SecondaryRotation {
        get {
            if (_matcherSecondaryRotation == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.SecondaryRotation);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherSecondaryRotation = matcher;
            }

            return _matcherSecondaryRotation;
        }
    }

    /// <summary>
    /// Wraps CombatComponentsLookup.SecondaryRotationSpeedCurrent in a named AllOf matcher and
    /// caches it; to require this component together with others, merge it with their matchers
    /// through AllOf.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> SecondaryRotationSpeedCurrent {
        get {
            if (_matcherSecondaryRotationSpeedCurrent == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.SecondaryRotationSpeedCurrent);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherSecondaryRotationSpeedCurrent = matcher;
            }

            return _matcherSecondaryRotationSpeedCurrent;
        }
    }

    /// <summary>
    /// Returns the shared matcher for CombatComponentsLookup.Sensor and builds it on the first
    /// read; an entity matches when it has that one component, whatever else it carries.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> Sensor {
        get {
            if (_matcherSensor == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.Sensor);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherSensor = matcher;
            }

            return _matcherSensor;
        }
    }

    /// <summary>
    /// The first read builds an AllOf matcher on CombatComponentsLookup.SimpleFaceMotion and stores
    /// it in _matcherSimpleFaceMotion, so every later caller gets that same instance.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> SimpleFaceMotion {
        get {
            if (_matcherSimpleFaceMotion == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.SimpleFaceMotion);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherSimpleFaceMotion = matcher;
            }

            return _matcherSimpleFaceMotion;
        }
    }

    /// <summary>
    /// Carries exactly one index, CombatComponentsLookup.SimpleForce, so it can be handed to the
    /// AllOf or AnyOf overloads that merge matchers, which accept only single-index matchers.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> SimpleForce {
        get {
            if (_matcherSimpleForce == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.SimpleForce);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherSimpleForce = matcher;
            }

            return _matcherSimpleForce;
        }
    }

    /// <summary>
    /// Builds a filter on CombatComponentsLookup.SimpleMovement when first read; the componentNames
    /// attached before caching make its ToString name the component rather than print its bare
    /// index.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> SimpleMovement {
        get {
            if (_matcherSimpleMovement == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.SimpleMovement);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherSimpleMovement = matcher;
            }

            return _matcherSimpleMovement;
        }
    }

    /// <summary>
    /// Reads CombatComponentsLookup.Simulating only while _matcherSimulating is still null, then
    /// serves the stored matcher; an entity without that component never matches it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> Simulating {
        get {
            if (_matcherSimulating == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.Simulating);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherSimulating = matcher;
            }

            return _matcherSimulating;
        }
    }

    /// <summary>
    /// Single-component AllOf matcher for CombatComponentsLookup.SimulationDeltaTime, created once
    /// and then held in its static field for the rest of the run, since nothing here clears it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> SimulationDeltaTime {
        get {
            if (_matcherSimulationDeltaTime == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.SimulationDeltaTime);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherSimulationDeltaTime = matcher;
            }

            return _matcherSimulationDeltaTime;
        }
    }

    /// <summary>
    /// Wraps CombatComponentsLookup.SimulationStandardTimeScale in a named AllOf matcher and caches
    /// it; to require this component together with others, merge it with their matchers through
    /// AllOf.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> SimulationStandardTimeScale {
        get {
            if (_matcherSimulationStandardTimeScale == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.SimulationStandardTimeScale);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherSimulationStandardTimeScale = matcher;
            }

            return _matcherSimulationStandardTimeScale;
        }
    }

    /// <summary>
    /// Returns the shared matcher for CombatComponentsLookup.SimulationTargetTime and builds it on
    /// the first read; an entity matches when it has that one component, whatever else it carries.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> SimulationTargetTime {
        get {
            if (_matcherSimulationTargetTime == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.SimulationTargetTime);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherSimulationTargetTime = matcher;
            }

            return _matcherSimulationTargetTime;
        }
    }

    /// <summary>
    /// The first read builds an AllOf matcher on CombatComponentsLookup.SimulationTargetTimeScale
    /// and stores it in _matcherSimulationTargetTimeScale, so every later caller gets that same
    /// instance.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> SimulationTargetTimeScale {
        get {
            if (_matcherSimulationTargetTimeScale == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.SimulationTargetTimeScale);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherSimulationTargetTimeScale = matcher;
            }

            return _matcherSimulationTargetTimeScale;
        }
    }

    /// <summary>
    /// Carries exactly one index, CombatComponentsLookup.SimulationTime, so it can be handed to the
    /// AllOf or AnyOf overloads that merge matchers, which accept only single-index matchers.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> SimulationTime {
        get {
            if (_matcherSimulationTime == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.SimulationTime);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherSimulationTime = matcher;
            }

            return _matcherSimulationTime;
        }
    }

    /// <summary>
    /// Builds a filter on CombatComponentsLookup.SimulationTimeScale when first read; the
    /// componentNames attached before caching make its ToString name the component rather than
    /// print its bare index.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> SimulationTimeScale {
        get {
            if (_matcherSimulationTimeScale == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.SimulationTimeScale);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherSimulationTimeScale = matcher;
            }

            return _matcherSimulationTimeScale;
        }
    }

    /// <summary>
    /// Reads CombatComponentsLookup.SourceEntity only while _matcherSourceEntity is still null,
    /// then serves the stored matcher; an entity without that component never matches it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> SourceEntity {
        get {
            if (_matcherSourceEntity == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.SourceEntity);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherSourceEntity = matcher;
            }

            return _matcherSourceEntity;
        }
    }

    /// <summary>
    /// Single-component AllOf matcher for CombatComponentsLookup.SpawnLookupPerGroup, created once
    /// and then held in its static field for the rest of the run, since nothing here clears it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> SpawnLookupPerGroup {
        get {
            if (_matcherSpawnLookupPerGroup == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.SpawnLookupPerGroup);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherSpawnLookupPerGroup = matcher;
            }

            return _matcherSpawnLookupPerGroup;
        }
    }

    /// <summary>
    /// Wraps CombatComponentsLookup.SpawnPoint in a named AllOf matcher and caches it; to require
    /// this component together with others, merge it with their matchers through AllOf.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> SpawnPoint {
        get {
            if (_matcherSpawnPoint == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.SpawnPoint);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherSpawnPoint = matcher;
            }

            return _matcherSpawnPoint;
        }
    }

    /// <summary>
    /// Returns the shared matcher for CombatComponentsLookup.SpawnRequest and builds it on the
    /// first read; an entity matches when it has that one component, whatever else it carries.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> SpawnRequest {
        get {
            if (_matcherSpawnRequest == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.SpawnRequest);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherSpawnRequest = matcher;
            }

            return _matcherSpawnRequest;
        }
    }

    /// <summary>
    /// The first read builds an AllOf matcher on CombatComponentsLookup.StaggerDebuff and stores it
    /// in _matcherStaggerDebuff, so every later caller gets that same instance.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> StaggerDebuff {
        get {
            if (_matcherStaggerDebuff == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.StaggerDebuff);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherStaggerDebuff = matcher;
            }

            return _matcherStaggerDebuff;
        }
    }

    /// <summary>
    /// Carries exactly one index, CombatComponentsLookup.StartTime, so it can be handed to the
    /// AllOf or AnyOf overloads that merge matchers, which accept only single-index matchers.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> StartTime {
        get {
            if (_matcherStartTime == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.StartTime);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherStartTime = matcher;
            }

            return _matcherStartTime;
        }
    }

    /// <summary>
    /// Builds a filter on CombatComponentsLookup.StateVisual when first read; the componentNames
    /// attached before caching make its ToString name the component rather than print its bare
    /// index.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> StateVisual {
        get {
            if (_matcherStateVisual == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.StateVisual);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherStateVisual = matcher;
            }

            return _matcherStateVisual;
        }
    }

    /// <summary>
    /// Reads CombatComponentsLookup.TakenEnvironmentalCrashDamage only while
    /// _matcherTakenEnvironmentalCrashDamage is still null, then serves the stored matcher; an
    /// entity without that component never matches it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> TakenEnvironmentalCrashDamage {
        get {
            if (_matcherTakenEnvironmentalCrashDamage == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.TakenEnvironmentalCrashDamage);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherTakenEnvironmentalCrashDamage = matcher;
            }

            return _matcherTakenEnvironmentalCrashDamage;
        }
    }

    /// <summary>
    /// Single-component AllOf matcher for CombatComponentsLookup.TakenUnitCrashDamage, created once
    /// and then held in its static field for the rest of the run, since nothing here clears it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> TakenUnitCrashDamage {
        get {
            if (_matcherTakenUnitCrashDamage == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.TakenUnitCrashDamage);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherTakenUnitCrashDamage = matcher;
            }

            return _matcherTakenUnitCrashDamage;
        }
    }

    /// <summary>
    /// Wraps CombatComponentsLookup.TankAnimationView in a named AllOf matcher and caches it; to
    /// require this component together with others, merge it with their matchers through AllOf.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> TankAnimationView {
        get {
            if (_matcherTankAnimationView == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.TankAnimationView);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherTankAnimationView = matcher;
            }

            return _matcherTankAnimationView;
        }
    }

    /// <summary>
    /// Returns the shared matcher for CombatComponentsLookup.TargetFacing and builds it on the
    /// first read; an entity matches when it has that one component, whatever else it carries.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> TargetFacing {
        get {
            if (_matcherTargetFacing == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.TargetFacing);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherTargetFacing = matcher;
            }

            return _matcherTargetFacing;
        }
    }

    /// <summary>
    /// The first read builds an AllOf matcher on CombatComponentsLookup.TimeOfDay and stores it in
    /// _matcherTimeOfDay, so every later caller gets that same instance.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> TimeOfDay {
        get {
            if (_matcherTimeOfDay == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.TimeOfDay);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherTimeOfDay = matcher;
            }

            return _matcherTimeOfDay;
        }
    }

    /// <summary>
    /// Carries exactly one index, CombatComponentsLookup.TimeToLive, so it can be handed to the
    /// AllOf or AnyOf overloads that merge matchers, which accept only single-index matchers.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> TimeToLive {
        get {
            if (_matcherTimeToLive == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.TimeToLive);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherTimeToLive = matcher;
            }

            return _matcherTimeToLive;
        }
    }

    /// <summary>
    /// Builds a filter on CombatComponentsLookup.TotalEnemiesDestroyedThisTurn when first read; the
    /// componentNames attached before caching make its ToString name the component rather than
    /// print its bare index.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> TotalEnemiesDestroyedThisTurn {
        get {
            if (_matcherTotalEnemiesDestroyedThisTurn == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.TotalEnemiesDestroyedThisTurn);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherTotalEnemiesDestroyedThisTurn = matcher;
            }

            return _matcherTotalEnemiesDestroyedThisTurn;
        }
    }

    /// <summary>
    /// Reads CombatComponentsLookup.TrackedPosition only while _matcherTrackedPosition is still
    /// null, then serves the stored matcher; an entity without that component never matches it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> TrackedPosition {
        get {
            if (_matcherTrackedPosition == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.TrackedPosition);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherTrackedPosition = matcher;
            }

            return _matcherTrackedPosition;
        }
    }

    /// <summary>
    /// Single-component AllOf matcher for CombatComponentsLookup.TrackedRotation, created once and
    /// then held in its static field for the rest of the run, since nothing here clears it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> TrackedRotation {
        get {
            if (_matcherTrackedRotation == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.TrackedRotation);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherTrackedRotation = matcher;
            }

            return _matcherTrackedRotation;
        }
    }

    /// <summary>
    /// Wraps CombatComponentsLookup.TrackedTransform in a named AllOf matcher and caches it; to
    /// require this component together with others, merge it with their matchers through AllOf.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> TrackedTransform {
        get {
            if (_matcherTrackedTransform == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.TrackedTransform);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherTrackedTransform = matcher;
            }

            return _matcherTrackedTransform;
        }
    }

    /// <summary>
    /// Returns the shared matcher for CombatComponentsLookup.TransformLink and builds it on the
    /// first read; an entity matches when it has that one component, whatever else it carries.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> TransformLink {
        get {
            if (_matcherTransformLink == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.TransformLink);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherTransformLink = matcher;
            }

            return _matcherTransformLink;
        }
    }

    /// <summary>
    /// The first read builds an AllOf matcher on CombatComponentsLookup.TriggerEnter and stores it
    /// in _matcherTriggerEnter, so every later caller gets that same instance.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> TriggerEnter {
        get {
            if (_matcherTriggerEnter == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.TriggerEnter);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherTriggerEnter = matcher;
            }

            return _matcherTriggerEnter;
        }
    }

    /// <summary>
    /// Carries exactly one index, CombatComponentsLookup.TriggerEventKey, so it can be handed to
    /// the AllOf or AnyOf overloads that merge matchers, which accept only single-index matchers.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> TriggerEventKey {
        get {
            if (_matcherTriggerEventKey == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.TriggerEventKey);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherTriggerEventKey = matcher;
            }

            return _matcherTriggerEventKey;
        }
    }

    /// <summary>
    /// Builds a filter on CombatComponentsLookup.TriggerExit when first read; the componentNames
    /// attached before caching make its ToString name the component rather than print its bare
    /// index.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> TriggerExit {
        get {
            if (_matcherTriggerExit == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.TriggerExit);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherTriggerExit = matcher;
            }

            return _matcherTriggerExit;
        }
    }

    /// <summary>
    /// Reads CombatComponentsLookup.TriggerOtherCollision only while _matcherTriggerOtherCollision
    /// is still null, then serves the stored matcher; an entity without that component never
    /// matches it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> TriggerOtherCollision {
        get {
            if (_matcherTriggerOtherCollision == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.TriggerOtherCollision);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherTriggerOtherCollision = matcher;
            }

            return _matcherTriggerOtherCollision;
        }
    }

    /// <summary>
    /// Single-component AllOf matcher for CombatComponentsLookup.TriggerOther, created once and
    /// kept in a field of its own, apart from the TriggerOtherCollision matcher above, so each
    /// tests only its own index.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> TriggerOther {
        get {
            if (_matcherTriggerOther == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.TriggerOther);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherTriggerOther = matcher;
            }

            return _matcherTriggerOther;
        }
    }

    /// <summary>
    /// Wraps CombatComponentsLookup.TriggerSource in a named AllOf matcher and caches it; to
    /// require this component together with others, merge it with their matchers through AllOf.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> TriggerSource {
        get {
            if (_matcherTriggerSource == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.TriggerSource);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherTriggerSource = matcher;
            }

            return _matcherTriggerSource;
        }
    }

    /// <summary>
    /// Returns the shared matcher for CombatComponentsLookup.TriggerStay and builds it on the first
    /// read; an entity matches when it has that one component, whatever else it carries.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> TriggerStay {
        get {
            if (_matcherTriggerStay == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.TriggerStay);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherTriggerStay = matcher;
            }

            return _matcherTriggerStay;
        }
    }

    /// <summary>
    /// The first read builds an AllOf matcher on CombatComponentsLookup.TurnLength and stores it in
    /// _matcherTurnLength, so every later caller gets that same instance.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> TurnLength {
        get {
            if (_matcherTurnLength == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.TurnLength);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherTurnLength = matcher;
            }

            return _matcherTurnLength;
        }
    }

    /// <summary>
    /// Carries exactly one index, CombatComponentsLookup.UnitAnimationOverrideFixedPitch, so it can
    /// be handed to the AllOf or AnyOf overloads that merge matchers, which accept only
    /// single-index matchers.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> UnitAnimationOverrideFixedPitch {
        get {
            if (_matcherUnitAnimationOverrideFixedPitch == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.UnitAnimationOverrideFixedPitch);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherUnitAnimationOverrideFixedPitch = matcher;
            }

            return _matcherUnitAnimationOverrideFixedPitch;
        }
    }

    /// <summary>
    /// Builds a filter on CombatComponentsLookup.UnitAnimationOverrides when first read; the
    /// componentNames attached before caching make its ToString name the component rather than
    /// print its bare index.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> UnitAnimationOverrides {
        get {
            if (_matcherUnitAnimationOverrides == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.UnitAnimationOverrides);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherUnitAnimationOverrides = matcher;
            }

            return _matcherUnitAnimationOverrides;
        }
    }

    /// <summary>
    /// Reads CombatComponentsLookup.UnitBlackboardEntities only while
    /// _matcherUnitBlackboardEntities is still null, then serves the stored matcher; an entity
    /// without that component never matches it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> UnitBlackboardEntities {
        get {
            if (_matcherUnitBlackboardEntities == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.UnitBlackboardEntities);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherUnitBlackboardEntities = matcher;
            }

            return _matcherUnitBlackboardEntities;
        }
    }

    /// <summary>
    /// Single-component AllOf matcher for CombatComponentsLookup.UnitCompositeChildAnimation,
    /// created once and then held in its static field for the rest of the run, since nothing here
    /// clears it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> UnitCompositeChildAnimation {
        get {
            if (_matcherUnitCompositeChildAnimation == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.UnitCompositeChildAnimation);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherUnitCompositeChildAnimation = matcher;
            }

            return _matcherUnitCompositeChildAnimation;
        }
    }

    /// <summary>
    /// Wraps CombatComponentsLookup.UnitCompositeChild in a named AllOf matcher and caches it; it
    /// tests only its own index, so an entity holding UnitCompositeChildAnimation alone does not
    /// match it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> UnitCompositeChild {
        get {
            if (_matcherUnitCompositeChild == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.UnitCompositeChild);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherUnitCompositeChild = matcher;
            }

            return _matcherUnitCompositeChild;
        }
    }

    /// <summary>
    /// Returns the shared matcher for CombatComponentsLookup.UnitCompositeDamageSender and builds
    /// it on the first read; an entity matches when it has that one component, whatever else it
    /// carries.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> UnitCompositeDamageSender {
        get {
            if (_matcherUnitCompositeDamageSender == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.UnitCompositeDamageSender);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherUnitCompositeDamageSender = matcher;
            }

            return _matcherUnitCompositeDamageSender;
        }
    }

    /// <summary>
    /// The first read builds an AllOf matcher on
    /// CombatComponentsLookup.UnitCompositeEventsAssignedDeath and stores it in
    /// _matcherUnitCompositeEventsAssignedDeath, so every later caller gets that same instance.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> UnitCompositeEventsAssignedDeath {
        get {
            if (_matcherUnitCompositeEventsAssignedDeath == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.UnitCompositeEventsAssignedDeath);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherUnitCompositeEventsAssignedDeath = matcher;
            }

            return _matcherUnitCompositeEventsAssignedDeath;
        }
    }

    /// <summary>
    /// Carries exactly one index, CombatComponentsLookup.UnitCompositeLink, so it can be handed to
    /// the AllOf or AnyOf overloads that merge matchers, which accept only single-index matchers.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> UnitCompositeLink {
        get {
            if (_matcherUnitCompositeLink == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.UnitCompositeLink);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherUnitCompositeLink = matcher;
            }

            return _matcherUnitCompositeLink;
        }
    }

    /// <summary>
    /// Builds a filter on CombatComponentsLookup.UnitCompositeLinkRefresh when first read; the
    /// componentNames attached before caching make its ToString name the component rather than
    /// print its bare index.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> UnitCompositeLinkRefresh {
        get {
            if (_matcherUnitCompositeLinkRefresh == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.UnitCompositeLinkRefresh);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherUnitCompositeLinkRefresh = matcher;
            }

            return _matcherUnitCompositeLinkRefresh;
        }
    }

    /// <summary>
    /// Reads CombatComponentsLookup.UnitCompositeParent only while _matcherUnitCompositeParent is
    /// still null, then serves the stored matcher; an entity without that component never matches
    /// it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> UnitCompositeParent {
        get {
            if (_matcherUnitCompositeParent == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.UnitCompositeParent);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherUnitCompositeParent = matcher;
            }

            return _matcherUnitCompositeParent;
        }
    }

    /// <summary>
    /// Single-component AllOf matcher for CombatComponentsLookup.UnitCompositeRoot, created once
    /// and then held in its static field for the rest of the run, since nothing here clears it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> UnitCompositeRoot {
        get {
            if (_matcherUnitCompositeRoot == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.UnitCompositeRoot);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherUnitCompositeRoot = matcher;
            }

            return _matcherUnitCompositeRoot;
        }
    }

    /// <summary>
    /// Wraps CombatComponentsLookup.UnitCrashDamageCooldown in a named AllOf matcher and caches it;
    /// to require this component together with others, merge it with their matchers through AllOf.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> UnitCrashDamageCooldown {
        get {
            if (_matcherUnitCrashDamageCooldown == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.UnitCrashDamageCooldown);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherUnitCrashDamageCooldown = matcher;
            }

            return _matcherUnitCrashDamageCooldown;
        }
    }

    /// <summary>
    /// Returns the shared matcher for CombatComponentsLookup.UnitHit and builds it on the first
    /// read; an entity matches when it has that one component, whatever else it carries.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> UnitHit {
        get {
            if (_matcherUnitHit == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.UnitHit);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherUnitHit = matcher;
            }

            return _matcherUnitHit;
        }
    }

    /// <summary>
    /// The first read builds an AllOf matcher on CombatComponentsLookup.UnitScenarioTags and stores
    /// it in _matcherUnitScenarioTags, so every later caller gets that same instance.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> UnitScenarioTags {
        get {
            if (_matcherUnitScenarioTags == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.UnitScenarioTags);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherUnitScenarioTags = matcher;
            }

            return _matcherUnitScenarioTags;
        }
    }

    /// <summary>
    /// Carries exactly one index, CombatComponentsLookup.UnitSelected, so it can be handed to the
    /// AllOf or AnyOf overloads that merge matchers, which accept only single-index matchers.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> UnitSelected {
        get {
            if (_matcherUnitSelected == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.UnitSelected);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherUnitSelected = matcher;
            }

            return _matcherUnitSelected;
        }
    }

    /// <summary>
    /// Builds a filter on CombatComponentsLookup.UnitStatusBuildups when first read; the
    /// componentNames attached before caching make its ToString name the component rather than
    /// print its bare index.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> UnitStatusBuildups {
        get {
            if (_matcherUnitStatusBuildups == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.UnitStatusBuildups);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherUnitStatusBuildups = matcher;
            }

            return _matcherUnitStatusBuildups;
        }
    }

    /// <summary>
    /// Reads CombatComponentsLookup.UnitStatusStates only while _matcherUnitStatusStates is still
    /// null, then serves the stored matcher; an entity without that component never matches it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> UnitStatusStates {
        get {
            if (_matcherUnitStatusStates == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.UnitStatusStates);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherUnitStatusStates = matcher;
            }

            return _matcherUnitStatusStates;
        }
    }

    /// <summary>
    /// Single-component AllOf matcher for CombatComponentsLookup.UnitTag, created once and then
    /// held in its static field for the rest of the run, since nothing here clears it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> UnitTag {
        get {
            if (_matcherUnitTag == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.UnitTag);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherUnitTag = matcher;
            }

            return _matcherUnitTag;
        }
    }

    /// <summary>
    /// Wraps CombatComponentsLookup.UnitTargetCandidate in a named AllOf matcher and caches it; to
    /// require this component together with others, merge it with their matchers through AllOf.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> UnitTargetCandidate {
        get {
            if (_matcherUnitTargetCandidate == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.UnitTargetCandidate);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherUnitTargetCandidate = matcher;
            }

            return _matcherUnitTargetCandidate;
        }
    }

    /// <summary>
    /// Returns the shared matcher for CombatComponentsLookup.UnitTargeted and builds it on the
    /// first read; an entity matches when it has that one component, whatever else it carries.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> UnitTargeted {
        get {
            if (_matcherUnitTargeted == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.UnitTargeted);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherUnitTargeted = matcher;
            }

            return _matcherUnitTargeted;
        }
    }

    /// <summary>
    /// The first read builds an AllOf matcher on CombatComponentsLookup.UnitUncrewed and stores it
    /// in _matcherUnitUncrewed, so every later caller gets that same instance.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> UnitUncrewed {
        get {
            if (_matcherUnitUncrewed == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.UnitUncrewed);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherUnitUncrewed = matcher;
            }

            return _matcherUnitUncrewed;
        }
    }

    /// <summary>
    /// Carries exactly one index, CombatComponentsLookup.UnlockAchievementCombat, so it can be
    /// handed to the AllOf or AnyOf overloads that merge matchers, which accept only single-index
    /// matchers.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> UnlockAchievementCombat {
        get {
            if (_matcherUnlockAchievementCombat == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.UnlockAchievementCombat);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherUnlockAchievementCombat = matcher;
            }

            return _matcherUnlockAchievementCombat;
        }
    }

    /// <summary>
    /// Builds a filter on CombatComponentsLookup.UpcomingDashAction when first read; the
    /// componentNames attached before caching make its ToString name the component rather than
    /// print its bare index.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> UpcomingDashAction {
        get {
            if (_matcherUpcomingDashAction == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.UpcomingDashAction);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherUpcomingDashAction = matcher;
            }

            return _matcherUpcomingDashAction;
        }
    }

    /// <summary>
    /// Reads CombatComponentsLookup.UpcomingEquipmentAction only while
    /// _matcherUpcomingEquipmentAction is still null, then serves the stored matcher; an entity
    /// without that component never matches it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> UpcomingEquipmentAction {
        get {
            if (_matcherUpcomingEquipmentAction == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.UpcomingEquipmentAction);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherUpcomingEquipmentAction = matcher;
            }

            return _matcherUpcomingEquipmentAction;
        }
    }

    /// <summary>
    /// Single-component AllOf matcher for CombatComponentsLookup.UpcomingEquipmentActionGeneral,
    /// created once and then held in its static field for the rest of the run, since nothing here
    /// clears it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> UpcomingEquipmentActionGeneral {
        get {
            if (_matcherUpcomingEquipmentActionGeneral == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.UpcomingEquipmentActionGeneral);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherUpcomingEquipmentActionGeneral = matcher;
            }

            return _matcherUpcomingEquipmentActionGeneral;
        }
    }

    /// <summary>
    /// Wraps CombatComponentsLookup.UpcomingMeleeAction in a named AllOf matcher and caches it; to
    /// require this component together with others, merge it with their matchers through AllOf.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> UpcomingMeleeAction {
        get {
            if (_matcherUpcomingMeleeAction == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.UpcomingMeleeAction);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherUpcomingMeleeAction = matcher;
            }

            return _matcherUpcomingMeleeAction;
        }
    }

    /// <summary>
    /// Returns the shared matcher for CombatComponentsLookup.UpcomingMovementAction and builds it
    /// on the first read; an entity matches when it has that one component, whatever else it
    /// carries.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> UpcomingMovementAction {
        get {
            if (_matcherUpcomingMovementAction == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.UpcomingMovementAction);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherUpcomingMovementAction = matcher;
            }

            return _matcherUpcomingMovementAction;
        }
    }

    /// <summary>
    /// The first read builds an AllOf matcher on CombatComponentsLookup.UpcomingStart and stores it
    /// in _matcherUpcomingStart, so every later caller gets that same instance.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> UpcomingStart {
        get {
            if (_matcherUpcomingStart == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.UpcomingStart);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherUpcomingStart = matcher;
            }

            return _matcherUpcomingStart;
        }
    }

    /// <summary>
    /// Carries exactly one index, CombatComponentsLookup.UpcomingStop, so it can be handed to the
    /// AllOf or AnyOf overloads that merge matchers; AnyOf with UpcomingStart would match an entity
    /// holding either of the two.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> UpcomingStop {
        get {
            if (_matcherUpcomingStop == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.UpcomingStop);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherUpcomingStop = matcher;
            }

            return _matcherUpcomingStop;
        }
    }

    /// <summary>
    /// Builds a filter on CombatComponentsLookup.UpcomingWaitAction when first read; the
    /// componentNames attached before caching make its ToString name the component rather than
    /// print its bare index.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> UpcomingWaitAction {
        get {
            if (_matcherUpcomingWaitAction == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.UpcomingWaitAction);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherUpcomingWaitAction = matcher;
            }

            return _matcherUpcomingWaitAction;
        }
    }

    /// <summary>
    /// Reads CombatComponentsLookup.UpdateAmbient only while _matcherUpdateAmbient is still null,
    /// then serves the stored matcher; an entity without that component never matches it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> UpdateAmbient {
        get {
            if (_matcherUpdateAmbient == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.UpdateAmbient);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherUpdateAmbient = matcher;
            }

            return _matcherUpdateAmbient;
        }
    }

    /// <summary>
    /// Single-component AllOf matcher for CombatComponentsLookup.UpdateReflection, created once and
    /// then held in its static field for the rest of the run, since nothing here clears it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> UpdateReflection {
        get {
            if (_matcherUpdateReflection == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.UpdateReflection);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherUpdateReflection = matcher;
            }

            return _matcherUpdateReflection;
        }
    }

    /// <summary>
    /// Wraps CombatComponentsLookup.UpdateSettings in a named AllOf matcher and caches it; to
    /// require this component together with others, merge it with their matchers through AllOf.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> UpdateSettings {
        get {
            if (_matcherUpdateSettings == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.UpdateSettings);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherUpdateSettings = matcher;
            }

            return _matcherUpdateSettings;
        }
    }

    /// <summary>
    /// Returns the shared matcher for CombatComponentsLookup.Velocity and builds it on the first
    /// read; an entity matches when it has that one component, whatever else it carries.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> Velocity {
        get {
            if (_matcherVelocity == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.Velocity);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherVelocity = matcher;
            }

            return _matcherVelocity;
        }
    }

    /// <summary>
    /// The first read builds an AllOf matcher on CombatComponentsLookup.VelocityDirection and
    /// stores it in _matcherVelocityDirection, so every later caller gets that same instance.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> VelocityDirection {
        get {
            if (_matcherVelocityDirection == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.VelocityDirection);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherVelocityDirection = matcher;
            }

            return _matcherVelocityDirection;
        }
    }

    /// <summary>
    /// Carries exactly one index, CombatComponentsLookup.VelocityVertical, so it can be handed to
    /// the AllOf or AnyOf overloads that merge matchers, which accept only single-index matchers.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> VelocityVertical {
        get {
            if (_matcherVelocityVertical == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.VelocityVertical);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherVelocityVertical = matcher;
            }

            return _matcherVelocityVertical;
        }
    }

    /// <summary>
    /// Builds a filter on CombatComponentsLookup.WeightClassIndexBody when first read; the
    /// componentNames attached before caching make its ToString name the component rather than
    /// print its bare index.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> WeightClassIndexBody {
        get {
            if (_matcherWeightClassIndexBody == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.WeightClassIndexBody);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherWeightClassIndexBody = matcher;
            }

            return _matcherWeightClassIndexBody;
        }
    }

    /// <summary>
    /// Reads CombatComponentsLookup.WeightClassIndex only while _matcherWeightClassIndex is still
    /// null, then serves the stored matcher; it tests its own index alone, so WeightClassIndexBody
    /// by itself does not satisfy it.
    /// </summary>
    public static Entitas.IMatcher<CombatEntity> WeightClassIndex {
        get {
            if (_matcherWeightClassIndex == null) {
                var matcher = (Entitas.Matcher<CombatEntity>)Entitas.Matcher<CombatEntity>.AllOf(CombatComponentsLookup.WeightClassIndex);
                matcher.componentNames = CombatComponentsLookup.componentNames;
                _matcherWeightClassIndex = matcher;
            }

            return _matcherWeightClassIndex;
        }
    }
}
