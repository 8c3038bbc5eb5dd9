/*
 * Entitas Overworld component that holds a province blueprint reference and is hidden from the
 * visual debugger.
 */
namespace PhantomBrigade.Data {
	using Entitas;
	using Entitas.VisualDebugging.Unity;
	
	[Overworld, DontDrawComponent]
	public sealed class DataLinkOverworldProvince : IComponent {
		public DataContainerOverworldProvinceBlueprint data;
	}
}
