/*
 * Holds every rig reference, debug switch and cached animation value for one mech's combat
 * animation, and exposes helpers that other combat code calls while the unit plays out actions.
 * The SetBool, SetFloat and SetInteger wrappers write an Animator parameter only when its value
 * changes, keeping the change in a matching "Last" field that the caller passes by reference. Foot
 * events flip a single foot-plant parameter. Recoil is driven in two steps: OnEquipmentActionEnded
 * stores a decay window, and UpdateRecoilTranslation turns the firing or decay progress into
 * recoilAdditiveOffset. Update only refreshes debug visuals, jump timing and the pilot feed. The
 * remaining methods are small math helpers for blend steps, curve weights, space conversion and
 * torso angles.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.Animations;
using UnityEngine.Serialization;
using RootMotion.FinalIK;
using RootMotion.Dynamics;
using PhantomBrigade.Data;

namespace PhantomBrigade.Combat.View
{
	public class CombatMechAnimationView : MonoBehaviour
	{
		[NonSerialized]
		public bool
			aimOverrideFix = true;
		public Vector3
			aimOverrideExcNeutralRot = new Vector3(0.0f, 88.0f, 311.0f),
			aimOverrideLeftNeutralRot = new Vector3(0.0f, 88.0f, 311.0f);
		public Vector4
			aimOverrideExcPositiveRot = new Vector4(6.1f, 88.0f, 294.0f, 0.186f),
			aimOverrideLeftPositiveRot = new Vector4(6.1f, 88.0f, 294.0f, 0.186f);
		public Vector4
			aimOverrideExcNegativeRot = new Vector4(0.0f, 88.0f, 320.0f, -0.11f),
			aimOverrideLeftNegativeRot = new Vector4(0.0f, 88.0f, 320.0f, -0.11f);
		public bool aimOverrideExcUsed = true;

		// Debug flags and objects

		public UnitVisualManager visual;
		public bool pauseUpdates = false;
		public bool debugVisualUpdates = false;
		public bool debugLog = false;
		public bool debugActionPlayback = false;
		public bool debugAnimator = false;
		public bool debugCore = false;
		public bool debugIK = false;
		public bool debugIKLegs = false;
		public bool debugIKFeetAdvanced = false;
		public bool debugCrashing = false;
		public bool debugMelee = false;
		public bool debugFootPlacement = false;
		public bool debugSliding = false;
		public bool debugJumping = false;
		public bool debugHolster = false;
		public bool debugSpeed = false;
		public bool debugPrediction = false;
		public bool debugStopping = false;
		public bool debugSpawning = false;
		public bool debugJitter = false;
		public bool debugRArmIKPivot = false;
		public bool debugLArmIKPivot = false;
		public bool debugTorsoIKPivot = false;
		public bool debugAiming = false;
		public bool debugRecoil = false;
		public bool debugStationaryTurning = false;
		public bool debugHitReact = false;
		public bool debugShieldDrift = false;
		public bool debugDamage = false;
		public bool debugPilot = false;
		public bool debugBanking = false;

		[NonSerialized]
		public bool
			aimDebugLayerSwap = false,
			aimDebugAnimatorSkip = false,
			aimDebugAnimatorLog = false;

		public bool
			aimOverrideLeftUsed = false;

		[Space(8f)]
		public bool debugSnapshotsUsed = false;
		public bool debugSnapshotsIntensities = false;
		public CombatMechAnimationDirections debugSnapshotField;
		public float debugSnapshotLineLength = 5.0f;
		public float debugSnapshotHueSpeed = 734.8423f;
		public bool debugSnapshotsRotationEnabled = true;
		/// <summary>
		/// Snapshots are added in call order, and each one stores its list index at the time it was
		/// added. OnSnapshotClear empties the list, so indices start again from zero.
		/// </summary>
		public List<CombatMechAnimationSnapshot> debugSnapshots = new List<CombatMechAnimationSnapshot>();
		public CombatMechAnimationSnapshot debugSnapshotSelected = default;

		// Refs to components

		public Animator animator;
		public GameObject impactor;

		// Logging

		public int linkIDLast = -1;
		/// <summary>
		/// Holds the idle break type last used, starting at -1 so that any real type counts as a
		/// change.
		/// </summary>
		public int idleBreakTypeLast = -1;

		// Pilot and idle

		[Space(8f)]
		[Header("Pilot")]
		public float pilotIdleProgress = 0.0f;
		public float mechIdleProgress = 0.0f;
		
		public float poseIntensityCurrent = 0.0f;
		public float currentIdleLookAheadWeight = 0.0f;

		// Hit reacts and damage blending properties

		[Space(8f)]
		[Header("Hit React Colliders")]
		public Collider pelvisCollider;
		public Collider torsoCollider;

		// shader based damage decay speed
		public float damageTypeHitDecay = 0.0f;

		public Transform hitPositionTransform;

		[Space(8f)]
		[Header("Damage Data")]
		public bool mechStanding = true;

		public float impactParallelLast = -1.0f;
		public float impactLateralLast = -1.0f;
		public float hitForceUpperBodyLast = -1.0f;

		public float hitForce = 1.0f;

		// Common IK transforms

		[Space(8f)]
		[Header("IK Nodes")]
		public Transform ikTargets;
		public Transform actionTarget;
		public Transform ikWeaponAimTarget;

		// Head IK and animation references

		[Space(8f)]
		[Header("IK Head Nodes")]
		public Transform ikTargetHead;
		public Transform ikTargetHeadPivot;
		public Transform headJoint;

		// Torso IK and animation references

		[Header("IK Torso Nodes")]
		[Space(8f)]
		public Transform ikTargetTorso;
		public Transform ikTargetTorsoPVPivot;
		public Transform ikTorsoPVPivotExportedAnimation;
		public Transform ikTargetTorsoPV;
		public Transform ikTargetTorsoPivotArms;
		public Transform torsoParentSpaceJoint;
		public Transform torsoJoint;
		public Transform pelvisJoint;
		public Transform debugTorsoPivot;

		// Left arm IK and animation references

		[Space(8f)]
		[Header("IK L ARM")]
		public Transform ikLAnimGoal;
		public Transform ikLAnimPivot;
		public Transform lUpperArm;
		public Transform ikLArmTargetPivot;
		public Transform ikPelvisParentSpace;
		public Transform ikLArmTargetParentSpacePelvis;
		public Transform ikLArmTargetMaster;
		public Transform debugIkLArmPivot;
		
		public AimConstraint ikLanimPivotConstraint;

		// Left arm shield stuff

		[Space(8f)]
		[Header("IK L Arm SHIELD")]
		public Transform ikLArmTargetShield;
		public Transform ikLArmGoalShield;
		public Transform ikLArmTargetParentSpaceTorso;

		// Right arm IK and animation references

		[Space(8f)]
		[Header("IK R ARM")]
		public Transform ikRAnimGoal;
		public Transform ikRArmAnimGoalExcessive;
		public Transform ikRAnimPivot;
		public Transform rUpperArm;
		public Transform ikRArmTargetPivot;
		public Transform ikRArmTargetMaster;
		public Transform ikRAnimAimTargetOffsetHeavy;
		public Transform ikRAnimDefaultTargetOffsetHeavy;
		public Transform ikRAnimTargetOffset;
		public Transform ikRAnimTargetOffsetHeavy;
		public Transform ikRAnimTargetOffsetExcessive;
		public Transform ikRArmGoalRootHeavy;
		public Transform ikRArmGoalRootExcessive;
		public Transform ikRArmTargetFiringGoalExcessive;
		public Transform debugIkRArmPivot;

		public AimConstraint ikRanimPivotConstraint;
		public AimConstraint ikRanimOffsetHeavyConstraint;
		public AimConstraint ikRanimOffsetExcessiveConstraint;

        // IK Weapon Recoil

        [Space(8f)]
		[Header("IK RECOIL")]
		public Transform ikRArmTargetHeavyWeaponRecoil;
		public Transform ikRArmTargetExcessiveWeaponRecoil;
		public Transform ikRArmTargetWeaponRecoil;
		public Transform ikLArmTargetWeaponRecoil;

		public Transform ikRArmTargetHeavyWeaponRecoilOffset;
		public Transform ikRArmTargetExcessiveWeaponRecoilOffset;
		public Transform ikRArmTargetWeaponRecoilOffset;
		public Transform ikLArmTargetWeaponRecoilOffset;

		// Support Hand Stuff

		[Space(8f)]
		[Header("IK Support Hand")]
		public Transform ikLSupportAnimGoal;
		public Transform ikLSupportExcessiveAnimGoal;
		public Transform ikLArmPVTargetHeavyWeapon;
		public Transform ikLArmPVTargetExcessiveWeapon;
		public Transform ikLArmTargetSupportHand;
		public Transform ikLArmTargetSupportHandExcessiveDefault;
		public Transform ikLArmTargetSupportHandHeavyDefault;
		public Transform rHandMatcherForIkLArmSupportHand;

		// Lower body IK elements
		[Header("IK L LEG")]

		[Space(8f)]
		public Transform ikLFootExportedAnimation;
		public Transform ikLBallFootExportedAnimation;
		public Transform ikLBallFootGoal;
		public Transform ikLBallFootDebug;
		public Transform ikLHeelFoot;
		public Transform ikLHyperExtension;
		public Transform lBallFoot;

		[Header("IK R LEG")]

		[Space(8f)]
		public Transform ikRFootExportedAnimation;
		public Transform ikRBallFootExportedAnimation;
		public Transform ikRBallFootGoal;
		public Transform ikRBallFootDebug;
		public Transform ikRHeelFoot;
		public Transform ikRHyperExtension;
		public Transform rBallFoot;

		// Equipment

		[Header("L Equipment")]

		[Space(8f)]
		public Transform lWeaponParentSpacePalm;
		public Transform lWeaponParentSpaceHolster;
		public Transform lMeleeParentSpaceHolster;
		public Transform lWeaponParentSpaceRigPalm;
		public Transform lWeaponParentSpaceRigWeapon;
		public Transform lWeaponParentSpaceRigShield;
		public Transform lWeaponTransform;
		public Transform lWeaponJointPalmLocal;


		[Header("R Equipment")]

		[Space(8f)]
		public Transform rWeaponParentSpacePalm;
		public Transform rWeaponParentSpaceHolster;
		public Transform rMeleeParentSpaceHolster;
		public Transform rWeaponParentSpaceRigPalm;
		public Transform rWeaponParentSpaceRigWeapon;
		public Transform rWeaponParentSpaceRigExcessiveWeapon;
		public Transform rWeaponTransform;
		public Transform rWeaponJointPalmLocal;

		[Space(8f)]
		public Transform rootJoint;

		public FullBodyBipedIK ikFullBodyIK;
		public AimIK ikAimHead;
		public AimIK ikAimTorso;
		public PuppetMaster puppet;
		public PBFinalIKRecoil recoil;
		public GameObject unitMechBody;
		public GameObject[] leftArmPuppetMasterMech;
		public GameObject[] rightArmPuppetMasterMech;

		/// <summary>
		/// Returns the torso joint's world position when a torso joint was present at Start, and
		/// this object's own position otherwise. It also returns the object's position if it is
		/// called before Start, because the cached flag is still false then.
		/// </summary>
		public Vector3 GetCenterPoint()
        {
			if (torsoJointAvailable)
            {
				return torsoJoint.position;
            }

			return transform.position;
		}

		/// <summary>
		/// Set once in Start from a null check on torsoJoint. Assigning torsoJoint later does not
		/// change what GetCenterPoint returns.
		/// </summary>
		bool torsoJointAvailable;

		[Space(8f)]
		public float currentMovementSpeedFlattened = 0.0f;
		public Vector3 velocityNormalized = Vector3.zero; // local space
		public Quaternion rotSecondary; // local space

		// Define exported animation rotations:

		public Quaternion rotVelocity; // local space
		public Quaternion rotActionPrimary; // local space
		public Quaternion rotActionSecondary; // local space
		public bool useActionPrimary = false;
		public bool useActionSecondary = false;

		public Vector3 waitTargetDirection = Vector3.zero;

		// Turn

		public Quaternion startRotationCurrent;

		// Stopping

		public Quaternion stopRotationCurrent;
		public float stopIntensityCurrent = 0.0f;

		public float stoppingPoseBlendCurrent = 0.0f;

		// Sliding

		public float slidingIntensityCurrent = 0.0f;

		/// <summary>
		/// slidingEffectsTarget and slidingEffectsCurrent are not read or written by the methods
		/// shown here.
		/// </summary>
		public float slidingEffectsTarget = 0f;

		public float slidingEffectsCurrent = 0f;
		Color slidingEffectDustColorMin;
		Color slidingEffectDustColorMax;
		Color slidingEffectParticleStartColor;

		[Space(8f)]
		public Transform debugTransformDirSecondary;
		public Transform debugTransformDirActionPrimary;
		public Transform debugTransformDirActionSecondary;

		public Transform debugTransformDirVelocity;
		public GameObject debugTransformVelocity;
		public Transform debugTransformVelocityCube;

		public Transform debugTransformForFootPlantingLeft;
		public Transform debugTransformForFootPlantingRight;

		public Transform debugTransformForSliding;

		public List<GameObject> debugVisualsCore;
		public List<GameObject> debugVisualsFootPlacement;
		public List<GameObject> debugVisualsSliding;
		public List<GameObject> debugVisualsJumping;
		public List<GameObject> debugVisualsRArmIKPivot;
		public List<GameObject> debugVisualsLArmIKPivot;
		public List<GameObject> debugVisualsTorsoIKPivot;
		public List<GameObject> debugVisualsIKFeetAdvanced;
		/// <summary>
		/// These renderers are turned on or off together with the debugAiming flag in
		/// UpdateDebugVisuals, not through GameObject activation.
		/// </summary>
		public List<MeshRenderer> ikAimConstraintTarget;
		public List<GameObject> debugVisualsAiming;

		// State tracking

		public bool initialized = false;

		// Track dirty states

		public string stateName;
		/// <summary>
		/// stateName, stateLayer and stateTime are the arguments for ApplyState's Animator.Play
		/// call. stateTime is passed as Play's normalized time, so 0.5 means halfway through the
		/// state.
		/// </summary>
		public int stateLayer;
		public float stateTime;

		// Track dirty values

		public float equipmentActionIdleStateLast = 0.0f;
		public float weaponPoseIndexLast = 0.0f;
		public float weaponLArmPoseIndexLast = 0.0f;
		public float weaponRArmPoseIndexLast = 0.0f;

		[Header("Speed Data")]
		[Space(8f)]
		public float fastestMechSpeed = 28.0f;
		public float speedLimitLast = -1.0f;

		public float currentMovementSpeedLast = -1.0f;
		public float currentMovementSpeedCached = -1.0f;

		public float startDirectionParallelLast = 0.0f;
		public float startDirectionLateralLast = 0.0f;
		public float waitDirectionParallelLast = 0.0f;
		public float waitDirectionLateralLast = 0.0f;

		public float velocityXLast = -1.0f;
		public float velocityZLast = -1.0f;

		public bool isOverheatedLast = false;

		// Track animation parameters

		// Impact Data

		public float impactParallelLerpCurrent;
		public float impactLateralLerpCurrent;
		public float impactTimer;
		public float hitForceUpperBodyVelocity;
		public Vector3 hitDirection;
		public Vector3 hitPosition;
		public Vector3 hitVector;

		public Vector3 hitDirectionShield;
		public Vector3 hitPositionShield;
		public Vector3 hitVectorShield;
		public bool hitShield = false;

		public Collider damageCollider;
		public HitReaction hitReaction;
		public bool newHitDamage = false;

		public bool
			audioSyncMechOverheatLoopState;

		// Holstering

		public bool sideHolsteringHolsteredLast = true;
		[Space(8f)]
		[Header("Holstering")]
		public bool holsterWindow = false;
		public bool holsterFastLast = false;
		public bool holsterImmediateLast = false;

		public int holsterEquipmentIndexCached = 0;
		public int unholsterEquipmentIndexCached = 0;
		public float unholsterEquipmentIndexFloatCached = 0f;
		public int holsterIndexCached = 0;

		public CombatMechHandState
			mechLeftHandState,
			mechRightHandState;

		public bool holsteringAnimPlaying = false;
		public bool holsteringFiringAnimPlaying = false;

		// Action Data

		[Space(8f)]

		[Header("Pilot Data")]

		public float idlePoseWeightLast;
		public float usingPilotBasePersonalityWeightLast;

		/// <summary>
		/// Counts the seconds spent in the current jump type while debugJumping is on. Update adds
		/// deltaTime each frame, and the SetInteger wrappers reset it to zero when the jump value
		/// they cache changes.
		/// </summary>
		float jumpTypeLastTime = 0.0f;
		public float shotDuration;

		// Sync Parameters

		[Space(8f)]

		[Header("Sync Pilot Data")]

		public float mechHipHeightLast;
		public float mechHipVertVelocity;
		public float movementSpeedDampVelocity;
		public float movementSpeedMultiplierLast;
		public float movementDeltaMagnitudeLast;

		// Action Data

		[Space(8f)]

		[Header("Action Anim Data")]
		public float countDownToActionEnd;

		public float lastActionsFirstRoundStartTime;
		public float lastActionDuration;
		public float lastActionEndTime;
		public float lastActionFiringDuration;

		public bool isStoppingLast = false;
		public bool isMovingLast = false;
		public bool isMovementOverrideLast = false;
		public bool isLimpingLast = false;
		public bool isSlidingLast = false;
		public bool isStationaryTurningCycleLast = false;

		public bool isTakingDamageLast = false;

		public bool isEnergyWeaponFiring = false;

		// IK

		[Space(8f)]

		[Header("IK")]

		public float ikBlendDelta = 0.0f;

		// Special ik cases
		public float torsoIKWeight;
		public float ikBlendInSpeedNaughty = 0.0f;
		public float ikBlendOutSpeedNaughty = 0.0f;
		public bool quickBlendRequiredLast = false;

		public float chestYRotationLocalTarget = 0.0f;
		public bool torsoTwistInitiated = false;
		public float twistDuration = 0.0f;
		public float torsoTwistInfluence = 0.0f;
		public float firstRoundFiredTime = 0.0f;
		public float actionCountDown = 0.0f;

		public bool ikTorsoInitiated = false;
		public float ikTorsoDuration = 0.0f;
		/// <summary>
		/// timeDurationRatioTorso, weightMag and progTor receive the intermediate values of the
		/// most recent ReturnDynamicTimeDrivenCurveBasedWeight call that produced a weight, so they
		/// can be inspected.
		/// </summary>
		public float timeDurationRatioTorso;
		public float weightMag;
		public float progTor;

		/// <summary>
		/// This is the cache the foot event handlers and Start pass to SetBool. It therefore
		/// mirrors the animator's rightFootPlanted parameter.
		/// </summary>
		public bool rightFootPlantedLast;
		/// <summary>
		/// rightFootGrounded and leftFootGrounded decide whether the first two
		/// debugVisualsIKFeetAdvanced entries are shown while debugIKFeetAdvanced is on.
		/// </summary>
		public bool rightFootGrounded;
		public bool leftFootGrounded;
		public bool rightLegHyperExtended;
		public bool leftLegHyperExtended;
		public float leftFootGroundYDistanceLast;
		public float rightFootGroundYDistanceLast;
		public float legHyperExtensionLimit;

		// Equipment actions

		[Space(8f)]

		[Header("Equipment Action Anim Data")]
		public float equipmentActionEndTimer = 0.0f;
		public float equipmentActionDuration = 0.0f;
		public float equipmentActionStart = 0.0f;
		public EquipmentActionStage equipmentActionStage = EquipmentActionStage.Inactive;
		public EquipmentActionSide equipmentActionSide = EquipmentActionSide.Inactive;

		public bool isAimingLast = false;
		public bool isAimingLLast = false;
		public bool isAimingRLast = false;
		public bool isAimingHeavyLast = false;
		public bool isAimingExcessiveLast = false;
		public bool isBracingLast = false;

		public bool isRightEquipmentHeavyLast = false;
		public bool rightEquipmentIsMeleeLast = false;
		public bool leftEquipmentIsMeleeLast = false;

		public bool isStrikingMeleeSecondaryLast = false;

		[Header("Dashing")]
		[Space(8f)]
		public bool isDashUpcomingLast = false;
		public bool isDashingInLast = false;
		public bool transitionOutOfDashLast = false;


		public bool backHolsteringHolsteredLast = false;

        // New action stuff

        public EquipmentIndex currentEquipmentActionIndex;
		public EquipmentIndex nextEquipmentActionIndex;
		public EquipmentIndex futureEquipmentActionIndex;

		public bool isSameActionChained = false;
		public bool isSameActionChainedLast = false;
		public bool isChainedActionSameTarget = false;

		public int targetCurrentCombatIDLast = 0;
		public int targetUpcomingCombatIDLast = 0;
		public int targetPreviousCombatIDLast = 0;
		public Vector3 targetCurrentCombatLocation = Vector3.zero;
		public Vector3 targetUpcomingCombatLocation = Vector3.zero;

		public int wasPreviousActionTargetCached = 0;
		public bool wasPreviousActionRight = false;
		public bool wasPreviousActionLeft = false;
		public bool wasPreviousActionRightCached = false;
		public bool wasPreviousActionLeftCached = false;
		public bool isCurrentActionRight = false;
		public bool isCurrentActionLeft = false;
		public bool isUpcomingActionRight = false;
		public bool isUpcomingActionLeft = false;

		// Melee

		[Space(8f)]

		[Header("Melee")]

		public float meleeAnimationVariantLast = 0.0f;
		public float meleeRightSideValueLast = 0.0f;
		public bool isMeleeAttackerLast = false;
		public bool isMeleeVictimLast = false;
		public bool isMeleeCurrentlyStriking = false;
		public bool meleePossibleLast = true;
		public bool flipMeleeSide = true;

		public bool dashAnyStatePossibleLast = true;

		// Define recoil translation progress:

		public bool newEquipmentAction = false;

		[Space(8f)]

		[Header("Recoil Timing And Action Data")]
		public float lastShotStartTime = 0.0f;
		public float lastShotCountdown = 0.0f;
		public float timeFirstShotCountdown = 0.0f;
		public float timeLastShotCountdown = 0.0f;

		/// <summary>
		/// ApplyRecoil copies this value into currentShotTimeLast before firing, so the two fields
		/// hold the current and previous shot times.
		/// </summary>
		public float currentShotTime = -1.0f;
		public float currentShotTimeLast = -1.0f;

		public bool shotFired = false;
		public float simulationTime = 0.0f;
		/// <summary>
		/// Chooses the branch in UpdateRecoilTranslation. True ramps the offset up during firing,
		/// and false lets the stored decay run.
		/// </summary>
		public bool currentActionActive = false;
		public float timeFirstShot = 0;

		// Recoil Offset Data

		[Space(8f)]

		[Header("Recoil")]

		public RecoilOffsetDataBlock perShotRecoilOffset;
		public RecoilOffsetDataBlock perActionRecoilOffset;

		[Space(8f)]

		[Header("Recoil Translation Anim Data")]
		public float recoilDecayDuration = 0.0f;
		/// <summary>
		/// The simulation time at which the linear decay starts. It is set to the action's end
		/// minus the targeted action buffer.
		/// </summary>
		public float recoilDecayStartTime = 0.0f;
		public float recoilDecayStartPeak = 0.0f;

		/// <summary>
		/// The result of UpdateRecoilTranslation, overwritten on every call. It is 0 when neither
		/// the ramp branch nor the decay branch applies.
		/// </summary>
		public float recoilAdditiveOffset = 0.0f;
		public float recoilAdditiveOffsetLast = 0.0f;
		/// <summary>
		/// The value the firing ramp reaches when a full lastActionFiringDuration has passed since
		/// the first round. Past that point it keeps growing until it reaches the
		/// maxAdditiveOffsetMag cap.
		/// </summary>
		public float recoilAdditiveOffsetGoal = 0.0f;

		public float recoilPeakValue = 0.0f;

		/// <summary>
		/// OnEquipmentActionEnded copies this into recoilPeakValue and recoilDecayStartPeak, so it
		/// sets where the decay begins.
		/// </summary>
		public float recoilCurrentOffset = 0.0f;

		public Vector3 recoilOffset = new Vector3(0.0f, 0.02f, -0.1f);
		public Vector3 recoilPerRoundOffset = Vector3.zero;

		[Space(8f)]

		[Header("Recoil Data")]
		public float perRoundRecoilInfluence = 0.0f;
		public float additivity = 1.0f;
		public float recoilMag = 1.0f;

		public Vector3 torsoRotationRecoilOffset = Vector3.zero;

		public Quaternion recoilOrientation = Quaternion.identity;
		public float shieldDamageDecaySpeed = 4.0f;

		public float braceRecoilShieldMaxSize = 3.0f;

		// Sliding stuff

		[Space(8f)]

		[Header("Sliding")]

		public bool slidingInProgressLast = false;

		/// <summary>
		/// Updated by UpdateSlidingEffects on every call that is not paused. It scales the sliding
		/// vector in snapshots, and the sliding debug visuals are shown only while it is above
		/// zero.
		/// </summary>
		public float slidingIntensityLast = -1.0f;

		public float slidingParallelLast = -1.0f;
		public float slidingLateralLast = -1.0f;

		public float slidingParallelCached = -1.0f;
		public float slidingLateralCached = -1.0f;

		// Stopping stuff

		[Space(8f)]

		[Header("Stopping")]

		public float stopIntensityLast = 0.0f;
		public int stoppingRecoveryIndexLast = 0;

		public float stoppingPoseBlendLast = 0.0f;

		public float stoppingParallelLast = -1.0f;
		public float stoppingLateralLast = -1.0f;

		public float stoppingParallelCached = 0.0f;
		public float stoppingLateralCached = 0.0f;
		public float stopCountdownTimerCached = 0f;

		// Partial progress tracking

		/// <summary>
		/// current action progress that checks if action has ended
		/// </summary>
		public float actionStageProgress = 0.0f;

		// Definitive intervals for current action progress

		// current
		public float currentEquipmentEndTimeCached;
		public float currentEquipmentStartTimeCached;

		[Space(8f)]

		[Header("Action timing Data")]
		public float currentEquipmentStartTime;
		public float currentEquipmentFirstShotTime;
		public float currentEquipmentLastShotTime;
		public float currentEquipmentFiringDurationTime;
		public float currentEquipmentEndTime;

		// upcoming

		public float upcomingEquipmentStartTime;
		public float upcomingEquipmentFirstShotTime;
		public float upcomingEquipmentLastShotTime;
		public float upcomingEquipmentFiringDurationTime;
		public float upcomingEquipmentEndTime;

		public float previousEquipmentActionEndTime;

		// last

		public float lastEquipmentStartTime;
		public float lastEquipmentFirstShotTime;
		public float lastEquipmentLastShotTime;
		public float lastEquipmentFiringDurationTime;
		public float lastEquipmentEndTime;

		[Space(8f)]

		[Header("Animation Layer Weights")]

		public float leftFireArmWeightLast = 0;
		public float leftMeleeArmWeightLast = 0;
		public float rightFireArmWeightLast = 0;
		public float rightMeleeArmWeightLast = 0;
		public float heavyWeightWeightLast = 0;
		public float excessiveWeightLast = 0;
		public float shieldWeightWeightLast = 0;
		public float braceWeightWeightLast = 0;
		public int framesWithoutBlend;
		/// <summary>
		/// Sent to the animator as a float by UpdatePersonalityIndex, so the animator's
		/// idlePersonalityIndex parameter only changes when that method is called.
		/// </summary>
		public int personalityIndex;
		public float braceIntensityLast = 0;

		// IK

		public Quaternion ikRotationCurrentCenter = Quaternion.LookRotation(Vector3.forward, Vector3.up);
		public Quaternion ikRotationCurrentLeft = Quaternion.LookRotation(Vector3.forward, Vector3.up);
		public Quaternion ikRotationCurrentRight = Quaternion.LookRotation(Vector3.forward, Vector3.up);
		public Quaternion ikRotationCurrentHead = Quaternion.LookRotation(Vector3.forward, Vector3.up);

		// Banking and turning stuff

		[Space(8f)]

		[Header("Banking and Turning")]
		public float deltaRotationLast = 0.0f;
		public float deltaRotationDampVelocity = 0.0f;
		public float bankingIntensityCurrent = 0.0f;
		public float bankingIntensityTargetCached = 0f;
		public float bankingVectorXCurrent = 0.0f;
		public float headTurnCurrent = 0.0f;

		[Space(8f)]

		[Header("IK Legs And Footplants")]
		public float deltaIKRFootDistanceMultiplier = 1.0f;
		public float deltaIKLFootDistanceMultiplier = 1.0f;

		public float ikRFootDelta = 1.0f;
		public float ikLFootDelta = 1.0f;

		public float rightFootHeightAnimated = 1.0f;
		public float leftFootHeightAnimated = 1.0f;

		public Vector3 leftFootGroundNormalLast = Vector3.up;
		public Vector3 rightFootGroundNormalLast = Vector3.up;

		public float groundYOffset = 0.1f;

		public Vector3 ikRBallFootGoalCurrent = new Vector3(0.0f, 0.0f, 0.0f);
		public Vector3 ikLBallFootGoalCurrent = new Vector3(0.0f, 0.0f, 0.0f);
		public Vector3 ikRBallFootGoalCached = new Vector3(0.0f, 0.0f, 0.0f);
		public Vector3 ikLBallFootGoalCached = new Vector3(0.0f, 0.0f, 0.0f);
		public Vector3 ikRBallFootGoalLast = new Vector3(0.0f, 0.0f, 0.0f);
		public Vector3 ikLBallFootGoalLast = new Vector3(0.0f, 0.0f, 0.0f);
		public Vector3 ikRBallFootExportedAnimationLast = new Vector3(0.0f, 0.0f, 0.0f);
		public Vector3 ikLBallFootExportedAnimationLast = new Vector3(0.0f, 0.0f, 0.0f);
		public Vector3 ikRBallFootGoalJointOffset = new Vector3(0.0f, 0.0f, 0.0f);
		public Vector3 ikLBallFootGoalJointOffset = new Vector3(0.0f, 0.0f, 0.0f);
		public Vector3 rFootIdlePos = Vector3.zero;
		public Vector3 lFootIdlePos = Vector3.zero;

		public Vector3 ikRFootCachedPosition = Vector3.zero;
		public Vector3 ikLFootCachedPosition = Vector3.zero;

		// Action and aiming logic related animation timing stuff

		public float turnParallelLast = -1.0f;
		public float turnLateralLast = -1.0f;
		public float startParallelLast = -1.0f;
		public float startLateralLast = -1.0f;

		/// <summary>
		/// Besides holding the last jump type, this value chooses which debugVisualsJumping entry
		/// is shown: entry i is active only when jumpTypeLast equals i. The starting value of -1
		/// hides all of them.
		/// </summary>
		public int jumpTypeLast = -1;

		// IK Aiming properties

		public Vector3 rWeaponTransformGoalPos = Vector3.zero;
		public Vector3 lWeaponTransformGoalPos = Vector3.zero;
		public Quaternion rWeaponTransformGoalRot = Quaternion.identity;
		public Quaternion lWeaponTransformGoalRot = Quaternion.identity;

		public Vector3 rPalmWeaponJointLocalPositionLast = Vector3.zero;
		public Vector3 lPalmWeaponJointLocalPositionLast = Vector3.zero;

		public Quaternion rPalmWeaponJointLocalRotationLast = Quaternion.identity;
		public Quaternion lPalmWeaponJointLocalRotationLast = Quaternion.identity;

		public Vector3 perpendicularToTargetLast = Vector3.zero;

		public float ikAimConstraintIntroDelay = 0.9f;

		public float ikAimConstraintOutroDelay = 0.1f;

		public Vector3 targetPositionLast = Vector3.zero;


		// Ik rot and pivot stuff

		public Vector3 aimTargetDirectionLast = Vector3.zero;


		[Space(8f)]

		[Header("Aiming R Arm Data")]
		public Vector3 directionToTargetRightLast = Vector3.zero;

		// Additive rotations for aim offsets
		public Quaternion rArmPivotRotCache = Quaternion.LookRotation(Vector3.forward, Vector3.up);

		// IK

		public Quaternion rightArmIKPivotRotation = Quaternion.LookRotation(Vector3.forward, Vector3.up);
		public Quaternion rightArmIKPivotPreSmoothedRotation = Quaternion.LookRotation(Vector3.forward, Vector3.up);

		public Vector3 rightArmIKPivotDirection = Vector3.forward;

		public Vector3 directionTargetRightArm = Vector3.forward;

		[Space(8f)]

		[Header("Aiming L Arm Data")]
		public Vector3 directionToTargetLeftLast = Vector3.zero;

		// Additive rotations for aim offsets
		public Quaternion lArmPivotRotCache = Quaternion.LookRotation(Vector3.forward, Vector3.up);

		public Quaternion leftArmIKPivotRotation = Quaternion.LookRotation(Vector3.forward, Vector3.up);
		public Quaternion leftArmIKPivotPreSmoothedRotation = Quaternion.LookRotation(Vector3.forward, Vector3.up);

		public Vector3 leftArmIKPivotDirection = Vector3.forward;

		public Vector3 directionTargetLeftArm = Vector3.forward;

		[Space(8f)]

		[Header("Aiming Torso Data")]

		public Vector3 directionToTargetTorsoLast = Vector3.zero;

		// Additive rotations for aim offsets
		public Quaternion torsoPivotRotCache = Quaternion.LookRotation(Vector3.forward, Vector3.up);

		public Quaternion torsoIKPivotRotation = Quaternion.LookRotation(Vector3.forward, Vector3.up);
		public Quaternion torsoIKPivotPreSmoothedRotation = Quaternion.LookRotation(Vector3.forward, Vector3.up);

		public Vector3 torsoIKPivotDirection = Vector3.forward;

		public Vector3 directionTargetTorso = Vector3.forward;

		[Space(8f)]

		[Header("Aiming Head Data")]

		public Vector3 directionToTargetHeadLast = Vector3.zero;

		[Header("Aiming Data")]
		[Space(8f)]
		public float dotTorsoToTargetLast = 0;

		public float aimVerticalAngleLast = 0;

		[FormerlySerializedAs("aimVertAngleLerped")]
		public float aimVertAngleNormalized = 0f;

		public float divergenceAmountLast = 0;

		public float aimVerticalAngle = 0f;
		public float constraintChangeTargetTime = 0f;
		public float upperBodyOverrideLastWeightLast = -1;
		public float lArmActionOverrideWeightLast = -1;
		public float rArmActionOverrideWeightLast = -1;
		public float ultraHeavyAndShieldOverrideWeightLast = -1;

		// Pilot feed

		[Space(8f)]

		[Header("Pilot Feed")]

		public float pilotFeedWeight = 0f;

		Vector3 positionFrom;
		Vector3 positionTo;
		Quaternion rotationFrom;
		Quaternion rotationTo;

		/// <summary>
		/// Caches whether a torso joint exists, pushes the initial foot-plant state, and then hides
		/// the debug objects. UpdateDebugVisuals runs before the loops below, so those lists always
		/// end up inactive after Start, whatever the debug flags say. They can only reappear once
		/// Update calls UpdateDebugVisuals, which requires debugVisualUpdates.
		/// </summary>
		public void Start()
		{
			torsoJointAvailable = torsoJoint != null;

			// The component is not initialized yet at this point, so SetBool always writes false
			// to the animator, even though the cache already holds false.
			SetBool(AnimParamsHashed.rightFootPlanted, false, ref rightFootPlantedLast);
			UpdateDebugVisuals();

			// to make sure garbage debug visuals disable anyway

			for (int i = 0; i < debugVisualsCore.Count; i++)
			{
				debugVisualsCore[i].SetActive(false);
			}
			for (int i = 0; i < debugVisualsFootPlacement.Count; i++)
			{
				debugVisualsFootPlacement[i].SetActive(false);
			}
			for (int i = 0; i < debugVisualsSliding.Count; i++)
			{
				debugVisualsSliding[i].SetActive(false);
			}
			for (int i = 0; i < debugVisualsJumping.Count; i++)
			{
				debugVisualsJumping[i].SetActive(false);
			}

			for (int i = 0; i < debugVisualsRArmIKPivot.Count; i++)
			{
				debugVisualsRArmIKPivot[i].SetActive(false);
			}

			for (int i = 0; i < debugVisualsLArmIKPivot.Count; i++)
			{
				debugVisualsLArmIKPivot[i].SetActive(false);
			}
			for (int i = 0; i < debugVisualsIKFeetAdvanced.Count; i++)
			{
				debugVisualsIKFeetAdvanced[i].SetActive(false);
			}
			for (int i = 0; i < debugVisualsAiming.Count; i++)
			{
				debugVisualsAiming[i].SetActive(false);
			}

			// Hidden unconditionally. UpdateDebugVisuals turns it back on only while debugSpeed is
			// set.
			debugTransformVelocity.gameObject.SetActive(false);
		}

		/// <summary>
		/// Uses the string overload of Animator.SetFloat, which bypasses the cached wrappers and
		/// writes every time it is called.
		/// </summary>
		public void UpdatePersonalityIndex()
		{
			animator.SetFloat("idlePersonalityIndex", (float) personalityIndex);
		}

		/// <summary>
		/// Moves the foot-plant parameter to true. A repeat call while it is already true only
		/// logs, so a repeated event does not cause a second animator write. With
		/// debugFootPlacement on, the left planting marker is shown and the right one is hidden.
		/// </summary>
		public void RightFootUp()
		{
			if (!rightFootPlantedLast)
			{
				SetBool(AnimParamsHashed.rightFootPlanted, true, ref rightFootPlantedLast);

				if (debugFootPlacement)
				{
					if (debugLog)
					{
						Debug.Log("Right foot up, setting rightFootPlanted property to true");
					}
					debugTransformForFootPlantingLeft.gameObject.SetActive(true);
					debugTransformForFootPlantingRight.gameObject.SetActive(false);
				}
			}
			else
			{
				if (debugLog && debugFootPlacement)
				{
					Debug.Log("Right foot up but ignored since rightFootPlanted property is already true");
				}
			}
		}

		/// <summary>
		/// The counterpart of RightFootUp. It moves the same rightFootPlanted parameter back to
		/// false and ignores repeats. The two methods together keep one boolean alternating between
		/// steps instead of tracking each foot separately.
		/// </summary>
		public void LeftFootUp()
		{
			if (rightFootPlantedLast)
			{
				SetBool(AnimParamsHashed.rightFootPlanted, false, ref rightFootPlantedLast);

				if (debugFootPlacement)
				{
					if (debugLog)
					{
						Debug.Log("Left foot up, setting rightFootPlanted property to false");
					}
					debugTransformForFootPlantingLeft.gameObject.SetActive(false);
					debugTransformForFootPlantingRight.gameObject.SetActive(true);
				}
			}
			else
			{
				if (debugLog && debugFootPlacement)
				{
					Debug.Log("Left foot up but ignored since rightFootPlanted property is already false");
				}
			}
		}

		/// <summary>
		/// Writes through to the animator when the value differs from the cache, and on every call
		/// until initialized becomes true, so the first pass always syncs the animator. The cache
		/// is updated before the write, so the caller's field shows the new value afterwards.
		/// </summary>
		public void SetBool(string key, bool value, ref bool cachedValue)
		{
			if (!initialized || value != cachedValue)
			{
				cachedValue = value;
				animator.SetBool(key, value);
			}
		}

		/// <summary>
		/// Uses exact float comparison, so 0.5 followed by 0.5000001 still writes. A NaN value
		/// never equals the cache, so it is written on every call.
		/// </summary>
		public void SetFloat(string key, float value, ref float cachedValue)
		{
			if (!initialized || value != cachedValue)
			{
				cachedValue = value;
				animator.SetFloat(key, value);
			}
		}

		/// <summary>
		/// Has the same write rule as SetBool, plus jump debug timing. When debugJumping is on and
		/// the old cached value matches jumpTypeLast, for example when jumpTypeLast itself is
		/// passed as the cache, the time spent in the old state is logged and reset. The check runs
		/// before the cache is overwritten, so it compares against the previous value.
		/// </summary>
		public void SetInteger(string key, int value, ref int cachedValue)
		{
			if (!initialized || value != cachedValue)
			{
				if (debugJumping && cachedValue == jumpTypeLast)
				{
					if (debugLog)
					{
						Debug.Log(string.Format("Jump state changed from {0} to {1} | Time spent in last state: {2}", jumpTypeLast, value, jumpTypeLastTime));
					}
					jumpTypeLastTime = 0.0f;
				}

				cachedValue = value;
				animator.SetInteger(key, value);
			}
		}

		/// <summary>
		/// The hashed-key overload of SetBool. It has the same change-or-uninitialized rule, but
		/// takes a precomputed parameter ID instead of a string name.
		/// </summary>
		public void SetBool(int keyHashed, bool value, ref bool cachedValue)
		{
			if (!initialized || value != cachedValue)
			{
				cachedValue = value;
				animator.SetBool(keyHashed, value);
			}
		}

		/// <summary>
		/// The hashed-key overload of SetFloat, with the same exact-equality and NaN behaviour as
		/// the string version.
		/// </summary>
		public void SetFloat(int keyHashed, float value, ref float cachedValue)
		{
			if (!initialized || value != cachedValue)
			{
				cachedValue = value;
				animator.SetFloat(keyHashed, value);
			}
		}

		/// <summary>
		/// The hashed-key overload of SetInteger, including the same jump-time logging and reset,
		/// which run before the cache is overwritten.
		/// </summary>
		public void SetInteger(int keyHashed, int value, ref int cachedValue)
		{
			if (!initialized || value != cachedValue)
			{
				if (debugJumping && cachedValue == jumpTypeLast)
				{
					if (debugLog)
					{
						Debug.Log(string.Format("Jump state changed from {0} to {1} | Time spent in last state: {2}", jumpTypeLast, value, jumpTypeLastTime));
					}
					jumpTypeLastTime = 0.0f;
				}

				cachedValue = value;
				animator.SetInteger(keyHashed, value);
			}
		}


		public void OnSnapshotClear()
        {
			debugSnapshots.Clear();
		}

		/// <summary>
		/// Records the latest animation inputs as flat vectors so they can be drawn later. Each
		/// vector puts its lateral or Z-style value on x and its parallel or X-style value on z,
		/// with y left at zero.
		/// </summary>
		public void OnParameterUpdate()
		{
			if (debugSnapshotsUsed)
			{
				// velocityZLast goes on x and velocityXLast goes on z. Both start at -1 until
				// something sets them.
				Vector3 posStart = new Vector3(velocityZLast, 0.0f, velocityXLast);
				// The sliding direction is scaled by intensity. For example, lateral 0.6, parallel
				// 0.8 and intensity 0.5 give (0.3, 0, 0.4).
				Vector3 posSlidingTarget = new Vector3(slidingLateralLast, 0.0f, slidingParallelLast) * slidingIntensityLast;
				Vector3 posStop = new Vector3(stoppingLateralLast, 0.0f, stoppingParallelLast);
				// The impact direction is recorded only while isTakingDamageLast is set. Otherwise
				// it is stored as zero, so old impact values do not show up in later snapshots.
				Vector3 posImpact = isTakingDamageLast ? new Vector3(impactLateralLast, 0.0f, impactParallelLast) : Vector3.zero;

				// The index is the list count before the add, so it equals the snapshot's position
				// in the list.
				var snapshot = new CombatMechAnimationSnapshot(
					debugSnapshots.Count, Time.frameCount, TimeCustom.unscaledTime, transform.position, transform.rotation, transform.forward,
					posStart, posSlidingTarget, slidingIntensityLast,
					posStop, stopIntensityLast,
					posImpact);

				debugSnapshots.Add(snapshot);
			}
		}

		/// <summary>
		/// Turns a sliding intensity into audio, replay and VFX updates. Audio and replay events
		/// fire only when the sliding state flips. The movement VFX is refreshed on every call that
		/// is not paused.
		/// </summary>
		public void UpdateSlidingEffects(Vector3 movementDirection, float slidingIntensity, CombatEntity unitCombat)
		{
			if (pauseUpdates)
				return;

			// A zero direction is replaced by the unit's forward vector, so the VFX always
			// receives a direction.
			if (movementDirection == Vector3.zero)
				movementDirection = transform.forward;

			// Stored before the threshold test, so debug visuals and snapshots see the raw
			// intensity even when it is too low to count as sliding.
			slidingIntensityLast = slidingIntensity;

			// For example, an intensity of 0.05 counts as not sliding, while 0.3 counts as
			// sliding. Exactly 0.1 does not count.
			bool newSlidingStatus = slidingIntensity > 0.1f;

			// Only a change of state reaches this block. Going from 0.3 to 0.5 plays nothing new,
			// while going from 0.3 to 0.05 plays the stop event once.
			if (slidingInProgressLast != newSlidingStatus)
            {
				slidingInProgressLast = newSlidingStatus;

				if (newSlidingStatus)
                {
					AudioUtility.CreateLinkedAudioEvent("mech_slide", visual.vfx.m_GroundVFXTransform);
				}
				else
                {
					AudioUtility.CreateLinkedAudioEvent("mech_slide_stop", visual.vfx.m_GroundVFXTransform);
				}

				// The replay helper receives the same start and stop transitions as the audio.
				CombatReplayHelper.OnUnitSliding(unitCombat, newSlidingStatus);
            }

			// Runs on every call, sliding or not, and receives the new sliding flag.
			visual.vfx.UpdateMovementVFX(movementDirection, newSlidingStatus, unitCombat);
        }

		/// <summary>
		/// Brings each debug object's active state in line with its flag, and only toggles an
		/// object when its state differs. The gizmo transforms are aimed from the cached rotations.
		/// Called from Start and, while debugVisualUpdates is on, from every Update.
		/// </summary>
		void UpdateDebugVisuals()
		{
			for (int i = 0; i < debugVisualsCore.Count; i++)
			{
				// The comparison uses debugCore alone, but the value assigned is debugCore or
				// debugSliding.
				if (debugCore != debugVisualsCore[i].activeSelf)
				{
					debugVisualsCore[i].SetActive(debugCore || debugSliding);
				}
			}
			for (int i = 0; i < debugVisualsFootPlacement.Count; i++)
			{
				if (debugFootPlacement != debugVisualsFootPlacement[i].activeSelf)
				{
					debugVisualsFootPlacement[i].SetActive(debugFootPlacement);
				}
			}

			// Sliding visuals need both the flag and a positive last intensity, so they hide on
			// their own when the mech stops sliding.
			bool debugSlidingVisible = debugSliding && slidingIntensityLast > 0f;
			for (int i = 0; i < debugVisualsSliding.Count; i++)
			{
				if (debugSlidingVisible != debugVisualsSliding[i].activeSelf)
				{
					debugVisualsSliding[i].SetActive(debugSlidingVisible);
				}
			}
			for (int i = 0; i < debugVisualsJumping.Count; i++)
			{
				if (!debugJumping)
				{
					if (debugVisualsJumping[i].activeSelf)
					{
						debugVisualsJumping[i].SetActive(false);
					}
				}
				else
				{
					// Exactly one jumping visual can be active, the one whose index equals
					// jumpTypeLast. If jumpTypeLast is outside the list, every jumping visual is
					// hidden.
					bool activeConditions = jumpTypeLast == i;
					if (debugVisualsJumping[i].activeSelf != activeConditions)
					{
						debugVisualsJumping[i].SetActive(activeConditions);
					}
				}
			}

			for (int i = 0; i < debugVisualsRArmIKPivot.Count; i++)
			{
				if (debugRArmIKPivot != debugVisualsRArmIKPivot[i].activeSelf)
				{
					debugVisualsRArmIKPivot[i].SetActive(debugRArmIKPivot);
				}
			}
			for (int i = 0; i < debugVisualsLArmIKPivot.Count; i++)
			{
				if (debugLArmIKPivot != debugVisualsLArmIKPivot[i].activeSelf)
				{
					debugVisualsLArmIKPivot[i].SetActive(debugLArmIKPivot);
				}
			}
			for (int i = 0; i < debugVisualsTorsoIKPivot.Count; i++)
			{
				if (debugTorsoIKPivot != debugVisualsTorsoIKPivot[i].activeSelf)
				{
					debugVisualsTorsoIKPivot[i].SetActive(debugTorsoIKPivot);
				}
			}

			// Indices 0 and 1 follow the right and left grounded flags, so the list needs at least
			// two entries when this flag is on. The feet loop below starts at index 2 so that it
			// leaves these two entries alone.
			if (debugIKFeetAdvanced)
			{
				if (rightFootGrounded != debugVisualsIKFeetAdvanced[0].gameObject.activeSelf)
					debugVisualsIKFeetAdvanced[0].gameObject.SetActive(rightFootGrounded);

				if (leftFootGrounded != debugVisualsIKFeetAdvanced[1].gameObject.activeSelf)
					debugVisualsIKFeetAdvanced[1].gameObject.SetActive(leftFootGrounded);
			}

			for (int i = 0; i < debugVisualsAiming.Count; i++)
			{
				if (debugAiming != debugVisualsAiming[i].activeSelf)
				{
					debugVisualsAiming[i].SetActive(debugAiming);
				}
			}
			// Renderers are enabled rather than activated, so their GameObjects stay active and
			// any constraint on them keeps running.
			for (int i = 0; i < ikAimConstraintTarget.Count; i++)
			{
				if (debugAiming != ikAimConstraintTarget[i].enabled)
				{
					ikAimConstraintTarget[i].enabled = debugAiming;
				}
			}

			//For feet
			for (int i = 2; i < debugVisualsIKFeetAdvanced.Count; i++)
			{
				// Entries from index 2 onwards follow the flag directly. Entries 0 and 1 are left
				// to the grounded logic above.
				if (debugIKFeetAdvanced != debugVisualsIKFeetAdvanced[i].gameObject.activeSelf)
				{
					debugVisualsIKFeetAdvanced[i].gameObject.SetActive(debugIKFeetAdvanced);
				}
			}

			// The velocity gizmo points along velocityNormalized. Unity's LookRotation gives
			// identity, with a console warning, when that vector is zero.
			if (debugSpeed)
			{
				if (!debugTransformVelocity.gameObject.activeSelf)
					debugTransformVelocity.gameObject.SetActive(true);

				if (debugTransformVelocity != null && debugTransformVelocityCube != null && debugTransformVelocity.gameObject.activeSelf)
				{
					debugTransformVelocity.transform.rotation = Quaternion.LookRotation(velocityNormalized);
					// The cube is stretched to the speed and shifted by half of it, so it grows
					// from the origin. For example, a speed of 10 gives a scale z of 10 and a
					// local z of 5.
					debugTransformVelocityCube.localScale = new Vector3(debugTransformVelocityCube.localScale.x, debugTransformVelocityCube.localScale.y, currentMovementSpeedFlattened);
					debugTransformVelocityCube.localPosition = new Vector3(debugTransformVelocityCube.localPosition.x, debugTransformVelocityCube.localPosition.y, currentMovementSpeedFlattened / 2.0f);
				}
			}
			else
			{
				debugTransformVelocity.gameObject.SetActive(false);
			}

			// GIZMOS!

			if (debugCore)
			{
				// The direction gizmos are updated only while their objects are active. The action
				// gizmos are shown or hidden to match the useActionPrimary and useActionSecondary
				// flags.
				if (debugTransformDirSecondary != null && debugTransformDirSecondary.gameObject.activeSelf)
				{
					debugTransformDirSecondary.rotation = rotSecondary;
				}
				if (debugTransformDirVelocity != null && debugTransformDirVelocity.gameObject.activeSelf)
				{
					debugTransformDirVelocity.rotation = rotVelocity;
				}

				if (debugTransformDirActionPrimary.gameObject.activeSelf != useActionPrimary)
					debugTransformDirActionPrimary.gameObject.SetActive(useActionPrimary);
				if (debugTransformDirActionSecondary.gameObject.activeSelf != useActionSecondary)
					debugTransformDirActionSecondary.gameObject.SetActive(useActionSecondary);

				if (useActionPrimary)
				{
					debugTransformDirActionPrimary.rotation = rotActionPrimary;
				}
				if (useActionSecondary)
				{
					debugTransformDirActionSecondary.rotation = rotActionSecondary;
				}
			}
			else
			{
				if (debugTransformDirActionPrimary.gameObject.activeSelf)
				{
					debugTransformDirActionPrimary.gameObject.SetActive(false);
				}
				if (debugTransformDirActionSecondary.gameObject.activeSelf)
				{
					debugTransformDirActionSecondary.gameObject.SetActive(false);
				}
			}
		}

		/// <summary>
		/// Does nothing while pauseUpdates is set, which also stops debug refreshes, jump timing
		/// and the pilot feed.
		/// </summary>
		void Update()
		{
			if (pauseUpdates)
				return;

			if (debugVisualUpdates)
				UpdateDebugVisuals();

			// The time accumulated here is what the SetInteger wrappers log and reset when the
			// jump value changes.
			if (debugJumping)
			{
				jumpTypeLastTime += Time.deltaTime;
			}

			// Passes pilotFeedWeight by reference every frame with a value of 1, so the weight is
			// kept in this component between calls.
			CombatUIUtility.UpdatePilotFeed(ref pilotFeedWeight, 1.0f);
		}

		/// <summary>
		/// Partly takes a limb out of the ragdoll. The collider is looked up on the same object as
		/// the rigidbody. Muscles are disabled recursively only when the caller marks the object as
		/// a body part root and it has a ConfigurableJoint, while the collider is disabled whenever
		/// one exists.
		/// </summary>
		public void DisableRagdollOnJoint(GameObject limbPartGameObject, bool bodyPartRootGameObject)
		{
			//Get rigidbody of the current limb
			var rb = limbPartGameObject.GetComponent<Rigidbody>();

			//Get the configurable joint of the limb
			var joint = limbPartGameObject.GetComponent<ConfigurableJoint>();
			var collider = rb.GetComponent<Collider>();

			//Disable the muscles of the whole limb recursively
			if (bodyPartRootGameObject && joint != null)
			{
				// PuppetMaster's recursive call also disables the muscles below this joint, which
				// is why it is limited to root objects.
				puppet.DisableMuscleRecursive(joint);
			}

			// Disable the collider of the limb
			if (collider != null)
			{
				collider.enabled = false;
			}
		}

		/// <summary>
		/// Writes the animator directly instead of going through the cached SetBool, so
		/// isOverheatedLast is not changed here.
		/// </summary>
		public void StartOverheat()
		{
			animator.SetBool(AnimParamsHashed.isOverheated, true);
		}

		/// <summary>
		/// Forces the animator into the stored state at the stored normalized time.
		/// </summary>
		private void ApplyState()
		{
			animator.Play(stateName, stateLayer, stateTime);
			// A zero-length Update applies the new state's pose immediately, instead of waiting
			// for the animator's next regular tick.
			animator.Update(0.0f);
		}

		/// <summary>
		/// Sets up the first recoil offset slot and fires the recoil component. When recoil is
		/// null, only the shot-time bookkeeping takes effect.
		/// </summary>
		public void ApplyRecoil(bool fire, bool brace, Vector3 offsetRecoil, float additivityRecoil, float recoilMagRecoil)
		{
			currentShotTimeLast = currentShotTime;

			if (recoil != null)
			{
				// Only slot 0 is written, so the recoil component needs at least one offset entry
				// for this to work.
				recoil.offsets[0].offset = offsetRecoil;
				recoil.offsets[0].additivity = additivityRecoil;
				recoil.Fire(recoilMagRecoil, fire, brace);
			}
		}


		/// <summary>
		/// Sets up the linear recoil decay that UpdateRecoilTranslation uses once the action is no
		/// longer active. It returns early, leaving the previous decay untouched, if the action
		/// lacks equipment, timing, a resolvable equipment entity or recoil data.
		/// </summary>
		public void OnEquipmentActionEnded(ActionEntity action)
		{
			if (action == null || !action.hasActiveEquipmentPart || !action.hasStartTime || !action.hasDuration)
				return;

			EquipmentEntity equipmentEntity = IDUtility.GetEquipmentEntity(action.activeEquipmentPart.equipmentID);

			if (equipmentEntity == null)
				return;

			// Only the presence of recoil data is checked here. None of its values are used below.
			if ((equipmentEntity.hasDataLinkEquipmentRecoil ? equipmentEntity.dataLinkEquipmentRecoil.data : null) == null)
				return;

			float timeStartActual = action.startTime.f;
			float durationActual = action.duration.f;

			// Takes whatever offset was current at the end as the starting point of the decay.
			recoilPeakValue = recoilCurrentOffset;

			var animationSettings = DataShortcuts.anim;
			// The decay begins a buffer's length before the action's nominal end. For example, a
			// start of 4, a duration of 3 and a buffer of 0.5 give 6.5.
			recoilDecayStartTime = timeStartActual + durationActual - animationSettings.targetedActionBuffer;
			recoilDecayStartPeak = recoilPeakValue;
			// The decay time grows with the peak. For example, a rate of 5 and a peak of 0.2 give
			// 1 second, and a peak of zero gives zero, which disables the decay branch.
			recoilDecayDuration = animationSettings.recoilTranslationDecayRate * recoilPeakValue;
		}

		/// <summary>
		/// Produces the current additive recoil offset for the given time. While an action is
		/// active, it grows linearly from the first round across the firing duration. After the
		/// action, it falls linearly from the stored peak to zero.
		/// </summary>
		public void UpdateRecoilTranslation(float time)
		{
			float recoilOffset = 0f;
			var settingsAnimation = DataShortcuts.anim;

			if (currentActionActive)
			{
				// A zero or negative firing duration skips the ramp, which also prevents a
				// division by zero, and leaves the offset at 0.
				if (lastActionFiringDuration > 0.0f)
				{
					float progress = time - lastActionsFirstRoundStartTime;
					progress = Mathf.Max(0.0f, progress);
					float factor = progress / lastActionFiringDuration;
					// For example, with a goal of 0.4 and a firing duration of 2, one second after
					// the first round the factor is 0.5 and the offset is 0.2, provided the cap is
					// larger.
					recoilOffset = Mathf.Min(settingsAnimation.maxAdditiveOffsetMag, factor * recoilAdditiveOffsetGoal);
				}
			}

			// The two branches exclude each other through currentActionActive. A positive decay
			// duration alone does not apply while an action is running.
			if (recoilDecayDuration > 0.0f && !currentActionActive)
			{
				float progress = time - recoilDecayStartTime;
				float factor = 1f - progress / recoilDecayDuration;
				// For example, with a peak of 0.3 and a duration of 1.5, 0.75 seconds after the
				// decay start the factor is 0.5, giving 0.15. Beyond 1.5 seconds the result is
				// clamped to 0.
				recoilOffset = Mathf.Max(0.0f, factor * recoilDecayStartPeak);
			}

			recoilAdditiveOffset = recoilOffset;
		}

		/// <summary>
		/// Returns a curve-shaped weight once the event time has passed. The first negative
		/// time-left is latched into duration, with initiated marking that it has been latched, and
		/// later calls measure progress against it. Both are passed by reference so each caller
		/// keeps its own state. Leaving the window resets initiated, so the next pass latches
		/// again.
		/// </summary>
		public float ReturnDynamicTimeDrivenCurveBasedWeight(float eventTime, float simulationTime, float threshold, float maxWeight, AnimationCurve curve, ref float duration, ref bool initiated)
		{
			float weight = 0.0f;
			float timeLeft = eventTime - simulationTime;

			// Both conditions must hold. With a non-negative threshold this reduces to the
			// simulation time being past the event time.
			if (timeLeft < threshold && timeLeft < 0f)
			{
				if (!initiated)
				{
					duration = timeLeft; //this keeps track of when the current event finished
					initiated = true;
				}

				// The scale divides the latched duration by the threshold plus the global targeted
				// action buffer.
				float maxAnimationDuration = (threshold + PhantomBrigade.Data.DataShortcuts.anim.targetedActionBuffer);

				float percentage = duration / maxAnimationDuration;
				// The first frame always gives a progress of 0, because timeLeft equals the
				// latched duration. An exact zero time-left is also treated as 0, which avoids
				// dividing by a zero duration.
				float progress = UtilityMath.RoughlyEqual(timeLeft, 0f) ? 0f : 1.0f - timeLeft / duration;
				weight = curve.Evaluate(progress) * maxWeight * percentage;

				// These intermediate values are copied to fields so they can be inspected. They
				// are not reset when no weight is produced.
				timeDurationRatioTorso = percentage;
				weightMag = weight;
				progTor = progress;
			}
			else
			{
				initiated = false;
			}

			return weight;
		}

		/// <summary>
		/// Returns the per-frame step needed to cover the goal within the intro or outro time. For
		/// example, a goal of 1, 0.5 seconds and a frame time of 0.02 give 0.04 per frame, so the
		/// goal is reached in 25 frames. A total time of zero gives infinity for a non-zero goal
		/// and NaN for a zero goal.
		/// </summary>
		public float GetIKBlendDeltaValue(bool isIntro, float totalTimeIntro, float totalTimeOutro, float goal, float deltaTime)
		{
			float totalTime = isIntro ? totalTimeIntro : totalTimeOutro;
			return (goal / totalTime) * deltaTime;
		}
		/// <summary>
		/// The same linear-step rule as GetIKBlendDeltaValue, but with one fixed total time and no
		/// intro or outro choice.
		/// </summary>
		public float GetBlendDeltaValue(float totalTime, float goal, float deltaTime)
		{
			return (goal / totalTime) * deltaTime;
		}

		/// <summary>
		/// Applies a parent position and rotation with unit scale to a local point, which equals
		/// parentPosition plus parentRotation times localVector. For example, a parent at (1,0,0)
		/// rotated 90° about y maps local (0,0,1) to (2,0,0).
		/// </summary>
		public Vector3 LocalToWorld(Vector3 parentPosition, Quaternion parentRotation, Vector3 localVector)
		{
			var matrix = Matrix4x4.TRS(parentPosition, parentRotation, Vector3.one);
			return matrix.MultiplyPoint3x4(localVector);
		}

		/// <summary>
		/// Adds the flat angle between torso and pelvis to the angle between pelvis and the target
		/// direction. The target direction is not flattened here, so any vertical part it has adds
		/// to the second angle.
		/// </summary>
		public float ReturnFlatYRotTorso(Transform torso, Transform pelvis, Vector3 targetDirection)
		{
			Vector3 flatTorsoRotAngle = UtilityVector3.Flatten(torso.rotation * Vector3.forward).normalized;
			Vector3 flatPelvisRotAngle = UtilityVector3.Flatten(pelvis.rotation * Vector3.forward).normalized;

			float dirToTorsoRot = Vector3.Angle(flatTorsoRotAngle, flatPelvisRotAngle);
			// Vector3.Angle is unsigned, so each term lies between 0 and 180. A torso 30° off the
			// pelvis and a target 45° off the pelvis give 75, whether they turn to the same side
			// or to opposite sides.
			float dirToTargetDirFromPelvis = Vector3.Angle(flatPelvisRotAngle, targetDirection);

			return dirToTorsoRot + dirToTargetDirFromPelvis;
		}
    }
}
