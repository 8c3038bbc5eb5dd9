/// <summary>
/// Marks component types as belonging to the Equipment context for code generation.
/// </summary>
public sealed class EquipmentAttribute : Entitas.CodeGeneration.Attributes.ContextAttribute {
    /// <summary>
    /// This context name must match the context name used in the generated code.
    /// </summary>
    public EquipmentAttribute() : base("Equipment") {
    }
}
