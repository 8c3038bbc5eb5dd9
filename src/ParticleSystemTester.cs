/*
 * Play and Stop drive this GameObject's ParticleSystem through UtilityParticles, passing clear,
 * and do nothing when none is attached.
 */
using UnityEngine;

public class ParticleSystemTester : MonoBehaviour
{
	public bool clear = true;

	void Play()
	{
		var system = gameObject.GetComponent<ParticleSystem>();

		if (system != null)
		{
			UtilityParticles.SetSystemPlaying(system, true, true, clear);
		}
	}

	void Stop()
	{
		var system = gameObject.GetComponent<ParticleSystem>();

		if (system != null)
		{
			UtilityParticles.SetSystemPlaying(system, false, true, clear);
		}
	}
}
