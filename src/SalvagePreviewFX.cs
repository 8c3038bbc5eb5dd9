/*
 * Builds a rating preview around a salvaged part. UpdatePartRatingFX clears earlier output; then,
 * for ratings 2 and 3, it copies each non-decal mesh as a hologram under
 * HologramOutlineVisualsHolder and tints it with the rating colour. It then scales two glow
 * billboards to the part's bounds and moves this object to their centre. ClearPartRatingFX removes
 * holograms, hides the billboards and resets local position, and Start hides the billboards.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

[ExecuteInEditMode]
public class SalvagePreviewFX : MonoBehaviour
{
	private static readonly int ID_GlowColor = Shader.PropertyToID("_GlowColor");

	private static readonly int ID_IsR2Grade = Shader.PropertyToID("_IsR2Grade");

	private static readonly int ID_ScanColorMin = Shader.PropertyToID("_ScanColorMin");

	private static readonly int ID_ScanColorMax = Shader.PropertyToID("_ScanColorMax");

	[Header("Rating Colors")]
	public Color R1RatingColor = new Color(0.2f, 0.5f, 0.1f);

	public Color R2RatingColor = new Color(0f, 0.65f, 1f);

	private const string validation = "UpdatePartRatingFX";

	public GameObject partVisualsHolder;

	[Range(1f, 3f)]
	public int currentPartRating;

	private List<GameObject> hologramOutlineObjects = new List<GameObject>();

	[Header("Hologram Outline Holder")]
	public Transform HologramOutlineVisualsHolder;

	public Material HologramMaterial;

	[Header("Rating FX Billboards")]
	public MeshRenderer BackgroundGlowRenderer;

	public MeshRenderer ForegroundShineRenderer;

	private GameObject hologramObjectHolder;

	private Color currentRatingColor;

	private int partsCount;

	public void ClearPartRatingFX()
	{
		if (HologramOutlineVisualsHolder != null)
		{
			HologramOutlineVisualsHolder.DestroyChildren();
		}
		BackgroundGlowRenderer.gameObject.SetActive(value: false);
		ForegroundShineRenderer.gameObject.SetActive(value: false);
		base.transform.localPosition = Vector3.zero;
	}

	public void UpdatePartRatingFX()
	{
		// Without a part holder nothing is cleared either, so any earlier preview stays.
		if (!(partVisualsHolder != null))
		{
			return;
		}
		ClearPartRatingFX();
		// A rating of 1 or less ends with the preview cleared. A rating above 3 keeps the colour
		// from the previous call.
		if (currentPartRating <= 1)
		{
			return;
		}
		if (currentPartRating == 2)
		{
			currentRatingColor = R1RatingColor;
		}
		else if (currentPartRating == 3)
		{
			currentRatingColor = R2RatingColor;
		}
		Renderer[] renderers = partVisualsHolder.GetComponentsInChildren<Renderer>();
		if (renderers.Length == 0)
		{
			return;
		}
		// Bounds start from the first renderer, so that renderer counts even when it is a decals
		// object.
		Bounds bounds = renderers[0].bounds;
		foreach (Renderer meshRenderer in renderers)
		{
			if (meshRenderer.gameObject.name != "decals")
			{
				// Each non-decal renderer needs a parent and a MeshFilter on its object.
				string name = meshRenderer.transform.parent.name + "/" + meshRenderer.name + "_hologram";
				hologramObjectHolder = new GameObject(name);
				Transform rendererTransform = meshRenderer.transform;
				Transform hologramTransform = hologramObjectHolder.transform;
				// World pose is copied while the copy is unparented; assigning the parent
				// afterwards keeps that world pose.
				hologramTransform.localScale = rendererTransform.lossyScale;
				hologramTransform.position = rendererTransform.position;
				hologramTransform.rotation = rendererTransform.rotation;
				hologramObjectHolder.transform.parent = HologramOutlineVisualsHolder;
				hologramObjectHolder.AddComponent<MeshFilter>().mesh = meshRenderer.gameObject.GetComponent<MeshFilter>().sharedMesh;
				MeshRenderer hologramRenderer = hologramObjectHolder.AddComponent<MeshRenderer>();
				hologramRenderer.material = HologramMaterial;
				// Setting material assigns HologramMaterial itself. These colours therefore land
				// on the shared asset and affect every hologram that uses it.
				hologramRenderer.sharedMaterial.SetColor(ID_ScanColorMin, currentRatingColor);
				hologramRenderer.sharedMaterial.SetColor(ID_ScanColorMax, currentRatingColor);
				bounds.Encapsulate(meshRenderer.bounds);
				// DontSaveInEditor keeps the edit-mode copies out of saved scenes.
				hologramObjectHolder.hideFlags = HideFlags.DontSaveInEditor;
			}
		}
		// Billboard scale is the bounds diagonal: a size of (1, 2, 2) gives 3.
		float magnitude = bounds.size.magnitude;
		BackgroundGlowRenderer.gameObject.SetActive(value: true);
		ForegroundShineRenderer.gameObject.SetActive(value: true);
		BackgroundGlowRenderer.transform.localScale = new Vector3(magnitude, magnitude, magnitude);
		ForegroundShineRenderer.transform.localScale = new Vector3(magnitude, magnitude, magnitude);
		BackgroundGlowRenderer.sharedMaterial.SetColor(ID_GlowColor, currentRatingColor);
		// _IsR2Grade is 1 only for rating 3.
		BackgroundGlowRenderer.sharedMaterial.SetFloat(ID_IsR2Grade, (currentPartRating == 3) ? 1f : 0f);
		base.transform.position = bounds.center;
	}

	public void Start()
	{
		BackgroundGlowRenderer.gameObject.SetActive(value: false);
		ForegroundShineRenderer.gameObject.SetActive(value: false);
	}
}
