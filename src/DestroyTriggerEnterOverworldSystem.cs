/*
 * Destroys the overworld entities matching TriggerEnter at every cleanup. It loops over a buffered
 * snapshot instead of the live group, so each Destroy can take its entity out mid-loop.
 */
using System.Collections.Generic;
using Entitas;

public sealed class DestroyTriggerEnterOverworldSystem : ICleanupSystem {

    readonly IGroup<OverworldEntity> _group;
    readonly List<OverworldEntity> _buffer = new List<OverworldEntity>();

    public DestroyTriggerEnterOverworldSystem(Contexts contexts) {
        _group = contexts.overworld.GetGroup(OverworldMatcher.TriggerEnter);
    }

    public void Cleanup() {
        foreach (var e in _group.GetEntities(_buffer)) {
            e.Destroy();
        }
    }
}
