using Entitas;
using Entitas.CodeGeneration.Attributes;

public sealed partial class OverworldEntity {

    /// <summary>
    /// Flag components carry no data, so presence of index 141 is the whole state. The getter only
    /// checks whether the component exists.
    /// </summary>
    public bool isProvinceLiberatedEventRefresh {
        get { return HasComponent(141); }
        set {
            // The setter returns early when the value already matches. Without this guard, setting
            // true twice would call AddComponent on an index already present, which Entitas
            // rejects with an exception. Setting false twice would likewise remove a component
            // that is absent.
            if (value != isProvinceLiberatedEventRefresh) {
                var index = 141;
                if (value) {
                    // When a pooled instance exists it is reused, so toggling the flag on and off
                    // does not allocate. When the pool is empty, the shared
                    // provinceLiberatedEventRefreshComponent instance is attached instead. That is
                    // harmless because a flag has no fields to diverge between entities.
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                            ? componentPool.Pop()
                            : provinceLiberatedEventRefreshComponent;

                    AddComponent(index, component);
                } else {
                    // Removing the component returns it to the pool for index 141. The next time
                    // the flag is set, the Pop above hands that instance back.
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// This follows the same toggle rule as the other flags: the early-return guard keeps Add and
    /// Remove from running on a state that is already in place.
    /// </summary>
    public bool isProvinceOwnershipRefresh {
        get { return HasComponent(142); }
        set {
            if (value != isProvinceOwnershipRefresh) {
                var index = 142;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                            ? componentPool.Pop()
                            : provinceOwnershipRefreshComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// The cast getter assumes the component is present. Check hasProvinceResidentSpawnInfo first,
    /// because Entitas throws when GetComponent is asked for an index the entity lacks.
    /// </summary>
    public PhantomBrigade.Overworld.Components.ProvinceResidentSpawnInfo provinceResidentSpawnInfo { get { return (PhantomBrigade.Overworld.Components.ProvinceResidentSpawnInfo)GetComponent(143); } }
    public bool hasProvinceResidentSpawnInfo { get { return HasComponent(143); } }

    /// <summary>
    /// Add is only valid while index 143 is absent. Use Replace when the entity may already carry
    /// spawn info.
    /// </summary>
    public void AddProvinceResidentSpawnInfo(string newGroup, int newIndex) {
        var index = 143;
        // CreateComponent takes an instance from the index pool when one is available. Every field
        // is therefore assigned below, so nothing stale from an earlier owner survives.
        var component = (PhantomBrigade.Overworld.Components.ProvinceResidentSpawnInfo)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.ProvinceResidentSpawnInfo));
        component.group = newGroup;
        component.index = newIndex;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replace works whether or not index 143 is present. In Entitas it adds the component when it
    /// is missing and swaps it when it exists, raising a replace event instead of add and remove.
    /// </summary>
    public void ReplaceProvinceResidentSpawnInfo(string newGroup, int newIndex) {
        var index = 143;
        // A fresh or pooled instance is filled in rather than mutating the current one. This lets
        // ReplaceComponent hand the old instance back to the pool and notify listeners of the
        // change.
        var component = (PhantomBrigade.Overworld.Components.ProvinceResidentSpawnInfo)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.ProvinceResidentSpawnInfo));
        component.group = newGroup;
        component.index = newIndex;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Removing an absent component throws in Entitas, so callers should guard with
    /// hasProvinceResidentSpawnInfo.
    /// </summary>
    public void RemoveProvinceResidentSpawnInfo() {
        RemoveComponent(143);
    }

    public PhantomBrigade.Overworld.Components.ProvinceResidentStatic provinceResidentStatic { get { return (PhantomBrigade.Overworld.Components.ProvinceResidentStatic)GetComponent(144); } }
    public bool hasProvinceResidentStatic { get { return HasComponent(144); } }

    /// <summary>
    /// Add requires index 144 to be absent. The province name is stored as given; a null or empty
    /// name is not rejected here.
    /// </summary>
    public void AddProvinceResidentStatic(string newProvinceNameInternal) {
        var index = 144;
        var component = (PhantomBrigade.Overworld.Components.ProvinceResidentStatic)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.ProvinceResidentStatic));
        component.provinceNameInternal = newProvinceNameInternal;
        AddComponent(index, component);
    }

    public void ReplaceProvinceResidentStatic(string newProvinceNameInternal) {
        var index = 144;
        var component = (PhantomBrigade.Overworld.Components.ProvinceResidentStatic)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.ProvinceResidentStatic));
        component.provinceNameInternal = newProvinceNameInternal;
        ReplaceComponent(index, component);
    }

    public void RemoveProvinceResidentStatic() {
        RemoveComponent(144);
    }

    /// <summary>
    /// This flag is toggled the same way as the other markers. Repeated sets to the same value are
    /// ignored, so callers do not need to check the flag first.
    /// </summary>
    public bool isProvinceSimulationAwake {
        get { return HasComponent(145); }
        set {
            if (value != isProvinceSimulationAwake) {
                var index = 145;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                            ? componentPool.Pop()
                            : provinceSimulationAwakeComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    public PhantomBrigade.Overworld.Components.ProvinceSleepTimer provinceSleepTimer { get { return (PhantomBrigade.Overworld.Components.ProvinceSleepTimer)GetComponent(146); } }
    public bool hasProvinceSleepTimer { get { return HasComponent(146); } }

    /// <summary>
    /// The timer value is stored as given, with no clamping. A negative or zero timerLeft is kept
    /// exactly as passed.
    /// </summary>
    public void AddProvinceSleepTimer(float newTimerLeft) {
        var index = 146;
        var component = (PhantomBrigade.Overworld.Components.ProvinceSleepTimer)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.ProvinceSleepTimer));
        component.timerLeft = newTimerLeft;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replace is the way to tick the timer down each update, because calling Add again on index
    /// 146 while it is present would throw.
    /// </summary>
    public void ReplaceProvinceSleepTimer(float newTimerLeft) {
        var index = 146;
        var component = (PhantomBrigade.Overworld.Components.ProvinceSleepTimer)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.ProvinceSleepTimer));
        component.timerLeft = newTimerLeft;
        ReplaceComponent(index, component);
    }

    public void RemoveProvinceSleepTimer() {
        RemoveComponent(146);
    }

    public PhantomBrigade.Overworld.Components.ProvinceSpawnAvailability provinceSpawnAvailability { get { return (PhantomBrigade.Overworld.Components.ProvinceSpawnAvailability)GetComponent(147); } }
    public bool hasProvinceSpawnAvailability { get { return HasComponent(147); } }

    /// <summary>
    /// The dictionary reference itself is stored, not a copy. Later edits to the caller's
    /// dictionary or its HashSets show up through provinceSpawnAvailability without any replace
    /// event firing. Null is also accepted as is.
    /// </summary>
    public void AddProvinceSpawnAvailability(System.Collections.Generic.Dictionary<string, System.Collections.Generic.HashSet<int>> newIndexesPerGroup) {
        var index = 147;
        var component = (PhantomBrigade.Overworld.Components.ProvinceSpawnAvailability)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.ProvinceSpawnAvailability));
        component.indexesPerGroup = newIndexesPerGroup;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replacing with the same dictionary instance still raises a replace event. Mutating the sets
    /// in place raises none, so reactive systems only see changes made through this method.
    /// </summary>
    public void ReplaceProvinceSpawnAvailability(System.Collections.Generic.Dictionary<string, System.Collections.Generic.HashSet<int>> newIndexesPerGroup) {
        var index = 147;
        var component = (PhantomBrigade.Overworld.Components.ProvinceSpawnAvailability)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.ProvinceSpawnAvailability));
        component.indexesPerGroup = newIndexesPerGroup;
        ReplaceComponent(index, component);
    }

    public void RemoveProvinceSpawnAvailability() {
        RemoveComponent(147);
    }

    public PhantomBrigade.Overworld.Components.ProvinceSpawnOwner provinceSpawnOwner { get { return (PhantomBrigade.Overworld.Components.ProvinceSpawnOwner)GetComponent(148); } }
    public bool hasProvinceSpawnOwner { get { return HasComponent(148); } }

    /// <summary>
    /// Add requires index 148 to be absent. The owner is identified only by the internal province
    /// name string.
    /// </summary>
    public void AddProvinceSpawnOwner(string newProvinceNameInternal) {
        var index = 148;
        var component = (PhantomBrigade.Overworld.Components.ProvinceSpawnOwner)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.ProvinceSpawnOwner));
        component.provinceNameInternal = newProvinceNameInternal;
        AddComponent(index, component);
    }

    public void ReplaceProvinceSpawnOwner(string newProvinceNameInternal) {
        var index = 148;
        var component = (PhantomBrigade.Overworld.Components.ProvinceSpawnOwner)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.ProvinceSpawnOwner));
        component.provinceNameInternal = newProvinceNameInternal;
        ReplaceComponent(index, component);
    }

    public void RemoveProvinceSpawnOwner() {
        RemoveComponent(148);
    }

    /// <summary>
    /// This is a marker flag at index 149, using the same pooled-or-shared instance rule when it is
    /// switched on.
    /// </summary>
    public bool isProvinceTracked {
        get { return HasComponent(149); }
        set {
            if (value != isProvinceTracked) {
                var index = 149;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                            ? componentPool.Pop()
                            : provinceTrackedComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Setting this flag true while it is already set does nothing. A second request in the same
    /// state therefore does not queue a separate check.
    /// </summary>
    public bool isProvinceWarCheckRequested {
        get { return HasComponent(150); }
        set {
            if (value != isProvinceWarCheckRequested) {
                var index = 150;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                            ? componentPool.Pop()
                            : provinceWarCheckRequestedComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    public PhantomBrigade.Overworld.Components.RecaptureProgress recaptureProgress { get { return (PhantomBrigade.Overworld.Components.RecaptureProgress)GetComponent(151); } }
    public bool hasRecaptureProgress { get { return HasComponent(151); } }

    /// <summary>
    /// The time remaining is stored as given. Nothing here clamps it at zero or validates it.
    /// </summary>
    public void AddRecaptureProgress(float newTimeRemaining) {
        var index = 151;
        var component = (PhantomBrigade.Overworld.Components.RecaptureProgress)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.RecaptureProgress));
        component.timeRemaining = newTimeRemaining;
        AddComponent(index, component);
    }

    /// <summary>
    /// Use Replace to update the countdown each step, because Add on an existing index 151 throws.
    /// </summary>
    public void ReplaceRecaptureProgress(float newTimeRemaining) {
        var index = 151;
        var component = (PhantomBrigade.Overworld.Components.RecaptureProgress)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.RecaptureProgress));
        component.timeRemaining = newTimeRemaining;
        ReplaceComponent(index, component);
    }

    public void RemoveRecaptureProgress() {
        RemoveComponent(151);
    }

    public PhantomBrigade.Overworld.Components.RecaptureTimer recaptureTimer { get { return (PhantomBrigade.Overworld.Components.RecaptureTimer)GetComponent(152); } }
    public bool hasRecaptureTimer { get { return HasComponent(152); } }

    /// <summary>
    /// Add requires index 152 to be absent, and timerLeft is stored without checks.
    /// </summary>
    public void AddRecaptureTimer(float newTimerLeft) {
        var index = 152;
        var component = (PhantomBrigade.Overworld.Components.RecaptureTimer)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.RecaptureTimer));
        component.timerLeft = newTimerLeft;
        AddComponent(index, component);
    }

    public void ReplaceRecaptureTimer(float newTimerLeft) {
        var index = 152;
        var component = (PhantomBrigade.Overworld.Components.RecaptureTimer)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.RecaptureTimer));
        component.timerLeft = newTimerLeft;
        ReplaceComponent(index, component);
    }

    public void RemoveRecaptureTimer() {
        RemoveComponent(152);
    }

    /// <summary>
    /// This is a marker flag at index 153, toggled with the same guard and pooling as the other
    /// flags.
    /// </summary>
    public bool isRecognisable {
        get { return HasComponent(153); }
        set {
            if (value != isRecognisable) {
                var index = 153;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                            ? componentPool.Pop()
                            : recognisableComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    public PhantomBrigade.Overworld.Components.RecoveryCooldown recoveryCooldown { get { return (PhantomBrigade.Overworld.Components.RecoveryCooldown)GetComponent(154); } }
    public bool hasRecoveryCooldown { get { return HasComponent(154); } }

    /// <summary>
    /// The single float field is named f and is stored as passed, with no range check.
    /// </summary>
    public void AddRecoveryCooldown(float newF) {
        var index = 154;
        var component = (PhantomBrigade.Overworld.Components.RecoveryCooldown)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.RecoveryCooldown));
        component.f = newF;
        AddComponent(index, component);
    }

    public void ReplaceRecoveryCooldown(float newF) {
        var index = 154;
        var component = (PhantomBrigade.Overworld.Components.RecoveryCooldown)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.RecoveryCooldown));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveRecoveryCooldown() {
        RemoveComponent(154);
    }

    public PhantomBrigade.Overworld.Components.ReinforcementCooldown reinforcementCooldown { get { return (PhantomBrigade.Overworld.Components.ReinforcementCooldown)GetComponent(155); } }
    public bool hasReinforcementCooldown { get { return HasComponent(155); } }

    /// <summary>
    /// Same pattern as the recovery cooldown, at index 155. The value f is stored unchanged.
    /// </summary>
    public void AddReinforcementCooldown(float newF) {
        var index = 155;
        var component = (PhantomBrigade.Overworld.Components.ReinforcementCooldown)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.ReinforcementCooldown));
        component.f = newF;
        AddComponent(index, component);
    }

    public void ReplaceReinforcementCooldown(float newF) {
        var index = 155;
        var component = (PhantomBrigade.Overworld.Components.ReinforcementCooldown)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.ReinforcementCooldown));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveReinforcementCooldown() {
        RemoveComponent(155);
    }

    /// <summary>
    /// This is a marker flag at index 156. Switching it off returns the instance to the pool for
    /// reuse.
    /// </summary>
    public bool isResponseSquad {
        get { return HasComponent(156); }
        set {
            if (value != isResponseSquad) {
                var index = 156;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                            ? componentPool.Pop()
                            : responseSquadComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// This is a marker flag at index 157. It is independent of resupplySiteActive at index 158, so
    /// either one can be present without the other.
    /// </summary>
    public bool isResupplySite {
        get { return HasComponent(157); }
        set {
            if (value != isResupplySite) {
                var index = 157;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                            ? componentPool.Pop()
                            : resupplySiteComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    public PhantomBrigade.Overworld.Components.ResupplySiteActive resupplySiteActive { get { return (PhantomBrigade.Overworld.Components.ResupplySiteActive)GetComponent(158); } }
    public bool hasResupplySiteActive { get { return HasComponent(158); } }

    /// <summary>
    /// This stores an int overworldID only, not an entity reference. A stale ID stays here until it
    /// is replaced or removed.
    /// </summary>
    public void AddResupplySiteActive(int newOverworldID) {
        var index = 158;
        var component = (PhantomBrigade.Overworld.Components.ResupplySiteActive)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.ResupplySiteActive));
        component.overworldID = newOverworldID;
        AddComponent(index, component);
    }

    public void ReplaceResupplySiteActive(int newOverworldID) {
        var index = 158;
        var component = (PhantomBrigade.Overworld.Components.ResupplySiteActive)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.ResupplySiteActive));
        component.overworldID = newOverworldID;
        ReplaceComponent(index, component);
    }

    public void RemoveResupplySiteActive() {
        RemoveComponent(158);
    }

    /// <summary>
    /// This is a marker flag at index 159, toggled with the same guard.
    /// </summary>
    public bool isRotateToFacing {
        get { return HasComponent(159); }
        set {
            if (value != isRotateToFacing) {
                var index = 159;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                            ? componentPool.Pop()
                            : rotateToFacingComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// Rotation lives at index 15 and is typed in PhantomBrigade.Components rather than the
    /// Overworld namespace. It sits outside the 141–169 range used by the other components here.
    /// </summary>
    public PhantomBrigade.Components.RotationComponent rotation { get { return (PhantomBrigade.Components.RotationComponent)GetComponent(15); } }
    public bool hasRotation { get { return HasComponent(15); } }

    /// <summary>
    /// The quaternion is stored as passed. Nothing normalises it here.
    /// </summary>
    public void AddRotation(UnityEngine.Quaternion newQ) {
        var index = 15;
        var component = (PhantomBrigade.Components.RotationComponent)CreateComponent(index, typeof(PhantomBrigade.Components.RotationComponent));
        component.q = newQ;
        AddComponent(index, component);
    }

    public void ReplaceRotation(UnityEngine.Quaternion newQ) {
        var index = 15;
        var component = (PhantomBrigade.Components.RotationComponent)CreateComponent(index, typeof(PhantomBrigade.Components.RotationComponent));
        component.q = newQ;
        ReplaceComponent(index, component);
    }

    public void RemoveRotation() {
        RemoveComponent(15);
    }

    /// <summary>
    /// This stores a Vector3 velocity at index 160. It is kept as given and carried between Replace
    /// calls by the caller.
    /// </summary>
    public PhantomBrigade.Overworld.Components.RotationDampingVelocity rotationDampingVelocity { get { return (PhantomBrigade.Overworld.Components.RotationDampingVelocity)GetComponent(160); } }
    public bool hasRotationDampingVelocity { get { return HasComponent(160); } }

    public void AddRotationDampingVelocity(UnityEngine.Vector3 newV) {
        var index = 160;
        var component = (PhantomBrigade.Overworld.Components.RotationDampingVelocity)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.RotationDampingVelocity));
        component.v = newV;
        AddComponent(index, component);
    }

    public void ReplaceRotationDampingVelocity(UnityEngine.Vector3 newV) {
        var index = 160;
        var component = (PhantomBrigade.Overworld.Components.RotationDampingVelocity)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.RotationDampingVelocity));
        component.v = newV;
        ReplaceComponent(index, component);
    }

    public void RemoveRotationDampingVelocity() {
        RemoveComponent(160);
    }

    /// <summary>
    /// Scale uses index 16 alongside rotation at 15, both in the shared PhantomBrigade.Components
    /// namespace.
    /// </summary>
    public PhantomBrigade.Components.ScaleComponent scale { get { return (PhantomBrigade.Components.ScaleComponent)GetComponent(16); } }
    public bool hasScale { get { return HasComponent(16); } }

    public void AddScale(UnityEngine.Vector3 newV) {
        var index = 16;
        var component = (PhantomBrigade.Components.ScaleComponent)CreateComponent(index, typeof(PhantomBrigade.Components.ScaleComponent));
        component.v = newV;
        AddComponent(index, component);
    }

    public void ReplaceScale(UnityEngine.Vector3 newV) {
        var index = 16;
        var component = (PhantomBrigade.Components.ScaleComponent)CreateComponent(index, typeof(PhantomBrigade.Components.ScaleComponent));
        component.v = newV;
        ReplaceComponent(index, component);
    }

    public void RemoveScale() {
        RemoveComponent(16);
    }

    /// <summary>
    /// This is a marker flag at index 161, using the same pooled-or-shared instance rule.
    /// </summary>
    public bool isSelectable {
        get { return HasComponent(161); }
        set {
            if (value != isSelectable) {
                var index = 161;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                            ? componentPool.Pop()
                            : selectableComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    public PhantomBrigade.Overworld.Components.SelectedEntity selectedEntity { get { return (PhantomBrigade.Overworld.Components.SelectedEntity)GetComponent(162); } }
    public bool hasSelectedEntity { get { return HasComponent(162); } }

    /// <summary>
    /// Only the int id is kept. Whether the id still names a live entity is not checked here.
    /// </summary>
    public void AddSelectedEntity(int newId) {
        var index = 162;
        var component = (PhantomBrigade.Overworld.Components.SelectedEntity)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.SelectedEntity));
        component.id = newId;
        AddComponent(index, component);
    }

    public void ReplaceSelectedEntity(int newId) {
        var index = 162;
        var component = (PhantomBrigade.Overworld.Components.SelectedEntity)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.SelectedEntity));
        component.id = newId;
        ReplaceComponent(index, component);
    }

    public void RemoveSelectedEntity() {
        RemoveComponent(162);
    }

    /// <summary>
    /// This is a marker flag at index 163. The guard means setting it true again before it is
    /// cleared has no further effect.
    /// </summary>
    public bool isSimulateOneFrame {
        get { return HasComponent(163); }
        set {
            if (value != isSimulateOneFrame) {
                var index = 163;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                            ? componentPool.Pop()
                            : simulateOneFrameComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    public PhantomBrigade.Overworld.Components.SimulationDeltaTime simulationDeltaTime { get { return (PhantomBrigade.Overworld.Components.SimulationDeltaTime)GetComponent(164); } }
    public bool hasSimulationDeltaTime { get { return HasComponent(164); } }

    /// <summary>
    /// The delta time is stored as given. A zero or negative value passes through unchanged.
    /// </summary>
    public void AddSimulationDeltaTime(float newF) {
        var index = 164;
        var component = (PhantomBrigade.Overworld.Components.SimulationDeltaTime)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.SimulationDeltaTime));
        component.f = newF;
        AddComponent(index, component);
    }

    public void ReplaceSimulationDeltaTime(float newF) {
        var index = 164;
        var component = (PhantomBrigade.Overworld.Components.SimulationDeltaTime)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.SimulationDeltaTime));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveSimulationDeltaTime() {
        RemoveComponent(164);
    }

    public PhantomBrigade.Overworld.Components.SimulationLockCountdown simulationLockCountdown { get { return (PhantomBrigade.Overworld.Components.SimulationLockCountdown)GetComponent(165); } }
    public bool hasSimulationLockCountdown { get { return HasComponent(165); } }

    /// <summary>
    /// This countdown float at index 165 is stored without clamping.
    /// </summary>
    public void AddSimulationLockCountdown(float newF) {
        var index = 165;
        var component = (PhantomBrigade.Overworld.Components.SimulationLockCountdown)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.SimulationLockCountdown));
        component.f = newF;
        AddComponent(index, component);
    }

    public void ReplaceSimulationLockCountdown(float newF) {
        var index = 165;
        var component = (PhantomBrigade.Overworld.Components.SimulationLockCountdown)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.SimulationLockCountdown));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveSimulationLockCountdown() {
        RemoveComponent(165);
    }

    public PhantomBrigade.Overworld.Components.SimulationTime simulationTime { get { return (PhantomBrigade.Overworld.Components.SimulationTime)GetComponent(166); } }
    public bool hasSimulationTime { get { return HasComponent(166); } }

    /// <summary>
    /// Replace is used to advance the time on every step, because Add throws once index 166 is
    /// present.
    /// </summary>
    public void AddSimulationTime(float newF) {
        var index = 166;
        var component = (PhantomBrigade.Overworld.Components.SimulationTime)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.SimulationTime));
        component.f = newF;
        AddComponent(index, component);
    }

    public void ReplaceSimulationTime(float newF) {
        var index = 166;
        var component = (PhantomBrigade.Overworld.Components.SimulationTime)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.SimulationTime));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveSimulationTime() {
        RemoveComponent(166);
    }

    public PhantomBrigade.Overworld.Components.SimulationTimeScale simulationTimeScale { get { return (PhantomBrigade.Overworld.Components.SimulationTimeScale)GetComponent(167); } }
    public bool hasSimulationTimeScale { get { return HasComponent(167); } }

    /// <summary>
    /// The time scale is stored as given, and a zero scale is accepted.
    /// </summary>
    public void AddSimulationTimeScale(float newF) {
        var index = 167;
        var component = (PhantomBrigade.Overworld.Components.SimulationTimeScale)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.SimulationTimeScale));
        component.f = newF;
        AddComponent(index, component);
    }

    public void ReplaceSimulationTimeScale(float newF) {
        var index = 167;
        var component = (PhantomBrigade.Overworld.Components.SimulationTimeScale)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.SimulationTimeScale));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveSimulationTimeScale() {
        RemoveComponent(167);
    }

    public PhantomBrigade.Overworld.Components.SimulationTimeScaleBackUp simulationTimeScaleBackUp { get { return (PhantomBrigade.Overworld.Components.SimulationTimeScaleBackUp)GetComponent(168); } }
    public bool hasSimulationTimeScaleBackUp { get { return HasComponent(168); } }

    /// <summary>
    /// The backup at index 168 is a separate component from the time scale at 167. Writing one
    /// never changes the other.
    /// </summary>
    public void AddSimulationTimeScaleBackUp(float newF) {
        var index = 168;
        var component = (PhantomBrigade.Overworld.Components.SimulationTimeScaleBackUp)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.SimulationTimeScaleBackUp));
        component.f = newF;
        AddComponent(index, component);
    }

    public void ReplaceSimulationTimeScaleBackUp(float newF) {
        var index = 168;
        var component = (PhantomBrigade.Overworld.Components.SimulationTimeScaleBackUp)CreateComponent(index, typeof(PhantomBrigade.Overworld.Components.SimulationTimeScaleBackUp));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveSimulationTimeScaleBackUp() {
        RemoveComponent(168);
    }

    /// <summary>
    /// The getter casts index 169 and throws when the component is absent. Check
    /// hasStateMachineMessages first.
    /// </summary>
    public PhantomBrigade.Overworld.Components.StateMachineMessages stateMachineMessages { get { return (PhantomBrigade.Overworld.Components.StateMachineMessages)GetComponent(169); } }
    public bool hasStateMachineMessages { get { return HasComponent(169); } }

}
