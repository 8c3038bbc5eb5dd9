/*
 * Marks components as belonging to the Entitas context named "Action" for code generation.
 */
using System;
using Entitas.CodeGeneration.Attributes;

#pragma warning disable 1591
public sealed class ActionAttribute : Entitas.CodeGeneration.Attributes.ContextAttribute
{
    public ActionAttribute() : base("Action")
    {
    }
}
#pragma warning restore 1591
