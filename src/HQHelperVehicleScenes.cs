/*
 * Switches the vehicle between real and virtual environment object sets and plays the matching
 * audio event. It also tints emissive renderers by movement mode. Each RendererPropertyHelper root
 * container gets the mode's emission color and emission-from-albedo flag, and then Apply is
 * called.
 */
using System.Collections.Generic;
using PhantomBrigade;
using UnityEngine;

public class HQHelperVehicleScenes : MonoBehaviour
{
	public enum VehicleScenes
	{
		briefing,
		driver,
		external,
		hangar,
		workshop
	}

	public List<RendererPropertyHelper> propertyHelpersEmissive;

	[Header("Environment")]
	public List<GameObject> environmentReal;

	public List<GameObject> environmentVirtual;

	[ColorUsage(true, true)]
	public Color emissiveColorStealth;

	public bool emissiveFromAlbedoStealth;

	[ColorUsage(true, true)]
	public Color emissiveColorNormal;

	public bool emissiveFromAlbedoNormal = true;

	[ColorUsage(true, true)]
	public Color emissiveColorFast;

	public bool emissiveFromAlbedoFast;

	private bool movementUsedLast;

	private string movementModeLast;

	public void SetEnvironmentMode(bool environmentIsVirtual)
	{
		foreach (GameObject environmentObject in environmentReal)
		{
			environmentObject.SetActive(!environmentIsVirtual);
		}
		foreach (GameObject environmentObject in environmentVirtual)
		{
			environmentObject.SetActive(environmentIsVirtual);
		}
		AudioUtility.CreateAudioEvent(environmentIsVirtual ? "ui_crawler_change_background_in" : "ui_crawler_change_background_out");
	}

	public void SetMovementMode(bool used, string modeKey)
	{
		movementModeLast = modeKey;
		movementUsedLast = used;
		Color emissionColor = emissiveColorNormal;
		// The shader flag is passed as a float: 1 when the bool is true, 0 otherwise.
		float emissionFromAlbedo = (float)(emissiveFromAlbedoNormal ? 1 : 0);
		// Any key other than stealth or fast uses the normal settings.
		if (modeKey == "stealth")
		{
			emissionColor = emissiveColorStealth;
			emissionFromAlbedo = (float)(emissiveFromAlbedoStealth ? 1 : 0);
		}
		else if (modeKey == "fast")
		{
			emissionColor = emissiveColorFast;
			emissionFromAlbedo = (float)(emissiveFromAlbedoFast ? 1 : 0);
		}
		foreach (RendererPropertyHelper propertyHelper in propertyHelpersEmissive)
		{
			// The loop stops at the first null helper or null root, so helpers after it keep their
			// old values.
			if (propertyHelper == null || propertyHelper.root == null)
			{
				break;
			}
			propertyHelper.useRootContainer = true;
			propertyHelper.root.SetColor("_EmissionColor", emissionColor);
			propertyHelper.root.SetFloat("_EmissionColorFromAlbedo", emissionFromAlbedo);
			propertyHelper.Apply();
		}
	}
}
