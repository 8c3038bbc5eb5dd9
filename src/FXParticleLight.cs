/*
 * Gives each live particle of the ParticleSystem on this object its own light, positioned at the
 * particle and tinted by its color. Start builds a pool of lights parented to this object, one per
 * maximum particle. Update copies position, color and size from the current particles and hides
 * the lights left over.
 */
using UnityEngine;

public class FXParticleLight : MonoBehaviour {

    public Light lightPrefab;

    public float lightIntensityMultiplier = 2f;
    public float lightRangeMultiplier = 5f;

    ParticleSystem _system;
    ParticleSystem.Particle[] _particles;

    Light[] _lights;

    void Start()
    {
        // Without a prefab nothing is set up, and Update returns early because the system is never
        // fetched.
        if (lightPrefab == null)
        {
            return;
        }

        _system = GetComponent<ParticleSystem>();
        _particles = new ParticleSystem.Particle[_system.maxParticles];

        _lights = new Light[_system.maxParticles];
        for (int i = 0; i < _lights.Length; i++)
        {
            _lights[i] = Instantiate(lightPrefab.gameObject).GetComponent<Light>();
            _lights[i].transform.parent = transform;
        }
    }

    void Update()
    {
        if (_system == null)
        {
            return;
        }

        int lights = _system.GetParticles(_particles);

        for (int i = 0; i < lights; i++)
        {
            Light light = _lights[i];
            ParticleSystem.Particle particle = _particles[i];
            Color c = particle.GetCurrentColor(_system);
            float size = particle.GetCurrentSize(_system);
            light.gameObject.SetActive(true);
            light.transform.localPosition = particle.position;
            light.color = c;
            // Alpha scales intensity: with multiplier 2, a particle at alpha 0.5 gives intensity
            // 1. Range is the particle size times lightRangeMultiplier.
            light.intensity = lightIntensityMultiplier * c.a;
            light.range = lightRangeMultiplier * size;
        }
        // Lights beyond the live particle count are hidden.
        for (int i = lights; i < _particles.Length; i++)
        {
            _lights[i].gameObject.SetActive(false);
        }
    }
}
