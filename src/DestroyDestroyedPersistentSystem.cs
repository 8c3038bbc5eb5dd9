/*
 * Destroys every Persistent entity that carries the Destroyed component, during Entitas's cleanup
 * phase of each cycle.
 */
using Entitas;
using System.Collections.Generic;

public sealed class DestroyDestroyedPersistentSystem : ICleanupSystem {

    readonly IGroup<PersistentEntity> _group;
    readonly List<PersistentEntity> _buffer = new List<PersistentEntity>();

    public DestroyDestroyedPersistentSystem(Contexts contexts) {
        _group = contexts.persistent.GetGroup(PersistentMatcher.Destroyed);
    }

    public void Cleanup() {
        // GetEntities copies the group's members into the reused _buffer. Destroying an entity
        // takes it out of the group, so the loop iterates a stable list and no new list is
        // allocated each frame.
        foreach (var e in _group.GetEntities(_buffer)) {
            e.Destroy();
        }
    }
}
