/*
 * Animates turrets and, for vehicles, hull tilt, movement factor and movement audio on each
 * simulation time change. Execute picks live units with a tank animation view and motion
 * components, skips landing units and units lacking either target direction, then dispatches by
 * blueprint class. System-class units get only turret yaw and pitch, and every other unit also
 * gets the movement section. Both paths smooth toward the secondary target direction with damped
 * angles. The resulting rotations, directions and damping velocities are kept on the animation
 * view, so each tick continues from the previous one.
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Combat.View;
using PhantomBrigade.Data;
using UnityEngine;

namespace PhantomBrigade.Combat.Systems
{
    public class TankAnimationSystem : ReactiveSystem<CombatEntity>
    {
        private readonly IGroup<CombatEntity> unitGroup;
        private readonly CombatContext combat;

        public TankAnimationSystem(Contexts contexts) : base(contexts.combat)
        {
            combat = contexts.combat;
            
            unitGroup = combat.GetGroup(CombatMatcher
                .AllOf(
                    CombatMatcher.TankAnimationView, 

                    CombatMatcher.Position,
                    CombatMatcher.MovementSpeedCurrent,
                    CombatMatcher.Rotation
                    ,CombatMatcher.PreviousPosition
                    )
                .NoneOf(CombatMatcher.Destroyed)
                );
        }
        
        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
        {
            return context.CreateCollector(CombatMatcher.SimulationTime);
        }
        
        protected override bool Filter(CombatEntity entity)
        {
            return entity.hasSimulationTime;
        }

        protected override void Execute(List<CombatEntity> entities)
        {
            List<CombatEntity> tankEntities = unitGroup.GetEntities(entityBuffer);
            float deltaTime = combat.simulationDeltaTime.f;

            // A zero or negative delta skips the whole tick. This also keeps the division by delta
            // time in the turret audio calculation from producing infinity or NaN.
            if (deltaTime <= 0f)
                return;

            for (int i = 0; i < tankEntities.Count; i++)
            {
                CombatEntity unitCombat = tankEntities[i];
                // Units that are landing, or that lack a primary or secondary target direction,
                // are left unanimated this tick.
                if (unitCombat.hasLandingData) continue;
                if (!unitCombat.hasDirectionTargetPrimary) continue;
                if (!unitCombat.hasDirectionTargetSecondary) continue;
                
                CombatTankAnimationView av = unitCombat.tankAnimationView.view;
                
                if (av == null)
                    continue;

                PersistentEntity unitPersistent = unitCombat.GetLinkedPersistentEntity();
                // The null-conditional operator means a unit without a linked persistent entity
                // yields a null blueprint and is skipped below.
                DataContainerUnitBlueprint unitBlueprint = unitPersistent?.dataLinkUnitBlueprint.data;

                if (unitPersistent == null || unitBlueprint == null || av.visual == null)
                    continue;

                // Only the system class tag gets the turret-only path. Every other class goes
                // through the full vehicle path.
                if (unitBlueprint.classTag == UnitClassKeys.system)
                {
                    AnimateSystemUnit(unitCombat, unitPersistent, unitBlueprint, av, deltaTime);
                }
                else
                {
                    AnimateTankUnit(unitCombat, unitPersistent, unitBlueprint, av, deltaTime);
                }
            }
        }

        /// <param name="angle">Angle in degrees.</param>
        private static float WrapAngle(float angle)
        {
            // Brings an angle into the range -180 to 180 by whole turns. For example, 350 becomes
            // -10 and -200 becomes 160, while exactly 180 and -180 are left unchanged.
            while (angle > 180)
                angle -= 360;

            while(angle < -180)
                angle += 360;

            return angle;
        }

        /// <summary>
        /// These are the joint names passed to the visual. Yaw goes on the turret joint and pitch
        /// on the weapon pitch joint.
        /// </summary>
        private const string jointTurretRotationY = "turret";
        private const string jointTurretRotationX = "wpn_pitch";

        private void AnimateSystemUnit(CombatEntity unitCombat, PersistentEntity unitPersistent, DataContainerUnitBlueprint unitBlueprint, CombatTankAnimationView av, float deltaTime)
        {
            var cv = av.visual;
            Vector3 vPosition = unitCombat.position.v;
            Transform unitTransform = av.transform;
            Vector3 inputDir = unitCombat.directionTargetSecondary.v.normalized;
            Vector3 transformForwardFlat = unitTransform.forward.FlattenAndNormalize();
            Quaternion transformRotationBase = Quaternion.identity;

            // A hull facing straight up or down flattens to a zero vector. In that case the yaw of
            // the entity's rotation component is used as the base heading instead.
            if (UtilityMath.RoughlyEqual(transformForwardFlat.sqrMagnitude, 0f))
            {
                transformRotationBase = Quaternion.Euler(0f, unitCombat.rotation.q.eulerAngles.y, 0f);
                transformForwardFlat = transformRotationBase * Vector3.forward; // equivalent to having a rotation with Y euler angle only and no X or Z from unity rigidbody
            }
            else
            {
                transformRotationBase = Quaternion.LookRotation(transformForwardFlat);
            }

            // A zero target direction, or one pointing straight up or down, falls back to the hull
            // heading, so the turret aims forward.
            if (UtilityMath.RoughlyEqual(inputDir.sqrMagnitude, 0f))
            {
                inputDir = transformForwardFlat;
            }

            Vector3 inputDirFlat = inputDir.FlattenAndNormalize();

            if (UtilityMath.RoughlyEqual(inputDirFlat.sqrMagnitude, 0f))
            {
                inputDirFlat = transformForwardFlat;
            }

            float rotationSpeedLimit = unitBlueprint.secondaryRotationSpeedLimit;
            
            // A composite unit with processed core data replaces the blueprint's turn speed limit
            // with its own secondary rotation speed.
            if (unitCombat.hasUnitCompositeLink && unitCombat.hasUnitCompositeRoot)
            {
                var composite = DataMultiLinkerUnitComposite.GetEntry(unitCombat.unitCompositeLink.blueprintKey);

                if (composite != null && composite.coreProcessed != null)
                {
                    rotationSpeedLimit = composite.coreProcessed.speedRotationSecondary;
                }
            }

            // A limit of -1 means unlimited. Yaw and pitch are only clamped when an override
            // supplies a positive limit.
            float yawLimit = -1f;
            float pitchLimit = -1f;

            // The overrides replace the turn speed even when a composite speed was chosen above.
            if (unitCombat.hasUnitAnimationOverrides)
            {
                UnitAnimationOverrides overrides = unitCombat.unitAnimationOverrides;
                
                rotationSpeedLimit = overrides.secondaryRotationSpeed;
                yawLimit = overrides.secondaryYawLimit;
                pitchLimit = overrides.secondaryPitchLimit;
            }

            float animYaw = WrapAngle(av.rotationSecondaryFlatLast.eulerAngles.y);
            float targetYaw = WrapAngle(Quaternion.LookRotation(inputDirFlat, Vector3.up).eulerAngles.y);
            
            if (yawLimit > 0f)
            {
                // RotateTowards moves from the hull heading toward the target by at most the
                // limit. For example, with the hull at 0, a target of 90 and a limit of 45, the
                // target becomes 45. The result comes back in the 0 to 360 form, which
                // SmoothDampAngle handles.
                float targetYawClamped = Quaternion.RotateTowards(transformRotationBase, Quaternion.Euler(0f, targetYaw, 0f), yawLimit).eulerAngles.y;
                
                if (!UtilityMath.RoughlyEqual(targetYaw, targetYawClamped))
                {
                    targetYaw = targetYawClamped;
                }
            }
            
            float yawAngleDelta = Vector3.Angle(inputDirFlat, av.directionSecondaryFlatLast);
            // The smooth time grows with how far the target moved since the last tick. For
            // example, a 30 degree change with a rotation speed factor of 60 gives 0.5 seconds,
            // and an unchanged target gives 0.
            float yawSmoothTime = yawAngleDelta / unitBlueprint.secondaryRotationSpeedK;
            // The damping velocity lives on the view and is passed by ref, so the easing carries
            // over between ticks. The turn speed is capped at rotationSpeedLimit degrees per
            // second.
            float animYawNext = Mathf.SmoothDampAngle(animYaw, targetYaw, ref av.rotationDampingVelocityY, yawSmoothTime, rotationSpeedLimit, deltaTime);

            float animPitch = WrapAngle(av.rotationSecondaryFullLast.eulerAngles.x);
            // Pitch is taken from the unflattened direction, so a target above or below the unit
            // tilts the weapon.
            float targetPitch = WrapAngle(Quaternion.LookRotation(inputDir).eulerAngles.x);

            if (pitchLimit > 0f)
            {
                // Pitch is clamped relative to level at the already chosen yaw, so the pitch limit
                // measures elevation only.
                float targetPitchClamped = Quaternion.RotateTowards(Quaternion.Euler(0f, targetYaw, 0f), Quaternion.Euler(targetPitch, targetYaw, 0f), pitchLimit).eulerAngles.x;
                
                if (!UtilityMath.RoughlyEqual(targetPitch, targetPitchClamped))
                {
                    targetPitch = targetPitchClamped;
                }
            }

            // A fixed pitch override wins over both the computed pitch and its clamp.
            if (unitCombat.hasUnitAnimationOverrideFixedPitch)
            {
                targetPitch = unitCombat.unitAnimationOverrideFixedPitch.angle;
            }
            
            float pitchAngleDelta = Vector3.Angle(inputDir, av.directionSecondaryFullLast);
            float pitchSmoothTime = pitchAngleDelta / unitBlueprint.secondaryRotationSpeedK;
            float animPitchNext = Mathf.SmoothDampAngle(animPitch, targetPitch, ref av.rotationDampingVelocityX, pitchSmoothTime, rotationSpeedLimit, deltaTime);

            var fullRotationNext = Quaternion.Euler(animPitchNext, animYawNext, 0f);
            var flatRotationNext = Quaternion.Euler(0f, animYawNext, 0f);
            inputDir = fullRotationNext * Vector3.forward;
            inputDirFlat = flatRotationNext * Vector3.forward;
            // Storing the smoothed, not the target, rotations and directions makes the next tick
            // start from where the turret actually is.
            av.rotationSecondaryFullLast = fullRotationNext;
            av.directionSecondaryFullLast = inputDir;
            av.rotationSecondaryFlatLast = flatRotationNext;
            av.directionSecondaryFlatLast = inputDirFlat;
            cv.SetJointRotation(jointTurretRotationY, flatRotationNext, false);
            // Yaw is applied on the turret joint and pure pitch on the weapon pitch joint, so the
            // weapon inherits the turret's yaw.
            cv.SetJointRotation(jointTurretRotationX, Quaternion.Euler(animPitchNext, 0f, 0f), true);
            
            // In debug mode, the raw target directions are copied to the view for inspection.
            if (av.debugTargeting)
            {
                av.directionTargetPrimaryLast = unitCombat.directionTargetPrimary.v;
                av.directionTargetSecondaryLast = unitCombat.directionTargetSecondary.v;
            }
        }

        /// <summary>
        /// Turns the turret like the system unit path, but without angle wrapping, yaw or pitch
        /// limits, or animation override speed. It then drives hull tilt, movement factor and
        /// movement audio.
        /// </summary>
        private void AnimateTankUnit(CombatEntity unitCombat, PersistentEntity unitPersistent, DataContainerUnitBlueprint unitBlueprint, CombatTankAnimationView av, float deltaTime)
        {
            var cv = av.visual;
            Vector3 vPosition = unitCombat.position.v;
            Transform unitTransform = av.transform;
            Vector3 inputDirFull = unitCombat.directionTargetSecondary.v.normalized;

            if (UtilityMath.RoughlyEqual(inputDirFull.sqrMagnitude, 0f))
            {
                // A zero target falls back to the transform's unflattened forward, so the hull's
                // own pitch feeds the turret pitch.
                inputDirFull = unitTransform.forward;
            }

            Vector3 inputDirFlat = inputDirFull.FlattenAndNormalize();
            float rotationSpeedLimit = unitBlueprint.secondaryRotationSpeedLimit;

            if (unitCombat.hasUnitCompositeLink && unitCombat.hasUnitCompositeRoot)
            {
                var composite = DataMultiLinkerUnitComposite.GetEntry(unitCombat.unitCompositeLink.blueprintKey);

                if (composite != null && composite.coreProcessed != null)
                {
                    rotationSpeedLimit = composite.coreProcessed.speedRotationSecondary;
                }
            }

            float animYaw = Quaternion.LookRotation(inputDirFlat, Vector3.up).eulerAngles.y;
            float animYawCurrent = av.rotationSecondaryFlatLast.eulerAngles.y;
            float angleDeltaYaw = Vector3.Angle(inputDirFlat, av.directionSecondaryFlatLast);
            float smoothTimeYaw = angleDeltaYaw / unitBlueprint.secondaryRotationSpeedK;
            float animYawNext = Mathf.SmoothDampAngle(animYawCurrent, animYaw, ref av.rotationDampingVelocityY, smoothTimeYaw, rotationSpeedLimit, deltaTime);

            float tr = Quaternion.LookRotation(inputDirFull).eulerAngles.x;
            float animPitch = av.rotationSecondaryFullLast.eulerAngles.x;
            float angleDeltaPitch = Vector3.Angle(inputDirFull, av.directionSecondaryFullLast);
            float smoothTimePitch = angleDeltaPitch / unitBlueprint.secondaryRotationSpeedK;

            if (unitCombat.hasUnitAnimationOverrideFixedPitch)
            {
                tr = unitCombat.unitAnimationOverrideFixedPitch.angle;
            }
            
            float animPitchNext = Mathf.SmoothDampAngle(animPitch, tr, ref av.rotationDampingVelocityX, smoothTimePitch, rotationSpeedLimit, deltaTime);

            float yawTurretSpeed = unitCombat.hasAngularVelocity ? unitCombat.angularVelocity.v.y : 0f;
            Vector3 currentTurretDirectionFlat = (av.rotationSecondaryFlatLast * Vector3.forward).FlattenAndNormalize();
            Vector3 nextTurretDirectionFlat = Quaternion.Euler(0f, animYawNext, 0f) * Vector3.forward;
            // Turret audio uses the turret's yaw rate minus the hull's yaw rate, so turning the
            // whole hull alone does not count. For example, a 10 degree swing over 0.1 seconds
            // gives 100, and with a hull rate of 40 the value compared against the threshold is
            // 60.
            float audioSyncTurretMovementTarget = Mathf.Abs((Vector3.SignedAngle(currentTurretDirectionFlat, nextTurretDirectionFlat, Vector3.up) / deltaTime) - yawTurretSpeed);
            bool audioSyncTurretMovement = audioSyncTurretMovementTarget >= DataShortcuts.anim.turretAudioAngularVelocityThreshold;

            // Only the flag on the view changes here. It records whether turret rotation is above
            // the audio threshold.
            if (av.turretRotationSoundLast != audioSyncTurretMovement)
            {
                av.turretRotationSoundLast = audioSyncTurretMovement;
            }

            var fullRotationNext = Quaternion.Euler(animPitchNext, animYawNext, 0f);
            var flatRotationNext = Quaternion.Euler(0f, animYawNext, 0f);
            inputDirFull = fullRotationNext * Vector3.forward;
            inputDirFlat = flatRotationNext * Vector3.forward;
            av.rotationSecondaryFullLast = fullRotationNext;
            av.directionSecondaryFullLast = inputDirFull;
            av.rotationSecondaryFlatLast = flatRotationNext;
            av.directionSecondaryFlatLast = inputDirFlat;
            cv.SetJointRotation(jointTurretRotationY, flatRotationNext, false);
            cv.SetJointRotation(jointTurretRotationX, Quaternion.Euler(animPitchNext, 0f, 0f), true);
            
            if (av.debugTargeting)
            {
                av.directionTargetPrimaryLast = unitCombat.directionTargetPrimary.v;
                av.directionTargetSecondaryLast = unitCombat.directionTargetSecondary.v;
            }

            // Movement controller section
            // NOTE: Referencing separate components instead of position, velocity direction & extracting from rotation to make sure even units 
            //  with locked position or rotation are animated properly

            Vector3 rotationFlat = (unitCombat.rotation.q * Vector3.forward).FlattenAndNormalize();
            // The banking axis is the cross product of the flat heading and up. It only scales the
            // debug line drawn below.
            Quaternion rotationUnit = UnityEngine.Quaternion.LookRotation(rotationFlat);
            Vector3 bankingAxis = Vector3.Cross(rotationFlat, Vector3.up);

            // With no velocity component, the flat heading stands in, so the velocity magnitude
            // used for audio and animation is 1.
            Vector3 velocityFlat = unitCombat.hasVelocity ? unitCombat.velocity.v.Flatten() : rotationFlat;
            Vector3 velocityDirectionFlat = unitCombat.hasVelocityDirection ? unitCombat.velocityDirection.v.FlattenAndNormalize() : rotationFlat;
            float velocityMagnitude = velocityFlat.magnitude;
            float velocityAngleDelta = Vector3.Angle(rotationFlat, velocityDirectionFlat);

            Vector3 velocityLast = av.velocityLast;
            // The previous tick's velocity is kept on the view before the new value overwrites it.
            av.velocityLast = velocityFlat;

            Vector3 angularVelocity = unitCombat.hasAngularVelocity ? unitCombat.angularVelocity.v : Vector3.zero; 

            // Unit banking effects
            // Based on angular velocity, pulled toward 1 or -1 by angular velocity delta above a set threshold
            // Usage: model banking in curves

            float tiltLateralInputDeadzone = DataShortcuts.anim.tiltLateralInputDeadzone;
            float tiltLateralInputLimit = DataShortcuts.anim.tiltLateralInputLimit;

            // A tilt limit of zero or less returns here. That skips every movement, crash, tilt
            // parameter and audio update below.
            if (tiltLateralInputLimit <= 0f)
                return;

            // Example: with a deadzone of 10, a limit of 40 and a yaw rate of -25, the speed is 15
            // over a range of 30. That gives a factor of 0.5 and a target of -0.5. Rates inside
            // the deadzone clamp to 0.
            float tiltLateralInputDirection = angularVelocity.y > 0f ? 1f : -1f;
            float tiltLateralInputSpeed = Mathf.Abs(angularVelocity.y) - tiltLateralInputDeadzone;
            float tiltLateralInputLimitAdjusted = (tiltLateralInputLimit - tiltLateralInputDeadzone);
            float tiltLateralInputFactor = Mathf.Clamp01(tiltLateralInputSpeed / tiltLateralInputLimitAdjusted);
            av.lateralTiltFactorTarget = tiltLateralInputFactor * tiltLateralInputDirection;
            av.lateralTiltFactorCurrent = Mathf.SmoothDamp(av.lateralTiltFactorCurrent, av.lateralTiltFactorTarget, ref av.lateralTiltFactorDampVelocity, DataShortcuts.anim.tiltLateralDampSmoothTime, DataShortcuts.anim.tiltLateralDampMaxSpeed, deltaTime);
            Debug.DrawLine(vPosition + Vector3.up * 1f, vPosition + Vector3.up * 1f + bankingAxis * av.lateralTiltFactorCurrent * 10f, Color.green);

            // Prevent locomotion animations from playing during cutscenes even if the unit is moving, otherwise it will look too weird
            bool isMoving = unitCombat.hasCurrentMovementAction && 
                            !Contexts.sharedInstance.game.isCutsceneInProgress;

            // Start and stop effects fire only on the tick where the moving state changes, not on
            // every tick of movement.
            if (av.isMovingLast != isMoving)
            {
                av.isMovingLast = isMoving;

                if (isMoving)
                {
                    // The target jumps to -1 on start and +1 on stop. The decay step below then
                    // pulls it back to 0, which gives a short forward or backward tilt impulse.
                    av.parallelTiltFactorTarget = -1f;

                    // Behaviors triggered by start of movement actions like VFX and SFX
                    av.movementFactorTarget = DataShortcuts.anim.movementFactorPositive;

                    if (!string.IsNullOrEmpty(unitBlueprint.audioEventOnMovementStart))
                    {
                        AudioUtility.CreateLinkedAudioEvent(unitBlueprint.audioEventOnMovementStart, unitTransform);
                    }
                }
                else
                {
                    av.parallelTiltFactorTarget = 1f;

                    // Behaviors triggered by end of movement actions like VFX and SFX
                    av.movementFactorTarget = DataShortcuts.anim.movementFactorNegative;
                    // The velocity audio parameter is reset to 0 on stop, because it is only
                    // updated while the unit is moving.
                    AudioUtility.CreateLinkedAudioSyncUpdate("velocity", 0f, unitTransform);

                    if (!string.IsNullOrEmpty(unitBlueprint.audioEventOnMovementStop))
                    {
                        AudioUtility.CreateLinkedAudioEvent(unitBlueprint.audioEventOnMovementStop, unitTransform);
                    }
                }
            }

            if (isMoving)
            {
                // Speed is scaled by 10 and clamped to 0 to 100, so a flat speed of 4.5 sends 45.
                float audioSyncVelocity = Mathf.Clamp(velocityMagnitude * 10f, 0f, 100f);
                AudioUtility.CreateLinkedAudioSyncUpdate("velocity", audioSyncVelocity, unitTransform);
            }

            bool isCrashing = unitCombat.isCrashing;

            // When a crash ends, the negative movement factor is restored only if the unit can
            // still use the "move_vehicle" action. Otherwise the factor stays at 0.
            if (av.isCrashingLast != isCrashing)
            {
                av.isCrashingLast = isCrashing;

                if (isCrashing)
                {
                    av.movementFactorTarget = 0f;
                }
                else
                {
                    if (DataHelperAction.IsAvailable("move_vehicle", unitPersistent))
                        av.movementFactorTarget = DataShortcuts.anim.movementFactorNegative;
                }
            }

            // Disable model-specific movement animations during death animation to avoid weird poses
            if (isCrashing && av.movementFactorTarget != 0f)
            {
                av.movementFactorTarget = 0f;
            }

            // Model-independent animations are controlled here - tilt effect, landing/takeoff, movement factors for quicker/more visible animations

            av.UpdateDirectionAndSpeed(unitBlueprint, velocityDirectionFlat, velocityMagnitude, angularVelocity.y, isCrashing);

            // Each factor eases toward its target with its own damping velocity stored on the
            // view. The parallel target itself decays toward 0 at a fixed rate per second.
            av.parallelTiltFactorCurrent = Mathf.SmoothDamp(av.parallelTiltFactorCurrent, av.parallelTiltFactorTarget, ref av.parallelTiltFactorDampVelocity, DataShortcuts.anim.tiltParallelDampSmoothTime, DataShortcuts.anim.tiltParallelDampMaxSpeed, deltaTime);
            av.parallelTiltFactorTarget = Mathf.MoveTowards(av.parallelTiltFactorTarget, 0f, DataShortcuts.anim.tiltParallelDecaySpeed * deltaTime);
            av.movementFactorCurrent = Mathf.SmoothDamp(av.movementFactorCurrent, av.movementFactorTarget, ref av.movementFactorDampVelocity, DataShortcuts.anim.movementFactorDampSmoothTime, DataShortcuts.anim.movementFactorDampMaxSpeed, deltaTime);

            cv.SetAnimationParameters(av.parallelTiltFactorCurrent, av.lateralTiltFactorCurrent, av.movementFactorCurrent);

            float audioSyncTilt = Mathf.Abs(av.lateralTiltFactorCurrent);

            // Sync updates are sent only when the value changed and the blueprint names a
            // parameter. The last value is stored only when an update is actually sent.
            if (av.audioSyncTiltLast != audioSyncTilt && !string.IsNullOrEmpty(unitBlueprint.audioSyncOnMovementTilt))
            {
                av.audioSyncTiltLast = audioSyncTilt;
                AudioUtility.CreateLinkedAudioSyncUpdate(unitBlueprint.audioSyncOnMovementTilt, audioSyncTilt, unitTransform);
            }

            // The elevation audio parameter follows the smoothed movement factor, not the unit's
            // actual height.
            float audioSyncElevation = av.movementFactorCurrent;

            if (av.audioSyncElevationLast != audioSyncElevation && !string.IsNullOrEmpty(unitBlueprint.audioSyncOnMovementElevation))
            {
                av.audioSyncElevationLast = audioSyncElevation;
                AudioUtility.CreateLinkedAudioSyncUpdate(unitBlueprint.audioSyncOnMovementElevation, audioSyncElevation, unitTransform);
            }
        }
        
        /// <summary>
        /// The buffer is static, so all instances share it. It is refilled from the unit group each
        /// tick.
        /// </summary>
        private static List<CombatEntity> entityBuffer = new List<CombatEntity>();
    }
}
