/*
 * Entitas component for Equipment entities; its EntityIndex attribute lets entities be looked up
 * by the string value.
 */
namespace PhantomBrigade.Data {
	using Entitas;
	using Entitas.CodeGeneration.Attributes;
	
	[Equipment]
	public sealed class DataKeyPartPreset : IComponent {
		[EntityIndex]
		public string s;
	}
}
