/*
 * Each cleanup pass destroys every AI entity carrying the Destroyed component. It copies the group
 * into a reused buffer first because destroying entities changes the group during iteration.
 */
using System.Collections.Generic;
using Entitas;

public sealed class DestroyDestroyedAISystem : ICleanupSystem {

    readonly IGroup<AIEntity> _group;
    readonly List<AIEntity> _buffer = new List<AIEntity>();

    public DestroyDestroyedAISystem(Contexts contexts) {
        _group = contexts.aI.GetGroup(AIMatcher.Destroyed);
    }

    public void Cleanup() {
        foreach (var e in _group.GetEntities(_buffer)) {
            e.Destroy();
        }
    }
}
