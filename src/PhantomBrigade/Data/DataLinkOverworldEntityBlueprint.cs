namespace PhantomBrigade.Data {
	using Entitas;
	using Entitas.VisualDebugging.Unity;
	
	/// <summary>
	/// Links an overworld entity to the blueprint it was created from.
	/// </summary>
	[Overworld, DontDrawComponent]
	public sealed class DataLinkOverworldEntityBlueprint : IComponent {
		public DataContainerOverworldEntityBlueprint data;
	}
}
