using System;

namespace PhantomBrigade.Data {
	/// <summary>
	/// Scenery shown around a province's sites; mesh holds where its backdrop mesh stands.
	/// </summary>
	[Serializable]
	public class DataBlockOverworldProvinceBackdrops {
		public DataBlockOverworldProvinceBackdropMesh mesh;
	}
}
