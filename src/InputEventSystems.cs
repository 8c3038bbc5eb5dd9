//This class is generated
public sealed class InputEventSystems : Feature {
  /// <summary>
  /// In one pass the set event runs before the removal event, in the order added.
  /// </summary>
  public InputEventSystems(Contexts contexts) {
    Add(new AnyPaintedPathEventSystem(contexts));
    Add(new AnyShowProjectionsEventSystem(contexts));
    Add(new AnyShowProjectionsRemovedEventSystem(contexts));
  }
}
