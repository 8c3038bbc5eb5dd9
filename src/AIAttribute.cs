/*
 * Declares an Entitas context attribute naming the "AI" context.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;
using UnityEngine;

public sealed class AIAttribute : ContextAttribute
{
	public AIAttribute() : base("AI")
	{
	}
}
