/*
 * Entitas Equipment component that holds a DataContainerPartPreset reference.
 */
namespace PhantomBrigade.Data {
	using Entitas;
	
	[Equipment]
	public sealed class DataLinkPartPreset : IComponent {
		public DataContainerPartPreset data;
	}
}
