/*
 * Switches a set of particle systems and an optional light on or off together. While on, it cycles
 * the light's intensity and color along curves over cycleLength seconds. UpdateState carries out
 * the switch and records the new state; Play, Stop and Start call it with the state check off, so
 * the systems and light are set every time. MoveSafely relocates the group and restarts it when
 * the jump is larger than shutdownDistanceThreshold.
 */
using System.Collections.Generic;
using UnityEngine;

public class FXParticleGroup : MonoBehaviour {

	public bool active;
	public List<ParticleSystem> systems;
	public float cycleLength;

	public float shutdownDistanceThreshold = 1f;

	public Light light;
	public AnimationCurve lightIntensityCurve;
	public float lightIntensityMultiplier;
	public AnimationCurve lightColorCurve;
	public Color lightColorFrom;
	public Color lightColorTo;

	float timeElapsed;
	float timeInCycle;
	float cycleInterpolant;

	void Start()
	{
		Stop();
	}

	public void Play()
	{
		UpdateState(true, false, false);
	}

	public void Stop()
	{
		UpdateState(false, false, false);
	}

	public void UpdateState(bool active, bool checkCurrentState = true, bool instant = false)
	{
		// With checkCurrentState set, the call is skipped when the state does not change; passing
		// false reapplies the state regardless.
		if (checkCurrentState && this.active == active)
		{
			return;
		}
		if (active)
		{
			for (int i = 0; i < systems.Count; i++)
			{
				if (systems[i] != null)
				{
					systems[i].Play();
				}
			}
			if (light != null)
			{
				light.enabled = true;
				light.gameObject.SetActive(true);
			}
			// Turning on resets the light cycle to its beginning.
			timeElapsed = 0f;
		}
		else
		{
			for (int i = 0; i < systems.Count; i++)
			{
				if (systems[i] != null)
				{
					systems[i].Stop();
					if (instant)
					{
						// With instant set, particles already emitted are also removed instead of
						// being left to fade.
						systems[i].Clear();
					}
				}
			}
			if (light != null)
			{
				light.enabled = false;
				light.gameObject.SetActive(false);
			}
		}
		this.active = active;
	}

	// Update is called once per frame
	public void Update () {
		if (active)
		{
			timeElapsed += Time.deltaTime;
			// Elapsed time wraps into the cycle: with cycleLength 4 and 9 seconds elapsed, the
			// curves are read at 0.25.
			timeInCycle = timeElapsed % cycleLength;
			cycleInterpolant = timeInCycle / cycleLength;

			if (light != null)
			{
				light.intensity = lightIntensityCurve.Evaluate(cycleInterpolant) * lightIntensityMultiplier;
				light.color = Color.Lerp(lightColorFrom, lightColorTo, lightColorCurve.Evaluate(cycleInterpolant));
			}
		}
	}

	public void MoveSafely(Vector3 position)
	{
		if (active)
		{
			// A move farther than the threshold stops the group, moves it and plays it again,
			// which also restarts the light cycle. Shorter moves leave it running.
			if (Vector3.Distance(position, transform.position) > shutdownDistanceThreshold)
			{
				UpdateState(false, true, false);
				transform.position = position;
				UpdateState(true, true, false);
				return;
			}
		}
		transform.position = position;
	}
}
