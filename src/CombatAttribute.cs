/*
 * Marks components as belonging to the Entitas context named Combat.
 */
using Entitas.CodeGeneration.Attributes;

public sealed class CombatAttribute : ContextAttribute
{
    public CombatAttribute() : base("Combat")
    {
    }
}
