/// <summary>
/// Extends an Entitas entity with typed accessors for each component kind in this context, each
/// keyed by a fixed index from GameComponentsLookup. Components with data go through three paths:
/// Add attaches an instance drawn from the per-index pool by CreateComponent, Replace swaps in a
/// freshly filled instance, and Remove detaches by index, while the getters cast whatever is stored
/// at that index. Marker components appear as bool properties whose setters add or remove the
/// marker only when the value actually changes, reusing a pooled instance or one shared static
/// instance. Listener components hold lists of observers that are edited in place and then passed
/// back through Replace, so the entity raises a change for every edit.
/// </summary>
public sealed class GameEntity : Entitas.Entity, IAssetEntity, IDestroyedEntity, IFacingEntity, IHiddenEntity, IIdEntity, IPositionEntity, IRotationEntity, IScaleEntity, ITransformLinkEntity {

    /// <summary>
    /// Fallback instance for the cutscene marker, attached whenever the pool for its index is
    /// empty; it is static, so many entities can hold this same object at once.
    /// </summary>
    static readonly PhantomBrigade.Game.Components.CutsceneInProgress cutsceneInProgressComponent = new PhantomBrigade.Game.Components.CutsceneInProgress();

    /// <summary>
    /// Reading the flag is only a presence test on the CutsceneInProgress index; writing it adds or
    /// removes the marker.
    /// </summary>
    public bool isCutsceneInProgress {
        get { return HasComponent(GameComponentsLookup.CutsceneInProgress); }
        set {
            // The guard makes the setter idempotent: setting true on an entity that already has
            // the marker, or false on one without it, does nothing, so AddComponent never sees a
            // duplicate index and RemoveComponent never sees a missing one, both of which Entitas
            // rejects with an exception.
            if (value != isCutsceneInProgress) {
                var index = GameComponentsLookup.CutsceneInProgress;
                if (value) {
                    // The pool is a stack of instances earlier removed from this index. Example:
                    // with two removed markers waiting, Count is 2, the top one is popped and
                    // reused and 1 remains; with Count 0 the shared static instance is attached
                    // instead.
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                            ? componentPool.Pop()
                            : cutsceneInProgressComponent;

                    // Adding raises the entity's component-added event, so groups that match on
                    // this marker pick up the entity at this point.
                    AddComponent(index, component);
                } else {
                    // Only reached when the marker is present, because of the guard above; removal
                    // raises the component-removed event for groups that match on it.
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Shared fallback instance for the destroyed marker, used when nothing is waiting in its pool.
    /// </summary>
    static readonly PhantomBrigade.Components.DestroyedComponent destroyedComponent = new PhantomBrigade.Components.DestroyedComponent();

    /// <summary>
    /// Same add-on-true, remove-on-false pattern as the cutscene flag, keyed to the Destroyed
    /// index.
    /// </summary>
    public bool isDestroyed {
        get { return HasComponent(GameComponentsLookup.Destroyed); }
        set {
            // Assigning the current value again is a no-op, so isDestroyed = true from several
            // callers in one frame adds the marker once and raises one added event.
            if (value != isDestroyed) {
                var index = GameComponentsLookup.Destroyed;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                            ? componentPool.Pop()
                            : destroyedComponent;

                    // The marker is attached by index; which object is used, pooled or shared,
                    // makes no difference to presence checks, since they look only at the index.
                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Shared fallback instance for the hidden marker when its pool is empty.
    /// </summary>
    static readonly PhantomBrigade.Components.HiddenComponent hiddenComponent = new PhantomBrigade.Components.HiddenComponent();

    /// <summary>
    /// Presence of the Hidden index is the whole state; setting false on an entity that was never
    /// hidden changes nothing.
    /// </summary>
    public bool isHidden {
        get { return HasComponent(GameComponentsLookup.Hidden); }
        set {
            if (value != isHidden) {
                var index = GameComponentsLookup.Hidden;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                            ? componentPool.Pop()
                            : hiddenComponent;

                    // Toggling false and then true again goes through a remove and an add, so
                    // listeners see two events rather than none.
                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// The getter casts whatever sits at the index and expects the component to be present, so
    /// check hasAnimationStateUpdate first where that is not certain.
    /// </summary>
    public PhantomBrigade.Game.Components.AnimationStateUpdate animationStateUpdate { get { return (PhantomBrigade.Game.Components.AnimationStateUpdate)GetComponent(GameComponentsLookup.AnimationStateUpdate); } }
    public bool hasAnimationStateUpdate { get { return HasComponent(GameComponentsLookup.AnimationStateUpdate); } }

    /// <summary>
    /// Attaches a new animation state update carrying the state and the entry flag; call Replace
    /// instead when the entity may already have one, since Entitas does not accept a second add on
    /// the same index.
    /// </summary>
    public void AddAnimationStateUpdate(audioAnimState newAnimationState, bool newOnEntry) {
        var index = GameComponentsLookup.AnimationStateUpdate;
        // CreateComponent returns an instance popped from this index's pool when one is available
        // and a new instance of the given type otherwise; the cast matches because index and type
        // always name the same component here.
        var component = (PhantomBrigade.Game.Components.AnimationStateUpdate)CreateComponent(index, typeof(PhantomBrigade.Game.Components.AnimationStateUpdate));
        // Both fields are assigned because a pooled instance can still hold the values it had when
        // it was last removed.
        component.animationState = newAnimationState;
        component.onEntry = newOnEntry;
        AddComponent(index, component);
    }

    /// <summary>
    /// A fresh instance is filled rather than the current one being edited in place, so the replace
    /// event carries distinct old and new components; Entitas adds the component if it was missing
    /// and returns the replaced one to the pool CreateComponent draws from.
    /// </summary>
    public void ReplaceAnimationStateUpdate(audioAnimState newAnimationState, bool newOnEntry) {
        var index = GameComponentsLookup.AnimationStateUpdate;
        var component = (PhantomBrigade.Game.Components.AnimationStateUpdate)CreateComponent(index, typeof(PhantomBrigade.Game.Components.AnimationStateUpdate));
        component.animationState = newAnimationState;
        component.onEntry = newOnEntry;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Requires the component to be present; the removed instance goes back to the pool for this
    /// index.
    /// </summary>
    public void RemoveAnimationStateUpdate() {
        RemoveComponent(GameComponentsLookup.AnimationStateUpdate);
    }

    /// <summary>
    /// The getter expects the component to be present; hasAnimatorLink is the matching check.
    /// </summary>
    public PhantomBrigade.Game.Components.AnimatorLink animatorLink { get { return (PhantomBrigade.Game.Components.AnimatorLink)GetComponent(GameComponentsLookup.AnimatorLink); } }
    public bool hasAnimatorLink { get { return HasComponent(GameComponentsLookup.AnimatorLink); } }

    /// <summary>
    /// The Animator argument is a reference type, so the component points at the caller's Animator
    /// object rather than a copy of it.
    /// </summary>
    public void AddAnimatorLink(UnityEngine.Animator newA) {
        var index = GameComponentsLookup.AnimatorLink;
        var component = (PhantomBrigade.Game.Components.AnimatorLink)CreateComponent(index, typeof(PhantomBrigade.Game.Components.AnimatorLink));
        component.a = newA;
        AddComponent(index, component);
    }

    /// <summary>
    /// Pointing the link at another Animator is done with one replace event rather than a remove
    /// followed by an add, so groups that require this component never see the entity drop out in
    /// between.
    /// </summary>
    public void ReplaceAnimatorLink(UnityEngine.Animator newA) {
        var index = GameComponentsLookup.AnimatorLink;
        var component = (PhantomBrigade.Game.Components.AnimatorLink)CreateComponent(index, typeof(PhantomBrigade.Game.Components.AnimatorLink));
        component.a = newA;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Requires the link to be present; the Animator object itself is not touched, only the
    /// component is detached.
    /// </summary>
    public void RemoveAnimatorLink() {
        RemoveComponent(GameComponentsLookup.AnimatorLink);
    }

    /// <summary>
    /// Getter for the area component; check hasAreaActive first if its presence is not known.
    /// </summary>
    public PhantomBrigade.Game.Components.AreaActive areaActive { get { return (PhantomBrigade.Game.Components.AreaActive)GetComponent(GameComponentsLookup.AreaActive); } }
    public bool hasAreaActive { get { return HasComponent(GameComponentsLookup.AreaActive); } }

    /// <summary>
    /// Stores the string argument; passing null is not checked here and is stored as given.
    /// </summary>
    public void AddAreaActive(string newKey) {
        var index = GameComponentsLookup.AreaActive;
        var component = (PhantomBrigade.Game.Components.AreaActive)CreateComponent(index, typeof(PhantomBrigade.Game.Components.AreaActive));
        component.key = newKey;
        AddComponent(index, component);
    }

    /// <summary>
    /// Nothing here compares the old key with the new one, so replacing with an unchanged key still
    /// goes through ReplaceComponent and raises a replace event.
    /// </summary>
    public void ReplaceAreaActive(string newKey) {
        var index = GameComponentsLookup.AreaActive;
        var component = (PhantomBrigade.Game.Components.AreaActive)CreateComponent(index, typeof(PhantomBrigade.Game.Components.AreaActive));
        component.key = newKey;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Requires the component to be present on the entity.
    /// </summary>
    public void RemoveAreaActive() {
        RemoveComponent(GameComponentsLookup.AreaActive);
    }

    /// <summary>
    /// Getter for the asset component, filled only from the string passed to AddAsset or
    /// ReplaceAsset.
    /// </summary>
    public PhantomBrigade.Components.AssetComponent asset { get { return (PhantomBrigade.Components.AssetComponent)GetComponent(GameComponentsLookup.Asset); } }
    public bool hasAsset { get { return HasComponent(GameComponentsLookup.Asset); } }

    /// <summary>
    /// Attaches the asset string; fails in Entitas if the entity already has an asset component, in
    /// which case ReplaceAsset is the call to use.
    /// </summary>
    public void AddAsset(string newS) {
        var index = GameComponentsLookup.Asset;
        var component = (PhantomBrigade.Components.AssetComponent)CreateComponent(index, typeof(PhantomBrigade.Components.AssetComponent));
        component.s = newS;
        AddComponent(index, component);
    }

    /// <summary>
    /// Fresh instance, then replace, so the previous asset component is returned to the pool and
    /// the replace event sees both the old and the new value.
    /// </summary>
    public void ReplaceAsset(string newS) {
        var index = GameComponentsLookup.Asset;
        var component = (PhantomBrigade.Components.AssetComponent)CreateComponent(index, typeof(PhantomBrigade.Components.AssetComponent));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Requires the asset component to be present.
    /// </summary>
    public void RemoveAsset() {
        RemoveComponent(GameComponentsLookup.Asset);
    }

    /// <summary>
    /// Getter for the audio event component; assumes it is present.
    /// </summary>
    public PhantomBrigade.Game.Components.AudioEvent audioEvent { get { return (PhantomBrigade.Game.Components.AudioEvent)GetComponent(GameComponentsLookup.AudioEvent); } }
    public bool hasAudioEvent { get { return HasComponent(GameComponentsLookup.AudioEvent); } }

    /// <summary>
    /// Stores the event name string as given, with no validation of empty or null names.
    /// </summary>
    public void AddAudioEvent(string newName) {
        var index = GameComponentsLookup.AudioEvent;
        var component = (PhantomBrigade.Game.Components.AudioEvent)CreateComponent(index, typeof(PhantomBrigade.Game.Components.AudioEvent));
        component.name = newName;
        AddComponent(index, component);
    }

    /// <summary>
    /// A replace with the same name still raises a replace event, so reactive code that triggers on
    /// replacement runs again.
    /// </summary>
    public void ReplaceAudioEvent(string newName) {
        var index = GameComponentsLookup.AudioEvent;
        var component = (PhantomBrigade.Game.Components.AudioEvent)CreateComponent(index, typeof(PhantomBrigade.Game.Components.AudioEvent));
        component.name = newName;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Requires the component to be present.
    /// </summary>
    public void RemoveAudioEvent() {
        RemoveComponent(GameComponentsLookup.AudioEvent);
    }

    /// <summary>
    /// Getter for the audio state pair; both strings are read from the same instance.
    /// </summary>
    public PhantomBrigade.Game.Components.AudioStateEvent audioStateEvent { get { return (PhantomBrigade.Game.Components.AudioStateEvent)GetComponent(GameComponentsLookup.AudioStateEvent); } }
    public bool hasAudioStateEvent { get { return HasComponent(GameComponentsLookup.AudioStateEvent); } }

    /// <summary>
    /// Group and state are set together before the add, so no observer ever sees one of them filled
    /// and the other left from a pooled instance's earlier use.
    /// </summary>
    public void AddAudioStateEvent(string newGroupName, string newStateName) {
        var index = GameComponentsLookup.AudioStateEvent;
        var component = (PhantomBrigade.Game.Components.AudioStateEvent)CreateComponent(index, typeof(PhantomBrigade.Game.Components.AudioStateEvent));
        component.groupName = newGroupName;
        component.stateName = newStateName;
        AddComponent(index, component);
    }

    /// <summary>
    /// Both names are written to the new instance before ReplaceComponent, so a replace always
    /// swaps the pair as one unit.
    /// </summary>
    public void ReplaceAudioStateEvent(string newGroupName, string newStateName) {
        var index = GameComponentsLookup.AudioStateEvent;
        var component = (PhantomBrigade.Game.Components.AudioStateEvent)CreateComponent(index, typeof(PhantomBrigade.Game.Components.AudioStateEvent));
        component.groupName = newGroupName;
        component.stateName = newStateName;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Requires the component to be present.
    /// </summary>
    public void RemoveAudioStateEvent() {
        RemoveComponent(GameComponentsLookup.AudioStateEvent);
    }

    /// <summary>
    /// Getter for the audio sync update, holding a name and a float value.
    /// </summary>
    public PhantomBrigade.Game.Components.AudioSyncUpdate audioSyncUpdate { get { return (PhantomBrigade.Game.Components.AudioSyncUpdate)GetComponent(GameComponentsLookup.AudioSyncUpdate); } }
    public bool hasAudioSyncUpdate { get { return HasComponent(GameComponentsLookup.AudioSyncUpdate); } }

    /// <summary>
    /// The name and the value are set together on a pooled or new instance before it is attached.
    /// </summary>
    public void AddAudioSyncUpdate(string newName, float newValue) {
        var index = GameComponentsLookup.AudioSyncUpdate;
        var component = (PhantomBrigade.Game.Components.AudioSyncUpdate)CreateComponent(index, typeof(PhantomBrigade.Game.Components.AudioSyncUpdate));
        component.name = newName;
        component.value = newValue;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replacing always builds a new instance, so reactive code sees a replacement even when only
    /// the float changes, for example from 0.5 to 0.75 with the same name.
    /// </summary>
    public void ReplaceAudioSyncUpdate(string newName, float newValue) {
        var index = GameComponentsLookup.AudioSyncUpdate;
        var component = (PhantomBrigade.Game.Components.AudioSyncUpdate)CreateComponent(index, typeof(PhantomBrigade.Game.Components.AudioSyncUpdate));
        component.name = newName;
        component.value = newValue;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Requires the component to be present.
    /// </summary>
    public void RemoveAudioSyncUpdate() {
        RemoveComponent(GameComponentsLookup.AudioSyncUpdate);
    }

    /// <summary>
    /// Getter for the debug message component; assumes it is present.
    /// </summary>
    public PhantomBrigade.Game.Components.DebugMessageComponent debugMessage { get { return (PhantomBrigade.Game.Components.DebugMessageComponent)GetComponent(GameComponentsLookup.DebugMessage); } }
    public bool hasDebugMessage { get { return HasComponent(GameComponentsLookup.DebugMessage); } }

    /// <summary>
    /// Stores the message string as given.
    /// </summary>
    public void AddDebugMessage(string newMessage) {
        var index = GameComponentsLookup.DebugMessage;
        var component = (PhantomBrigade.Game.Components.DebugMessageComponent)CreateComponent(index, typeof(PhantomBrigade.Game.Components.DebugMessageComponent));
        component.message = newMessage;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replaces the whole component; nothing here appends to the earlier message, so the old text
    /// is lost once replaced.
    /// </summary>
    public void ReplaceDebugMessage(string newMessage) {
        var index = GameComponentsLookup.DebugMessage;
        var component = (PhantomBrigade.Game.Components.DebugMessageComponent)CreateComponent(index, typeof(PhantomBrigade.Game.Components.DebugMessageComponent));
        component.message = newMessage;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Requires the component to be present.
    /// </summary>
    public void RemoveDebugMessage() {
        RemoveComponent(GameComponentsLookup.DebugMessage);
    }

    /// <summary>
    /// Getter for the delayed action component holding delay, elapsed time and the action object.
    /// </summary>
    public PhantomBrigade.Game.Components.DelayedActionComponent delayedAction { get { return (PhantomBrigade.Game.Components.DelayedActionComponent)GetComponent(GameComponentsLookup.DelayedAction); } }
    public bool hasDelayedAction { get { return HasComponent(GameComponentsLookup.DelayedAction); } }

    /// <summary>
    /// All three fields come from the caller; the elapsed time is not reset here, so the stored
    /// value is exactly the argument, for example 0 for a fresh delay of 2.
    /// </summary>
    public void AddDelayedAction(float newDelayTime, float newElapsedTime, PhantomBrigade.Game.Components.DelayedAction newAction) {
        var index = GameComponentsLookup.DelayedAction;
        var component = (PhantomBrigade.Game.Components.DelayedActionComponent)CreateComponent(index, typeof(PhantomBrigade.Game.Components.DelayedActionComponent));
        component.delayTime = newDelayTime;
        component.elapsedTime = newElapsedTime;
        // The action is stored by reference, so the component and the caller share the same
        // DelayedAction object.
        component.action = newAction;
        AddComponent(index, component);
    }

    /// <summary>
    /// Each replace writes all three values at once; a caller that only wants to advance the
    /// elapsed time still has to pass the current delay and action back in.
    /// </summary>
    public void ReplaceDelayedAction(float newDelayTime, float newElapsedTime, PhantomBrigade.Game.Components.DelayedAction newAction) {
        var index = GameComponentsLookup.DelayedAction;
        var component = (PhantomBrigade.Game.Components.DelayedActionComponent)CreateComponent(index, typeof(PhantomBrigade.Game.Components.DelayedActionComponent));
        component.delayTime = newDelayTime;
        component.elapsedTime = newElapsedTime;
        component.action = newAction;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Requires the component to be present.
    /// </summary>
    public void RemoveDelayedAction() {
        RemoveComponent(GameComponentsLookup.DelayedAction);
    }

    /// <summary>
    /// Getter for the difficulty component, whose data is a sorted string-to-string dictionary.
    /// </summary>
    public PhantomBrigade.Game.Components.Difficulty difficulty { get { return (PhantomBrigade.Game.Components.Difficulty)GetComponent(GameComponentsLookup.Difficulty); } }
    public bool hasDifficulty { get { return HasComponent(GameComponentsLookup.Difficulty); } }

    /// <summary>
    /// The caller's dictionary instance is stored, so later edits to that dictionary change the
    /// component's data without any replace event.
    /// </summary>
    public void AddDifficulty(System.Collections.Generic.SortedDictionary<string, string> newData) {
        var index = GameComponentsLookup.Difficulty;
        var component = (PhantomBrigade.Game.Components.Difficulty)CreateComponent(index, typeof(PhantomBrigade.Game.Components.Difficulty));
        component.data = newData;
        AddComponent(index, component);
    }

    /// <summary>
    /// Passing the same dictionary that is already stored still produces a new component instance
    /// and a replace event, which is the only way edits to the dictionary are announced through the
    /// entity.
    /// </summary>
    public void ReplaceDifficulty(System.Collections.Generic.SortedDictionary<string, string> newData) {
        var index = GameComponentsLookup.Difficulty;
        var component = (PhantomBrigade.Game.Components.Difficulty)CreateComponent(index, typeof(PhantomBrigade.Game.Components.Difficulty));
        component.data = newData;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Requires the component to be present.
    /// </summary>
    public void RemoveDifficulty() {
        RemoveComponent(GameComponentsLookup.Difficulty);
    }

    /// <summary>
    /// Getter for the current controller state component; assumes it is present.
    /// </summary>
    public PhantomBrigade.Game.Components.GameControllerStateCurrent gameControllerStateCurrent { get { return (PhantomBrigade.Game.Components.GameControllerStateCurrent)GetComponent(GameComponentsLookup.GameControllerStateCurrent); } }
    public bool hasGameControllerStateCurrent { get { return HasComponent(GameComponentsLookup.GameControllerStateCurrent); } }

    /// <summary>
    /// Stores the string argument on a pooled or new instance, then attaches it.
    /// </summary>
    public void AddGameControllerStateCurrent(string newS) {
        var index = GameComponentsLookup.GameControllerStateCurrent;
        var component = (PhantomBrigade.Game.Components.GameControllerStateCurrent)CreateComponent(index, typeof(PhantomBrigade.Game.Components.GameControllerStateCurrent));
        component.s = newS;
        AddComponent(index, component);
    }

    /// <summary>
    /// ReplaceComponent adds the component when it is missing, so this call works both for setting
    /// the first value and for changing it.
    /// </summary>
    public void ReplaceGameControllerStateCurrent(string newS) {
        var index = GameComponentsLookup.GameControllerStateCurrent;
        var component = (PhantomBrigade.Game.Components.GameControllerStateCurrent)CreateComponent(index, typeof(PhantomBrigade.Game.Components.GameControllerStateCurrent));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Requires the component to be present.
    /// </summary>
    public void RemoveGameControllerStateCurrent() {
        RemoveComponent(GameComponentsLookup.GameControllerStateCurrent);
    }

    /// <summary>
    /// Getter for the pop request component; assumes it is present.
    /// </summary>
    public PhantomBrigade.Game.Components.GameControllerStatePopRequest gameControllerStatePopRequest { get { return (PhantomBrigade.Game.Components.GameControllerStatePopRequest)GetComponent(GameComponentsLookup.GameControllerStatePopRequest); } }
    public bool hasGameControllerStatePopRequest { get { return HasComponent(GameComponentsLookup.GameControllerStatePopRequest); } }

    /// <summary>
    /// Adding fails in Entitas while an earlier pop request is still attached;
    /// ReplaceGameControllerStatePopRequest overwrites it instead.
    /// </summary>
    public void AddGameControllerStatePopRequest(string newS) {
        var index = GameComponentsLookup.GameControllerStatePopRequest;
        var component = (PhantomBrigade.Game.Components.GameControllerStatePopRequest)CreateComponent(index, typeof(PhantomBrigade.Game.Components.GameControllerStatePopRequest));
        component.s = newS;
        AddComponent(index, component);
    }

    /// <summary>
    /// Overwrites any pending pop request with the new string and raises a replace event.
    /// </summary>
    public void ReplaceGameControllerStatePopRequest(string newS) {
        var index = GameComponentsLookup.GameControllerStatePopRequest;
        var component = (PhantomBrigade.Game.Components.GameControllerStatePopRequest)CreateComponent(index, typeof(PhantomBrigade.Game.Components.GameControllerStatePopRequest));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Requires the component to be present.
    /// </summary>
    public void RemoveGameControllerStatePopRequest() {
        RemoveComponent(GameComponentsLookup.GameControllerStatePopRequest);
    }

    /// <summary>
    /// Getter for the push request component; assumes it is present.
    /// </summary>
    public PhantomBrigade.Game.Components.GameControllerStatePushRequest gameControllerStatePushRequest { get { return (PhantomBrigade.Game.Components.GameControllerStatePushRequest)GetComponent(GameComponentsLookup.GameControllerStatePushRequest); } }
    public bool hasGameControllerStatePushRequest { get { return HasComponent(GameComponentsLookup.GameControllerStatePushRequest); } }

    /// <summary>
    /// Adding fails in Entitas while an earlier push request is still attached; the replace method
    /// overwrites it.
    /// </summary>
    public void AddGameControllerStatePushRequest(string newS) {
        var index = GameComponentsLookup.GameControllerStatePushRequest;
        var component = (PhantomBrigade.Game.Components.GameControllerStatePushRequest)CreateComponent(index, typeof(PhantomBrigade.Game.Components.GameControllerStatePushRequest));
        component.s = newS;
        AddComponent(index, component);
    }

    /// <summary>
    /// Overwrites any pending push request with the new string and raises a replace event.
    /// </summary>
    public void ReplaceGameControllerStatePushRequest(string newS) {
        var index = GameComponentsLookup.GameControllerStatePushRequest;
        var component = (PhantomBrigade.Game.Components.GameControllerStatePushRequest)CreateComponent(index, typeof(PhantomBrigade.Game.Components.GameControllerStatePushRequest));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Requires the component to be present.
    /// </summary>
    public void RemoveGameControllerStatePushRequest() {
        RemoveComponent(GameComponentsLookup.GameControllerStatePushRequest);
    }

    /// <summary>
    /// Getter for the facing component, which holds a Vector3.
    /// </summary>
    public PhantomBrigade.Components.FacingComponent facing { get { return (PhantomBrigade.Components.FacingComponent)GetComponent(GameComponentsLookup.Facing); } }
    public bool hasFacing { get { return HasComponent(GameComponentsLookup.Facing); } }

    /// <summary>
    /// Vector3 is a struct, so the value is copied into the component and later changes to the
    /// caller's variable do not reach it.
    /// </summary>
    public void AddFacing(UnityEngine.Vector3 newV) {
        var index = GameComponentsLookup.Facing;
        var component = (PhantomBrigade.Components.FacingComponent)CreateComponent(index, typeof(PhantomBrigade.Components.FacingComponent));
        component.v = newV;
        AddComponent(index, component);
    }

    /// <summary>
    /// Changing the vector must go through this method to raise a replace event; setting the field
    /// on the component returned by the getter changes the value without notifying anyone.
    /// </summary>
    public void ReplaceFacing(UnityEngine.Vector3 newV) {
        var index = GameComponentsLookup.Facing;
        var component = (PhantomBrigade.Components.FacingComponent)CreateComponent(index, typeof(PhantomBrigade.Components.FacingComponent));
        component.v = newV;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Requires the component to be present.
    /// </summary>
    public void RemoveFacing() {
        RemoveComponent(GameComponentsLookup.Facing);
    }

    /// <summary>
    /// Getter for the component holding the list of IGameAnyAssetListener observers; it expects the
    /// component to be present.
    /// </summary>
    public GameAnyAssetListenerComponent gameAnyAssetListener { get { return (GameAnyAssetListenerComponent)GetComponent(GameComponentsLookup.GameAnyAssetListener); } }
    public bool hasGameAnyAssetListener { get { return HasComponent(GameComponentsLookup.GameAnyAssetListener); } }

    /// <summary>
    /// The list object itself is stored, so the component and the caller share one list.
    /// </summary>
    public void AddGameAnyAssetListener(System.Collections.Generic.List<IGameAnyAssetListener> newValue) {
        var index = GameComponentsLookup.GameAnyAssetListener;
        var component = (GameAnyAssetListenerComponent)CreateComponent(index, typeof(GameAnyAssetListenerComponent));
        component.value = newValue;
        AddComponent(index, component);
    }

    /// <summary>
    /// Used by both single-listener helpers below to republish the list after it has been edited.
    /// </summary>
    public void ReplaceGameAnyAssetListener(System.Collections.Generic.List<IGameAnyAssetListener> newValue) {
        var index = GameComponentsLookup.GameAnyAssetListener;
        var component = (GameAnyAssetListenerComponent)CreateComponent(index, typeof(GameAnyAssetListenerComponent));
        component.value = newValue;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Removes the whole listener component, and with it every registered observer at once.
    /// </summary>
    public void RemoveGameAnyAssetListener() {
        RemoveComponent(GameComponentsLookup.GameAnyAssetListener);
    }

    /// <summary>
    /// Reuses the existing list when the component is present and starts a new one otherwise; no
    /// duplicate check is made, so registering the same observer twice stores it twice.
    /// </summary>
    public void AddGameAnyAssetListener(IGameAnyAssetListener value) {
        var listeners = hasGameAnyAssetListener
            ? gameAnyAssetListener.value
            : new System.Collections.Generic.List<IGameAnyAssetListener>();
        // The list is changed before the replace, so the replace event already sees the list that
        // includes the new observer.
        listeners.Add(value);
        // Replace rather than Add covers both cases with one call, because Entitas adds the
        // component when it is missing and replaces it when present.
        ReplaceGameAnyAssetListener(listeners);
    }

    /// <summary>
    /// Requires the listener component to be present, since its list is read without a has check.
    /// </summary>
    public void RemoveGameAnyAssetListener(IGameAnyAssetListener value, bool removeComponentWhenEmpty = true) {
        var listeners = gameAnyAssetListener.value;
        // List.Remove drops only the first matching entry and does nothing if the observer is
        // absent; for example [A, A, B] minus A leaves [A, B].
        listeners.Remove(value);
        // Example: removing the last observer from [A] leaves Count 0, so with the default true
        // the whole component is removed; passing false keeps the empty list attached through
        // Replace.
        if (removeComponentWhenEmpty && listeners.Count == 0) {
            RemoveGameAnyAssetListener();
        } else {
            ReplaceGameAnyAssetListener(listeners);
        }
    }

    /// <summary>
    /// Getter for the list of IGameFacingListener observers; expects the component to be present.
    /// </summary>
    public GameFacingListenerComponent gameFacingListener { get { return (GameFacingListenerComponent)GetComponent(GameComponentsLookup.GameFacingListener); } }
    public bool hasGameFacingListener { get { return HasComponent(GameComponentsLookup.GameFacingListener); } }

    /// <summary>
    /// Stores the caller's list object rather than a copy.
    /// </summary>
    public void AddGameFacingListener(System.Collections.Generic.List<IGameFacingListener> newValue) {
        var index = GameComponentsLookup.GameFacingListener;
        var component = (GameFacingListenerComponent)CreateComponent(index, typeof(GameFacingListenerComponent));
        component.value = newValue;
        AddComponent(index, component);
    }

    /// <summary>
    /// Republishes the list; the single-observer helpers below rely on this to raise a replace
    /// event after editing it.
    /// </summary>
    public void ReplaceGameFacingListener(System.Collections.Generic.List<IGameFacingListener> newValue) {
        var index = GameComponentsLookup.GameFacingListener;
        var component = (GameFacingListenerComponent)CreateComponent(index, typeof(GameFacingListenerComponent));
        component.value = newValue;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Drops every facing observer at once by detaching the component.
    /// </summary>
    public void RemoveGameFacingListener() {
        RemoveComponent(GameComponentsLookup.GameFacingListener);
    }

    /// <summary>
    /// Same flow as the any-asset helper: reuse or create the list, append without a duplicate
    /// check, then replace so the change is announced.
    /// </summary>
    public void AddGameFacingListener(IGameFacingListener value) {
        var listeners = hasGameFacingListener
            ? gameFacingListener.value
            : new System.Collections.Generic.List<IGameFacingListener>();
        listeners.Add(value);
        ReplaceGameFacingListener(listeners);
    }

    /// <summary>
    /// Requires the component to be present; with removeComponentWhenEmpty left true, removing the
    /// only observer detaches the component instead of keeping an empty list.
    /// </summary>
    public void RemoveGameFacingListener(IGameFacingListener value, bool removeComponentWhenEmpty = true) {
        var listeners = gameFacingListener.value;
        listeners.Remove(value);
        if (removeComponentWhenEmpty && listeners.Count == 0) {
            RemoveGameFacingListener();
        } else {
            ReplaceGameFacingListener(listeners);
        }
    }

    /// <summary>
    /// Getter for the list of IGamePositionListener observers; expects the component to be present.
    /// </summary>
    public GamePositionListenerComponent gamePositionListener { get { return (GamePositionListenerComponent)GetComponent(GameComponentsLookup.GamePositionListener); } }
    public bool hasGamePositionListener { get { return HasComponent(GameComponentsLookup.GamePositionListener); } }

    /// <summary>
    /// The list object passed in becomes the component's list, shared with the caller.
    /// </summary>
    public void AddGamePositionListener(System.Collections.Generic.List<IGamePositionListener> newValue) {
        var index = GameComponentsLookup.GamePositionListener;
        var component = (GamePositionListenerComponent)CreateComponent(index, typeof(GamePositionListenerComponent));
        component.value = newValue;
        AddComponent(index, component);
    }

    /// <summary>
    /// Republishes the list after edits made by the helpers below.
    /// </summary>
    public void ReplaceGamePositionListener(System.Collections.Generic.List<IGamePositionListener> newValue) {
        var index = GameComponentsLookup.GamePositionListener;
        var component = (GamePositionListenerComponent)CreateComponent(index, typeof(GamePositionListenerComponent));
        component.value = newValue;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Detaches the component, dropping every position observer at once.
    /// </summary>
    public void RemoveGamePositionListener() {
        RemoveComponent(GameComponentsLookup.GamePositionListener);
    }

    /// <summary>
    /// Appends to the existing list or a new one, then replaces, which also adds the component the
    /// first time an observer is registered.
    /// </summary>
    public void AddGamePositionListener(IGamePositionListener value) {
        var listeners = hasGamePositionListener
            ? gamePositionListener.value
            : new System.Collections.Generic.List<IGamePositionListener>();
        listeners.Add(value);
        ReplaceGamePositionListener(listeners);
    }

    /// <summary>
    /// Requires the component to be present; an observer that is not in the list leaves it
    /// unchanged, but the component is still replaced, or removed if the list was already empty and
    /// the flag is true.
    /// </summary>
    public void RemoveGamePositionListener(IGamePositionListener value, bool removeComponentWhenEmpty = true) {
        var listeners = gamePositionListener.value;
        listeners.Remove(value);
        if (removeComponentWhenEmpty && listeners.Count == 0) {
            RemoveGamePositionListener();
        } else {
            ReplaceGamePositionListener(listeners);
        }
    }

    /// <summary>
    /// Getter for the list of IGameRotationListener observers; expects the component to be present.
    /// </summary>
    public GameRotationListenerComponent gameRotationListener { get { return (GameRotationListenerComponent)GetComponent(GameComponentsLookup.GameRotationListener); } }
    public bool hasGameRotationListener { get { return HasComponent(GameComponentsLookup.GameRotationListener); } }

    /// <summary>
    /// Stores the caller's list object rather than a copy.
    /// </summary>
    public void AddGameRotationListener(System.Collections.Generic.List<IGameRotationListener> newValue) {
        var index = GameComponentsLookup.GameRotationListener;
        var component = (GameRotationListenerComponent)CreateComponent(index, typeof(GameRotationListenerComponent));
        component.value = newValue;
        AddComponent(index, component);
    }

    /// <summary>
    /// Republishes the list after the helpers below edit it.
    /// </summary>
    public void ReplaceGameRotationListener(System.Collections.Generic.List<IGameRotationListener> newValue) {
        var index = GameComponentsLookup.GameRotationListener;
        var component = (GameRotationListenerComponent)CreateComponent(index, typeof(GameRotationListenerComponent));
        component.value = newValue;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Detaches the component, dropping every rotation observer at once.
    /// </summary>
    public void RemoveGameRotationListener() {
        RemoveComponent(GameComponentsLookup.GameRotationListener);
    }

    /// <summary>
    /// Appends without a duplicate check and republishes through Replace, which adds the component
    /// on first use.
    /// </summary>
    public void AddGameRotationListener(IGameRotationListener value) {
        var listeners = hasGameRotationListener
            ? gameRotationListener.value
            : new System.Collections.Generic.List<IGameRotationListener>();
        listeners.Add(value);
        ReplaceGameRotationListener(listeners);
    }

    /// <summary>
    /// Requires the component to be present; passing false for removeComponentWhenEmpty keeps an
    /// empty list attached so later adds reuse it.
    /// </summary>
    public void RemoveGameRotationListener(IGameRotationListener value, bool removeComponentWhenEmpty = true) {
        var listeners = gameRotationListener.value;
        listeners.Remove(value);
        if (removeComponentWhenEmpty && listeners.Count == 0) {
            RemoveGameRotationListener();
        } else {
            ReplaceGameRotationListener(listeners);
        }
    }

    /// <summary>
    /// Getter for the list of IGameScaleListener observers; expects the component to be present.
    /// </summary>
    public GameScaleListenerComponent gameScaleListener { get { return (GameScaleListenerComponent)GetComponent(GameComponentsLookup.GameScaleListener); } }
    public bool hasGameScaleListener { get { return HasComponent(GameComponentsLookup.GameScaleListener); } }

    /// <summary>
    /// Stores the caller's list object rather than a copy.
    /// </summary>
    public void AddGameScaleListener(System.Collections.Generic.List<IGameScaleListener> newValue) {
        var index = GameComponentsLookup.GameScaleListener;
        var component = (GameScaleListenerComponent)CreateComponent(index, typeof(GameScaleListenerComponent));
        component.value = newValue;
        AddComponent(index, component);
    }

    /// <summary>
    /// Republishes the list after the helpers below edit it.
    /// </summary>
    public void ReplaceGameScaleListener(System.Collections.Generic.List<IGameScaleListener> newValue) {
        var index = GameComponentsLookup.GameScaleListener;
        var component = (GameScaleListenerComponent)CreateComponent(index, typeof(GameScaleListenerComponent));
        component.value = newValue;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Detaches the component, dropping every scale observer at once.
    /// </summary>
    public void RemoveGameScaleListener() {
        RemoveComponent(GameComponentsLookup.GameScaleListener);
    }

    /// <summary>
    /// Appends the observer to the current or a new list and announces the change through Replace.
    /// </summary>
    public void AddGameScaleListener(IGameScaleListener value) {
        var listeners = hasGameScaleListener
            ? gameScaleListener.value
            : new System.Collections.Generic.List<IGameScaleListener>();
        listeners.Add(value);
        ReplaceGameScaleListener(listeners);
    }

    /// <summary>
    /// Requires the component to be present; the empty-list check runs after the removal, so it
    /// sees the count that remains.
    /// </summary>
    public void RemoveGameScaleListener(IGameScaleListener value, bool removeComponentWhenEmpty = true) {
        var listeners = gameScaleListener.value;
        listeners.Remove(value);
        if (removeComponentWhenEmpty && listeners.Count == 0) {
            RemoveGameScaleListener();
        } else {
            ReplaceGameScaleListener(listeners);
        }
    }

    /// <summary>
    /// Getter for the integer id component; assumes it is present.
    /// </summary>
    public PhantomBrigade.Components.Id id { get { return (PhantomBrigade.Components.Id)GetComponent(GameComponentsLookup.Id); } }
    public bool hasId { get { return HasComponent(GameComponentsLookup.Id); } }

    /// <summary>
    /// Stores the given int as is; nothing here checks it against ids on other entities.
    /// </summary>
    public void AddId(int newId) {
        var index = GameComponentsLookup.Id;
        var component = (PhantomBrigade.Components.Id)CreateComponent(index, typeof(PhantomBrigade.Components.Id));
        component.id = newId;
        AddComponent(index, component);
    }

    /// <summary>
    /// Changes the id through a replace event, so anything that reacts to id replacement can see
    /// the old and new values.
    /// </summary>
    public void ReplaceId(int newId) {
        var index = GameComponentsLookup.Id;
        var component = (PhantomBrigade.Components.Id)CreateComponent(index, typeof(PhantomBrigade.Components.Id));
        component.id = newId;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Requires the component to be present.
    /// </summary>
    public void RemoveId() {
        RemoveComponent(GameComponentsLookup.Id);
    }

    /// <summary>
    /// Shared fallback instance for the input-blocked marker when its pool is empty.
    /// </summary>
    static readonly PhantomBrigade.Game.Components.InputBlocked inputBlockedComponent = new PhantomBrigade.Game.Components.InputBlocked();

    /// <summary>
    /// Presence of the InputBlocked index is the whole state; the setter adds or removes it only on
    /// a real change.
    /// </summary>
    public bool isInputBlocked {
        get { return HasComponent(GameComponentsLookup.InputBlocked); }
        set {
            // Setting the flag to its current value does nothing, so repeated calls from several
            // places cannot double-add or double-remove.
            if (value != isInputBlocked) {
                var index = GameComponentsLookup.InputBlocked;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                            ? componentPool.Pop()
                            : inputBlockedComponent;

                    // Attaches a pooled marker if one is waiting, otherwise the shared static one.
                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Shared fallback instance for the loading marker when its pool is empty.
    /// </summary>
    static readonly PhantomBrigade.Game.Components.LoadingInProgress loadingInProgressComponent = new PhantomBrigade.Game.Components.LoadingInProgress();

    /// <summary>
    /// Same guarded add-or-remove pattern as the other flags, keyed to the LoadingInProgress index.
    /// </summary>
    public bool isLoadingInProgress {
        get { return HasComponent(GameComponentsLookup.LoadingInProgress); }
        set {
            // Toggling true while already true skips the add, which Entitas would otherwise reject
            // for a duplicate index.
            if (value != isLoadingInProgress) {
                var index = GameComponentsLookup.LoadingInProgress;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                            ? componentPool.Pop()
                            : loadingInProgressComponent;

                    AddComponent(index, component);
                } else {
                    // Reached only when the marker is present, so the remove never targets a
                    // missing index.
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Getter for the component holding an integer combat id; assumes it is present.
    /// </summary>
    public PhantomBrigade.Game.Components.ParentLinkCombatEntity parentLinkCombatEntity { get { return (PhantomBrigade.Game.Components.ParentLinkCombatEntity)GetComponent(GameComponentsLookup.ParentLinkCombatEntity); } }
    public bool hasParentLinkCombatEntity { get { return HasComponent(GameComponentsLookup.ParentLinkCombatEntity); } }

    /// <summary>
    /// Stores only the integer, not an entity reference, so the link stays a plain value.
    /// </summary>
    public void AddParentLinkCombatEntity(int newCombatID) {
        var index = GameComponentsLookup.ParentLinkCombatEntity;
        var component = (PhantomBrigade.Game.Components.ParentLinkCombatEntity)CreateComponent(index, typeof(PhantomBrigade.Game.Components.ParentLinkCombatEntity));
        component.combatID = newCombatID;
        AddComponent(index, component);
    }

    /// <summary>
    /// Retargets the link to another combat id with a single replace event.
    /// </summary>
    public void ReplaceParentLinkCombatEntity(int newCombatID) {
        var index = GameComponentsLookup.ParentLinkCombatEntity;
        var component = (PhantomBrigade.Game.Components.ParentLinkCombatEntity)CreateComponent(index, typeof(PhantomBrigade.Game.Components.ParentLinkCombatEntity));
        component.combatID = newCombatID;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Requires the component to be present.
    /// </summary>
    public void RemoveParentLinkCombatEntity() {
        RemoveComponent(GameComponentsLookup.ParentLinkCombatEntity);
    }

    /// <summary>
    /// Getter for the component holding an integer overworld id; assumes it is present.
    /// </summary>
    public PhantomBrigade.Game.Components.ParentLinkOverworldEntity parentLinkOverworldEntity { get { return (PhantomBrigade.Game.Components.ParentLinkOverworldEntity)GetComponent(GameComponentsLookup.ParentLinkOverworldEntity); } }
    public bool hasParentLinkOverworldEntity { get { return HasComponent(GameComponentsLookup.ParentLinkOverworldEntity); } }

    /// <summary>
    /// Stores only the integer given; nothing here checks that an entity with that id exists.
    /// </summary>
    public void AddParentLinkOverworldEntity(int newOverworldID) {
        var index = GameComponentsLookup.ParentLinkOverworldEntity;
        var component = (PhantomBrigade.Game.Components.ParentLinkOverworldEntity)CreateComponent(index, typeof(PhantomBrigade.Game.Components.ParentLinkOverworldEntity));
        component.overworldID = newOverworldID;
        AddComponent(index, component);
    }

    /// <summary>
    /// Retargets the link with a single replace event rather than a remove and an add.
    /// </summary>
    public void ReplaceParentLinkOverworldEntity(int newOverworldID) {
        var index = GameComponentsLookup.ParentLinkOverworldEntity;
        var component = (PhantomBrigade.Game.Components.ParentLinkOverworldEntity)CreateComponent(index, typeof(PhantomBrigade.Game.Components.ParentLinkOverworldEntity));
        component.overworldID = newOverworldID;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Requires the component to be present.
    /// </summary>
    public void RemoveParentLinkOverworldEntity() {
        RemoveComponent(GameComponentsLookup.ParentLinkOverworldEntity);
    }

    /// <summary>
    /// Getter for the position component, which holds a Vector3.
    /// </summary>
    public PhantomBrigade.Components.PositionComponent position { get { return (PhantomBrigade.Components.PositionComponent)GetComponent(GameComponentsLookup.Position); } }
    public bool hasPosition { get { return HasComponent(GameComponentsLookup.Position); } }

    /// <summary>
    /// The Vector3 is copied into the component, since it is a struct.
    /// </summary>
    public void AddPosition(UnityEngine.Vector3 newV) {
        var index = GameComponentsLookup.Position;
        var component = (PhantomBrigade.Components.PositionComponent)CreateComponent(index, typeof(PhantomBrigade.Components.PositionComponent));
        component.v = newV;
        AddComponent(index, component);
    }

    /// <summary>
    /// Moving the entity should go through here so a replace event is raised; writing the field on
    /// the component returned by the getter changes the value without any event.
    /// </summary>
    public void ReplacePosition(UnityEngine.Vector3 newV) {
        var index = GameComponentsLookup.Position;
        var component = (PhantomBrigade.Components.PositionComponent)CreateComponent(index, typeof(PhantomBrigade.Components.PositionComponent));
        component.v = newV;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Requires the component to be present.
    /// </summary>
    public void RemovePosition() {
        RemoveComponent(GameComponentsLookup.Position);
    }

    /// <summary>
    /// Getter for the component holding a Transform reference; assumes it is present.
    /// </summary>
    public PhantomBrigade.Game.Components.ReferenceTransform referenceTransform { get { return (PhantomBrigade.Game.Components.ReferenceTransform)GetComponent(GameComponentsLookup.ReferenceTransform); } }
    public bool hasReferenceTransform { get { return HasComponent(GameComponentsLookup.ReferenceTransform); } }

    /// <summary>
    /// Stores a reference to the caller's Transform, so the component follows that object rather
    /// than a snapshot of it.
    /// </summary>
    public void AddReferenceTransform(UnityEngine.Transform newT) {
        var index = GameComponentsLookup.ReferenceTransform;
        var component = (PhantomBrigade.Game.Components.ReferenceTransform)CreateComponent(index, typeof(PhantomBrigade.Game.Components.ReferenceTransform));
        component.t = newT;
        AddComponent(index, component);
    }

    /// <summary>
    /// Points the component at another Transform with a replace event.
    /// </summary>
    public void ReplaceReferenceTransform(UnityEngine.Transform newT) {
        var index = GameComponentsLookup.ReferenceTransform;
        var component = (PhantomBrigade.Game.Components.ReferenceTransform)CreateComponent(index, typeof(PhantomBrigade.Game.Components.ReferenceTransform));
        component.t = newT;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Requires the component to be present; the Transform itself is left untouched.
    /// </summary>
    public void RemoveReferenceTransform() {
        RemoveComponent(GameComponentsLookup.ReferenceTransform);
    }

    /// <summary>
    /// Getter for the component holding a RootMotion.Axis value; assumes it is present.
    /// </summary>
    public PhantomBrigade.Game.Components.RotationAxisLink rotationAxisLink { get { return (PhantomBrigade.Game.Components.RotationAxisLink)GetComponent(GameComponentsLookup.RotationAxisLink); } }
    public bool hasRotationAxisLink { get { return HasComponent(GameComponentsLookup.RotationAxisLink); } }

    /// <summary>
    /// Stores the Axis argument as given on a pooled or new instance.
    /// </summary>
    public void AddRotationAxisLink(RootMotion.Axis newE) {
        var index = GameComponentsLookup.RotationAxisLink;
        var component = (PhantomBrigade.Game.Components.RotationAxisLink)CreateComponent(index, typeof(PhantomBrigade.Game.Components.RotationAxisLink));
        component.e = newE;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replaces the stored Axis and raises a replace event.
    /// </summary>
    public void ReplaceRotationAxisLink(RootMotion.Axis newE) {
        var index = GameComponentsLookup.RotationAxisLink;
        var component = (PhantomBrigade.Game.Components.RotationAxisLink)CreateComponent(index, typeof(PhantomBrigade.Game.Components.RotationAxisLink));
        component.e = newE;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Requires the component to be present.
    /// </summary>
    public void RemoveRotationAxisLink() {
        RemoveComponent(GameComponentsLookup.RotationAxisLink);
    }

    /// <summary>
    /// Getter for the rotation component, which holds a Quaternion.
    /// </summary>
    public PhantomBrigade.Components.RotationComponent rotation { get { return (PhantomBrigade.Components.RotationComponent)GetComponent(GameComponentsLookup.Rotation); } }
    public bool hasRotation { get { return HasComponent(GameComponentsLookup.Rotation); } }

    /// <summary>
    /// Quaternion is a struct, so the value is copied in; nothing here normalizes it.
    /// </summary>
    public void AddRotation(UnityEngine.Quaternion newQ) {
        var index = GameComponentsLookup.Rotation;
        var component = (PhantomBrigade.Components.RotationComponent)CreateComponent(index, typeof(PhantomBrigade.Components.RotationComponent));
        component.q = newQ;
        AddComponent(index, component);
    }

    /// <summary>
    /// Rotation changes should go through here to raise a replace event, the same as for position.
    /// </summary>
    public void ReplaceRotation(UnityEngine.Quaternion newQ) {
        var index = GameComponentsLookup.Rotation;
        var component = (PhantomBrigade.Components.RotationComponent)CreateComponent(index, typeof(PhantomBrigade.Components.RotationComponent));
        component.q = newQ;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Requires the component to be present.
    /// </summary>
    public void RemoveRotation() {
        RemoveComponent(GameComponentsLookup.Rotation);
    }

    /// <summary>
    /// Getter for the scale component, which holds a Vector3.
    /// </summary>
    public PhantomBrigade.Components.ScaleComponent scale { get { return (PhantomBrigade.Components.ScaleComponent)GetComponent(GameComponentsLookup.Scale); } }
    public bool hasScale { get { return HasComponent(GameComponentsLookup.Scale); } }

    /// <summary>
    /// Copies the Vector3 in; zero or negative components are stored as given, since nothing here
    /// checks them.
    /// </summary>
    public void AddScale(UnityEngine.Vector3 newV) {
        var index = GameComponentsLookup.Scale;
        var component = (PhantomBrigade.Components.ScaleComponent)CreateComponent(index, typeof(PhantomBrigade.Components.ScaleComponent));
        component.v = newV;
        AddComponent(index, component);
    }

    /// <summary>
    /// Raises a replace event for each call, even when the new scale equals the old one.
    /// </summary>
    public void ReplaceScale(UnityEngine.Vector3 newV) {
        var index = GameComponentsLookup.Scale;
        var component = (PhantomBrigade.Components.ScaleComponent)CreateComponent(index, typeof(PhantomBrigade.Components.ScaleComponent));
        component.v = newV;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Requires the component to be present.
    /// </summary>
    public void RemoveScale() {
        RemoveComponent(GameComponentsLookup.Scale);
    }

    /// <summary>
    /// Getter for the squad slot component holding a unit name and a pilot name.
    /// </summary>
    public PhantomBrigade.Game.SquadSlot squadSlot { get { return (PhantomBrigade.Game.SquadSlot)GetComponent(GameComponentsLookup.SquadSlot); } }
    public bool hasSquadSlot { get { return HasComponent(GameComponentsLookup.SquadSlot); } }

    /// <summary>
    /// Both names are set before the add, so a pooled instance never exposes a name left from its
    /// previous use.
    /// </summary>
    public void AddSquadSlot(string newUnitNameInternal, string newPilotNameInternal) {
        var index = GameComponentsLookup.SquadSlot;
        var component = (PhantomBrigade.Game.SquadSlot)CreateComponent(index, typeof(PhantomBrigade.Game.SquadSlot));
        component.unitNameInternal = newUnitNameInternal;
        component.pilotNameInternal = newPilotNameInternal;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replaces both names at once; changing only one still means passing the other back in.
    /// </summary>
    public void ReplaceSquadSlot(string newUnitNameInternal, string newPilotNameInternal) {
        var index = GameComponentsLookup.SquadSlot;
        var component = (PhantomBrigade.Game.SquadSlot)CreateComponent(index, typeof(PhantomBrigade.Game.SquadSlot));
        component.unitNameInternal = newUnitNameInternal;
        component.pilotNameInternal = newPilotNameInternal;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Requires the component to be present.
    /// </summary>
    public void RemoveSquadSlot() {
        RemoveComponent(GameComponentsLookup.SquadSlot);
    }

    /// <summary>
    /// Getter for the component holding a Transform reference; assumes it is present.
    /// </summary>
    public PhantomBrigade.Game.Components.TargetTransform targetTransform { get { return (PhantomBrigade.Game.Components.TargetTransform)GetComponent(GameComponentsLookup.TargetTransform); } }
    public bool hasTargetTransform { get { return HasComponent(GameComponentsLookup.TargetTransform); } }

    /// <summary>
    /// Stores a reference to the caller's Transform rather than a copy.
    /// </summary>
    public void AddTargetTransform(UnityEngine.Transform newT) {
        var index = GameComponentsLookup.TargetTransform;
        var component = (PhantomBrigade.Game.Components.TargetTransform)CreateComponent(index, typeof(PhantomBrigade.Game.Components.TargetTransform));
        component.t = newT;
        AddComponent(index, component);
    }

    /// <summary>
    /// Points the component at another Transform with a replace event.
    /// </summary>
    public void ReplaceTargetTransform(UnityEngine.Transform newT) {
        var index = GameComponentsLookup.TargetTransform;
        var component = (PhantomBrigade.Game.Components.TargetTransform)CreateComponent(index, typeof(PhantomBrigade.Game.Components.TargetTransform));
        component.t = newT;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Requires the component to be present.
    /// </summary>
    public void RemoveTargetTransform() {
        RemoveComponent(GameComponentsLookup.TargetTransform);
    }

    /// <summary>
    /// Shared fallback instance for the campaign teardown marker when its pool is empty.
    /// </summary>
    static readonly PhantomBrigade.Game.Components.TeardownOfCampaignRequested teardownOfCampaignRequestedComponent = new PhantomBrigade.Game.Components.TeardownOfCampaignRequested();

    /// <summary>
    /// Presence of the marker is the whole request; the setter adds or removes it only on a real
    /// change.
    /// </summary>
    public bool isTeardownOfCampaignRequested {
        get { return HasComponent(GameComponentsLookup.TeardownOfCampaignRequested); }
        set {
            // Requesting teardown again while a request is already attached changes nothing and
            // raises no second added event.
            if (value != isTeardownOfCampaignRequested) {
                var index = GameComponentsLookup.TeardownOfCampaignRequested;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                            ? componentPool.Pop()
                            : teardownOfCampaignRequestedComponent;

                    // Attaches a pooled instance if available, otherwise the shared static one.
                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Getter for the component holding an integer combat id; assumes it is present.
    /// </summary>
    public PhantomBrigade.Game.Components.TrackingLinkCombat trackingLinkCombat { get { return (PhantomBrigade.Game.Components.TrackingLinkCombat)GetComponent(GameComponentsLookup.TrackingLinkCombat); } }
    public bool hasTrackingLinkCombat { get { return HasComponent(GameComponentsLookup.TrackingLinkCombat); } }

    /// <summary>
    /// Stores only the integer, leaving the link as a plain value.
    /// </summary>
    public void AddTrackingLinkCombat(int newCombatID) {
        var index = GameComponentsLookup.TrackingLinkCombat;
        var component = (PhantomBrigade.Game.Components.TrackingLinkCombat)CreateComponent(index, typeof(PhantomBrigade.Game.Components.TrackingLinkCombat));
        component.combatID = newCombatID;
        AddComponent(index, component);
    }

    /// <summary>
    /// Retargets the link with one replace event.
    /// </summary>
    public void ReplaceTrackingLinkCombat(int newCombatID) {
        var index = GameComponentsLookup.TrackingLinkCombat;
        var component = (PhantomBrigade.Game.Components.TrackingLinkCombat)CreateComponent(index, typeof(PhantomBrigade.Game.Components.TrackingLinkCombat));
        component.combatID = newCombatID;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Requires the component to be present.
    /// </summary>
    public void RemoveTrackingLinkCombat() {
        RemoveComponent(GameComponentsLookup.TrackingLinkCombat);
    }

    /// <summary>
    /// Getter for the component holding a Transform reference; assumes it is present.
    /// </summary>
    public PhantomBrigade.Game.Components.TrackingLinkTransform trackingLinkTransform { get { return (PhantomBrigade.Game.Components.TrackingLinkTransform)GetComponent(GameComponentsLookup.TrackingLinkTransform); } }
    public bool hasTrackingLinkTransform { get { return HasComponent(GameComponentsLookup.TrackingLinkTransform); } }

    /// <summary>
    /// Stores a reference to the caller's Transform rather than a copy.
    /// </summary>
    public void AddTrackingLinkTransform(UnityEngine.Transform newT) {
        var index = GameComponentsLookup.TrackingLinkTransform;
        var component = (PhantomBrigade.Game.Components.TrackingLinkTransform)CreateComponent(index, typeof(PhantomBrigade.Game.Components.TrackingLinkTransform));
        component.t = newT;
        AddComponent(index, component);
    }

    /// <summary>
    /// Points the component at another Transform with a replace event.
    /// </summary>
    public void ReplaceTrackingLinkTransform(UnityEngine.Transform newT) {
        var index = GameComponentsLookup.TrackingLinkTransform;
        var component = (PhantomBrigade.Game.Components.TrackingLinkTransform)CreateComponent(index, typeof(PhantomBrigade.Game.Components.TrackingLinkTransform));
        component.t = newT;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Requires the component to be present.
    /// </summary>
    public void RemoveTrackingLinkTransform() {
        RemoveComponent(GameComponentsLookup.TrackingLinkTransform);
    }

    /// <summary>
    /// Getter for the component holding the entity's Transform reference; assumes it is present.
    /// </summary>
    public PhantomBrigade.Components.TransformLink transformLink { get { return (PhantomBrigade.Components.TransformLink)GetComponent(GameComponentsLookup.TransformLink); } }
    public bool hasTransformLink { get { return HasComponent(GameComponentsLookup.TransformLink); } }

    /// <summary>
    /// Stores a reference to the caller's Transform; the component shares that scene object, and
    /// detaching the component does not affect it.
    /// </summary>
    public void AddTransformLink(UnityEngine.Transform newT) {
        var index = GameComponentsLookup.TransformLink;
        var component = (PhantomBrigade.Components.TransformLink)CreateComponent(index, typeof(PhantomBrigade.Components.TransformLink));
        component.t = newT;
        AddComponent(index, component);
    }

    /// <summary>
    /// Swaps the linked Transform through a replace event, so observers see the old and new link
    /// together.
    /// </summary>
    public void ReplaceTransformLink(UnityEngine.Transform newT) {
        var index = GameComponentsLookup.TransformLink;
        var component = (PhantomBrigade.Components.TransformLink)CreateComponent(index, typeof(PhantomBrigade.Components.TransformLink));
        component.t = newT;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Requires the component to be present.
    /// </summary>
    public void RemoveTransformLink() {
        RemoveComponent(GameComponentsLookup.TransformLink);
    }

    /// <summary>
    /// Shared fallback instance for the click-obstruction marker when its pool is empty.
    /// </summary>
    static readonly PhantomBrigade.Game.Components.UIObstructingClicks uIObstructingClicksComponent = new PhantomBrigade.Game.Components.UIObstructingClicks();

    /// <summary>
    /// Presence test on the UIObstructingClicks index; the setter changes it only when the value
    /// differs.
    /// </summary>
    public bool isUIObstructingClicks {
        get { return HasComponent(GameComponentsLookup.UIObstructingClicks); }
        set {
            // Equal assignments are skipped, so several UI elements setting true in turn add the
            // marker once; the first false removes it for all of them.
            if (value != isUIObstructingClicks) {
                var index = GameComponentsLookup.UIObstructingClicks;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                            ? componentPool.Pop()
                            : uIObstructingClicksComponent;

                    // Attaches a pooled instance if available, otherwise the shared static one.
                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Shared fallback instance for the sensor-obstruction marker when its pool is empty.
    /// </summary>
    static readonly PhantomBrigade.Game.Components.UIObstructingSensor uIObstructingSensorComponent = new PhantomBrigade.Game.Components.UIObstructingSensor();

    /// <summary>
    /// Same guarded add-or-remove flag pattern, keyed to the UIObstructingSensor index.
    /// </summary>
    public bool isUIObstructingSensor {
        get { return HasComponent(GameComponentsLookup.UIObstructingSensor); }
        set {
            // Skipping equal assignments keeps AddComponent and RemoveComponent from seeing a
            // duplicate or missing index.
            if (value != isUIObstructingSensor) {
                var index = GameComponentsLookup.UIObstructingSensor;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                            ? componentPool.Pop()
                            : uIObstructingSensorComponent;

                    AddComponent(index, component);
                } else {
                    // Reached only when the marker is present, because of the guard above.
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Getter for the component holding a float; assumes it is present.
    /// </summary>
    public PhantomBrigade.Game.Components.UITimeScaleTarget uITimeScaleTarget { get { return (PhantomBrigade.Game.Components.UITimeScaleTarget)GetComponent(GameComponentsLookup.UITimeScaleTarget); } }
    public bool hasUITimeScaleTarget { get { return HasComponent(GameComponentsLookup.UITimeScaleTarget); } }

    /// <summary>
    /// Stores the float as given; no range is enforced here, so 0 or negative values are accepted.
    /// </summary>
    public void AddUITimeScaleTarget(float newF) {
        var index = GameComponentsLookup.UITimeScaleTarget;
        var component = (PhantomBrigade.Game.Components.UITimeScaleTarget)CreateComponent(index, typeof(PhantomBrigade.Game.Components.UITimeScaleTarget));
        component.f = newF;
        AddComponent(index, component);
    }

    /// <summary>
    /// Each call raises a replace event, so reactive code runs even when the new float equals the
    /// old one.
    /// </summary>
    public void ReplaceUITimeScaleTarget(float newF) {
        var index = GameComponentsLookup.UITimeScaleTarget;
        var component = (PhantomBrigade.Game.Components.UITimeScaleTarget)CreateComponent(index, typeof(PhantomBrigade.Game.Components.UITimeScaleTarget));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Requires the component to be present on the entity.
    /// </summary>
    public void RemoveUITimeScaleTarget() {
        RemoveComponent(GameComponentsLookup.UITimeScaleTarget);
    }
}
