namespace PhantomBrigade.Data {
	using Entitas;
	using Entitas.CodeGeneration.Attributes;
	
	[Equipment]
	public sealed class DataKeySubsystem : IComponent {
		/// <summary>
		/// Indexed so subsystem entities can be looked up by subsystem key.
		/// </summary>
		[EntityIndex]
		public string s;
	}
}
