public sealed partial class CombatEntity {

    /// <summary>
    /// Adds component index 80. Entitas rejects Add when the entity already has this index, so use
    /// ReplaceExecutionHistory when the component may already be present.
    /// </summary>
    public void AddExecutionHistory(PhantomBrigade.Combat.Components.ExecutionHistoryFlags newFlags, PhantomBrigade.Combat.Components.ExecutionHistoryValues newValues) {
        // The index must match the one used by the getter, has-check and Remove for this
        // component. A mismatch would make checks and removal act on a different component.
        var index = 80;
        var component = (PhantomBrigade.Combat.Components.ExecutionHistory)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.ExecutionHistory));
        component.flags = newFlags;
        component.values = newValues;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replace works whether or not the component is present: it adds when missing and swaps the
    /// instance when present, so it is the safe call for per-frame updates.
    /// </summary>
    public void ReplaceExecutionHistory(PhantomBrigade.Combat.Components.ExecutionHistoryFlags newFlags, PhantomBrigade.Combat.Components.ExecutionHistoryValues newValues) {
        var index = 80;
        // A fresh or pooled instance is filled rather than the current one being mutated, so
        // systems that react to the replace see a new component value.
        var component = (PhantomBrigade.Combat.Components.ExecutionHistory)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.ExecutionHistory));
        component.flags = newFlags;
        component.values = newValues;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Entitas rejects removing an index the entity does not have, so guard with a has-check when
    /// presence is uncertain.
    /// </summary>
    public void RemoveExecutionHistory() {
        RemoveComponent(80);
    }

    /// <summary>
    /// Reading this getter on an entity without index 275 fails inside Entitas. Check hasFacing
    /// first.
    /// </summary>
    public PhantomBrigade.Components.FacingComponent facing { get { return (PhantomBrigade.Components.FacingComponent)GetComponent(275); } }

    public bool hasFacing { get { return HasComponent(275); } }

    /// <summary>
    /// Throws through Entitas if facing is already present. ReplaceFacing covers both cases.
    /// </summary>
    public void AddFacing(UnityEngine.Vector3 newV) {
        var index = 275;
        var component = (PhantomBrigade.Components.FacingComponent)CreateComponent(index, typeof(PhantomBrigade.Components.FacingComponent));
        component.v = newV;
        AddComponent(index, component);
    }

    public void ReplaceFacing(UnityEngine.Vector3 newV) {
        var index = 275;
        var component = (PhantomBrigade.Components.FacingComponent)CreateComponent(index, typeof(PhantomBrigade.Components.FacingComponent));
        component.v = newV;
        ReplaceComponent(index, component);
    }

    public void RemoveFacing() {
        RemoveComponent(275);
    }

    /// <summary>
    /// Reading flightInfo without index 81 fails inside Entitas, so check hasFlightInfo first.
    /// </summary>
    public PhantomBrigade.Combat.Components.FlightInfo flightInfo { get { return (PhantomBrigade.Combat.Components.FlightInfo)GetComponent(81); } }

    public bool hasFlightInfo { get { return HasComponent(81); } }

    /// <summary>
    /// All four fields are written before AddComponent, so listeners triggered by the add never see
    /// a half-filled component.
    /// </summary>
    public void AddFlightInfo(float newTime, float newDistance, UnityEngine.Vector3 newOrigin, UnityEngine.Vector3 newPositionLast) {
        var index = 81;
        var component = (PhantomBrigade.Combat.Components.FlightInfo)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.FlightInfo));
        component.time = newTime;
        component.distance = newDistance;
        component.origin = newOrigin;
        component.positionLast = newPositionLast;
        AddComponent(index, component);
    }

    /// <summary>
    /// Every field must be passed on replace, even unchanged ones. The instance comes from
    /// CreateComponent rather than the current component, so an omitted value would not carry over.
    /// </summary>
    public void ReplaceFlightInfo(float newTime, float newDistance, UnityEngine.Vector3 newOrigin, UnityEngine.Vector3 newPositionLast) {
        var index = 81;
        var component = (PhantomBrigade.Combat.Components.FlightInfo)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.FlightInfo));
        component.time = newTime;
        component.distance = newDistance;
        component.origin = newOrigin;
        component.positionLast = newPositionLast;
        ReplaceComponent(index, component);
    }

    public void RemoveFlightInfo() {
        RemoveComponent(81);
    }

    public PhantomBrigade.Combat.Components.FragmentationTime fragmentationTime { get { return (PhantomBrigade.Combat.Components.FragmentationTime)GetComponent(82); } }

    public bool hasFragmentationTime { get { return HasComponent(82); } }

    /// <summary>
    /// Adds index 82. Use ReplaceFragmentationTime if a value may already be set.
    /// </summary>
    public void AddFragmentationTime(float newF) {
        var index = 82;
        var component = (PhantomBrigade.Combat.Components.FragmentationTime)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.FragmentationTime));
        component.f = newF;
        AddComponent(index, component);
    }

    public void ReplaceFragmentationTime(float newF) {
        var index = 82;
        var component = (PhantomBrigade.Combat.Components.FragmentationTime)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.FragmentationTime));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveFragmentationTime() {
        RemoveComponent(82);
    }

    public PhantomBrigade.Combat.Components.HeatComponent heat { get { return (PhantomBrigade.Combat.Components.HeatComponent)GetComponent(83); } }

    public bool hasHeat { get { return HasComponent(83); } }

    /// <summary>
    /// Adds index 83 and fails if heat is already present. Callers that accumulate heat should read
    /// heat.f and pass the sum to ReplaceHeat.
    /// </summary>
    public void AddHeat(float newF) {
        var index = 83;
        var component = (PhantomBrigade.Combat.Components.HeatComponent)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.HeatComponent));
        component.f = newF;
        AddComponent(index, component);
    }

    public void ReplaceHeat(float newF) {
        var index = 83;
        var component = (PhantomBrigade.Combat.Components.HeatComponent)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.HeatComponent));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveHeat() {
        RemoveComponent(83);
    }

    public bool isHidden {
        get { return HasComponent(276); }
        set {
            // The setter only acts when the value changes. Setting true twice would otherwise call
            // AddComponent on an index already present, which Entitas rejects. Setting false on an
            // entity that lacks the flag would call RemoveComponent on a missing index, which
            // Entitas also rejects.
            if (value != isHidden) {
                var index = 276;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    // Reuse a pooled instance if one exists, otherwise fall back to the shared
                    // flag instance. A flag component carries no data, so every entity can hold
                    // the same object without state leaking between them.
                    var component = componentPool.Count > 0
                        ? componentPool.Pop()
                        : hiddenComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Reading without index 84 fails inside Entitas, so check hasHitAnimationVector first.
    /// </summary>
    public PhantomBrigade.Combat.Components.HitAnimationVector hitAnimationVector { get { return (PhantomBrigade.Combat.Components.HitAnimationVector)GetComponent(84); } }

    public bool hasHitAnimationVector { get { return HasComponent(84); } }

    public void AddHitAnimationVector(UnityEngine.Vector3 newV) {
        var index = 84;
        var component = (PhantomBrigade.Combat.Components.HitAnimationVector)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.HitAnimationVector));
        component.v = newV;
        AddComponent(index, component);
    }

    public void ReplaceHitAnimationVector(UnityEngine.Vector3 newV) {
        var index = 84;
        var component = (PhantomBrigade.Combat.Components.HitAnimationVector)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.HitAnimationVector));
        component.v = newV;
        ReplaceComponent(index, component);
    }

    public void RemoveHitAnimationVector() {
        RemoveComponent(84);
    }

    public PhantomBrigade.Combat.Components.HitDirectionModifiers hitDirectionModifiers { get { return (PhantomBrigade.Combat.Components.HitDirectionModifiers)GetComponent(85); } }

    public bool hasHitDirectionModifiers { get { return HasComponent(85); } }

    /// <summary>
    /// The dictionary is stored by reference, not copied. Later changes made by the caller through
    /// that reference show up in the component without any replace event firing.
    /// </summary>
    public void AddHitDirectionModifiers(System.Collections.Generic.Dictionary<string, float> newS) {
        var index = 85;
        var component = (PhantomBrigade.Combat.Components.HitDirectionModifiers)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.HitDirectionModifiers));
        component.s = newS;
        AddComponent(index, component);
    }

    /// <summary>
    /// Passing the same dictionary instance again still fires a replace, but the stored contents
    /// are whatever the caller left in it.
    /// </summary>
    public void ReplaceHitDirectionModifiers(System.Collections.Generic.Dictionary<string, float> newS) {
        var index = 85;
        var component = (PhantomBrigade.Combat.Components.HitDirectionModifiers)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.HitDirectionModifiers));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    public void RemoveHitDirectionModifiers() {
        RemoveComponent(85);
    }

    public PhantomBrigade.Components.Id id { get { return (PhantomBrigade.Components.Id)GetComponent(277); } }

    public bool hasId { get { return HasComponent(277); } }

    /// <summary>
    /// Adds index 277. Throws if the entity already has an id, so use ReplaceId to reassign one.
    /// </summary>
    public void AddId(int newId) {
        var index = 277;
        var component = (PhantomBrigade.Components.Id)CreateComponent(index, typeof(PhantomBrigade.Components.Id));
        component.id = newId;
        AddComponent(index, component);
    }

    public void ReplaceId(int newId) {
        var index = 277;
        var component = (PhantomBrigade.Components.Id)CreateComponent(index, typeof(PhantomBrigade.Components.Id));
        component.id = newId;
        ReplaceComponent(index, component);
    }

    public void RemoveId() {
        RemoveComponent(277);
    }

    public PhantomBrigade.Combat.Components.IdlingTimer idlingTimer { get { return (PhantomBrigade.Combat.Components.IdlingTimer)GetComponent(86); } }

    public bool hasIdlingTimer { get { return HasComponent(86); } }

    public void AddIdlingTimer(float newF) {
        var index = 86;
        var component = (PhantomBrigade.Combat.Components.IdlingTimer)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.IdlingTimer));
        component.f = newF;
        AddComponent(index, component);
    }

    public void ReplaceIdlingTimer(float newF) {
        var index = 86;
        var component = (PhantomBrigade.Combat.Components.IdlingTimer)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.IdlingTimer));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveIdlingTimer() {
        RemoveComponent(86);
    }

    public PhantomBrigade.Combat.Components.ImpactSound impactSound { get { return (PhantomBrigade.Combat.Components.ImpactSound)GetComponent(87); } }

    public bool hasImpactSound { get { return HasComponent(87); } }

    /// <summary>
    /// The string is stored as given. Any check for null or empty is left to the systems that read
    /// impactSound.
    /// </summary>
    public void AddImpactSound(string newS) {
        var index = 87;
        var component = (PhantomBrigade.Combat.Components.ImpactSound)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.ImpactSound));
        component.s = newS;
        AddComponent(index, component);
    }

    public void ReplaceImpactSound(string newS) {
        var index = 87;
        var component = (PhantomBrigade.Combat.Components.ImpactSound)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.ImpactSound));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    public void RemoveImpactSound() {
        RemoveComponent(87);
    }

    public bool isImpactSplash {
        get { return HasComponent(88); }
        set {
            if (value != isImpactSplash) {
                var index = 88;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    // Same pattern as isHidden. A pooled instance is taken first, and the shared
                    // impactSplashComponent is used only when the pool for index 88 is empty.
                    var component = componentPool.Count > 0
                        ? componentPool.Pop()
                        : impactSplashComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    public bool ImpactSplashOnDamage {
        get { return HasComponent(89); }
        set {
            // The change guard keeps repeated assignments from adding or removing index 89 twice.
            // Without it, a redundant true or false would throw inside Entitas.
            if (value != ImpactSplashOnDamage) {
                var index = 89;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    // Flag instances hold no fields, so popping from the pool or using the shared
                    // instance gives the same observable state.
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

    public PhantomBrigade.Combat.Components.InflictedBuildup inflictedBuildup { get { return (PhantomBrigade.Combat.Components.InflictedBuildup)GetComponent(90); } }

    public bool hasInflictedBuildup { get { return HasComponent(90); } }

    /// <summary>
    /// Key and amount are written together, so one entity holds a single key and amount pair at a
    /// time. Adding a second key means replacing the first.
    /// </summary>
    public void AddInflictedBuildup(string newKey, float newAmount) {
        var index = 90;
        var component = (PhantomBrigade.Combat.Components.InflictedBuildup)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.InflictedBuildup));
        component.key = newKey;
        component.amount = newAmount;
        AddComponent(index, component);
    }

    public void ReplaceInflictedBuildup(string newKey, float newAmount) {
        var index = 90;
        var component = (PhantomBrigade.Combat.Components.InflictedBuildup)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.InflictedBuildup));
        component.key = newKey;
        component.amount = newAmount;
        ReplaceComponent(index, component);
    }

    public void RemoveInflictedBuildup() {
        RemoveComponent(90);
    }

    public PhantomBrigade.Combat.Components.InflictedConcussion inflictedConcussion { get { return (PhantomBrigade.Combat.Components.InflictedConcussion)GetComponent(91); } }

    public bool hasInflictedConcussion { get { return HasComponent(91); } }

    public void AddInflictedConcussion(float newF) {
        var index = 91;
        var component = (PhantomBrigade.Combat.Components.InflictedConcussion)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.InflictedConcussion));
        component.f = newF;
        AddComponent(index, component);
    }

    public void ReplaceInflictedConcussion(float newF) {
        var index = 91;
        var component = (PhantomBrigade.Combat.Components.InflictedConcussion)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.InflictedConcussion));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveInflictedConcussion() {
        RemoveComponent(91);
    }

    public PhantomBrigade.Combat.Components.InflictedDamage inflictedDamage { get { return (PhantomBrigade.Combat.Components.InflictedDamage)GetComponent(92); } }

    public bool hasInflictedDamage { get { return HasComponent(92); } }

    /// <summary>
    /// Adds index 92. Use ReplaceInflictedDamage to change damage already recorded.
    /// </summary>
    public void AddInflictedDamage(float newF) {
        var index = 92;
        var component = (PhantomBrigade.Combat.Components.InflictedDamage)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.InflictedDamage));
        component.f = newF;
        AddComponent(index, component);
    }

    public void ReplaceInflictedDamage(float newF) {
        var index = 92;
        var component = (PhantomBrigade.Combat.Components.InflictedDamage)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.InflictedDamage));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveInflictedDamage() {
        RemoveComponent(92);
    }

    public bool isInflictedDamageNormalized {
        get { return HasComponent(93); }
        set {
            // The change guard lets callers set this flag unconditionally each frame. Only a real
            // transition touches the entity and fires its add or remove events.
            if (value != isInflictedDamageNormalized) {
                var index = 93;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    // When the pool for index 93 is empty, the shared
                    // inflictedDamageNormalizedComponent is attached directly rather than a new
                    // object being created.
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

    public PhantomBrigade.Combat.Components.InflictedHeat inflictedHeat { get { return (PhantomBrigade.Combat.Components.InflictedHeat)GetComponent(94); } }

    public bool hasInflictedHeat { get { return HasComponent(94); } }

    public void AddInflictedHeat(float newF) {
        var index = 94;
        var component = (PhantomBrigade.Combat.Components.InflictedHeat)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.InflictedHeat));
        component.f = newF;
        AddComponent(index, component);
    }

    public void ReplaceInflictedHeat(float newF) {
        var index = 94;
        var component = (PhantomBrigade.Combat.Components.InflictedHeat)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.InflictedHeat));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveInflictedHeat() {
        RemoveComponent(94);
    }

    public PhantomBrigade.Combat.Components.InflictedImpact inflictedImpact { get { return (PhantomBrigade.Combat.Components.InflictedImpact)GetComponent(95); } }

    public bool hasInflictedImpact { get { return HasComponent(95); } }

    public void AddInflictedImpact(float newF) {
        var index = 95;
        var component = (PhantomBrigade.Combat.Components.InflictedImpact)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.InflictedImpact));
        component.f = newF;
        AddComponent(index, component);
    }

    public void ReplaceInflictedImpact(float newF) {
        var index = 95;
        var component = (PhantomBrigade.Combat.Components.InflictedImpact)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.InflictedImpact));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveInflictedImpact() {
        RemoveComponent(95);
    }

    public PhantomBrigade.Combat.Components.InflictedStagger inflictedStagger { get { return (PhantomBrigade.Combat.Components.InflictedStagger)GetComponent(96); } }

    public bool hasInflictedStagger { get { return HasComponent(96); } }

    public void AddInflictedStagger(float newF) {
        var index = 96;
        var component = (PhantomBrigade.Combat.Components.InflictedStagger)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.InflictedStagger));
        component.f = newF;
        AddComponent(index, component);
    }

    public void ReplaceInflictedStagger(float newF) {
        var index = 96;
        var component = (PhantomBrigade.Combat.Components.InflictedStagger)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.InflictedStagger));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveInflictedStagger() {
        RemoveComponent(96);
    }

    public PhantomBrigade.Combat.Components.LandingData landingData { get { return (PhantomBrigade.Combat.Components.LandingData)GetComponent(97); } }

    public bool hasLandingData { get { return HasComponent(97); } }

    /// <summary>
    /// Started, position and direction are set in one call, so a partial update still has to pass
    /// the current values of the other fields.
    /// </summary>
    public void AddLandingData(bool newStarted, UnityEngine.Vector3 newPositionFinal, UnityEngine.Vector3 newDirectionFinal) {
        var index = 97;
        var component = (PhantomBrigade.Combat.Components.LandingData)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.LandingData));
        component.started = newStarted;
        component.positionFinal = newPositionFinal;
        component.directionFinal = newDirectionFinal;
        AddComponent(index, component);
    }

    public void ReplaceLandingData(bool newStarted, UnityEngine.Vector3 newPositionFinal, UnityEngine.Vector3 newDirectionFinal) {
        var index = 97;
        var component = (PhantomBrigade.Combat.Components.LandingData)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.LandingData));
        component.started = newStarted;
        component.positionFinal = newPositionFinal;
        component.directionFinal = newDirectionFinal;
        ReplaceComponent(index, component);
    }

    public void RemoveLandingData() {
        RemoveComponent(97);
    }

    public PhantomBrigade.Combat.Components.LandingDataCustom landingDataCustom { get { return (PhantomBrigade.Combat.Components.LandingDataCustom)GetComponent(98); } }

    public bool hasLandingDataCustom { get { return HasComponent(98); } }

    /// <summary>
    /// All five fields are set together. To change one, pass the current values of the rest,
    /// because the new instance starts from CreateComponent rather than from the existing
    /// component.
    /// </summary>
    public void AddLandingDataCustom(float newDuration, UnityEngine.Vector3 newPositionStart, UnityEngine.Vector3 newDirectionStart, bool newEasing, bool newConvertToAction) {
        var index = 98;
        var component = (PhantomBrigade.Combat.Components.LandingDataCustom)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.LandingDataCustom));
        component.duration = newDuration;
        component.positionStart = newPositionStart;
        component.directionStart = newDirectionStart;
        component.easing = newEasing;
        component.convertToAction = newConvertToAction;
        AddComponent(index, component);
    }

    public void ReplaceLandingDataCustom(float newDuration, UnityEngine.Vector3 newPositionStart, UnityEngine.Vector3 newDirectionStart, bool newEasing, bool newConvertToAction) {
        var index = 98;
        var component = (PhantomBrigade.Combat.Components.LandingDataCustom)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.LandingDataCustom));
        component.duration = newDuration;
        component.positionStart = newPositionStart;
        component.directionStart = newDirectionStart;
        component.easing = newEasing;
        component.convertToAction = newConvertToAction;
        ReplaceComponent(index, component);
    }

    public void RemoveLandingDataCustom() {
        RemoveComponent(98);
    }

    public PhantomBrigade.Combat.Components.LastDamagedTime lastDamagedTime { get { return (PhantomBrigade.Combat.Components.LastDamagedTime)GetComponent(99); } }

    public bool hasLastDamagedTime { get { return HasComponent(99); } }

    /// <summary>
    /// Adds index 99. Use ReplaceLastDamagedTime on each hit after the first, since Add fails when
    /// the component already exists.
    /// </summary>
    public void AddLastDamagedTime(float newT) {
        var index = 99;
        var component = (PhantomBrigade.Combat.Components.LastDamagedTime)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.LastDamagedTime));
        component.t = newT;
        AddComponent(index, component);
    }

    public void ReplaceLastDamagedTime(float newT) {
        var index = 99;
        var component = (PhantomBrigade.Combat.Components.LastDamagedTime)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.LastDamagedTime));
        component.t = newT;
        ReplaceComponent(index, component);
    }

    public void RemoveLastDamagedTime() {
        RemoveComponent(99);
    }

    public PhantomBrigade.Combat.Components.Level level { get { return (PhantomBrigade.Combat.Components.Level)GetComponent(100); } }

    public bool hasLevel { get { return HasComponent(100); } }

    /// <summary>
    /// Adds index 100 and fails if a level is already present.
    /// </summary>
    public void AddLevel(int newI) {
        var index = 100;
        var component = (PhantomBrigade.Combat.Components.Level)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.Level));
        component.i = newI;
        AddComponent(index, component);
    }

    public void ReplaceLevel(int newI) {
        var index = 100;
        var component = (PhantomBrigade.Combat.Components.Level)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.Level));
        component.i = newI;
        ReplaceComponent(index, component);
    }

    public void RemoveLevel() {
        RemoveComponent(100);
    }

    public PhantomBrigade.Combat.Components.LocalCenterPoint localCenterPoint { get { return (PhantomBrigade.Combat.Components.LocalCenterPoint)GetComponent(101); } }

    public bool hasLocalCenterPoint { get { return HasComponent(101); } }

    public void AddLocalCenterPoint(UnityEngine.Vector3 newV) {
        var index = 101;
        var component = (PhantomBrigade.Combat.Components.LocalCenterPoint)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.LocalCenterPoint));
        component.v = newV;
        AddComponent(index, component);
    }

    public void ReplaceLocalCenterPoint(UnityEngine.Vector3 newV) {
        var index = 101;
        var component = (PhantomBrigade.Combat.Components.LocalCenterPoint)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.LocalCenterPoint));
        component.v = newV;
        ReplaceComponent(index, component);
    }

    public void RemoveLocalCenterPoint() {
        RemoveComponent(101);
    }

    public PhantomBrigade.Combat.Components.MapBounds mapBounds { get { return (PhantomBrigade.Combat.Components.MapBounds)GetComponent(102); } }

    public bool hasMapBounds { get { return HasComponent(102); } }

    /// <summary>
    /// Bounds is a struct, so the component keeps its own copy. Changing the caller's Bounds
    /// afterwards does not affect the stored value.
    /// </summary>
    public void AddMapBounds(UnityEngine.Bounds newB) {
        var index = 102;
        var component = (PhantomBrigade.Combat.Components.MapBounds)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.MapBounds));
        component.b = newB;
        AddComponent(index, component);
    }

    public void ReplaceMapBounds(UnityEngine.Bounds newB) {
        var index = 102;
        var component = (PhantomBrigade.Combat.Components.MapBounds)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.MapBounds));
        component.b = newB;
        ReplaceComponent(index, component);
    }

    public void RemoveMapBounds() {
        RemoveComponent(102);
    }

    public PhantomBrigade.Combat.Components.MassComponent mass { get { return (PhantomBrigade.Combat.Components.MassComponent)GetComponent(103); } }

    public bool hasMass { get { return HasComponent(103); } }

    /// <summary>
    /// Adds index 103. Use ReplaceMass to change an existing mass.
    /// </summary>
    public void AddMass(float newF) {
        var index = 103;
        var component = (PhantomBrigade.Combat.Components.MassComponent)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.MassComponent));
        component.f = newF;
        AddComponent(index, component);
    }

    public void ReplaceMass(float newF) {
        var index = 103;
        var component = (PhantomBrigade.Combat.Components.MassComponent)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.MassComponent));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveMass() {
        RemoveComponent(103);
    }

    public PhantomBrigade.Combat.Components.MechAnimationViewComponent mechAnimationView { get { return (PhantomBrigade.Combat.Components.MechAnimationViewComponent)GetComponent(104); } }

    public bool hasMechAnimationView { get { return HasComponent(104); } }

    /// <summary>
    /// The view is stored by reference. Removing the component only detaches the reference and does
    /// not destroy the view object.
    /// </summary>
    public void AddMechAnimationView(PhantomBrigade.Combat.View.CombatMechAnimationView newView) {
        var index = 104;
        var component = (PhantomBrigade.Combat.Components.MechAnimationViewComponent)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.MechAnimationViewComponent));
        component.view = newView;
        AddComponent(index, component);
    }

    public void ReplaceMechAnimationView(PhantomBrigade.Combat.View.CombatMechAnimationView newView) {
        var index = 104;
        var component = (PhantomBrigade.Combat.Components.MechAnimationViewComponent)CreateComponent(index, typeof(PhantomBrigade.Combat.Components.MechAnimationViewComponent));
        component.view = newView;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Only the component reference is dropped here. Any teardown of the view belongs to whoever
    /// owns it.
    /// </summary>
    public void RemoveMechAnimationView() {
        RemoveComponent(104);
    }
}
