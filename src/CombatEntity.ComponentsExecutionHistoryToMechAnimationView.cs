public sealed partial class CombatEntity {

    /// <summary>
    /// Builds an ExecutionHistory component holding both the flags and the values, then attaches it
    /// with AddComponent. Use ReplaceExecutionHistory when the entity may already carry this kind,
    /// because this method always goes through AddComponent rather than ReplaceComponent.
    /// </summary>
    public void AddExecutionHistory(PhantomBrigade.Combat.Components.ExecutionHistoryFlags newFlags, PhantomBrigade.Combat.Components.ExecutionHistoryValues newValues) {
        // The index is read once into a local so that CreateComponent and AddComponent receive the
        // same slot. If the two calls used different indices, the object would be built for one
        // kind and stored under another.
        var index = CombatComponentsLookup.ExecutionHistory;
        // CreateComponent receives both the slot index and the concrete type, and its result is
        // cast to ExecutionHistory. If the index and the type did not match, the cast would throw
        // an InvalidCastException at this line.
        var component = (PhantomBrigade.Combat.Components.ExecutionHistory)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.ExecutionHistory));
        component.flags = newFlags;
        component.values = newValues;
        // Both fields are assigned before AddComponent runs, so the object is already complete
        // when the entity takes it.
        AddComponent(index, component);
    }

    /// <summary>
    /// Follows the same steps as AddExecutionHistory but ends in ReplaceComponent. A newly created
    /// component is filled and passed in; the held one is not edited field by field. For that
    /// reason both flags and values must be supplied even when only one of them changes.
    /// </summary>
    public void ReplaceExecutionHistory(PhantomBrigade.Combat.Components.ExecutionHistoryFlags newFlags, PhantomBrigade.Combat.Components.ExecutionHistoryValues newValues) {
        var index = CombatComponentsLookup.ExecutionHistory;
        var component = (PhantomBrigade.Combat.Components.ExecutionHistory)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.ExecutionHistory));
        component.flags = newFlags;
        component.values = newValues;
        // The new component goes to the same slot index that AddExecutionHistory and
        // RemoveExecutionHistory use.
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Detaches by slot index alone; no component object is created or read.
    /// </summary>
    public void RemoveExecutionHistory() {
        RemoveComponent(CombatComponentsLookup.ExecutionHistory);
    }

    /// <summary>
    /// Looks up the Facing slot and casts the stored object to FacingComponent. The getter does no
    /// presence check of its own, so test hasFacing first when the component may be missing.
    /// </summary>
    public PhantomBrigade.Components.FacingComponent facing { get { return (PhantomBrigade.Components.FacingComponent)GetComponent(CombatComponentsLookup.Facing); } }

    /// <summary>
    /// Reports presence only. It shares its index with the getter, AddFacing, ReplaceFacing and
    /// RemoveFacing, so all five always refer to the same slot.
    /// </summary>
    public bool hasFacing { get { return HasComponent(CombatComponentsLookup.Facing); } }

    /// <summary>
    /// Vector3 is a struct, so newV is copied into v. Later changes to the caller's variable do not
    /// reach the component.
    /// </summary>
    public void AddFacing(UnityEngine.Vector3 newV) {
        var index = CombatComponentsLookup.Facing;
        var component = (PhantomBrigade.Components.FacingComponent)CreateComponent(index, typeof(PhantomBrigade.Components.FacingComponent));
        component.v = newV;
        AddComponent(index, component);
    }

    /// <summary>
    /// There is no per-axis setter; the whole vector is supplied. For example, ReplaceFacing(new
    /// Vector3(0, 0, 1)) swaps in a component whose v is (0, 0, 1), whatever the old direction was.
    /// </summary>
    public void ReplaceFacing(UnityEngine.Vector3 newV) {
        var index = CombatComponentsLookup.Facing;
        var component = (PhantomBrigade.Components.FacingComponent)CreateComponent(index, typeof(PhantomBrigade.Components.FacingComponent));
        component.v = newV;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Drops the Facing slot; hasFacing returns false afterwards.
    /// </summary>
    public void RemoveFacing() {
        RemoveComponent(CombatComponentsLookup.Facing);
    }

    /// <summary>
    /// The four flight fields live in one component. Reading them through a single access to
    /// flightInfo gives values that were all written by the same Add or Replace call.
    /// </summary>
    public PhantomBrigade.Combat.Components.FlightInfo flightInfo { get { return (PhantomBrigade.Combat.Components.FlightInfo)GetComponent(CombatComponentsLookup.FlightInfo); } }

    public bool hasFlightInfo { get { return HasComponent(CombatComponentsLookup.FlightInfo); } }

    /// <summary>
    /// All four values are written into a single new component before AddComponent, so time,
    /// distance, origin and last position are attached together. The two Vector3 arguments are
    /// copied.
    /// </summary>
    public void AddFlightInfo(float newTime, float newDistance, UnityEngine.Vector3 newOrigin, UnityEngine.Vector3 newPositionLast) {
        var index = CombatComponentsLookup.FlightInfo;
        var component = (PhantomBrigade.Combat.Components.FlightInfo)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.FlightInfo));
        component.time = newTime;
        component.distance = newDistance;
        component.origin = newOrigin;
        component.positionLast = newPositionLast;
        AddComponent(index, component);
    }

    /// <summary>
    /// Takes every field, so updating one means passing the current values of the others. For
    /// example, ReplaceFlightInfo(flightInfo.time + dt, flightInfo.distance, flightInfo.origin,
    /// flightInfo.positionLast) with time 1.5 and dt 0.25 stores 1.75 and keeps the other three
    /// values.
    /// </summary>
    public void ReplaceFlightInfo(float newTime, float newDistance, UnityEngine.Vector3 newOrigin, UnityEngine.Vector3 newPositionLast) {
        var index = CombatComponentsLookup.FlightInfo;
        var component = (PhantomBrigade.Combat.Components.FlightInfo)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.FlightInfo));
        component.time = newTime;
        component.distance = newDistance;
        component.origin = newOrigin;
        component.positionLast = newPositionLast;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Removes the whole flight record at once; the four fields cannot be removed separately.
    /// </summary>
    public void RemoveFlightInfo() {
        RemoveComponent(CombatComponentsLookup.FlightInfo);
    }

    /// <summary>
    /// Casts whatever sits in the FragmentationTime slot. Check hasFragmentationTime first when
    /// absence is possible.
    /// </summary>
    public PhantomBrigade.Combat.Components.FragmentationTime fragmentationTime { get { return (PhantomBrigade.Combat.Components.FragmentationTime)GetComponent(CombatComponentsLookup.FragmentationTime); } }

    public bool hasFragmentationTime { get { return HasComponent(CombatComponentsLookup.FragmentationTime); } }

    /// <summary>
    /// Stores the single float f. No range check is made, so negative or NaN values are kept as
    /// given.
    /// </summary>
    public void AddFragmentationTime(float newF) {
        var index = CombatComponentsLookup.FragmentationTime;
        var component = (PhantomBrigade.Combat.Components.FragmentationTime)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.FragmentationTime));
        component.f = newF;
        AddComponent(index, component);
    }

    /// <summary>
    /// Sets f to newF outright rather than adjusting the current value.
    /// </summary>
    public void ReplaceFragmentationTime(float newF) {
        var index = CombatComponentsLookup.FragmentationTime;
        var component = (PhantomBrigade.Combat.Components.FragmentationTime)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.FragmentationTime));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveFragmentationTime() {
        RemoveComponent(CombatComponentsLookup.FragmentationTime);
    }

    /// <summary>
    /// Returns the HeatComponent stored at the Heat slot; its one field is f.
    /// </summary>
    public PhantomBrigade.Combat.Components.HeatComponent heat { get { return (PhantomBrigade.Combat.Components.HeatComponent)GetComponent(CombatComponentsLookup.Heat); } }

    public bool hasHeat { get { return HasComponent(CombatComponentsLookup.Heat); } }

    /// <summary>
    /// Attaches a new HeatComponent with f set to newF. Use ReplaceHeat instead when the entity may
    /// already have heat.
    /// </summary>
    public void AddHeat(float newF) {
        var index = CombatComponentsLookup.Heat;
        var component = (PhantomBrigade.Combat.Components.HeatComponent)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.HeatComponent));
        component.f = newF;
        AddComponent(index, component);
    }

    /// <summary>
    /// Stores newF as given and does not add it to the old value. To raise heat from 20 by 5, pass
    /// heat.f + 5, which gives 25; passing 5 would leave heat at 5.
    /// </summary>
    public void ReplaceHeat(float newF) {
        var index = CombatComponentsLookup.Heat;
        var component = (PhantomBrigade.Combat.Components.HeatComponent)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.HeatComponent));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveHeat() {
        RemoveComponent(CombatComponentsLookup.Heat);
    }

    /// <summary>
    /// A flag with no data: having the Hidden component is the value itself. The getter reports
    /// presence, and the setter adds or removes the component.
    /// </summary>
    public bool isHidden {
        get { return HasComponent(CombatComponentsLookup.Hidden); }
        set {
            // The guard makes repeated writes do nothing. Setting true on an already hidden entity
            // skips AddComponent, and setting false on a visible one skips RemoveComponent, so
            // neither call is made on a slot in the wrong state.
            if (value != isHidden) {
                var index = CombatComponentsLookup.Hidden;
                if (value) {
                    // Gets the pool kept for this slot index so that a component object stored
                    // there earlier can be reused.
                    var componentPool = GetComponentPool(index);
                    // Pops a pooled object when the pool has one, otherwise falls back to the
                    // hiddenComponent instance. No field is written on either object, so they are
                    // interchangeable.
                    var component = componentPool.Count > 0
                        ? componentPool.Pop()
                        : hiddenComponent;

                    // Attaches the component after the value check, so this line is reached only
                    // when the entity was not hidden before.
                    AddComponent(index, component);
                } else {
                    // Reached only when the entity was hidden and value is false.
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Returns the HitAnimationVector component, whose single field is the vector v.
    /// </summary>
    public PhantomBrigade.Combat.Components.HitAnimationVector hitAnimationVector { get { return (PhantomBrigade.Combat.Components.HitAnimationVector)GetComponent(CombatComponentsLookup.HitAnimationVector); } }

    public bool hasHitAnimationVector { get { return HasComponent(CombatComponentsLookup.HitAnimationVector); } }

    /// <summary>
    /// Copies newV into v and attaches a fresh HitAnimationVector component.
    /// </summary>
    public void AddHitAnimationVector(UnityEngine.Vector3 newV) {
        var index = CombatComponentsLookup.HitAnimationVector;
        var component = (PhantomBrigade.Combat.Components.HitAnimationVector)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.HitAnimationVector));
        component.v = newV;
        AddComponent(index, component);
    }

    /// <summary>
    /// Swaps in a new component whose v is newV; the previous vector is not blended or combined
    /// with it.
    /// </summary>
    public void ReplaceHitAnimationVector(UnityEngine.Vector3 newV) {
        var index = CombatComponentsLookup.HitAnimationVector;
        var component = (PhantomBrigade.Combat.Components.HitAnimationVector)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.HitAnimationVector));
        component.v = newV;
        ReplaceComponent(index, component);
    }

    public void RemoveHitAnimationVector() {
        RemoveComponent(CombatComponentsLookup.HitAnimationVector);
    }

    /// <summary>
    /// The component holds a string-to-float dictionary in s. The getter returns that component, so
    /// s gives the caller the stored dictionary object.
    /// </summary>
    public PhantomBrigade.Combat.Components.HitDirectionModifiers hitDirectionModifiers { get { return (PhantomBrigade.Combat.Components.HitDirectionModifiers)GetComponent(CombatComponentsLookup.HitDirectionModifiers); } }

    public bool hasHitDirectionModifiers { get { return HasComponent(CombatComponentsLookup.HitDirectionModifiers); } }

    /// <summary>
    /// Dictionary is a reference type, so s holds the caller's own dictionary rather than a copy.
    /// Later edits to that dictionary show through hitDirectionModifiers.s. Null is stored without
    /// any check.
    /// </summary>
    public void AddHitDirectionModifiers(System.Collections.Generic.Dictionary<string, float> newS) {
        var index = CombatComponentsLookup.HitDirectionModifiers;
        var component = (PhantomBrigade.Combat.Components.HitDirectionModifiers)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.HitDirectionModifiers));
        // Assigns the reference only; no entries are copied or validated.
        component.s = newS;
        AddComponent(index, component);
    }

    /// <summary>
    /// Even when passed the same dictionary object that is already stored, this builds a new
    /// component and goes through ReplaceComponent.
    /// </summary>
    public void ReplaceHitDirectionModifiers(System.Collections.Generic.Dictionary<string, float> newS) {
        var index = CombatComponentsLookup.HitDirectionModifiers;
        var component = (PhantomBrigade.Combat.Components.HitDirectionModifiers)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.HitDirectionModifiers));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    public void RemoveHitDirectionModifiers() {
        RemoveComponent(CombatComponentsLookup.HitDirectionModifiers);
    }

    /// <summary>
    /// Returns the Id component for this entity; its value is in the field id.
    /// </summary>
    public PhantomBrigade.Components.Id id { get { return (PhantomBrigade.Components.Id)GetComponent(CombatComponentsLookup.Id); } }

    public bool hasId { get { return HasComponent(CombatComponentsLookup.Id); } }

    /// <summary>
    /// Stores newId as given. Nothing here checks that the number is unused by other entities.
    /// </summary>
    public void AddId(int newId) {
        var index = CombatComponentsLookup.Id;
        var component = (PhantomBrigade.Components.Id)CreateComponent(index, typeof(PhantomBrigade.Components.Id));
        component.id = newId;
        AddComponent(index, component);
    }

    /// <summary>
    /// Overwrites the id with newId while keeping the same slot index.
    /// </summary>
    public void ReplaceId(int newId) {
        var index = CombatComponentsLookup.Id;
        var component = (PhantomBrigade.Components.Id)CreateComponent(index, typeof(PhantomBrigade.Components.Id));
        component.id = newId;
        ReplaceComponent(index, component);
    }

    public void RemoveId() {
        RemoveComponent(CombatComponentsLookup.Id);
    }

    /// <summary>
    /// Returns the IdlingTimer component, holding the single float f.
    /// </summary>
    public PhantomBrigade.Combat.Components.IdlingTimer idlingTimer { get { return (PhantomBrigade.Combat.Components.IdlingTimer)GetComponent(CombatComponentsLookup.IdlingTimer); } }

    public bool hasIdlingTimer { get { return HasComponent(CombatComponentsLookup.IdlingTimer); } }

    /// <summary>
    /// Starts the timer record with f set to newF; the value is stored as is.
    /// </summary>
    public void AddIdlingTimer(float newF) {
        var index = CombatComponentsLookup.IdlingTimer;
        var component = (PhantomBrigade.Combat.Components.IdlingTimer)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.IdlingTimer));
        component.f = newF;
        AddComponent(index, component);
    }

    /// <summary>
    /// Writes newF over the timer value. Any counting up or down is done by the caller computing
    /// the new value before this call.
    /// </summary>
    public void ReplaceIdlingTimer(float newF) {
        var index = CombatComponentsLookup.IdlingTimer;
        var component = (PhantomBrigade.Combat.Components.IdlingTimer)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.IdlingTimer));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveIdlingTimer() {
        RemoveComponent(CombatComponentsLookup.IdlingTimer);
    }

    /// <summary>
    /// Returns the ImpactSound component, holding a string in s.
    /// </summary>
    public PhantomBrigade.Combat.Components.ImpactSound impactSound { get { return (PhantomBrigade.Combat.Components.ImpactSound)GetComponent(CombatComponentsLookup.ImpactSound); } }

    public bool hasImpactSound { get { return HasComponent(CombatComponentsLookup.ImpactSound); } }

    /// <summary>
    /// The string is stored as passed; null or empty values are accepted here without a check.
    /// </summary>
    public void AddImpactSound(string newS) {
        var index = CombatComponentsLookup.ImpactSound;
        var component = (PhantomBrigade.Combat.Components.ImpactSound)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.ImpactSound));
        component.s = newS;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replaces the stored sound string with newS.
    /// </summary>
    public void ReplaceImpactSound(string newS) {
        var index = CombatComponentsLookup.ImpactSound;
        var component = (PhantomBrigade.Combat.Components.ImpactSound)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.ImpactSound));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    public void RemoveImpactSound() {
        RemoveComponent(CombatComponentsLookup.ImpactSound);
    }

    /// <summary>
    /// Flag component: its presence alone is the value. It follows the same guarded add and remove
    /// pattern as isHidden.
    /// </summary>
    public bool isImpactSplash {
        get { return HasComponent(CombatComponentsLookup.ImpactSplash); }
        set {
            // Writing the value the entity already has makes no AddComponent or RemoveComponent
            // call.
            if (value != isImpactSplash) {
                var index = CombatComponentsLookup.ImpactSplash;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    // Reuses a pooled object for this slot when one is available, otherwise uses
                    // the impactSplashComponent instance.
                    var component = componentPool.Count > 0
                        ? componentPool.Pop()
                        : impactSplashComponent;

                    // Attaches the component only after the guard has confirmed it was absent.
                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Flag property using the same guarded pattern, with impactSplashOnDamageComponent as the
    /// fallback instance.
    /// </summary>
    public bool ImpactSplashOnDamage {
        get { return HasComponent(CombatComponentsLookup.ImpactSplashOnDamage); }
        set {
            // The comparison with the current presence state turns a repeated true or false into a
            // no-op.
            if (value != ImpactSplashOnDamage) {
                var index = CombatComponentsLookup.ImpactSplashOnDamage;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    // Takes a pooled object for this slot when the pool is not empty; no fields
                    // are set on whichever object is chosen.
                    var component = componentPool.Count > 0
                        ? componentPool.Pop()
                        : impactSplashOnDamageComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Returns the InflictedBuildup component, which holds one key and one amount. The entity
    /// therefore carries a single buildup pair at a time.
    /// </summary>
    public PhantomBrigade.Combat.Components.InflictedBuildup inflictedBuildup { get { return (PhantomBrigade.Combat.Components.InflictedBuildup)GetComponent(CombatComponentsLookup.InflictedBuildup); } }

    public bool hasInflictedBuildup { get { return HasComponent(CombatComponentsLookup.InflictedBuildup); } }

    /// <summary>
    /// Attaches key and amount together. The key string is stored as given.
    /// </summary>
    public void AddInflictedBuildup(string newKey, float newAmount) {
        var index = CombatComponentsLookup.InflictedBuildup;
        var component = (PhantomBrigade.Combat.Components.InflictedBuildup)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.InflictedBuildup));
        component.key = newKey;
        component.amount = newAmount;
        AddComponent(index, component);
    }

    /// <summary>
    /// Overwrites both fields. To raise the amount under the same key, pass the key again, for
    /// example ReplaceInflictedBuildup(inflictedBuildup.key, inflictedBuildup.amount + 10), which
    /// turns 30 into 40. Passing a different key replaces the old pair rather than adding a second
    /// one.
    /// </summary>
    public void ReplaceInflictedBuildup(string newKey, float newAmount) {
        var index = CombatComponentsLookup.InflictedBuildup;
        var component = (PhantomBrigade.Combat.Components.InflictedBuildup)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.InflictedBuildup));
        component.key = newKey;
        component.amount = newAmount;
        ReplaceComponent(index, component);
    }

    public void RemoveInflictedBuildup() {
        RemoveComponent(CombatComponentsLookup.InflictedBuildup);
    }

    /// <summary>
    /// Returns the InflictedConcussion component, holding the single float f.
    /// </summary>
    public PhantomBrigade.Combat.Components.InflictedConcussion inflictedConcussion { get { return (PhantomBrigade.Combat.Components.InflictedConcussion)GetComponent(CombatComponentsLookup.InflictedConcussion); } }

    public bool hasInflictedConcussion { get { return HasComponent(CombatComponentsLookup.InflictedConcussion); } }

    /// <summary>
    /// Stores the concussion amount newF; no range check is made.
    /// </summary>
    public void AddInflictedConcussion(float newF) {
        var index = CombatComponentsLookup.InflictedConcussion;
        var component = (PhantomBrigade.Combat.Components.InflictedConcussion)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.InflictedConcussion));
        component.f = newF;
        AddComponent(index, component);
    }

    /// <summary>
    /// Sets f to newF; it is not added to the earlier value.
    /// </summary>
    public void ReplaceInflictedConcussion(float newF) {
        var index = CombatComponentsLookup.InflictedConcussion;
        var component = (PhantomBrigade.Combat.Components.InflictedConcussion)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.InflictedConcussion));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveInflictedConcussion() {
        RemoveComponent(CombatComponentsLookup.InflictedConcussion);
    }

    /// <summary>
    /// Returns the InflictedDamage component, holding the single float f.
    /// </summary>
    public PhantomBrigade.Combat.Components.InflictedDamage inflictedDamage { get { return (PhantomBrigade.Combat.Components.InflictedDamage)GetComponent(CombatComponentsLookup.InflictedDamage); } }

    public bool hasInflictedDamage { get { return HasComponent(CombatComponentsLookup.InflictedDamage); } }

    /// <summary>
    /// Attaches a new InflictedDamage component with f equal to newF.
    /// </summary>
    public void AddInflictedDamage(float newF) {
        var index = CombatComponentsLookup.InflictedDamage;
        var component = (PhantomBrigade.Combat.Components.InflictedDamage)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.InflictedDamage));
        component.f = newF;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replaces the damage value outright. Adding 15 to a stored 40 requires passing
    /// inflictedDamage.f + 15, which gives 55.
    /// </summary>
    public void ReplaceInflictedDamage(float newF) {
        var index = CombatComponentsLookup.InflictedDamage;
        var component = (PhantomBrigade.Combat.Components.InflictedDamage)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.InflictedDamage));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveInflictedDamage() {
        RemoveComponent(CombatComponentsLookup.InflictedDamage);
    }

    /// <summary>
    /// Flag property. Its presence is kept as a separate component from InflictedDamage, so it can
    /// be set or cleared without touching the damage value.
    /// </summary>
    public bool isInflictedDamageNormalized {
        get { return HasComponent(CombatComponentsLookup.InflictedDamageNormalized); }
        set {
            // Skips the add or remove when the requested state already holds.
            if (value != isInflictedDamageNormalized) {
                var index = CombatComponentsLookup.InflictedDamageNormalized;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    // Uses a pooled object if one exists, otherwise the
                    // inflictedDamageNormalizedComponent instance.
                    var component = componentPool.Count > 0
                        ? componentPool.Pop()
                        : inflictedDamageNormalizedComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Returns the InflictedHeat component, holding the single float f.
    /// </summary>
    public PhantomBrigade.Combat.Components.InflictedHeat inflictedHeat { get { return (PhantomBrigade.Combat.Components.InflictedHeat)GetComponent(CombatComponentsLookup.InflictedHeat); } }

    public bool hasInflictedHeat { get { return HasComponent(CombatComponentsLookup.InflictedHeat); } }

    /// <summary>
    /// Stores newF as the heat amount in a new component.
    /// </summary>
    public void AddInflictedHeat(float newF) {
        var index = CombatComponentsLookup.InflictedHeat;
        var component = (PhantomBrigade.Combat.Components.InflictedHeat)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.InflictedHeat));
        component.f = newF;
        AddComponent(index, component);
    }

    /// <summary>
    /// Overwrites the inflicted heat with newF.
    /// </summary>
    public void ReplaceInflictedHeat(float newF) {
        var index = CombatComponentsLookup.InflictedHeat;
        var component = (PhantomBrigade.Combat.Components.InflictedHeat)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.InflictedHeat));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveInflictedHeat() {
        RemoveComponent(CombatComponentsLookup.InflictedHeat);
    }

    /// <summary>
    /// Returns the InflictedImpact component, holding the single float f.
    /// </summary>
    public PhantomBrigade.Combat.Components.InflictedImpact inflictedImpact { get { return (PhantomBrigade.Combat.Components.InflictedImpact)GetComponent(CombatComponentsLookup.InflictedImpact); } }

    public bool hasInflictedImpact { get { return HasComponent(CombatComponentsLookup.InflictedImpact); } }

    /// <summary>
    /// Attaches a new InflictedImpact component with f set to newF.
    /// </summary>
    public void AddInflictedImpact(float newF) {
        var index = CombatComponentsLookup.InflictedImpact;
        var component = (PhantomBrigade.Combat.Components.InflictedImpact)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.InflictedImpact));
        component.f = newF;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replaces the impact value; the earlier value is not kept.
    /// </summary>
    public void ReplaceInflictedImpact(float newF) {
        var index = CombatComponentsLookup.InflictedImpact;
        var component = (PhantomBrigade.Combat.Components.InflictedImpact)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.InflictedImpact));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveInflictedImpact() {
        RemoveComponent(CombatComponentsLookup.InflictedImpact);
    }

    /// <summary>
    /// Returns the InflictedStagger component, holding the single float f.
    /// </summary>
    public PhantomBrigade.Combat.Components.InflictedStagger inflictedStagger { get { return (PhantomBrigade.Combat.Components.InflictedStagger)GetComponent(CombatComponentsLookup.InflictedStagger); } }

    public bool hasInflictedStagger { get { return HasComponent(CombatComponentsLookup.InflictedStagger); } }

    /// <summary>
    /// Stores the stagger amount newF without a range check.
    /// </summary>
    public void AddInflictedStagger(float newF) {
        var index = CombatComponentsLookup.InflictedStagger;
        var component = (PhantomBrigade.Combat.Components.InflictedStagger)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.InflictedStagger));
        component.f = newF;
        AddComponent(index, component);
    }

    /// <summary>
    /// Overwrites the stagger value with newF.
    /// </summary>
    public void ReplaceInflictedStagger(float newF) {
        var index = CombatComponentsLookup.InflictedStagger;
        var component = (PhantomBrigade.Combat.Components.InflictedStagger)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.InflictedStagger));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveInflictedStagger() {
        RemoveComponent(CombatComponentsLookup.InflictedStagger);
    }

    /// <summary>
    /// Holds a started flag together with the final position and final direction.
    /// </summary>
    public PhantomBrigade.Combat.Components.LandingData landingData { get { return (PhantomBrigade.Combat.Components.LandingData)GetComponent(CombatComponentsLookup.LandingData); } }

    public bool hasLandingData { get { return HasComponent(CombatComponentsLookup.LandingData); } }

    /// <summary>
    /// All three fields are set before attaching. The Vector3 arguments are copied, so later
    /// changes to the caller's vectors do not affect the stored ones.
    /// </summary>
    public void AddLandingData(bool newStarted, UnityEngine.Vector3 newPositionFinal, UnityEngine.Vector3 newDirectionFinal) {
        var index = CombatComponentsLookup.LandingData;
        var component = (PhantomBrigade.Combat.Components.LandingData)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.LandingData));
        component.started = newStarted;
        component.positionFinal = newPositionFinal;
        component.directionFinal = newDirectionFinal;
        AddComponent(index, component);
    }

    /// <summary>
    /// Every field must be given. Flipping started to true while keeping the targets means passing
    /// landingData.positionFinal and landingData.directionFinal back in.
    /// </summary>
    public void ReplaceLandingData(bool newStarted, UnityEngine.Vector3 newPositionFinal, UnityEngine.Vector3 newDirectionFinal) {
        var index = CombatComponentsLookup.LandingData;
        var component = (PhantomBrigade.Combat.Components.LandingData)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.LandingData));
        component.started = newStarted;
        component.positionFinal = newPositionFinal;
        component.directionFinal = newDirectionFinal;
        ReplaceComponent(index, component);
    }

    public void RemoveLandingData() {
        RemoveComponent(CombatComponentsLookup.LandingData);
    }

    /// <summary>
    /// Holds five values: duration, start position, start direction, and the easing and
    /// convertToAction flags.
    /// </summary>
    public PhantomBrigade.Combat.Components.LandingDataCustom landingDataCustom { get { return (PhantomBrigade.Combat.Components.LandingDataCustom)GetComponent(CombatComponentsLookup.LandingDataCustom); } }

    public bool hasLandingDataCustom { get { return HasComponent(CombatComponentsLookup.LandingDataCustom); } }

    /// <summary>
    /// The five arguments are written into one new component before AddComponent, so it is never
    /// attached half filled.
    /// </summary>
    public void AddLandingDataCustom(float newDuration, UnityEngine.Vector3 newPositionStart, UnityEngine.Vector3 newDirectionStart, bool newEasing, bool newConvertToAction) {
        var index = CombatComponentsLookup.LandingDataCustom;
        var component = (PhantomBrigade.Combat.Components.LandingDataCustom)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.LandingDataCustom));
        component.duration = newDuration;
        component.positionStart = newPositionStart;
        component.directionStart = newDirectionStart;
        component.easing = newEasing;
        component.convertToAction = newConvertToAction;
        AddComponent(index, component);
    }

    /// <summary>
    /// Takes all five fields. To change only the duration, pass the current start position, start
    /// direction, easing and convertToAction read from landingDataCustom.
    /// </summary>
    public void ReplaceLandingDataCustom(float newDuration, UnityEngine.Vector3 newPositionStart, UnityEngine.Vector3 newDirectionStart, bool newEasing, bool newConvertToAction) {
        var index = CombatComponentsLookup.LandingDataCustom;
        var component = (PhantomBrigade.Combat.Components.LandingDataCustom)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.LandingDataCustom));
        component.duration = newDuration;
        component.positionStart = newPositionStart;
        component.directionStart = newDirectionStart;
        component.easing = newEasing;
        component.convertToAction = newConvertToAction;
        ReplaceComponent(index, component);
    }

    public void RemoveLandingDataCustom() {
        RemoveComponent(CombatComponentsLookup.LandingDataCustom);
    }

    /// <summary>
    /// Returns the LastDamagedTime component, holding the single float t.
    /// </summary>
    public PhantomBrigade.Combat.Components.LastDamagedTime lastDamagedTime { get { return (PhantomBrigade.Combat.Components.LastDamagedTime)GetComponent(CombatComponentsLookup.LastDamagedTime); } }

    public bool hasLastDamagedTime { get { return HasComponent(CombatComponentsLookup.LastDamagedTime); } }

    /// <summary>
    /// Stores newT as the time value without any check or conversion.
    /// </summary>
    public void AddLastDamagedTime(float newT) {
        var index = CombatComponentsLookup.LastDamagedTime;
        var component = (PhantomBrigade.Combat.Components.LastDamagedTime)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.LastDamagedTime));
        component.t = newT;
        AddComponent(index, component);
    }

    /// <summary>
    /// Overwrites t. Each Replace call keeps only the newest time.
    /// </summary>
    public void ReplaceLastDamagedTime(float newT) {
        var index = CombatComponentsLookup.LastDamagedTime;
        var component = (PhantomBrigade.Combat.Components.LastDamagedTime)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.LastDamagedTime));
        component.t = newT;
        ReplaceComponent(index, component);
    }

    public void RemoveLastDamagedTime() {
        RemoveComponent(CombatComponentsLookup.LastDamagedTime);
    }

    /// <summary>
    /// Returns the Level component, holding the integer i.
    /// </summary>
    public PhantomBrigade.Combat.Components.Level level { get { return (PhantomBrigade.Combat.Components.Level)GetComponent(CombatComponentsLookup.Level); } }

    public bool hasLevel { get { return HasComponent(CombatComponentsLookup.Level); } }

    /// <summary>
    /// Stores the integer newI. Negative numbers and zero are not rejected here.
    /// </summary>
    public void AddLevel(int newI) {
        var index = CombatComponentsLookup.Level;
        var component = (PhantomBrigade.Combat.Components.Level)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.Level));
        component.i = newI;
        AddComponent(index, component);
    }

    public void ReplaceLevel(int newI) {
        var index = CombatComponentsLookup.Level;
        var component = (PhantomBrigade.Combat.Components.Level)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.Level));
        component.i = newI;
        ReplaceComponent(index, component);
    }

    public void RemoveLevel() {
        RemoveComponent(CombatComponentsLookup.Level);
    }

    /// <summary>
    /// Returns the LocalCenterPoint component, holding the vector v.
    /// </summary>
    public PhantomBrigade.Combat.Components.LocalCenterPoint localCenterPoint { get { return (PhantomBrigade.Combat.Components.LocalCenterPoint)GetComponent(CombatComponentsLookup.LocalCenterPoint); } }

    public bool hasLocalCenterPoint { get { return HasComponent(CombatComponentsLookup.LocalCenterPoint); } }

    /// <summary>
    /// Copies the vector newV into v and attaches a new LocalCenterPoint component.
    /// </summary>
    public void AddLocalCenterPoint(UnityEngine.Vector3 newV) {
        var index = CombatComponentsLookup.LocalCenterPoint;
        var component = (PhantomBrigade.Combat.Components.LocalCenterPoint)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.LocalCenterPoint));
        component.v = newV;
        AddComponent(index, component);
    }

    public void ReplaceLocalCenterPoint(UnityEngine.Vector3 newV) {
        var index = CombatComponentsLookup.LocalCenterPoint;
        var component = (PhantomBrigade.Combat.Components.LocalCenterPoint)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.LocalCenterPoint));
        component.v = newV;
        ReplaceComponent(index, component);
    }

    public void RemoveLocalCenterPoint() {
        RemoveComponent(CombatComponentsLookup.LocalCenterPoint);
    }

    /// <summary>
    /// Returns the MapBounds component, holding the Bounds value b.
    /// </summary>
    public PhantomBrigade.Combat.Components.MapBounds mapBounds { get { return (PhantomBrigade.Combat.Components.MapBounds)GetComponent(CombatComponentsLookup.MapBounds); } }

    public bool hasMapBounds { get { return HasComponent(CombatComponentsLookup.MapBounds); } }

    /// <summary>
    /// UnityEngine.Bounds is a struct, so b receives a copy of newB. Changing the caller's Bounds
    /// afterwards does not affect the entity.
    /// </summary>
    public void AddMapBounds(UnityEngine.Bounds newB) {
        var index = CombatComponentsLookup.MapBounds;
        var component = (PhantomBrigade.Combat.Components.MapBounds)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.MapBounds));
        component.b = newB;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replaces the whole bounds value at once.
    /// </summary>
    public void ReplaceMapBounds(UnityEngine.Bounds newB) {
        var index = CombatComponentsLookup.MapBounds;
        var component = (PhantomBrigade.Combat.Components.MapBounds)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.MapBounds));
        component.b = newB;
        ReplaceComponent(index, component);
    }

    public void RemoveMapBounds() {
        RemoveComponent(CombatComponentsLookup.MapBounds);
    }

    /// <summary>
    /// Returns the MassComponent stored at the Mass slot; its value is in f.
    /// </summary>
    public PhantomBrigade.Combat.Components.MassComponent mass { get { return (PhantomBrigade.Combat.Components.MassComponent)GetComponent(CombatComponentsLookup.Mass); } }

    public bool hasMass { get { return HasComponent(CombatComponentsLookup.Mass); } }

    /// <summary>
    /// Stores newF as the mass. Zero or negative values are accepted here.
    /// </summary>
    public void AddMass(float newF) {
        var index = CombatComponentsLookup.Mass;
        var component = (PhantomBrigade.Combat.Components.MassComponent)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.MassComponent));
        component.f = newF;
        AddComponent(index, component);
    }

    public void ReplaceMass(float newF) {
        var index = CombatComponentsLookup.Mass;
        var component = (PhantomBrigade.Combat.Components.MassComponent)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.MassComponent));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveMass() {
        RemoveComponent(CombatComponentsLookup.Mass);
    }

    /// <summary>
    /// Returns the MechAnimationViewComponent stored at the MechAnimationView slot; its view field
    /// holds the animation view object.
    /// </summary>
    public PhantomBrigade.Combat.Components.MechAnimationViewComponent mechAnimationView { get { return (PhantomBrigade.Combat.Components.MechAnimationViewComponent)GetComponent(CombatComponentsLookup.MechAnimationView); } }

    public bool hasMechAnimationView { get { return HasComponent(CombatComponentsLookup.MechAnimationView); } }

    /// <summary>
    /// Stores a reference to the view object in the component. The CombatMechAnimationView itself
    /// is neither created nor copied here.
    /// </summary>
    public void AddMechAnimationView(PhantomBrigade.Combat.View.CombatMechAnimationView newView) {
        var index = CombatComponentsLookup.MechAnimationView;
        var component = (PhantomBrigade.Combat.Components.MechAnimationViewComponent)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.MechAnimationViewComponent));
        // Only the reference is assigned, so the component and the caller share the same view
        // object.
        component.view = newView;
        AddComponent(index, component);
    }

    /// <summary>
    /// Points the component at newView. The previously referenced view object is not touched by
    /// this call.
    /// </summary>
    public void ReplaceMechAnimationView(PhantomBrigade.Combat.View.CombatMechAnimationView newView) {
        var index = CombatComponentsLookup.MechAnimationView;
        var component = (PhantomBrigade.Combat.Components.MechAnimationViewComponent)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.MechAnimationViewComponent));
        component.view = newView;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Detaches the component from the entity. Nothing here disposes of, hides or destroys the view
    /// object it pointed to.
    /// </summary>
    public void RemoveMechAnimationView() {
        RemoveComponent(CombatComponentsLookup.MechAnimationView);
    }
}
