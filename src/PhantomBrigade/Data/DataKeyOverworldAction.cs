namespace PhantomBrigade.Data {
	using Entitas;
	using Entitas.CodeGeneration.Attributes;
	
	[OverworldAction]
	public sealed class DataKeyOverworldAction : IComponent {
		/// <summary>
		/// Indexed so an overworld action entity can be looked up by its action key.
		/// </summary>
		[EntityIndex]
		public string s;
	}
}
