/*
 * Destroys every input entity that carries ActionCameraMove when cleanup runs, so such entities do
 * not outlive the next Cleanup call.
 */
using Entitas;
using System.Collections.Generic;

public sealed class DestroyActionCameraMoveInputSystem : Entitas.ICleanupSystem {

    readonly IGroup<InputEntity> _group;
    readonly List<InputEntity> _buffer = new List<InputEntity>();

    public DestroyActionCameraMoveInputSystem(Contexts contexts) {
        _group = contexts.input.GetGroup(InputMatcher.ActionCameraMove);
    }

    public void Cleanup() {
        // Copying into _buffer lets Destroy shrink the group mid-loop.
        foreach (var e in _group.GetEntities(_buffer)) {

            e.Destroy();
        }
    }
}
