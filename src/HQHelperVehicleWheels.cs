/*
 * Animates a vehicle's wheels and suspension each frame from a single speed value. Update turns
 * speed into a spin angle using the wheel circumference, keeps a forward and a reverse angle, and
 * advances a shared travel distance. Each wheel samples octave Perlin noise at that distance plus
 * its own offset. Once the samples settle, they are normalized against running bounds, and the
 * result places the suspension between two local positions. InitializeVisibility separately hides
 * the primary and secondary controls of every wheel's linker.
 */
using System.Collections.Generic;
using UnityEngine;

public class HQHelperVehicleWheels : MonoBehaviour
{
	[System.Serializable]
	public class WheelData
	{
		public Transform wheel;
		public Transform suspension;
		public ProceduralRigConnections linker;
		public bool primaryRotationInverted;
		/// <summary>
		/// Shifts this wheel's noise sample along the travel distance, so wheels with different
		/// offsets bob out of step.
		/// </summary>
		public float wheelOffset = 12f;
	}

	public float mainSpeed = 10f;
	public float wheelDiameter = 3.6f;
	public float noiseMultiplier = 1f;

	[Range(1, 6)]
	public int suspensionNoiseOctaves = 1;
	[Range(0.05f, 1f)]
	public float suspensionNoisePersistence = 0.25f;
	[Range(2f, 8f)]
	public float suspensionNoiseFrequencyStep = 4f;
	[Range(0.01f, 1f)]
	public float suspensionNoiseScale = 0.1f;

	[Range(1, 100)]
	public int suspensionNoiseStabilityThreshold = 10;
	/// <summary>
	/// Counts samples since the last new noise extreme, shared by all wheels and carried across
	/// frames.
	/// </summary>
	int suspensionNoiseStability;

	public List<WheelData> wheels = new List<WheelData>();
	public Vector3 curveSuspensionMin;
	public Vector3 curveSuspensionMax;

	/// <summary>
	/// The bounds start inverted, so the first sample replaces both of them.
	/// </summary>
	float suspensionNoiseMin = 0.99f;
	float suspensionNoiseMax = 0.01f;
	float suspensionNoiseNormalizedMin = 0.99f;
	float suspensionNoiseNormalizedMax = 0.01f;

	float primaryAngleNormal;
	float primaryAngleInverted;
	public float accumulatedPosition;
	Quaternion primaryRotationNormal = Quaternion.identity;
	Quaternion primaryRotationInverted = Quaternion.identity;

	public void InitializeVisibility()
	{
		for (int i=0; i<wheels.Count; i++)
		{
			WheelData targetData = wheels[i];
			targetData.linker.controlsPrimaryVisible = false;
			targetData.linker.controlsSecondaryVisible = false;

			targetData.linker.UpdateVisibility();
		}
	}

	void Update()
	{
		if (wheelDiameter < .1f) wheelDiameter = .1f;
		// Degrees per second is speed over circumference times 360. For example, speed 10 and
		// diameter 3.6 give about 318 degrees per second. The clamp above keeps the divisor above
		// zero.
		float angleChange = mainSpeed / (Mathf.PI * wheelDiameter) * 360f * Time.deltaTime;

		primaryAngleNormal += angleChange;
		// Each angle wraps by one full turn, so it stays near the -180..180 range.
		if (primaryAngleNormal > 180f) primaryAngleNormal -= 360f;
		primaryAngleInverted -= angleChange;
		if (primaryAngleInverted < -180f) primaryAngleInverted += 360f;

		primaryRotationNormal = Quaternion.Euler(0f, 0f, primaryAngleNormal);
		primaryRotationInverted = Quaternion.Euler(0f, 0f, primaryAngleInverted);

		accumulatedPosition += Time.deltaTime * mainSpeed;
		// Jumps back by 20000, from just over 10000 to about -10000, which moves every wheel's
		// noise sample to a new point.
		if (accumulatedPosition > 10000f) accumulatedPosition -= 20000f;

		for (int i=0; i<wheels.Count; i++)
		{
			WheelData targetData = wheels[i];

			targetData.wheel.localRotation = targetData.primaryRotationInverted ? primaryRotationInverted : primaryRotationNormal;
			float suspPosition = UtilityMath.OctavePerlin((accumulatedPosition + targetData.wheelOffset) * suspensionNoiseScale, 0f, suspensionNoiseOctaves, suspensionNoisePersistence, suspensionNoiseFrequencyStep);

			if (suspensionNoiseMin > suspPosition)
			{
				suspensionNoiseMin = suspPosition;
				// Set to -1 so the increment below brings it to 0 in this same pass. With
				// threshold 10, normalization resumes after ten more samples with no new extreme.
				suspensionNoiseStability = -1;
			}
			if (suspensionNoiseMax < suspPosition)
			{
				suspensionNoiseMax = suspPosition;
				suspensionNoiseStability = -1;
			}

			if (suspensionNoiseStability < suspensionNoiseStabilityThreshold) suspensionNoiseStability++;

			if (suspensionNoiseStability >= suspensionNoiseStabilityThreshold)
			{
				// Until the counter reaches the threshold, the raw noise value is used unscaled.
				suspPosition = Mathf.Clamp01((suspPosition - suspensionNoiseMin) / (suspensionNoiseMax - suspensionNoiseMin));
			}

			if (suspensionNoiseNormalizedMin > suspPosition) suspensionNoiseNormalizedMin = suspPosition;
			if (suspensionNoiseNormalizedMax < suspPosition) suspensionNoiseNormalizedMax = suspPosition;

			// A noiseMultiplier of 0 holds the suspension midway and 1 keeps the full value.
			// Mathf.Lerp clamps t to 0..1.
			suspPosition = Mathf.Lerp(.5f, suspPosition, noiseMultiplier);

			targetData.suspension.localPosition = Vector3.Lerp(curveSuspensionMin, curveSuspensionMax, suspPosition);
		}
	}
}
