/*
 * Gives OverworldEntity typed access to a run of components, from a float speed multiplier through
 * path, pathfinding and listener data. Value components get a getter, a has-check and Add, Replace
 * and Remove methods, all keyed by an OverworldComponentsLookup index. Each Add or Replace obtains
 * an instance from CreateComponent, writes every field and passes it to AddComponent or
 * ReplaceComponent. Marker components are bool properties instead. Listener components also get
 * single-listener helpers that grow or shrink the stored list and re-store it through Replace.
 * Under Entitas rules, Add needs the slot empty and Remove needs it filled.
 */
using Entitas;
using PhantomBrigade.Overworld.Components;
using System.Collections.Generic;
using UnityEngine;

public sealed partial class OverworldEntity : Entity, IAssetEntity, IAssetKeyEntity, IAssetLinkEntity, IContextLinkPersistentEntity, IDestroyedEntity, IFacingEntity, IHiddenEntity, IIdEntity, INameInternalEntity, IPositionEntity, IRotationEntity, IScaleEntity, ITransformLinkEntity {
    /// <summary>
    /// Casts whatever sits in the slot; Entitas throws when the slot is empty, so callers check
    /// hasMovementSpeedMultiplier first.
    /// </summary>
    public MovementSpeedMultiplier movementSpeedMultiplier { get { return (MovementSpeedMultiplier)GetComponent(OverworldComponentsLookup.MovementSpeedMultiplier); } }

    /// <summary>
    /// Pure query with no side effects; the usual guard before reading the getter or calling
    /// Remove.
    /// </summary>
    public bool hasMovementSpeedMultiplier { get { return HasComponent(OverworldComponentsLookup.MovementSpeedMultiplier); } }

    /// <summary>
    /// CreateComponent can return a recycled instance, so the single field f is always overwritten
    /// before the component is attached; Entitas AddComponent throws if the entity already has this
    /// component, in which case Replace is the call to use.
    /// </summary>
    public void AddMovementSpeedMultiplier(float newF) {
        var index = OverworldComponentsLookup.MovementSpeedMultiplier;
        // The cast holds only because the index and the typeof argument name the same component;
        // changing one without the other breaks it at run time.
        var component = (MovementSpeedMultiplier)CreateComponent(index, typeof(MovementSpeedMultiplier));
        component.f = newF;
        AddComponent(index, component);
    }

    /// <summary>
    /// Fills a fresh instance instead of editing the attached one, then lets Entitas swap it in;
    /// unlike Add this succeeds whether or not the component is already present, adding it when
    /// absent.
    /// </summary>
    public void ReplaceMovementSpeedMultiplier(float newF) {
        var index = OverworldComponentsLookup.MovementSpeedMultiplier;
        var component = (MovementSpeedMultiplier)CreateComponent(index, typeof(MovementSpeedMultiplier));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Entitas throws if the component is not present, so this is paired with a
    /// hasMovementSpeedMultiplier check when presence is uncertain.
    /// </summary>
    public void RemoveMovementSpeedMultiplier() {
        RemoveComponent(OverworldComponentsLookup.MovementSpeedMultiplier);
    }
    /// <summary>
    /// Same getter pattern as above; all five tween values come back together in one component
    /// object.
    /// </summary>
    public MovementSpeedMultiplierTween movementSpeedMultiplierTween { get { return (MovementSpeedMultiplierTween)GetComponent(OverworldComponentsLookup.MovementSpeedMultiplierTween); } }

    public bool hasMovementSpeedMultiplierTween { get { return HasComponent(OverworldComponentsLookup.MovementSpeedMultiplierTween); } }

    /// <summary>
    /// All five floats are stored exactly as passed, with no range or ordering checks, so a zero
    /// rampTime or a timer above holdTime plus rampTime is kept as given.
    /// </summary>
    public void AddMovementSpeedMultiplierTween(float newFromVal, float newToVal, float newHoldTime, float newRampTime, float newTimer) {
        var index = OverworldComponentsLookup.MovementSpeedMultiplierTween;
        var component = (MovementSpeedMultiplierTween)CreateComponent(index, typeof(MovementSpeedMultiplierTween));
        component.fromVal = newFromVal;
        component.toVal = newToVal;
        component.holdTime = newHoldTime;
        component.rampTime = newRampTime;
        component.timer = newTimer;
        AddComponent(index, component);
    }

    /// <summary>
    /// Every field must be supplied even to change one: to reset only the timer to 0, pass the
    /// current fromVal, toVal, holdTime and rampTime back in with 0 as the last argument.
    /// </summary>
    public void ReplaceMovementSpeedMultiplierTween(float newFromVal, float newToVal, float newHoldTime, float newRampTime, float newTimer) {
        var index = OverworldComponentsLookup.MovementSpeedMultiplierTween;
        var component = (MovementSpeedMultiplierTween)CreateComponent(index, typeof(MovementSpeedMultiplierTween));
        component.fromVal = newFromVal;
        component.toVal = newToVal;
        component.holdTime = newHoldTime;
        component.rampTime = newRampTime;
        component.timer = newTimer;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Throws under Entitas rules when no tween component is attached.
    /// </summary>
    public void RemoveMovementSpeedMultiplierTween() {
        RemoveComponent(OverworldComponentsLookup.MovementSpeedMultiplierTween);
    }
    /// <summary>
    /// NameInternal lives in PhantomBrigade.Components rather than the overworld namespace, hence
    /// the fully qualified type in this getter and the methods below.
    /// </summary>
    public PhantomBrigade.Components.NameInternal nameInternal { get { return (PhantomBrigade.Components.NameInternal)GetComponent(OverworldComponentsLookup.NameInternal); } }

    public bool hasNameInternal { get { return HasComponent(OverworldComponentsLookup.NameInternal); } }

    /// <summary>
    /// The string is stored by reference with no null or empty check at this level.
    /// </summary>
    public void AddNameInternal(string newS) {
        var index = OverworldComponentsLookup.NameInternal;
        var component = (PhantomBrigade.Components.NameInternal)CreateComponent(index, typeof(PhantomBrigade.Components.NameInternal));
        component.s = newS;
        AddComponent(index, component);
    }

    /// <summary>
    /// Swaps in a new instance holding newS; works whether or not a name was already attached.
    /// </summary>
    public void ReplaceNameInternal(string newS) {
        var index = OverworldComponentsLookup.NameInternal;
        var component = (PhantomBrigade.Components.NameInternal)CreateComponent(index, typeof(PhantomBrigade.Components.NameInternal));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    public void RemoveNameInternal() {
        RemoveComponent(OverworldComponentsLookup.NameInternal);
    }
    /// <summary>
    /// Holds two ints, nameIndex and nameSerial, read together from one component.
    /// </summary>
    public ObjectIdentification objectIdentification { get { return (ObjectIdentification)GetComponent(OverworldComponentsLookup.ObjectIdentification); } }

    public bool hasObjectIdentification { get { return HasComponent(OverworldComponentsLookup.ObjectIdentification); } }

    /// <summary>
    /// Both ints are stored unchanged; nothing here enforces uniqueness of the pair across
    /// entities.
    /// </summary>
    public void AddObjectIdentification(int newNameIndex, int newNameSerial) {
        var index = OverworldComponentsLookup.ObjectIdentification;
        var component = (ObjectIdentification)CreateComponent(index, typeof(ObjectIdentification));
        component.nameIndex = newNameIndex;
        component.nameSerial = newNameSerial;
        AddComponent(index, component);
    }

    /// <summary>
    /// Both values must be given, so keeping nameIndex while changing nameSerial means passing the
    /// current nameIndex back in.
    /// </summary>
    public void ReplaceObjectIdentification(int newNameIndex, int newNameSerial) {
        var index = OverworldComponentsLookup.ObjectIdentification;
        var component = (ObjectIdentification)CreateComponent(index, typeof(ObjectIdentification));
        component.nameIndex = newNameIndex;
        component.nameSerial = newNameSerial;
        ReplaceComponent(index, component);
    }

    public void RemoveObjectIdentification() {
        RemoveComponent(OverworldComponentsLookup.ObjectIdentification);
    }
    /// <summary>
    /// Marker component with no data: presence in the slot is the whole value, exposed as a bool.
    /// </summary>
    public bool isObservable {
        get { return HasComponent(OverworldComponentsLookup.Observable); }
        set {
            // Skipping the work when the value is unchanged matters, because adding an already
            // present component or removing an absent one throws in Entitas; setting true twice is
            // therefore harmless.
            if (value != isObservable) {
                var index = OverworldComponentsLookup.Observable;
                if (value) {
                    // Reuses a pooled instance when one is available, otherwise falls back to
                    // observableComponent, so setting the flag never constructs a new object here.
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                            ? componentPool.Pop()
                            : observableComponent;

                    // Runs only when the flag was false, so the slot is known to be empty and
                    // AddComponent cannot collide.
                    AddComponent(index, component);
                } else {
                    // Runs only when the flag was true, so the component is known to be present
                    // and removal cannot fail.
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Same marker pattern as isObservable, using the Observer index and observerComponent as the
    /// fallback instance.
    /// </summary>
    public bool isObserver {
        get { return HasComponent(OverworldComponentsLookup.Observer); }
        set {
            // The equality guard again keeps Add and Remove from running against a slot in the
            // wrong state.
            if (value != isObserver) {
                var index = OverworldComponentsLookup.Observer;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                            ? componentPool.Pop()
                            : observerComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Carries two floats, current and target, which are always written together.
    /// </summary>
    public ObserverVisionRangeMultiplier observerVisionRangeMultiplier { get { return (ObserverVisionRangeMultiplier)GetComponent(OverworldComponentsLookup.ObserverVisionRangeMultiplier); } }

    public bool hasObserverVisionRangeMultiplier { get { return HasComponent(OverworldComponentsLookup.ObserverVisionRangeMultiplier); } }

    /// <summary>
    /// Both floats are stored unchanged; nothing here moves current toward target or clamps either
    /// value.
    /// </summary>
    public void AddObserverVisionRangeMultiplier(float newCurrent, float newTarget) {
        var index = OverworldComponentsLookup.ObserverVisionRangeMultiplier;
        var component = (ObserverVisionRangeMultiplier)CreateComponent(index, typeof(ObserverVisionRangeMultiplier));
        component.current = newCurrent;
        component.target = newTarget;
        AddComponent(index, component);
    }

    /// <summary>
    /// To change only target, pass the existing current value back in.
    /// </summary>
    public void ReplaceObserverVisionRangeMultiplier(float newCurrent, float newTarget) {
        var index = OverworldComponentsLookup.ObserverVisionRangeMultiplier;
        var component = (ObserverVisionRangeMultiplier)CreateComponent(index, typeof(ObserverVisionRangeMultiplier));
        component.current = newCurrent;
        component.target = newTarget;
        ReplaceComponent(index, component);
    }

    public void RemoveObserverVisionRangeMultiplier() {
        RemoveComponent(OverworldComponentsLookup.ObserverVisionRangeMultiplier);
    }
    /// <summary>
    /// Listener component whose single field is a List of IOverworldAnyAssetListener.
    /// </summary>
    public OverworldAnyAssetListenerComponent overworldAnyAssetListener { get { return (OverworldAnyAssetListenerComponent)GetComponent(OverworldComponentsLookup.OverworldAnyAssetListener); } }

    public bool hasOverworldAnyAssetListener { get { return HasComponent(OverworldComponentsLookup.OverworldAnyAssetListener); } }

    /// <summary>
    /// Stores the caller's list reference itself, so later edits to that list are visible through
    /// the component.
    /// </summary>
    public void AddOverworldAnyAssetListener(System.Collections.Generic.List<IOverworldAnyAssetListener> newValue) {
        var index = OverworldComponentsLookup.OverworldAnyAssetListener;
        var component = (OverworldAnyAssetListenerComponent)CreateComponent(index, typeof(OverworldAnyAssetListenerComponent));
        component.value = newValue;
        AddComponent(index, component);
    }

    /// <summary>
    /// Re-attaches a component around the given list; the listener helpers below call this even
    /// when the list object is the one already stored.
    /// </summary>
    public void ReplaceOverworldAnyAssetListener(System.Collections.Generic.List<IOverworldAnyAssetListener> newValue) {
        var index = OverworldComponentsLookup.OverworldAnyAssetListener;
        var component = (OverworldAnyAssetListenerComponent)CreateComponent(index, typeof(OverworldAnyAssetListenerComponent));
        component.value = newValue;
        ReplaceComponent(index, component);
    }

    public void RemoveOverworldAnyAssetListener() {
        RemoveComponent(OverworldComponentsLookup.OverworldAnyAssetListener);
    }

    /// <summary>
    /// Single-listener helper: works whether or not the component exists yet, creating the list on
    /// first use.
    /// </summary>
    public void AddOverworldAnyAssetListener(IOverworldAnyAssetListener value) {
        // When present, the existing list is mutated in place rather than copied, so anyone
        // holding that list sees the new entry.
        var list = hasOverworldAnyAssetListener
                ? overworldAnyAssetListener.value
                : new List<IOverworldAnyAssetListener>();
        // No duplicate check: adding the same listener twice stores it twice.
        list.Add(value);
        // Replace is used instead of Add because it works on both paths, the new-list one and the
        // existing-component one, and it re-stores the list through Entitas.
        ReplaceOverworldAnyAssetListener(list);
    }

    /// <summary>
    /// Precondition: the component must already be attached, since the getter on the next line is
    /// read without a has-check.
    /// </summary>
    public void RemoveOverworldAnyAssetListener(IOverworldAnyAssetListener value, bool removeComponentWhenEmpty = true) {
        var list = overworldAnyAssetListener.value;
        // List.Remove drops only the first match and does nothing if the listener is absent; with
        // [A, A], one call leaves [A].
        list.Remove(value);
        // With the default true, removing the last listener detaches the component; passing false
        // keeps it attached with an empty list, e.g. [A] minus A gives an empty list still stored.
        if (removeComponentWhenEmpty && list.Count == 0) {
            RemoveOverworldAnyAssetListener();
        } else {
            ReplaceOverworldAnyAssetListener(list);
        }
    }
    /// <summary>
    /// Facing listener component; the block below repeats the any-asset listener pattern with
    /// IOverworldFacingListener.
    /// </summary>
    public OverworldFacingListenerComponent overworldFacingListener { get { return (OverworldFacingListenerComponent)GetComponent(OverworldComponentsLookup.OverworldFacingListener); } }

    public bool hasOverworldFacingListener { get { return HasComponent(OverworldComponentsLookup.OverworldFacingListener); } }

    public void AddOverworldFacingListener(System.Collections.Generic.List<IOverworldFacingListener> newValue) {
        var index = OverworldComponentsLookup.OverworldFacingListener;
        var component = (OverworldFacingListenerComponent)CreateComponent(index, typeof(OverworldFacingListenerComponent));
        component.value = newValue;
        AddComponent(index, component);
    }

    public void ReplaceOverworldFacingListener(System.Collections.Generic.List<IOverworldFacingListener> newValue) {
        var index = OverworldComponentsLookup.OverworldFacingListener;
        var component = (OverworldFacingListenerComponent)CreateComponent(index, typeof(OverworldFacingListenerComponent));
        component.value = newValue;
        ReplaceComponent(index, component);
    }

    public void RemoveOverworldFacingListener() {
        RemoveComponent(OverworldComponentsLookup.OverworldFacingListener);
    }

    /// <summary>
    /// Creates the list when absent, otherwise appends to the stored one, then re-stores it through
    /// Replace.
    /// </summary>
    public void AddOverworldFacingListener(IOverworldFacingListener value) {
        var list = hasOverworldFacingListener
                ? overworldFacingListener.value
                : new List<IOverworldFacingListener>();
        list.Add(value);
        ReplaceOverworldFacingListener(list);
    }

    /// <summary>
    /// Requires the component to be present; the empty-list check below decides between detaching
    /// and re-storing.
    /// </summary>
    public void RemoveOverworldFacingListener(IOverworldFacingListener value, bool removeComponentWhenEmpty = true) {
        var list = overworldFacingListener.value;
        list.Remove(value);
        if (removeComponentWhenEmpty && list.Count == 0) {
            RemoveOverworldFacingListener();
        } else {
            ReplaceOverworldFacingListener(list);
        }
    }
    /// <summary>
    /// Position listener component, same Add, Replace, Remove and per-listener helpers as the
    /// facing block.
    /// </summary>
    public OverworldPositionListenerComponent overworldPositionListener { get { return (OverworldPositionListenerComponent)GetComponent(OverworldComponentsLookup.OverworldPositionListener); } }

    public bool hasOverworldPositionListener { get { return HasComponent(OverworldComponentsLookup.OverworldPositionListener); } }

    public void AddOverworldPositionListener(System.Collections.Generic.List<IOverworldPositionListener> newValue) {
        var index = OverworldComponentsLookup.OverworldPositionListener;
        var component = (OverworldPositionListenerComponent)CreateComponent(index, typeof(OverworldPositionListenerComponent));
        component.value = newValue;
        AddComponent(index, component);
    }

    public void ReplaceOverworldPositionListener(System.Collections.Generic.List<IOverworldPositionListener> newValue) {
        var index = OverworldComponentsLookup.OverworldPositionListener;
        var component = (OverworldPositionListenerComponent)CreateComponent(index, typeof(OverworldPositionListenerComponent));
        component.value = newValue;
        ReplaceComponent(index, component);
    }

    public void RemoveOverworldPositionListener() {
        RemoveComponent(OverworldComponentsLookup.OverworldPositionListener);
    }

    /// <summary>
    /// Appends without a duplicate check, so the same IOverworldPositionListener can be stored more
    /// than once.
    /// </summary>
    public void AddOverworldPositionListener(IOverworldPositionListener value) {
        var list = hasOverworldPositionListener
                ? overworldPositionListener.value
                : new List<IOverworldPositionListener>();
        list.Add(value);
        ReplaceOverworldPositionListener(list);
    }

    /// <summary>
    /// Removes one occurrence only; duplicates need one call each before the list can reach zero.
    /// </summary>
    public void RemoveOverworldPositionListener(IOverworldPositionListener value, bool removeComponentWhenEmpty = true) {
        var list = overworldPositionListener.value;
        list.Remove(value);
        if (removeComponentWhenEmpty && list.Count == 0) {
            RemoveOverworldPositionListener();
        } else {
            ReplaceOverworldPositionListener(list);
        }
    }
    /// <summary>
    /// Rotation listener component following the same list-of-listeners pattern.
    /// </summary>
    public OverworldRotationListenerComponent overworldRotationListener { get { return (OverworldRotationListenerComponent)GetComponent(OverworldComponentsLookup.OverworldRotationListener); } }

    public bool hasOverworldRotationListener { get { return HasComponent(OverworldComponentsLookup.OverworldRotationListener); } }

    public void AddOverworldRotationListener(System.Collections.Generic.List<IOverworldRotationListener> newValue) {
        var index = OverworldComponentsLookup.OverworldRotationListener;
        var component = (OverworldRotationListenerComponent)CreateComponent(index, typeof(OverworldRotationListenerComponent));
        component.value = newValue;
        AddComponent(index, component);
    }

    public void ReplaceOverworldRotationListener(System.Collections.Generic.List<IOverworldRotationListener> newValue) {
        var index = OverworldComponentsLookup.OverworldRotationListener;
        var component = (OverworldRotationListenerComponent)CreateComponent(index, typeof(OverworldRotationListenerComponent));
        component.value = newValue;
        ReplaceComponent(index, component);
    }

    public void RemoveOverworldRotationListener() {
        RemoveComponent(OverworldComponentsLookup.OverworldRotationListener);
    }

    /// <summary>
    /// First call creates a one-item list and attaches it via Replace; later calls extend the same
    /// list object.
    /// </summary>
    public void AddOverworldRotationListener(IOverworldRotationListener value) {
        var list = hasOverworldRotationListener
                ? overworldRotationListener.value
                : new List<IOverworldRotationListener>();
        list.Add(value);
        ReplaceOverworldRotationListener(list);
    }

    /// <summary>
    /// Detaches the component once the list is empty unless removeComponentWhenEmpty is false.
    /// </summary>
    public void RemoveOverworldRotationListener(IOverworldRotationListener value, bool removeComponentWhenEmpty = true) {
        var list = overworldRotationListener.value;
        list.Remove(value);
        if (removeComponentWhenEmpty && list.Count == 0) {
            RemoveOverworldRotationListener();
        } else {
            ReplaceOverworldRotationListener(list);
        }
    }
    /// <summary>
    /// Scale listener component; the last of the five listener blocks with identical shape.
    /// </summary>
    public OverworldScaleListenerComponent overworldScaleListener { get { return (OverworldScaleListenerComponent)GetComponent(OverworldComponentsLookup.OverworldScaleListener); } }

    public bool hasOverworldScaleListener { get { return HasComponent(OverworldComponentsLookup.OverworldScaleListener); } }

    public void AddOverworldScaleListener(System.Collections.Generic.List<IOverworldScaleListener> newValue) {
        var index = OverworldComponentsLookup.OverworldScaleListener;
        var component = (OverworldScaleListenerComponent)CreateComponent(index, typeof(OverworldScaleListenerComponent));
        component.value = newValue;
        AddComponent(index, component);
    }

    public void ReplaceOverworldScaleListener(System.Collections.Generic.List<IOverworldScaleListener> newValue) {
        var index = OverworldComponentsLookup.OverworldScaleListener;
        var component = (OverworldScaleListenerComponent)CreateComponent(index, typeof(OverworldScaleListenerComponent));
        component.value = newValue;
        ReplaceComponent(index, component);
    }

    public void RemoveOverworldScaleListener() {
        RemoveComponent(OverworldComponentsLookup.OverworldScaleListener);
    }

    /// <summary>
    /// Shares the stored list in place, as with the other listener helpers.
    /// </summary>
    public void AddOverworldScaleListener(IOverworldScaleListener value) {
        var list = hasOverworldScaleListener
                ? overworldScaleListener.value
                : new List<IOverworldScaleListener>();
        list.Add(value);
        ReplaceOverworldScaleListener(list);
    }

    /// <summary>
    /// Reads the component without a has-check, so it must only be called once a scale listener has
    /// been added.
    /// </summary>
    public void RemoveOverworldScaleListener(IOverworldScaleListener value, bool removeComponentWhenEmpty = true) {
        var list = overworldScaleListener.value;
        list.Remove(value);
        if (removeComponentWhenEmpty && list.Count == 0) {
            RemoveOverworldScaleListener();
        } else {
            ReplaceOverworldScaleListener(list);
        }
    }
    /// <summary>
    /// Holds a reference to a PhantomBrigade.Overworld.View.OverworldView object in its view field.
    /// </summary>
    public OverworldViewComponent overworldView { get { return (OverworldViewComponent)GetComponent(OverworldComponentsLookup.OverworldView); } }

    public bool hasOverworldView { get { return HasComponent(OverworldComponentsLookup.OverworldView); } }

    /// <summary>
    /// Stores the view reference as given; a null view is not rejected here.
    /// </summary>
    public void AddOverworldView(PhantomBrigade.Overworld.View.OverworldView newView) {
        var index = OverworldComponentsLookup.OverworldView;
        var component = (OverworldViewComponent)CreateComponent(index, typeof(OverworldViewComponent));
        component.view = newView;
        AddComponent(index, component);
    }

    /// <summary>
    /// Points the slot at a different view object, adding the component if it was absent.
    /// </summary>
    public void ReplaceOverworldView(PhantomBrigade.Overworld.View.OverworldView newView) {
        var index = OverworldComponentsLookup.OverworldView;
        var component = (OverworldViewComponent)CreateComponent(index, typeof(OverworldViewComponent));
        component.view = newView;
        ReplaceComponent(index, component);
    }

    public void RemoveOverworldView() {
        RemoveComponent(OverworldComponentsLookup.OverworldView);
    }

    /// <summary>
    /// Marker property for OverworldViewFromSquad, built like isObservable with
    /// overworldViewFromSquadComponent as the fallback instance.
    /// </summary>
    public bool isOverworldViewFromSquad {
        get { return HasComponent(OverworldComponentsLookup.OverworldViewFromSquad); }
        set {
            // The guard keeps repeated sets of the same value from hitting Entitas add or remove
            // errors.
            if (value != isOverworldViewFromSquad) {
                var index = OverworldComponentsLookup.OverworldViewFromSquad;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                            ? componentPool.Pop()
                            : overworldViewFromSquadComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }
    /// <summary>
    /// Single int i; nothing here bounds it to any range of variants.
    /// </summary>
    public OverworldViewVariantIndex overworldViewVariantIndex { get { return (OverworldViewVariantIndex)GetComponent(OverworldComponentsLookup.OverworldViewVariantIndex); } }

    public bool hasOverworldViewVariantIndex { get { return HasComponent(OverworldComponentsLookup.OverworldViewVariantIndex); } }

    /// <summary>
    /// Negative or out-of-range values are stored unchanged.
    /// </summary>
    public void AddOverworldViewVariantIndex(int newI) {
        var index = OverworldComponentsLookup.OverworldViewVariantIndex;
        var component = (OverworldViewVariantIndex)CreateComponent(index, typeof(OverworldViewVariantIndex));
        component.i = newI;
        AddComponent(index, component);
    }

    public void ReplaceOverworldViewVariantIndex(int newI) {
        var index = OverworldComponentsLookup.OverworldViewVariantIndex;
        var component = (OverworldViewVariantIndex)CreateComponent(index, typeof(OverworldViewVariantIndex));
        component.i = newI;
        ReplaceComponent(index, component);
    }

    public void RemoveOverworldViewVariantIndex() {
        RemoveComponent(OverworldComponentsLookup.OverworldViewVariantIndex);
    }
    /// <summary>
    /// Holds one Vector3 in field v.
    /// </summary>
    public PaintedAbilityTarget paintedAbilityTarget { get { return (PaintedAbilityTarget)GetComponent(OverworldComponentsLookup.PaintedAbilityTarget); } }

    public bool hasPaintedAbilityTarget { get { return HasComponent(OverworldComponentsLookup.PaintedAbilityTarget); } }

    /// <summary>
    /// Vector3 is a struct, so the component keeps its own copy and later changes to the caller's
    /// variable do not reach it.
    /// </summary>
    public void AddPaintedAbilityTarget(Vector3 newV) {
        var index = OverworldComponentsLookup.PaintedAbilityTarget;
        var component = (PaintedAbilityTarget)CreateComponent(index, typeof(PaintedAbilityTarget));
        component.v = newV;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replaces the stored point, adding the component if it was missing.
    /// </summary>
    public void ReplacePaintedAbilityTarget(Vector3 newV) {
        var index = OverworldComponentsLookup.PaintedAbilityTarget;
        var component = (PaintedAbilityTarget)CreateComponent(index, typeof(PaintedAbilityTarget));
        component.v = newV;
        ReplaceComponent(index, component);
    }

    public void RemovePaintedAbilityTarget() {
        RemoveComponent(OverworldComponentsLookup.PaintedAbilityTarget);
    }
    /// <summary>
    /// Parent is stored as an int overworldID rather than an entity reference.
    /// </summary>
    public Parent parent { get { return (Parent)GetComponent(OverworldComponentsLookup.Parent); } }

    public bool hasParent { get { return HasComponent(OverworldComponentsLookup.Parent); } }

    /// <summary>
    /// The id is stored unchecked; whether an entity with that id exists is not verified here.
    /// </summary>
    public void AddParent(int newOverworldID) {
        var index = OverworldComponentsLookup.Parent;
        var component = (Parent)CreateComponent(index, typeof(Parent));
        component.overworldID = newOverworldID;
        AddComponent(index, component);
    }

    public void ReplaceParent(int newOverworldID) {
        var index = OverworldComponentsLookup.Parent;
        var component = (Parent)CreateComponent(index, typeof(Parent));
        component.overworldID = newOverworldID;
        ReplaceComponent(index, component);
    }

    public void RemoveParent() {
        RemoveComponent(OverworldComponentsLookup.Parent);
    }
    /// <summary>
    /// Carries only an int requestUID, the same kind of field held by PathfindingRequest, Path and
    /// PathRequestFailed below.
    /// </summary>
    public PathComplete pathComplete { get { return (PathComplete)GetComponent(OverworldComponentsLookup.PathComplete); } }

    public bool hasPathComplete { get { return HasComponent(OverworldComponentsLookup.PathComplete); } }

    /// <summary>
    /// Stores the id as given; Add throws if a PathComplete is already attached, so repeated
    /// completions go through Replace.
    /// </summary>
    public void AddPathComplete(int newRequestUID) {
        var index = OverworldComponentsLookup.PathComplete;
        var component = (PathComplete)CreateComponent(index, typeof(PathComplete));
        component.requestUID = newRequestUID;
        AddComponent(index, component);
    }

    public void ReplacePathComplete(int newRequestUID) {
        var index = OverworldComponentsLookup.PathComplete;
        var component = (PathComplete)CreateComponent(index, typeof(PathComplete));
        component.requestUID = newRequestUID;
        ReplaceComponent(index, component);
    }

    public void RemovePathComplete() {
        RemoveComponent(OverworldComponentsLookup.PathComplete);
    }
    /// <summary>
    /// Groups the path points, per-segment lengths, total length and the requestUID in one
    /// component.
    /// </summary>
    public Path path { get { return (Path)GetComponent(OverworldComponentsLookup.Path); } }

    public bool hasPath { get { return HasComponent(OverworldComponentsLookup.Path); } }

    /// <summary>
    /// Both lists are stored by reference, and nothing checks that lengthsPerSegment matches
    /// points, e.g. one entry per pair of neighbouring points, or that lengthTotal equals their
    /// sum.
    /// </summary>
    public void AddPath(System.Collections.Generic.List<Vector3> newPoints, System.Collections.Generic.List<float> newLengthsPerSegment, float newLengthTotal, int newRequestUID) {
        var index = OverworldComponentsLookup.Path;
        var component = (Path)CreateComponent(index, typeof(Path));
        component.points = newPoints;
        component.lengthsPerSegment = newLengthsPerSegment;
        component.lengthTotal = newLengthTotal;
        component.requestUID = newRequestUID;
        AddComponent(index, component);
    }

    /// <summary>
    /// All four values are required; the new lists replace the old references outright rather than
    /// being merged.
    /// </summary>
    public void ReplacePath(System.Collections.Generic.List<Vector3> newPoints, System.Collections.Generic.List<float> newLengthsPerSegment, float newLengthTotal, int newRequestUID) {
        var index = OverworldComponentsLookup.Path;
        var component = (Path)CreateComponent(index, typeof(Path));
        component.points = newPoints;
        component.lengthsPerSegment = newLengthsPerSegment;
        component.lengthTotal = newLengthTotal;
        component.requestUID = newRequestUID;
        ReplaceComponent(index, component);
    }

    public void RemovePath() {
        RemoveComponent(OverworldComponentsLookup.Path);
    }
    /// <summary>
    /// Single float f, kept in its own component apart from Path.lengthTotal.
    /// </summary>
    public PathLength pathLength { get { return (PathLength)GetComponent(OverworldComponentsLookup.PathLength); } }

    public bool hasPathLength { get { return HasComponent(OverworldComponentsLookup.PathLength); } }

    /// <summary>
    /// Zero or negative lengths are stored unchanged.
    /// </summary>
    public void AddPathLength(float newF) {
        var index = OverworldComponentsLookup.PathLength;
        var component = (PathLength)CreateComponent(index, typeof(PathLength));
        component.f = newF;
        AddComponent(index, component);
    }

    public void ReplacePathLength(float newF) {
        var index = OverworldComponentsLookup.PathLength;
        var component = (PathLength)CreateComponent(index, typeof(PathLength));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemovePathLength() {
        RemoveComponent(OverworldComponentsLookup.PathLength);
    }
    /// <summary>
    /// Carries the requestUID of a failed request, matching the int field in PathfindingRequest.
    /// </summary>
    public PathRequestFailed pathRequestFailed { get { return (PathRequestFailed)GetComponent(OverworldComponentsLookup.PathRequestFailed); } }

    public bool hasPathRequestFailed { get { return HasComponent(OverworldComponentsLookup.PathRequestFailed); } }

    /// <summary>
    /// Add throws under Entitas rules if a failure marker is already attached.
    /// </summary>
    public void AddPathRequestFailed(int newRequestUID) {
        var index = OverworldComponentsLookup.PathRequestFailed;
        var component = (PathRequestFailed)CreateComponent(index, typeof(PathRequestFailed));
        component.requestUID = newRequestUID;
        AddComponent(index, component);
    }

    public void ReplacePathRequestFailed(int newRequestUID) {
        var index = OverworldComponentsLookup.PathRequestFailed;
        var component = (PathRequestFailed)CreateComponent(index, typeof(PathRequestFailed));
        component.requestUID = newRequestUID;
        ReplaceComponent(index, component);
    }

    public void RemovePathRequestFailed() {
        RemoveComponent(OverworldComponentsLookup.PathRequestFailed);
    }
    /// <summary>
    /// Holds a reference to an AstarPath object from the A* Pathfinding Project library.
    /// </summary>
    public PathfindingLink pathfindingLink { get { return (PathfindingLink)GetComponent(OverworldComponentsLookup.PathfindingLink); } }

    public bool hasPathfindingLink { get { return HasComponent(OverworldComponentsLookup.PathfindingLink); } }

    /// <summary>
    /// The reference is stored as passed; a null pathfinder is not rejected here.
    /// </summary>
    public void AddPathfindingLink(AstarPath newPathfinder) {
        var index = OverworldComponentsLookup.PathfindingLink;
        var component = (PathfindingLink)CreateComponent(index, typeof(PathfindingLink));
        component.pathfinder = newPathfinder;
        AddComponent(index, component);
    }

    public void ReplacePathfindingLink(AstarPath newPathfinder) {
        var index = OverworldComponentsLookup.PathfindingLink;
        var component = (PathfindingLink)CreateComponent(index, typeof(PathfindingLink));
        component.pathfinder = newPathfinder;
        ReplaceComponent(index, component);
    }

    public void RemovePathfindingLink() {
        RemoveComponent(OverworldComponentsLookup.PathfindingLink);
    }
    /// <summary>
    /// Groups a start point, an end point and an int requestUID.
    /// </summary>
    public PathfindingRequest pathfindingRequest { get { return (PathfindingRequest)GetComponent(OverworldComponentsLookup.PathfindingRequest); } }

    public bool hasPathfindingRequest { get { return HasComponent(OverworldComponentsLookup.PathfindingRequest); } }

    /// <summary>
    /// Both Vector3 values are copied into the component; requestUID is stored unchanged, with no
    /// uniqueness check.
    /// </summary>
    public void AddPathfindingRequest(Vector3 newStartPoint, Vector3 newEndPoint, int newRequestUID) {
        var index = OverworldComponentsLookup.PathfindingRequest;
        var component = (PathfindingRequest)CreateComponent(index, typeof(PathfindingRequest));
        component.startPoint = newStartPoint;
        component.endPoint = newEndPoint;
        component.requestUID = newRequestUID;
        AddComponent(index, component);
    }

    /// <summary>
    /// Supplying a new requestUID here replaces the whole request at once, start and end points
    /// included.
    /// </summary>
    public void ReplacePathfindingRequest(Vector3 newStartPoint, Vector3 newEndPoint, int newRequestUID) {
        var index = OverworldComponentsLookup.PathfindingRequest;
        var component = (PathfindingRequest)CreateComponent(index, typeof(PathfindingRequest));
        component.startPoint = newStartPoint;
        component.endPoint = newEndPoint;
        component.requestUID = newRequestUID;
        ReplaceComponent(index, component);
    }

    public void RemovePathfindingRequest() {
        RemoveComponent(OverworldComponentsLookup.PathfindingRequest);
    }
    /// <summary>
    /// Getter for the PathfindingSeeker component; like the others, it throws if read while absent.
    /// </summary>
    public PathfindingSeeker pathfindingSeeker { get { return (PathfindingSeeker)GetComponent(OverworldComponentsLookup.PathfindingSeeker); } }

    /// <summary>
    /// Query to check before reading pathfindingSeeker.
    /// </summary>
    public bool hasPathfindingSeeker { get { return HasComponent(OverworldComponentsLookup.PathfindingSeeker); } }
}
