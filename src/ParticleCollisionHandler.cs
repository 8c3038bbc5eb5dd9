/*
 * When Unity reports a particle collision with another GameObject, this finds the particle system
 * if needed and fills a reused list with that object's collision events.
 */
using System.Collections.Generic;
using UnityEngine;

public class ParticleCollisionHandler : MonoBehaviour
{
    public ParticleSystem shurikenSystem;
    public List<ParticleCollisionEvent> collisionEvents;

    void OnParticleCollision(GameObject other)
    {
        if(shurikenSystem == null)
        {
            // This search includes this GameObject's own components.
            shurikenSystem = GetComponentInChildren<ParticleSystem>();
        }

        if (shurikenSystem == null)
        {
            Debug.LogWarning("Failed to find attached particle system " );
            return;
        }

        if(collisionEvents == null)
        {
            collisionEvents = new List<ParticleCollisionEvent>();
        }

        shurikenSystem.GetCollisionEvents(other, collisionEvents);
    }
}
