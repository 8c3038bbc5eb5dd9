namespace PhantomBrigade.Data {
	using Entitas;
	
	[Overworld]
	public sealed class DataKeyOverworldEntityBlueprint : IComponent {
		/// <summary>
		/// The key of the blueprint an overworld entity was created from.
		/// </summary>
		public string s;
	}
}
