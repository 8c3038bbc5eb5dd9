/*
 * Tunes the post-process layer's temporal antialiasing every frame from the game state set by
 * OnStateChange and from camera speed. For "overworld" and "combat" it blends between rest and
 * moving settings by camera speed relative to a maximum speed. That maximum is itself interpolated
 * from ground to air values by zoom. Any other state applies defaultSettings. A null state or a
 * disabled flag leaves the layer untouched. SetEnabled switches the layer to TAA and restores the
 * prior mode when turned off.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

public class CameraRelativeTAA : MonoBehaviour {
	[Serializable]
	public class TAASettings
	{
		public float jitterSpread;
		public float stationaryBlending;
		public float motionBlending;
		public float sharpness;
	}

	public bool isEnabled = true;

	public PostProcessLayer postProcessLayer;

	[Header("Combat")]
	public float combatMaxCameraSpeedGround = 2f;
	public float combatMaxCameraSpeedAir = 4f;
	public TAASettings combatSettingsRest = new TAASettings();
	public TAASettings combatSettingsMoving = new TAASettings();

	[Header("Overworld")]
	public float overworldMaxCameraSpeedGround = 6f;
	public float overworldMaxCameraSpeedAir = 30f;
	
	public TAASettings overworldSettingsRest = new TAASettings();
	public TAASettings overworldSettingsMoving = new TAASettings();
	
	[Header("Default")]
	public TAASettings defaultSettings;

	PostProcessLayer.Antialiasing oldAntialiasingMode;
	string gameState;

	public void SetEnabled (bool isEnabled) {
		this.isEnabled = isEnabled;

		if (!isEnabled) {
			postProcessLayer.antialiasingMode = oldAntialiasingMode;
		}  else {
			// The mode in use before enabling is kept here and put back when SetEnabled(false) is
			// called.
			oldAntialiasingMode = postProcessLayer.antialiasingMode;
			postProcessLayer.antialiasingMode = PostProcessLayer.Antialiasing.TemporalAntialiasing;
		}
	}
	
	public void OnStateChange (string key) {
		gameState = key;
	}

	void Update () {
		if (!isEnabled) {
			return;
		}
		
		if (gameState == null) {
			return;
		}

		TAASettings defaultSettingsToUse = defaultSettings;
		TAASettings restSettingsToUse;
		TAASettings movingSettingsToUse;
		float maxSpeedGroundToUse = 0f;
		float maxSpeedAirToUse = 0f;

		switch (gameState) {
			case "overworld":
				restSettingsToUse = overworldSettingsRest;
				movingSettingsToUse = overworldSettingsMoving;
				maxSpeedGroundToUse = overworldMaxCameraSpeedGround;
				maxSpeedAirToUse = overworldMaxCameraSpeedAir;
				break;

			case "combat":
				restSettingsToUse = combatSettingsRest;
				movingSettingsToUse = combatSettingsMoving;
				maxSpeedGroundToUse = combatMaxCameraSpeedGround;
				maxSpeedAirToUse = combatMaxCameraSpeedAir;
				break;

			default:
				UpdatePostProcessLayer(defaultSettingsToUse);
				return;
		}
		
		float currentCameraSpeed = GameCameraSystem.GetCurrentCameraSpeed();
		float zoomNorm = GameCameraSystem.GetCurrentCameraZoomDistanceNormalized();
		// Example for overworld: ground 6, air 30 and zoom 0.5 give a maximum of 18, and speed 9
		// gives t = 0.5, halfway between rest and moving. Mathf.Lerp clamps t, so speeds at or
		// above the maximum use the moving settings unchanged.
		float speedNormalized = currentCameraSpeed / Mathf.Lerp(maxSpeedGroundToUse, maxSpeedAirToUse, zoomNorm);
		UpdatePostProcessLayer(lerpSettings(restSettingsToUse, movingSettingsToUse, speedNormalized));
	}
	
	void UpdatePostProcessLayer (TAASettings settings) {
		postProcessLayer.temporalAntialiasing.jitterSpread = settings.jitterSpread;
		postProcessLayer.temporalAntialiasing.stationaryBlending = settings.stationaryBlending;
		postProcessLayer.temporalAntialiasing.motionBlending = settings.motionBlending;
		postProcessLayer.temporalAntialiasing.sharpness = settings.sharpness;
	}

	/// <summary>
	/// Builds a new instance field by field, so the serialized rest and moving settings are never
	/// modified.
	/// </summary>
	TAASettings lerpSettings (TAASettings a, TAASettings b, float t) {
		return new TAASettings() {
			jitterSpread = Mathf.Lerp(a.jitterSpread, b.jitterSpread, t),
			stationaryBlending = Mathf.Lerp(a.stationaryBlending, b.stationaryBlending, t),
			motionBlending = Mathf.Lerp(a.motionBlending, b.motionBlending, t),
			sharpness = Mathf.Lerp(a.sharpness, b.sharpness, t)
		};
	}
}
