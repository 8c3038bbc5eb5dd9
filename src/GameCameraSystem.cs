/*
 * Runs one orbiting game camera. Each frame, Execute reads zoom, orbit and pan input, or instead
 * eases toward external targets when they differ from the current values. It then follows a chosen
 * combat or overworld entity, senses ground height, pushes the camera off obstacles, clamps it to
 * bounds and writes the pose onto a Cinemachine virtual camera. A static singleton holds the
 * state, and most public statics return early or give a fallback value when no instance exists.
 * The configuration, state and height-check blocks are swapped as a set between overworld and
 * combat modes, and zoom and camera speed are reported to the audio system.
 */
using Cinemachine;
using UnityEngine;
using Entitas;
using System.Linq;
using System;
using Rewired;
using PhantomBrigade;
using PhantomBrigade.Combat.Systems;
using PhantomBrigade.Overworld.Systems;
using PhantomBrigade.Data;

public class GameCameraSystem : MonoBehaviour
{
    /// <summary>
    /// Speed in world units per second at or below which the camera counts as still: slower
    /// readings are reported as zero and end the movement sound.
    /// </summary>
    public float velocityThreshold = 0.5f;

    /// <summary>
    /// The single live component. Awake sets it, and every static entry point reaches the camera
    /// through it.
    /// </summary>
    private static GameCameraSystem instance;

    // Parameters
    [Header("Gamepad Configuration")]
    public float zoomSmoothTimeOnGamepad = 0.2f;
    public float movementSmoothTimeOnGamepad = 0.2f;
    /// <summary>
    /// Multiplied with the zoom-dependent rotation scale and unscaled delta time in
    /// UpdateCameraOrbit.
    /// </summary>
    public float rotationScaleOnGamepad = 30.0f; // Applied over normalized input

    [Header("Mouse Configuration")]
    public float zoomSmoothTimeOnMouse = 0.5f;
    public float movementSmoothTimeOnMouse = 0.2f;
    /// <summary>
    /// Multiplied the same way as the gamepad scale, but applied to pixel input.
    /// </summary>
    public float rotationScaleOnMouse = 1f;      // Applied over px input

    /// <summary>
    /// Moved to the orbit centre on every sync. Execute does nothing at all while this is null.
    /// </summary>
    public Transform focalPoint;
    public Camera unityCamera;
    public float cameraExclusionSize = 3;
    public GameObject lookTargetVisibilityHolder;
    /// <summary>
    /// Fixed hit buffer for the non-allocating sphere cast, so at most five obstacles feed one
    /// exclusion push.
    /// </summary>
    private RaycastHit[] exclusionCollisions = new RaycastHit[5];

    // Data
    [Header("Camera Timings")]
    public bool useCamera = false;
    /// <summary>
    /// Chooses which wrapper runs Execute: OnUpdate when false, OnLateUpdate when true. Only one of
    /// them runs it per frame.
    /// </summary>
    public bool lateTimings = false;
    public DataBlockCameraConfiguration overworldCameraConfiguration;
    public DataBlockCameraState overworldCameraState;

    public DataBlockCameraConfiguration combatCameraConfiguration;
    public DataBlockCameraState combatCameraState;

    public DataBlockCameraControls cameraControls;

    // Runtime
    private DataBlockCameraConfiguration currentCameraConfiguration;
    private DataBlockCameraState currentCameraState;

    // Camera related objects
    [Header("Cinemachine Binding")]
    public CinemachineVirtualCamera basicCamera;
    public CinemachineClearShot actionCamera;
    public CinemachineBrain cameraBrain;
    /// <summary>
    /// Static input context Execute checks for player input. SetContext replaces it and also clears
    /// pending external targets.
    /// </summary>
    private static string inputContext = "OverworldMain";
    private static bool inputActive = true;
    /// <summary>
    /// Lets input through from the shared tutorial context when the main context is unavailable.
    /// </summary>
    private static bool tutorialInputPermission = true;
    /// <summary>
    /// Movement input magnitude above which a follow target is dropped. A stick at 0.05 keeps the
    /// follow, while 0.2 breaks it.
    /// </summary>
    private float targetBreakThreshold = 0.1f;
    private bool targetBreakAllowed = true;

    [Header("Camera Exclusion")]
    public bool useCameraExclusion;
    public LayerMask cameraExclusionMask;
    private float lastExclusionDistance;

    // Set while the camera looks at a briefing site from the overworld, so the layers of the
    // base's mesh stay shown
    public static bool overworldLayersShowBase;

    // Entity IDs to follow, negative means targeting disabled
    private int combatUnitToFollow = IDUtility.invalidID;
    private int overworldUnitToFollow = IDUtility.invalidID;

    // Height sensing
    [Header("Camera HeightSensing")]
    public bool enableDebugging;
    public DataBlockHeightCheck overworldHeightChecking;
    public DataBlockHeightCheck combatHeightChecking;
    private DataBlockHeightCheck currentHeightChecking;
    /// <summary>
    /// Unscaled seconds that a large upward jump in sensed ground has lasted. It resets whenever an
    /// offset is accepted.
    /// </summary>
    private float heightSensorTimer;
    /// <summary>
    /// Used directly as the sensed offset whenever the height sensor is off.
    /// </summary>
    private float heightOffsetOverride;
    /// <summary>
    /// Smoothed height of the ground under the focus point, relative to that point. It is added to
    /// the camera target height and also raises the sensor's own start point.
    /// </summary>
    private float sensedHeightOffset;
    /// <summary>
    /// Last accepted ground offset, held while a sudden rise waits out the offset timer.
    /// </summary>
    private float lastHitOffset;

    // Input

    private Player player;
    /// <summary>
    /// Rewired player index resolved once in Awake.
    /// </summary>
    private int playerID = 0;

    /// <summary>
    /// Pan step for this frame. UpdateCameraPosition adds it to the stored position target, so
    /// steps accumulate across frames.
    /// </summary>
    private Vector3 positionDelta;
    private Vector3 rotationInput;
    private Vector3 rotationDelta;
    private Vector3 movementInput;

    /// <summary>
    /// Set by SetTarget. While it is non-null, Execute skips SyncCameraPosition and leaves the
    /// virtual camera transform untouched.
    /// </summary>
    private Transform currentTarget;

    // Runtime/internal
    private Transform reusableTarget;
    /// <summary>
    /// SmoothDamp velocity for zoom. It is zeroed whenever zoom is set directly, so leftover
    /// velocity does not overshoot the new value.
    /// </summary>
    private float zoomVelocity;

    // > Allowing script to be overridden
    public static void SetMovementSyncEnabled(bool enabled)
    {
        // Gates the camera speed and movement audio block in Execute.
        if (instance == null) { return; }
        instance.movementSyncEnabled = enabled;
    }

    // > Enabling different sets of settings
    public static void EnableOverworldCameraMode()
    {
        // Swaps all three blocks to the overworld set and resets bounds to a 4000 by 256 by 4000
        // box at the origin, which limits x and z to ±2000.
        if (instance == null) { return; }

        instance.currentCameraConfiguration = instance.overworldCameraConfiguration;
        instance.currentCameraState = instance.overworldCameraState;
        instance.currentHeightChecking = instance.overworldHeightChecking;
        SetBounds(new Bounds(Vector3.zero, new Vector3(4000f, 256f, 4000f)));
    }

    public static void EnableCombatCameraMode()
    {
        if (instance == null) { return; }

        // Swaps only the blocks. Bounds stay as last set, so any combat limits come from
        // SetBounds.
        instance.currentCameraConfiguration = instance.combatCameraConfiguration;
        instance.currentCameraState = instance.combatCameraState;
        instance.currentHeightChecking = instance.combatHeightChecking;
    }

    // > Initialization and update
    public void Awake()
    {
        // When the shared camera data disables the combat sensor, this branch always writes false
        // into the combat height block. It runs before the duplicate check, so a duplicate also
        // writes it.
        if (PhantomBrigade.Data.DataShortcuts.cam.disableCombatCameraHeightSensor)
        {
            combatHeightChecking.useCameraHeightSensor = !PhantomBrigade.Data.DataShortcuts.cam.disableCombatCameraHeightSensor;
        }

        // The first instance claims the singleton, binds its Rewired player and starts in
        // overworld mode with the same bounds as EnableOverworldCameraMode.
        if (instance == null)
        {
            instance = this;

            player = ReInput.players.GetPlayer(playerID);

            currentCameraConfiguration = overworldCameraConfiguration;
            currentCameraState = overworldCameraState;
            currentHeightChecking = overworldHeightChecking;
            SetBounds(new Bounds(Vector3.zero, new Vector3(4000f, 256f, 4000f)));
        }
        else
        {
            Debug.LogWarning("Only one game camera may exist at a time, destroying the duplicate");
            // Removes only this component, not its GameObject.
            DestroyImmediate(this);
        }
    }

    // > Input handling
    private void UpdateCameraZoomEffects()
    {
        // zoomCurrent is a 0..1 factor mapped linearly onto the distance range. With min 20, max
        // 160 and zoom 0.25, the distance is 20 + 0.25 × 140 = 55.
        currentCameraState.zoomDistance = Mathf.Lerp(currentCameraConfiguration.zoomDistanceMin, currentCameraConfiguration.zoomDistanceMax, currentCameraState.zoomCurrent);

        float alpha = currentCameraState.zoomCurrent;

        // An audio update is sent only when zoom has changed beyond rough equality, so a still
        // zoom sends nothing.
        if (!UtilityMath.RoughlyEqual(zoomForAudioLast, alpha))
        {
            zoomForAudioLast = alpha;
            PhantomBrigade.AudioUtility.CreateAudioSyncUpdate("camera_zoom", alpha);
        }
    }

    private void UpdateCameraZoom(bool inputAvailable)
    {
        float zoomInput = 0;

        // A UI element over the sensor blocks zoom only; orbit and pan still take input.
        if (inputAvailable && !Contexts.sharedInstance.game.isUIObstructingSensor)
        {
            float rawInput = InputHelper.GetInputForZoom();

            float zoomSpeed = currentCameraConfiguration.zoomSpeed;
            // Scaled by unscaled delta time, so the rate is per second and ignores time scale. Raw
            // 1, speed 0.5 at 60 fps moves the target about 0.0083 per frame.
            zoomInput = rawInput * zoomSpeed * TimeCustom.unscaledDeltaTime;
            zoomInput = zoomInput * (IsZoomInverted() ? -1 : 1);
        }

        // The target is clamped to 0..1, so input past either end is discarded. The current value
        // then damps toward it with a device-specific smooth time, capped at dampingMaxSpeed.
        currentCameraState.zoomTarget = Mathf.Clamp01(currentCameraState.zoomTarget + zoomInput);
        currentCameraState.zoomCurrent = Mathf.SmoothDamp(currentCameraState.zoomCurrent, currentCameraState.zoomTarget, ref zoomVelocity, InputHelper.gamepad ? zoomSmoothTimeOnGamepad : zoomSmoothTimeOnMouse, dampingMaxSpeed, TimeCustom.unscaledDeltaTime);
        UpdateCameraZoomEffects();
    }

    /// <summary>
    /// This method and the two that follow pick the gamepad or mouse inversion flag from
    /// cameraControls, according to InputHelper.gamepad.
    /// </summary>
    private bool IsPitchInverted()
    {
        if(InputHelper.gamepad)
        {
            return cameraControls.pitchInversionGamepad;
        }
        else
        {
            return cameraControls.pitchInversionMouse;
        }
    }

    private bool IsYawInverted()
    {
        if(InputHelper.gamepad)
        {
            return cameraControls.yawInversionGamepad;
        }
        else
        {
            return cameraControls.yawInversionMouse;
        }
    }

    private bool IsZoomInverted()
    {
        if(InputHelper.gamepad)
        {
            return cameraControls.zoomInversionGamepad;
        }
        else
        {
            return cameraControls.zoomInversionMouse;
        }
    }

    private void UpdateCameraOrbit(bool inputAvailable)
    {
        // Rotation x is pitch and y is yaw in degrees. Both are written back into the current
        // state block.
        DataBlockCameraState state = currentCameraState;

        rotationInput = Vector3.zero;
        rotationDelta = Vector3.zero;

        if (inputAvailable)
        {
            rotationInput = InputHelper.GetInputForRotation();
            rotationInput.x = rotationInput.x * (IsPitchInverted() ? -1 : 1);
            rotationInput.y = rotationInput.y * (IsYawInverted() ? -1 : 1);
            // Delta = input × device scale × zoom-interpolated scale × unscaled delta time. A 10
            // px mouse move with scale 1, zoom scale 2 and dt 0.016 gives 0.32 degrees.
            rotationDelta = rotationInput * (InputHelper.gamepad ? rotationScaleOnGamepad : rotationScaleOnMouse) * Mathf.Lerp(currentCameraConfiguration.rotationScaleAtMinZoom, currentCameraConfiguration.rotationScaleAtMaxZoom, currentCameraState.zoomCurrent) * TimeCustom.unscaledDeltaTime;

            state.cameraRotationX = state.cameraRotationX + rotationDelta.x;
            state.cameraRotationY = state.cameraRotationY + rotationDelta.y;
        }

        // C# % keeps the sign, so angles stay within -360..360 rather than 0..360. For example,
        // -370 becomes -10 and 370 becomes 10.
        state.cameraRotationX = state.cameraRotationX % 360;
        state.cameraRotationY = state.cameraRotationY % 360;

        // Don't let the rotation go below ground
        float minXClamp = GetMinXClampingAngle(state.zoomCurrent);

        state.cameraRotationX = Mathf.Clamp(state.cameraRotationX, minXClamp, currentCameraConfiguration.rotationXClampMax);
    }

    private void UpdateCameraMovementDeltas(bool inputAvailable)
    {
        movementInput = Vector3.zero;
        positionDelta = Vector3.zero;

        if (inputAvailable)
        {
            movementInput = InputHelper.GetInputForMovement();

            // Pan directions use yaw only, so pitch never tilts movement into or away from the
            // ground.
            Quaternion yawRotation = Quaternion.Euler(0f, currentCameraState.cameraRotationY, 0f);
            Vector3 forward = yawRotation * Vector3.forward;
            Vector3 right = yawRotation * Vector3.right;

            // Pan speed is interpolated by zoom, which allows a different pan speed at each end of
            // the zoom range.
            float movementSpeed = Mathf.Lerp(currentCameraConfiguration.movementSpeedAtMinZoom, currentCameraConfiguration.movementSpeedAtMaxZoom, currentCameraState.zoomCurrent);

            Vector3 movementRaw = (forward * movementInput.z) + (right * movementInput.x);
            // Caps the combined vector at length 1, so diagonal input (1, 1), which is 1.414 long,
            // moves no faster than straight input.
            movementRaw = Vector3.ClampMagnitude(movementRaw, 1f);

            positionDelta = movementRaw * (movementSpeed * TimeCustom.unscaledDeltaTime);
        }
    }

    private void UpdateCameraTargeting()
    {
        // Check for new targets
        InputEntity[] inputEntities = Contexts.sharedInstance.input.GetEntities(InputMatcher.UnitToFollow);

        for (int i = 0; i < inputEntities.Length; i++)
        {
            InputEntity entity = inputEntities[i];

            if (entity.hasUnitToFollow)
            {
                combatUnitToFollow = entity.unitToFollow.id;
                entity.RemoveUnitToFollow();
            }
        }

        // Process targeting
        CombatEntity combatEntityToFollow = IDUtility.GetCombatEntity(combatUnitToFollow);
        OverworldEntity overworldEntityToFollow = IDUtility.GetOverworldEntity(overworldUnitToFollow);

        // If neither ID resolves to an entity, the follow is cleared.
        if (combatEntityToFollow != null || overworldEntityToFollow != null)
        {
            // A combat entity moves the target only while it is selectable, and the target is
            // lifted by cameraHeightOffset. If both entities resolve, the overworld assignment
            // runs second and wins.
            if (InputCombatUnitSelectionUtility.IsSelectable(combatEntityToFollow))
            {
                Vector3 entityPosition = combatEntityToFollow.position.v + Vector3.up * currentCameraConfiguration.cameraHeightOffset;
                currentCameraState.cameraPositionTarget = entityPosition;
            }

            if (overworldEntityToFollow != null)
            {
                // The overworld entity is re-checked every frame, so a hidden or destroyed entity
                // stops moving the target without clearing the follow.
                if (overworldEntityToFollow.hasPosition && !overworldEntityToFollow.isHidden && !overworldEntityToFollow.isDestroyed)
                {
                    Vector3 entityPosition = overworldEntityToFollow.position.v + Vector3.up * currentCameraConfiguration.cameraHeightOffset;
                    currentCameraState.cameraPositionTarget = entityPosition;
                }
            }
        }
        else
        {
            ClearTarget();
        }

        // Process target breaking
        if (targetBreakAllowed)
        {
            // Execute computes movementInput before this step, so panning harder than the
            // threshold breaks any follow. ForceSync passes no input, so it never breaks one.
            if (movementInput.magnitude > targetBreakThreshold)
            {
                ClearTarget();
            }
        }
    }

    public void StartAnimation()
    {

    }

    // Core update function
    private void Execute()
    {
        // Camera work stops when the camera is switched off, the virtual camera is missing or
        // inactive, or the focal point is missing.
        if(!useCamera)
        {
            return;
        }

        if (basicCamera == null || !basicCamera.gameObject.activeSelf)
        {
            return;
        }

        if (focalPoint == null)
        {
            return;
        }

        DataBlockCameraConfiguration config = currentCameraConfiguration;
        DataBlockCameraState state = currentCameraState;

        // Player input counts only in the main context, or in the tutorial context when tutorial
        // permission is granted.
        bool input = InputHelper.IsInputAvailableInContext(inputContext, true);

        if (!input)
        {
            input = InputHelper.IsInputAvailableInContext("SharedTutorial", true) && tutorialInputPermission;
        }

        // True while position, pitch, yaw or zoom differs from its external target. Vector3 !=
        // uses Unity's approximate equality.
        bool external = (state.cameraPosition != state.cameraPositionTargetExternal) ||
            !UtilityMath.RoughlyEqual(state.cameraRotationX, state.cameraRotationXTarget) ||
            !UtilityMath.RoughlyEqual(state.cameraRotationY, state.cameraRotationYTarget) ||
            !UtilityMath.RoughlyEqual(state.zoomCurrent, state.zoomTargetExternal);

        if (external)
        {
            input = false;
            // While easing, input is suppressed and all four values move toward the external
            // targets. The position and zoom targets are dragged along, so input resumes from
            // where the easing stops instead of snapping back.
            state.cameraPosition = state.cameraPositionTarget = UtilityEasing.SmoothOverTime(state.cameraPosition, state.cameraPositionTargetExternal, config.externalTargetSmoothTime);
            state.cameraRotationX = UtilityEasing.SmoothOverTime(state.cameraRotationX, state.cameraRotationXTarget, config.externalTargetSmoothTime);
            state.cameraRotationY = UtilityEasing.SmoothOverTime(state.cameraRotationY, state.cameraRotationYTarget, config.externalTargetSmoothTime);
            state.zoomCurrent = state.zoomTarget = UtilityEasing.SmoothOverTime(state.zoomCurrent, state.zoomTargetExternal, config.externalTargetSmoothTime);
        }

        // Reset deltas because velocity and other values will double after smoothing out animation otherwise
        if (!input)
        {
            rotationDelta = Vector3.zero;
            positionDelta = Vector3.zero;
            zoomVelocity = 0;
        }

        // The steps run in order. Zoom comes before orbit because the pitch clamp reads
        // zoomCurrent. Movement comes before targeting because target breaking reads
        // movementInput. Position comes last and uses all of them.
        UpdateCameraZoom(input);
        UpdateCameraOrbit(input);
        UpdateCameraMovementDeltas(input);
        UpdateCameraTargeting();
        UpdateCameraPosition(external);

        if (!external)
        {
            // Outside easing, the external targets are rewritten to the current values, so easing
            // only starts when a caller sets new targets between frames.
            state.zoomTargetExternal = state.zoomCurrent;
            state.cameraPositionTargetExternal = state.cameraPosition;
            state.cameraRotationYTarget = state.cameraRotationY;
            state.cameraRotationXTarget = state.cameraRotationX;
        }

        if (!currentTarget)
        {
            SyncCameraPosition(false);
        }


        // Check camera movement for audio

        if (DataShortcuts.audio.cameraMovementSyncs)
        {
            // The brain's displacement is turned into a velocity only when more than 5 ms of
            // unscaled time has passed. Moving 0.1 units in 0.01 s gives 10 units per second.
            if (movementSyncEnabled)
            {
                Vector3 c = cameraBrain.transform.position;
                float thresholdTime = 0.005f;
                float timeDelta = TimeCustom.unscaledTime - coreTimeLast;
                if (timeDelta > thresholdTime)
                {
                    coreVelocityLast = (c - corePositionLast) / timeDelta;
                    if (c != corePositionLast)
                    {
                        float speed = coreVelocityLast.magnitude;

                        if (speed > velocityThreshold)
                        {
                            coreSpeedLast = speed;
                        }
                        else
                        {
                            coreVelocityLast = Vector3.zero;
                            coreSpeedLast = 0f;
                        }
                    }
                    else
                    {
                        coreVelocityLast = Vector3.zero;
                        coreSpeedLast = 0f;
                    }

                    // The speed sync is sent only when the speed changes. Start and stop events
                    // fire when the threshold is crossed, and coreAudioMovingLast records which
                    // event was sent last.
                    if (!UtilityMath.RoughlyEqual(coreAudioSpeedSyncLast, coreSpeedLast))
                    {
                        coreAudioSpeedSyncLast = coreSpeedLast;
                        PhantomBrigade.AudioUtility.CreateAudioSyncUpdate("camera_speed", coreSpeedLast);

                        if (coreAudioMovingLast)
                        {
                            if (coreSpeedLast <= velocityThreshold)
                            {
                                PhantomBrigade.AudioUtility.CreateAudioEvent("camera_movement_stop");
                                coreAudioMovingLast = false;
                            }
                        }
                        else if (coreSpeedLast > velocityThreshold)
                        {
                            PhantomBrigade.AudioUtility.CreateAudioEvent("camera_movement");
                            coreAudioMovingLast = true;
                        }
                    }
                }
                corePositionLast = c;
                coreTimeLast = TimeCustom.unscaledTime;
            }
        }
    }

    /// <summary>
    /// Returns zero when exclusion is off or the sweep hits nothing. Otherwise it returns a push
    /// away from the obstacles hit while sweeping a sphere from the current camera spot to the
    /// target spot.
    /// </summary>
    private Vector3 GetCameraExclusion(Vector3 currentPosition, Vector3 targetPosition)
    {
        if (!useCameraExclusion)
        {
            return Vector3.zero;
        }

        Vector3 direction = Utilities.GetDirection(currentPosition, targetPosition);

        float maxDistance = Vector3.Distance(currentPosition, targetPosition);
        int collisions = Physics.SphereCastNonAlloc(currentPosition, cameraExclusionSize, direction, exclusionCollisions, maxDistance, cameraExclusionMask.value);

        if (collisions == 0)
        {
            lastExclusionDistance = float.MaxValue;
            return Vector3.zero;
        }

        float minDistance = float.MaxValue;
        Vector3 cumulativeOffset = Vector3.zero;

        for (int i = 0; i < collisions; i++)
        {
            RaycastHit hit = exclusionCollisions[i];

            Vector3 hitPosition = hit.point;
            float distance = Vector3.Distance(targetPosition, hitPosition);
            // Summing the unit directions from each hit to the target and then normalizing gives
            // an average push direction.
            cumulativeOffset += Utilities.GetDirection(hitPosition, targetPosition);

            if (distance < minDistance)
            {
                minDistance = distance;
            }
        }

        cumulativeOffset = cumulativeOffset.normalized;
        Vector3 offset = cumulativeOffset;
        // The push length is the sphere size minus the closest hit's distance to the target. With
        // size 3 and the closest hit 1 unit away, the push is 2. A hit farther than size makes the
        // value negative, which reverses the direction.
        float value = cameraExclusionSize - minDistance;
        return offset * value;
    }

    /// <summary>
    /// SmoothDamp velocity for the focus position. UpdateCameraPosition resets it to zero if any
    /// component becomes NaN.
    /// </summary>
    private Vector3 movementVelocity = Vector3.zero;
    /// <summary>
    /// Speed cap passed to every SmoothDamp in this class.
    /// </summary>
    private float dampingMaxSpeed = 1000;

    /// <summary>
    /// A single velocity shared by all the SmoothDamp calls on the sensed height offset.
    /// </summary>
    private float heightCheckVelocity;
    /// <summary>
    /// Casts spheres of radius 1 straight down from above the check position. The start point rises
    /// with the offset already sensed, so the sensor keeps tracking terrain it has found.
    /// </summary>
    private void UpdateCameraHeight(Vector3 checkPosition)
    {
        float hardMaskHeightOffset = 0;
        bool hardMaskHit = false;

        float visibilityMaskHeightOffset = 0;
        bool visibilityMaskHit = false;

        if (currentHeightChecking.useCameraHeightSensor)
        {
            Vector3 head = checkPosition + Vector3.up * (currentHeightChecking.heightCheckOffset + sensedHeightOffset);
            float downDistance = currentHeightChecking.heightCheckDownDistance;

            if (enableDebugging)
            {
                Debug.DrawLine(head, head + Vector3.down * downDistance, Color.red);
            }

            // The visibility mask is always cast, and the hard mask only when enabled. Without a
            // visibility hit its offset stays 0, so empty ground below pulls the offset toward
            // zero.
            visibilityMaskHit = Physics.SphereCast(head, 1.0f, Vector3.down, out hitDown, downDistance, currentHeightChecking.cameraSensorMask);

            if (currentHeightChecking.useHardExclusionMask)
            {
                if (Physics.SphereCast(head, 1.0f, Vector3.down, out hitDownHard, downDistance, currentHeightChecking.hardExclusionMask))
                {
                    hardMaskHit = true;
                    hardMaskHeightOffset = hitDownHard.point.y - checkPosition.y;
                }
            }

            if (visibilityMaskHit)
            {
                visibilityMaskHeightOffset = hitDown.point.y - checkPosition.y;
            }

            // A hard-mask hit takes priority. The higher of the two offsets is damped toward at
            // once with no timer, and the method returns before the debug line is drawn.
            if (hardMaskHit)
            {
                if (visibilityMaskHeightOffset > hardMaskHeightOffset && visibilityMaskHit)
                {
                    sensedHeightOffset = Mathf.SmoothDamp(sensedHeightOffset, visibilityMaskHeightOffset, ref heightCheckVelocity, currentHeightChecking.heightCheckSmoothingTime, dampingMaxSpeed, TimeCustom.unscaledDeltaTime);
                    heightSensorTimer = 0;
                    lastHitOffset = visibilityMaskHeightOffset;
                }
                else
                {
                    sensedHeightOffset = Mathf.SmoothDamp(sensedHeightOffset, hardMaskHeightOffset, ref heightCheckVelocity, currentHeightChecking.heightCheckSmoothingTime, dampingMaxSpeed, TimeCustom.unscaledDeltaTime);
                    heightSensorTimer = 0;
                    lastHitOffset = hardMaskHeightOffset;
                }

                return;
            }
            else
            {
                if (currentHeightChecking.useOffsetTimer)
                {
                    // A rise larger than maxOffset must last longer than offsetTime before it is
                    // adopted, and until then the offset eases toward lastHitOffset. With
                    // maxOffset 5 and offsetTime 0.5, a roof 8 units up is adopted only after more
                    // than half a second. Drops and small rises are followed at once.
                    if (visibilityMaskHeightOffset - sensedHeightOffset > currentHeightChecking.maxOffset)
                    {
                        heightSensorTimer += TimeCustom.unscaledDeltaTime;

                        if (heightSensorTimer > currentHeightChecking.offsetTime)
                        {
                            heightSensorTimer = 0;
                            sensedHeightOffset = Mathf.SmoothDamp(sensedHeightOffset, visibilityMaskHeightOffset, ref heightCheckVelocity, currentHeightChecking.heightCheckSmoothingTime, dampingMaxSpeed, TimeCustom.unscaledDeltaTime);
                            lastHitOffset = visibilityMaskHeightOffset;
                        }
                        else
                        {
                            sensedHeightOffset = Mathf.SmoothDamp(sensedHeightOffset, lastHitOffset, ref heightCheckVelocity, currentHeightChecking.heightCheckSmoothingTime, dampingMaxSpeed, TimeCustom.unscaledDeltaTime);
                        }

                        return;
                    }
                    else
                    {
                        lastHitOffset = visibilityMaskHeightOffset;
                        sensedHeightOffset = lastHitOffset = Mathf.SmoothDamp(sensedHeightOffset, visibilityMaskHeightOffset, ref heightCheckVelocity, currentHeightChecking.heightCheckSmoothingTime, dampingMaxSpeed, TimeCustom.unscaledDeltaTime);
                        heightSensorTimer = 0;
                    }
                }

                sensedHeightOffset = Mathf.SmoothDamp(sensedHeightOffset, visibilityMaskHeightOffset, ref heightCheckVelocity, currentHeightChecking.heightCheckSmoothingTime, dampingMaxSpeed, TimeCustom.unscaledDeltaTime);
            }
        }
        else
        {
            // With the sensor off, the override replaces the offset directly, without smoothing.
            sensedHeightOffset = heightOffsetOverride;
        }

        if (enableDebugging)
        {
            Debug.DrawLine(checkPosition + Vector3.right, checkPosition + Vector3.right + Vector3.up * sensedHeightOffset, Color.green);
        }
    }

    /// <summary>
    /// When animating is true, the stored target is used as is, with no pan, height sensing,
    /// exclusion or bounds. Execute has already made it equal to the eased position.
    /// </summary>
    private void UpdateCameraPosition(bool animating)
    {
        DataBlockCameraState state = currentCameraState;
        Vector3 positionTarget = state.cameraPositionTarget;

        if (!animating)
        {
            state.cameraPositionTarget += positionDelta;

            UpdateCameraHeight(state.cameraPositionTarget);

            Vector3 directionFromRotation = Quaternion.Euler(state.cameraRotationX, state.cameraRotationY, 0f) * Vector3.back;
            // The height offset goes only into this frame's smoothing target, so
            // cameraPositionTarget stays at the unraised focus height.
            Vector3 offset = Vector3.up * (currentCameraConfiguration.cameraHeightOffset + sensedHeightOffset);

            positionTarget = state.cameraPositionTarget + offset;

            // These are camera-body positions (focus plus the orbit arm) for the target and for
            // the current focus. The exclusion sweep runs from the current one to the target one.
            Vector3 checkPositionFrom = state.cameraPositionTarget + directionFromRotation * state.zoomDistance;
            Vector3 checkPositionTo = state.cameraPosition + directionFromRotation * state.zoomDistance;
            Vector3 exclusionOffset = GetCameraExclusion(checkPositionTo, checkPositionFrom);

            positionTarget = positionTarget + exclusionOffset;

            // Bounds limit x and z only, and y is kept. When a clamp happens, the stored target is
            // rewritten so that pushing past an edge does not build up. With x limited to ±2000, a
            // target at 2050 becomes 2000.
            if (!cameraBounds.Contains(positionTarget))
            {
                Vector3 closestPoint = cameraBounds.ClosestPoint(positionTarget);
                positionTarget = new Vector3(closestPoint.x, positionTarget.y, closestPoint.z);
                state.cameraPositionTarget = positionTarget - offset;
            }
        }

        // Without this reset, a NaN velocity would carry into every later SmoothDamp.
        if (float.IsNaN(movementVelocity.x) || float.IsNaN(movementVelocity.y) || float.IsNaN(movementVelocity.z))
        {
            movementVelocity = Vector3.zero;
        }

        // Uses unscaled delta time, so the camera keeps moving while game time is slowed or
        // paused.
        state.cameraPosition = Vector3.SmoothDamp(state.cameraPosition, positionTarget, ref movementVelocity, InputHelper.gamepad ? movementSmoothTimeOnGamepad : movementSmoothTimeOnMouse, dampingMaxSpeed, TimeCustom.unscaledDeltaTime);
    }

    // This is the core function that also gets called to immediately set camera position
    private void SyncCameraPosition(bool instant = false)
    {
        // The camera sits zoomDistance back along the rotation from the focus and looks at a point
        // lookOffsetHeight above it. With pitch 45, yaw 0 and distance 100, the camera is about
        // 70.7 up and 70.7 toward -z.
        DataBlockCameraState state = currentCameraState;

        focalPoint.position = state.cameraPosition;

        Vector3 rotationDirection = Quaternion.Euler(state.cameraRotationX, state.cameraRotationY, 0f) * Vector3.back;

        Vector3 cameraPosition = state.cameraPosition + rotationDirection * state.zoomDistance;
        Vector3 lookPosition = state.cameraPosition + Vector3.up * currentCameraConfiguration.lookOffsetHeight;

        basicCamera.transform.position = cameraPosition;
        basicCamera.transform.LookAt(lookPosition);

        // Invalidating Cinemachine's previous state stops it from damping or blending from the old
        // pose.
        if (instant)
        {
            basicCamera.PreviousStateIsValid = false;
        }
    }

    private void LockInput()
    {
    }

    private void UnlockInput()
    {
    }

    public static void RecheckInputState()
    {
        // Input counts as active only when nothing is loading, the controller state is combat or
        // overworld, and none of the four listed UI views is entered.
        string gameControllerState = Contexts.sharedInstance.game.hasGameControllerStateCurrent ? Contexts.sharedInstance.game.gameControllerStateCurrent.s : null;
        bool loading = Contexts.sharedInstance.game.isLoadingInProgress;
        
        bool inCombat = gameControllerState == "combat";
        bool inOverworld = gameControllerState == "overworld";

        bool confirmationEntered = CIViewDialogConfirmation.ins.IsEntered();
        bool backgroundBlurEntered = CIViewBackgroundBlur.ins.IsEntered();
        bool pauseMenuEntered = CIViewPauseRoot.ins.IsEntered();
        bool backgroundLoadingEntered = CIViewBackgroundLoading.ins.IsEntered();
        bool anyRelevantUIEntered = confirmationEntered || backgroundBlurEntered || pauseMenuEntered || backgroundLoadingEntered;

        SetInputState(!loading && (inCombat || inOverworld) && !anyRelevantUIEntered);
    }

    public static void SetInputState(bool active)
    {
        if (instance == null) { return; }

        if (active)
        {
            instance.LockInput();
        }
        else
        {
            instance.UnlockInput();
        }
    }

    public static void SetTutorialInputPermission(bool permitted)
    {
        // Static, so it keeps its value even before an instance exists.
        tutorialInputPermission = permitted;
    }

    public static bool IsInputActive()
    {
        return inputActive;
    }

    /// <summary>
    /// Snaps position and zoom to their targets, reruns the per-frame steps with input off and
    /// writes the virtual camera. UpdateCameraPosition is not called, so height, exclusion and
    /// bounds are not applied here. The targeting step still consumes pending follow requests.
    /// </summary>
    public static void ForceSync()
    {
        if (instance != null)
        {
            instance.currentCameraState.cameraPosition = instance.currentCameraState.cameraPositionTarget;
            instance.currentCameraState.zoomCurrent = instance.currentCameraState.zoomTarget;
            instance.UpdateCameraZoom(false);
            instance.UpdateCameraOrbit(false);
            instance.UpdateCameraMovementDeltas(false);
            instance.UpdateCameraTargeting();
            instance.SyncCameraPosition(false);
        }
    }

    public static Vector3 GetPositionTarget()
    {
        if (instance != null)
        {
            return instance.currentCameraState.cameraPositionTarget;
        }

        return Vector3.zero;
    }

    public static void SetCameraFieldOfView(float fov)
    {
        if (instance == null || instance.basicCamera == null) { return; }
        // FOV is clamped to 10..90 degrees. The reset value is 40, and the getter returns 45 when
        // there is no camera.
        fov = Mathf.Clamp(fov, 10f, 90f);
        instance.basicCamera.m_Lens.FieldOfView = fov;
    }

    public static void ResetCameraFieldOfView()
    {
        if (instance == null || instance.basicCamera == null) { return; }
        instance.basicCamera.m_Lens.FieldOfView = 40f;
    }

    public static float GetCameraFieldOfView()
    {
        if (instance == null || instance.basicCamera == null) { return 45f; }
        return instance.basicCamera.m_Lens.FieldOfView;
    }

    public static void SetZoomLimitCombat(float limit)
    {
        if (instance == null || instance.combatCameraConfiguration == null) { return; }

        float min = instance.combatCameraConfiguration.zoomDistanceMin;
        // Writes the combat config's maximum distance directly, limited to min + 10 .. min + 1000.
        // With min 20, a request of 5 becomes 30. Zoom is a normalized factor, so the same
        // zoomCurrent then maps to a different distance.
        limit = Mathf.Clamp(limit, min + 10f, min + 1000f);
        instance.combatCameraConfiguration.zoomDistanceMax = limit;
    }

    public static void ResetZoomLimitCombat()
    {
        if (instance == null || instance.combatCameraConfiguration == null) { return; }
        // The reset value is 160, while the getter's fallback without an instance or config is
        // 100.
        instance.combatCameraConfiguration.zoomDistanceMax = 160f;
    }

    public static float GetCameraZoomLimitCombat()
    {
        if (instance == null || instance.combatCameraConfiguration == null) { return 100f; }
        return instance.combatCameraConfiguration.zoomDistanceMax;
    }

    public static void GetCurrentCameraValues(out Vector3 position, out Quaternion rotation, out float fov)
    {
        // These defaults are what callers get when there is no instance or virtual camera.
        position = Vector3.zero;
        rotation = Quaternion.identity;
        fov = 35f;

        if (instance == null || instance.basicCamera == null) { return; }

        Transform cameraTransform = instance.basicCamera.transform;
        position = cameraTransform.position;
        rotation = cameraTransform.rotation;
        fov = instance.basicCamera.m_Lens.FieldOfView;
    }

    public static float GetRotationX()
    {
        if (instance != null)
        {
            return instance.currentCameraState.cameraRotationX;
        }

        return 0f;
    }

    public static float GetRotationY()
    {
        if (instance != null)
        {
            return instance.currentCameraState.cameraRotationY;
        }

        return 0f;
    }

    public static float GetZoomTarget()
    {
        if (instance != null)
        {
            return instance.currentCameraState.zoomTarget;
        }

        return 0;
    }

    public static float GetZoomCurrent()
    {
        if (instance != null)
        {
            return instance.currentCameraState.zoomCurrent;
        }

        return 0;
    }

    public static void SetContext(string inputContextReplacement)
    {
        inputContext = inputContextReplacement;
        // Any pending external easing is dropped on a context switch.
        ClearInputTargets();
    }

    public static CinemachineBrain GetCinemachineBrain()
    {
        // Returns null outside play mode even when an instance exists.
        if (Application.isPlaying && instance != null)
        {
            return instance.cameraBrain;
        }

        return null;
    }

    public static Vector3 GetFocusPoint()
    {
        if (instance != null)
        {
            return instance.focalPoint.position;
        }

        return Vector3.zero;
    }

    public static bool IsCreated()
    {
        return instance != null;
    }

    #region Targeting Via Input

    public static void SetTargetCombatEntity(int combatID)
    {
        if (instance == null) { return; }

        // An invalid ID or an entity that is not selectable is ignored, and the previous follow
        // stays. The camera moves on the next targeting pass.
        if (combatID == IDUtility.invalidID)
        {
            return;
        }

        if (InputCombatUnitSelectionUtility.IsSelectable(IDUtility.GetCombatEntity(combatID)))
        {
            instance.combatUnitToFollow = combatID;
        }
    }

    public static int GetTargetCombatEntity()
    {
        if (instance == null) { return IDUtility.invalidID; }
        return instance.combatUnitToFollow;
    }

    public static void SetTargetOverworldEntity(int overworldID)
    {
        if (instance == null) { return; }

        if (overworldID == IDUtility.invalidID)
        {
            return;
        }

        OverworldEntity overworldEntity = IDUtility.GetOverworldEntity(overworldID);

        // The overworld entity must have a position and be neither hidden nor destroyed when it is
        // set. Targeting re-checks these conditions every frame.
        if (overworldEntity != null)
        {
            if (overworldEntity.hasPosition && !overworldEntity.isHidden && !overworldEntity.isDestroyed)
            {
                instance.overworldUnitToFollow = overworldID;
            }
        }
    }

    public static int GetTargetOverworldEntity()
    {
        if (instance == null) { return IDUtility.invalidID; }
        return instance.overworldUnitToFollow;
    }

    #endregion

    #region Direct Position Override

    public static void SetLookTargetPosition(Vector3 position)
    {
        if (instance == null) { return; }
        // Only the target changes. UpdateCameraPosition then damps the focus there without
        // triggering external easing.
        instance.currentCameraState.cameraPositionTarget = position;
    }

    public static void MoveToLocation(Vector3 target, bool forceZoom = false)
    {
        if (instance == null) { return; }

        DataBlockCameraState state = instance.currentCameraState;
        state.cameraPositionTarget = target;

        // forceZoom sets the zoom target to 0.5 and writes pitch 45 into both the current value
        // and its target, so no external easing starts.
        if (forceZoom)
        {
            state.zoomTarget = 0.5f;
            state.cameraRotationX = state.cameraRotationXTarget = 45f;
        }
    }

    public static void MoveToUnit(CombatEntity unitCombat, bool forceZoom = false)
    {
        // Does nothing for a null unit or while the game is not loaded.
        if (unitCombat == null) { return; }

        if (IDUtility.IsGameLoaded())
        {
            // Clears the follow first, so targeting does not drag the camera back to the old
            // entity.
            ClearTarget();

            // > Pick combat or projected position based on sim state
            if (Contexts.sharedInstance.combat.Simulating)
            {
                MoveToLocation(unitCombat.position.v, forceZoom);
            }
            else
            {
                if (!unitCombat.hasProjectedPosition) { return; }
                MoveToLocation(unitCombat.projectedPosition.v, forceZoom);
            }
        }
    }

    #endregion

    #region Camera Animation

    private static float GetMinXClampingAngle(float normalizedZoom)
    {
        // Interpolates the pitch floor by zoom. A floor of 10 at min zoom and 30 at max zoom gives
        // 20 at zoom 0.5. It reads instance without a check, and every caller shown has already
        // checked it.
        return Mathf.Lerp(instance.currentCameraConfiguration.rotationXClampMinAtMinZoom, instance.currentCameraConfiguration.rotationXClampMinAtMaxZoom, normalizedZoom);
    }

    // > Helper function to sync inputs to current transform
    public static void OverrideInputsFromCamera()
    {
        if (instance == null) { return; }

        // Calculate what the values should look like from current camera transform... this can be pretty difficult but it roughly works.
        // The issue is mostly in the fact that the input angles are always relative to the planet, which is different to the camera rotation
        Vector3 position = instance.unityCamera.transform.position;
        Vector3 forward = instance.unityCamera.transform.forward;

        // ! Raycast here uses the visibility mask
        int distance = 1000;
        DataBlockCameraState state = instance.currentCameraState;

        // Casts a ray up to 1000 units along the real camera's forward. The hit becomes the focus,
        // and the hit distance becomes zoom: with min 20 and max 160, a distance of 90 gives 0.5.
        // Without a hit, position and zoom keep their old values but rotation is still taken.
        if (Physics.Raycast(new Ray(position, forward), out RaycastHit hit, distance, instance.currentHeightChecking.cameraSensorMask.value))
        {
            state.cameraPosition = state.cameraPositionTarget = hit.point;
            float distanceFromHit = Vector3.Distance(hit.point, position);
            float normalizedZoom = Mathf.InverseLerp(instance.currentCameraConfiguration.zoomDistanceMin, instance.currentCameraConfiguration.zoomDistanceMax, distanceFromHit);
            state.zoomCurrent = state.zoomTarget = Mathf.Clamp01(normalizedZoom);
        }

        Vector3 rotation = instance.unityCamera.transform.rotation.eulerAngles;
        state.cameraRotationX = state.cameraRotationXTarget = rotation.x;
        state.cameraRotationY = state.cameraRotationYTarget = rotation.y;

        // Setting every external target to the current value keeps Execute from easing anywhere
        // after the override.
        state.cameraPositionTarget = state.cameraPositionTargetExternal = state.cameraPosition;
        state.zoomTarget = state.zoomTargetExternal = state.zoomCurrent;
        state.cameraRotationXTarget = state.cameraRotationX;
        state.cameraRotationYTarget = state.cameraRotationY;

        instance.SyncCameraPosition(false);

        Debug.Log($"OverrideInputsFromCamera | PT/PTE from current position: {state.cameraPosition}");
    }

    /// <summary>
    /// Static animation record. StartAnim fills it, and StopAnim and ClearInputTargets set it
    /// inactive.
    /// </summary>
    private static DataBlockCameraStateAnim anim = new DataBlockCameraStateAnim();

    public static void StopAnim()
    {
        if (anim != null)
        {
            anim.active = false;
        }
    }

    private static void StartAnim(Vector3 positionTo, float rotationXTo, float rotationYTo, float zoomTo, float duration = -1)
    {
        if (instance == null) { return; }
        if (anim == null) { return; }

        DataBlockCameraState state = instance.currentCameraState;

        anim.active = true;
        anim.startTime = Time.unscaledTime;
        // A non-positive duration uses the default, and the result is clamped to 0.1..10 seconds.
        // Passing 30 gives 10.
        anim.duration = Mathf.Clamp((duration > 0) ? duration : anim.durationDefault, 0.1f, 10);
        anim.positionFrom = state.cameraPosition;
        anim.positionTo = positionTo;
        // Each range stores the start value in x and the end value in y.
        anim.rotationRangeX = new Vector2(state.cameraRotationX, rotationXTo);
        anim.rotationRangeY = new Vector2(state.cameraRotationY, rotationYTo);
        anim.zoomRange = new Vector2(state.zoomCurrent, zoomTo);
    }

    #endregion

    #region Camera Input Overrides

    // > Overrides with Cinemachine camera
    public static void OverrideInputs(Vector3 position, CinemachineVirtualCamera sourceCam)
    {
        if (instance == null) { return; }

        // Zoom is the source camera's distance to the position, mapped onto the distance range and
        // clamped to 0..1 by InverseLerp. External targets are left as they were, so the next
        // Execute eases from this pose toward them if they differ.
        float distance = Vector3.Distance(sourceCam.transform.position, position);
        float zoom = Mathf.InverseLerp(instance.currentCameraConfiguration.zoomDistanceMin, instance.currentCameraConfiguration.zoomDistanceMax, distance);

        instance.currentCameraState.cameraPosition = instance.currentCameraState.cameraPositionTarget = position;
        instance.currentCameraState.zoomTarget = instance.currentCameraState.zoomCurrent = zoom;
        instance.zoomVelocity = 0;

        Vector3 rotation = sourceCam.transform.rotation.eulerAngles;
        instance.currentCameraState.cameraRotationX = instance.currentCameraState.cameraRotationXTarget = rotation.x;
        instance.currentCameraState.cameraRotationY = instance.currentCameraState.cameraRotationYTarget = rotation.y;

        instance.SyncCameraPosition(false);
    }

    /// <summary>
    /// Moves the camera to the position at once, keeping its current rotation and zoom.
    /// </summary>
    public static void OverrideInputs(Vector3 position)
    {
        if (instance == null) { return; }

        DataBlockCameraState state = instance.currentCameraState;
        OverrideInputs(position, state.cameraRotationY, state.cameraRotationX, state.zoomCurrent);
    }

    public static void OverrideInputs(Vector3 position, float yaw, float pitch, float zoom)
    {
        if (instance == null) { return; }

        // Both angles are wrapped, then pitch is clamped to the zoom-dependent range, so the
        // stored pitch may differ from the one passed in.
        yaw = UtilityMath.WrapAngle(yaw);
        pitch = UtilityMath.WrapAngle(pitch);
        pitch = Mathf.Clamp(pitch, GetMinXClampingAngle(zoom), instance.currentCameraConfiguration.rotationXClampMax);

        DataBlockCameraState state = instance.currentCameraState;

        // All 3 would have to be changed to avoid seeing any smoothing
        state.cameraPosition = state.cameraPositionTarget = state.cameraPositionTargetExternal = position;
        state.zoomTarget = state.zoomTargetExternal = state.zoomCurrent = zoom;
        state.cameraRotationY = state.cameraRotationYTarget = yaw;
        state.cameraRotationX = state.cameraRotationXTarget = pitch;

        // After the current values and all targets are made equal, the pose is written and
        // ForceSync reruns the per-frame steps from it.
        instance.zoomVelocity = 0;

        instance.SyncCameraPosition(false);
        ForceSync();
    }

    /// <summary>
    /// Sets only the external targets. Execute then eases toward them over
    /// externalTargetSmoothTime. With forced set, the current values jump there too, and
    /// Cinemachine's blend is invalidated by passing instant.
    /// </summary>
    public static void OverrideInputTargets(Vector3 position, float yaw, float pitch, float zoom, bool forced = false)
    {
        if (instance == null) { return; }

        yaw = UtilityMath.WrapAngle(yaw);
        pitch = UtilityMath.WrapAngle(pitch);
        pitch = Mathf.Clamp(pitch, GetMinXClampingAngle(zoom), instance.currentCameraConfiguration.rotationXClampMax);

        DataBlockCameraState state = instance.currentCameraState;
        state.cameraPositionTargetExternal = position;
        state.zoomTargetExternal = zoom;
        state.cameraRotationYTarget = yaw;
        state.cameraRotationXTarget = pitch;

        if (forced)
        {
            state.cameraPosition = state.cameraPositionTarget = position;
            state.zoomCurrent = state.zoomTarget = zoom;
            state.cameraRotationY = state.cameraRotationYTarget = yaw;
            state.cameraRotationX = state.cameraRotationXTarget = pitch;
        }
        else
        {
            // The animation record receives pitch as the x rotation and yaw as the y rotation.
            StartAnim(position, pitch, yaw, zoom);
        }

        instance.zoomVelocity = 0;
        instance.SyncCameraPosition(forced);

        Debug.Log($"OverrideInputTargets | PTE: {state.cameraPositionTargetExternal}");
    }

    /// <summary>
    /// Setting the external targets to the current values stops any easing where it stands.
    /// </summary>
    public static void ClearInputTargets()
    {
        if (instance == null) { return; }

        DataBlockCameraState state = instance.currentCameraState;
        state.cameraPositionTargetExternal = state.cameraPosition;
        state.zoomTargetExternal = state.zoomCurrent;
        state.cameraRotationYTarget = state.cameraRotationY;
        state.cameraRotationXTarget = state.cameraRotationX;

        StopAnim();
    }

    #endregion

    #region Boundaries

    /// <summary>
    /// Returned by GetBounds when no instance exists: a 1000-unit cube at the origin.
    /// </summary>
    public static Bounds fallbackBounds = new Bounds(Vector3.zero, Vector3.one * 1000);
    private Bounds cameraBounds;

    public static void SetBounds(Bounds newBounds)
    {
        if (instance == null) { return; }
        instance.cameraBounds = newBounds;
    }

    public static Bounds GetBounds()
    {
        if (instance == null) { return fallbackBounds; }

        return instance.cameraBounds;
    }

    public static Vector3 GetCameraPosition()
    {
        if (instance == null) { return Vector3.zero; }

        return instance.currentCameraState.cameraPosition;
    }

    public static Vector3 GetVirtualCameraPosition()
    {
        if (instance == null) { return Vector3.zero; }

        // The action camera is preferred while it is active and enabled, then the basic camera.
        // Zero is returned when neither qualifies.
        if (instance.actionCamera != null && instance.actionCamera.isActiveAndEnabled)
        {
            return instance.actionCamera.transform.position;
        }

        if (instance.basicCamera != null && instance.basicCamera.isActiveAndEnabled)
        {
            return instance.basicCamera.transform.position;
        }

        return Vector3.zero;
    }

    public static Quaternion GetVirtualCameraRotation()
    {
        if (instance == null) { return Quaternion.identity; }

        // Same preference order as GetVirtualCameraPosition, with identity as the fallback.
        if (instance.actionCamera != null && instance.actionCamera.isActiveAndEnabled)
        {
            
            return instance.actionCamera.transform.rotation;
        }

        if (instance.basicCamera != null && instance.basicCamera.isActiveAndEnabled)
        {
            return instance.basicCamera.transform.rotation;
        }

        return Quaternion.identity;
    }

    #endregion

    #region Visibility & Cutscene Integration

    public static void SetHelperVisibility(bool visible)
    {
        if (instance == null) { return; }
        // Also toggles the game cursor, so both helpers are hidden or shown together.
        instance.lookTargetVisibilityHolder.SetActive(visible);
        GameCursorSystem.SetVisibility(visible);
    }

    public static void OnCutsceneState(bool isCutscenePlaying)
    {
        if (Application.isPlaying && instance != null)
        {
            // Deactivating the basic virtual camera also makes Execute return early until the
            // cutscene ends.
            instance.basicCamera.gameObject.SetActive(!isCutscenePlaying);
            SetHelperVisibility(!isCutscenePlaying);
        }
    }

    #endregion

    #region Cinemachine Integration

    // > Assigning actual targets to the virtual cameras
    public static void ClearTarget()
    {
        // Drops the transform target and both follow IDs, and disables the action camera with its
        // look and follow links.
        if (Application.isPlaying && instance != null)
        {
            instance.currentTarget = null;
            instance.actionCamera.enabled = false;
            instance.actionCamera.m_LookAt = null;
            instance.actionCamera.m_Follow = null;
            instance.combatUnitToFollow = IDUtility.invalidID;
            instance.overworldUnitToFollow = IDUtility.invalidID;
        }
    }

    public static void SetTarget(Vector3 target)
    {
        if (Application.isPlaying && instance != null)
        {
            if (instance.reusableTarget == null)
            {
                // One shared GameObject serves all point targets, so each call moves the same
                // transform.
                instance.reusableTarget = new GameObject("Camera_ReusableTarget").transform;
            }

            instance.reusableTarget.position = target;
            SetTarget(instance.reusableTarget);
        }
    }

    public static void SetTarget(Transform target)
    {
        if (Application.isPlaying && instance != null)
        {
            // Keeps the current zoom target when retargeting.
            SetTarget(target, instance.currentCameraState.zoomTarget);
        }
    }

    private static void SetTarget(Transform target, float zoom, bool useActionRig = false)
    {
        if (Application.isPlaying && instance != null)
        {
            if (target == null) { return; }

            instance.currentTarget = target;
            instance.currentCameraState.zoomTarget = zoom;
            // The action camera is enabled only when useActionRig is set, and both public
            // overloads leave it at false.
            instance.actionCamera.enabled = useActionRig;
            instance.actionCamera.m_LookAt = target;
            instance.actionCamera.m_Follow = target;
        }
    }
    #endregion

    public static Camera GetCamera()
    {
        if (Application.isPlaying && instance != null)
        {
            return instance.unityCamera;
        }

        return null;
    }

    // > Secondary values, for debugging and etc. Not normally used, unattended.
    public static bool GetStableMode()
    {
        return !instance.currentHeightChecking.useCameraHeightSensor;
    }

    public static void SetStableMode(bool val)
    {
        instance.currentHeightChecking.useCameraHeightSensor = !val;
    }

    public static void SetOffsetOverride(float val)
    {
        // Takes effect only while the height sensor is off.
        instance.heightOffsetOverride = val;
    }

    public static float GetOffsetOverride()
    {
        if (instance != null)
        {
            return instance.heightOffsetOverride;
        }

        return 0;
    }

    public static void SetNewGameCameraState()
    {
        // Places the camera at the player base with the overworld default yaw, pitch and zoom.
        // Nothing happens when there is no base.
        OverworldEntity entity = IDUtility.playerBaseOverworld;
        DataContainerSettingsOverworld settings = DataLinker<DataContainerSettingsOverworld>.data;

        if (entity != null)
        {
            OverrideInputs(entity.position.v, settings.cameraRotationYDefault, settings.cameraRotationXDefault, settings.zoomDefault);
            // This distance holds only until the next zoom update recomputes it from zoomCurrent.
            instance.currentCameraState.zoomDistance = settings.zoomDistanceDefault;
        }
    }

    public static float GetCurrentCameraSpeed()
    {
        // Written only inside Execute's audio block, so it stays 0 while movement sync is off.
        return instance.coreSpeedLast;
    }

    public static float GetCurrentCameraZoomDistanceNormalized()
    {
        DataBlockCameraState state = instance.currentCameraState;
        DataBlockCameraConfiguration configuration = instance.currentCameraConfiguration;
        // The ratio is not clamped. With min 20 and max 160, a distance of 90 gives 0.5, and a
        // distance outside the range gives a value outside 0..1.
        float normalized = (state.zoomDistance - configuration.zoomDistanceMin) / (configuration.zoomDistanceMax - configuration.zoomDistanceMin);
        return normalized;
    }

    // > Wrappers
    public static void OnUpdate()
    {
        // OnUpdate and OnLateUpdate are both called externally. lateTimings lets exactly one of
        // them run Execute.
        if (instance == null) { return; }
        if (instance.lateTimings) { return; }
        instance.Execute();
    }

    public static void OnLateUpdate()
    {
        if (instance == null) { return; }
        if (!instance.lateTimings) { return; }
        instance.Execute();
    }

    // > Saving and restoration support
    public static void WriteStateToBackup(ref GameCameraStateBackup backup)
    {
        // Creates the backup when null. It stores the position target, not the smoothed position,
        // together with the current zoom factor.
        if (backup == null) { backup = new GameCameraStateBackup(); }
        backup.position = GetPositionTarget();
        backup.pitch = GetRotationX();
        backup.yaw = GetRotationY();
        backup.zoomFactor = GetZoomCurrent();
        backup.zoomLimit = GetCameraZoomLimitCombat();
        backup.fov = GetCameraFieldOfView();
    }

    public static void RestoreStateFromBackup(GameCameraStateBackup backup)
    {
        if (backup == null) { return; }
        // The zoom limit and FOV are restored before OverrideInputs, so the ForceSync it triggers
        // maps zoom through the restored maximum.
        SetZoomLimitCombat(backup.zoomLimit);
        SetCameraFieldOfView(backup.fov);
        OverrideInputs(backup.position, backup.yaw, backup.pitch, backup.zoomFactor);
    }

    // Transient values
    private RaycastHit hitDown;
    private RaycastHit hitDownHard;

    // Audio
    private bool movementSyncEnabled;
    /// <summary>
    /// Last zoom factor sent to audio, compared with rough equality to suppress repeated updates.
    /// </summary>
    private float zoomForAudioLast;
    private float coreTimeLast;
    private Vector3 corePositionLast;
    private Vector3 coreVelocityLast;
    private float coreSpeedLast;
    private float coreAudioSpeedSyncLast;
    private bool coreAudioMovingLast;
}
