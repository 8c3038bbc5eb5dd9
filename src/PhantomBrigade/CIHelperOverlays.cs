/*
 * Maintains screen-space overlays that follow combat units, predicted collisions between unit
 * pairs, objectives and up to six off-screen hint arrows. A single component instance is stored in
 * a static field, and the other systems call its static handlers to create, refresh or remove
 * overlays. Unit overlays live in a dictionary keyed by combat entity id. They are created lazily
 * through OnUnitEligibilityChange and GetUnitOverlay, which then run every per-aspect refresh
 * (colour, tags, pilot, history, status, integrity) once. Update reorders overlay depth by camera
 * distance each frame and flushes queued status redraws. OnSimulationMode switches every anchor
 * between following in Update and following in LateUpdate/FixedUpdate.
 */
using Entitas;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Combat.Systems;

namespace PhantomBrigade
{
    using Sirenix.OdinInspector;
    using UnityEngine;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using UnityEngine.Rendering.PostProcessing;
    using Combat.View;
    using Combat;
    using Combat.View;
    using Combat.Components;
    using Data;
    using Data.UI;

    public class CIHelperOverlays : MonoBehaviour {

        /// <summary>
        /// Given the view transform of the first unit whose overlay is built while this arrow still
        /// has no target; after that it is left alone.
        /// </summary>
        [PropertySpace]
        public CIWorldArrow arrowTest;

        /// <summary>
        /// Used for ordinary units; GetUnitOverlay picks prefabUnitComposite instead for units with
        /// a composite link or the system unit class.
        /// </summary>
        [PropertySpace]
        public CIHelperOverlayUnit prefabUnit;
        public CIHelperOverlayUnit prefabUnitComposite;
        /// <summary>
        /// Start instantiates this six times under holderOffscreenHints, giving one hint slot per
        /// index.
        /// </summary>
        public CIWorldArrow prefabOffscreenHint;

        /// <summary>
        /// Parent of every unit overlay. SetVisible toggles it, and with it all unit overlays,
        /// without disabling this component.
        /// </summary>
        [ReadOnly] public Transform holderUnits;
        [ReadOnly] public Transform holderOffscreenHints;

        /// <summary>
        /// Evaluated with the 0..1 value of a two-second unscaled tween to give each off-screen
        /// hint's alpha over time.
        /// </summary>
        [PropertySpace]
        public AnimationCurve offscreenHintCurve;
        /// <summary>
        /// Camera heights between which the distant widget alpha of every unit overlay is remapped
        /// and then clamped to 0..1 in Update.
        /// </summary>
        public Vector2 widgetSwitchHeights;
        /// <summary>
        /// The farthest overlay from the camera gets this panel depth, and each nearer one gets one
        /// more, so nearer overlays draw on top.
        /// </summary>
        public int overlayBaseDepth;
        /// <summary>
        /// Keyed by combat entity id. Only Awake of the first instance creates it; entries are
        /// added in GetUnitOverlay and removed wherever an overlay is destroyed.
        /// </summary>
        public Dictionary<int, CIHelperOverlayUnit> overlays;
        /// <summary>
        /// Duration in unscaled seconds of the grow-in animation for status icons. A value of zero
        /// or less makes OnUnitStatusRedraw draw every icon at full size.
        /// </summary>
        public float statusAnimationTime = 0.5f;
        /// <summary>
        /// Exponent of the ease-out curve 1 - (1 - t)^power. With power 2 and half the time
        /// elapsed, t = 0.5 and the icon is drawn at 0.75 of its size.
        /// </summary>
        public float statusAnimationPower = 2.0f;
        /// <summary>
        /// Index-aligned with targetsOffscreenHints: arrow i always points at target transform i.
        /// Both lists are filled once in Start.
        /// </summary>
        private List<CIWorldArrow> helpersOffscreenHints;
        private List<Transform> targetsOffscreenHints;
        /// <summary>
        /// Reused every frame to avoid a new allocation; Update clears and refills it before
        /// sorting.
        /// </summary>
        private List<CIHelperOverlayUnit> overlaysSortedByDepth = new List<CIHelperOverlayUnit>();

        /// <summary>
        /// Parent for the collision overlays created in OnUnitCollisionPredicted.
        /// </summary>
        [PropertySpace]
        public Transform holderCollision;
        public CIHelperOverlayCollision overlayCollisionPrefab;
        public Transform holderObjective;
        public CIHelperOverlayObjective overlayObjectivePrefab;

        /// <summary>
        /// Arrow x offsets lerped by the squared inverse of the collision factor. The left arrow is
        /// placed at the negated value and the right one at the value.
        /// </summary>
        [PropertySpace]
        public Vector2 collisionArrowOffsets = new Vector2(-4.0f, 64.0f);
        /// <summary>
        /// Square widget size, lerped by the inverse collision factor and rounded to whole pixels.
        /// </summary>
        public Vector2 collisionWidgetOffsets = new Vector2(24.0f, 64.0f);
        /// <summary>
        /// Glow scale, lerped directly by the clamped collision factor, so the glow grows as the
        /// factor rises.
        /// </summary>
        public Vector2 collisionGlowScales = new Vector2(1.5f, 3.0f);
        /// <summary>
        /// Keyed by a pair of combat ids in the order first seen. Every lookup tries both orders,
        /// so a pair has at most one overlay whichever unit is reported first.
        /// </summary>
        private Dictionary<Vector2Int, CIHelperOverlayCollision> overlayCollisions = new Dictionary<Vector2Int, CIHelperOverlayCollision>();
        /// <summary>
        /// Objective overlays keyed by a string. ClearEverything and OnSimulationMode walk them
        /// alongside the unit and collision overlays.
        /// </summary>
        private Dictionary<string, CIHelperOverlayObjective> overlayObjectives = new Dictionary<string, CIHelperOverlayObjective>();

        [PropertySpace]
        public float statusAlphaBuildup = 0.7f;
        /// <summary>
        /// Alpha applied to status colours for the base tile and the start colour of stacked
        /// backing tiles.
        /// </summary>
        public float statusAlphaFull = 1.0f;
        /// <summary>
        /// Colour that stacked backing tiles fade toward; statusColorInterpolation scales how far
        /// they go.
        /// </summary>
        public Color statusColorFaded = Color.gray.WithAlpha(0.8f);
        public float statusColorInterpolation = 0.5f;
        /// <summary>
        /// Last mode passed to OnSimulationMode, kept readable by other code.
        /// </summary>
        public static bool simulationModeLast = false;

        /// <summary>
        /// First instance to wake. Most static handlers dereference it without a null check, so
        /// they must not run before Awake.
        /// </summary>
        private static CIHelperOverlays ins;
        /// <summary>
        /// Created once in Awake. All anchor target GameObjects made here are parented to it,
        /// outside the UI hierarchy, which is why they are destroyed separately from their
        /// overlays.
        /// </summary>
        public static Transform targetHolder;

        /// <summary>
        /// Last modifier state seen by OnModifierUpdate. While true, hover callbacks return early
        /// and hover-only distant widgets are forced to full alpha.
        /// </summary>
        private bool modifierLast;
        /// <summary>
        /// Combat ids whose status icons need rebuilding. Being a set, it merges repeated requests
        /// within a frame into one redraw, which Update performs.
        /// </summary>
        private static HashSet<int> statusRedrawRequests = new HashSet<int>();
        /// <summary>
        /// Shared by OnHistoryRefresh for both summary labels; it is cleared before each use, so
        /// the method must not be re-entered while building.
        /// </summary>
        private static StringBuilder sb = new StringBuilder();

        /// <summary>
        /// The first instance becomes the singleton. A later instance returns before creating its
        /// own dictionary or touching the shared static fields.
        /// </summary>
        private void Awake () {

            if (ins != null) { return; }

            overlays = new Dictionary<int, CIHelperOverlayUnit>();
            ins = this;
            targetHolder = new GameObject("OverlayTargets").transform;
        }

        /// <summary>
        /// Builds six hint slots, each an arrow bound to its own empty target transform under
        /// targetHolder. Requests later only move the target and replay the fade, so nothing is
        /// allocated per request.
        /// </summary>
        private void Start () {

            helpersOffscreenHints = new List<CIWorldArrow>();
            targetsOffscreenHints = new List<Transform>();
            for (int i = 0; i < 6; i++) {
                Transform newTarget = new GameObject(string.Format("OffscreenHintTarget_{0}", i)).transform;
                newTarget.parent = targetHolder;
                targetsOffscreenHints.Add(newTarget);
                // Uses ins rather than this, so it relies on Awake having set ins.
                var newHint = UIHelper.CreateUIObject(prefabOffscreenHint, ins.holderOffscreenHints);
                newHint.gameObject.name = string.Format("OffscreenHint_{0}", i);
                newHint.gameObject.SetActive(false);
                newHint.target = newTarget;
                helpersOffscreenHints.Add(newHint);
            }
        }

        /// <summary>
        /// Runs only in the combat game state and only when overlays exist. It sets the distant
        /// widget alpha, sorts overlays back to front by squared camera distance, and then flushes
        /// queued status redraws.
        /// </summary>
        public void Update () {

            if (!gameObject.activeInHierarchy || overlays.Count == 0 || !IDUtility.IsGameState("combat")) { return; }

            Vector3 cameraPosition = GameCameraSystem.GetVirtualCameraPosition();

            float heightDistant = widgetSwitchHeights.x;
            float heightClose = widgetSwitchHeights.y;
            // Camera height becomes a 0..1 factor between the two switch heights; the clamp keeps
            // the alpha in range when the camera is above or below both heights.
            float heightFactor = Mathf.Clamp01(UtilityMath.RemapTo01(cameraPosition.y, heightDistant, heightClose));

            overlaysSortedByDepth.Clear();

            // Fade out and calculate distances
            foreach (var kvp in overlays) {

                CIHelperOverlayUnit overlay = kvp.Value;
                // Overlays flagged to show the icon on hover stay fully opaque while the modifier
                // is held, whatever the camera height.
                overlay.widgetDistant.alpha = overlay.showIconOnHover && modifierLast ? 1f : heightFactor;

                Vector3 position = overlay.anchor.target.position;
                // Squared distance avoids a square root and gives the same ordering as real
                // distance.
                float distance = Vector3.SqrMagnitude(cameraPosition - position);
                overlay.distanceSqr = distance;
                overlaysSortedByDepth.Add(overlay);
            }

            // Sort by distance
            overlaysSortedByDepth.Sort((x, y) => y.distanceSqr.CompareTo(x.distanceSqr));

            // Apply sorting
            for (int i = 0, c = overlaysSortedByDepth.Count; i < c; i++) {
                CIHelperOverlayUnit overlay = overlaysSortedByDepth[i];
                overlay.panel.depth = overlayBaseDepth + i;
            }

            // Done after sorting so that redrawn status sprites belong to overlays whose depth has
            // already been set this frame.
            UpdateStatusRedrawRequests();
        }

        /// <summary>
        /// Destroys every unit, collision and objective overlay with its anchor target. The
        /// dictionaries are cleared only after the loops, because removing entries inside a foreach
        /// would throw.
        /// </summary>
        public static void ClearEverything () {
            foreach (var kvp in ins.overlays) {
                var unitOverlay = kvp.Value;
                // Anchor targets live under targetHolder, not under the overlay, so destroying the
                // overlay alone would leave them behind.
                if (unitOverlay.anchor.target != null) {
                    Destroy(unitOverlay.anchor.target.gameObject);
                }
                Destroy(unitOverlay.gameObject);
            }

            foreach (var kvp in ins.overlayCollisions) {
                var collisionOverlay = kvp.Value;
                if (collisionOverlay.anchor.target != null) {
                    Destroy(collisionOverlay.anchor.target.gameObject);
                }
                Destroy(collisionOverlay.gameObject);
            }

            foreach (var kvp in ins.overlayObjectives) {
                var overlayObjective = kvp.Value;
                if (overlayObjective.anchor.target != null) {
                    Destroy(overlayObjective.anchor.target.gameObject);
                }
                Destroy(overlayObjective.gameObject);
            }

            ins.overlays.Clear();
            ins.overlayCollisions.Clear();
            ins.overlayObjectives.Clear();
        }
        
        public static void OnSimulationStart () {
            OnSimulationMode(true);
        }

        public static void OnSimulationEnd () {
            OnSimulationMode(false);
        }

        /// <summary>
        /// While simulating, anchors follow their targets in Update; otherwise they follow in
        /// LateUpdate and FixedUpdate. The targeting marker anchor is switched together with every
        /// overlay anchor.
        /// </summary>
        private static void OnSimulationMode (bool simulationMode) {
            simulationModeLast = simulationMode;

            bool moveOnUpdate = simulationMode;
            bool moveOnLateUpdate = !simulationMode;
            bool moveOnFixedUpdate = !simulationMode;

            SetAnchorMode(CIViewCombatMarkerTargeting.ins.anchor, moveOnUpdate, moveOnLateUpdate, moveOnFixedUpdate);
            foreach (var kvp in ins.overlays) {
                var unitOverlay = kvp.Value;
                SetAnchorMode(unitOverlay.anchor, moveOnUpdate, moveOnLateUpdate, moveOnFixedUpdate);
            }
            foreach (var kvp in ins.overlayCollisions) {
                var collisionOverlay = kvp.Value;
                SetAnchorMode(collisionOverlay.anchor, moveOnUpdate, moveOnLateUpdate, moveOnFixedUpdate);
            }
            foreach (var kvp in ins.overlayObjectives) {
                var overlayObjective = kvp.Value;
                SetAnchorMode(overlayObjective.anchor, moveOnUpdate, moveOnLateUpdate, moveOnFixedUpdate);
            }

            // Hides all collision overlays on both simulation start and end, so predictions from
            // the previous phase do not stay on screen.
            OnUnitCollisionsEnd();
        }

        private static void SetAnchorMode (CIWorldAnchor anchor, bool moveOnUpdate, bool moveOnLateUpdate, bool moveOnFixedUpdate) {
            anchor. moveOnUpdate = moveOnUpdate;
            anchor.  moveOnFixedUpdate = moveOnFixedUpdate;
            anchor.   moveOnLateUpdate = moveOnLateUpdate;
        }

        /// <summary>
        /// Acts only when the modifier state changes. It then forces or releases the hover look on
        /// every unit overlay button.
        /// </summary>
        public static void OnModifierUpdate (bool modifier) {
            if (ins == null || modifier == ins.modifierLast) { return; }
            ins.modifierLast = modifier;
            foreach (var kvp in ins.overlays) {
                var overlay = kvp.Value;
                overlay.button.SetHoverOverride(modifier, true);
            }
        }

        /// <summary>
        /// Maps the persistent unit to its combat id, because overlays are keyed by combat id. A
        /// unit with no linked combat entity has nothing to remove.
        /// </summary>
        public static void OnUnitDestroyed (PersistentEntity unitPersistent) {
            if (!Application.isPlaying || ins == null) { return; }
            CombatEntity unitCombat = unitPersistent.GetLinkedCombatEntity();
            if (unitCombat == null) {
                return;
            }

            int id = unitCombat.id.id;
            if (ins.overlays.ContainsKey(id)) {
                CIHelperOverlayUnit overlay = ins.overlays[id];

                if (overlay.anchor.target != null) {
                    Destroy(overlay.anchor.target.gameObject);
                }

                Destroy(overlay.gameObject);
                ins.overlays.Remove(id);
            }
        }
        
        /// <summary>
        /// A wreck is handled as a crash refresh, which re-evaluates the crash widget and hides it
        /// once the unit no longer counts as active.
        /// </summary>
        public static void OnUnitWrecked (CombatEntity unitCombat) {
            OnUnitCrashing(unitCombat);
        }

        /// <summary>
        /// Hides each overlay's non-replayed part while replay is on and shows it again when replay
        /// ends. Overlays lacking that holder are skipped.
        /// </summary>
        public static void OnReplayEnabled (bool replayEnabled) {
            if (ins == null || ins.overlays == null) { return; }
            foreach (var kvp in ins.overlays) {
                var uiOverlay = kvp.Value;
                if (uiOverlay == null || uiOverlay.holderNonReplayed == null) { continue; }
                uiOverlay.holderNonReplayed.SetActive(!replayEnabled);
            }
        }

        /// <summary>
        /// Composite units are skipped. The crash widget is shown only while the unit is crashing
        /// and still active by the scenario checks.
        /// </summary>
        public static void OnUnitCrashing (CombatEntity unitCombat) {

            if (unitCombat == null || unitCombat.hasUnitCompositeLink) { return; }
            int id = unitCombat.id.id;

            if (!ins.overlays.ContainsKey(id)) { return; }
            CIHelperOverlayUnit overlay = ins.overlays[id];

            if (overlay.widgetCrash != null) {
                PersistentEntity unitPersistent = unitCombat.GetLinkedPersistentEntity();
                bool crashing = unitCombat.isCrashing && ScenarioUtility.IsUnitActive(unitPersistent, unitCombat, true, true, true);
                overlay.widgetCrash.gameObject.SetActive(crashing);
            }
        }

        /// <summary>
        /// Toggles the priority widget, recolours the overlay, since being tagged can switch an
        /// enemy to the objective tint, and finally re-checks eligibility. The eligibility check
        /// comes last because it may destroy this overlay.
        /// </summary>
        public static void OnUnitTagChange (CombatEntity unitCombat) {
            if (unitCombat == null) { return; }

            int id = unitCombat.id.id;
            if (!ins.overlays.ContainsKey(id)) { return; }
            CIHelperOverlayUnit overlay = ins.overlays[id];

            bool tagged = ScenarioUtility.IsUnitTagDisplayed(unitCombat);
            overlay.widgetPriority.gameObject.SetActive(tagged);

            OnUnitColorChange(unitCombat);
            OnUnitEligibilityChange(unitCombat.GetLinkedPersistentEntity());
        }

        /// <summary>
        /// Refreshes only the priority widget of every overlay; it does not recolour overlays.
        /// </summary>
        public static void OnUnitTagDisplayChanges () {
            if (ins == null || ins.overlays == null) { return; }

            foreach (var kvp in ins.overlays) {

                int combatID = kvp.Key;
                CombatEntity unitCombat = combatID.GetCombatEntity();

                CIHelperOverlayUnit uiOverlay = kvp.Value;
                bool tagged = ScenarioUtility.IsUnitTagDisplayed(unitCombat);
                uiOverlay.widgetPriority.gameObject.SetActive(tagged);
            }
        }

        /// <summary>
        /// The set is cleared only after the loop, because changing it while enumerating would
        /// throw. Ids whose overlay has gone are ignored by the redraw.
        /// </summary>
        private static void UpdateStatusRedrawRequests () {
            if (statusRedrawRequests == null || statusRedrawRequests.Count == 0) { return; }

            foreach (var combatID in statusRedrawRequests) {
                CombatEntity unitCombat = combatID.GetCombatEntity();
                OnUnitStatusRedraw(unitCombat);
            }

            statusRedrawRequests.Clear();
        }

        /// <summary>
        /// Destroyed or id-less units are ignored. With instant the icons are rebuilt at once;
        /// otherwise the id is queued and rebuilt in the next Update.
        /// </summary>
        public static void OnUnitStatusChange (CombatEntity unitCombat, bool instant = false) {
            if (unitCombat == null || unitCombat.isDestroyed || !unitCombat.hasId) { return; }
            
            if (instant) {
                OnUnitStatusRedraw(unitCombat);
                return;
            }

            int id = unitCombat.id.id;
            if (!statusRedrawRequests.Contains(id)) {
                statusRedrawRequests.Add(id);
            }
        }

        /// <summary>
        /// Rebuilds the status sprite row from scratch. Grouped status states are drawn first, in
        /// reverse list order, then buildups in dictionary order. Each entry takes one slot 46
        /// pixels wide and 30 depth units deep, and its layers sit inside that range: stacked backs
        /// just below, base at +0, countdown rings at +10 and +11, icon at +12 and buildup
        /// highlight at +13. For example, slot 2 sits at x 92 with depth 60.
        /// </summary>
        private static void OnUnitStatusRedraw (CombatEntity unitCombat) {
            if (unitCombat == null) { return; }

            int id = unitCombat.id.id;
            if (!ins.overlays.ContainsKey(id)) { return; }
            CIHelperOverlayUnit overlay = ins.overlays[id];

            float animationTime = ins.statusAnimationTime;
            float animationPower = ins.statusAnimationPower;

            bool redrawFully = animationTime <= 0f;

            List<UnitStatusStateGroup> statusStatesGrouped = UnitStatusUtility.GetStatusStatesGrouped(unitCombat, true);
            bool statusFull = statusStatesGrouped != null && statusStatesGrouped.Count > 0;
            Dictionary<string, UnitStatusBuildup> buildups = unitCombat.hasUnitStatusBuildups ? unitCombat.unitStatusBuildups.s : null;
            bool buildupPresent = buildups != null && buildups.Count > 0;
            bool statusPresent = statusFull || buildupPresent;
            
            // The widget shows whenever there is at least one status or buildup. SetActive is
            // called only on a change.
            if (overlay.widgetStatus.gameObject.activeSelf != statusPresent) {
                overlay.widgetStatus.gameObject.SetActive(statusPresent);
            }
            
            if (statusPresent) {

                overlay.spriteCollectionStatus.Clear();

                CombatContext combatContext = Contexts.sharedInstance.combat;
                // Countdown rings use simulation time, while the grow-in animation below uses
                // unscaled real time since the state started.
                float time = combatContext.hasSimulationTime ? combatContext.simulationTime.f : 0f;
                int positionInRow = 0;
                
                if (statusFull) {

                    for (int j = statusStatesGrouped.Count - 1; j >= 0; j--) {

                        UnitStatusStateGroup statusGroup = statusStatesGrouped[j];
                        UnitStatusState state = statusGroup.stateFirst;

                        DataContainerUnitStatus unitStatusData = state.definition;
                        if (unitStatusData == null) { continue; }

                        int statusDepth = (positionInRow * 30);
                        float statusOffset = positionInRow * 46;

                        double timeFromStart = Time.unscaledTimeAsDouble - state.timeOnStartUnscaled;
                        float animationFactor = 1f;

                        // Status size and offset
                        float sizeIconNormal = 32f;
                        float sizeOuterNormal = 48f;
                        float sizeOuterInitial = 56f;

                        Vector2 initialOffset = Vector2.zero;

                        if (!redrawFully) {
                            // Each icon grows from zero and slides in from an offset of (56, 56)
                            // as the eased factor goes from 0 to 1. At factor 0.75 it is drawn at
                            // 0.75 size, offset by (14, 14).
                            animationFactor = Mathf.Clamp01((float) timeFromStart / animationTime);
                            animationFactor = 1f - Mathf.Pow(1f - animationFactor, animationPower);

                            sizeIconNormal *= animationFactor;
                            sizeOuterNormal *= animationFactor;
                            sizeOuterInitial *= animationFactor;
                            initialOffset = new Vector2(56f, 56f) * (1f - animationFactor);
                        }

                        // Status extras (to the back)
                        if (statusGroup.count > 1) {
                            // Shows at most two extra backs however many stacks there are. For a
                            // count of 5, extraCount is 3. For k = 2 the back is raised 16 pixels
                            // and lerped by 2/2 × interpolation toward the faded colour; for k = 1
                            // it is raised 8 pixels and lerped by half that.
                            int extraCount = Mathf.Min(statusGroup.count, 3);
                            for (int k = extraCount - 1; k >= 1; k--) {
                                float factorExtra = (float) k / (extraCount - 1);
                                Color colorExtra =
                                    Color.Lerp(unitStatusData.color.WithAlpha(ins.statusAlphaFull), ins.statusColorFaded, factorExtra * ins.statusColorInterpolation);
                                overlay.spriteCollectionStatus.AddSprite(
                                    statusDepth - k,
                                    "s_icon_overlay_bg_01",
                                    new Vector2(statusOffset, k * 8) + initialOffset,
                                    sizeOuterNormal,
                                    sizeOuterNormal,
                                    colorExtra);
                            }
                        }

                        // Status base
                        overlay.spriteCollectionStatus.AddSprite(
                            positionInRow * 30,
                            "s_icon_overlay_bg_01",
                            new Vector2(statusOffset, 0f) + initialOffset,
                            sizeOuterNormal,
                            sizeOuterNormal,
                            unitStatusData.color.WithAlpha(ins.statusAlphaFull));

                        // Status countdown
                        if (state.durationFull > 0) {
                            // Remaining fraction of the duration. For a duration of 10 that
                            // started at time 4, at time 7 the fill is 1 - 3/10 = 0.7. A black
                            // full ring is drawn first as the backing, and the coloured radial
                            // fill sits above it.
                            float timeElapsed = time - state.timeOnStart;
                            float fill = 1f - timeElapsed / state.durationFull;
                            overlay.spriteCollectionStatus.AddSprite(
                                statusDepth + 10,
                                "s_circle_corner_40_2px",
                                new Vector2(statusOffset - 3f, -3f) + initialOffset,
                                sizeOuterNormal,
                                sizeOuterInitial,
                                Color.black.WithAlpha(0.97f),
                                new Vector2(0.5f, 0.5f),
                                135.0f,
                                flip: UIBasicSprite.Flip.Vertically);
                            overlay.spriteCollectionStatus.AddSprite(
                                statusDepth + 11,
                                "s_circle_corner_40_2px",
                                new Vector2(statusOffset - 3f, -3f) + initialOffset,
                                sizeOuterNormal,
                                sizeOuterInitial,
                                unitStatusData.colorHighlight,
                                new Vector2(0.5f, 0.5f),
                                135.0f,
                                UIBasicSprite.Type.Filled,
                                UIBasicSprite.Flip.Vertically,
                                fill,
                                UIBasicSprite.FillDirection.Radial360,
                                true);
                        }

                        // Status icon
                        overlay.spriteCollectionStatus.AddSprite(
                            statusDepth + 12,
                            unitStatusData.icon,
                            new Vector2(statusOffset, 0f) + initialOffset,
                            sizeIconNormal,
                            sizeIconNormal,
                            unitStatusData.colorHighlightMax);

                        positionInRow++;
                    }
                }

                if (buildupPresent) {

                    foreach (var kvp in buildups) {

                        UnitStatusBuildup buildup = kvp.Value;

                        DataContainerUnitStatus unitStatusData = buildup.definition;
                        if (unitStatusData == null) { continue; }
                        
                        int statusDepth = (positionInRow * 30);
                        float statusOffset = positionInRow * 46;

                        double timeFromStart = Time.unscaledTimeAsDouble - buildup.timeOnStartUnscaled;
                        float animationFactor = 1f;

                        // Status size and offset
                        float sizeIconNormal = 32f;
                        float sizeOuterNormal = 48f;
                        float sizeOuterInitial = 56f;

                        Vector2 initialOffset = Vector2.zero;

                        if (!redrawFully) {
                            animationFactor = Mathf.Clamp01((float) timeFromStart / animationTime);
                            animationFactor = 1f - Mathf.Pow(1f - animationFactor, animationPower);

                            sizeIconNormal *= animationFactor;
                            sizeOuterNormal *= animationFactor;
                            sizeOuterInitial *= animationFactor;
                            initialOffset = new Vector2(56f, 56f) * (1f - animationFactor);
                        }

                        // Additional calculations
                        float buildupApplicationThreshold = buildup.applicationThreshold;
                        // Progress toward applying the status, clamped to 0..1. For amount 30 and
                        // threshold 60 the fill is 0.5, the alpha 0.875 and the grey-to-status
                        // colour lerp 0.5.
                        float buildupFill = Mathf.Clamp01(buildup.amount / buildupApplicationThreshold);
                        float buildupAlpha = Mathf.Clamp01(0.75f + buildupFill * 0.25f);
                        

                        // Status base
                        overlay.spriteCollectionStatus.AddSprite(
                            statusDepth,
                            "s_icon_overlay_bg_01_outline",
                            new Vector2(statusOffset, 0f) + initialOffset,
                            sizeOuterNormal,
                            sizeOuterNormal,
                            Color.Lerp(Color.gray, unitStatusData.color, 0.25f + buildupFill * 0.50f).WithAlpha(buildupAlpha));

                        // Status countdown
                        overlay.spriteCollectionStatus.AddSprite(
                            statusDepth + 10,
                            "s_circle_corner_40_2px",
                            new Vector2(statusOffset - 3f, -3f) + initialOffset,
                            sizeOuterNormal,
                            sizeOuterInitial,
                            Color.black.WithAlpha(0.97f),
                            new Vector2(0.5f, 0.5f),
                            135.0f,
                            flip: UIBasicSprite.Flip.Vertically);
                        // For buildups the radial ring shows the buildup fill instead of the
                        // remaining time.
                        overlay.spriteCollectionStatus.AddSprite(
                            statusDepth + 11,
                            "s_circle_corner_40_2px",
                            new Vector2(statusOffset - 3f, -3f) + initialOffset,
                            sizeOuterNormal,
                            sizeOuterInitial,
                            unitStatusData.colorHighlight,
                            new Vector2(0.5f, 0.5f),
                            135.0f,
                            UIBasicSprite.Type.Filled,
                            UIBasicSprite.Flip.Vertically,
                            buildupFill,
                            UIBasicSprite.FillDirection.Radial360,
                            true);

                        // Status icon
                        overlay.spriteCollectionStatus.AddSprite(
                            statusDepth + 12,
                            unitStatusData.icon,
                            new Vector2(statusOffset, 0f) + initialOffset,
                            sizeIconNormal,
                            sizeIconNormal,
                            Color.black.WithAlpha(0.99f));

                        // Status icon highlight
                        overlay.spriteCollectionStatus.AddSprite(
                            statusDepth + 13,
                            unitStatusData.icon,
                            new Vector2(statusOffset, 0f) + initialOffset,
                            sizeIconNormal,
                            sizeIconNormal,
                            unitStatusData.colorHighlight,
                            new Vector2(0.5f, 0.5f),
                            0.0f,
                            UIBasicSprite.Type.Filled,
                            UIBasicSprite.Flip.Nothing,
                            buildupFill,
                            UIBasicSprite.FillDirection.Vertical);

                        positionInRow++;
                    }

                }

            }

        }

        /// <summary>
        /// Hides every collision overlay by zero alpha while keeping it in the dictionary, so the
        /// same pair reuses it on the next prediction.
        /// </summary>
        public static void OnUnitCollisionsEnd () {
            foreach (var kvp in ins.overlayCollisions) {
                var overlay = kvp.Value;
                overlay.panel.alpha = 0f;
            }
        }

        /// <summary>
        /// Finds the pair's overlay under either id order and hides it. A pair that was never
        /// predicted is ignored.
        /// </summary>
        public static void OnUnitCollisionEnd (int unitIDPrimary, int unitIDSecondary) {
            Vector2Int key = new Vector2Int(unitIDPrimary, unitIDSecondary);
            Vector2Int keyReversed = new Vector2Int(unitIDSecondary, unitIDPrimary);
            CIHelperOverlayCollision overlay = null;

            if (!ins.overlayCollisions.TryGetValue(key, out overlay) && !ins.overlayCollisions.TryGetValue(keyReversed, out overlay)) {
                return;
            }

            overlay.panel.alpha = 0f;
        }

        /// <summary>
        /// Gets or creates the pair's overlay, moves its anchor target to the midpoint and animates
        /// it from the clamped factor. At factor 0.5 with the default vectors: alpha 0.75, arrows
        /// at ±13, widget 44 pixels and glow scale 2.25. At factor 0 the alpha is 0; at factor 1
        /// the alpha is 1, the arrows sit at ∓4, the widget is 24 and the glow 3.
        /// </summary>
        public static void OnUnitCollisionPredicted (int unitIDPrimary, int unitIDSecondary, Vector3 midpoint, float distance, float factorClamped) {
            Vector2Int key = new Vector2Int(unitIDPrimary, unitIDSecondary);
            Vector2Int keyReversed = new Vector2Int(unitIDSecondary, unitIDPrimary);
            CIHelperOverlayCollision newOverlay = null;

            if (!ins.overlayCollisions.TryGetValue(key, out newOverlay) && !ins.overlayCollisions.TryGetValue(keyReversed, out newOverlay)) {

                newOverlay = UIHelper.CreateUIObject(ins.overlayCollisionPrefab, ins.holderCollision);
                newOverlay.name = string.Format("Collision_{0}-{1}", unitIDPrimary, unitIDSecondary);
                // Stored under the order of this first call, so later calls with the ids swapped
                // find it through the reversed key.
                ins.overlayCollisions.Add(new Vector2Int(unitIDPrimary, unitIDSecondary), newOverlay);

                if (newOverlay.anchor.target == null) {
                    newOverlay.anchor.target = new GameObject(newOverlay.name + "_Target").transform;
                    newOverlay.anchor.target.parent = targetHolder;
                }

                // New collision overlays start in the non-simulation follow mode, whatever the
                // current mode.
                SetAnchorMode(newOverlay.anchor, false, true, true);
            }

            float factorStep = Mathf.Clamp01(factorClamped);
            float factorStepInverted = 1f - factorStep;
            // Squaring the inverse makes the fade-in fast near factor 1 and slow near 0.
            float factorGlowAppearance = Mathf.Pow(factorStepInverted, 2f);
            float factorGlowAppearanceInverted = 1f - factorGlowAppearance;

            // Interpolate values
            float offsetArrow = Mathf.Lerp(ins.collisionArrowOffsets.x, ins.collisionArrowOffsets.y, factorGlowAppearance);
            int offsetWidget = Mathf.RoundToInt(Mathf.Lerp(ins.collisionWidgetOffsets.x, ins.collisionWidgetOffsets.y, factorStepInverted));
            float scaleGlow = Mathf.Lerp(ins.collisionGlowScales.x, ins.collisionGlowScales.y, factorStep);

            // Texts
            newOverlay.anchor.target.position = midpoint;
            newOverlay.panel.alpha = factorGlowAppearanceInverted;

            newOverlay.elementLeft.SetPositionLocalX(-offsetArrow);
            newOverlay.elementRight.SetPositionLocalX(offsetArrow);
            newOverlay.widgetScaled.SetDimensions(offsetWidget, offsetWidget);
            newOverlay.elementGlow.localScale = Vector3.one * scaleGlow;

            // The distance label is rounded to whole units followed by the localised metres
            // postfix.
            string textPostfix = Txt.Get("ui_combat", "unit_postfix_meters", false);
            string textDistance = $"{Mathf.RoundToInt(distance)} {textPostfix}";

            newOverlay.labelDistance.text = textDistance;
        }

        /// <summary>
        /// Requires a deployed persistent unit that is neither destroyed nor wrecked, and a combat
        /// entity that is not destroyed, not hidden and not tagged untargetable. Any null entity
        /// fails the check.
        /// </summary>
        public static bool IsUnitUsableForOverlay (PersistentEntity unitPersistent, CombatEntity unitCombat) {
            if (unitPersistent == null || unitPersistent.isDestroyed || !unitPersistent.isUnitDeployed || unitPersistent.isWrecked) {
                return false; }
            if (unitCombat == null || unitCombat.isDestroyed || unitCombat.IsUnitTagged("flag_untargetable")) {
                return false; }
            if (unitCombat.isHidden) { return false; }
            return true;
        }

        /// <summary>
        /// Resolves the combat entity and defers to the full overload.
        /// </summary>
        private static CIHelperOverlayUnit GetUnitOverlay (PersistentEntity unitPersistent, bool createIfMissing) {
            CombatEntity unitCombat = unitPersistent.GetLinkedCombatEntity();
            return GetUnitOverlay(unitPersistent, unitCombat, createIfMissing);
        }

        /// <summary>
        /// Chooses a tint key. Friendly controllable units get allied when shown as disposable and
        /// friendly otherwise. Friendly uncontrollable units get locked with saturation 0.
        /// Non-friendly tagged units get the objective tint, and all others get the enemy tint.
        /// Only the hue of the data colour is kept, with brightness forced to 1, so locked units
        /// come out grey.
        /// </summary>
        public static void OnUnitColorChange (CombatEntity unitCombat) {
            if (unitCombat == null) { return; }

            int id = unitCombat.id.id;
            if (!ins.overlays.ContainsKey(id)) { return; }

            PersistentEntity unitPersistent = unitCombat.GetLinkedPersistentEntity();
            if (unitPersistent == null) { return; }

            CIHelperOverlayUnit uiOverlay = ins.overlays[id];

            bool friendly = CombatUIUtility.IsUnitFriendly(unitPersistent);
            bool controllable = unitCombat.isPlayerControllable;
            bool displayedAsDisposable = ScenarioUtility.IsUnitDisplayedAsDisposable(unitPersistent);

            string colorKey = "unitOverlayTintEnemy";
            float saturation = 1f;
            if (friendly) {
                if (controllable) {
                    if (displayedAsDisposable) {
                        colorKey = "unitOverlayTintAllied";
                    } else {
                        colorKey = "unitOverlayTintFriendly";
                    }
                } else {
                    colorKey = "unitOverlayTintLocked";
                    saturation = 0f;
                }
            } else if (ScenarioUtility.IsUnitTagDisplayed(unitCombat)) {
                colorKey = "unitOverlayTintObjective";
            }
            
            Color color = DataHelperUI.GetColor(colorKey);
            float hue = new HSBColor(color).h;

            if (uiOverlay.friendlyHint != null) {
                uiOverlay.friendlyHint.gameObject.SetActive(friendly);
            }
            uiOverlay.button.OverrideHueSaturation(new HSBColor(hue, saturation, 1f).ToColor(), false);
        }

        /// <summary>
        /// Returns the existing overlay, or null when absent and creation is not requested;
        /// otherwise it builds a new overlay and fills it. The overlay is added to the dictionary
        /// before any refresh is called, because each refresher looks itself up there and returns
        /// early if the id is missing.
        /// </summary>
        private static CIHelperOverlayUnit GetUnitOverlay (PersistentEntity unitPersistent, CombatEntity unitCombat, bool createIfMissing) {

            int unitID = unitCombat.id.id;
            if (ins.overlays.TryGetValue(unitID, out CIHelperOverlayUnit newOverlay)) {
                return newOverlay;
            }

            if (!createIfMissing) { return null; }

            bool isComposite = unitCombat.hasUnitCompositeLink || unitPersistent.dataKeyUnitClass.s == UnitClassKeys.system;
            CIHelperOverlayUnit prefabOverlay = isComposite ? ins.prefabUnitComposite : ins.prefabUnit;
            newOverlay = UIHelper.CreateUIObject(prefabOverlay, ins.holderUnits);
            newOverlay.name = unitPersistent.nameInternal.s;
            ins.overlays.Add(unitID, newOverlay);

            OnUnitColorChange(unitCombat);

            // Each callback carries this unit's combat id, so the shared hover handlers know which
            // unit was hovered.
            newOverlay.button.callbackOnHoverStart = new UICallback(OnUnitHoverStart, unitID);
            newOverlay.button.callbackOnHoverEnd = new UICallback(OnUnitHoverEnd, unitID);

            newOverlay.linksPerSocket = new Dictionary<string, CIHelperOverlayUnit.LinkForSocket>();
            
            // Indexes the serialized links by socket and hides their bars until the integrity
            // refresh below. A duplicate socket in the prefab would make Add throw.
            for (int i = 0; i < newOverlay.links.Count; i++) {
                var link = newOverlay.links[i];
                link.barIntegrity.gameObject.SetActive(false);
                newOverlay.linksPerSocket.Add(link.socket, link);
            }

            if (ins.arrowTest.target == null) {
                CombatEntity unitTest = Contexts.sharedInstance.combat.GetEntityWithId(unitID);
                if (unitTest != null && unitTest.hasMechAnimationView) {
                    CombatMechAnimationView unitTestView = unitTest.mechAnimationView.view;
                    if (unitTestView != null) {
                        ins.arrowTest.target = unitTestView.transform;
                    }
                }
            }

            if (newOverlay.anchor.target == null) {
                newOverlay.anchor.target = new GameObject(unitCombat.ToLog() + "_UI_Anchor").transform;
                newOverlay.anchor.target.transform.parent = targetHolder;
            }

            // Both equipment sprites are given the same x offset, equal to minus half of (first
            // sprite width - second sprite width). With widths 40 and 24 the offset is -8; with
            // only the first visible at width 32 it is -16.
            if (newOverlay.spriteEquipmentPrimary != null && newOverlay.spriteEquipmentSecondary != null) {
                
                DataHelperStats.GetEquipmentUIData(unitPersistent, out bool primaryVisible, out string primarySlot, out string primaryIcon, out bool secondaryVisible, out string secondarySlot, out string secondaryIcon);

                int offsetX = 0;
                newOverlay.spriteEquipmentPrimary.enabled = secondaryVisible;
                if (secondaryVisible) {
                    newOverlay.spriteEquipmentPrimary.spriteName = secondaryIcon;
                    newOverlay.spriteEquipmentPrimary.MakePixelPerfect();
                    offsetX += newOverlay.spriteEquipmentPrimary.width;
                }
                newOverlay.spriteEquipmentSecondary.enabled = primaryVisible;
                if (primaryVisible) {
                    newOverlay.spriteEquipmentSecondary.spriteName = primaryIcon;
                    newOverlay.spriteEquipmentSecondary.MakePixelPerfect();
                    offsetX -= newOverlay.spriteEquipmentSecondary.width;
                }
                offsetX = Mathf.RoundToInt(-offsetX * 0.5f);
                Transform trSecondary = newOverlay.spriteEquipmentPrimary.transform;
                Transform trPrimary = newOverlay.spriteEquipmentSecondary.transform;
                Vector3 localPosOffset = new Vector3(offsetX, 0f, 0f);
                trPrimary.localPosition = localPosOffset;
                trSecondary.localPosition = localPosOffset;
            }

            // Icon priority runs from the blueprint class icon, to the mech weight-class override
            // (index 0 or below, 2 or above, otherwise the middle icon), to the tank fallback when
            // empty. A role entry with an icon overrides all of these.
            var unitBlueprintIcon = unitPersistent.hasDataLinkUnitBlueprint ? unitPersistent.dataLinkUnitBlueprint.data.classIcon : null;

            if (UnitClassKeys.mech.Equals(unitPersistent.dataKeyUnitClass.s) && unitCombat.hasWeightClassIndex) {
                int weightClassIndex = unitCombat.weightClassIndex.i;
                if (weightClassIndex <= 0) {
                    unitBlueprintIcon = "s_icon_m_unit_mech4";
                } else if (weightClassIndex >= 2) {
                    unitBlueprintIcon = "s_icon_m_unit_mech3";
                } else {
                    unitBlueprintIcon = "s_icon_m_unit_mech2";
                }
            }

            if (string.IsNullOrEmpty(unitBlueprintIcon)) {
                unitBlueprintIcon = "s_icon_m_unit_tank";
            }

            // Role label

            if (newOverlay.labelUnitRole != null) {

                var unitRoleEntry = DataMultiLinkerUnitRole.GetEntry(unitPersistent.unitIdentification.role, false);
                bool unitRoleEntryPresent = unitRoleEntry != null;
                // The role text is shown only for composite units with a known role, but the role
                // icon applies to any unit with a role entry.
                bool unitRoleTextVisibility = unitRoleEntryPresent && unitCombat.hasUnitCompositeLink;
                if (newOverlay.labelUnitRole.gameObject.activeSelf != unitRoleTextVisibility) {
                    newOverlay.labelUnitRole.gameObject.SetActive(unitRoleTextVisibility);
                }

                if (unitRoleEntryPresent) {

                    if (!string.IsNullOrEmpty(unitRoleEntry.icon)) {
                        unitBlueprintIcon = unitRoleEntry.icon;
                    }

                    string unitRoleText = unitRoleEntry.textName;
                    if (unitRoleTextVisibility && !string.IsNullOrEmpty(unitRoleText)) {
                        newOverlay.labelUnitRole.text = unitRoleText;
                    }
                }
            }

            newOverlay.spriteUnitType.spriteName = unitBlueprintIcon;
            newOverlay.spriteUnitType.MakePixelPerfect();
            newOverlay.spriteUnitTypeBackground.spriteName = unitBlueprintIcon;
            newOverlay.spriteUnitTypeBackground.MakePixelPerfect();

            // Weight class icon

            if (!unitCombat.hasUnitCompositeLink && newOverlay.spriteWeightClass != null && newOverlay.spriteWeightClassBackground != null) {
                // A unit without a weight class is treated as index 1, and the cross icon is used
                // when no weight-class data is found.
                int weightClassIndex = unitCombat.hasWeightClassIndex ? unitCombat.weightClassIndex.i : 1;
                var itemWeightClass = DataHelperStats.GetWeightClassFromIndex(weightClassIndex);
                string weightClassIcon = itemWeightClass != null ? itemWeightClass.icon : "s_icon_l32_cross";
                newOverlay.spriteWeightClass.spriteName = weightClassIcon;
                newOverlay.spriteWeightClassBackground.spriteName = weightClassIcon;
            }

            // Starts in the non-simulation follow mode; OnSimulationMode switches it later along
            // with every other anchor.
            SetAnchorMode(newOverlay.anchor, false, true, true);

            // Update values
            OnHistoryRefresh(unitCombat);
            OnUnitPilotUpdate(unitPersistent);
            OnUnitTagChange(unitCombat);
            OnUnitCrashing(unitCombat);
            // Called without instant, so the status icons are first drawn in the next Update
            // flush.
            OnUnitStatusChange(unitCombat);

            // Initialize link sprites
            var parts = unitPersistent.GetPartsInUnit();
            var sockets = DataHelperUnitEquipment.GetSockets();
            foreach (var kvp in sockets) {
                string socket = kvp;
                OnUnitIntegrityUpdate(unitPersistent, socket, EquipmentUtility.GetPartInUnit(unitPersistent, socket, false, parts));
            }
            
            // Activated only after every widget is filled, so the overlay never appears half set
            // up.
            newOverlay.gameObject.SetActive(true);

            return newOverlay;
        }

        /// <summary>
        /// Destroys the overlay of a unit that no longer qualifies and creates one for a unit that
        /// now qualifies, placing its anchor at the unit's centre point. A unit without a combat
        /// entity maps to the invalid id and fails the usability check.
        /// </summary>
        public static void OnUnitEligibilityChange (PersistentEntity unitPersistent) {

            CombatEntity unitCombat = unitPersistent.GetLinkedCombatEntity();
            int combatID = unitCombat?.id.id ?? IDUtility.invalidID;

            bool usable = IsUnitUsableForOverlay(unitPersistent, unitCombat);
            if (!usable) {
                if (!ins.overlays.ContainsKey(combatID)) { return; }
                CIHelperOverlayUnit overlayLeavingMission = ins.overlays[combatID];
                if (overlayLeavingMission.anchor.target != null) {
                    Destroy(overlayLeavingMission.anchor.target.gameObject);
                }
                Destroy(overlayLeavingMission.gameObject);
                ins.overlays.Remove(combatID);
                return;
            }

            // An already present overlay is left as it is, so repeated calls do not rebuild it.
            if (ins.overlays.ContainsKey(combatID)) { return; }

            GetUnitOverlay(unitPersistent, unitCombat, true);
            Vector3 positionCenter = unitCombat.GetCenterPoint();
            OnUnitPositionUpdate(combatID, positionCenter);
        }

        /// <summary>
        /// Removes the overlay and its separately parented anchor target by combat id; unknown ids
        /// are ignored.
        /// </summary>
        public static void OnUnitRemoval (int unitCombatID) {
            if (!ins.overlays.ContainsKey(unitCombatID)) { return; }

            CIHelperOverlayUnit overlay = ins.overlays[unitCombatID];

            if (overlay.anchor.target != null) {
                Destroy(overlay.anchor.target.gameObject);
            }

            Destroy(overlay.gameObject);
            ins.overlays.Remove(unitCombatID);
        }
        
        /// <summary>
        /// Toggles only the overlay object; its anchor target and dictionary entry stay in place.
        /// </summary>
        public static void OnUnitVisibilityChanged (int unitCombatID, bool visible) {
            if (!ins.overlays.ContainsKey(unitCombatID)) { return; }
            ins.overlays[unitCombatID].gameObject.SetActive(visible);
        }

        public static void OnUnitPositionUpdate (int unitCombatID, Vector3 position) {
            if (!ins.overlays.ContainsKey(unitCombatID)) { return; }
            CIHelperOverlayUnit overlay = ins.overlays[unitCombatID];
            overlay.anchor.target.position = position;
        }

        /// <summary>
        /// Rebuilds two labels from the unit's execution history. The damage label lists lost
        /// stability as an absolute value and heat, pilot health, barrier and integrity as
        /// percentages of the unit's stats. The other label lists socket losses and events. Each
        /// label is hidden when it ends up empty.
        /// </summary>
        public static void OnHistoryRefresh (CombatEntity unitCombat) {

            if (!Application.isPlaying || ins == null || unitCombat == null) {return;}

            int id = unitCombat.id.id;
            if (!ins.overlays.ContainsKey(id)) { return; }
            CIHelperOverlayUnit overlay = ins.overlays[id];

            var unitPersistent = unitCombat.GetLinkedPersistentEntity();
            var executionHistory = unitCombat.hasExecutionHistory ? unitCombat.executionHistory : null;
            if (executionHistory == null) { return; }

            // Summary: damages
            bool damageSummaryPresent = false;
            var values = executionHistory.values;
            if (values != null) {

                sb.Clear();

                bool debug = DataShortcuts.debug.developerMode && DataShortcuts.debug.debugWeapons;

                if (values.lostStability >= 0.1f) {
                    string stabilityIconInsert = "s_text_24_insert_circ";
                    // The text uses inline colour tags closed by [-] and sprite inserts. Stability
                    // is shown only from 0.1 upward, with at most one decimal.
                    string stabilityLostText = $"[CEB2FF][sp={stabilityIconInsert}] -{values.lostStability:0.#}[-]";
                    sb.Append(stabilityLostText);
                    if (debug) {
                        sb.Append(" (");
                        sb.Append(values.lostStability.ToString("0.##"));
                        sb.Append(")");
                    }
                }

                if (values.addedHeat > 0f) {
                    float unitStatOverheat = DataHelperStats.GetCachedStatForUnit("overheat_limit", unitPersistent);
                    if (unitStatOverheat > 0f) {
                        // Heat as a share of the overheat limit. Adding 30 against a limit of 120
                        // shows +25%; results that round below 1% are left out.
                        int overheatPercentage = Mathf.RoundToInt(values.addedHeat / unitStatOverheat * 100f);
                        if (overheatPercentage >= 1) {
                            string heatIconInsert = "s_text_24_insert_heat";
                            string heatAddedText = $"[FFA5A5][sp={heatIconInsert}] +{overheatPercentage}%[-]";
                            if (sb.Length > 0) {
                                sb.Append("\n");
                            }

                            sb.Append(heatAddedText);
                            if (debug) {
                                sb.Append(" (");
                                sb.Append(values.addedHeat.ToString("0.##"));
                                sb.Append(")");
                            }
                        }
                    }
                }
                
                if (values.lostPilotHealth > 0f) {
                    PersistentEntity unitPilot = unitPersistent.GetLinkedPilot();
                    if (unitPilot != null && unitPilot.hasPilotStats && unitPilot.hasPilotConcussionInputs && unitPilot.hasPilotHealth) {
                        float pilotHealthOrigin = unitPilot.pilotConcussionInputs.healthOrigin;
                        float pilotHealthThreshold = unitPilot.pilotConcussionInputs.concussionThreshold;
                        // Pilot health is measured against the span from origin health down to the
                        // concussion threshold. Losing 15 of a span of 60 shows -25%.
                        float pilotHealthChangeQualifierRange = pilotHealthOrigin - pilotHealthThreshold;
                        if (pilotHealthChangeQualifierRange > 0f) {
                            int pilotHealthPercentage = Mathf.RoundToInt(values.lostPilotHealth / pilotHealthChangeQualifierRange * 100f);
                            if (pilotHealthPercentage >= 1) {
                                string pilotHealthIconInsert = "s_text_24_insert_pilot2";
                                string pilotHealthLostText = $"[FF92B8][sp={pilotHealthIconInsert}] -{pilotHealthPercentage}%[-]";
                                if (sb.Length > 0) {
                                    sb.Append("\n");
                                }

                                sb.Append(pilotHealthLostText);
                                if (debug) {
                                    sb.Append(" (");
                                    sb.Append(values.lostPilotHealth.ToString("0.##"));
                                    sb.Append(")");
                                }
                            }
                        }
                    }
                }

                if (values.lostBarrier > 0f) {
                    float unitStatHP = DataHelperStats.GetCachedStatForUnit("barrier", unitPersistent);
                    if (unitStatHP > 0f) {
                        // A zero or missing stat skips the line, so these percentages never divide
                        // by zero.
                        int barrierPercentage = Mathf.RoundToInt(values.lostBarrier / unitStatHP * 100f);
                        if (barrierPercentage >= 1) {
                            string barrierIconInsert = "s_text_24_insert_bar";
                            string barrierLostText = $"[C7FFB1][sp={barrierIconInsert}] -{barrierPercentage}%[-]";
                            if (sb.Length > 0) {
                                sb.Append("\n");
                            }
                            sb.Append(barrierLostText);
                            if (debug) {
                                sb.Append(" (");
                                sb.Append(values.lostBarrier.ToString("0.##"));
                                sb.Append(")");
                            }
                        }
                    }
                }
                if (values.lostIntegrity > 0f) {
                    float unitStatHP = DataHelperStats.GetCachedStatForUnit("hp", unitPersistent);
                    if (unitStatHP > 0f) {
                        int hpPercentage = Mathf.RoundToInt(values.lostIntegrity / unitStatHP * 100f);
                        if (hpPercentage >= 1) {
                            string hpIconInsert = "s_text_24_insert_int";
                            string hpLostText = $"[sp={hpIconInsert}] -{hpPercentage}%";
                            if (sb.Length > 0) {
                                sb.Append("\n");
                            }
                            sb.Append(hpLostText);
                            if (debug) {
                                sb.Append(" (");
                                sb.Append(values.lostIntegrity.ToString("0.##"));
                                sb.Append(")");
                            }
                        }
                    }
                }

                // A label's text is replaced only when something was written, and otherwise the
                // label is hidden below.
                if (sb.Length > 0) {
                    damageSummaryPresent = true;
                    overlay.labelSummaryDamage.text = sb.ToString();
                }
            }

            overlay.labelSummaryDamage.gameObject.SetActive(damageSummaryPresent);

            // Summary: other events

            bool otherSummaryPresent = false;
            var flags = executionHistory.flags;
            if (flags != null) {

                sb.Clear();

                var unitBlueprintGenerated = unitPersistent.dataLinkUnitBlueprint.data;

                // Socket losses are listed only for units that are not wrecked; a wrecked unit
                // gets the destroyed line instead.
                if (!unitPersistent.isWrecked) {
                    if (flags.lostSocketCore) {
                        AppendSocketLoss(unitBlueprintGenerated, sb, "core");
                    }
                    if (flags.lostSocketSecondary) {
                        AppendSocketLoss(unitBlueprintGenerated, sb, "secondary");
                    }
                    if (flags.lostSocketLeftOptional) {
                        AppendSocketLoss(unitBlueprintGenerated, sb, "optional_left");
                    }
                    if (flags.lostSocketRightOptional) {
                        AppendSocketLoss(unitBlueprintGenerated, sb, "optional_right");
                    }
                    if (flags.lostSocketLeftEquipment) {
                        AppendSocketLoss(unitBlueprintGenerated, sb, "equipment_left");
                    }
                    if (flags.lostSocketRightEquipment) {
                        AppendSocketLoss(unitBlueprintGenerated, sb, "equipment_right");
                    }
                }

                if (flags.hadOverheated) {
                    AppendStatus(sb, Txt.Get("ui_combat", "overlay_flag_overheat", false));
                }

                if (flags.hadReaction) {
                    AppendStatus(sb, Txt.Get("ui_combat", "overlay_flag_reaction_fired", false));
                }

                if (flags.hadDetection) {
                    AppendStatus(sb, Txt.Get("ui_combat", "overlay_flag_reaction_triggered", false));
                }

                // Pilot lines apply only to crewed units: no linked pilot reads as ejected, and a
                // knocked-out pilot reads as concussed.
                if (!unitCombat.isUnitUncrewed) {
                    var unitPilot = unitPersistent.GetLinkedPilot();
                    if (unitPilot == null) {
                        AppendStatus(sb, Txt.Get("ui_combat", "overlay_flag_ejected", false));
                    } else if (unitPilot.isKnockedOut) {
                        AppendStatus(sb, Txt.Get("ui_combat", "overlay_flag_concussed", false));
                    }
                }

                if (unitPersistent.isWrecked) {
                    AppendStatus(sb, Txt.Get("ui_combat", "overlay_flag_destroyed", false));
                }

                if (sb.Length > 0) {
                    otherSummaryPresent = true;
                    overlay.labelSummaryOther.text = sb.ToString();
                }
            }
            
            overlay.labelSummaryOther.gameObject.SetActive(otherSummaryPresent);
            // With a damage summary present, the events label is placed right of centre at half
            // the damage label width plus 10; otherwise it sits at x -40.
            if (otherSummaryPresent) {
                Transform labelTransform = overlay.labelSummaryOther.transform;
                Vector3 labelPosition = labelTransform.localPosition;
                if (damageSummaryPresent) {
                    labelTransform.localPosition = new Vector3(Mathf.RoundToInt(overlay.labelSummaryDamage.width * 0.5f) + 10, labelPosition.y, 0f);
                } else {
                    labelTransform.localPosition = new Vector3(-40f, labelPosition.y, 0f);
                }
            }
        }

        /// <summary>
        /// Separates entries with a newline except before the first one.
        /// </summary>
        private static void AppendStatus (StringBuilder sb, string text) {
            if (sb.Length > 0) {
                sb.Append("\n");
            }

            sb.Append(text);
        }

        /// <summary>
        /// Looks up the socket's display name on the blueprint and writes it after a cross mark. A
        /// socket with no name data adds no text.
        /// </summary>
        private static void AppendSocketLoss (DataContainerUnitBlueprint unitBlueprint, StringBuilder sb, string socket) {
            if (sb.Length > 0) {
                sb.Append("\n");
            }

            var socketData = unitBlueprint.GetPartSocketInfo(socket);
            if (socketData == null || string.IsNullOrEmpty(socketData.textName)) { return; }

            sb.Append("✕ ");
            sb.Append(socketData.textName);
        }

        /// <summary>
        /// Updates the landing countdown and the vision-horizon marker on each non-composite
        /// overlay. When not simulating, it uses the prediction time being planned; during
        /// simulation that time equals the current time.
        /// </summary>
        public static void OnTimeChange () {
            if (!Application.isPlaying || ins == null) { return; }
            var combatContext = Contexts.sharedInstance.combat;
            bool simulating = combatContext.Simulating;
            float time = combatContext.simulationTime.f;
            float timePrediction = simulating ? time : combatContext.predictionTime.f;

            foreach (var kvp in ins.overlays) {

                CombatEntity unitCombat = kvp.Key.GetCombatEntity();
                if (unitCombat == null || unitCombat.hasUnitCompositeLink) { continue; }

                CIHelperOverlayUnit overlay = kvp.Value;

                // Landing indicator

                bool landingTimerVisible = !simulating && unitCombat.hasArrivalTime && unitCombat.hasLandingData;
                if (landingTimerVisible) {
                    unitCombat.GetLandingTransform(timePrediction, out Vector3 positionEnding, out Vector3 positionRotation, out float countdown);
                    if (countdown > 0f) {
                        string postfix = Txt.Get("ui_base", "inventory_info_postfix_seconds", false);
                        // The countdown shows one decimal, and the widget alpha equals the
                        // countdown clamped to 0..1, so it fades over the final second; at 0.4
                        // seconds left the alpha is 0.4.
                        overlay.labelLandingCountdown.text = $"▼ {countdown:F1}[aa]{postfix}";

                        if (!overlay.widgetLanding.gameObject.activeSelf) {
                            overlay.widgetLanding.gameObject.SetActive(true);
                        }

                        overlay.widgetLanding.alpha = Mathf.Clamp01(countdown);
                    } else {
                        landingTimerVisible = false;
                    }
                } 
                
                if (!landingTimerVisible && overlay.widgetLanding.gameObject.activeSelf) {
                    overlay.widgetLanding.gameObject.SetActive(false);
                }

                // Prediction end for friendly / non-visible units

                bool unknownEndVisible = !simulating && unitCombat.hasPredictionTimeHorizon && timePrediction - time > unitCombat.predictionTimeHorizon.f;
                if (overlay.widgetUnknown.gameObject.activeSelf != unknownEndVisible) {
                    overlay.widgetUnknown.gameObject.SetActive(unknownEndVisible);

                    var posWorld = unitCombat.GetCenterPointProjected();

                    if (unknownEndVisible) {
                        CIViewCombatPopups.AddPopup("vision_exit", true, position: posWorld);
                    } else {
                        CIViewCombatPopups.AddPopup("vision_entry", true, position: posWorld);
                    }
                }
            }
        }

        public static void OnUnitSocketDestruction (int combatID, string socket) { }

        public static void OnPilotKnockout (int combatID) { }

        public static void OnReactionTriggered (CombatEntity unit) { }

        /// <summary>
        /// Refreshes one socket's integrity and barrier bars. Both bars share the limit
        /// integrityMax + barrierMax, and the barrier bar's value includes integrity, so it extends
        /// past the integrity bar. With integrity 60 of 100 and barrier 20 of 50, the limit is 150,
        /// the integrity bar 60 and the barrier bar 80.
        /// </summary>
        public static void OnUnitIntegrityUpdate (PersistentEntity unitPersistent, string socket, EquipmentEntity part = null) {

            CombatEntity unitCombat = unitPersistent.GetLinkedCombatEntity();
            int combatID = unitCombat?.id.id ?? IDUtility.invalidID;
            if (!ins.overlays.ContainsKey(combatID)) { return; }

            CIHelperOverlayUnit overlay = ins.overlays[combatID];
            if (!overlay.linksPerSocket.ContainsKey(socket)) { return; }
            // When no part is passed, it is looked up by socket; GetUnitOverlay passes it in to
            // avoid repeated searches.
            if (part == null) { part = EquipmentUtility.GetPartInUnit(unitPersistent, socket); }
            bool visible = CombatUIUtility.CheckAndFillState(part, out float integrity, out float integrityMax, out float barrier, out float barrierMax);

            CIHelperOverlayUnit.LinkForSocket linkOverlay = overlay.linksPerSocket[socket];
            linkOverlay.barIntegrity.gameObject.SetActive(visible);

            if (visible) {

                if (linkOverlay.barIntegrity != null) {
                    linkOverlay.barIntegrity.valueLimit = integrityMax + barrierMax;
                    linkOverlay.barIntegrity.valueRaw = integrity;
                }

                if (linkOverlay.barBarrier != null) {
                    linkOverlay.barBarrier.valueLimit = integrityMax + barrierMax;
                    linkOverlay.barBarrier.valueRaw = integrity + barrier;
                }

                // Numeric labels are shown only on composite units, and each one only while its
                // value is above zero.
                if (linkOverlay.valueLabelsUsed) {
                    bool isComposite = unitCombat != null && unitCombat.hasUnitCompositeLink;

                    bool integrityVisible = isComposite && integrity > 0f;
                    linkOverlay.valueLabelIntegrity.gameObject.SetActive(integrityVisible);
                    if (integrityVisible) {
                        linkOverlay.valueLabelIntegrity.text = Mathf.RoundToInt(integrity).ToString();
                    }

                    bool barrierVisible = isComposite && barrier > 0f;
                    linkOverlay.valueLabelBarrier.gameObject.SetActive(barrierVisible);
                    if (barrierVisible) {
                        linkOverlay.valueLabelBarrier.text = Mathf.RoundToInt(barrier).ToString();
                    }
                }
            }
        }
        
        /// <summary>
        /// The pilot bar measures health above the concussion threshold. With origin 100, threshold
        /// 40 and current 70, the limit is 60 and the value 30, both rounded up. Composite units
        /// and units without full pilot data get no bar.
        /// </summary>
        public static void OnUnitPilotUpdate (PersistentEntity unitPersistent) {

            CombatEntity unitCombat = unitPersistent.GetLinkedCombatEntity();
            int combatID = unitCombat?.id.id ?? IDUtility.invalidID;
            if (!ins.overlays.ContainsKey(combatID)) { return; }

            if (unitCombat == null || unitCombat.hasUnitCompositeLink) { return; }
            CIHelperOverlayUnit overlay = ins.overlays[combatID];

            PersistentEntity unitPilot = unitPersistent.GetLinkedPilot();

            bool pilotVisible = unitPilot != null && unitPilot.hasPilotStats && unitPilot.hasPilotConcussionInputs && unitPilot.hasPilotHealth;
            if (overlay.barPilotHealth != null) {
                overlay.barPilotHealth.gameObject.SetActive(pilotVisible);
                if (pilotVisible) {
                    float pilotHealthCurrent = unitPilot.pilotHealth.f;
                    float pilotHealthOrigin = unitPilot.pilotConcussionInputs.healthOrigin;
                    float pilotHealthThreshold = unitPilot.pilotConcussionInputs.concussionThreshold;
                    float pilotHealthChangeRange = pilotHealthOrigin - pilotHealthThreshold;
                    float pilotHealthChangeFactored = pilotHealthCurrent - pilotHealthThreshold;
                    var bar = overlay.barPilotHealth;
                    bar.valueLimit = Mathf.CeilToInt(pilotHealthChangeRange);
                    bar.valueRaw = Mathf.CeilToInt(pilotHealthChangeFactored);
                }
            }
        }

        /// <summary>
        /// Resolves the persistent id and forwards to the entity overload.
        /// </summary>
        public static void OnUnitResourcesUpdate (int unitPersistentID) {
            PersistentEntity unitPersistent = unitPersistentID.GetPersistentEntity();
            OnUnitResourcesUpdate(unitPersistent);
        }

        public static void OnUnitResourcesUpdate (PersistentEntity unitPersistent) { }

        /// <summary>
        /// Hides the holders rather than this component, so Update keeps sorting and flushing while
        /// overlays are hidden.
        /// </summary>
        public static void SetVisible (bool visible) {
            if (!Application.isPlaying || ins == null) { return; }
            ins.holderUnits.gameObject.SetActive(visible);
            ins.holderOffscreenHints.gameObject.SetActive(visible);
        }

        /// <summary>
        /// Ignored while the modifier is held. Hovering the selected unit or an inactive unit
        /// clears the world targeting; any other unit becomes the world target. A hover sound plays
        /// in every non-ignored case.
        /// </summary>
        private static void OnUnitHoverStart (int combatID) {

            if (ins.modifierLast) { return; }

            var combatContext = Contexts.sharedInstance.combat;
            int unitSelectedCombatID = combatContext.hasUnitSelected ? combatContext.unitSelected.id : IDUtility.invalidID;

            CombatEntity unitCombat = combatID.GetCombatEntity();
            PersistentEntity unitPersistent = unitCombat.GetLinkedPersistentEntity();
            bool unitActive = ScenarioUtility.IsUnitActive(unitPersistent, unitCombat, false, true, true);

            if (DataShortcuts.sim.logCombatTargeting) {
                Debug.LogWarning($"UI event: starting hover on unit: {unitPersistent.ToLog()} / {unitCombat.ToLog()} | Selection C-ID: {unitSelectedCombatID} | Active: {unitActive} ");
            }

            if (unitSelectedCombatID == combatID || !unitActive) {
                CombatUITargeting.OnWorldUI(IDUtility.invalidID);
            } else {
                CombatUITargeting.OnWorldUI(combatID);
            }

            AudioUtility.CreateAudioEvent("ui_unit_hover_on");
        }

        /// <summary>
        /// Ignored while the modifier is held; otherwise it plays the hover-off sound and clears
        /// the world targeting.
        /// </summary>
        private static void OnUnitHoverEnd (int combatID) {
            if (ins.modifierLast) { return; }
            AudioUtility.CreateAudioEvent("ui_unit_hover_off");
            CombatUITargeting.OnWorldUI(IDUtility.invalidID);
        }

        /// <summary>
        /// The position in the list picks the hint slot, so a name that fails to resolve leaves its
        /// slot untouched rather than shifting later entries.
        /// </summary>
        public static void OnOffscreenHintRequest (List<string> persistentNamesInternal) {
            for (int i = 0; i < persistentNamesInternal.Count; i++) {
                string nameInternal = persistentNamesInternal[i];
                var unitPersistent = Contexts.sharedInstance.persistent.GetEntityWithNameInternal(nameInternal);
                if (unitPersistent != null) {
                    CombatEntity unitCombat = unitPersistent.GetLinkedCombatEntity();
                    if (unitCombat != null && unitCombat.hasPosition) {
                        OnOffscreenHintRequest(unitCombat.position.v, i);
                    }
                }
            }
        }
        
        /// <summary>
        /// Entry i drives hint slot i; positions beyond the six slots are dropped by the index
        /// check.
        /// </summary>
        public static void OnOffscreenHintRequest (List<Vector3> positions) {
            if (!Application.isPlaying || ins == null) { return; }
            for (int i = 0; i < positions.Count; i++) {
                OnOffscreenHintRequest(positions[i], i);
            }
        }
    
        /// <summary>
        /// Moves the slot's target and restarts its fade from the start. The running tween is
        /// cancelled first, so only one animation drives the arrow. The tween runs 0→1 over two
        /// seconds on unscaled time, so it is not affected by the game's time scale.
        /// </summary>
        private static void OnOffscreenHintRequest (Vector3 position, int i) {
            if (!i.IsValidIndex(ins.helpersOffscreenHints)) { return; }
            CIWorldArrow hint = ins.helpersOffscreenHints[i];
            ins.targetsOffscreenHints[i].position = position;
            hint.gameObject.SetActive(true);
            LeanTween.cancelIfTweening(hint.gameObject);
            LTDescr t = LeanTween.value(hint.gameObject, 0f, 1f, 2f);
            t.setIgnoreTimeScale(true);
            t.setOnUpdate(AnimateOffscreenHint, hint);
        }

        /// <summary>
        /// Hides all six hint arrows at once; they remain in the lists for reuse.
        /// </summary>
        public static void OnOffscreenHintEnd () {
            if (!Application.isPlaying || ins == null) { return; }
            for (int i = 0; i < ins.helpersOffscreenHints.Count; i++) {
                ins.helpersOffscreenHints[i].gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Drives the arrow's fader from the curve and deactivates the fader object while its alpha
        /// is about zero, and activates it again when it rises.
        /// </summary>
        private static void AnimateOffscreenHint (float value, object arg) {

            CIWorldArrow arrow = arg as CIWorldArrow;
            if (arrow == null) {
                return;
            }
            
            float alpha = ins.offscreenHintCurve.Evaluate(value);
            arrow.fader.alpha = alpha;
            
            bool faderVisibility = !arrow.fader.alpha.RoughlyEqual(0f);
            if (faderVisibility != arrow.fader.gameObject.activeSelf) {
                arrow.fader.gameObject.SetActive(faderVisibility);
            }
        }

        /// <summary>
        /// Iterates a snapshot of the dictionary, because OnUnitEligibilityChange can remove
        /// entries during the loop. Only units that are no longer active are re-checked, and they
        /// keep their overlay if they still pass IsUnitUsableForOverlay.
        /// </summary>
        public static void RemoveDestroyedUnitOverlays () {
            foreach (var kvp in ins.overlays.ToList()) {
                CombatEntity unitCombat = kvp.Key.GetCombatEntity();
                PersistentEntity unitPersistent = unitCombat.GetLinkedPersistentEntity();

                if (unitPersistent != null && !ScenarioUtility.IsUnitActive(unitPersistent, unitCombat, false, true, true)) {
                    OnUnitEligibilityChange(unitPersistent);
                }
            }
        }
    }
}
