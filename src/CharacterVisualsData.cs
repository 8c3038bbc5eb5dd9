/*
 * Applies the stored look to a pilot model each time UpdateVisuals is called. Each call first
 * destroys the accessory copies spawned by the previous call, then spawns one copy of each listed
 * accessory mesh and sets the blend shape weights. Repeated calls therefore replace accessories
 * rather than stacking them. The texture, hair and colour fields are not read by this class's
 * methods.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The look of a pilot model: textures, hair, accessories, blend shapes and colours, filled in
/// by the pilot view. UpdateVisuals applies it: the accessories are placed on their holders
/// (the child named by the holder key, or the model's root) and the blend shapes are set on
/// every skinned renderer that has them.
/// </summary>
public class CharacterVisualsData : MonoBehaviour
{
	[Serializable]
	public class CharacterAccessory
	{
		public GameObject AccessoryMesh;
		public Vector3 HSVOffsetsPrimary;
		public Vector3 HSVOffsetsSecondary;
		public float GlassOpacityOverride;
		public string HolderKey;
	}

	[Serializable]
	public class ControlledBlendshape
	{
		public string BlendshapeName;
		public float BlendshapeInfluence;
		public CharacterVisualsData obj;
	}

	public List<Renderer> renderers = new List<Renderer>();

	public CharacterSkinTexturesData CharacterSkinTextures;
	public CharacterSkinTexturesData CharacterBaseClothingTextures;
	public CharacterHairData CharacterHairDataParameters;
	public CharacterHairData CharacterFacialHairDataParameters;

	public List<CharacterAccessory> AccessoriesList = new List<CharacterAccessory>();
	public List<ControlledBlendshape> ControlledBlendshapesList = new List<ControlledBlendshape>();

	public Color SkinTint = Color.white;
	public Color SkinRedness = Color.white;
	public Color SkinDarkening = Color.white;
	public Color HairColor = Color.white;
	public Color FacialHairColor = Color.white;
	public Color EyebrowsColor = Color.white;
	public Color EyeIrisColor = Color.white;
	public Color EyeIrisColorSecondary = Color.white;
	public float EyebrowsStyle;
	public float EyebrowsThickness = 0.5f;

	/// <summary>
	/// Tracks only the copies UpdateVisuals spawned, so the next call removes exactly those and
	/// leaves the model's other children alone.
	/// </summary>
	private readonly List<GameObject> accessoryInstances = new List<GameObject>();

	public void UpdateVisuals()
	{
		foreach (var instance in accessoryInstances)
		{
			// Null entries are skipped because a copy may already be destroyed along with its
			// holder; Destroy takes effect at the end of the frame.
			if (instance != null)
				Destroy(instance);
		}
		accessoryInstances.Clear();

		foreach (var accessory in AccessoriesList)
		{
			// Entries without a mesh are skipped rather than failing, so a half-filled list still
			// applies.
			if (accessory == null || accessory.AccessoryMesh == null)
				continue;

			Transform holder = FindHolder(accessory.HolderKey);
			// Passing false keeps the prefab's local offset relative to the holder instead of its
			// world position.
			var instance = Instantiate(accessory.AccessoryMesh, holder, false);
			instance.name = accessory.AccessoryMesh.name;
			accessoryInstances.Add(instance);
		}

		foreach (var renderer in renderers)
		{
			var skinned = renderer as SkinnedMeshRenderer;
			if (skinned == null || skinned.sharedMesh == null)
				continue;

			foreach (var blendshape in ControlledBlendshapesList)
			{
				if (blendshape == null || string.IsNullOrEmpty(blendshape.BlendshapeName))
					continue;

				int index = skinned.sharedMesh.GetBlendShapeIndex(blendshape.BlendshapeName);
				// A mesh lacking the named shape gives -1 and is left unchanged, so one list can
				// serve several renderers.
				if (index >= 0)
					skinned.SetBlendShapeWeight(index, blendshape.BlendshapeInfluence);
			}
		}
	}

	private Transform FindHolder(string key)
	{
		if (!string.IsNullOrEmpty(key))
		{
			// Inactive children are searched too, and the first name match wins.
			foreach (var child in GetComponentsInChildren<Transform>(true))
			{
				if (child.name == key)
					return child;
			}
		}
		return transform;
	}
}
