namespace PhantomBrigade.Data {
	using System.Collections.Generic;
	using Entitas;
	using Entitas.VisualDebugging.Unity;
	
	/// <summary>
	/// The subsystem data of every subsystem installed in a part.
	/// </summary>
	[Equipment, DontDrawComponent]
	public sealed class DataLinkSubsystemsInPart : IComponent {
		public List<DataContainerSubsystem> s;
	}
}
