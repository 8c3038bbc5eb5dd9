/*
 * During each cleanup pass, destroys every equipment entity that carries the Destroyed flag.
 */
using System.Collections.Generic;
using Entitas;

public sealed class DestroyDestroyedEquipmentSystem : ICleanupSystem {

  readonly IGroup<EquipmentEntity> _group;
  readonly List<EquipmentEntity> _buffer = new List<EquipmentEntity>();

  public DestroyDestroyedEquipmentSystem(Contexts contexts) {
	  _group = contexts.equipment.GetGroup(EquipmentMatcher.Destroyed);
  }

  public void Cleanup() {
	// The group is copied into a reused buffer first, because destroying an entity removes it from
	// the group while the loop runs.
	foreach (var e in _group.GetEntities(_buffer)) {
	e.Destroy();
	}
  }
}
