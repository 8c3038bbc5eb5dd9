/*
 * Gives each combat entity typed access to its components in the Entitas framework, one block per
 * component type, all keyed by the slot numbers in CombatComponentsLookup. Data components get a
 * typed getter, a has-check and Add, Replace and Remove methods. Add and Replace both build a
 * fresh instance through CreateComponent, fill every field and then attach it. Marker components
 * that carry no data appear as a single bool property that adds or removes the marker. The entity
 * keeps no state of its own here; all reads and writes go through the base Entity's component
 * array and per-index pools.
 */
using UnityEngine;
using Entitas;
using Entitas.CodeGeneration.Attributes;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Combat.Systems;
using PhantomBrigade.Components;

#pragma warning disable 0414
public sealed partial class CombatEntity : Entity, IAssetEntity, IAssetKeyEntity, IAssetLinkEntity, IContextLinkPersistentEntity, IDestroyedEntity, IDurationEntity, IFacingEntity, IHiddenEntity, IIdEntity, IPositionEntity, IRotationEntity, IScaleEntity, IStartTimeEntity, ITransformLinkEntity, IUnitTagEntity
{
    // AIBehaviorKey

    public AIBehaviorKey aIBehaviorKey { get { return (AIBehaviorKey)GetComponent(CombatComponentsLookup.AIBehaviorKey); } }
    /// <summary>
    /// Check this before reading aIBehaviorKey: the getter casts GetComponent's result, and Entitas
    /// throws when the slot is empty instead of returning null.
    /// </summary>
    public bool hasAIBehaviorKey { get { return HasComponent(CombatComponentsLookup.AIBehaviorKey); } }

    /// <summary>
    /// Attaches a new AIBehaviorKey holding newKey. Entitas AddComponent throws if the entity
    /// already has one at this index or is no longer enabled, so callers that may run twice should
    /// use ReplaceAIBehaviorKey.
    /// </summary>
    public void AddAIBehaviorKey(string newKey)
    {
        // The lookup index picks both the component slot and the matching pool, so the same
        // constant must be used for CreateComponent and AddComponent.
        var index = CombatComponentsLookup.AIBehaviorKey;
        // CreateComponent pops a recycled instance from this index's pool when one is available
        // and only allocates otherwise, so the object may still hold values from an earlier owner.
        var component = (AIBehaviorKey)CreateComponent(index, typeof(AIBehaviorKey));
        // Every field is assigned before the component is attached, which overwrites any stale
        // pooled value and means listeners fired by AddComponent never see a half-filled
        // component.
        component.key = newKey;
        AddComponent(index, component);
    }

    /// <summary>
    /// Works whether or not the entity already has the component: Entitas ReplaceComponent adds
    /// when the slot is empty and swaps otherwise, raising a replaced event that reactive systems
    /// and groups pick up.
    /// </summary>
    public void ReplaceAIBehaviorKey(string newKey)
    {
        var index = CombatComponentsLookup.AIBehaviorKey;
        var component = (AIBehaviorKey)CreateComponent(index, typeof(AIBehaviorKey));
        component.key = newKey;
        // Because a new instance is always passed, the old and new objects differ and the previous
        // one goes back to the pool. For example, a key of "a" replaced with "b" leaves the entity
        // holding a different object whose key is "b".
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Detaches the AIBehaviorKey only; any other component on the entity is left as it is.
    /// </summary>
    public void RemoveAIBehaviorKey()
    {
        // Entitas throws when removing a component the entity lacks, so guard with
        // hasAIBehaviorKey if presence is uncertain.
        RemoveComponent(CombatComponentsLookup.AIBehaviorKey);
    }

    // AIControllable

    public bool isAIControllable
    {
        // A marker component has no fields, so its presence alone is the flag value; reading it
        // never throws.
        get { return HasComponent(CombatComponentsLookup.AIControllable); }
        // Setting the flag adds or removes the marker, so assignments become component events that
        // systems can react to.
        set
        {
            // The equality guard makes repeated assignments no-ops. Without it, setting true twice
            // would call AddComponent on an occupied slot and setting false twice would remove an
            // absent one, and Entitas throws in both cases.
            if (value != isAIControllable)
            {
                var index = CombatComponentsLookup.AIControllable;
                if (value)
                {
                    // The pool for this index is checked first so a previously removed marker
                    // object is reused before falling back to the shared instance.
                    var componentPool = GetComponentPool(index);
                    // With a pool count of 0 the shared aIControllableComponent object is
                    // attached. This is possible because the marker carries no data, so one
                    // instance can stand for the flag on many entities.
                    var component = componentPool.Count > 0 ? componentPool.Pop() : aIControllableComponent;
                    AddComponent(index, component);
                }
                else
                {
                    // Removal returns the marker to this index's pool, which is where the next
                    // set-to-true can pop it from.
                    RemoveComponent(index);
                }
            }
        }
    }

    // AIControllableNextTurn

    public bool isAIControllableNextTurn
    {
        // Kept at its own index, separate from AIControllable, so an entity can carry either flag,
        // both or neither, and setting one leaves the other untouched.
        get { return HasComponent(CombatComponentsLookup.AIControllableNextTurn); }
        set
        {
            // Same guard as the other flags: assigning the current value does nothing and raises
            // no events.
            if (value != isAIControllableNextTurn)
            {
                var index = CombatComponentsLookup.AIControllableNextTurn;
                if (value)
                {
                    var componentPool = GetComponentPool(index);
                    // Falls back to the shared aIControllableNextTurnComponent only when the pool
                    // for this index is empty.
                    var component = componentPool.Count > 0 ? componentPool.Pop() : aIControllableNextTurnComponent;
                    AddComponent(index, component);
                }
                else
                {
                    RemoveComponent(index);
                }
            }
        }
    }

    // AITargetingProfileKey

    public AITargetingProfileKey aITargetingProfileKey { get { return (AITargetingProfileKey)GetComponent(CombatComponentsLookup.AITargetingProfileKey); } }
    /// <summary>
    /// Use this before aITargetingProfileKey, whose getter casts a missing component and throws in
    /// Entitas instead of returning null.
    /// </summary>
    public bool hasAITargetingProfileKey { get { return HasComponent(CombatComponentsLookup.AITargetingProfileKey); } }

    /// <summary>
    /// Stores the key string as given; nothing here checks it for null or emptiness.
    /// </summary>
    public void AddAITargetingProfileKey(string newKey)
    {
        var index = CombatComponentsLookup.AITargetingProfileKey;
        var component = (AITargetingProfileKey)CreateComponent(index, typeof(AITargetingProfileKey));
        component.key = newKey;
        AddComponent(index, component);
    }

    /// <summary>
    /// Adds or swaps the profile key in one call, so it is the choice when the entity may already
    /// hold one.
    /// </summary>
    public void ReplaceAITargetingProfileKey(string newKey)
    {
        var index = CombatComponentsLookup.AITargetingProfileKey;
        var component = (AITargetingProfileKey)CreateComponent(index, typeof(AITargetingProfileKey));
        component.key = newKey;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Throws in Entitas if the entity has no AITargetingProfileKey.
    /// </summary>
    public void RemoveAITargetingProfileKey()
    {
        RemoveComponent(CombatComponentsLookup.AITargetingProfileKey);
    }

    // AirliftData

    public AirliftData airliftData { get { return (AirliftData)GetComponent(CombatComponentsLookup.AirliftData); } }
    /// <summary>
    /// AirliftData holds two vectors, a start position and a start direction, and both are set
    /// together by every Add or Replace.
    /// </summary>
    public bool hasAirliftData { get { return HasComponent(CombatComponentsLookup.AirliftData); } }

    /// <summary>
    /// Both vectors are written before AddComponent, so a system reacting to the add reads a
    /// matching position and direction pair rather than one fresh value and one stale pooled value.
    /// </summary>
    public void AddAirliftData(Vector3 newPositionStart, Vector3 newDirectionStart)
    {
        var index = CombatComponentsLookup.AirliftData;
        var component = (AirliftData)CreateComponent(index, typeof(AirliftData));
        component.positionStart = newPositionStart;
        component.directionStart = newDirectionStart;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replacing swaps both vectors at once; to change only one, pass the current value of the
    /// other read from airliftData.
    /// </summary>
    public void ReplaceAirliftData(Vector3 newPositionStart, Vector3 newDirectionStart)
    {
        var index = CombatComponentsLookup.AirliftData;
        var component = (AirliftData)CreateComponent(index, typeof(AirliftData));
        component.positionStart = newPositionStart;
        component.directionStart = newDirectionStart;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// After removal hasAirliftData reports false and airliftData throws until the component is
    /// added again.
    /// </summary>
    public void RemoveAirliftData()
    {
        RemoveComponent(CombatComponentsLookup.AirliftData);
    }

    // AlliesOverheat

    public bool isAlliesOverheat
    {
        // Reading the flag only tests the slot at CombatComponentsLookup.AlliesOverheat and does
        // not create anything.
        get { return HasComponent(CombatComponentsLookup.AlliesOverheat); }
        set
        {
            // Assigning the value the flag already has is ignored, so AddComponent and
            // RemoveComponent are only called on a real change.
            if (value != isAlliesOverheat)
            {
                var index = CombatComponentsLookup.AlliesOverheat;
                if (value)
                {
                    var componentPool = GetComponentPool(index);
                    // Reuses a pooled marker when the count is above zero, otherwise attaches the
                    // shared alliesOverheatComponent.
                    var component = componentPool.Count > 0 ? componentPool.Pop() : alliesOverheatComponent;
                    AddComponent(index, component);
                }
                else
                {
                    RemoveComponent(index);
                }
            }
        }
    }

    // AngularVelocity

    public AngularVelocity angularVelocity { get { return (AngularVelocity)GetComponent(CombatComponentsLookup.AngularVelocity); } }
    /// <summary>
    /// angularVelocity wraps a single Vector3 named v; check this flag first since the getter
    /// throws on a missing component.
    /// </summary>
    public bool hasAngularVelocity { get { return HasComponent(CombatComponentsLookup.AngularVelocity); } }

    /// <summary>
    /// Sets v and attaches the component; a second call without removal throws because the slot is
    /// taken.
    /// </summary>
    public void AddAngularVelocity(Vector3 newV)
    {
        var index = CombatComponentsLookup.AngularVelocity;
        var component = (AngularVelocity)CreateComponent(index, typeof(AngularVelocity));
        component.v = newV;
        AddComponent(index, component);
    }

    /// <summary>
    /// Swaps in a new AngularVelocity holding newV. For example, an entity holding (0,1,0) given
    /// (0,2,0) ends up holding a new component with (0,2,0), and the old object returns to the
    /// pool.
    /// </summary>
    public void ReplaceAngularVelocity(Vector3 newV)
    {
        var index = CombatComponentsLookup.AngularVelocity;
        var component = (AngularVelocity)CreateComponent(index, typeof(AngularVelocity));
        component.v = newV;
        ReplaceComponent(index, component);
    }

    public void RemoveAngularVelocity()
    {
        RemoveComponent(CombatComponentsLookup.AngularVelocity);
    }

    // AngularVelocityHistory

    public AngularVelocityHistory angularVelocityHistory { get { return (AngularVelocityHistory)GetComponent(CombatComponentsLookup.AngularVelocityHistory); } }
    /// <summary>
    /// AngularVelocityHistory keeps one Vector2 called range; the two values are stored exactly as
    /// passed.
    /// </summary>
    public bool hasAngularVelocityHistory { get { return HasComponent(CombatComponentsLookup.AngularVelocityHistory); } }

    /// <summary>
    /// Nothing checks whether range.x is below range.y, so callers decide what order the two values
    /// are in.
    /// </summary>
    public void AddAngularVelocityHistory(Vector2 newRange)
    {
        var index = CombatComponentsLookup.AngularVelocityHistory;
        var component = (AngularVelocityHistory)CreateComponent(index, typeof(AngularVelocityHistory));
        component.range = newRange;
        AddComponent(index, component);
    }

    /// <summary>
    /// Use this when a history may already be present; AddAngularVelocityHistory would throw in
    /// that case.
    /// </summary>
    public void ReplaceAngularVelocityHistory(Vector2 newRange)
    {
        var index = CombatComponentsLookup.AngularVelocityHistory;
        var component = (AngularVelocityHistory)CreateComponent(index, typeof(AngularVelocityHistory));
        component.range = newRange;
        ReplaceComponent(index, component);
    }

    public void RemoveAngularVelocityHistory()
    {
        RemoveComponent(CombatComponentsLookup.AngularVelocityHistory);
    }

    // AnimationTimer

    public AnimationTimer animationTimer { get { return (AnimationTimer)GetComponent(CombatComponentsLookup.AnimationTimer); } }
    /// <summary>
    /// AnimationTimer wraps one float f; Add and Replace take it as given, with no clamping or sign
    /// check.
    /// </summary>
    public bool hasAnimationTimer { get { return HasComponent(CombatComponentsLookup.AnimationTimer); } }

    /// <summary>
    /// Throws in Entitas if an AnimationTimer is already attached; use ReplaceAnimationTimer to
    /// reset a running timer.
    /// </summary>
    public void AddAnimationTimer(float newF)
    {
        var index = CombatComponentsLookup.AnimationTimer;
        var component = (AnimationTimer)CreateComponent(index, typeof(AnimationTimer));
        component.f = newF;
        AddComponent(index, component);
    }

    /// <summary>
    /// Each call raises a replaced event even when newF equals the current value, because a new
    /// component object is always passed in.
    /// </summary>
    public void ReplaceAnimationTimer(float newF)
    {
        var index = CombatComponentsLookup.AnimationTimer;
        var component = (AnimationTimer)CreateComponent(index, typeof(AnimationTimer));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveAnimationTimer()
    {
        RemoveComponent(CombatComponentsLookup.AnimationTimer);
    }

    // ArrivalTime

    public ArrivalTime arrivalTime { get { return (ArrivalTime)GetComponent(CombatComponentsLookup.ArrivalTime); } }
    /// <summary>
    /// ArrivalTime also stores one float f, taken as given with no range check.
    /// </summary>
    public bool hasArrivalTime { get { return HasComponent(CombatComponentsLookup.ArrivalTime); } }

    /// <summary>
    /// Attaches ArrivalTime holding newF; the slot must be empty beforehand.
    /// </summary>
    public void AddArrivalTime(float newF)
    {
        var index = CombatComponentsLookup.ArrivalTime;
        var component = (ArrivalTime)CreateComponent(index, typeof(ArrivalTime));
        component.f = newF;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replaces or adds the arrival time in one call.
    /// </summary>
    public void ReplaceArrivalTime(float newF)
    {
        var index = CombatComponentsLookup.ArrivalTime;
        var component = (ArrivalTime)CreateComponent(index, typeof(ArrivalTime));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveArrivalTime()
    {
        RemoveComponent(CombatComponentsLookup.ArrivalTime);
    }

    // Asset

    public AssetComponent asset { get { return (AssetComponent)GetComponent(CombatComponentsLookup.Asset); } }
    /// <summary>
    /// The component type here is AssetComponent while the property is named asset; both refer to
    /// the slot at CombatComponentsLookup.Asset.
    /// </summary>
    public bool hasAsset { get { return HasComponent(CombatComponentsLookup.Asset); } }

    /// <summary>
    /// Stores the string s as given; an empty string is stored like any other value.
    /// </summary>
    public void AddAsset(string newS)
    {
        var index = CombatComponentsLookup.Asset;
        var component = (AssetComponent)CreateComponent(index, typeof(AssetComponent));
        component.s = newS;
        AddComponent(index, component);
    }

    /// <summary>
    /// Swapping the string triggers a replaced event, so systems watching this index see every
    /// change, including a change to the same text.
    /// </summary>
    public void ReplaceAsset(string newS)
    {
        var index = CombatComponentsLookup.Asset;
        var component = (AssetComponent)CreateComponent(index, typeof(AssetComponent));
        component.s = newS;
        ReplaceComponent(index, component);
    }

    public void RemoveAsset()
    {
        RemoveComponent(CombatComponentsLookup.Asset);
    }

    // AssetKey

    public AssetKey assetKey { get { return (AssetKey)GetComponent(CombatComponentsLookup.AssetKey); } }
    /// <summary>
    /// AssetKey is a separate component from Asset with its own index, so an entity can hold either
    /// one or both with different strings.
    /// </summary>
    public bool hasAssetKey { get { return HasComponent(CombatComponentsLookup.AssetKey); } }

    /// <summary>
    /// Attaches an AssetKey with newKey; throws if one is already present.
    /// </summary>
    public void AddAssetKey(string newKey)
    {
        var index = CombatComponentsLookup.AssetKey;
        var component = (AssetKey)CreateComponent(index, typeof(AssetKey));
        component.key = newKey;
        AddComponent(index, component);
    }

    /// <summary>
    /// Adds or swaps the key without a separate presence check.
    /// </summary>
    public void ReplaceAssetKey(string newKey)
    {
        var index = CombatComponentsLookup.AssetKey;
        var component = (AssetKey)CreateComponent(index, typeof(AssetKey));
        component.key = newKey;
        ReplaceComponent(index, component);
    }

    public void RemoveAssetKey()
    {
        RemoveComponent(CombatComponentsLookup.AssetKey);
    }

    // AssetLink

    public AssetLink assetLink { get { return (AssetLink)GetComponent(CombatComponentsLookup.AssetLink); } }
    /// <summary>
    /// AssetLink pairs a key string with an AssetLinker reference, and both are set on every Add or
    /// Replace.
    /// </summary>
    public bool hasAssetLink { get { return HasComponent(CombatComponentsLookup.AssetLink); } }

    /// <summary>
    /// The AssetLinker is stored as a reference alongside its key; this method does not check that
    /// the two belong together.
    /// </summary>
    public void AddAssetLink(string newKey, AssetLinker newInstance)
    {
        var index = CombatComponentsLookup.AssetLink;
        var component = (AssetLink)CreateComponent(index, typeof(AssetLink));
        component.key = newKey;
        component.instance = newInstance;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replaces key and instance together; passing the current key with a new instance is how just
    /// the instance would be changed.
    /// </summary>
    public void ReplaceAssetLink(string newKey, AssetLinker newInstance)
    {
        var index = CombatComponentsLookup.AssetLink;
        var component = (AssetLink)CreateComponent(index, typeof(AssetLink));
        component.key = newKey;
        component.instance = newInstance;
        ReplaceComponent(index, component);
    }

    /// <summary>
    /// Detaches the link by its index and does nothing else with the stored AssetLinker object.
    /// </summary>
    public void RemoveAssetLink()
    {
        RemoveComponent(CombatComponentsLookup.AssetLink);
    }

    // AuthoritativeRigidbody

    public AuthoritativeRigidbody authoritativeRigidbody { get { return (AuthoritativeRigidbody)GetComponent(CombatComponentsLookup.AuthoritativeRigidbody); } }
    /// <summary>
    /// AuthoritativeRigidbody holds a single RigidbodyObjectPooled reference in the field rb.
    /// </summary>
    public bool hasAuthoritativeRigidbody { get { return HasComponent(CombatComponentsLookup.AuthoritativeRigidbody); } }

    /// <summary>
    /// Stores newRb by reference and attaches it; the slot must be empty beforehand.
    /// </summary>
    public void AddAuthoritativeRigidbody(RigidbodyObjectPooled newRb)
    {
        var index = CombatComponentsLookup.AuthoritativeRigidbody;
        var component = (AuthoritativeRigidbody)CreateComponent(index, typeof(AuthoritativeRigidbody));
        component.rb = newRb;
        AddComponent(index, component);
    }

    /// <summary>
    /// Swaps in a component pointing at newRb; the previous component object goes back to the pool.
    /// </summary>
    public void ReplaceAuthoritativeRigidbody(RigidbodyObjectPooled newRb)
    {
        var index = CombatComponentsLookup.AuthoritativeRigidbody;
        var component = (AuthoritativeRigidbody)CreateComponent(index, typeof(AuthoritativeRigidbody));
        component.rb = newRb;
        ReplaceComponent(index, component);
    }

    public void RemoveAuthoritativeRigidbody()
    {
        RemoveComponent(CombatComponentsLookup.AuthoritativeRigidbody);
    }

    // BarrierDamaged

    public bool isBarrierDamaged
    {
        // Tests only the presence of the BarrierDamaged marker.
        get { return HasComponent(CombatComponentsLookup.BarrierDamaged); }
        set
        {
            // Matching values are ignored, so setting true on an already damaged entity raises no
            // add event.
            if (value != isBarrierDamaged)
            {
                var index = CombatComponentsLookup.BarrierDamaged;
                if (value)
                {
                    var componentPool = GetComponentPool(index);
                    // A pooled marker is reused before the shared barrierDamagedComponent
                    // instance.
                    var component = componentPool.Count > 0 ? componentPool.Pop() : barrierDamagedComponent;
                    AddComponent(index, component);
                }
                else
                {
                    RemoveComponent(index);
                }
            }
        }
    }

    // BarrierRegenerating

    public bool isBarrierRegenerating
    {
        // BarrierRegenerating has its own index, so this flag is independent of isBarrierDamaged
        // and both can be true at once.
        get { return HasComponent(CombatComponentsLookup.BarrierRegenerating); }
        set
        {
            if (value != isBarrierRegenerating)
            {
                var index = CombatComponentsLookup.BarrierRegenerating;
                if (value)
                {
                    var componentPool = GetComponentPool(index);
                    // Falls back to the shared barrierRegeneratingComponent when no pooled marker
                    // exists.
                    var component = componentPool.Count > 0 ? componentPool.Pop() : barrierRegeneratingComponent;
                    AddComponent(index, component);
                }
                else
                {
                    // Removing returns the marker to its pool and only runs when the flag was
                    // true.
                    RemoveComponent(index);
                }
            }
        }
    }

    // BeamChild

    public BeamChild beamChild { get { return (BeamChild)GetComponent(CombatComponentsLookup.BeamChild); } }
    /// <summary>
    /// BeamChild stores one int, entId, as passed; nothing here checks that it refers to a live
    /// entity.
    /// </summary>
    public bool hasBeamChild { get { return HasComponent(CombatComponentsLookup.BeamChild); } }

    /// <summary>
    /// Attaches the child id; throws in Entitas if a BeamChild already exists on this entity.
    /// </summary>
    public void AddBeamChild(int newEntId)
    {
        var index = CombatComponentsLookup.BeamChild;
        var component = (BeamChild)CreateComponent(index, typeof(BeamChild));
        component.entId = newEntId;
        AddComponent(index, component);
    }

    public void ReplaceBeamChild(int newEntId)
    {
        var index = CombatComponentsLookup.BeamChild;
        var component = (BeamChild)CreateComponent(index, typeof(BeamChild));
        component.entId = newEntId;
        ReplaceComponent(index, component);
    }

    public void RemoveBeamChild()
    {
        RemoveComponent(CombatComponentsLookup.BeamChild);
    }

    // BeamDamageTickAccumulator

    public BeamDamageTickAccumulator beamDamageTickAccumulator { get { return (BeamDamageTickAccumulator)GetComponent(CombatComponentsLookup.BeamDamageTickAccumulator); } }
    /// <summary>
    /// BeamDamageTickAccumulator wraps a single float f.
    /// </summary>
    public bool hasBeamDamageTickAccumulator { get { return HasComponent(CombatComponentsLookup.BeamDamageTickAccumulator); } }

    /// <summary>
    /// Sets the starting value f and attaches the component; the value is taken as given.
    /// </summary>
    public void AddBeamDamageTickAccumulator(float newF)
    {
        var index = CombatComponentsLookup.BeamDamageTickAccumulator;
        var component = (BeamDamageTickAccumulator)CreateComponent(index, typeof(BeamDamageTickAccumulator));
        component.f = newF;
        AddComponent(index, component);
    }

    /// <summary>
    /// Writing a new total means building a new component with it, since Replace always swaps the
    /// whole object.
    /// </summary>
    public void ReplaceBeamDamageTickAccumulator(float newF)
    {
        var index = CombatComponentsLookup.BeamDamageTickAccumulator;
        var component = (BeamDamageTickAccumulator)CreateComponent(index, typeof(BeamDamageTickAccumulator));
        component.f = newF;
        ReplaceComponent(index, component);
    }

    public void RemoveBeamDamageTickAccumulator()
    {
        RemoveComponent(CombatComponentsLookup.BeamDamageTickAccumulator);
    }

    // BeamDamageVulnerability

    public BeamDamageVulnerability beamDamageVulnerability { get { return (BeamDamageVulnerability)GetComponent(CombatComponentsLookup.BeamDamageVulnerability); } }
    /// <summary>
    /// BeamDamageVulnerability carries two floats, multiplier and decayPause, always written
    /// together.
    /// </summary>
    public bool hasBeamDamageVulnerability { get { return HasComponent(CombatComponentsLookup.BeamDamageVulnerability); } }

    /// <summary>
    /// Both parameters are floats, so passing them in the wrong order compiles; the order is
    /// multiplier first, then decayPause.
    /// </summary>
    public void AddBeamDamageVulnerability(float newMultiplier, float newDecayPause)
    {
        var index = CombatComponentsLookup.BeamDamageVulnerability;
        var component = (BeamDamageVulnerability)CreateComponent(index, typeof(BeamDamageVulnerability));
        component.multiplier = newMultiplier;
        component.decayPause = newDecayPause;
        AddComponent(index, component);
    }

    /// <summary>
    /// Swaps both values at once; to change one, read the other from beamDamageVulnerability and
    /// pass it back.
    /// </summary>
    public void ReplaceBeamDamageVulnerability(float newMultiplier, float newDecayPause)
    {
        var index = CombatComponentsLookup.BeamDamageVulnerability;
        var component = (BeamDamageVulnerability)CreateComponent(index, typeof(BeamDamageVulnerability));
        component.multiplier = newMultiplier;
        component.decayPause = newDecayPause;
        ReplaceComponent(index, component);
    }

    public void RemoveBeamDamageVulnerability()
    {
        RemoveComponent(CombatComponentsLookup.BeamDamageVulnerability);
    }

    // BeamEmitter

    public BeamEmitter beamEmitter { get { return (BeamEmitter)GetComponent(CombatComponentsLookup.BeamEmitter); } }
    /// <summary>
    /// BeamEmitter keeps a single int, combatID, as passed.
    /// </summary>
    public bool hasBeamEmitter { get { return HasComponent(CombatComponentsLookup.BeamEmitter); } }

    /// <summary>
    /// Attaches the id; the slot must be empty beforehand.
    /// </summary>
    public void AddBeamEmitter(int newCombatID)
    {
        var index = CombatComponentsLookup.BeamEmitter;
        var component = (BeamEmitter)CreateComponent(index, typeof(BeamEmitter));
        component.combatID = newCombatID;
        AddComponent(index, component);
    }

    public void ReplaceBeamEmitter(int newCombatID)
    {
        var index = CombatComponentsLookup.BeamEmitter;
        var component = (BeamEmitter)CreateComponent(index, typeof(BeamEmitter));
        component.combatID = newCombatID;
        ReplaceComponent(index, component);
    }

    public void RemoveBeamEmitter()
    {
        RemoveComponent(CombatComponentsLookup.BeamEmitter);
    }

    // BeamParent

    public BeamParent beamParent { get { return (BeamParent)GetComponent(CombatComponentsLookup.BeamParent); } }
    /// <summary>
    /// BeamParent pairs two ints, generationId and entId, in that parameter order.
    /// </summary>
    public bool hasBeamParent { get { return HasComponent(CombatComponentsLookup.BeamParent); } }

    /// <summary>
    /// Both arguments are ints, so swapping them compiles silently; generationId comes first.
    /// </summary>
    public void AddBeamParent(int newGenerationId, int newEntId)
    {
        var index = CombatComponentsLookup.BeamParent;
        var component = (BeamParent)CreateComponent(index, typeof(BeamParent));
        component.generationId = newGenerationId;
        component.entId = newEntId;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replaces both ids together in one new component.
    /// </summary>
    public void ReplaceBeamParent(int newGenerationId, int newEntId)
    {
        var index = CombatComponentsLookup.BeamParent;
        var component = (BeamParent)CreateComponent(index, typeof(BeamParent));
        component.generationId = newGenerationId;
        component.entId = newEntId;
        ReplaceComponent(index, component);
    }

    public void RemoveBeamParent()
    {
        RemoveComponent(CombatComponentsLookup.BeamParent);
    }

    // BeamReflector

    public BeamReflector beamReflector { get { return (BeamReflector)GetComponent(CombatComponentsLookup.BeamReflector); } }
    /// <summary>
    /// BeamReflector holds a target entity id, a target position, an angle dot value and an owner
    /// id.
    /// </summary>
    public bool hasBeamReflector { get { return HasComponent(CombatComponentsLookup.BeamReflector); } }

    /// <summary>
    /// Four fields are filled before attaching. The two ints are newTargetEntId first and
    /// newOwnerId last, so mixing them up compiles without error.
    /// </summary>
    public void AddBeamReflector(int newTargetEntId, Vector3 newTargetPos, float newAngleDot, int newOwnerId)
    {
        var index = CombatComponentsLookup.BeamReflector;
        var component = (BeamReflector)CreateComponent(index, typeof(BeamReflector));
        component.targetEntId = newTargetEntId;
        component.targetPos = newTargetPos;
        component.angleDot = newAngleDot;
        component.ownerId = newOwnerId;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replaces all four values at once, even if only one of them changes.
    /// </summary>
    public void ReplaceBeamReflector(int newTargetEntId, Vector3 newTargetPos, float newAngleDot, int newOwnerId)
    {
        var index = CombatComponentsLookup.BeamReflector;
        var component = (BeamReflector)CreateComponent(index, typeof(BeamReflector));
        component.targetEntId = newTargetEntId;
        component.targetPos = newTargetPos;
        component.angleDot = newAngleDot;
        component.ownerId = newOwnerId;
        ReplaceComponent(index, component);
    }

    public void RemoveBeamReflector()
    {
        RemoveComponent(CombatComponentsLookup.BeamReflector);
    }

    // BeamStats

    public BeamStats beamStats { get { return (BeamStats)GetComponent(CombatComponentsLookup.BeamStats); } }
    /// <summary>
    /// BeamStats bundles five floats, all set together on every Add or Replace.
    /// </summary>
    public bool hasBeamStats { get { return HasComponent(CombatComponentsLookup.BeamStats); } }

    /// <summary>
    /// All five parameters are floats, so the compiler cannot catch a misordering; the order is
    /// range max, damage radius, damage buildup, projectile speed, then reflection angle limit.
    /// </summary>
    public void AddBeamStats(float newWeaponRangeMax, float newWeaponDamageRadius, float newWeaponDamageBuildup, float newWeaponProjectileSpeed, float newReflectionAngleLimit)
    {
        var index = CombatComponentsLookup.BeamStats;
        var component = (BeamStats)CreateComponent(index, typeof(BeamStats));
        component.weaponRangeMax = newWeaponRangeMax;
        component.weaponDamageRadius = newWeaponDamageRadius;
        component.weaponDamageBuildup = newWeaponDamageBuildup;
        component.weaponProjectileSpeed = newWeaponProjectileSpeed;
        component.reflectionAngleLimit = newReflectionAngleLimit;
        AddComponent(index, component);
    }

    /// <summary>
    /// Same five-float order as AddBeamStats; the whole set is replaced in one call.
    /// </summary>
    public void ReplaceBeamStats(float newWeaponRangeMax, float newWeaponDamageRadius, float newWeaponDamageBuildup, float newWeaponProjectileSpeed, float newReflectionAngleLimit)
    {
        var index = CombatComponentsLookup.BeamStats;
        var component = (BeamStats)CreateComponent(index, typeof(BeamStats));
        component.weaponRangeMax = newWeaponRangeMax;
        component.weaponDamageRadius = newWeaponDamageRadius;
        component.weaponDamageBuildup = newWeaponDamageBuildup;
        component.weaponProjectileSpeed = newWeaponProjectileSpeed;
        component.reflectionAngleLimit = newReflectionAngleLimit;
        ReplaceComponent(index, component);
    }

    public void RemoveBeamStats()
    {
        RemoveComponent(CombatComponentsLookup.BeamStats);
    }

    // BoxCollision

    public BoxCollision boxCollision { get { return (BoxCollision)GetComponent(CombatComponentsLookup.BoxCollision); } }
    /// <summary>
    /// BoxCollision stores halfSize and center, two Vector3 values in that order.
    /// </summary>
    public bool hasBoxCollision { get { return HasComponent(CombatComponentsLookup.BoxCollision); } }

    /// <summary>
    /// halfSize is passed first and center second; both are Vector3, so swapping them still
    /// compiles.
    /// </summary>
    public void AddBoxCollision(Vector3 newHalfSize, Vector3 newCenter)
    {
        var index = CombatComponentsLookup.BoxCollision;
        var component = (BoxCollision)CreateComponent(index, typeof(BoxCollision));
        component.halfSize = newHalfSize;
        component.center = newCenter;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replaces both box vectors at once with a new component.
    /// </summary>
    public void ReplaceBoxCollision(Vector3 newHalfSize, Vector3 newCenter)
    {
        var index = CombatComponentsLookup.BoxCollision;
        var component = (BoxCollision)CreateComponent(index, typeof(BoxCollision));
        component.halfSize = newHalfSize;
        component.center = newCenter;
        ReplaceComponent(index, component);
    }

    public void RemoveBoxCollision()
    {
        RemoveComponent(CombatComponentsLookup.BoxCollision);
    }

    // ChildEntityLink

    public ChildEntityLink childEntityLink { get { return (ChildEntityLink)GetComponent(CombatComponentsLookup.ChildEntityLink); } }
    /// <summary>
    /// ChildEntityLink holds one int, combatID, as passed.
    /// </summary>
    public bool hasChildEntityLink { get { return HasComponent(CombatComponentsLookup.ChildEntityLink); } }

    /// <summary>
    /// Attaches the link; throws in Entitas if one is already present.
    /// </summary>
    public void AddChildEntityLink(int newCombatID)
    {
        var index = CombatComponentsLookup.ChildEntityLink;
        var component = (ChildEntityLink)CreateComponent(index, typeof(ChildEntityLink));
        component.combatID = newCombatID;
        AddComponent(index, component);
    }

    public void ReplaceChildEntityLink(int newCombatID)
    {
        var index = CombatComponentsLookup.ChildEntityLink;
        var component = (ChildEntityLink)CreateComponent(index, typeof(ChildEntityLink));
        component.combatID = newCombatID;
        ReplaceComponent(index, component);
    }

    public void RemoveChildEntityLink()
    {
        RemoveComponent(CombatComponentsLookup.ChildEntityLink);
    }

    // CollidedEntity

    public CollidedEntity collidedEntity { get { return (CollidedEntity)GetComponent(CombatComponentsLookup.CollidedEntity); } }
    /// <summary>
    /// CollidedEntity stores one int, combatID, as passed.
    /// </summary>
    public bool hasCollidedEntity { get { return HasComponent(CombatComponentsLookup.CollidedEntity); } }

    /// <summary>
    /// Adds the collided id; a second Add without removal throws.
    /// </summary>
    public void AddCollidedEntity(int newCombatID)
    {
        var index = CombatComponentsLookup.CollidedEntity;
        var component = (CollidedEntity)CreateComponent(index, typeof(CollidedEntity));
        component.combatID = newCombatID;
        AddComponent(index, component);
    }

    /// <summary>
    /// Use this when the entity may already hold a CollidedEntity, for example after a second
    /// contact.
    /// </summary>
    public void ReplaceCollidedEntity(int newCombatID)
    {
        var index = CombatComponentsLookup.CollidedEntity;
        var component = (CollidedEntity)CreateComponent(index, typeof(CollidedEntity));
        component.combatID = newCombatID;
        ReplaceComponent(index, component);
    }

    public void RemoveCollidedEntity()
    {
        RemoveComponent(CombatComponentsLookup.CollidedEntity);
    }

    // CollisionContactPoint

    public CollisionContactPoint collisionContactPoint { get { return (CollisionContactPoint)GetComponent(CombatComponentsLookup.CollisionContactPoint); } }
    /// <summary>
    /// CollisionContactPoint holds a position and a normal, both Vector3, written together.
    /// </summary>
    public bool hasCollisionContactPoint { get { return HasComponent(CombatComponentsLookup.CollisionContactPoint); } }

    /// <summary>
    /// Position comes first and normal second; nothing here normalizes the normal vector.
    /// </summary>
    public void AddCollisionContactPoint(Vector3 newPosition, Vector3 newNormal)
    {
        var index = CombatComponentsLookup.CollisionContactPoint;
        var component = (CollisionContactPoint)CreateComponent(index, typeof(CollisionContactPoint));
        component.position = newPosition;
        component.normal = newNormal;
        AddComponent(index, component);
    }

    /// <summary>
    /// Replaces position and normal together in one new component.
    /// </summary>
    public void ReplaceCollisionContactPoint(Vector3 newPosition, Vector3 newNormal)
    {
        var index = CombatComponentsLookup.CollisionContactPoint;
        var component = (CollisionContactPoint)CreateComponent(index, typeof(CollisionContactPoint));
        component.position = newPosition;
        component.normal = newNormal;
        ReplaceComponent(index, component);
    }

    public void RemoveCollisionContactPoint()
    {
        RemoveComponent(CombatComponentsLookup.CollisionContactPoint);
    }

    // CollisionDamageScale

    public CollisionDamageScale collisionDamageScale { get { return (CollisionDamageScale)GetComponent(CombatComponentsLookup.CollisionDamageScale); } }
    /// <summary>
    /// CollisionDamageScale wraps one float f; check this before reading collisionDamageScale to
    /// avoid an Entitas exception.
    /// </summary>
    public bool hasCollisionDamageScale { get { return HasComponent(CombatComponentsLookup.CollisionDamageScale); } }

    /// <summary>
    /// Stores newF as given, with no clamping, and attaches it; the slot must be empty beforehand.
    /// </summary>
    public void AddCollisionDamageScale(float newF)
    {
        var index = CombatComponentsLookup.CollisionDamageScale;
        var component = (CollisionDamageScale)CreateComponent(index, typeof(CollisionDamageScale));
        component.f = newF;
        AddComponent(index, component);
    }
}
#pragma warning restore 0414
