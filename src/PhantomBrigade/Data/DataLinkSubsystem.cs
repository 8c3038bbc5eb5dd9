namespace PhantomBrigade.Data {
	using Entitas;
	using Entitas.VisualDebugging.Unity;
	
	/// <summary>
	/// Links a subsystem entity to its subsystem data.
	/// </summary>
	[Equipment, DontDrawComponent]
	public sealed class DataLinkSubsystem : IComponent {
		public DataContainerSubsystem data;
	}
}
