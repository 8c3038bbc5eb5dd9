/*
 * Removes every overworld entity matching MovementAttemptRequest at cleanup. GetEntities fills the
 * reused buffer field, so Destroy can shrink the live group while the loop reads the copy.
 */
using System.Collections.Generic;
using Entitas;

public sealed class DestroyMovementAttemptRequestOverworldSystem : ICleanupSystem {

    readonly IGroup<OverworldEntity> _group;
    readonly List<OverworldEntity> _buffer = new List<OverworldEntity>();

    public DestroyMovementAttemptRequestOverworldSystem(Contexts contexts) {
        _group = contexts.overworld.GetGroup(OverworldMatcher.MovementAttemptRequest);
    }

    public void Cleanup() {
        foreach (var e in _group.GetEntities(_buffer)) {
            e.Destroy();
        }
    }
}
