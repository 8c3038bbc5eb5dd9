/*
 * Gives each live particle of the attached system its own light. Start builds one light per
 * possible particle from the prefab, parented here; Update pairs light i with particle i, copying
 * position and colour, scaling intensity by alpha and range by size, then switches off unused
 * lights. Without a prefab Start returns early, leaving Update inert.
 */
using UnityEngine;
[RequireComponent (typeof(ParticleSystem))]
public class ParticleLight : MonoBehaviour
{
	public Light lightPrefab;
	public float lightIntensityMultiplier = 2f;
	public float lightRangeMultiplier = 5f;
	private ParticleSystem _system;
	private ParticleSystem.Particle[] _particles;
	private Light[] _lights;

	void Start ()
	{
		if (lightPrefab == null) {
			return;
		}

		_system = GetComponent<ParticleSystem> ();

		_particles = new ParticleSystem.Particle[_system.maxParticles];
		_lights = new Light[_system.maxParticles];

		for (int i = 0; i < _lights.Length; i++) {
			_lights [i] = (Instantiate (lightPrefab.gameObject) as GameObject).GetComponent<Light> ();
			_lights [i].transform.parent = transform;
		}
	}

	void Update ()
	{
		if (_system == null) {
			return;
		}

		int count = _system.GetParticles (_particles);

		for (int i = 0; i < count; i++) {
			Light light = _lights [i];

			ParticleSystem.Particle particle = _particles [i];

			Color color = particle.GetCurrentColor (_system);
			float size = particle.GetCurrentSize (_system);

			light.gameObject.SetActive (true);
			light.transform.localPosition = particle.position;
			light.color = color;
			light.intensity = lightIntensityMultiplier * color.a;
			light.range = lightRangeMultiplier * size;
		}

		// With maxParticles 10 and 4 live particles, lights 4 through 9 are deactivated.
		for (int i = count; i < _particles.Length; i++) {
			_lights [i].gameObject.SetActive (false);
		}
	}
}
