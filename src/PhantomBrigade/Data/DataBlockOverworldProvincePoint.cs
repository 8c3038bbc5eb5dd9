/*
 * Wraps a single Unity Vector3 position so it can be serialized as a block.
 */
using System;
using UnityEngine;

namespace PhantomBrigade.Data {
	[Serializable]
	public class DataBlockOverworldProvincePoint {
		public Vector3 position;
	}
}
