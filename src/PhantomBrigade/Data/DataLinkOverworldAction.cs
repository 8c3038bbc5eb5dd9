namespace PhantomBrigade.Data {
	using Entitas;
	using Entitas.VisualDebugging.Unity;
	
	/// <summary>
	/// Links an overworld action entity to the action data it was created from.
	/// </summary>
	[OverworldAction, DontDrawComponent]
	public sealed class DataLinkOverworldAction : IComponent {
		public DataContainerOverworldAction data;
	}
}
