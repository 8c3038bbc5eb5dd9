/*
 * Each cleanup pass destroys every action-context entity that carries the Destroyed component.
 */
using System.Collections.Generic;
using Entitas;
using UnityEngine;

public sealed class DestroyDestroyedActionSystem : ICleanupSystem
{
    readonly IGroup<ActionEntity> _group;
    readonly List<ActionEntity> _buffer = new List<ActionEntity>();

    public DestroyDestroyedActionSystem(Contexts contexts)
    {
        _group = contexts.action.GetGroup(ActionMatcher.Destroyed);
    }

    public void Cleanup()
    {
        // Snapshots the group into the reused buffer, because destroying an entity removes it from
        // the live group mid-loop.
        foreach (var e in _group.GetEntities(_buffer))
        {
            e.Destroy();
        }
    }
}
