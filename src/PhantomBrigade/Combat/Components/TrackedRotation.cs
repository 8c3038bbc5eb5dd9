using Entitas;
using Entitas.CodeGeneration.Attributes;

namespace PhantomBrigade.Combat.Components
{
	/// <summary>
	/// A field-less flag whose generated property has no prefix because FlagPrefix is empty.
	/// </summary>
	[Combat]
	[FlagPrefix("")]
	public sealed class TrackedRotation : IComponent { }
}
