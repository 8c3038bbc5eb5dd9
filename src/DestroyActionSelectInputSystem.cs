/*
 * Clears out input entities carrying ActionSelect at cleanup time; an empty group makes Cleanup do
 * nothing.
 */
using Entitas;
using System.Collections.Generic;

public sealed class DestroyActionSelectInputSystem : Entitas.ICleanupSystem {

    readonly IGroup<InputEntity> _group;
    readonly List<InputEntity> _buffer = new List<InputEntity>();

    public DestroyActionSelectInputSystem(Contexts contexts) {
        _group = contexts.input.GetGroup(InputMatcher.ActionSelect);
    }

    public void Cleanup() {
        // The snapshot keeps the group from changing while the loop runs.
        foreach (var e in _group.GetEntities(_buffer)) {

            e.Destroy();
        }
    }
}
