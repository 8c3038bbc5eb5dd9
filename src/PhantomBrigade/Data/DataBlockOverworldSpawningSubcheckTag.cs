/*
 * Pairs a tag string with a not flag that is hidden from the Unity inspector.
 */
using System;
using UnityEngine;

namespace PhantomBrigade.Data {
	[Serializable]
	public class DataBlockOverworldSpawningSubcheckTag {
		public string tag;
		
		[HideInInspector]
		public bool not;
	}
}
