/*
 * Removes all input entities holding ActionCancel on each Cleanup call.
 */
using Entitas;
using System.Collections.Generic;

public sealed class DestroyActionCancelInputSystem : Entitas.ICleanupSystem {

    readonly IGroup<InputEntity> _group;
    readonly List<InputEntity> _buffer = new List<InputEntity>();

    public DestroyActionCancelInputSystem(Contexts contexts) {
        _group = contexts.input.GetGroup(InputMatcher.ActionCancel);
    }

    public void Cleanup() {
        // Iterates a snapshot, since destroying an entity removes it from the live group.
        foreach (var e in _group.GetEntities(_buffer)) {

            e.Destroy();
        }
    }
}
