/*
 * Drives the ground effects of a tank unit: dust particles rotated toward the movement direction
 * and faded in with speed, plus left and right angular particle sets picked by the sign of the yaw
 * velocity. Start reads the dust start colour into a zero-alpha minimum and a full-alpha maximum,
 * then stops every system. UpdateDirectionAndSpeed plays or stops systems from those colours and
 * the current motion. Update only draws debug targeting lines and advances the pilot feed weight.
 * SetEffectsActive toggles the effect GameObjects without touching play state.
 */
using System.Collections.Generic;
using UnityEngine;
using Entitas;

namespace PhantomBrigade.Combat.View
{
    public class CombatTankAnimationView : MonoBehaviour, PhantomBrigade.Linking.IOnDestroyLink
    {
        public UnitVisualManagerSimple visual;

        public GameObject impactor;

        /// <summary>
        /// NonSerialized keeps these public fields out of Unity serialization, so they start at
        /// zero rather than at a saved value.
        /// </summary>
        [System.NonSerialized]
        public float rotationDampingVelocityX;
        [System.NonSerialized]
        public float rotationDampingVelocityY;

        public Vector3 velocityLast = Vector3.zero;
        public bool isMovingLast = false;
        public bool isCrashingLast = false;
        public bool isMovingParticlesLast = false;

        public float lateralTiltFactorCurrent = 0f;
        public float lateralTiltFactorTarget = 0f;
        public float lateralTiltFactorDampVelocity = 0f;

        public float parallelTiltFactorCurrent = 0f;
        public float parallelTiltFactorTarget = 0f;
        public float parallelTiltFactorDampVelocity = 0f;

        public float movementFactorCurrent = 0f;
        public float movementFactorTarget = 0f;
        public float movementFactorDampVelocity = 0f;

        public float audioSyncTiltLast = 0f;
        public float audioSyncElevationLast = 0f;

        public bool turretRotationSoundLast;
        public bool movingLast;

        public bool debugTargeting = false;
        public bool debugActionPlayback = false;
        public bool debugAngularEffects = false;

        public Vector3 directionSecondaryFullLast;
        public Vector3 directionSecondaryFlatLast;
        public Quaternion rotationSecondaryFullLast;
        public Quaternion rotationSecondaryFlatLast;

        public Vector3 directionTargetPrimaryLast;
        public Vector3 directionTargetSecondaryLast;

        public Transform dustEffectHolder;
        public List<ParticleSystem> dustEffectSystems;
        /// <summary>
        /// Set only in Start; until then they are the default Color with all channels zero.
        /// </summary>
        private Color dustEffectColorMin;
        private Color dustEffectColorMax;
        private Color dustEffectParticleStartColor;

        public List<ParticleSystem> crashAngularLeftSystems;
        public List<ParticleSystem> crashAngularRightSystems;

        [Header("Pilot Feed")]
        [Space(8)]
        public float pilotFeedWeight = 0f;

        void Start()
        {
            // Each non-null system overwrites the three colour fields, so the start colour of the
            // last non-null system in the list is the one used for all dust tinting.
            for (int i = 0; i < dustEffectSystems.Count; i++)
            {
                ParticleSystem system = dustEffectSystems[i];
                if (system == null)
                    continue;

                // Reads the constant colour of the MinMaxGradient start colour.
                dustEffectParticleStartColor = system.main.startColor.color;
                // Same RGB as the start colour but with alpha 0, so a lerp between min and max
                // changes only opacity.
                dustEffectColorMin = new Color(dustEffectParticleStartColor.r, dustEffectParticleStartColor.g, dustEffectParticleStartColor.b, 0f);
                dustEffectColorMax = dustEffectParticleStartColor;

                system.Stop();
            }

            foreach (ParticleSystem system in crashAngularLeftSystems)
            {
                if (system != null)
                    system.Stop();
            }

            foreach (ParticleSystem system in crashAngularRightSystems)
            {
                if (system != null)
                    system.Stop();
            }
        }

        void Update()
        {
            if (debugTargeting)
            {
                // The primary line is raised 0.1 units so it stays distinguishable from the
                // secondary line when both directions match.
                Debug.DrawLine(transform.position + Vector3.up * 0.1f, transform.position + (directionTargetPrimaryLast * 10f) + Vector3.up * 0.1f, Color.yellow);
                Debug.DrawLine(transform.position, transform.position + (directionTargetSecondaryLast * 10f), Color.cyan);
            }

            // Passed by ref so UpdatePilotFeed can update the field in place every frame.
            CombatUIUtility.UpdatePilotFeed(ref pilotFeedWeight, 1f);
        }

        public void UpdateDirectionAndSpeed(PhantomBrigade.Data.DataContainerUnitBlueprint blueprint, Vector3 movementDirection, float speed, float angularVelocityYaw = 0f, bool crashing = false)
        {
            // Speeds at or below 0.1 count as stopped: at speed 0.05 the rotation stays identity,
            // both angular sets stop and the dust stops.
            bool moving = speed > 0.1f;

            // Stays identity when stopped, so the dust holder resets to the world-default
            // orientation.
            Quaternion rotation = Quaternion.identity;

            if (moving)
            {
                rotation = Quaternion.LookRotation(movementDirection, Vector3.up);
            }

            // Both angular sets stop when the unit is stopped or the yaw rate is under 1 in
            // magnitude; yaw 0.8 at speed 5 still turns them off.
            if (Mathf.Abs(angularVelocityYaw) < 1f || !moving)
            {
                if (debugAngularEffects)
                {
                    Debug.Log($"Setting effects off | Speed: {speed} | Angular velocity: {angularVelocityYaw}");
                }

                foreach (ParticleSystem system in crashAngularLeftSystems)
                {
                    UtilityParticles.SetSystemPlaying(system, false);
                }

                foreach (ParticleSystem system in crashAngularRightSystems)
                {
                    UtilityParticles.SetSystemPlaying(system, false);
                }
            }
            else
            {
                // A positive yaw makes the right-named list the set that plays, and a negative yaw
                // makes it the left list. Despite their names, systemsRight holds the set to play
                // and systemsLeft the set to stop: at yaw -3 the left systems play and the right
                // ones stop.
                bool rightDirection = angularVelocityYaw > 0f;
                var systemsRight = rightDirection ? crashAngularRightSystems : crashAngularLeftSystems;
                var systemsLeft = rightDirection ? crashAngularLeftSystems : crashAngularRightSystems;

                if (debugAngularEffects)
                {
                    Debug.Log($"Using effects | Speed: {speed} | Angular velocity: {angularVelocityYaw} ({(rightDirection ? "right" : "left")}");
                }

                foreach (ParticleSystem system in systemsRight)
                {
                    UtilityParticles.SetSystemPlaying(system, true);
                }

                foreach (ParticleSystem system in systemsLeft)
                {
                    UtilityParticles.SetSystemPlaying(system, false);
                }
            }

            if (dustEffectHolder != null)
            {
                dustEffectHolder.rotation = rotation;
            }

            if (moving)
            {
                // The lerp factor reaches 1 at speed 4; at speed 2 the factor is 0.5, so the dust
                // has half the captured start alpha.
                Color color = Color.Lerp(dustEffectColorMin, dustEffectColorMax, Mathf.Clamp01(speed * 0.25f));

                for (int i = 0; i < dustEffectSystems.Count; i++)
                {
                    ParticleSystem system = dustEffectSystems[i];
                    if (system == null)
                        continue;

                    // Play is called only when the system is not already playing, so a running
                    // emission is not restarted every update.
                    if (!system.isPlaying)
                        system.Play();

                    var main = system.main;
                    // The main module is a handle onto the native system, so assigning through the
                    // local copy changes the live particle colour.
                    main.startColor = color;
                }
            }
            else
            {
                for (int i = 0; i < dustEffectSystems.Count; i++)
                {
                    ParticleSystem system = dustEffectSystems[i];
                    if (system == null)
                        continue;

                    // Only systems that are still playing get a Stop call.
                    if (!system.isPlaying)
                        continue;

                    system.Stop();
                }
            }
        }

        public void OnDestroyLink()
        {

        }

        /// <summary>
        /// Changes GameObject activity only; particle play state is left to
        /// UpdateDirectionAndSpeed.
        /// </summary>
        public void SetEffectsActive(bool set)
        {
            if (dustEffectHolder != null)
            {
                dustEffectHolder.gameObject.SetActive(set);
            }

            if (crashAngularLeftSystems != null)
            {
                foreach (ParticleSystem system in crashAngularLeftSystems)
                {
                    if (system != null)
                        system.gameObject.SetActive(set);
                }
            }

            if (crashAngularRightSystems != null)
            {
                foreach (ParticleSystem system in crashAngularRightSystems)
                {
                    if (system != null)
                        system.gameObject.SetActive(set);
                }
            }
        }
    }
}
