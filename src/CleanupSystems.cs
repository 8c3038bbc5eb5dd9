/*
 * Clears per-frame combat data during the Entitas cleanup phase. Each class builds one live group
 * over a single combat component in its constructor, then on every Cleanup call either destroys
 * the matching entities or strips that one component or flag from them. The Destroyed and Trigger
 * systems remove whole entities, while the others leave the entity alive and only drop the
 * component. The classes share no state. Each owns its group and a reusable buffer. If an entity
 * matches several groups, the order in which these systems were added decides which one reaches it
 * first: once destroyed, it is in no group for the systems after.
 */
using System.Collections.Generic;
using Entitas;


/// <summary>
/// Destroys every combat entity tagged Destroyed, so marking an entity is enough to have it torn
/// down at the end of the frame.
/// </summary>
public sealed class DestroyDestroyedCombatSystem  : ICleanupSystem {

    /// <summary>
    /// Entitas keeps a group's membership current as components change, so it is fetched once here
    /// instead of on every Cleanup.
    /// </summary>
    readonly IGroup<CombatEntity> _group;

    /// <summary>
    /// Reused on every call to avoid allocating a new array each frame. It belongs to this system
    /// alone.
    /// </summary>
    readonly List<CombatEntity> _buffer = new List<CombatEntity>();

    public DestroyDestroyedCombatSystem(Contexts contexts) {
        _group = contexts.combat.GetGroup(CombatMatcher.Destroyed);
    }

    public void Cleanup() {
        // GetEntities fills the buffer with the group's current members. Looping over that copy
        // matters because each Destroy removes the entity from the group being read. An empty
        // group simply yields no iterations.
        foreach (var e in _group.GetEntities(_buffer)) {
            e.Destroy();
        }
    }
}

/// <summary>
/// Destroys entities carrying TriggerEnter, so such an entity is gone by the next frame.
/// </summary>
public sealed class DestroyTriggerEnterCombatSystem  : ICleanupSystem {

    readonly IGroup<CombatEntity> _group;

    readonly List<CombatEntity> _buffer = new List<CombatEntity>();

    public DestroyTriggerEnterCombatSystem(Contexts contexts) {
        _group = contexts.combat.GetGroup(CombatMatcher.TriggerEnter);
    }

    public void Cleanup() {
        foreach (var e in _group.GetEntities(_buffer)) {
            e.Destroy();
        }
    }
}

/// <summary>
/// Same pattern as the enter variant, for TriggerExit entities.
/// </summary>
public sealed class DestroyTriggerExitCombatSystem  : ICleanupSystem {

    readonly IGroup<CombatEntity> _group;

    readonly List<CombatEntity> _buffer = new List<CombatEntity>();

    public DestroyTriggerExitCombatSystem(Contexts contexts) {
        _group = contexts.combat.GetGroup(CombatMatcher.TriggerExit);
    }

    public void Cleanup() {
        foreach (var e in _group.GetEntities(_buffer)) {
            e.Destroy();
        }
    }
}

/// <summary>
/// Same pattern again, for TriggerStay entities.
/// </summary>
public sealed class DestroyTriggerStayCombatSystem  : ICleanupSystem {

    readonly IGroup<CombatEntity> _group;

    readonly List<CombatEntity> _buffer = new List<CombatEntity>();

    public DestroyTriggerStayCombatSystem(Contexts contexts) {
        _group = contexts.combat.GetGroup(CombatMatcher.TriggerStay);
    }

    public void Cleanup() {
        // Destroying the entity clears all of its components at once, so no separate removal of
        // TriggerStay is needed.
        foreach (var e in _group.GetEntities(_buffer)) {
            e.Destroy();
        }
    }
}

/// <summary>
/// Removes CollidedEntity but keeps the entity. Anything else it carries survives into the next
/// frame.
/// </summary>
public sealed class RemoveCollidedEntityCombatSystem  : ICleanupSystem {

    readonly IGroup<CombatEntity> _group;

    readonly List<CombatEntity> _buffer = new List<CombatEntity>();

    public RemoveCollidedEntityCombatSystem(Contexts contexts) {
        _group = contexts.combat.GetGroup(CombatMatcher.CollidedEntity);
    }

    public void Cleanup() {
        foreach (var e in _group.GetEntities(_buffer)) {
            // The removal takes the entity out of this group, so an entity handled here is not
            // seen again unless the component is added anew.
            e.RemoveCollidedEntity();
        }
    }
}

/// <summary>
/// Drops CollisionContactPoint. Like the other collision-data removals below, it runs every frame
/// whether or not the group is empty.
/// </summary>
public sealed class RemoveCollisionContactPointCombatSystem  : ICleanupSystem {

    readonly IGroup<CombatEntity> _group;

    readonly List<CombatEntity> _buffer = new List<CombatEntity>();

    public RemoveCollisionContactPointCombatSystem(Contexts contexts) {
        _group = contexts.combat.GetGroup(CombatMatcher.CollisionContactPoint);
    }

    public void Cleanup() {
        foreach (var e in _group.GetEntities(_buffer)) {
            e.RemoveCollisionContactPoint();
        }
    }
}

/// <summary>
/// Drops CollisionDamageScale from each entity that has it.
/// </summary>
public sealed class RemoveCollisionDamageScaleCombatSystem  : ICleanupSystem {

    readonly IGroup<CombatEntity> _group;

    readonly List<CombatEntity> _buffer = new List<CombatEntity>();

    public RemoveCollisionDamageScaleCombatSystem(Contexts contexts) {
        _group = contexts.combat.GetGroup(CombatMatcher.CollisionDamageScale);
    }

    public void Cleanup() {
        foreach (var e in _group.GetEntities(_buffer)) {
            e.RemoveCollisionDamageScale();
        }
    }
}

/// <summary>
/// Clears CollisionEnter through a property assignment rather than a Remove call.
/// </summary>
public sealed class RemoveCollisionEnterCombatSystem  : ICleanupSystem {

    readonly IGroup<CombatEntity> _group;

    readonly List<CombatEntity> _buffer = new List<CombatEntity>();

    public RemoveCollisionEnterCombatSystem(Contexts contexts) {
        _group = contexts.combat.GetGroup(CombatMatcher.CollisionEnter);
    }

    public void Cleanup() {
        foreach (var e in _group.GetEntities(_buffer)) {
            e.CollisionEnter = false;
        }
    }
}

/// <summary>
/// Drops CollisionImpactVector from each entity that has it.
/// </summary>
public sealed class RemoveCollisionImpactVectorCombatSystem  : ICleanupSystem {

    readonly IGroup<CombatEntity> _group;

    readonly List<CombatEntity> _buffer = new List<CombatEntity>();

    public RemoveCollisionImpactVectorCombatSystem(Contexts contexts) {
        _group = contexts.combat.GetGroup(CombatMatcher.CollisionImpactVector);
    }

    public void Cleanup() {
        foreach (var e in _group.GetEntities(_buffer)) {
            e.RemoveCollisionImpactVector();
        }
    }
}

/// <summary>
/// Drops CollisionImpulse from each entity that has it.
/// </summary>
public sealed class RemoveCollisionImpulseCombatSystem  : ICleanupSystem {

    readonly IGroup<CombatEntity> _group;

    readonly List<CombatEntity> _buffer = new List<CombatEntity>();

    public RemoveCollisionImpulseCombatSystem(Contexts contexts) {
        _group = contexts.combat.GetGroup(CombatMatcher.CollisionImpulse);
    }

    public void Cleanup() {
        foreach (var e in _group.GetEntities(_buffer)) {
            e.RemoveCollisionImpulse();
        }
    }
}

/// <summary>
/// Drops CollisionOther from each entity that has it.
/// </summary>
public sealed class RemoveCollisionOtherCombatSystem  : ICleanupSystem {

    readonly IGroup<CombatEntity> _group;

    readonly List<CombatEntity> _buffer = new List<CombatEntity>();

    public RemoveCollisionOtherCombatSystem(Contexts contexts) {
        _group = contexts.combat.GetGroup(CombatMatcher.CollisionOther);
    }

    public void Cleanup() {
        foreach (var e in _group.GetEntities(_buffer)) {
            e.RemoveCollisionOther();
        }
    }
}

public sealed class RemoveCollisionPenetratingCombatSystem  : ICleanupSystem {

    readonly IGroup<CombatEntity> _group;

    readonly List<CombatEntity> _buffer = new List<CombatEntity>();

    public RemoveCollisionPenetratingCombatSystem(Contexts contexts) {
        _group = contexts.combat.GetGroup(CombatMatcher.CollisionPenetrating);
    }

    public void Cleanup() {
        foreach (var e in _group.GetEntities(_buffer)) {
            // Setting the flag to false removes the flag component, which in turn removes the
            // entity from this group.
            e.isCollisionPenetrating = false;
        }
    }
}

/// <summary>
/// Drops CollisionRelativeVelocity from each entity that has it.
/// </summary>
public sealed class RemoveCollisionRelativeVelocityCombatSystem  : ICleanupSystem {

    readonly IGroup<CombatEntity> _group;

    readonly List<CombatEntity> _buffer = new List<CombatEntity>();

    public RemoveCollisionRelativeVelocityCombatSystem(Contexts contexts) {
        _group = contexts.combat.GetGroup(CombatMatcher.CollisionRelativeVelocity);
    }

    public void Cleanup() {
        foreach (var e in _group.GetEntities(_buffer)) {
            e.RemoveCollisionRelativeVelocity();
        }
    }
}

/// <summary>
/// Drops CollisionSource from each entity that has it.
/// </summary>
public sealed class RemoveCollisionSourceCombatSystem  : ICleanupSystem {

    readonly IGroup<CombatEntity> _group;

    readonly List<CombatEntity> _buffer = new List<CombatEntity>();

    public RemoveCollisionSourceCombatSystem(Contexts contexts) {
        _group = contexts.combat.GetGroup(CombatMatcher.CollisionSource);
    }

    public void Cleanup() {
        foreach (var e in _group.GetEntities(_buffer)) {
            e.RemoveCollisionSource();
        }
    }
}

public sealed class RemoveSpawnRequestCombatSystem  : ICleanupSystem {

    readonly IGroup<CombatEntity> _group;

    readonly List<CombatEntity> _buffer = new List<CombatEntity>();

    public RemoveSpawnRequestCombatSystem(Contexts contexts) {
        _group = contexts.combat.GetGroup(CombatMatcher.SpawnRequest);
    }

    public void Cleanup() {
        foreach (var e in _group.GetEntities(_buffer)) {
            // Without this removal the entity would stay in the SpawnRequest group on later
            // frames, and the same request would still be present then.
            e.RemoveSpawnRequest();
        }
    }
}
