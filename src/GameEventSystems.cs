//This class is generated
public sealed class GameEventSystems : Feature {
  /// <summary>
  /// Systems run in the order they are added, so the any-asset event fires before the transform
  /// events.
  /// </summary>
  public GameEventSystems(Contexts contexts) {
    Add(new GameAnyAssetEventSystem(contexts));
    Add(new GameFacingEventSystem(contexts));
    Add(new GamePositionEventSystem(contexts));
    Add(new GameRotationEventSystem(contexts));
    Add(new GameScaleEventSystem(contexts));
  }
}
