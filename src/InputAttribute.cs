/*
 * Tags components for Entitas code generation into the Input context.
 */
using Entitas.CodeGeneration.Attributes;

public sealed class InputAttribute : ContextAttribute {
    public InputAttribute() : base("Input") {
    }
}
