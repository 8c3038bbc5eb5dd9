//This class is generated
public sealed class PersistentEventSystems : Feature {
  /// <summary>
  /// Only the persistent asset notifier is registered, and it runs in Add order.
  /// </summary>
  public PersistentEventSystems(Contexts contexts) {
    Add(new PersistentAnyAssetEventSystem(contexts));
  }
}
