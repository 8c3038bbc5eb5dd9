/*
 * Holds one record of a mech's motion at a given frame and time: position, rotation, facing,
 * velocity, and sliding, stopping and impact vectors. As a struct with public fields, each copy is
 * independent, and any field can be changed after it is built.
 */
using UnityEngine;

namespace PhantomBrigade.Combat.View
{
    [System.Serializable]
    public struct CombatMechAnimationSnapshot
    {
        public int index;
        public int frame;
        public float time;
        public Vector3 position;
        public Quaternion rotation;
        public Vector3 forward;
        public Vector3 velocity;
        public Vector3 sliding;
        public float slidingIntensity;
        public Vector3 stopping;
        public float stoppingIntensity;
        public Vector3 impact;

        /// <summary>
        /// Copies each argument into the field of the same name, without checking or normalizing
        /// any value.
        /// </summary>
        public CombatMechAnimationSnapshot(int index, int frame, float time, Vector3 position, Quaternion rotation, Vector3 forward, Vector3 velocity, Vector3 sliding, float slidingIntensity, Vector3 stopping, float stoppingIntensity, Vector3 impact)
        {
            this.index = index;
            this.frame = frame;
            this.time = time;
            this.position = position;
            this.rotation = rotation;
            this.forward = forward;
            this.velocity = velocity;
            this.sliding = sliding;
            this.slidingIntensity = slidingIntensity;
            this.stopping = stopping;
            this.stoppingIntensity = stoppingIntensity;
            this.impact = impact;
        }
    }
}
