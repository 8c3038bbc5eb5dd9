/*
 * Marks component types as belonging to the Entitas context named "Overworld".
 */
using Entitas.CodeGeneration.Attributes;

public sealed class OverworldAttribute : ContextAttribute {

    public OverworldAttribute() : base("Overworld") {
    }
}
