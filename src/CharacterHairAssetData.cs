/*
 * Holds per-character hair, hair cap and eyebrow shading settings edited in the Unity inspector,
 * where Range attributes bound each slider. OnValidate, which runs in the editor when a value
 * changes, and Start both route through InitScript. The private renderer, material and colour
 * fields are NonSerialized, so Unity does not save them with the component.
 */
using System;
using UnityEngine;

public class CharacterHairAssetData : MonoBehaviour
{
	private void InitScript()
	{
	}

	private void OnValidate()
	{
		this.InitScript();
	}

	private void Start()
	{
		this.InitScript();
	}

	[Header("Hair")]
	public Color HairColor1 = new Color(0.29f, 0.216f, 0.16f);

	public Color HairColor2 = new Color(0.362f, 0.304f, 0.256f);

	public Texture HairAOUV2;

	public bool UsesHairMesh = true;

	[Range(0f, 1f)]
	public float HairAOIntensity = 0.5f;

	[Range(0f, 1f)]
	public float HairGradientIntensity = 0.85f;

	[Range(0f, 1f)]
	public float HairStrandOutlineIntensity = 0.85f;

	[Range(0f, 1f)]
	public float HairMainSpecularity = 0.05f;

	[Range(0f, 1f)]
	public float HairSmoothness = 0.15f;

	[Range(0f, 1f)]
	public float HairCutoff = 0.825f;

	[Range(0f, 2f)]
	public float HairTransparentIntensity = 1.5f;

	[Header("Hair Cap")]
	public Texture HairCapTex;

	[Range(0f, 1f)]
	public float HairCapIntensity = 1f;

	/// <summary>
	/// The range starts at 0.1, so the brightness slider cannot reach zero.
	/// </summary>
	[Range(0.1f, 2f)]
	public float HairCapBrightness = 1.25f;

	[Header("Eyebrows")]
	public Color EyebrowsColor = new Color(0.29f, 0.216f, 0.16f);

	[Range(0.5f, 2f)]
	public float EyebrowsIntensity = 1f;

	public SkinnedMeshRenderer charSkinnedMeshRenderer;

	[NonSerialized]
	private GameObject _hairGameObject;

	[NonSerialized]
	private MeshRenderer _hairMainRenderer;

	[NonSerialized]
	private MeshRenderer _hairUnderlyingRenderer;

	[NonSerialized]
	private MaterialPropertyBlock _propBlock;

	[NonSerialized]
	private Color _hairColorBlend;

	[NonSerialized]
	private Material[] charMaterials;

	[NonSerialized]
	private string charMaterialName;
}
