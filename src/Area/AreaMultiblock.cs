using System;
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;


namespace Area {
	//	data for each multiblock
	public class AreaMultiblock: MonoBehaviour {
		[System.Serializable]
		public class Element {
			public Transform transform; // element transform
			public Vector3Int offset;
			public bool allowInterior = true; // didn't need this yet, not wired.
			public bool allowDamageEdges = true; // allow this element to edge/corner damage
			public byte configuration;// which edges are exterior, corner, etc. 0x111 = all exterior, 0 = all interior (generally defined when we setup the points, but could be overridden by prefab... a bit trickier though, but possible).

		}

		public int id;
		public string tileset; // which tileset we require to be valid.
		public List<Element> elements; // list the elements inside the multiblock for area pillars


		/// <summary>
		/// Overwrites offsets in place from the current child positions, so run it again after
		/// moving any element transform.
		/// </summary>
		[Button("Generate Offsets", Expanded = true)]
		public void RecalculateOffsets() {
			// Throws if elements is null.
			for ( int index = 0; index < elements.Count; ++index ) {
				var element = elements[index];
				// Elements without a transform keep whatever offset they already had.
				if ( element.transform == null ) { continue; }
				// Offsets are in grid steps of three local units, with y inverted. For example,
				// localPosition (6, 3, -3) becomes offset (2, -1, -1).
				var localPosition =  element.transform.localPosition / 3f;
				localPosition = new Vector3(localPosition.x, -localPosition.y, localPosition.z);
				element.offset = new Vector3Int(localPosition);
			}

		}

		void OnDrawGizmosSelected() {
		}


	}

	[Serializable]
	public class AreaPlacementMultiblock { // simple index to the correct multiblock when placing them.


		// store necessary data to re-create placement..

		public int idOfTileset; // the tileset id
		public int idOfDefinition; // the definition id
		public int pivotIndex; // the index that's pivoting.
		public byte rotation; // rotation (0,1,2,3)
		public bool flipped; // horizontal flip

		// Not serialized, but at runtime, we calculate this:
		public AreaMultiblock definition; // reference to the definition (this will need to be rebuilt)
		public Dictionary<int, int> pointToElementIndexMap; // index of the point, to the element definition (just more useful dictionary)
		public bool valid; // true if still valid in the pillar
	}




}
