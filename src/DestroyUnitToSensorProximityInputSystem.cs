/*
 * Destroys each input entity with UnitToSensorProximity during cleanup, so none remains after
 * Cleanup returns.
 */
using Entitas;
using System.Collections.Generic;

public sealed class DestroyUnitToSensorProximityInputSystem : Entitas.ICleanupSystem {

    readonly IGroup<InputEntity> _group;
    readonly List<InputEntity> _buffer = new List<InputEntity>();

    public DestroyUnitToSensorProximityInputSystem(Contexts contexts) {
        // The group tracks membership live: an entity joins it once the component is added.
        _group = contexts.input.GetGroup(InputMatcher.UnitToSensorProximity);
    }

    public void Cleanup() {
        foreach (var e in _group.GetEntities(_buffer)) {

            e.Destroy();
        }
    }
}
