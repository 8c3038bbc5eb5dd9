//This class is generated
public sealed class OverworldEventSystems : Feature {
  /// <summary>
  /// Systems run in the order they are added, so the any-asset event fires before the facing,
  /// position, rotation and scale events.
  /// </summary>
  public OverworldEventSystems(Contexts contexts) {
    Add(new OverworldAnyAssetEventSystem(contexts));
    Add(new OverworldFacingEventSystem(contexts));
    Add(new OverworldPositionEventSystem(contexts));
    Add(new OverworldRotationEventSystem(contexts));
    Add(new OverworldScaleEventSystem(contexts));
  }
}
