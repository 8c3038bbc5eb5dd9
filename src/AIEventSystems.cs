//This class is generated
public sealed class AIEventSystems : Feature {
  /// <summary>
  /// Only the AI asset notifier is registered, and systems inside a Feature run in Add order.
  /// </summary>
  public AIEventSystems(Contexts contexts) {
    Add(new AIAnyAssetEventSystem(contexts));
  }
}
