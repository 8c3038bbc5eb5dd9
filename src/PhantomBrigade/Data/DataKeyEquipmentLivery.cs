namespace PhantomBrigade.Data {
	using Entitas;
	
	[Equipment, Persistent]
	public sealed class DataKeyEquipmentLivery : IComponent {
		/// <summary>
		/// The livery key, on equipment parts and on persistent units.
		/// </summary>
		public string s;
	}
}
