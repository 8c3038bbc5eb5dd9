/*
 * Switches a melee effect on and off: the trail, light, an activated holder object and particle
 * systems toggle together. Activate clears the trail and sets its thickness before emitting.
 * Animate only swaps the trail's color gradient.
 */
using UnityEngine;
using System.Collections.Generic;
using Ara;

public class MeleeVFXHelper : MonoBehaviour
{
    public List<MeshRenderer> renderers;
    public List<ParticleSystem> systems;
    
    public GameObject holderActivated;
    public AraTrail trail;
    public UL_FastLight light;

    public void Activate(float trailThickness)
    {
        // Clearing first keeps points from the previous swing out of the new trail.
        trail.Clear();
        trail.thickness = trailThickness;
        trail.emit = true;

        light.enabled = true;
        holderActivated.SetActive(true);
        UtilityParticles.SetSystemsPlaying(systems, true, false, false);
    }

    public void Animate(Gradient colorOverTime)
    {
        trail.colorOverTime = colorOverTime;
    }

    public void Deactivate()
    {
        trail.emit = false;
        light.enabled = false;
        holderActivated.SetActive(false);
        UtilityParticles.SetSystemsPlaying(systems, false, false, false);
    }
}
