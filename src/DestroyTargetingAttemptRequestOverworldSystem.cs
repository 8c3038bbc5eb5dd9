/*
 * During cleanup, destroys each overworld entity that matches TargetingAttemptRequest. The loop
 * reads a snapshot held in a buffer kept across calls, since destroying an entity removes it from
 * the group.
 */
using System.Collections.Generic;
using Entitas;

public sealed class DestroyTargetingAttemptRequestOverworldSystem : ICleanupSystem {

    readonly IGroup<OverworldEntity> _group;
    readonly List<OverworldEntity> _buffer = new List<OverworldEntity>();

    public DestroyTargetingAttemptRequestOverworldSystem(Contexts contexts) {
        _group = contexts.overworld.GetGroup(OverworldMatcher.TargetingAttemptRequest);
    }

    public void Cleanup() {
        foreach (var e in _group.GetEntities(_buffer)) {
            e.Destroy();
        }
    }
}
