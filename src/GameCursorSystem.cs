/*
 * Singleton component that places the world-space cursor and animates the cursor pointer shapes
 * whenever the combat UI mode changes. Each frame, exactly one of OnUpdate and OnLateUpdate
 * (chosen by lateTimings) calls Execute, which checks the input context and then runs the jump
 * indicator step before the cursor step. The cursor target comes from the camera position on
 * gamepad or from a mouse raycast on the environment. It may be grid-snapped, is clamped
 * horizontally to map bounds, is smoothed on unscaled time, and is fed to the combat sensor.
 * OnUIModeChange captures current poses and starts a half-second tween driving AnimatePointer.
 * Static calls return early until Awake sets the instance.
 */
using System;
using System.Collections.Generic;
using Rewired;
using Shapes;
using UnityEngine;

#pragma warning disable 0649

public class GameCursorSystem : MonoBehaviour {
    #region Subclasses
    [Serializable]
    public class PointerConfig {
        public PhantomBrigade.Input.Components.CombatUIModes mode;
        public List<TransformData> transforms;
    }

    [Serializable]
    public class TransformData {
        public Vector3 position;
        /// <summary>
        /// Euler angles in degrees, converted with Quaternion.Euler when a mode change starts.
        /// </summary>
        public Vector3 rotation;
    }
    #endregion

    #region Configuration
    /// <summary>
    /// Toggled by SetVisibility and also used as the tween owner, so a new mode change can cancel
    /// the running tween.
    /// </summary>
    public GameObject cursorVisibilityHolder;

    [Space(8f)]
    public List<Transform> pointerElements;
    public List<GameCursorElement> pointerElementsNew;
    /// <summary>
    /// Used when pointerConfigs has no entry for the new mode.
    /// </summary>
    public PointerConfig pointerConfigFallback;
    public List<PointerConfig> pointerConfigsList;
    /// <summary>
    /// True runs Execute from OnLateUpdate, false from OnUpdate; the other entry point returns
    /// early.
    /// </summary>
    public bool lateTimings;

    public Transform cursorTransform;
    public Transform jumpTransform;
    /// <summary>
    /// SmoothDamp smooth times in seconds for cursor position and rotation.
    /// </summary>
    public float positionDampingTimeForCursor, rotationDampingTimeForCursor;

    // Distance used by Physics.Raycast when projecting a ray from camera against the map (so that player can aim at stuff on the ground)
    private float cursorRaycastDistance = 2100f;
    // Gridded cursor space settings
    private float gridStep = 3f;
    private float gridOffset = 1.5f;
    // Sensor position offset for height check near the player cursor
    private Vector3 collisionCheckOffset = new Vector3(0f, 1f, 0f);
    // How far to check downward for height check near the player cursor
    private float collisionCheckDistance = 6f;
    // Sensor position offset for height check near the topdown camera's center point
    private Vector3 collisionCheckOffsetTopdown = new Vector3(0f, 4f, 0f);
    // How far to check downward for height check near the topdown camera's center point
    private float collisionCheckDistanceTopdown = 1000f;
    // Rotation of the jump indicator when it's being placed via gamepad
    private Quaternion cursorRotationOnGamepad = Quaternion.LookRotation(Vector3.up);
    // All cursor position smoothing (from mouse) stops after distance passes this threshold
    private float dampingMaxSpeed = 1000f;
    #endregion

    #region State
    /// <summary>
    /// The first instance to wake keeps this; later duplicates destroy themselves in Awake.
    /// </summary>
    private static GameCursorSystem instance;
    /// <summary>
    /// OnUIModeChange ignores a mode equal to this one, so repeating a mode does not restart the
    /// animation.
    /// </summary>
    private PhantomBrigade.Input.Components.CombatUIModes modeLast;
    /// <summary>
    /// Parallel per-index lists, cleared and refilled on each mode change that has a config.
    /// </summary>
    private List<Vector3> pointerPosFrom, pointerPosTo;
    private List<Quaternion> pointerRotFrom, pointerRotTo;
    private Dictionary<PhantomBrigade.Input.Components.CombatUIModes, PointerConfig> pointerConfigs;

    /// <summary>
    /// Persists across frames: when the mouse is off screen or the ray misses, the cursor keeps
    /// damping toward the last target.
    /// </summary>
    private Vector3 positionTargetForCursor, positionDampingVelocityForCursor;
    private Quaternion rotationTargetForCursor, rotationDampingVelocityForCursor;

    private Vector2 cursorScreenPos;
    private Ray cursorRay;
    /// <summary>
    /// Updated only on a successful mouse raycast; TryGetCursorRaycastHit returns whatever was
    /// stored last.
    /// </summary>
    private RaycastHit cursorRaycastHit;

    private bool collisionCheckHasHitAbove;
    private Vector3 collisionCheckOriginTopdown;
    private RaycastHit collisionCheckInfoTopdown;
    /// <summary>
    /// Rewired player fetched in Awake for playerID 0.
    /// </summary>
    private Player player;
    private int playerID = 0;
    #endregion

    #region Initialization
    void Awake() {
        // Destroy(this) removes only this component, leaving its GameObject in place.
        if (instance != null) {
            Destroy(this);
            return;
        } else {
            instance = this;
        }

        pointerConfigs = new Dictionary<PhantomBrigade.Input.Components.CombatUIModes, PointerConfig>();
        // Keyed by mode; a later config with a mode already present is ignored.
        foreach (PointerConfig pointerConfig in pointerConfigsList) {
            if (!pointerConfigs.ContainsKey(pointerConfig.mode)) {
                pointerConfigs.Add(pointerConfig.mode, pointerConfig);
            }
        }

        // Each element's lookup follows the same first-wins rule as pointerConfigs.
        foreach (GameCursorElement gameCursorElement in pointerElementsNew) {
            gameCursorElement.statesLookup = new Dictionary<PhantomBrigade.Input.Components.CombatUIModes, GameCursorElementState>();
            foreach (GameCursorElementState gameCursorElementState in gameCursorElement.states) {
                if (!gameCursorElement.statesLookup.ContainsKey(gameCursorElementState.mode)) {
                    gameCursorElement.statesLookup.Add(gameCursorElementState.mode, gameCursorElementState);
                }
            }
        }

        // Only capacity is set; the lists stay empty until OnUIModeChange fills them.
        instance.pointerPosFrom = new List<Vector3>(pointerElements.Count);
        instance.pointerPosTo = new List<Vector3>(pointerElements.Count);
        instance.pointerRotFrom = new List<Quaternion>(pointerElements.Count);
        instance.pointerRotTo = new List<Quaternion>(pointerElements.Count);

        player = ReInput.players.GetPlayer(playerID);
        gridStep = 3f;
        gridOffset = 1.5f;
    }
    #endregion

    #region Jump Indicator Logic
    /// <summary>
    /// On the frame the right stick button is released, casts down from the camera position against
    /// the environment, shows the jump indicator at the hit and moves the camera look target there.
    /// On every other frame the indicator is hidden.
    /// </summary>
    private void UpdateGamepadJumpTransform() {
        Vector3 cameraPos = GameCameraSystem.GetCameraPosition();

        if (player.GetButtonUp(InputAction.GamepadStickRight)) {
            collisionCheckOriginTopdown = cameraPos;
            // No hit within 1000 units leaves the indicator where it was.
            if (Physics.Raycast(collisionCheckOriginTopdown, Vector3.down, out collisionCheckInfoTopdown, collisionCheckDistanceTopdown, PhantomBrigade.LayerMasks.environmentMask)) {
                jumpTransform.position = collisionCheckInfoTopdown.point;
                if (!jumpTransform.gameObject.activeSelf) {
                    jumpTransform.gameObject.SetActive(true);
                }
            }
        } else {
            if (jumpTransform.gameObject.activeSelf) {
                jumpTransform.gameObject.SetActive(false);
            }
        }

        if (player.GetButtonUp(InputAction.GamepadStickRight)) {
            collisionCheckOriginTopdown = cameraPos;
            if (Physics.Raycast(collisionCheckOriginTopdown, Vector3.down, out collisionCheckInfoTopdown, collisionCheckDistanceTopdown, PhantomBrigade.LayerMasks.environmentMask)) {
                // Keeps the camera's x and z and drops the hit height by gridOffset; a hit at y 10
                // gives a look target y of 8.5.
                GameCameraSystem.SetLookTargetPosition(new Vector3(cameraPos.x, collisionCheckInfoTopdown.point.y - gridOffset, cameraPos.z));
            }
        }
    }

    Vector3 clampedPoint;
    /// <summary>
    /// Snaps to a 3-unit lattice offset by 1.5: x 7 gives (7-1.5)/3 = 1.83, rounded to 2, so 6+1.5
    /// = 7.5; y 2 gives (2+1.5)/3 = 1.17, rounded to 1, so 3-1.5 = 1.5. Mathf.Round sends exact
    /// halves to the even integer.
    /// </summary>
    Vector3 ClampPointToGrid(Vector3 point) {
        clampedPoint = new Vector3(
            Mathf.Round((point.x - gridOffset) / gridStep) * gridStep + gridOffset,
            Mathf.Round((point.y + gridOffset) / gridStep) * gridStep - gridOffset,
            Mathf.Round((point.z - gridOffset) / gridStep) * gridStep + gridOffset);
        return clampedPoint;
    }

    /// <summary>
    /// Picks a target for the cursor, clamps it to the map bounds, smooths the cursor toward it
    /// and, in combat, copies the smoothed position into the sensor.
    /// </summary>
    void UpdateCursorPosition() {
        // While UI blocks the sensor the whole step is skipped: the cursor neither moves nor
        // updates the sensor.
        if (Contexts.sharedInstance.game.isUIObstructingSensor)
            return;

        var uiInput = Contexts.sharedInstance.input;
        bool snappingToGrid = false;
        if (uiInput.hasCombatUIMode) {
            // Grid snapping applies only while drawing a path.
            snappingToGrid = uiInput.combatUIMode.e == PhantomBrigade.Input.Components.CombatUIModes.Path_Drawing;
        }

        Bounds bounds; // of current playable map

        // On gamepad the cursor follows the camera position and is always shown.
        if (InputHelper.gamepad) {
            Vector3 cameraPos = GameCameraSystem.GetCameraPosition();
            positionTargetForCursor = snappingToGrid ? ClampPointToGrid(cameraPos) : cameraPos;
            // Forward points straight up, matching mouse mode, where forward is the surface
            // normal.
            rotationTargetForCursor = cursorRotationOnGamepad;
            if (!cursorTransform.gameObject.activeSelf) {
                cursorTransform.gameObject.SetActive(true);
            }
        } else {
            cursorScreenPos = Input.mousePosition;
            // A mouse position outside the screen leaves both the target and the cursor's
            // visibility unchanged.
            if (cursorScreenPos.x >= 0f && cursorScreenPos.x < Screen.width && cursorScreenPos.y >= 0f && cursorScreenPos.y < Screen.height) {
                cursorRay = GameCameraSystem.GetCamera().ScreenPointToRay(cursorScreenPos);
                if (Physics.Raycast(cursorRay, out cursorRaycastHit, cursorRaycastDistance, PhantomBrigade.LayerMasks.environmentMask)) {
                    positionTargetForCursor = snappingToGrid ? ClampPointToGrid(cursorRaycastHit.point) : cursorRaycastHit.point;
                    // Forward becomes the hit normal, which TryGetCursorPositionAndNormal reports
                    // back as the normal.
                    rotationTargetForCursor = Quaternion.LookRotation(cursorRaycastHit.normal);
                    if (!cursorTransform.gameObject.activeSelf) {
                        cursorTransform.gameObject.SetActive(true);
                    }
                } else {
                    // A miss hides the cursor but keeps the previous target.
                    if (cursorTransform.gameObject.activeSelf) {
                        cursorTransform.gameObject.SetActive(false);
                    }
                }
            }
        }

        bounds = GameCameraSystem.GetBounds();
        // Only x and z are clamped; with bounds x in 0 to 100, a target x of 120 becomes 100 while
        // y stays as it was.
        if (!bounds.Contains(positionTargetForCursor)) {
            var pointClamped = bounds.ClosestPoint(positionTargetForCursor);
            positionTargetForCursor = new Vector3(pointClamped.x, positionTargetForCursor.y, pointClamped.z);
        }

        // Unscaled delta time keeps the cursor moving when game time is slowed or paused; speed is
        // capped at dampingMaxSpeed units per second.
        cursorTransform.position = Vector3.SmoothDamp(cursorTransform.position, positionTargetForCursor, ref positionDampingVelocityForCursor,
            positionDampingTimeForCursor, dampingMaxSpeed, TimeCustom.unscaledDeltaTime);
        cursorTransform.rotation = UtilityQuaternion.SmoothDamp(cursorTransform.rotation, rotationTargetForCursor, ref rotationDampingVelocityForCursor,
            rotationDampingTimeForCursor, dampingMaxSpeed, TimeCustom.unscaledDeltaTime);

        // The sensor receives the smoothed cursor position, not the raw target, and only when a
        // sensor component already exists.
        if (PhantomBrigade.IDUtility.IsGameState("combat")) {
            if (Contexts.sharedInstance.combat.hasSensor) {
                Contexts.sharedInstance.combat.ReplaceSensor(cursorTransform.position);
            }
        }
    }

    /// <summary>
    /// Runs nothing unless the controller state maps to an input context and input is available in
    /// it.
    /// </summary>
    void Execute() {
        string context = GetInputActionContext();
        if (context == null || !InputHelper.IsInputAvailableInContext(context, true))
            return;
        UpdateGamepadJumpTransform();
        UpdateCursorPosition();
    }
    #endregion

    #region Initialization

    /// <summary>
    /// Runs Execute only when lateTimings is set.
    /// </summary>
    public static void OnLateUpdate() {
        if (instance == null)
            return;
        if (!instance.lateTimings)
            return;
        instance.Execute();
    }

    /// <summary>
    /// Runs Execute only when lateTimings is clear.
    /// </summary>
    public static void OnUpdate() {
        if (instance == null)
            return;
        if (instance.lateTimings)
            return;
        instance.Execute();
    }

    public static void SetVisibility(bool visible) {
        if (instance == null)
            return;
        instance.cursorVisibilityHolder.SetActive(visible);
    }

    #endregion

    #region Animations

    /// <summary>
    /// Resets the pointer to the Unit_Selection pose; does nothing if that mode is already the last
    /// one.
    /// </summary>
    public static void OnOverworldEntry() {
        OnUIModeChange(PhantomBrigade.Input.Components.CombatUIModes.Unit_Selection);
    }

    /// <summary>
    /// Starts a blended transition of all cursor shapes and pointer transforms toward the pose for
    /// the given mode.
    /// </summary>
    public static void OnUIModeChange(PhantomBrigade.Input.Components.CombatUIModes mode) {
        if (!Application.isPlaying || instance == null)
            return;
        if (instance.modeLast == mode)
            return;
        instance.modeLast = mode;

        // Starting from the shapes' current pose lets a change made mid-animation continue
        // smoothly.
        foreach (var gce in instance.pointerElementsNew) {
            if (gce.shape == null)
                continue;
            var t = gce.shape.transform;
            gce.positionFrom = t.localPosition;
            gce.rotationFrom = t.localRotation;
            gce.scaleFrom = t.localScale;
            gce.opacityFrom = gce.shape.Color.a;

            // Uses the element's state for this mode, or its fallback pose and opacity when it has
            // none.
            if (gce.statesLookup.ContainsKey(mode)) {
                var gces = gce.statesLookup[mode];
                gce.positionTo = gces.position;
                gce.rotationTo = gces.rotation;
                gce.scaleTo = gces.scale;
                gce.opacityTo = gces.opacity;
            } else {
                gce.positionTo = gce.positionFallback;
                gce.rotationTo = gce.rotationFallback;
                gce.scaleTo = gce.scaleFallback;
                gce.opacityTo = gce.opacityFallback;
            }
        }

        // When no config exists and the fallback is null, no tween starts, so element targets are
        // set but nothing moves.
        PointerConfig pc = instance.pointerConfigs.ContainsKey(mode) ? instance.pointerConfigs[mode] : instance.pointerConfigFallback;
        if (pc != null) {
            instance.pointerPosFrom.Clear();
            instance.pointerPosTo.Clear();
            instance.pointerRotFrom.Clear();
            instance.pointerRotTo.Clear();

            // Only indexes valid in both lists are added; 3 transforms for 4 pointer elements
            // yields lists of 3, and AnimatePointer then leaves pointerElements still.
            for (int i = 0; i < pc.transforms.Count; i++) {
                if (UtilityMath.IsValidIndex(i, instance.pointerElements)) {
                    var transformData = pc.transforms[i];
                    var transform = instance.pointerElements[i];
                    instance.pointerPosFrom.Add(transform.localPosition);
                    instance.pointerPosTo.Add(transformData.position);
                    instance.pointerRotFrom.Add(transform.localRotation);
                    instance.pointerRotTo.Add(Quaternion.Euler(transformData.rotation));
                }
            }

            // Cancelling first stops an older tween from writing over the new one.
            LeanTween.cancelIfTweening(instance.cursorVisibilityHolder);
            // Tweens 0 to 1 over 0.5 seconds with sine easing, ignoring time scale, passing each
            // eased value to AnimatePointer.
            var lt = LeanTween.value(instance.cursorVisibilityHolder, 0f, 1f, 0.5f);
            lt.setEase(LeanTweenType.easeInOutSine);
            lt.setOnUpdate(instance.AnimatePointer);
            lt.setIgnoreTimeScale(true);
        }
    }

    /// <summary>
    /// Value 0 is the From pose and 1 is the To pose; at 0.5 an opacity going from 0 to 1 is 0.5.
    /// </summary>
    void AnimatePointer(float value) {
        foreach (var gce in pointerElementsNew) {
            if (gce.shape == null)
                continue;
            gce.shape.Color = gce.shape.Color.WithAlpha(Mathf.Lerp(gce.opacityFrom, gce.opacityTo, value));
            var t = gce.shape.transform;
            t.localPosition = Vector3.Lerp(gce.positionFrom, gce.positionTo, value);
            t.localRotation = Quaternion.Lerp(gce.rotationFrom, gce.rotationTo, value);
            t.localScale = Vector3.Lerp(gce.scaleFrom, gce.scaleTo, value);
        }

        int listSize = pointerElements.Count;
        // The count guard keeps the per-index reads from running past the From/To lists.
        if (listSize != pointerPosFrom.Count || listSize != pointerPosTo.Count || listSize != pointerRotFrom.Count || listSize != pointerRotTo.Count) {
            return;
        }

        for (int i = 0; i < pointerElements.Count; i++) {
            Transform pointer = pointerElements[i];
            pointer.localPosition = Vector3.Lerp(pointerPosFrom[i], pointerPosTo[i], value);
            pointer.localRotation = Quaternion.Lerp(pointerRotFrom[i], pointerRotTo[i], value);
        }
    }

    #endregion

    #region Getters/Setters
    public static GameObject GetCursorVisibilityHolder() {
        if (instance == null)
            return null;
        return instance.cursorVisibilityHolder;
    }

    /// <summary>
    /// Position and forward of the cursor transform; returns true whenever the instance exists,
    /// whether or not anything was hit.
    /// </summary>
    public static bool TryGetCursorPositionAndNormal(out Vector3 position, out Vector3 normal) {
        position = default;
        normal = default;
        if (instance == null)
            return false;
        position = instance.cursorTransform.position;
        normal = instance.cursorTransform.forward;
        return true;
    }

    /// <summary>
    /// Maps the game controller state to an input context name: combat splits on whether the spawn
    /// view is entered, overworld has one context, and anything else gives null.
    /// </summary>
    private static string GetInputActionContext() {
        var cs = Contexts.sharedInstance.game.hasGameControllerStateCurrent ? Contexts.sharedInstance.game.gameControllerStateCurrent.s : null;

        if (cs == "combat") {
            if (CIViewInternalCombatSpawn.ins.IsEntered()) {
                return "CombatSpawner";
            } else {
                return "CombatMain";
            }
        } else if (cs == "overworld") {
            return "OverworldMain";
        } else {
            return null;
        }
    }

    /// <summary>
    /// Returns the last stored hit, which stays default until a mouse raycast succeeds.
    /// </summary>
    public static bool TryGetCursorRaycastHit(out RaycastHit raycastHit) {
        raycastHit = default;
        if (instance == null) {
            return false;
        } else {
            raycastHit = instance.cursorRaycastHit;
            return true;
        }
    }
    #endregion
}
