//This class is generated
public sealed class EquipmentContext : Entitas.Context<EquipmentEntity> {
  /// <summary>
  /// Entitas takes the total component count, the first creation index, names and types for lookup,
  /// a retain-count handler, and an entity factory.
  /// </summary>
  public EquipmentContext()
  : base(
        44,
        0,
        new Entitas.ContextInfo(
            "Equipment",
            EquipmentComponentsLookup.componentNames,
            EquipmentComponentsLookup.componentTypes
        ),
        entity => new Entitas.SafeAERC(entity),
        () => new EquipmentEntity()) {
  }
}
