using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using Sirenix.OdinInspector;
using Unity.Mathematics;

#if UNITY_EDITOR
using UnityEditor;
#endif

namespace Area {
	// basic prop data for construction (editor side)
	// at runtime, we use AreaPropState.
	public class AreaPropPrototypeData {
		public int id;
		public string name;
		public AreaProp prefab;
		public List<AreaPropSubObject> subObjects;
		public Collider prefabCollider;
	}

	// for resetting
	public struct AreaPropTransformChild {
		public AreaPropTransformChild(int index, Vector3 position, Quaternion rotation, Vector3 scale) {
			this.index = index;
			this.position = position;
			this.rotation = rotation;
			this.scale = scale;
		}

		public int index;
		public float3 position;
		public quaternion rotation;
		public float3 scale;
	}

	// cached transform... same as above.
	public struct AreaPropTransform {
		public AreaPropTransform(Vector3 position, Quaternion rotation, Vector3 scale) {
			this.position = position;
			this.rotation = rotation;
			this.scale = scale;
		}

		public float3 position;
		public quaternion rotation;
		public float3 scale;
	}

	// we keep this state around, for individualized bits (material setup, etc)
	// and for resetting - pretty lightweight, 4x floats per cached transform
	public class AreaPropState {
		public float4 cachedMaterial_Scale = new float4(1.0f, 1, 1, 1); // scale
		public float4 cachedMaterial_HSBPrimaryAndEmission = new float4(0, 0.5f, 0.5f, 0.0f); // primary surface HSB and emission for this material.
		public float4 cachedMaterial_HSBSecondary = new float4(0, 0.5f, 0.5f, 0.0f); // secondary surface (for dual tone materials)

		public AreaPropTransform cachedTransformOriginal; // used for resetting props (shouldn't be able to change)
		public float3 cachedRootPosition = new float3(1, 1, 1); // caching our root transform position when we destroy the prop.
		public quaternion cachedRootRotation = quaternion.identity; // caching our root transform rotation when we destroy the prop.

		public quaternion destructionRotation; // pre-called 'destruction' rotation, given by edit tools.
		public Vector3 destructionOffset; // pre-called 'destruction' offset (pivot offset for destruction)

		public List<AreaPropTransformChild> cachedChildTransformsOriginal;

	}



	/// <summary>
	/// A prop placed in the level from a prototype's prefab; its collider's ID keys its sway in
	/// AreaAnimationSystem.
	/// </summary>
	public class AreaProp : MonoBehaviour
	{
		/// <summary>
		/// The prototype ID that the prop library files this prefab under.
		/// </summary>
		public int id;
	}
}
