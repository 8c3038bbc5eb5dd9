using System;
using UnityEngine;

namespace PhantomBrigade.Data {
	/// <summary>
	/// The backdrop mesh of a province; the camera is moved to positionMesh when it has to look at
	/// the province's briefing site.
	/// </summary>
	[Serializable]
	public class DataBlockOverworldProvinceBackdropMesh {
		public Vector3 positionMesh;
	}
}
