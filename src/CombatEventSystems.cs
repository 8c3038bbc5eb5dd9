//This class is generated
public sealed class CombatEventSystems : Feature {
  /// <summary>
  /// Systems run in the order they are added, so the any-asset event fires before the per-entity
  /// transform events.
  /// </summary>
  public CombatEventSystems(Contexts contexts) {
    Add(new CombatAnyAssetEventSystem(contexts));
    Add(new CombatFacingEventSystem(contexts));
    Add(new CombatPositionEventSystem(contexts));
    Add(new CombatRotationEventSystem(contexts));
    Add(new CombatScaleEventSystem(contexts));
  }
}
