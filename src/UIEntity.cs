/// <summary>
/// Defines the entity type for the UI context, which adds nothing to the base Entitas entity.
/// </summary>
public sealed class UIEntity : Entitas.Entity {

}
