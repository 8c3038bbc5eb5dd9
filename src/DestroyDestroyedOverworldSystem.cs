/*
 * Destroys every overworld entity in the Destroyed group at each cleanup pass. It loops over a
 * reused buffer copy, so entities leaving the group do not disturb the loop.
 */
using System.Collections.Generic;
using Entitas;

public sealed class DestroyDestroyedOverworldSystem : ICleanupSystem {

    readonly IGroup<OverworldEntity> _group;
    readonly List<OverworldEntity> _buffer = new List<OverworldEntity>();

    public DestroyDestroyedOverworldSystem(Contexts contexts) {
        _group = contexts.overworld.GetGroup(OverworldMatcher.Destroyed);
    }

    public void Cleanup() {
        foreach (var e in _group.GetEntities(_buffer)) {
            e.Destroy();
        }
    }
}
