/*
 * Builds Entitas matchers for AIEntity. Four static helpers forward to Matcher<AIEntity>.AllOf and
 * AnyOf for ad hoc combinations. The rest is one lazily built, cached single-component matcher for
 * each AI component index in AIComponentsLookup. Each cached property checks its static field for
 * null, builds an all-of matcher over that one index, and casts it to the concrete
 * Matcher<AIEntity> so it can attach AIComponentsLookup.componentNames. It then stores that
 * instance and returns it on later reads. Systems pass these matchers to the AI context to get
 * groups, as in GetGroup(AIMatcher.Destroyed) in the cleanup system.
 */
using Entitas;

#pragma warning disable 1591
/// <summary>
/// Holds no instance state, and every member is static, so each cached matcher is shared by all
/// callers in the process.
/// </summary>
public sealed class AIMatcher {

    /// <summary>
    /// Combines component indices so that an entity matches only when it has every listed
    /// component. Passing the index constants from AIComponentsLookup keeps the numbers aligned
    /// with the AI context. The result can be chained with further AnyOf or NoneOf calls before
    /// use.
    /// </summary>
    public static Entitas.IAllOfMatcher<AIEntity> AllOf(params int[] indices) {
        return Entitas.Matcher<AIEntity>.AllOf(indices);
    }

    /// <summary>
    /// Builds the same all-of test from other matchers, merging their component indices. The cached
    /// properties below each carry one index, so AllOf(AIMatcher.Agent, AIMatcher.ActiveAgent)
    /// requires both components.
    /// </summary>
    public static Entitas.IAllOfMatcher<AIEntity> AllOf(params Entitas.IMatcher<AIEntity>[] matchers) {
        return Entitas.Matcher<AIEntity>.AllOf(matchers);
    }

    /// <summary>
    /// Matches an entity that has at least one of the listed component indices. An entity with none
    /// of them is excluded.
    /// </summary>
    public static Entitas.IAnyOfMatcher<AIEntity> AnyOf(params int[] indices) {
        return Entitas.Matcher<AIEntity>.AnyOf(indices);
    }

    /// <summary>
    /// Builds an any-of test from matchers such as the cached properties below. For example,
    /// AnyOf(AIMatcher.Hidden, AIMatcher.Destroyed) matches an entity holding either component.
    /// </summary>
    public static Entitas.IAnyOfMatcher<AIEntity> AnyOf(params Entitas.IMatcher<AIEntity>[] matchers) {
        return Entitas.Matcher<AIEntity>.AnyOf(matchers);
    }

    /// <summary>
    /// Backing cache for the AIAnyAssetListener matcher. It is null until the property is first
    /// read, then holds that one instance and is never reassigned.
    /// </summary>
    static Entitas.IMatcher<AIEntity> _matcherAIAnyAssetListener;

    public static Entitas.IMatcher<AIEntity> AIAnyAssetListener {
        get {
            // Builds the matcher only on the first read, so later lookups from systems cost one
            // field read and return an identical reference.
            if (_matcherAIAnyAssetListener == null) {
                // Matcher<AIEntity>.AllOf returns the interface type. The cast to the concrete
                // class is needed because componentNames is set on Matcher<AIEntity>, not through
                // IMatcher.
                var matcher = (Entitas.Matcher<AIEntity>)Entitas.Matcher<AIEntity>.AllOf(AIComponentsLookup.AIAnyAssetListener);
                // Attaching the context's name table lets the matcher print component names
                // instead of bare indices when groups or matcher output are inspected.
                matcher.componentNames = AIComponentsLookup.componentNames;
                // Stored only after componentNames is set, so later reads get a matcher that
                // already carries names.
                _matcherAIAnyAssetListener = matcher;
            }

            return _matcherAIAnyAssetListener;
        }
    }

    static Entitas.IMatcher<AIEntity> _matcherAIPlanningRequest;

    /// <summary>
    /// Matches any AI entity holding the AIPlanningRequest component. A group built from it gains
    /// and loses entities as that component is added or removed.
    /// </summary>
    public static Entitas.IMatcher<AIEntity> AIPlanningRequest {
        get {
            if (_matcherAIPlanningRequest == null) {
                var matcher = (Entitas.Matcher<AIEntity>)Entitas.Matcher<AIEntity>.AllOf(AIComponentsLookup.AIPlanningRequest);
                matcher.componentNames = AIComponentsLookup.componentNames;
                _matcherAIPlanningRequest = matcher;
            }

            return _matcherAIPlanningRequest;
        }
    }

    static Entitas.IMatcher<AIEntity> _matcherAIProcessingQueue;

    /// <summary>
    /// Cached all-of matcher over the single AIProcessingQueue index, built on first access with
    /// the same cast-and-name steps as above.
    /// </summary>
    public static Entitas.IMatcher<AIEntity> AIProcessingQueue {
        get {
            if (_matcherAIProcessingQueue == null) {
                var matcher = (Entitas.Matcher<AIEntity>)Entitas.Matcher<AIEntity>.AllOf(AIComponentsLookup.AIProcessingQueue);
                matcher.componentNames = AIComponentsLookup.componentNames;
                _matcherAIProcessingQueue = matcher;
            }

            return _matcherAIProcessingQueue;
        }
    }

    static Entitas.IMatcher<AIEntity> _matcherActionTable;

    /// <summary>
    /// Returns the shared ActionTable matcher, the same instance each time, so the context's group
    /// lookup for it finds the existing group.
    /// </summary>
    public static Entitas.IMatcher<AIEntity> ActionTable {
        get {
            if (_matcherActionTable == null) {
                var matcher = (Entitas.Matcher<AIEntity>)Entitas.Matcher<AIEntity>.AllOf(AIComponentsLookup.ActionTable);
                matcher.componentNames = AIComponentsLookup.componentNames;
                _matcherActionTable = matcher;
            }

            return _matcherActionTable;
        }
    }

    static Entitas.IMatcher<AIEntity> _matcherActiveAgent;

    /// <summary>
    /// Single-component test for ActiveAgent. Entities without it fail the match even if they have
    /// every other AI component.
    /// </summary>
    public static Entitas.IMatcher<AIEntity> ActiveAgent {
        get {
            if (_matcherActiveAgent == null) {
                var matcher = (Entitas.Matcher<AIEntity>)Entitas.Matcher<AIEntity>.AllOf(AIComponentsLookup.ActiveAgent);
                matcher.componentNames = AIComponentsLookup.componentNames;
                _matcherActiveAgent = matcher;
            }

            return _matcherActiveAgent;
        }
    }

    static Entitas.IMatcher<AIEntity> _matcherAgentBehaviorBlackboard;

    /// <summary>
    /// Lazily created matcher for AgentBehaviorBlackboard, stored in its own static field
    /// independent of the other caches.
    /// </summary>
    public static Entitas.IMatcher<AIEntity> AgentBehaviorBlackboard {
        get {
            if (_matcherAgentBehaviorBlackboard == null) {
                var matcher = (Entitas.Matcher<AIEntity>)Entitas.Matcher<AIEntity>.AllOf(AIComponentsLookup.AgentBehaviorBlackboard);
                matcher.componentNames = AIComponentsLookup.componentNames;
                _matcherAgentBehaviorBlackboard = matcher;
            }

            return _matcherAgentBehaviorBlackboard;
        }
    }

    static Entitas.IMatcher<AIEntity> _matcherAgentBehaviorDestination;

    /// <summary>
    /// Matcher for AgentBehaviorDestination. Its componentNames is the whole context name table, so
    /// its index resolves to a name when printed.
    /// </summary>
    public static Entitas.IMatcher<AIEntity> AgentBehaviorDestination {
        get {
            if (_matcherAgentBehaviorDestination == null) {
                var matcher = (Entitas.Matcher<AIEntity>)Entitas.Matcher<AIEntity>.AllOf(AIComponentsLookup.AgentBehaviorDestination);
                matcher.componentNames = AIComponentsLookup.componentNames;
                _matcherAgentBehaviorDestination = matcher;
            }

            return _matcherAgentBehaviorDestination;
        }
    }

    static Entitas.IMatcher<AIEntity> _matcherAgentBehaviorTree;

    /// <summary>
    /// Matches entities that carry AgentBehaviorTree. Pass it to AllOf or AnyOf above to require it
    /// together with other components.
    /// </summary>
    public static Entitas.IMatcher<AIEntity> AgentBehaviorTree {
        get {
            if (_matcherAgentBehaviorTree == null) {
                var matcher = (Entitas.Matcher<AIEntity>)Entitas.Matcher<AIEntity>.AllOf(AIComponentsLookup.AgentBehaviorTree);
                matcher.componentNames = AIComponentsLookup.componentNames;
                _matcherAgentBehaviorTree = matcher;
            }

            return _matcherAgentBehaviorTree;
        }
    }

    static Entitas.IMatcher<AIEntity> _matcherAgentBlackboardIndividualTimeOffset;

    /// <summary>
    /// Cached matcher keyed on the AgentBlackboardIndividualTimeOffset index. The first read
    /// allocates it and later reads reuse it.
    /// </summary>
    public static Entitas.IMatcher<AIEntity> AgentBlackboardIndividualTimeOffset {
        get {
            if (_matcherAgentBlackboardIndividualTimeOffset == null) {
                var matcher = (Entitas.Matcher<AIEntity>)Entitas.Matcher<AIEntity>.AllOf(AIComponentsLookup.AgentBlackboardIndividualTimeOffset);
                matcher.componentNames = AIComponentsLookup.componentNames;
                _matcherAgentBlackboardIndividualTimeOffset = matcher;
            }

            return _matcherAgentBlackboardIndividualTimeOffset;
        }
    }

    static Entitas.IMatcher<AIEntity> _matcherAgentBlackboardUtilityCounter;

    /// <summary>
    /// Matcher for the AgentBlackboardUtilityCounter component, built as an all-of test over that
    /// one index.
    /// </summary>
    public static Entitas.IMatcher<AIEntity> AgentBlackboardUtilityCounter {
        get {
            if (_matcherAgentBlackboardUtilityCounter == null) {
                var matcher = (Entitas.Matcher<AIEntity>)Entitas.Matcher<AIEntity>.AllOf(AIComponentsLookup.AgentBlackboardUtilityCounter);
                matcher.componentNames = AIComponentsLookup.componentNames;
                _matcherAgentBlackboardUtilityCounter = matcher;
            }

            return _matcherAgentBlackboardUtilityCounter;
        }
    }

    static Entitas.IMatcher<AIEntity> _matcherAgent;

    /// <summary>
    /// Matches every entity with the Agent component. AllOf(AIMatcher.Agent, AIMatcher.ActiveAgent)
    /// narrows that to entities that also hold ActiveAgent.
    /// </summary>
    public static Entitas.IMatcher<AIEntity> Agent {
        get {
            if (_matcherAgent == null) {
                var matcher = (Entitas.Matcher<AIEntity>)Entitas.Matcher<AIEntity>.AllOf(AIComponentsLookup.Agent);
                matcher.componentNames = AIComponentsLookup.componentNames;
                _matcherAgent = matcher;
            }

            return _matcherAgent;
        }
    }

    static Entitas.IMatcher<AIEntity> _matcherAsset;

    /// <summary>
    /// Single-index matcher for Asset, separate from AIAnyAssetListener, which tests a different
    /// component index.
    /// </summary>
    public static Entitas.IMatcher<AIEntity> Asset {
        get {
            if (_matcherAsset == null) {
                var matcher = (Entitas.Matcher<AIEntity>)Entitas.Matcher<AIEntity>.AllOf(AIComponentsLookup.Asset);
                matcher.componentNames = AIComponentsLookup.componentNames;
                _matcherAsset = matcher;
            }

            return _matcherAsset;
        }
    }

    static Entitas.IMatcher<AIEntity> _matcherBehaviorTempData;

    /// <summary>
    /// Cached matcher for BehaviorTempData, following the same null-check, build, name and store
    /// sequence as every property here.
    /// </summary>
    public static Entitas.IMatcher<AIEntity> BehaviorTempData {
        get {
            if (_matcherBehaviorTempData == null) {
                var matcher = (Entitas.Matcher<AIEntity>)Entitas.Matcher<AIEntity>.AllOf(AIComponentsLookup.BehaviorTempData);
                matcher.componentNames = AIComponentsLookup.componentNames;
                _matcherBehaviorTempData = matcher;
            }

            return _matcherBehaviorTempData;
        }
    }

    static Entitas.IMatcher<AIEntity> _matcherContextLinkCombat;

    /// <summary>
    /// Matcher over ContextLinkCombat. Entities lacking that component are never included in a
    /// group built from it.
    /// </summary>
    public static Entitas.IMatcher<AIEntity> ContextLinkCombat {
        get {
            if (_matcherContextLinkCombat == null) {
                var matcher = (Entitas.Matcher<AIEntity>)Entitas.Matcher<AIEntity>.AllOf(AIComponentsLookup.ContextLinkCombat);
                matcher.componentNames = AIComponentsLookup.componentNames;
                _matcherContextLinkCombat = matcher;
            }

            return _matcherContextLinkCombat;
        }
    }

    static Entitas.IMatcher<AIEntity> _matcherContextLinkPersistent;

    /// <summary>
    /// Matcher over ContextLinkPersistent, distinct from ContextLinkCombat because each tests its
    /// own component index.
    /// </summary>
    public static Entitas.IMatcher<AIEntity> ContextLinkPersistent {
        get {
            if (_matcherContextLinkPersistent == null) {
                var matcher = (Entitas.Matcher<AIEntity>)Entitas.Matcher<AIEntity>.AllOf(AIComponentsLookup.ContextLinkPersistent);
                matcher.componentNames = AIComponentsLookup.componentNames;
                _matcherContextLinkPersistent = matcher;
            }

            return _matcherContextLinkPersistent;
        }
    }

    static Entitas.IMatcher<AIEntity> _matcherDestroyed;

    /// <summary>
    /// Matches entities carrying Destroyed. DestroyDestroyedAISystem builds its cleanup group from
    /// this property.
    /// </summary>
    public static Entitas.IMatcher<AIEntity> Destroyed {
        get {
            if (_matcherDestroyed == null) {
                var matcher = (Entitas.Matcher<AIEntity>)Entitas.Matcher<AIEntity>.AllOf(AIComponentsLookup.Destroyed);
                matcher.componentNames = AIComponentsLookup.componentNames;
                _matcherDestroyed = matcher;
            }

            return _matcherDestroyed;
        }
    }

    static Entitas.IMatcher<AIEntity> _matcherEstimatedCollisionVolume;

    /// <summary>
    /// Cached single-index matcher for EstimatedCollisionVolume, created on first use.
    /// </summary>
    public static Entitas.IMatcher<AIEntity> EstimatedCollisionVolume {
        get {
            if (_matcherEstimatedCollisionVolume == null) {
                var matcher = (Entitas.Matcher<AIEntity>)Entitas.Matcher<AIEntity>.AllOf(AIComponentsLookup.EstimatedCollisionVolume);
                matcher.componentNames = AIComponentsLookup.componentNames;
                _matcherEstimatedCollisionVolume = matcher;
            }

            return _matcherEstimatedCollisionVolume;
        }
    }

    static Entitas.IMatcher<AIEntity> _matcherEstimatedDashRange;

    /// <summary>
    /// Matcher for EstimatedDashRange. Reading this property reuses an instance that already
    /// carries names, instead of building a new matcher.
    /// </summary>
    public static Entitas.IMatcher<AIEntity> EstimatedDashRange {
        get {
            if (_matcherEstimatedDashRange == null) {
                var matcher = (Entitas.Matcher<AIEntity>)Entitas.Matcher<AIEntity>.AllOf(AIComponentsLookup.EstimatedDashRange);
                matcher.componentNames = AIComponentsLookup.componentNames;
                _matcherEstimatedDashRange = matcher;
            }

            return _matcherEstimatedDashRange;
        }
    }

    static Entitas.IMatcher<AIEntity> _matcherEstimatedMovementSpeed;

    /// <summary>
    /// Tests for EstimatedMovementSpeed only. To require it alongside the range components, pass
    /// several of these matchers to AllOf.
    /// </summary>
    public static Entitas.IMatcher<AIEntity> EstimatedMovementSpeed {
        get {
            if (_matcherEstimatedMovementSpeed == null) {
                var matcher = (Entitas.Matcher<AIEntity>)Entitas.Matcher<AIEntity>.AllOf(AIComponentsLookup.EstimatedMovementSpeed);
                matcher.componentNames = AIComponentsLookup.componentNames;
                _matcherEstimatedMovementSpeed = matcher;
            }

            return _matcherEstimatedMovementSpeed;
        }
    }

    static Entitas.IMatcher<AIEntity> _matcherEstimatedPrimaryRange;

    /// <summary>
    /// Single-component matcher for EstimatedPrimaryRange. AnyOf with EstimatedSecondaryRange
    /// matches entities having either component.
    /// </summary>
    public static Entitas.IMatcher<AIEntity> EstimatedPrimaryRange {
        get {
            if (_matcherEstimatedPrimaryRange == null) {
                var matcher = (Entitas.Matcher<AIEntity>)Entitas.Matcher<AIEntity>.AllOf(AIComponentsLookup.EstimatedPrimaryRange);
                matcher.componentNames = AIComponentsLookup.componentNames;
                _matcherEstimatedPrimaryRange = matcher;
            }

            return _matcherEstimatedPrimaryRange;
        }
    }

    static Entitas.IMatcher<AIEntity> _matcherEstimatedSecondaryRange;

    /// <summary>
    /// Cached matcher for EstimatedSecondaryRange, built from its AIComponentsLookup index on first
    /// read.
    /// </summary>
    public static Entitas.IMatcher<AIEntity> EstimatedSecondaryRange {
        get {
            if (_matcherEstimatedSecondaryRange == null) {
                var matcher = (Entitas.Matcher<AIEntity>)Entitas.Matcher<AIEntity>.AllOf(AIComponentsLookup.EstimatedSecondaryRange);
                matcher.componentNames = AIComponentsLookup.componentNames;
                _matcherEstimatedSecondaryRange = matcher;
            }

            return _matcherEstimatedSecondaryRange;
        }
    }

    static Entitas.IMatcher<AIEntity> _matcherFullReplanningRequest;

    /// <summary>
    /// Matches entities holding FullReplanningRequest. Its index is distinct from
    /// AIPlanningRequest, so the two matchers select different entities unless both components are
    /// present.
    /// </summary>
    public static Entitas.IMatcher<AIEntity> FullReplanningRequest {
        get {
            if (_matcherFullReplanningRequest == null) {
                var matcher = (Entitas.Matcher<AIEntity>)Entitas.Matcher<AIEntity>.AllOf(AIComponentsLookup.FullReplanningRequest);
                matcher.componentNames = AIComponentsLookup.componentNames;
                _matcherFullReplanningRequest = matcher;
            }

            return _matcherFullReplanningRequest;
        }
    }

    static Entitas.IMatcher<AIEntity> _matcherHidden;

    /// <summary>
    /// Matcher over the Hidden component index, lazily built and then shared.
    /// </summary>
    public static Entitas.IMatcher<AIEntity> Hidden {
        get {
            if (_matcherHidden == null) {
                var matcher = (Entitas.Matcher<AIEntity>)Entitas.Matcher<AIEntity>.AllOf(AIComponentsLookup.Hidden);
                matcher.componentNames = AIComponentsLookup.componentNames;
                _matcherHidden = matcher;
            }

            return _matcherHidden;
        }
    }

    static Entitas.IMatcher<AIEntity> _matcherId;

    /// <summary>
    /// Cached matcher for Id. Any AI entity with that component passes, whatever value the
    /// component holds.
    /// </summary>
    public static Entitas.IMatcher<AIEntity> Id {
        get {
            if (_matcherId == null) {
                var matcher = (Entitas.Matcher<AIEntity>)Entitas.Matcher<AIEntity>.AllOf(AIComponentsLookup.Id);
                matcher.componentNames = AIComponentsLookup.componentNames;
                _matcherId = matcher;
            }

            return _matcherId;
        }
    }

    static Entitas.IMatcher<AIEntity> _matcherLastBehaviourRunTime;

    /// <summary>
    /// Matches on the presence of LastBehaviourRunTime, not on the stored time, since matchers test
    /// component indices only.
    /// </summary>
    public static Entitas.IMatcher<AIEntity> LastBehaviourRunTime {
        get {
            if (_matcherLastBehaviourRunTime == null) {
                var matcher = (Entitas.Matcher<AIEntity>)Entitas.Matcher<AIEntity>.AllOf(AIComponentsLookup.LastBehaviourRunTime);
                matcher.componentNames = AIComponentsLookup.componentNames;
                _matcherLastBehaviourRunTime = matcher;
            }

            return _matcherLastBehaviourRunTime;
        }
    }

    static Entitas.IMatcher<AIEntity> _matcherLastMovementTarget;

    /// <summary>
    /// Cached matcher for LastMovementTarget, built as an all-of test over one index.
    /// </summary>
    public static Entitas.IMatcher<AIEntity> LastMovementTarget {
        get {
            if (_matcherLastMovementTarget == null) {
                var matcher = (Entitas.Matcher<AIEntity>)Entitas.Matcher<AIEntity>.AllOf(AIComponentsLookup.LastMovementTarget);
                matcher.componentNames = AIComponentsLookup.componentNames;
                _matcherLastMovementTarget = matcher;
            }

            return _matcherLastMovementTarget;
        }
    }

    static Entitas.IMatcher<AIEntity> _matcherLastPlannedActionType;

    /// <summary>
    /// Matcher for LastPlannedActionType. Like every matcher here, it checks only that the
    /// component exists.
    /// </summary>
    public static Entitas.IMatcher<AIEntity> LastPlannedActionType {
        get {
            if (_matcherLastPlannedActionType == null) {
                var matcher = (Entitas.Matcher<AIEntity>)Entitas.Matcher<AIEntity>.AllOf(AIComponentsLookup.LastPlannedActionType);
                matcher.componentNames = AIComponentsLookup.componentNames;
                _matcherLastPlannedActionType = matcher;
            }

            return _matcherLastPlannedActionType;
        }
    }

    static Entitas.IMatcher<AIEntity> _matcherLastSecondaryTrackActionTime;

    /// <summary>
    /// Single-index matcher for LastSecondaryTrackActionTime, allocated once and kept in its static
    /// field.
    /// </summary>
    public static Entitas.IMatcher<AIEntity> LastSecondaryTrackActionTime {
        get {
            if (_matcherLastSecondaryTrackActionTime == null) {
                var matcher = (Entitas.Matcher<AIEntity>)Entitas.Matcher<AIEntity>.AllOf(AIComponentsLookup.LastSecondaryTrackActionTime);
                matcher.componentNames = AIComponentsLookup.componentNames;
                _matcherLastSecondaryTrackActionTime = matcher;
            }

            return _matcherLastSecondaryTrackActionTime;
        }
    }

    static Entitas.IMatcher<AIEntity> _matcherMovementBlockers;

    /// <summary>
    /// Matcher for MovementBlockers. Entities match once the component is added and drop out of
    /// groups when it is removed.
    /// </summary>
    public static Entitas.IMatcher<AIEntity> MovementBlockers {
        get {
            if (_matcherMovementBlockers == null) {
                var matcher = (Entitas.Matcher<AIEntity>)Entitas.Matcher<AIEntity>.AllOf(AIComponentsLookup.MovementBlockers);
                matcher.componentNames = AIComponentsLookup.componentNames;
                _matcherMovementBlockers = matcher;
            }

            return _matcherMovementBlockers;
        }
    }

    static Entitas.IMatcher<AIEntity> _matcherNextActionRefID;

    /// <summary>
    /// Cached matcher for NextActionRefID. It uses the AIComponentsLookup constant, so the index
    /// stays in step with the context's component table.
    /// </summary>
    public static Entitas.IMatcher<AIEntity> NextActionRefID {
        get {
            if (_matcherNextActionRefID == null) {
                var matcher = (Entitas.Matcher<AIEntity>)Entitas.Matcher<AIEntity>.AllOf(AIComponentsLookup.NextActionRefID);
                matcher.componentNames = AIComponentsLookup.componentNames;
                _matcherNextActionRefID = matcher;
            }

            return _matcherNextActionRefID;
        }
    }

    static Entitas.IMatcher<AIEntity> _matcherPilotActive;

    /// <summary>
    /// Matches entities with PilotActive. The same instance is returned on every read after the
    /// first.
    /// </summary>
    public static Entitas.IMatcher<AIEntity> PilotActive {
        get {
            if (_matcherPilotActive == null) {
                var matcher = (Entitas.Matcher<AIEntity>)Entitas.Matcher<AIEntity>.AllOf(AIComponentsLookup.PilotActive);
                matcher.componentNames = AIComponentsLookup.componentNames;
                _matcherPilotActive = matcher;
            }

            return _matcherPilotActive;
        }
    }

    static Entitas.IMatcher<AIEntity> _matcherPlannedEquipmentUse;

    /// <summary>
    /// Matcher over PlannedEquipmentUse, separate from SuggestedEquipmentUse below because each
    /// names its own index.
    /// </summary>
    public static Entitas.IMatcher<AIEntity> PlannedEquipmentUse {
        get {
            if (_matcherPlannedEquipmentUse == null) {
                var matcher = (Entitas.Matcher<AIEntity>)Entitas.Matcher<AIEntity>.AllOf(AIComponentsLookup.PlannedEquipmentUse);
                matcher.componentNames = AIComponentsLookup.componentNames;
                _matcherPlannedEquipmentUse = matcher;
            }

            return _matcherPlannedEquipmentUse;
        }
    }

    static Entitas.IMatcher<AIEntity> _matcherPlannedHeat;

    /// <summary>
    /// Cached matcher for PlannedHeat, with the names table attached before it is stored.
    /// </summary>
    public static Entitas.IMatcher<AIEntity> PlannedHeat {
        get {
            if (_matcherPlannedHeat == null) {
                var matcher = (Entitas.Matcher<AIEntity>)Entitas.Matcher<AIEntity>.AllOf(AIComponentsLookup.PlannedHeat);
                matcher.componentNames = AIComponentsLookup.componentNames;
                _matcherPlannedHeat = matcher;
            }

            return _matcherPlannedHeat;
        }
    }

    static Entitas.IMatcher<AIEntity> _matcherPlannedMovementSteps;

    /// <summary>
    /// Single-component matcher for PlannedMovementSteps, built on first read.
    /// </summary>
    public static Entitas.IMatcher<AIEntity> PlannedMovementSteps {
        get {
            if (_matcherPlannedMovementSteps == null) {
                var matcher = (Entitas.Matcher<AIEntity>)Entitas.Matcher<AIEntity>.AllOf(AIComponentsLookup.PlannedMovementSteps);
                matcher.componentNames = AIComponentsLookup.componentNames;
                _matcherPlannedMovementSteps = matcher;
            }

            return _matcherPlannedMovementSteps;
        }
    }

    static Entitas.IMatcher<AIEntity> _matcherPlannedPosition;

    /// <summary>
    /// Matcher for PlannedPosition. Combine it with other Planned matchers through AllOf to require
    /// several of those components at once.
    /// </summary>
    public static Entitas.IMatcher<AIEntity> PlannedPosition {
        get {
            if (_matcherPlannedPosition == null) {
                var matcher = (Entitas.Matcher<AIEntity>)Entitas.Matcher<AIEntity>.AllOf(AIComponentsLookup.PlannedPosition);
                matcher.componentNames = AIComponentsLookup.componentNames;
                _matcherPlannedPosition = matcher;
            }

            return _matcherPlannedPosition;
        }
    }

    static Entitas.IMatcher<AIEntity> _matcherPlanningTime;

    /// <summary>
    /// Cached matcher for PlanningTime, testing only for the presence of that index.
    /// </summary>
    public static Entitas.IMatcher<AIEntity> PlanningTime {
        get {
            if (_matcherPlanningTime == null) {
                var matcher = (Entitas.Matcher<AIEntity>)Entitas.Matcher<AIEntity>.AllOf(AIComponentsLookup.PlanningTime);
                matcher.componentNames = AIComponentsLookup.componentNames;
                _matcherPlanningTime = matcher;
            }

            return _matcherPlanningTime;
        }
    }

    static Entitas.IMatcher<AIEntity> _matcherSimulationTime;

    /// <summary>
    /// Matcher for SimulationTime, created lazily like the others and never replaced once set.
    /// </summary>
    public static Entitas.IMatcher<AIEntity> SimulationTime {
        get {
            if (_matcherSimulationTime == null) {
                var matcher = (Entitas.Matcher<AIEntity>)Entitas.Matcher<AIEntity>.AllOf(AIComponentsLookup.SimulationTime);
                matcher.componentNames = AIComponentsLookup.componentNames;
                _matcherSimulationTime = matcher;
            }

            return _matcherSimulationTime;
        }
    }

    static Entitas.IMatcher<AIEntity> _matcherStrafeTarget;

    /// <summary>
    /// Matches entities holding StrafeTarget, built from its AIComponentsLookup index.
    /// </summary>
    public static Entitas.IMatcher<AIEntity> StrafeTarget {
        get {
            if (_matcherStrafeTarget == null) {
                var matcher = (Entitas.Matcher<AIEntity>)Entitas.Matcher<AIEntity>.AllOf(AIComponentsLookup.StrafeTarget);
                matcher.componentNames = AIComponentsLookup.componentNames;
                _matcherStrafeTarget = matcher;
            }

            return _matcherStrafeTarget;
        }
    }

    static Entitas.IMatcher<AIEntity> _matcherSuggestedActions;

    /// <summary>
    /// Cached matcher for SuggestedActions. AnyOf over the Suggested matchers would select entities
    /// holding at least one of them.
    /// </summary>
    public static Entitas.IMatcher<AIEntity> SuggestedActions {
        get {
            if (_matcherSuggestedActions == null) {
                var matcher = (Entitas.Matcher<AIEntity>)Entitas.Matcher<AIEntity>.AllOf(AIComponentsLookup.SuggestedActions);
                matcher.componentNames = AIComponentsLookup.componentNames;
                _matcherSuggestedActions = matcher;
            }

            return _matcherSuggestedActions;
        }
    }

    static Entitas.IMatcher<AIEntity> _matcherSuggestedDash;

    /// <summary>
    /// Single-index matcher for SuggestedDash, allocated on its first read.
    /// </summary>
    public static Entitas.IMatcher<AIEntity> SuggestedDash {
        get {
            if (_matcherSuggestedDash == null) {
                var matcher = (Entitas.Matcher<AIEntity>)Entitas.Matcher<AIEntity>.AllOf(AIComponentsLookup.SuggestedDash);
                matcher.componentNames = AIComponentsLookup.componentNames;
                _matcherSuggestedDash = matcher;
            }

            return _matcherSuggestedDash;
        }
    }

    static Entitas.IMatcher<AIEntity> _matcherSuggestedEquipmentUse;

    /// <summary>
    /// Matcher for SuggestedEquipmentUse; the presence of that component is all it checks.
    /// </summary>
    public static Entitas.IMatcher<AIEntity> SuggestedEquipmentUse {
        get {
            if (_matcherSuggestedEquipmentUse == null) {
                var matcher = (Entitas.Matcher<AIEntity>)Entitas.Matcher<AIEntity>.AllOf(AIComponentsLookup.SuggestedEquipmentUse);
                matcher.componentNames = AIComponentsLookup.componentNames;
                _matcherSuggestedEquipmentUse = matcher;
            }

            return _matcherSuggestedEquipmentUse;
        }
    }

    static Entitas.IMatcher<AIEntity> _matcherSuggestedMoveOptions;

    /// <summary>
    /// Cached matcher for SuggestedMoveOptions, stored after its names table is attached.
    /// </summary>
    public static Entitas.IMatcher<AIEntity> SuggestedMoveOptions {
        get {
            if (_matcherSuggestedMoveOptions == null) {
                var matcher = (Entitas.Matcher<AIEntity>)Entitas.Matcher<AIEntity>.AllOf(AIComponentsLookup.SuggestedMoveOptions);
                matcher.componentNames = AIComponentsLookup.componentNames;
                _matcherSuggestedMoveOptions = matcher;
            }

            return _matcherSuggestedMoveOptions;
        }
    }

    static Entitas.IMatcher<AIEntity> _matcherWaitedLastTime;

    /// <summary>
    /// Matcher for WaitedLastTime, the last cached single-component property, following the same
    /// lazy build as the rest.
    /// </summary>
    public static Entitas.IMatcher<AIEntity> WaitedLastTime {
        get {
            if (_matcherWaitedLastTime == null) {
                var matcher = (Entitas.Matcher<AIEntity>)Entitas.Matcher<AIEntity>.AllOf(AIComponentsLookup.WaitedLastTime);
                matcher.componentNames = AIComponentsLookup.componentNames;
                _matcherWaitedLastTime = matcher;
            }

            return _matcherWaitedLastTime;
        }
    }
}
#pragma warning restore 1591
