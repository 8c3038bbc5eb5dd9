/*
 * Supplies cached Entitas matchers for the game context, one for each component index exposed by
 * GameComponentsLookup, plus helpers for building filters over several components. Each static
 * property builds a single-index AllOf matcher the first time it is read. It then copies the
 * lookup's component name table onto that matcher, stores it in a private static field and returns
 * that same object on every later read. Systems can name a component filter by property without
 * rebuilding it each frame. The four AllOf and AnyOf methods at the end forward straight to
 * Matcher<GameEntity> and do not set componentNames on what they return.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;

/// <summary>
/// Every member is static and the class is sealed, so it acts as a registry of filters keyed by
/// component rather than an object with per-instance state.
/// </summary>
public sealed class GameMatcher {

    /// <summary>
    /// Backing cache for the AnimationStateUpdate property. It stays null until the first read, and
    /// nothing in this class clears it afterwards, so the matcher lives as long as the static state
    /// does.
    /// </summary>
    static Entitas.IMatcher<GameEntity> _matcherAnimationStateUpdate;

    /// <summary>
    /// A one-index AllOf filter accepts an entity that holds this component whatever else it
    /// carries. An entity with AnimationStateUpdate and Position matches both this matcher and
    /// Position.
    /// </summary>
    public static Entitas.IMatcher<GameEntity> AnimationStateUpdate {
        get {
            // The null test is the only guard for the lazy build. Once a matcher is stored, this
            // branch is skipped and construction cost is paid once.
            if (_matcherAnimationStateUpdate == null) {
                // Matcher.AllOf returns the IAllOfMatcher interface, and componentNames is a field
                // of the concrete Matcher class. The cast is needed to reach it, and it would
                // throw InvalidCastException if AllOf ever returned another implementation.
                var matcher = (Entitas.Matcher<GameEntity>)Entitas.Matcher<GameEntity>.AllOf(GameComponentsLookup.AnimationStateUpdate);
                // Sharing the lookup's name table lets the matcher's text form show readable
                // component names instead of bare integer indices, which matters when groups are
                // inspected or logged.
                matcher.componentNames = GameComponentsLookup.componentNames;
                // The field is assigned only after componentNames is set, so no caller that reads
                // the cache ever gets a matcher without names.
                _matcherAnimationStateUpdate = matcher;
            }

            // Later reads return the stored object, so two reads of AnimationStateUpdate are
            // reference-equal and need no new allocation.
            return _matcherAnimationStateUpdate;
        }
    }

    /// <summary>
    /// Cache for AnimatorLink, filled by the same build-then-store steps as the property above.
    /// </summary>
    static Entitas.IMatcher<GameEntity> _matcherAnimatorLink;

    public static Entitas.IMatcher<GameEntity> AnimatorLink {
        get {
            if (_matcherAnimatorLink == null) {
                // The index comes from GameComponentsLookup, so if the lookup is regenerated with
                // shifted indices this filter follows automatically with no edit here.
                var matcher = (Entitas.Matcher<GameEntity>)Entitas.Matcher<GameEntity>.AllOf(GameComponentsLookup.AnimatorLink);
                matcher.componentNames = GameComponentsLookup.componentNames;
                _matcherAnimatorLink = matcher;
            }

            return _matcherAnimatorLink;
        }
    }

    /// <summary>
    /// Cache for AreaActive; null means the matcher has not been requested yet.
    /// </summary>
    static Entitas.IMatcher<GameEntity> _matcherAreaActive;

    public static Entitas.IMatcher<GameEntity> AreaActive {
        get {
            if (_matcherAreaActive == null) {
                // allOfIndices for this matcher holds only the AreaActive index. Any entity that
                // has that component passes, and entities without it are rejected.
                var matcher = (Entitas.Matcher<GameEntity>)Entitas.Matcher<GameEntity>.AllOf(GameComponentsLookup.AreaActive);
                matcher.componentNames = GameComponentsLookup.componentNames;
                _matcherAreaActive = matcher;
            }

            return _matcherAreaActive;
        }
    }

    /// <summary>
    /// Cache for Asset, built on first read of the property below.
    /// </summary>
    static Entitas.IMatcher<GameEntity> _matcherAsset;

    public static Entitas.IMatcher<GameEntity> Asset {
        get {
            if (_matcherAsset == null) {
                // The Asset filter matches on presence alone. It does not inspect the component's
                // field values, so two entities with different assets both pass.
                var matcher = (Entitas.Matcher<GameEntity>)Entitas.Matcher<GameEntity>.AllOf(GameComponentsLookup.Asset);
                matcher.componentNames = GameComponentsLookup.componentNames;
                _matcherAsset = matcher;
            }

            return _matcherAsset;
        }
    }

    /// <summary>
    /// Cache for Destroyed; it shares the lazy pattern and lifetime of every other cache in this
    /// class.
    /// </summary>
    static Entitas.IMatcher<GameEntity> _matcherDestroyed;

    public static Entitas.IMatcher<GameEntity> Destroyed {
        get {
            if (_matcherDestroyed == null) {
                // Built exactly like its neighbours. Only the index argument differs, so a change
                // to the pattern has to be applied to each property.
                var matcher = (Entitas.Matcher<GameEntity>)Entitas.Matcher<GameEntity>.AllOf(GameComponentsLookup.Destroyed);
                matcher.componentNames = GameComponentsLookup.componentNames;
                _matcherDestroyed = matcher;
            }

            return _matcherDestroyed;
        }
    }

    /// <summary>
    /// Cache for Facing, null until first use.
    /// </summary>
    static Entitas.IMatcher<GameEntity> _matcherFacing;

    public static Entitas.IMatcher<GameEntity> Facing {
        get {
            if (_matcherFacing == null) {
                // Single-index filter for Facing. Combine it with others through the AllOf or
                // AnyOf helpers at the end of the class, for example AllOf(Facing, Position), when
                // both must be present.
                var matcher = (Entitas.Matcher<GameEntity>)Entitas.Matcher<GameEntity>.AllOf(GameComponentsLookup.Facing);
                matcher.componentNames = GameComponentsLookup.componentNames;
                _matcherFacing = matcher;
            }

            return _matcherFacing;
        }
    }

    /// <summary>
    /// Cache for GameAnyAssetListener.
    /// </summary>
    static Entitas.IMatcher<GameEntity> _matcherGameAnyAssetListener;

    public static Entitas.IMatcher<GameEntity> GameAnyAssetListener {
        get {
            if (_matcherGameAnyAssetListener == null) {
                // Matches entities holding the GameAnyAssetListener component, built and named in
                // the same way as Asset above.
                var matcher = (Entitas.Matcher<GameEntity>)Entitas.Matcher<GameEntity>.AllOf(GameComponentsLookup.GameAnyAssetListener);
                matcher.componentNames = GameComponentsLookup.componentNames;
                _matcherGameAnyAssetListener = matcher;
            }

            return _matcherGameAnyAssetListener;
        }
    }

    /// <summary>
    /// Cache for GameControllerStateCurrent.
    /// </summary>
    static Entitas.IMatcher<GameEntity> _matcherGameControllerStateCurrent;

    public static Entitas.IMatcher<GameEntity> GameControllerStateCurrent {
        get {
            if (_matcherGameControllerStateCurrent == null) {
                // Presence-only filter on the GameControllerStateCurrent index. Whether one or
                // many entities carry it is not checked here.
                var matcher = (Entitas.Matcher<GameEntity>)Entitas.Matcher<GameEntity>.AllOf(GameComponentsLookup.GameControllerStateCurrent);
                matcher.componentNames = GameComponentsLookup.componentNames;
                _matcherGameControllerStateCurrent = matcher;
            }

            return _matcherGameControllerStateCurrent;
        }
    }

    /// <summary>
    /// Cache for GameControllerStatePopRequest.
    /// </summary>
    static Entitas.IMatcher<GameEntity> _matcherGameControllerStatePopRequest;

    public static Entitas.IMatcher<GameEntity> GameControllerStatePopRequest {
        get {
            if (_matcherGameControllerStatePopRequest == null) {
                // Like the push request matcher below, this filters on one component index, and
                // the two are kept as separate cached objects.
                var matcher = (Entitas.Matcher<GameEntity>)Entitas.Matcher<GameEntity>.AllOf(GameComponentsLookup.GameControllerStatePopRequest);
                matcher.componentNames = GameComponentsLookup.componentNames;
                _matcherGameControllerStatePopRequest = matcher;
            }

            return _matcherGameControllerStatePopRequest;
        }
    }

    /// <summary>
    /// Cache for GameControllerStatePushRequest.
    /// </summary>
    static Entitas.IMatcher<GameEntity> _matcherGameControllerStatePushRequest;

    public static Entitas.IMatcher<GameEntity> GameControllerStatePushRequest {
        get {
            if (_matcherGameControllerStatePushRequest == null) {
                var matcher = (Entitas.Matcher<GameEntity>)Entitas.Matcher<GameEntity>.AllOf(GameComponentsLookup.GameControllerStatePushRequest);
                matcher.componentNames = GameComponentsLookup.componentNames;
                _matcherGameControllerStatePushRequest = matcher;
            }

            return _matcherGameControllerStatePushRequest;
        }
    }

    /// <summary>
    /// Cache for GameFacingListener; the four Game*Listener matchers that follow all use this same
    /// shape.
    /// </summary>
    static Entitas.IMatcher<GameEntity> _matcherGameFacingListener;

    public static Entitas.IMatcher<GameEntity> GameFacingListener {
        get {
            if (_matcherGameFacingListener == null) {
                var matcher = (Entitas.Matcher<GameEntity>)Entitas.Matcher<GameEntity>.AllOf(GameComponentsLookup.GameFacingListener);
                matcher.componentNames = GameComponentsLookup.componentNames;
                _matcherGameFacingListener = matcher;
            }

            return _matcherGameFacingListener;
        }
    }

    /// <summary>
    /// Cache for GamePositionListener.
    /// </summary>
    static Entitas.IMatcher<GameEntity> _matcherGamePositionListener;

    public static Entitas.IMatcher<GameEntity> GamePositionListener {
        get {
            if (_matcherGamePositionListener == null) {
                var matcher = (Entitas.Matcher<GameEntity>)Entitas.Matcher<GameEntity>.AllOf(GameComponentsLookup.GamePositionListener);
                matcher.componentNames = GameComponentsLookup.componentNames;
                _matcherGamePositionListener = matcher;
            }

            return _matcherGamePositionListener;
        }
    }

    /// <summary>
    /// Cache for GameRotationListener.
    /// </summary>
    static Entitas.IMatcher<GameEntity> _matcherGameRotationListener;

    public static Entitas.IMatcher<GameEntity> GameRotationListener {
        get {
            if (_matcherGameRotationListener == null) {
                var matcher = (Entitas.Matcher<GameEntity>)Entitas.Matcher<GameEntity>.AllOf(GameComponentsLookup.GameRotationListener);
                matcher.componentNames = GameComponentsLookup.componentNames;
                _matcherGameRotationListener = matcher;
            }

            return _matcherGameRotationListener;
        }
    }

    /// <summary>
    /// Cache for GameScaleListener.
    /// </summary>
    static Entitas.IMatcher<GameEntity> _matcherGameScaleListener;

    public static Entitas.IMatcher<GameEntity> GameScaleListener {
        get {
            if (_matcherGameScaleListener == null) {
                var matcher = (Entitas.Matcher<GameEntity>)Entitas.Matcher<GameEntity>.AllOf(GameComponentsLookup.GameScaleListener);
                matcher.componentNames = GameComponentsLookup.componentNames;
                _matcherGameScaleListener = matcher;
            }

            return _matcherGameScaleListener;
        }
    }

    /// <summary>
    /// Cache for Hidden, filled on first read and kept afterwards.
    /// </summary>
    static Entitas.IMatcher<GameEntity> _matcherHidden;

    public static Entitas.IMatcher<GameEntity> Hidden {
        get {
            if (_matcherHidden == null) {
                // Hidden uses the same construction. Asking for entities lacking it needs a NoneOf
                // clause added to a composed matcher, because this property only expresses
                // presence.
                var matcher = (Entitas.Matcher<GameEntity>)Entitas.Matcher<GameEntity>.AllOf(GameComponentsLookup.Hidden);
                matcher.componentNames = GameComponentsLookup.componentNames;
                _matcherHidden = matcher;
            }

            return _matcherHidden;
        }
    }

    /// <summary>
    /// Cache for Id.
    /// </summary>
    static Entitas.IMatcher<GameEntity> _matcherId;

    public static Entitas.IMatcher<GameEntity> Id {
        get {
            if (_matcherId == null) {
                // Filter on the Id component's presence. It does not look up an entity by an id
                // value.
                var matcher = (Entitas.Matcher<GameEntity>)Entitas.Matcher<GameEntity>.AllOf(GameComponentsLookup.Id);
                matcher.componentNames = GameComponentsLookup.componentNames;
                _matcherId = matcher;
            }

            return _matcherId;
        }
    }

    /// <summary>
    /// Cache for InputBlocked.
    /// </summary>
    static Entitas.IMatcher<GameEntity> _matcherInputBlocked;

    public static Entitas.IMatcher<GameEntity> InputBlocked {
        get {
            if (_matcherInputBlocked == null) {
                var matcher = (Entitas.Matcher<GameEntity>)Entitas.Matcher<GameEntity>.AllOf(GameComponentsLookup.InputBlocked);
                matcher.componentNames = GameComponentsLookup.componentNames;
                _matcherInputBlocked = matcher;
            }

            return _matcherInputBlocked;
        }
    }

    /// <summary>
    /// Cache for LoadingInProgress.
    /// </summary>
    static Entitas.IMatcher<GameEntity> _matcherLoadingInProgress;

    public static Entitas.IMatcher<GameEntity> LoadingInProgress {
        get {
            if (_matcherLoadingInProgress == null) {
                var matcher = (Entitas.Matcher<GameEntity>)Entitas.Matcher<GameEntity>.AllOf(GameComponentsLookup.LoadingInProgress);
                matcher.componentNames = GameComponentsLookup.componentNames;
                _matcherLoadingInProgress = matcher;
            }

            return _matcherLoadingInProgress;
        }
    }

    /// <summary>
    /// Cache for ParentLinkCombatEntity. It is a separate component index from the overworld
    /// variant below, so the two filters never match on each other's component.
    /// </summary>
    static Entitas.IMatcher<GameEntity> _matcherParentLinkCombatEntity;

    public static Entitas.IMatcher<GameEntity> ParentLinkCombatEntity {
        get {
            if (_matcherParentLinkCombatEntity == null) {
                var matcher = (Entitas.Matcher<GameEntity>)Entitas.Matcher<GameEntity>.AllOf(GameComponentsLookup.ParentLinkCombatEntity);
                matcher.componentNames = GameComponentsLookup.componentNames;
                _matcherParentLinkCombatEntity = matcher;
            }

            return _matcherParentLinkCombatEntity;
        }
    }

    /// <summary>
    /// Cache for ParentLinkOverworldEntity.
    /// </summary>
    static Entitas.IMatcher<GameEntity> _matcherParentLinkOverworldEntity;

    public static Entitas.IMatcher<GameEntity> ParentLinkOverworldEntity {
        get {
            if (_matcherParentLinkOverworldEntity == null) {
                var matcher = (Entitas.Matcher<GameEntity>)Entitas.Matcher<GameEntity>.AllOf(GameComponentsLookup.ParentLinkOverworldEntity);
                matcher.componentNames = GameComponentsLookup.componentNames;
                _matcherParentLinkOverworldEntity = matcher;
            }

            return _matcherParentLinkOverworldEntity;
        }
    }

    /// <summary>
    /// Cache for Position.
    /// </summary>
    static Entitas.IMatcher<GameEntity> _matcherPosition;

    public static Entitas.IMatcher<GameEntity> Position {
        get {
            if (_matcherPosition == null) {
                // An entity with Position but no Rotation matches this matcher and fails Rotation.
                // AllOf(Position, Rotation) accepts only entities holding both.
                var matcher = (Entitas.Matcher<GameEntity>)Entitas.Matcher<GameEntity>.AllOf(GameComponentsLookup.Position);
                matcher.componentNames = GameComponentsLookup.componentNames;
                _matcherPosition = matcher;
            }

            return _matcherPosition;
        }
    }

    /// <summary>
    /// Cache for ReferenceTransform.
    /// </summary>
    static Entitas.IMatcher<GameEntity> _matcherReferenceTransform;

    public static Entitas.IMatcher<GameEntity> ReferenceTransform {
        get {
            if (_matcherReferenceTransform == null) {
                var matcher = (Entitas.Matcher<GameEntity>)Entitas.Matcher<GameEntity>.AllOf(GameComponentsLookup.ReferenceTransform);
                matcher.componentNames = GameComponentsLookup.componentNames;
                _matcherReferenceTransform = matcher;
            }

            return _matcherReferenceTransform;
        }
    }

    /// <summary>
    /// Cache for RotationAxisLink. It is distinct from Rotation, and an entity may match either one
    /// alone.
    /// </summary>
    static Entitas.IMatcher<GameEntity> _matcherRotationAxisLink;

    public static Entitas.IMatcher<GameEntity> RotationAxisLink {
        get {
            if (_matcherRotationAxisLink == null) {
                var matcher = (Entitas.Matcher<GameEntity>)Entitas.Matcher<GameEntity>.AllOf(GameComponentsLookup.RotationAxisLink);
                matcher.componentNames = GameComponentsLookup.componentNames;
                _matcherRotationAxisLink = matcher;
            }

            return _matcherRotationAxisLink;
        }
    }

    /// <summary>
    /// Cache for Rotation.
    /// </summary>
    static Entitas.IMatcher<GameEntity> _matcherRotation;

    public static Entitas.IMatcher<GameEntity> Rotation {
        get {
            if (_matcherRotation == null) {
                var matcher = (Entitas.Matcher<GameEntity>)Entitas.Matcher<GameEntity>.AllOf(GameComponentsLookup.Rotation);
                matcher.componentNames = GameComponentsLookup.componentNames;
                _matcherRotation = matcher;
            }

            return _matcherRotation;
        }
    }

    /// <summary>
    /// Cache for Scale.
    /// </summary>
    static Entitas.IMatcher<GameEntity> _matcherScale;

    public static Entitas.IMatcher<GameEntity> Scale {
        get {
            if (_matcherScale == null) {
                var matcher = (Entitas.Matcher<GameEntity>)Entitas.Matcher<GameEntity>.AllOf(GameComponentsLookup.Scale);
                matcher.componentNames = GameComponentsLookup.componentNames;
                _matcherScale = matcher;
            }

            return _matcherScale;
        }
    }

    /// <summary>
    /// Cache for SquadSlot.
    /// </summary>
    static Entitas.IMatcher<GameEntity> _matcherSquadSlot;

    public static Entitas.IMatcher<GameEntity> SquadSlot {
        get {
            if (_matcherSquadSlot == null) {
                var matcher = (Entitas.Matcher<GameEntity>)Entitas.Matcher<GameEntity>.AllOf(GameComponentsLookup.SquadSlot);
                matcher.componentNames = GameComponentsLookup.componentNames;
                _matcherSquadSlot = matcher;
            }

            return _matcherSquadSlot;
        }
    }

    /// <summary>
    /// Cache for TargetTransform.
    /// </summary>
    static Entitas.IMatcher<GameEntity> _matcherTargetTransform;

    public static Entitas.IMatcher<GameEntity> TargetTransform {
        get {
            if (_matcherTargetTransform == null) {
                var matcher = (Entitas.Matcher<GameEntity>)Entitas.Matcher<GameEntity>.AllOf(GameComponentsLookup.TargetTransform);
                matcher.componentNames = GameComponentsLookup.componentNames;
                _matcherTargetTransform = matcher;
            }

            return _matcherTargetTransform;
        }
    }

    /// <summary>
    /// Cache for TrackingLinkCombat; TrackingLinkTransform below uses a separate index and cache.
    /// </summary>
    static Entitas.IMatcher<GameEntity> _matcherTrackingLinkCombat;

    public static Entitas.IMatcher<GameEntity> TrackingLinkCombat {
        get {
            if (_matcherTrackingLinkCombat == null) {
                var matcher = (Entitas.Matcher<GameEntity>)Entitas.Matcher<GameEntity>.AllOf(GameComponentsLookup.TrackingLinkCombat);
                matcher.componentNames = GameComponentsLookup.componentNames;
                _matcherTrackingLinkCombat = matcher;
            }

            return _matcherTrackingLinkCombat;
        }
    }

    /// <summary>
    /// Cache for TrackingLinkTransform.
    /// </summary>
    static Entitas.IMatcher<GameEntity> _matcherTrackingLinkTransform;

    public static Entitas.IMatcher<GameEntity> TrackingLinkTransform {
        get {
            if (_matcherTrackingLinkTransform == null) {
                var matcher = (Entitas.Matcher<GameEntity>)Entitas.Matcher<GameEntity>.AllOf(GameComponentsLookup.TrackingLinkTransform);
                matcher.componentNames = GameComponentsLookup.componentNames;
                _matcherTrackingLinkTransform = matcher;
            }

            return _matcherTrackingLinkTransform;
        }
    }

    /// <summary>
    /// Cache for TransformLink.
    /// </summary>
    static Entitas.IMatcher<GameEntity> _matcherTransformLink;

    public static Entitas.IMatcher<GameEntity> TransformLink {
        get {
            if (_matcherTransformLink == null) {
                var matcher = (Entitas.Matcher<GameEntity>)Entitas.Matcher<GameEntity>.AllOf(GameComponentsLookup.TransformLink);
                matcher.componentNames = GameComponentsLookup.componentNames;
                _matcherTransformLink = matcher;
            }

            return _matcherTransformLink;
        }
    }

    /// <summary>
    /// Cache for AudioEvent. From here on the field sits directly above its property, but the lazy
    /// build is unchanged.
    /// </summary>
    static Entitas.IMatcher<GameEntity> _matcherAudioEvent;
    public static Entitas.IMatcher<GameEntity> AudioEvent {
        get {
            if (_matcherAudioEvent == null) {
                var matcher = (Entitas.Matcher<GameEntity>)Entitas.Matcher<GameEntity>.AllOf(GameComponentsLookup.AudioEvent);
                matcher.componentNames = GameComponentsLookup.componentNames;
                _matcherAudioEvent = matcher;
            }

            return _matcherAudioEvent;
        }
    }

    /// <summary>
    /// Cache for AudioStateEvent.
    /// </summary>
    static Entitas.IMatcher<GameEntity> _matcherAudioStateEvent;
    public static Entitas.IMatcher<GameEntity> AudioStateEvent {
        get {
            if (_matcherAudioStateEvent == null) {
                var matcher = (Entitas.Matcher<GameEntity>)Entitas.Matcher<GameEntity>.AllOf(GameComponentsLookup.AudioStateEvent);
                matcher.componentNames = GameComponentsLookup.componentNames;
                _matcherAudioStateEvent = matcher;
            }

            return _matcherAudioStateEvent;
        }
    }

    /// <summary>
    /// Cache for AudioSyncUpdate.
    /// </summary>
    static Entitas.IMatcher<GameEntity> _matcherAudioSyncUpdate;
    public static Entitas.IMatcher<GameEntity> AudioSyncUpdate {
        get {
            if (_matcherAudioSyncUpdate == null) {
                var matcher = (Entitas.Matcher<GameEntity>)Entitas.Matcher<GameEntity>.AllOf(GameComponentsLookup.AudioSyncUpdate);
                matcher.componentNames = GameComponentsLookup.componentNames;
                _matcherAudioSyncUpdate = matcher;
            }

            return _matcherAudioSyncUpdate;
        }
    }

    /// <summary>
    /// Cache for CutsceneInProgress.
    /// </summary>
    static Entitas.IMatcher<GameEntity> _matcherCutsceneInProgress;
    public static Entitas.IMatcher<GameEntity> CutsceneInProgress {
        get {
            if (_matcherCutsceneInProgress == null) {
                var matcher = (Entitas.Matcher<GameEntity>)Entitas.Matcher<GameEntity>.AllOf(GameComponentsLookup.CutsceneInProgress);
                matcher.componentNames = GameComponentsLookup.componentNames;
                _matcherCutsceneInProgress = matcher;
            }

            return _matcherCutsceneInProgress;
        }
    }

    /// <summary>
    /// Cache for DebugMessage.
    /// </summary>
    static Entitas.IMatcher<GameEntity> _matcherDebugMessage;
    public static Entitas.IMatcher<GameEntity> DebugMessage {
        get {
            if (_matcherDebugMessage == null) {
                var matcher = (Entitas.Matcher<GameEntity>)Entitas.Matcher<GameEntity>.AllOf(GameComponentsLookup.DebugMessage);
                matcher.componentNames = GameComponentsLookup.componentNames;
                _matcherDebugMessage = matcher;
            }

            return _matcherDebugMessage;
        }
    }

    /// <summary>
    /// Cache for DelayedAction.
    /// </summary>
    static Entitas.IMatcher<GameEntity> _matcherDelayedAction;
    public static Entitas.IMatcher<GameEntity> DelayedAction {
        get {
            if (_matcherDelayedAction == null) {
                var matcher = (Entitas.Matcher<GameEntity>)Entitas.Matcher<GameEntity>.AllOf(GameComponentsLookup.DelayedAction);
                matcher.componentNames = GameComponentsLookup.componentNames;
                _matcherDelayedAction = matcher;
            }

            return _matcherDelayedAction;
        }
    }

    /// <summary>
    /// Cache for Difficulty.
    /// </summary>
    static Entitas.IMatcher<GameEntity> _matcherDifficulty;
    public static Entitas.IMatcher<GameEntity> Difficulty {
        get {
            if (_matcherDifficulty == null) {
                var matcher = (Entitas.Matcher<GameEntity>)Entitas.Matcher<GameEntity>.AllOf(GameComponentsLookup.Difficulty);
                matcher.componentNames = GameComponentsLookup.componentNames;
                _matcherDifficulty = matcher;
            }

            return _matcherDifficulty;
        }
    }

    /// <summary>
    /// Cache for TeardownOfCampaignRequested.
    /// </summary>
    static Entitas.IMatcher<GameEntity> _matcherTeardownOfCampaignRequested;
    public static Entitas.IMatcher<GameEntity> TeardownOfCampaignRequested {
        get {
            if (_matcherTeardownOfCampaignRequested == null) {
                var matcher = (Entitas.Matcher<GameEntity>)Entitas.Matcher<GameEntity>.AllOf(GameComponentsLookup.TeardownOfCampaignRequested);
                matcher.componentNames = GameComponentsLookup.componentNames;
                _matcherTeardownOfCampaignRequested = matcher;
            }

            return _matcherTeardownOfCampaignRequested;
        }
    }

    /// <summary>
    /// Cache for UIObstructingClicks, distinct from the UIObstructingSensor cache below.
    /// </summary>
    static Entitas.IMatcher<GameEntity> _matcherUIObstructingClicks;
    public static Entitas.IMatcher<GameEntity> UIObstructingClicks {
        get {
            if (_matcherUIObstructingClicks == null) {
                var matcher = (Entitas.Matcher<GameEntity>)Entitas.Matcher<GameEntity>.AllOf(GameComponentsLookup.UIObstructingClicks);
                matcher.componentNames = GameComponentsLookup.componentNames;
                _matcherUIObstructingClicks = matcher;
            }

            return _matcherUIObstructingClicks;
        }
    }

    /// <summary>
    /// Cache for UIObstructingSensor.
    /// </summary>
    static Entitas.IMatcher<GameEntity> _matcherUIObstructingSensor;
    public static Entitas.IMatcher<GameEntity> UIObstructingSensor {
        get {
            if (_matcherUIObstructingSensor == null) {
                var matcher = (Entitas.Matcher<GameEntity>)Entitas.Matcher<GameEntity>.AllOf(GameComponentsLookup.UIObstructingSensor);
                matcher.componentNames = GameComponentsLookup.componentNames;
                _matcherUIObstructingSensor = matcher;
            }

            return _matcherUIObstructingSensor;
        }
    }

    /// <summary>
    /// Cache for UITimeScaleTarget, the last per-component matcher in the class.
    /// </summary>
    static Entitas.IMatcher<GameEntity> _matcherUITimeScaleTarget;
    public static Entitas.IMatcher<GameEntity> UITimeScaleTarget {
        get {
            if (_matcherUITimeScaleTarget == null) {
                var matcher = (Entitas.Matcher<GameEntity>)Entitas.Matcher<GameEntity>.AllOf(GameComponentsLookup.UITimeScaleTarget);
                matcher.componentNames = GameComponentsLookup.componentNames;
                _matcherUITimeScaleTarget = matcher;
            }

            return _matcherUITimeScaleTarget;
        }
    }

    /// <summary>
    /// Builds a fresh multi-component filter from raw indices on every call. For example,
    /// AllOf(GameComponentsLookup.Position, GameComponentsLookup.Scale) accepts only entities
    /// holding both. Nothing here caches the result or sets componentNames.
    /// </summary>
    public static Entitas.IAllOfMatcher<GameEntity> AllOf(params int[] indices) {
        return Entitas.Matcher<GameEntity>.AllOf(indices);
    }

    /// <summary>
    /// Combines existing matchers, such as AllOf(GameMatcher.Position, GameMatcher.Rotation), into
    /// one filter over the indices they carry. The returned IAllOfMatcher allows AnyOf or NoneOf
    /// clauses to be chained on.
    /// </summary>
    public static Entitas.IAllOfMatcher<GameEntity> AllOf(params Entitas.IMatcher<GameEntity>[] matchers) {
        return Entitas.Matcher<GameEntity>.AllOf(matchers);
    }

    /// <summary>
    /// Index-based AnyOf. An entity passes when it holds at least one listed component, so
    /// AnyOf(GameComponentsLookup.Position, GameComponentsLookup.Scale) accepts an entity with only
    /// Scale.
    /// </summary>
    public static Entitas.IAnyOfMatcher<GameEntity> AnyOf(params int[] indices) {
        return Entitas.Matcher<GameEntity>.AnyOf(indices);
    }

    /// <summary>
    /// Matcher-based AnyOf, for example AnyOf(GameMatcher.Hidden, GameMatcher.Destroyed). The
    /// result is a new object on each call, unlike the cached properties above.
    /// </summary>
    public static Entitas.IAnyOfMatcher<GameEntity> AnyOf(params Entitas.IMatcher<GameEntity>[] matchers) {
        return Entitas.Matcher<GameEntity>.AnyOf(matchers);
    }
}
