/// <summary>
/// Entitas Feature that bundles equipment cleanup; it holds one system,
/// DestroyDestroyedEquipmentSystem, built from the shared Contexts.
/// </summary>
public sealed class EquipmentCleanupSystems : Feature {

    public EquipmentCleanupSystems(Contexts contexts) {
        Add(new DestroyDestroyedEquipmentSystem(contexts));
    }
}
