/*
 * Sends reflection parameters to the shaders on character renderers and generic mesh renderers.
 * The parameters are this object's world-to-local matrix, its position with a range packed into w,
 * brightness, a mip level, an optional cubemap, a tint chosen by pilotFriendly, and a
 * cockpit-lighting switch forced to 1. Refresh writes one property block per material slot on
 * every listed renderer. When the update flag is set, Update calls the checking variant, which
 * skips the work unless the transform's position or rotation changed since the last refresh.
 * RefreshForced always applies the values, for use after settings change.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using Pathfinding;

[ExecuteInEditMode]
public class CharacterReflectionHelper : MonoBehaviour
{
	/// <summary>
	/// Property IDs are resolved once statically, so setting values avoids string lookups for every
	/// slot on every refresh.
	/// </summary>
	static readonly int propertyID_UseCockpitLightingSwitch = Shader.PropertyToID("_UseCockpitLighting");
	static readonly int propertyID_RotationMatrix = Shader.PropertyToID("_ReflectionRotationMatrix");
	static readonly int propertyID_ReflectionTex = Shader.PropertyToID("_ReflectionTex");
	static readonly int propertyID_ReflectionTint = Shader.PropertyToID("_ReflectionTint");
	static readonly int propertyID_ReflectionBrightness = Shader.PropertyToID("_ReflectionBrightness");
	static readonly int propertyID_ReflectionMip = Shader.PropertyToID("_ReflectionMip");
	static readonly int propertyID_ReflectionPositionRange = Shader.PropertyToID("_ReflectionPositionRange");

	public bool update = false;
	
	public float brightness = 1f;
	public float mip = 5f;
	public float range = 1f;
	public Color reflectionTintFriendly = new Color(0f, 0.65f, 1f);
	public Color reflectionTintEnemy = new Color(1f, 0.2f, 0f);
	[HideInInspector] public bool pilotFriendly = true;

	/// <summary>
	/// These start at zero and identity, so a first checked refresh on an object at the origin with
	/// no rotation returns early; RefreshForced applies regardless.
	/// </summary>
	Quaternion rotationLast = Quaternion.identity;
	Vector3 positionLast = Vector3.zero;
	MaterialPropertyBlock mpb;
	int activeIndexLast = -1;

	[Tooltip("A list for characters only, the script retrieves active mesh renderers from each character to apply script settings to them")]
	public List<CharacterVisualsData> characterVisuals;
	[Tooltip("A list for generic mesh renderers, like pilot pod cockpit geometry")]
	public List<MeshRenderer> meshRenderers;
	public Cubemap reflectionCubemap;

	public void RefreshWithCheck()
	{
		Refresh(checkTransform: true);
	}

	public void RefreshForced()
	{
		Refresh(checkTransform: false);
    }

    public void Refresh(bool checkTransform)
    {
	    Transform refTransform = transform;

        // Vector3 and Quaternion equality in Unity are approximate, so movements below their
        // tolerance do not trigger a refresh.
        if (checkTransform && refTransform.position == positionLast && refTransform.rotation == rotationLast)
        {
            return;
        }

        // The last position and rotation are recorded on forced refreshes too, so a following
        // checked refresh compares against the latest applied state.
        positionLast = refTransform.position;
        rotationLast = refTransform.rotation;

        if (mpb == null)
        {
            mpb = new MaterialPropertyBlock();
        }

	    // This is the full world-to-local matrix, so it carries translation and scale as well as
	    // rotation.
	    Matrix4x4 rotationMatrix = refTransform.worldToLocalMatrix;
	    Vector3 position = refTransform.position;
        // The range rides in the w component; for example, position (2, 0, 5) with range 1 becomes
        // (2, 0, 5, 1).
        Vector4 reflectionPositionRange = new Vector4(position.x, position.y, position.z, range);

	    bool cubemap = reflectionCubemap != null;

        foreach (CharacterVisualsData characterVisual in characterVisuals)
        {
	        // Unity's bool conversion also treats destroyed objects as missing, so stale list
	        // entries are skipped.
	        if (!characterVisual)
	        {
		        continue;
	        }

	        GameObject characterGO = characterVisual.gameObject;

	        // activeSelf checks only the character's own flag, so a character under an inactive
	        // parent is still updated.
	        if (!characterGO.activeSelf)
	        {
		        continue;
	        }

	        List<UnityEngine.Renderer> renderers = characterVisual.renderers;

	        foreach (UnityEngine.Renderer renderer in renderers)
	        {
		        if (!renderer)
		        {
			        continue;
		        }

		        Material[] materials = renderer.sharedMaterials;

		        // Each material slot has its own block, so every submesh receives the values.
		        for (int i = 0, c = materials.Length; i < c; i++)
		        {
			        mpb.Clear();
			        // The slot's existing block is read first so other properties already set on
			        // it are kept.
			        renderer.GetPropertyBlock(mpb, i);
			        mpb.SetMatrix(propertyID_RotationMatrix, rotationMatrix);
			        mpb.SetVector(propertyID_ReflectionPositionRange, reflectionPositionRange);
					mpb.SetFloat(propertyID_UseCockpitLightingSwitch, 1f);
			        mpb.SetFloat(propertyID_ReflectionBrightness, brightness);
			        mpb.SetFloat(propertyID_ReflectionMip, mip);

			        if (cubemap)
			        {
			            // Without a cubemap the texture is left as the slot's block already had
			            // it.
			            mpb.SetTexture(propertyID_ReflectionTex, reflectionCubemap);
			        }

			        mpb.SetColor(propertyID_ReflectionTint, pilotFriendly ? reflectionTintFriendly : reflectionTintEnemy);
			        renderer.SetPropertyBlock(mpb, i);
		        }
	        }
        }

        // Generic mesh renderers receive the same values as characters, without any active-state
        // check.
        foreach (MeshRenderer meshRenderer in meshRenderers)
        {
	        if (!meshRenderer)
	        {
		        continue;
	        }

	        Material[] materials = meshRenderer.sharedMaterials;

	        for (int i = 0, c = materials.Length; i < c; i++)
	        {
		        mpb.Clear();
		        meshRenderer.GetPropertyBlock(mpb, i);
		        mpb.SetMatrix(propertyID_RotationMatrix, rotationMatrix);
		        mpb.SetVector(propertyID_ReflectionPositionRange, reflectionPositionRange);
		        mpb.SetFloat(propertyID_UseCockpitLightingSwitch, 1f);
		        mpb.SetFloat(propertyID_ReflectionBrightness, brightness);
		        mpb.SetFloat(propertyID_ReflectionMip, mip);

		        if (cubemap)
		        {
			        mpb.SetTexture(propertyID_ReflectionTex, reflectionCubemap);
		        }

		        mpb.SetColor(propertyID_ReflectionTint, pilotFriendly ? reflectionTintFriendly : reflectionTintEnemy);
		        meshRenderer.SetPropertyBlock(mpb, i);
	        }
        }
    }

    void Update()
    {
	    // Per-frame refresh is opt-in; otherwise callers must call one of the public refresh
	    // methods themselves.
	    if (update)
	    {
		    RefreshWithCheck();
	    }
    }
}
