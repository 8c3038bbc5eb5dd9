/*
 * At cleanup, destroys each whole overworld entity matching GraphLoadRequest, not just that
 * component. The group is first copied into a list that is kept and reused across passes.
 */
using System.Collections.Generic;
using Entitas;

public sealed class DestroyGraphLoadRequestOverworldSystem : ICleanupSystem {

    readonly IGroup<OverworldEntity> _group;
    readonly List<OverworldEntity> _buffer = new List<OverworldEntity>();

    public DestroyGraphLoadRequestOverworldSystem(Contexts contexts) {
        _group = contexts.overworld.GetGroup(OverworldMatcher.GraphLoadRequest);
    }

    public void Cleanup() {
        foreach (var e in _group.GetEntities(_buffer)) {
            e.Destroy();
        }
    }
}
