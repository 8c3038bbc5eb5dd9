/*
 * Applies outfit and helmet color settings and pouch visibility values to renderers through a
 * MaterialPropertyBlock. This lets instances that share a material look different. Hue offset,
 * saturation and brightness are packed into the r, g and b channels of a Color sent as
 * _HSBOffsetsPrimary, alongside an _AlbedoTint. The settings are applied on Awake, and in edit
 * mode again on OnEnable until they have been applied once.
 */
using UnityEngine;
using UnityEngine.Rendering;

[ExecuteInEditMode]
public class CharacterInvaderSoldierVisualsController : MonoBehaviour {

	/// <summary>
	/// A scratch color reused on each update: r holds the hue offset, g the saturation and b the
	/// brightness.
	/// </summary>
	[System.NonSerialized]
	Color HSBOffsetsPrimary = new Color(0f, 0.5f, 0.5f);
	
	[Header("Outfit Color")]
	[Range(0f,1f)]
	public float ColorHueOffset = 0f;
	
	[Range(0f,1f)]
	public float ColorSaturation = 0.5f;
	
	[Range(0f,1f)]
	public float ColorBrightness = 0.5f;
	
	public Color ColorTint = new Color(1f,1f,1f);
	
	[Header("Outfit Pouches")]
	[Range(0f,0.49f)]
	public float ShowPouchesLowerLeft = 0.49f;
	[Range(0f,0.49f)]
	public float ShowPouchesUpperLeft = 0.49f;
	[Range(0f,0.49f)]
	public float ShowPouchesLowerRight = 0.49f;
	[Range(0f,0.49f)]
	public float ShowPouchesUpperRight = 0.49f;
	[Range(0f,1f)]
	public float ShowPouchesBack = 1f;
	
	/// <summary>
	/// Helmet values are written only when this flag is set and a helmet renderer is assigned;
	/// otherwise the helmet keeps its material's own values.
	/// </summary>
	[Header("Helmet")]
	public bool CustomizeHelmetVisuals = false;
	
	[System.NonSerialized]
	Color HSBOffsetsPrimaryHelmet = new Color(0f, 0.5f, 0.5f);
	
	[Range(0f,1f)]
	public float ColorSaturationHelmet = 0.5f;
	
	[Range(0f,1f)]
	public float ColorBrightnessHelmet = 0.5f;
	
	public Color ColorTintHelmet = new Color(1f,1f,1f);

	[Range(0f,1f)]
	public float ColorHueOffsetHelmet = 0f;

	const string validation = "UpdateVisuals";

	/// <summary>
	/// This is set once either renderer has received its block, after which OnEnable in edit mode
	/// stops reapplying.
	/// </summary>
	[System.NonSerialized] bool initialized = false;

	public SkinnedMeshRenderer outfitSkinnedMeshRenderer;
	public MeshRenderer helmetRenderer;

	[System.NonSerialized] MaterialPropertyBlock _propBlock;

	void UpdateVisuals()
	{
		// A single block serves both renderers. Each GetPropertyBlock call replaces its contents
		// with that renderer's current values, so outfit values never leak onto the helmet.
		if (_propBlock == null)
		{
			_propBlock = new MaterialPropertyBlock();
		}

		if (outfitSkinnedMeshRenderer)
		{
			outfitSkinnedMeshRenderer.GetPropertyBlock(_propBlock);
			HSBOffsetsPrimary.r = ColorHueOffset;
			HSBOffsetsPrimary.g = ColorSaturation;
			HSBOffsetsPrimary.b = ColorBrightness;
			_propBlock.SetColor("_HSBOffsetsPrimary", HSBOffsetsPrimary);
			_propBlock.SetColor("_AlbedoTint", ColorTint);
			_propBlock.SetFloat("_ShowPouchesLowerLeft", ShowPouchesLowerLeft);
			_propBlock.SetFloat("_ShowPouchesUpperLeft", ShowPouchesUpperLeft);
			_propBlock.SetFloat("_ShowPouchesLowerRight", ShowPouchesLowerRight);
			_propBlock.SetFloat("_ShowPouchesUpperRight", ShowPouchesUpperRight);
			_propBlock.SetFloat("_ShowPouchesBack", ShowPouchesBack);
			outfitSkinnedMeshRenderer.SetPropertyBlock(_propBlock);

			initialized = true;
		}

		if (CustomizeHelmetVisuals && helmetRenderer)
		{
			helmetRenderer.GetPropertyBlock(_propBlock);
			HSBOffsetsPrimaryHelmet.r = ColorHueOffsetHelmet;
			HSBOffsetsPrimaryHelmet.g = ColorSaturationHelmet;
			HSBOffsetsPrimaryHelmet.b = ColorBrightnessHelmet;
			_propBlock.SetColor("_HSBOffsetsPrimary", HSBOffsetsPrimaryHelmet);
			_propBlock.SetColor("_AlbedoTint", ColorTintHelmet);
			helmetRenderer.SetPropertyBlock(_propBlock);

			initialized = true;
		}
	}

	void Awake ()
	{
		UpdateVisuals();
	}
	
	void OnEnable ()
	{
		// In play mode Awake has already applied the settings, so only edit-mode enabling
		// reapplies them.
		if (Application.isPlaying)
		{
			return;
		}

		if (!initialized)
		{
			UpdateVisuals();
		}
	}
}
