/*
 * Marks components as belonging to the UI context, for the Entitas code generator.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;

public sealed class UIAttribute : ContextAttribute {
    public UIAttribute() : base("UI") {}
}
