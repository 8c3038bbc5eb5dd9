/*
 * Gives CombatEntity typed access to a run of combat components: projectile steering and
 * targeting, view links, step and turn timestamps, rotation, scale, saved animation state,
 * scenario flags and scenario playback queues. Each data component follows one pattern. The getter
 * and has-check read the slot named in CombatComponentsLookup. Add and Replace get an instance
 * from CreateComponent, write every field, then pass it to AddComponent or ReplaceComponent.
 * Remove clears the slot. Flag components carry no fields and are switched by a bool property, and
 * each add, replace or remove made here raises the entity's matching event for groups and systems.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;
using System.Collections.Generic;
using PhantomBrigade.Combat.Components;

public sealed partial class CombatEntity : Entitas.Entity, IAssetEntity, IAssetKeyEntity, IAssetLinkEntity, IContextLinkPersistentEntity, IDestroyedEntity, IDurationEntity, IFacingEntity, IHiddenEntity, IIdEntity, IPositionEntity, IRotationEntity, IScaleEntity, IStartTimeEntity, ITransformLinkEntity, IUnitTagEntity {
    /// <summary>
    /// Replace works whether or not the slot is filled. Entitas ReplaceComponent adds when the slot
    /// is empty. When it is full, it swaps in the new instance, raises the replaced event and
    /// returns the old instance to the slot's pool. All three fields are written because
    /// CreateComponent may return a pooled instance that still holds another entity's yaw, pitch
    /// and throttle.
    /// </summary>
    public void ReplaceProjectileRigidbodyDriverInput(float newYaw, float newPitch, float newThrottle) {
        // 159 is the slot used in the entity's component array and pool list. Remove reaches the
        // slot through CombatComponentsLookup.ProjectileRigidbodyDriverInput, so the literal and
        // the constant have to name the same slot; otherwise Replace would write where Remove and
        // the has-check never look.
        int index = 159;
        var component = (ProjectileRigidbodyDriverInput)CreateComponent(index, typeof(ProjectileRigidbodyDriverInput));
        component.yaw = newYaw;
        component.pitch = newPitch;
        component.throttle = newThrottle;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Entitas RemoveComponent throws when the slot is empty, so a caller that is unsure checks the
    /// has-property first. The removed instance goes back to the pool, and a later CreateComponent
    /// for the same slot may hand it out again.
    /// </summary>
    public void RemoveProjectileRigidbodyDriverInput() {
        RemoveComponent(CombatComponentsLookup.ProjectileRigidbodyDriverInput);
    }

    //Entity.ProjectileStartPosition
    public PhantomBrigade.Combat.Components.ProjectileStartPosition projectileStartPosition { get { return (PhantomBrigade.Combat.Components.ProjectileStartPosition)GetComponent(CombatComponentsLookup.ProjectileStartPosition); } }
    /// <summary>
    /// Read projectileStartPosition only after this returns true, because Entitas GetComponent
    /// throws on an empty slot instead of returning null.
    /// </summary>
    public bool hasProjectileStartPosition { get { return HasComponent(CombatComponentsLookup.ProjectileStartPosition); } }

    /// <summary>
    /// Add throws if the entity already has a start position, so overwriting an existing value
    /// needs Replace. Vector3 is a struct, so the component keeps its own copy and later changes to
    /// the caller's variable do not reach it.
    /// </summary>
    public void AddProjectileStartPosition(UnityEngine.Vector3 newV) {
        int index = 160;
        var component = (ProjectileStartPosition)CreateComponent(index, typeof(ProjectileStartPosition));
        component.v = newV;
        AddComponent(index, component);
    }

    /// <summary>
    /// Overwrites the start position in place. Listeners on the replaced event fire on every call,
    /// even when newV equals the stored vector, because a fresh or pooled instance always differs
    /// from the current one.
    /// </summary>
    public void ReplaceProjectileStartPosition(UnityEngine.Vector3 newV) {
        int index = 160;
        var component = (ProjectileStartPosition)CreateComponent(index, typeof(ProjectileStartPosition));
        component.v = newV;
        ReplaceComponent(index, component);
    }

    public void RemoveProjectileStartPosition() {
        RemoveComponent(CombatComponentsLookup.ProjectileStartPosition);
    }

    //Entity.ProjectileTargetEntity
    public PhantomBrigade.Combat.Components.ProjectileTargetEntity projectileTargetEntity { get { return (PhantomBrigade.Combat.Components.ProjectileTargetEntity)GetComponent(CombatComponentsLookup.ProjectileTargetEntity); } }
    public bool hasProjectileTargetEntity { get { return HasComponent(CombatComponentsLookup.ProjectileTargetEntity); } }

    /// <summary>
    /// The target is held only as an integer combatID, not as an entity reference. Nothing here
    /// checks that an entity with that ID exists, and the ID stays stored after such an entity is
    /// gone.
    /// </summary>
    public void AddProjectileTargetEntity(int newCombatID) {
        int index = 161;
        var component = (ProjectileTargetEntity)CreateComponent(index, typeof(ProjectileTargetEntity));
        component.combatID = newCombatID;
        AddComponent(index, component);
    }

    /// <summary>
    /// Retargets by writing a new combatID. Calling it with the ID already stored still raises the
    /// replaced event. For example, replacing 12 with 12 triggers every replace listener once.
    /// </summary>
    public void ReplaceProjectileTargetEntity(int newCombatID) {
        int index = 161;
        var component = (ProjectileTargetEntity)CreateComponent(index, typeof(ProjectileTargetEntity));
        component.combatID = newCombatID;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Clears only the target ID. The projectile's other target data, such as
    /// ProjectileTargetPosition or the follow factors, stays in its own slot until removed
    /// separately.
    /// </summary>
    public void RemoveProjectileTargetEntity() {
        RemoveComponent(CombatComponentsLookup.ProjectileTargetEntity);
    }

    //Entity.ProjectileTargetFollowFactors
    public PhantomBrigade.Combat.Components.ProjectileTargetFollowFactors projectileTargetFollowFactors { get { return (PhantomBrigade.Combat.Components.ProjectileTargetFollowFactors)GetComponent(CombatComponentsLookup.ProjectileTargetFollowFactors); } }
    public bool hasProjectileTargetFollowFactors { get { return HasComponent(CombatComponentsLookup.ProjectileTargetFollowFactors); } }

    /// <summary>
    /// Vertical and lateral are stored exactly as given, with no clamping or sign check. A value
    /// such as -2 or 10 reaches the component unchanged.
    /// </summary>
    public void AddProjectileTargetFollowFactors(float newVertical, float newLateral) {
        int index = 162;
        var component = (ProjectileTargetFollowFactors)CreateComponent(index, typeof(ProjectileTargetFollowFactors));
        component.vertical = newVertical;
        component.lateral = newLateral;
        AddComponent(index, component);
    }

    /// <summary>
    /// Both factors are rewritten together. To change only lateral, the caller passes the current
    /// vertical back in, for example
    /// ReplaceProjectileTargetFollowFactors(projectileTargetFollowFactors.vertical, 0.5f).
    /// </summary>
    public void ReplaceProjectileTargetFollowFactors(float newVertical, float newLateral) {
        int index = 162;
        var component = (ProjectileTargetFollowFactors)CreateComponent(index, typeof(ProjectileTargetFollowFactors));
        component.vertical = newVertical;
        component.lateral = newLateral;
        ReplaceComponent(index, component);
    }

    public void RemoveProjectileTargetFollowFactors() {
        RemoveComponent(CombatComponentsLookup.ProjectileTargetFollowFactors);
    }

    //Entity.ProjectileTargetPosition
    public PhantomBrigade.Combat.Components.ProjectileTargetPosition projectileTargetPosition { get { return (PhantomBrigade.Combat.Components.ProjectileTargetPosition)GetComponent(CombatComponentsLookup.ProjectileTargetPosition); } }
    /// <summary>
    /// The target position occupies its own slot, separate from ProjectileTargetEntity. An entity
    /// may hold either, both or neither, and nothing in these accessors keeps the two consistent.
    /// </summary>
    public bool hasProjectileTargetPosition { get { return HasComponent(CombatComponentsLookup.ProjectileTargetPosition); } }

    /// <summary>
    /// Add throws if a target position is already present. The vector is copied into the component
    /// as a struct value.
    /// </summary>
    public void AddProjectileTargetPosition(UnityEngine.Vector3 newV) {
        int index = 163;
        var component = (ProjectileTargetPosition)CreateComponent(index, typeof(ProjectileTargetPosition));
        component.v = newV;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replace suits a target position that changes each step, since it works on an empty slot and
    /// on a filled one alike.
    /// </summary>
    public void ReplaceProjectileTargetPosition(UnityEngine.Vector3 newV) {
        int index = 163;
        var component = (ProjectileTargetPosition)CreateComponent(index, typeof(ProjectileTargetPosition));
        component.v = newV;
        ReplaceComponent(index, component);
    }

    public void RemoveProjectileTargetPosition() {
        RemoveComponent(CombatComponentsLookup.ProjectileTargetPosition);
    }

    //Entity.ProjectionViewComponent
    public PhantomBrigade.Combat.Components.ProjectionViewComponent projectionView { get { return (PhantomBrigade.Combat.Components.ProjectionViewComponent)GetComponent(CombatComponentsLookup.ProjectionView); } }
    public bool hasProjectionView { get { return HasComponent(CombatComponentsLookup.ProjectionView); } }

    /// <summary>
    /// Only a reference to the ProjectedCombatView object is stored. Nothing here checks newView
    /// for null, so a null view is stored as given and later readers of projectionView.view must
    /// allow for it.
    /// </summary>
    public void AddProjectionView(PhantomBrigade.Combat.View.ProjectedCombatView newView) {
        int index = 164;
        var component = (ProjectionViewComponent)CreateComponent(index, typeof(ProjectionViewComponent));
        component.view = newView;
        AddComponent(index, component);
    }

    /// <summary>
    /// Swaps the referenced view. This method does nothing to the previous view object itself; any
    /// teardown of it is left to whoever handles the replaced event.
    /// </summary>
    public void ReplaceProjectionView(PhantomBrigade.Combat.View.ProjectedCombatView newView) {
        int index = 164;
        var component = (ProjectionViewComponent)CreateComponent(index, typeof(ProjectionViewComponent));
        component.view = newView;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Clears the component slot only. The view object it pointed to is not touched by this method.
    /// </summary>
    public void RemoveProjectionView() {
        RemoveComponent(CombatComponentsLookup.ProjectionView);
    }

    //Entity.PuppetViewComponent
    public PhantomBrigade.Combat.Components.PuppetViewComponent puppetView { get { return (PhantomBrigade.Combat.Components.PuppetViewComponent)GetComponent(CombatComponentsLookup.PuppetView); } }
    public bool hasPuppetView { get { return HasComponent(CombatComponentsLookup.PuppetView); } }

    /// <summary>
    /// Stores a reference to a CombatPuppetView, with the same rules as AddProjectionView: there is
    /// no null check, and Add throws if the slot is already filled.
    /// </summary>
    public void AddPuppetView(PhantomBrigade.Combat.View.CombatPuppetView newView) {
        int index = 165;
        var component = (PuppetViewComponent)CreateComponent(index, typeof(PuppetViewComponent));
        component.view = newView;
        AddComponent(index, component);
    }

    public void ReplacePuppetView(PhantomBrigade.Combat.View.CombatPuppetView newView) {
        int index = 165;
        var component = (PuppetViewComponent)CreateComponent(index, typeof(PuppetViewComponent));
        component.view = newView;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Removing the component drops the entity's link to the puppet view. The view object itself is
    /// not changed by this call.
    /// </summary>
    public void RemovePuppetView() {
        RemoveComponent(CombatComponentsLookup.PuppetView);
    }

    //Entity.RealTimeAtStepStart
    public PhantomBrigade.Combat.Components.RealTimeAtStepStart realTimeAtStepStart { get { return (PhantomBrigade.Combat.Components.RealTimeAtStepStart)GetComponent(CombatComponentsLookup.RealTimeAtStepStart); } }
    public bool hasRealTimeAtStepStart { get { return HasComponent(CombatComponentsLookup.RealTimeAtStepStart); } }

    /// <summary>
    /// Holds a single-precision time value for the start of a step. Add throws if one is already
    /// present, so code that records a new step start each step would use Replace.
    /// </summary>
    public void AddRealTimeAtStepStart(float newF) {
        int index = 166;
        var component = (RealTimeAtStepStart)CreateComponent(index, typeof(RealTimeAtStepStart));
        component.f = newF;
        AddComponent(index, component);
    }

    /// <summary>
    /// Overwrites the step-start time. The step and turn timestamps sit in separate slots, so
    /// updating one never changes the other.
    /// </summary>
    public void ReplaceRealTimeAtStepStart(float newF) {
        int index = 166;
        var component = (RealTimeAtStepStart)CreateComponent(index, typeof(RealTimeAtStepStart));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveRealTimeAtStepStart() {
        RemoveComponent(CombatComponentsLookup.RealTimeAtStepStart);
    }

    //Entity.RealTimeAtTurnStart
    public PhantomBrigade.Combat.Components.RealTimeAtTurnStart realTimeAtTurnStart { get { return (PhantomBrigade.Combat.Components.RealTimeAtTurnStart)GetComponent(CombatComponentsLookup.RealTimeAtTurnStart); } }
    public bool hasRealTimeAtTurnStart { get { return HasComponent(CombatComponentsLookup.RealTimeAtTurnStart); } }

    /// <summary>
    /// Records the turn-start time in its own slot, independent of realTimeAtStepStart.
    /// </summary>
    public void AddRealTimeAtTurnStart(float newF) {
        int index = 167;
        var component = (RealTimeAtTurnStart)CreateComponent(index, typeof(RealTimeAtTurnStart));
        component.f = newF;
        AddComponent(index, component);
    }

    /// <summary>
    /// Overwrites the turn-start time and raises the replaced event even when the value is
    /// unchanged.
    /// </summary>
    public void ReplaceRealTimeAtTurnStart(float newF) {
        int index = 167;
        var component = (RealTimeAtTurnStart)CreateComponent(index, typeof(RealTimeAtTurnStart));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveRealTimeAtTurnStart() {
        RemoveComponent(CombatComponentsLookup.RealTimeAtTurnStart);
    }

    /// <summary>
    /// A flag with no data: true means the Retreated component is present, false means it is
    /// absent. Reading the property is a plain HasComponent check, so it never throws.
    /// </summary>
    public bool isRetreated {
        get { return HasComponent(CombatComponentsLookup.Retreated); }
        set {
            // The guard is needed because AddComponent throws on a filled slot and RemoveComponent
            // throws on an empty one. Setting the value the entity already has does nothing and
            // raises no event. For example, assigning true twice adds the component once; the
            // second assignment is skipped.
            if (value != isRetreated) {
                var index = CombatComponentsLookup.Retreated;
                if (value) {
                    // A pooled instance is reused when the slot's pool has one. Otherwise
                    // retreatedComponent is used. Since no field is written, any instance serves
                    // equally on any entity.
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                            ? componentPool.Pop()
                            : retreatedComponent;

                    AddComponent(index, component);
                } else {
                    // Removing returns the instance to the slot's pool, where the next true
                    // assignment on any entity can pop it.
                    RemoveComponent(index);
                }
            }
        }
    }

    //Entity.RicochetChance
    public PhantomBrigade.Combat.Components.RicochetChance ricochetChance { get { return (PhantomBrigade.Combat.Components.RicochetChance)GetComponent(CombatComponentsLookup.RicochetChance); } }
    public bool hasRicochetChance { get { return HasComponent(CombatComponentsLookup.RicochetChance); } }

    /// <summary>
    /// The chance is stored as given, with no range check. A value of 1.5 or -0.2 is kept
    /// unchanged, so any clamping is up to the code that reads ricochetChance.f.
    /// </summary>
    public void AddRicochetChance(float newF) {
        int index = 169;
        var component = (RicochetChance)CreateComponent(index, typeof(RicochetChance));
        component.f = newF;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replacing rewrites the chance and raises the replaced event whether or not the value
    /// changed.
    /// </summary>
    public void ReplaceRicochetChance(float newF) {
        int index = 169;
        var component = (RicochetChance)CreateComponent(index, typeof(RicochetChance));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveRicochetChance() {
        RemoveComponent(CombatComponentsLookup.RicochetChance);
    }

    //Entity.RotationComponent
    public PhantomBrigade.Components.RotationComponent rotation { get { return (PhantomBrigade.Components.RotationComponent)GetComponent(CombatComponentsLookup.Rotation); } }
    /// <summary>
    /// Rotation, and Scale further down, are typed from PhantomBrigade.Components rather than the
    /// imported PhantomBrigade.Combat.Components. That is why their casts and typeof calls use the
    /// fully qualified name.
    /// </summary>
    public bool hasRotation { get { return HasComponent(CombatComponentsLookup.Rotation); } }

    /// <summary>
    /// Uses slot 280, not the 159–182 run around it. The quaternion is stored exactly as passed,
    /// with no normalisation, so a non-unit quaternion reaches readers unchanged.
    /// </summary>
    public void AddRotation(UnityEngine.Quaternion newQ) {
        int index = 280;
        var component = (PhantomBrigade.Components.RotationComponent)CreateComponent(index, typeof(PhantomBrigade.Components.RotationComponent));
        component.q = newQ;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replace is the usual way to update a rotation that already exists, since Add would throw.
    /// </summary>
    public void ReplaceRotation(UnityEngine.Quaternion newQ) {
        int index = 280;
        var component = (PhantomBrigade.Components.RotationComponent)CreateComponent(index, typeof(PhantomBrigade.Components.RotationComponent));
        component.q = newQ;
        ReplaceComponent(index, component);
    }

    public void RemoveRotation() {
        RemoveComponent(CombatComponentsLookup.Rotation);
    }

    //Entity.RotationFilterVelocity
    public PhantomBrigade.Combat.Components.RotationFilterVelocity rotationFilterVelocity { get { return (PhantomBrigade.Combat.Components.RotationFilterVelocity)GetComponent(CombatComponentsLookup.RotationFilterVelocity); } }
    public bool hasRotationFilterVelocity { get { return HasComponent(CombatComponentsLookup.RotationFilterVelocity); } }

    /// <summary>
    /// Holds a quaternion in its own slot, separate from the entity's rotation. Nothing here
    /// normalises it or ties it to the rotation slot.
    /// </summary>
    public void AddRotationFilterVelocity(UnityEngine.Quaternion newQ) {
        int index = 170;
        var component = (RotationFilterVelocity)CreateComponent(index, typeof(RotationFilterVelocity));
        component.q = newQ;
        AddComponent(index, component);
    }

    /// <summary>
    /// Overwrites the stored quaternion and raises the replaced event on every call.
    /// </summary>
    public void ReplaceRotationFilterVelocity(UnityEngine.Quaternion newQ) {
        int index = 170;
        var component = (RotationFilterVelocity)CreateComponent(index, typeof(RotationFilterVelocity));
        component.q = newQ;
        ReplaceComponent(index, component);
    }

    public void RemoveRotationFilterVelocity() {
        RemoveComponent(CombatComponentsLookup.RotationFilterVelocity);
    }

    //Entity.RotationSpeedCurrent
    public PhantomBrigade.Combat.Components.RotationSpeedCurrent rotationSpeedCurrent { get { return (PhantomBrigade.Combat.Components.RotationSpeedCurrent)GetComponent(CombatComponentsLookup.RotationSpeedCurrent); } }
    public bool hasRotationSpeedCurrent { get { return HasComponent(CombatComponentsLookup.RotationSpeedCurrent); } }

    /// <summary>
    /// Stores the current rotation speed as a float with no range check, so negative or zero values
    /// are kept as given.
    /// </summary>
    public void AddRotationSpeedCurrent(float newF) {
        int index = 171;
        var component = (RotationSpeedCurrent)CreateComponent(index, typeof(RotationSpeedCurrent));
        component.f = newF;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replace suits a speed that changes over time, since it works on an empty slot and on a
    /// filled one.
    /// </summary>
    public void ReplaceRotationSpeedCurrent(float newF) {
        int index = 171;
        var component = (RotationSpeedCurrent)CreateComponent(index, typeof(RotationSpeedCurrent));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveRotationSpeedCurrent() {
        RemoveComponent(CombatComponentsLookup.RotationSpeedCurrent);
    }

    //Entity.RotationSpeedPrimaryOverride
    public PhantomBrigade.Combat.Components.RotationSpeedPrimaryOverride rotationSpeedPrimaryOverride { get { return (PhantomBrigade.Combat.Components.RotationSpeedPrimaryOverride)GetComponent(CombatComponentsLookup.RotationSpeedPrimaryOverride); } }
    /// <summary>
    /// The override sits in its own slot. Whether it is present or absent is the signal here; its
    /// value is separate from rotationSpeedCurrent.
    /// </summary>
    public bool hasRotationSpeedPrimaryOverride { get { return HasComponent(CombatComponentsLookup.RotationSpeedPrimaryOverride); } }

    /// <summary>
    /// Add throws if an override is already set, so changing the override value needs Replace.
    /// </summary>
    public void AddRotationSpeedPrimaryOverride(float newF) {
        int index = 172;
        var component = (RotationSpeedPrimaryOverride)CreateComponent(index, typeof(RotationSpeedPrimaryOverride));
        component.f = newF;
        AddComponent(index, component);
    }

    public void ReplaceRotationSpeedPrimaryOverride(float newF) {
        int index = 172;
        var component = (RotationSpeedPrimaryOverride)CreateComponent(index, typeof(RotationSpeedPrimaryOverride));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Removing the override leaves rotationSpeedCurrent untouched.
    /// </summary>
    public void RemoveRotationSpeedPrimaryOverride() {
        RemoveComponent(CombatComponentsLookup.RotationSpeedPrimaryOverride);
    }

    //Entity.SavedAnimationState
    public PhantomBrigade.Combat.Components.SavedAnimationState savedAnimationState { get { return (PhantomBrigade.Combat.Components.SavedAnimationState)GetComponent(CombatComponentsLookup.SavedAnimationState); } }
    public bool hasSavedAnimationState { get { return HasComponent(CombatComponentsLookup.SavedAnimationState); } }

    /// <summary>
    /// Stores three values together: an int state hash, an int layer and a float time. They are
    /// written to one instance, so readers always see them as a set from a single Add or Replace
    /// call.
    /// </summary>
    public void AddSavedAnimationState(int newStateHash, int newLayer, float newTime) {
        int index = 173;
        var component = (SavedAnimationState)CreateComponent(index, typeof(SavedAnimationState));
        component.stateHash = newStateHash;
        component.layer = newLayer;
        component.time = newTime;
        AddComponent(index, component);
    }

    /// <summary>
    /// All three fields are rewritten. Keeping the old layer while changing the hash requires
    /// passing savedAnimationState.layer back in.
    /// </summary>
    public void ReplaceSavedAnimationState(int newStateHash, int newLayer, float newTime) {
        int index = 173;
        var component = (SavedAnimationState)CreateComponent(index, typeof(SavedAnimationState));
        component.stateHash = newStateHash;
        component.layer = newLayer;
        component.time = newTime;
        ReplaceComponent(index, component);
    }

    public void RemoveSavedAnimationState() {
        RemoveComponent(CombatComponentsLookup.SavedAnimationState);
    }

    //Entity.ScaleComponent
    public PhantomBrigade.Components.ScaleComponent scale { get { return (PhantomBrigade.Components.ScaleComponent)GetComponent(CombatComponentsLookup.Scale); } }
    public bool hasScale { get { return HasComponent(CombatComponentsLookup.Scale); } }

    /// <summary>
    /// Uses slot 281 and the fully qualified ScaleComponent type. The vector is copied as a struct,
    /// with no check for zero or negative axes.
    /// </summary>
    public void AddScale(UnityEngine.Vector3 newV) {
        int index = 281;
        var component = (PhantomBrigade.Components.ScaleComponent)CreateComponent(index, typeof(PhantomBrigade.Components.ScaleComponent));
        component.v = newV;
        AddComponent(index, component);
    }

    /// <summary>
    /// Overwrites the whole scale vector and raises the replaced event on every call.
    /// </summary>
    public void ReplaceScale(UnityEngine.Vector3 newV) {
        int index = 281;
        var component = (PhantomBrigade.Components.ScaleComponent)CreateComponent(index, typeof(PhantomBrigade.Components.ScaleComponent));
        component.v = newV;
        ReplaceComponent(index, component);
    }

    public void RemoveScale() {
        RemoveComponent(CombatComponentsLookup.Scale);
    }

    /// <summary>
    /// A flag toggled by assignment. The guard skips no-op changes, so repeated true or false
    /// assignments raise at most one event.
    /// </summary>
    public bool isScenarioActivated {
        get { return HasComponent(CombatComponentsLookup.ScenarioActivated); }
        set {
            if (value != isScenarioActivated) {
                var index = CombatComponentsLookup.ScenarioActivated;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    // When the pool is empty, scenarioActivatedComponent is used. Nothing is
                    // written into it, so one instance can stand on any entity.
                    var component = componentPool.Count > 0
                            ? componentPool.Pop()
                            : scenarioActivatedComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// A flag toggled by assignment. The add and remove paths match isScenarioActivated, and the
    /// same-value guard keeps AddComponent and RemoveComponent from throwing.
    /// </summary>
    public bool isScenarioAllowingExecution {
        get { return HasComponent(CombatComponentsLookup.ScenarioAllowingExecution); }
        set {
            if (value != isScenarioAllowingExecution) {
                var index = CombatComponentsLookup.ScenarioAllowingExecution;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                            ? componentPool.Pop()
                            : scenarioAllowingExecutionComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    /// <summary>
    /// A flag toggled by assignment. Setting false when it is already absent does nothing, because
    /// the comparison with the current value comes first.
    /// </summary>
    public bool isScenarioIntroInProgress {
        get { return HasComponent(CombatComponentsLookup.ScenarioIntroInProgress); }
        set {
            if (value != isScenarioIntroInProgress) {
                var index = CombatComponentsLookup.ScenarioIntroInProgress;
                if (value) {
                    var componentPool = GetComponentPool(index);
                    var component = componentPool.Count > 0
                            ? componentPool.Pop()
                            : scenarioIntroInProgressComponent;

                    AddComponent(index, component);
                } else {
                    RemoveComponent(index);
                }
            }
        }
    }

    //Entity.ScenarioMemoryDisplayed
    public PhantomBrigade.Combat.Components.ScenarioMemoryDisplayed scenarioMemoryDisplayed { get { return (PhantomBrigade.Combat.Components.ScenarioMemoryDisplayed)GetComponent(CombatComponentsLookup.ScenarioMemoryDisplayed); } }
    public bool hasScenarioMemoryDisplayed { get { return HasComponent(CombatComponentsLookup.ScenarioMemoryDisplayed); } }

    /// <summary>
    /// The component keeps a reference to the caller's HashSet, not a copy. Strings added to that
    /// set later appear in scenarioMemoryDisplayed.s without any replaced event. As a HashSet, it
    /// never holds the same string twice.
    /// </summary>
    public void AddScenarioMemoryDisplayed(System.Collections.Generic.HashSet<string> newS) {
        int index = 177;
        var component = (ScenarioMemoryDisplayed)CreateComponent(index, typeof(ScenarioMemoryDisplayed));
        component.s = newS;
        AddComponent(index, component);
    }

    /// <summary>
    /// Passing the same set instance again still raises the replaced event, which is one way to
    /// tell listeners that its contents changed.
    /// </summary>
    public void ReplaceScenarioMemoryDisplayed(System.Collections.Generic.HashSet<string> newS) {
        int index = 177;
        var component = (ScenarioMemoryDisplayed)CreateComponent(index, typeof(ScenarioMemoryDisplayed));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    public void RemoveScenarioMemoryDisplayed() {
        RemoveComponent(CombatComponentsLookup.ScenarioMemoryDisplayed);
    }

    //Entity.ScenarioPlaybackQueueAudioEvent
    public PhantomBrigade.Combat.Components.ScenarioPlaybackQueueAudioEvent scenarioPlaybackQueueAudioEvent { get { return (PhantomBrigade.Combat.Components.ScenarioPlaybackQueueAudioEvent)GetComponent(CombatComponentsLookup.ScenarioPlaybackQueueAudioEvent); } }
    public bool hasScenarioPlaybackQueueAudioEvent { get { return HasComponent(CombatComponentsLookup.ScenarioPlaybackQueueAudioEvent); } }

    /// <summary>
    /// The queue list is stored by reference, with its order as given. An empty list is a present
    /// component with nothing queued, which a has-check tells apart from no component at all.
    /// </summary>
    public void AddScenarioPlaybackQueueAudioEvent(System.Collections.Generic.List<PhantomBrigade.Data.DataBlockScenarioAudioEvent> newQueue) {
        int index = 178;
        var component = (ScenarioPlaybackQueueAudioEvent)CreateComponent(index, typeof(ScenarioPlaybackQueueAudioEvent));
        component.queue = newQueue;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replacing with a new list drops the component's link to the old one. The old list is not
    /// cleared by this call.
    /// </summary>
    public void ReplaceScenarioPlaybackQueueAudioEvent(System.Collections.Generic.List<PhantomBrigade.Data.DataBlockScenarioAudioEvent> newQueue) {
        int index = 178;
        var component = (ScenarioPlaybackQueueAudioEvent)CreateComponent(index, typeof(ScenarioPlaybackQueueAudioEvent));
        component.queue = newQueue;
        ReplaceComponent(index, component);
    }

    public void RemoveScenarioPlaybackQueueAudioEvent() {
        RemoveComponent(CombatComponentsLookup.ScenarioPlaybackQueueAudioEvent);
    }

    //Entity.ScenarioPlaybackQueueAudioState
    public PhantomBrigade.Combat.Components.ScenarioPlaybackQueueAudioState scenarioPlaybackQueueAudioState { get { return (PhantomBrigade.Combat.Components.ScenarioPlaybackQueueAudioState)GetComponent(CombatComponentsLookup.ScenarioPlaybackQueueAudioState); } }
    public bool hasScenarioPlaybackQueueAudioState { get { return HasComponent(CombatComponentsLookup.ScenarioPlaybackQueueAudioState); } }

    /// <summary>
    /// The same by-reference rule holds: later edits to the caller's list of audio states show
    /// through the component without an event.
    /// </summary>
    public void AddScenarioPlaybackQueueAudioState(System.Collections.Generic.List<PhantomBrigade.Data.DataBlockScenarioAudioState> newQueue) {
        int index = 179;
        var component = (ScenarioPlaybackQueueAudioState)CreateComponent(index, typeof(ScenarioPlaybackQueueAudioState));
        component.queue = newQueue;
        AddComponent(index, component);
    }

    public void ReplaceScenarioPlaybackQueueAudioState(System.Collections.Generic.List<PhantomBrigade.Data.DataBlockScenarioAudioState> newQueue) {
        int index = 179;
        var component = (ScenarioPlaybackQueueAudioState)CreateComponent(index, typeof(ScenarioPlaybackQueueAudioState));
        component.queue = newQueue;
        ReplaceComponent(index, component);
    }

    public void RemoveScenarioPlaybackQueueAudioState() {
        RemoveComponent(CombatComponentsLookup.ScenarioPlaybackQueueAudioState);
    }

    //Entity.ScenarioPlaybackQueueAudioSync
    public PhantomBrigade.Combat.Components.ScenarioPlaybackQueueAudioSync scenarioPlaybackQueueAudioSync { get { return (PhantomBrigade.Combat.Components.ScenarioPlaybackQueueAudioSync)GetComponent(CombatComponentsLookup.ScenarioPlaybackQueueAudioSync); } }
    public bool hasScenarioPlaybackQueueAudioSync { get { return HasComponent(CombatComponentsLookup.ScenarioPlaybackQueueAudioSync); } }

    /// <summary>
    /// The audio sync queue is stored by reference in its own slot, independent of the audio event
    /// and audio state queues.
    /// </summary>
    public void AddScenarioPlaybackQueueAudioSync(System.Collections.Generic.List<PhantomBrigade.Data.DataBlockScenarioAudioSync> newQueue) {
        int index = 180;
        var component = (ScenarioPlaybackQueueAudioSync)CreateComponent(index, typeof(ScenarioPlaybackQueueAudioSync));
        component.queue = newQueue;
        AddComponent(index, component);
    }

    public void ReplaceScenarioPlaybackQueueAudioSync(System.Collections.Generic.List<PhantomBrigade.Data.DataBlockScenarioAudioSync> newQueue) {
        int index = 180;
        var component = (ScenarioPlaybackQueueAudioSync)CreateComponent(index, typeof(ScenarioPlaybackQueueAudioSync));
        component.queue = newQueue;
        ReplaceComponent(index, component);
    }

    public void RemoveScenarioPlaybackQueueAudioSync() {
        RemoveComponent(CombatComponentsLookup.ScenarioPlaybackQueueAudioSync);
    }

    //Entity.ScenarioPlaybackQueueComms
    public PhantomBrigade.Combat.Components.ScenarioPlaybackQueueComms scenarioPlaybackQueueComms { get { return (PhantomBrigade.Combat.Components.ScenarioPlaybackQueueComms)GetComponent(CombatComponentsLookup.ScenarioPlaybackQueueComms); } }
    public bool hasScenarioPlaybackQueueComms { get { return HasComponent(CombatComponentsLookup.ScenarioPlaybackQueueComms); } }

    /// <summary>
    /// Holds a list of ScenarioScheduledComms. As with the audio queues, the list is shared with
    /// the caller rather than copied.
    /// </summary>
    public void AddScenarioPlaybackQueueComms(System.Collections.Generic.List<PhantomBrigade.Combat.Components.ScenarioScheduledComms> newQueue) {
        int index = 181;
        var component = (ScenarioPlaybackQueueComms)CreateComponent(index, typeof(ScenarioPlaybackQueueComms));
        component.queue = newQueue;
        AddComponent(index, component);
    }

    public void ReplaceScenarioPlaybackQueueComms(System.Collections.Generic.List<PhantomBrigade.Combat.Components.ScenarioScheduledComms> newQueue) {
        int index = 181;
        var component = (ScenarioPlaybackQueueComms)CreateComponent(index, typeof(ScenarioPlaybackQueueComms));
        component.queue = newQueue;
        ReplaceComponent(index, component);
    }

    public void RemoveScenarioPlaybackQueueComms() {
        RemoveComponent(CombatComponentsLookup.ScenarioPlaybackQueueComms);
    }

    //Entity.ScenarioStateLocations
    public PhantomBrigade.Combat.Components.ScenarioStateLocations scenarioStateLocations { get { return (PhantomBrigade.Combat.Components.ScenarioStateLocations)GetComponent(CombatComponentsLookup.ScenarioStateLocations); } }
    public bool hasScenarioStateLocations { get { return HasComponent(CombatComponentsLookup.ScenarioStateLocations); } }

    /// <summary>
    /// The SortedDictionary is stored by reference. Its keys stay ordered by the comparer it was
    /// built with, and each key is unique. Add throws if the entity already has this component.
    /// </summary>
    public void AddScenarioStateLocations(System.Collections.Generic.SortedDictionary<string, string> newS) {
        int index = 182;
        var component = (ScenarioStateLocations)CreateComponent(index, typeof(ScenarioStateLocations));
        component.s = newS;
        AddComponent(index, component);
    }
}
