/*
 * Manages crawler interior scenes and war-state lighting. ChangeCamera marks the matching scene to
 * fade in and all others to fade out. Update then advances each scene's light fade every frame.
 * SetMovementMode toggles the movement objects and each scene's mode objects, refreshes the
 * weather war state and sets the workshop online only in normal mode. It is ignored until OnEnable
 * has set initialized.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class HQHelperVehicleVisuals : MonoBehaviour
{
	[Serializable]
	public class CrawlerScene
	{
		public HQHelperVehicleScenes.VehicleScenes scene;

		public GameObject root;

		public float lightTransitionTime;

		public GameObject normalObjects;

		public GameObject stealthObjects;

		public GameObject fastObjects;

		/// <summary>
		/// The lights and their default intensities are filled in the same order, so an index in
		/// one list matches the other.
		/// </summary>
		private List<Light> lights = new List<Light>();

		private List<float> lightDefaultIntensities = new List<float>();

		private bool fadingOut;

		private float fadeTime;

		private bool updating;

		public void Init()
		{
			CacheLights();
		}

		public void CacheLights()
		{
			lights = new List<Light>(root.GetComponentsInChildren<Light>());
			foreach (Light light in lights)
			{
				lightDefaultIntensities.Add(light.intensity);
			}
		}

		/// <summary>
		/// Fading in turns the root on at once. Fading out leaves it on until the fade reaches
		/// zero.
		/// </summary>
		public void SetActive(bool active)
		{
			if (active)
			{
				root.SetActive(value: true);
			}
			fadingOut = !active;
			updating = true;
		}

		public void SetMovementMode(string movementMode)
		{
			normalObjects.SetActive(movementMode == "normal");
			stealthObjects.SetActive(movementMode == "stealth");
			fastObjects.SetActive(movementMode == "fast");
		}

		public void UpdateLightIntensity()
		{
			// Fades advance only while the root is active and a transition is running.
			if (!root.activeSelf || !updating)
			{
				return;
			}
			// Progress is fadeTime divided by lightTransitionTime. With a transition time of 2 and
			// a fadeTime of 1, the lights sit at half their default intensity.
			fadeTime += ((!fadingOut) ? Time.deltaTime : (0f - Time.deltaTime));
			float fadeProgress = fadeTime / lightTransitionTime;
			// Below zero while fading out, the root is switched off and updates stop. Above one
			// while fading in, intensity stays at full.
			if (fadeProgress < 0f && fadingOut)
			{
				fadeProgress = 0f;
				root.SetActive(value: false);
				updating = false;
			}
			if (fadeProgress > 1f && !fadingOut)
			{
				fadeProgress = 1f;
				updating = false;
			}
			for (int i = 0; i < lights.Count; i++)
			{
				lights[i].intensity = lightDefaultIntensities[i] * fadeProgress;
			}
		}
	}

	[Space(10f)]
	public List<CrawlerScene> crawlerScenes = new List<CrawlerScene>();

	public List<GameObject> movementObjects = new List<GameObject>();

	[Space(10f)]
	public Light[] mechKeyLights;

	public float mechKeyLightWarStateMultiplier = 0.4f;

	public GameObject warVFXObjects;

	public GameObject warStateObjectsStationary;

	public GameObject warStateObjectsMoving;

	public Renderer horizonStationary;

	public Renderer horizonMoving;

	public bool movementUsedLast;

	private float[] mechKeyLightIntensities;

	private static MaterialPropertyBlock mpb;

	private bool initialized;

	public void Start()
	{
		foreach (CrawlerScene crawlerScene in crawlerScenes)
		{
			crawlerScene.Init();
		}
	}

	public void OnEnable()
	{
		if (!initialized)
		{
			mpb = new MaterialPropertyBlock();
			initialized = true;
		}
	}

	public void UpdateMechKeyLights(float nearVisualIntensity)
	{
		// Original intensities are captured on the first call, or when the light count changes, so
		// each later scaling starts from those values.
		if (mechKeyLightIntensities == null || mechKeyLightIntensities.Length != mechKeyLights.Length)
		{
			mechKeyLightIntensities = new float[mechKeyLights.Length];
			for (int i = 0; i < mechKeyLights.Length; i++)
			{
				mechKeyLightIntensities[i] = mechKeyLights[i].intensity;
			}
		}
		// At nearVisualIntensity 0.5 with a multiplier of 0.4, the lights run at 0.7 of their
		// original intensity.
		float intensityMultiplier = Mathf.Lerp(1f, mechKeyLightWarStateMultiplier, nearVisualIntensity);
		for (int j = 0; j < mechKeyLights.Length; j++)
		{
			mechKeyLights[j].intensity = mechKeyLightIntensities[j] * intensityMultiplier;
		}
	}

	public void OnDisable()
	{
		initialized = false;
		WeatherManager.instance.UpdateWarState();
	}

	public void Update()
	{
		foreach (CrawlerScene crawlerScene in crawlerScenes)
		{
			crawlerScene.UpdateLightIntensity();
		}
	}

	public void SetMovementMode(bool used, string modeKey)
	{
		// Calls made before OnEnable, or after OnDisable, are ignored.
		if (!initialized)
		{
			return;
		}
		movementUsedLast = used;
		if (mpb == null)
		{
			mpb = new MaterialPropertyBlock();
		}
		foreach (GameObject movementObject in movementObjects)
		{
			if (movementObject != null)
			{
				movementObject.SetActive(used);
			}
		}
		foreach (CrawlerScene crawlerScene in crawlerScenes)
		{
			crawlerScene.SetMovementMode(modeKey);
		}
		WeatherManager.instance.UpdateWarState();
		// The workshop is online only in the normal movement mode.
		HQHelperRoot.ins.helperWorkshop.SetOnline(modeKey == "normal");
	}

	public void SetAlarmStatus(bool alarm)
	{
	}

	public void ChangeCamera(HQHelperVehicleScenes.VehicleScenes newScene)
	{
		foreach (CrawlerScene crawlerScene in crawlerScenes)
		{
			crawlerScene.SetActive(newScene == crawlerScene.scene);
		}
	}
}
