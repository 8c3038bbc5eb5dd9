/*
 * Entitas component for Overworld entities; its EntityIndex attribute lets entities be looked up
 * by the string value.
 */
namespace PhantomBrigade.Data {
	using Entitas;
	using Entitas.CodeGeneration.Attributes;
	
	[Overworld]
	public sealed class DataKeyOverworldProvince : IComponent {
		[EntityIndex]
		public string s;
	}
}
