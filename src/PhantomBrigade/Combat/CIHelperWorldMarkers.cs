/*
 * Keeps coloured world-space markers in step with combat state: unit footprints, planned
 * waypoints, target points and arcs, collision warnings, landing effects and weapon range cones.
 * Static entry points act on ins, the first instance that ran Awake. Most follow one pattern:
 * FilterMarkers finds the markers for a unit and an optional action, which are then moved and
 * recoloured, or else CreateMarker instantiates a prefab under the shared holder. Colour goes
 * through a shared MaterialPropertyBlock, and PingRenderer queues short scale-and-colour pulses
 * that Update advances every frame. Removal either destroys markers through
 * ClearMarkersMatchingFilter or, for collision warnings, only deactivates them so they can be
 * reused.
 */
using Entitas;
using PhantomBrigade.Data;
using Shapes;
using System;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;

namespace PhantomBrigade.Combat
{
    /// <summary>
    /// Holds the inspector-set prefabs, colours and tuning values together with the live marker
    /// lists. Most static entry points first check Application.isPlaying and ins, then work on ins.
    /// </summary>
    public class CIHelperWorldMarkers : MonoBehaviour
    {
        /// <summary>
        /// Bookkeeping for one spawned marker: its instance, the renderers that RepaintMarker
        /// recolours, and the unit and action IDs that FilterMarkers matches on. The IDs default to
        /// invalidID. Filtering treats invalidID as a wildcard only on the query side, not on the
        /// stored side.
        /// </summary>
        [Serializable]
        public class MarkerInfo
        {
            /// <summary>
            /// Set by ClearMarkersMatchingFilter before the instance is destroyed. SetMarkerVisible
            /// keeps a flagged marker inactive whatever visibility is requested.
            /// </summary>
            public bool destroyed;
            public GameObject instance;
            /// <summary>
            /// Holds either every MeshRenderer under the prefab or, when a CIHelperWorldMarkerUnit
            /// is present, only its direction renderers plus its center renderer; see CreateMarker.
            /// </summary>
            public List<MeshRenderer> renderers;
            public CIHelperWorldMarkerUnit helperUnit;
            public ProceduralMeshCircular procMeshCircular;
            /// <summary>
            /// Last colour and visibility applied by RepaintMarker. PingRenderer starts default
            /// pulses from colorLast, and Update reuses visibilityLast so that a pulse leaves the
            /// marker's visibility value unchanged.
            /// </summary>
            public Color colorLast;
            public float visibilityLast;

            public int unitID = IDUtility.invalidID;
            public int actionID = IDUtility.invalidID;
        }

        /// <summary>
        /// One prefab per marker kind, plus a height that is added to every position given to
        /// CreateMarker and RetransformMarker.
        /// </summary>
        [Serializable]
        public class MarkerSettings
        {
            public string name;
            public GameObject prefab;
            /// <summary>
            /// Added along world up, so with 0.05 a marker placed at y = 10 sits at y = 10.05.
            /// </summary>
            public float verticalOffset = 0.05f;
        }

        /// <summary>
        /// Colour set for the range cone in OnUnitRangeChange. The Suboptimal pairs fill the bands
        /// below and above optimal range, and the Optimal pair fills the optimal band. The Active
        /// variant marks whichever band contains the target.
        /// </summary>
        [Serializable]
        public class RangeColorProfile
        {
            public Color coneSuboptimalActiveOuter;
            public Color coneSuboptimalActiveInner;

            public Color coneSuboptimalInactiveOuter;
            public Color coneSuboptimalInactiveInner;

            public Color coneOptimalActive;
            public Color coneOptimalInactive;
        }

        /// <summary>
        /// Settings passed to CreateMarker for each marker kind. OnUnitChange picks
        /// settingsUnitTank when the unit class key equals UnitClassKeys.tank, and settingsUnitMech
        /// otherwise.
        /// </summary>
        public MarkerSettings settingsUnitMech;
        public MarkerSettings settingsUnitTank;
        public MarkerSettings settingsPathWaypoint;
        public MarkerSettings settingsTargetPoint;
        public MarkerSettings settingsTargetUnit;
        public MarkerSettings settingsCollisions;
        public MarkerSettings settingsTargetArc;

        public Color colorConeSuboptimalActiveOuter;
        public Color colorConeSuboptimalActiveInner;

        public Color colorConeSuboptimalInactiveOuter;
        public Color colorConeSuboptimalInactiveInner;

        public Color colorConeOptimalActive;
        public Color colorConeOptimalInactive;

        /// <summary>
        /// Profile used by OnUnitRangeChange: colorProfilePainted when factionColor is false,
        /// otherwise the friendly or enemy profile by the source unit's side.
        /// </summary>
        public RangeColorProfile colorProfilePainted;
        public RangeColorProfile colorProfileFriendly;
        public RangeColorProfile colorProfileEnemy;

        /// <summary>
        /// Shape the animation in OnUnitLandingUpdate. landingExponent eases the progress, and
        /// landingLineLoops sets how many dash and ring cycles play over one landing. Ring radius,
        /// ring alpha and decal size are lerped within each cycle.
        /// </summary>
        public float landingExponent = 2f;
        public float landingLineLoops = 4f;
        public float landingLineOffsetPrimary = 1.5f;
        public float landingLineOffsetSecondary = 1.5f;
        public float landingDecalSizeMin = 8f;
        public float landingDecalSizeMax = 16f;
        public float landingFadeLength = 0.1f;
        public Vector2 landingRingRadius = new Vector2(0.01f, 4f);
        public Vector2 landingRingAlpha = new Vector2(0f, 1f);

        /// <summary>
        /// An intensity passes through collisionWarningCurve; the result picks a size between the
        /// far and close scales and is multiplied into the warning light's intensity.
        /// </summary>
        public AnimationCurve collisionWarningCurve;
        public Vector3 collisionWarningSizeFar;
        public Vector3 collisionWarningSizeClose;
        public float collisionWarningLightIntensity;

        /// <summary>
        /// Accent light colours without alpha or HDR, chosen in OnUnitChange by side and disposable
        /// status; selected units get white instead.
        /// </summary>
        [ColorUsage(false, false)]
        public Color colorAccentLightFriendly;
        [ColorUsage(false, false)]
        public Color colorAccentLightFriendlyDisposable;
        [ColorUsage(false, false)]
        public Color colorAccentLightEnemy;

        /// <summary>
        /// HDR emission colours written by RepaintMarker. OnUnitChange picks one per unit from
        /// selection, side, control and disposable status.
        /// </summary>
        [ColorUsage(true, true)]
        public Color colorSelected;
        [ColorUsage(true, true)]
        public Color colorFriendly;
        [ColorUsage(true, true)]
        public Color colorFriendlyLocked;
        [ColorUsage(true, true)]
        public Color colorFriendlyDisposable;
        [ColorUsage(true, true)]
        public Color colorEnemy;

        /// <summary>
        /// Glow materials put on the accent glow renderer, chosen by the same rules as the accent
        /// light colours.
        /// </summary>
        public Material materialGlowSelected;
        public Material materialGlowFriendly;
        public Material materialGlowFriendlyDisposable;
        public Material materialGlowEnemy;

        /// <summary>
        /// Live marker lists. FilterMarkers searches them, and ClearMarkers or
        /// ClearMarkersMatchingFilter empties them; CreateMarker creates a list when it is null.
        /// </summary>
        public List<MarkerInfo> markersUnits;
        public List<MarkerInfo> markersPlannedMovement;
        public List<MarkerInfo> markersTargetPoints;
        public List<MarkerInfo> markersTargetArcs;
        public List<MarkerInfo> markersUnitRanges;

        /// <summary>
        /// Curve and duration for every pulse queued by PingRenderer, not only for direction hits.
        /// Update evaluates the curve at a progress value that runs from 0 up to at least 1.
        /// </summary>
        public AnimationCurve unitDirectionPingCurve;
        public float unitDirectionPingDuration = 0.5f;

        /// <summary>
        /// One PathEnd per unit ID, created on first use by OnUnitPathChange and then reused.
        /// </summary>
        public GameObject unitPathCollisionPrefab;
        public Dictionary<int, PathEnd> unitPathCollisions;

        int propertyID_Color = Shader.PropertyToID("_Color");
        /// <summary>
        /// Property IDs that RepaintMarker and RepaintRenderer write into the shared block.
        /// </summary>
        int shaderID_EmissionColor = Shader.PropertyToID("_EmissionColor");
        int shaderID_Visibility = Shader.PropertyToID("_Visibility");
        int propertyID_MainColor = Shader.PropertyToID("_MainColor");
        int propertyID_Alpha = Shader.PropertyToID("_Alpha");

        /// <summary>
        /// The first instance to run Awake. Later instances keep their own fields, but static calls
        /// never reach them.
        /// </summary>
        static CIHelperWorldMarkers ins;
        /// <summary>
        /// Shared block that every repaint clears and refills, so its contents only matter within
        /// one call.
        /// </summary>
        MaterialPropertyBlock mpb;
        MaterialPropertyBlock mpbProcMesh;
        /// <summary>
        /// Parent of every marker made by CreateMarker. The static SetMarkersVisible toggles it to
        /// hide or show all of them at once.
        /// </summary>
        Transform holder;

        /// <summary>
        /// Collision warning markers, plus a lookup whose values SetPlanningMarkersVisible reads as
        /// indices into that list. Start replaces both with fresh empty collections.
        /// </summary>
        List<MarkerInfo> markersCollisions = new List<MarkerInfo>();
        Dictionary<int, int> markersCollisionsLookup = new Dictionary<int, int>();
        /// <summary>
        /// Scratch lists reused by ClearMarkersMatchingFilter and FilterMarkers.
        /// markersFromLastSearch is the list FilterMarkers returns, so its contents change with the
        /// next search.
        /// </summary>
        List<MarkerInfo> markersFromLastRemoval;
        List<MarkerInfo> markersFromLastSearch;
        /// <summary>
        /// IDs of units in melee contact at the projected time. UpdateMeleeMarker rebuilds it on
        /// every call.
        /// </summary>
        HashSet<int> markersMeleeTargetID = new HashSet<int>();

        /// <summary>
        /// Last value passed to SetPlanningMarkersVisible. OnPlannedPathChange gives it to new
        /// waypoint markers so they match the current toggle.
        /// </summary>
        [NonSerialized] bool lastPlanningMarkerVisibility = true;
        [NonSerialized] bool lastAccentUnitMarkerVisibility = true;

        /// <summary>
        /// Running pulses keyed by renderer instance ID, so one renderer has at most one pulse.
        /// Update collects finished keys in animDataKeysRemoved and removes them after its loop,
        /// because a Dictionary can't be changed while it is being enumerated.
        /// </summary>
        Dictionary<int, WorldMarkerAnimationData> animData;
        List<int> animDataKeysRemoved;

        /// <summary>
        /// State of one pulse. Progress is kept in valueLast and grows by elapsed time divided by
        /// duration. The scale and colour ranges are captured by PingRenderer when the pulse is
        /// first queued.
        /// </summary>
        public class WorldMarkerAnimationData
        {
            public MarkerInfo mi;
            public MeshRenderer mr;
            public float valueLast;
            public float duration = 1f;
            public Vector3 scaleFrom;
            public Vector3 scaleTo;
            public Color colorFrom;
            public Color colorTo;
        }

        /// <summary>
        /// Registers the singleton, creates the property blocks, and creates the holder object at
        /// the scene root with a default transform.
        /// </summary>
        void Awake()
        {
            if (ins == null)
            {
                ins = this;
            }

            mpb = new MaterialPropertyBlock();
            mpbProcMesh = new MaterialPropertyBlock();

            if (holder == null)
            {
                holder = new GameObject("Holder_WorldMarkers").transform;
            }
        }

        /// <summary>
        /// Replaces the collision list and lookup with new empty ones, so any entries added before
        /// Start are dropped.
        /// </summary>
        void Start()
        {
            markersCollisions = new List<MarkerInfo>();
            markersCollisionsLookup = new Dictionary<int, int>();
        }

        /// <summary>
        /// Advances every queued pulse by TimeCustom.unscaledDeltaTime. With duration 0.5 and a
        /// 0.02 s frame, progress grows by 0.04 per frame, so the pulse ends after 25 frames.
        /// </summary>
        void Update()
        {
            if (animDataKeysRemoved == null)
            {
                animDataKeysRemoved = new List<int>();
            }
            else
            {
                animDataKeysRemoved.Clear();
            }

            if (animData != null && animData.Count > 0)
            {
                foreach (KeyValuePair<int, WorldMarkerAnimationData> kvp in animData)
                {
                    WorldMarkerAnimationData animInfo = kvp.Value;

                    // A renderer destroyed along with its marker compares equal to null under
                    // Unity's object equality, so its pulse is dropped without being touched.
                    if (animInfo.mr == null)
                    {
                        animDataKeysRemoved.Add(kvp.Key);
                        continue;
                    }

                    var tick = TimeCustom.unscaledDeltaTime / animInfo.duration;
                    var valueNew = animInfo.valueLast + tick;
                    animInfo.valueLast = valueNew;
                    // The curve maps progress to a blend factor. Vector3.Lerp and Color.Lerp clamp
                    // that factor to 0..1, so the last frame shows the clamped curve value at, or
                    // just past, progress 1.
                    float curveValue = unitDirectionPingCurve.Evaluate(valueNew);

                    animInfo.mr.transform.localScale = Vector3.Lerp(animInfo.scaleFrom, animInfo.scaleTo, curveValue);
                    // Applies the pulse colour with the marker's cached visibility.
                    // RepaintRenderer skips a renderer that is inactive in the hierarchy, but
                    // progress still advances, so a hidden renderer's pulse runs out unseen.
                    RepaintRenderer(animInfo.mr, Color.Lerp(animInfo.colorFrom, animInfo.colorTo, curveValue), animInfo.mi.visibilityLast);

                    // The last frame is applied before the entry is queued for removal, so the
                    // renderer keeps the end-of-curve scale and colour until something repaints
                    // it.
                    if (valueNew >= 1f)
                    {
                        animDataKeysRemoved.Add(kvp.Key);
                        continue;
                    }
                }
            }

            if (animDataKeysRemoved != null && animDataKeysRemoved.Count > 0)
            {
                foreach (int id in animDataKeysRemoved)
                {
                    animData.Remove(id);
                }
            }
        }

        /// <summary>
        /// Instantiates settings.prefab under holder, then adds it to markers, creating the list if
        /// needed (hence the ref parameter). It then gathers the renderers to recolour, paints the
        /// marker and sets its visibility. Outside play mode, or when settings or its prefab is
        /// missing, nothing is created, so callers that fall back to creation find no marker again
        /// on their next call.
        /// </summary>
        void CreateMarker(ref List<MarkerInfo> markers, MarkerSettings settings, Vector3 position, Quaternion rotation, Vector3 scale, Color color, int unitID = IDUtility.invalidID, int actionID = IDUtility.invalidID, bool visible = true)
        {
            if (!Application.isPlaying || settings == null || settings.prefab == null) return;
            if (markers == null) markers = new List<MarkerInfo>();

            var instance = Instantiate(settings.prefab.gameObject);
            // The name carries the unit ID and, when valid, the action ID.
            instance.name = actionID != IDUtility.invalidID ? string.Format("{0}_U({1}_A({2})", settings.name, unitID, actionID) : string.Format("{0}_U({1}", settings.name, unitID);
            instance.transform.parent = holder;
            // Sets world position here, while RetransformMarker sets local position under holder.
            // The two agree while holder stays at the origin with identity rotation and unit
            // scale.
            instance.transform.position = position + Vector3.up * settings.verticalOffset;
            instance.transform.rotation = rotation;
            instance.transform.localScale = scale;

            MarkerInfo mi = new MarkerInfo();
            mi.instance = instance;
            mi.unitID = unitID;
            mi.actionID = actionID;
            mi.destroyed = false;
            markers.Add(mi);

            mi.helperUnit = instance.GetComponent<CIHelperWorldMarkerUnit>();
            mi.procMeshCircular = instance.GetComponent<ProceduralMeshCircular>();

            // Without a unit helper, every MeshRenderer under the prefab is recoloured, and the
            // true argument includes inactive children.
            if (mi.helperUnit == null)
            {
                mi.renderers = new List<MeshRenderer>(instance.GetComponentsInChildren<MeshRenderer>(true));
            }
            else
            {
                // With a unit helper, only the direction renderers and the center renderer are
                // recoloured. Overlays such as the painted, lock and glow renderers are driven
                // separately by the painting, lock and accent code.
                mi.renderers = new List<MeshRenderer>(mi.helperUnit.directionRenderers.Count);
                foreach (MeshRenderer mr in mi.helperUnit.directionRenderers)
                {
                    mi.renderers.Add(mr);
                }

                if (mi.helperUnit.centerRenderer != null)
                {
                    mi.renderers.Add(mi.helperUnit.centerRenderer);
                }

                // Range meshes start hidden until OnUnitRangeChange enables them. The friendly
                // flag comes from the persistent entity linked to unitID, and a warning is logged
                // when that entity isn't found.
                if (mi.helperUnit.rangeHelper != null)
                {
                    mi.helperUnit.rangeHelper.pmcRing.mr.enabled = false;
                    mi.helperUnit.rangeHelper.pmcCone.mr.enabled = false;

                    var p = IDUtility.GetLinkedPersistentEntity(IDUtility.GetCombatEntity(unitID));
                    if (p != null)
                    {
                        mi.helperUnit.friendly = CombatUIUtility.IsUnitFriendly(p);
                    }
                    else
                    {
                        Debug.LogWarning($"Failed to get persistent unit from combat ID {unitID}");
                    }
                }
            }

            // Painting runs while the new instance still has the prefab's own active state, before
            // SetMarkerVisible may deactivate it. RepaintMarker skips inactive instances, so with
            // an active prefab this order lets even hidden markers receive their colour and cache
            // it.
            RepaintMarker(mi, color);
            SetMarkerVisible(mi, visible);
        }

        /// <summary>
        /// Destroys the markers in the unit, waypoint, target point, target arc and collision lists
        /// and empties those lists. It reads ins without a null check, so an instance must already
        /// exist.
        /// </summary>
        public static void ClearEverything()
        {
            ins.ClearMarkers(ins.markersUnits);
            ins.ClearMarkers(ins.markersPlannedMovement);
            ins.ClearMarkers(ins.markersTargetPoints);
            ins.ClearMarkers(ins.markersTargetArcs);
            ins.ClearMarkers(ins.markersCollisions);
        }

        /// <summary>
        /// Destroys each instance and empties the list. Destroy is deferred to the end of the
        /// frame, so the objects stay visible until then, unlike with ClearMarkersMatchingFilter.
        /// Passing the FilterMarkers result would empty only that scratch list and leave the
        /// markers in their real list, which is why that case logs an error.
        /// </summary>
        void ClearMarkers(List<MarkerInfo> markers)
        {
            if (!Application.isPlaying || markers == null || markers.Count == 0)
                return;

            if (markers == markersFromLastSearch)
            {
                Debug.LogError("Detected destruction of markers in a filter results list: this wouldn't correctly clear the primary line collection, use ClearMarkersMatchingFilter instead!");
            }

            for (int i = 0; i < markers.Count; i++)
            {
                var m = markers[i];
                if (m == null) continue;

                if (m.instance != null)
                {
                    Destroy(m.instance);
                }
            }

            markers.Clear();
        }

        /// <summary>
        /// Removes and destroys markers whose IDs match. An invalidID argument matches any value,
        /// so passing only unitID removes all of that unit's markers across all actions. Matches
        /// are first copied to a scratch list, because removing entries from markers during the
        /// scan would shift the ones after them.
        /// </summary>
        void ClearMarkersMatchingFilter(List<MarkerInfo> markers, int unitID = IDUtility.invalidID, int actionID = IDUtility.invalidID)
        {
            if (!Application.isPlaying || markers == null || markers.Count == 0)
                return;

            if (markersFromLastRemoval == null)
            {
                markersFromLastRemoval = new List<MarkerInfo>();
            }
            else
            {
                markersFromLastRemoval.Clear();
            }

            for (int i = 0, e = markers.Count; i < e; i++)
            {
                var m = markers[i];
                if (m == null) continue;

                bool mark1 = unitID == IDUtility.invalidID || unitID == m.unitID;
                bool mark2 = actionID == IDUtility.invalidID || actionID == m.actionID;
                if (mark1 && mark2)
                {
                    markersFromLastRemoval.Add(m);
                }
            }

            for (int i = 0, e = markersFromLastRemoval.Count; i < e; i++)
            {
                var m = markersFromLastRemoval[i];
                markers.Remove(m);

                // Flags the marker and disables its renderers before destruction, so the
                // MarkerInfo is inert even while other references to it remain.
                m.destroyed = true;
                foreach (var r in m.renderers)
                {
                    r.enabled = false;
                }

                if (m.instance != null)
                {
                    // DestroyImmediate removes the object at once, instead of at frame end as
                    // Destroy does in ClearMarkers.
                    DestroyImmediate(m.instance);
                }
            }
        }

        /// <summary>
        /// Returns the markers whose unitID and actionID match, with each invalidID argument acting
        /// as a wildcard; a null list gives an empty result. For example, filtering by unit 7 alone
        /// returns that unit's markers for every action, and adding action 3 narrows the result to
        /// that pair. The same list object is returned every time and cleared on the next call, so
        /// a caller must finish with one result before searching again.
        /// </summary>
        List<MarkerInfo> FilterMarkers(List<MarkerInfo> markers, int unitID = IDUtility.invalidID, int actionID = IDUtility.invalidID)
        {
            if (markersFromLastSearch == null)
            {
                markersFromLastSearch = new List<MarkerInfo>();
            }
            else
            {
                markersFromLastSearch.Clear();
            }

            if (markers != null)
            {
                for (int i = 0, e = markers.Count; i < e; i++)
                {
                    var m = markers[i];
                    if (m == null) continue;

                    bool mark1 = unitID == IDUtility.invalidID || unitID == m.unitID;
                    bool mark2 = actionID == IDUtility.invalidID || actionID == m.actionID;
                    if (mark1 && mark2)
                    {
                        markersFromLastSearch.Add(m);
                    }
                }
            }

            return markersFromLastSearch;
        }

        /// <summary>
        /// Moves, rotates and scales an existing marker in holder space, raising it by the settings
        /// offset. Does nothing for a null marker, a destroyed instance or null settings.
        /// </summary>
        void RetransformMarker(MarkerInfo mi, MarkerSettings settings, Vector3 position, Quaternion rotation, Vector3 scale)
        {
            if (mi == null || mi.instance == null || settings == null)
                return;

            mi.instance.transform.localPosition = position + Vector3.up * settings.verticalOffset;
            mi.instance.transform.localRotation = rotation;
            mi.instance.transform.localScale = scale;
        }

        /// <summary>
        /// Writes emission colour and visibility to every renderer of the marker through the shared
        /// block, and caches both values for pulses. Markers whose instance is inactive are
        /// skipped, so a hidden marker keeps its old colour and cache until it is repainted while
        /// active.
        /// </summary>
        void RepaintMarker(MarkerInfo mi, Color color, float visiblity = 1f)
        {
            if (mi == null || mi.instance == null)
                return;

            if (!mi.instance.activeSelf)
                return;

            if (mi.renderers == null)
                return;

            mpb.Clear();
            mpb.SetColor(shaderID_EmissionColor, color);
            mpb.SetFloat(shaderID_Visibility, visiblity);
            mi.colorLast = color;
            mi.visibilityLast = visiblity;

            for (int j = 0; j < mi.renderers.Count; j++)
            {
                var r = mi.renderers[j];
                if (r != null)
                {
                    r.SetPropertyBlock(mpb);
                }
            }
        }

        /// <summary>
        /// Single-renderer form used by pulses. It doesn't touch the marker's cached colour, so one
        /// pulse never changes the colour that the next default pulse starts from.
        /// </summary>
        void RepaintRenderer(MeshRenderer mr, Color color, float visiblity = 1f)
        {
            if (mr == null || !mr.gameObject.activeInHierarchy)
                return;

            mpb.Clear();
            mpb.SetColor(shaderID_EmissionColor, color);
            mpb.SetFloat(shaderID_Visibility, visiblity);
            mr.SetPropertyBlock(mpb);
        }

        /// <summary>
        /// Creates or refreshes the footprint marker of one combat unit. Units that can't be shown
        /// in the overlay lose their marker instead, so this call also handles removal. Otherwise
        /// it picks a pose, colour, accent colour and glow material and applies them.
        /// </summary>
        public static void OnUnitChange(CombatEntity unitCombat)
        {
            if (!Application.isPlaying || ins == null) return;

            if (unitCombat == null || !unitCombat.hasId)
            {
                return;
            }

            int id = unitCombat.id.id;

            var unitPersistent = IDUtility.GetLinkedPersistentEntity(unitCombat);
            if (!CIHelperOverlays.IsUnitUsableForOverlay(unitPersistent, unitCombat))
            {
                OnUnitRemoval(id);
                return;
            }

            bool friendly = CombatUIUtility.IsUnitFriendly(unitCombat);
            bool selected = id == IDUtility.GetSelectedCombatEntityID();
            bool playerControlled = CombatUIUtility.IsUnitPlayerControllable(unitCombat);
            bool disposable = ScenarioUtility.IsUnitDisplayedAsDisposable(unitPersistent);
            string unitClass = unitPersistent.hasDataKeyUnitClass ? unitPersistent.dataKeyUnitClass.s : null;
            Vector3 pos = unitCombat.position.v;
            Quaternion rot = unitCombat.rotation.q;

            // While simulating, the live position and rotation are used. Otherwise a running
            // replay takes the pose from the unit's view transform, and planning uses the unit's
            // projected position and rotation.
            bool simulating = Contexts.sharedInstance.combat.Simulating;
            if (!simulating)
            {
                if (CombatReplayHelper.IsReplayActive())
                {
                    Transform t = unitCombat.combatView.view.transform;
                    pos = t.position;
                    rot = t.rotation;
                }
                else
                {
                    pos = unitCombat.projectedPosition.v;
                    rot = unitCombat.projectedRotation.q;
                }
            }

            // Selection wins over everything else. Otherwise enemies get colorEnemy. Controllable
            // friendly units get colorFriendlyDisposable or colorFriendly, and non-controllable
            // friendly units get colorFriendlyLocked. For example, a friendly, unselected,
            // non-controllable disposable unit gets colorFriendlyLocked, since disposable status
            // is only checked for controllable units.
            Color unitColor = ins.colorSelected;
            if (!selected)
            {
                if (!friendly)
                    unitColor = ins.colorEnemy;
                else
                {
                    if (playerControlled)
                        if (disposable)
                            unitColor = ins.colorFriendlyDisposable;
                        else
                            unitColor = ins.colorFriendly;
                    else
                        unitColor = ins.colorFriendlyLocked;
                }
            }

            // Accent colour and glow material ignore control state. A friendly unit is split only
            // by disposable status, and a selected unit gets white and materialGlowSelected.
            Color unitColorAccent = Color.white;
            if (!selected)
            {
                if (!friendly)
                    unitColorAccent = ins.colorAccentLightEnemy;
                else
                {
                    if (disposable)
                        unitColorAccent = ins.colorAccentLightFriendlyDisposable;
                    else
                        unitColorAccent = ins.colorAccentLightFriendly;
                }
            }

            Material unitMatGlow = ins.materialGlowSelected;
            if (!selected)
            {
                if (!friendly)
                    unitMatGlow = ins.materialGlowEnemy;
                else
                {
                    if (disposable)
                        unitMatGlow = ins.materialGlowFriendlyDisposable;
                    else
                        unitMatGlow = ins.materialGlowFriendly;
                }
            }

            var markersFiltered = ins.FilterMarkers(ins.markersUnits, id);
            var markerSettings = string.Equals(UnitClassKeys.tank, unitClass) ? ins.settingsUnitTank : ins.settingsUnitMech;
            if (markersFiltered.Count > 0)
            {
                for (int i = 0; i < markersFiltered.Count; i++)
                {
                    var marker = markersFiltered[i];
                    ins.RetransformMarker(marker, markerSettings, pos, rot, Vector3.one);
                    ins.RepaintMarker(marker, unitColor);

                    // Accent light and glow are set only when the combatAccentLights setting is
                    // on, and only on markers that already exist, so a newly created marker gets
                    // them on the next call. A selected unit's light runs at 2, others at 1.5.
                    if (DataShortcuts.sim.combatAccentLights)
                    {
                        if (marker.helperUnit != null)
                        {
                            CIHelperWorldMarkerUnit hlp = marker.helperUnit;

                            if (hlp.accentLight != null)
                            {
                                hlp.accentLight.intensity = selected ? 2f : 1.5f;
                                hlp.accentLight.color = unitColorAccent;
                            }

                            if (hlp.accentGlowRenderer != null)
                            {
                                if (hlp.accentGlowRenderer.sharedMaterial != unitMatGlow)
                                {
                                    hlp.accentGlowRenderer.sharedMaterial = unitMatGlow;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // With no marker for this unit yet, one is created; it is visible at creation.
                ins.CreateMarker(ref ins.markersUnits, markerSettings, pos, rot, Vector3.one, unitColor, id);
            }
        }

        /// <summary>
        /// Destroys every marker of the unit, whatever its action ID.
        /// </summary>
        public static void OnUnitRemoval(int unitID)
        {
            if (!Application.isPlaying || ins == null) return;

            ins.ClearMarkersMatchingFilter(ins.markersUnits, unitID);
        }

        /// <summary>
        /// The one unit currently shown as painted by the three-argument OnUnitTargetPainting, or
        /// invalidID when there is none.
        /// </summary>
        static int targetUnitIDLast = IDUtility.invalidID;
        /// <summary>
        /// Places or moves the waypoint marker for one unit action at destination, coloured by
        /// whether faction is friendly. There is one marker per unit and action pair, so repeated
        /// calls move it rather than add more.
        /// </summary>
        public static void OnPlannedPathChange(int unitID, int actionID, string faction, Vector3 destination)
        {
            if (!Application.isPlaying || ins == null) return;

            bool friendly = CombatUIUtility.IsFactionFriendly(faction);
            var color = friendly ? ins.colorFriendly : ins.colorEnemy;

            var markersFiltered = ins.FilterMarkers(ins.markersPlannedMovement, unitID, actionID);
            if (markersFiltered.Count > 0)
            {
                for (int i = 0; i < markersFiltered.Count; i++)
                {
                    var marker = markersFiltered[i];
                    ins.RetransformMarker(marker, ins.settingsPathWaypoint, destination, Quaternion.identity, Vector3.one);
                    ins.RepaintMarker(marker, color);
                }
            }
            else
            {
                ins.CreateMarker(ref ins.markersPlannedMovement, ins.settingsPathWaypoint, destination, Quaternion.identity, Vector3.one, color, unitID, actionID, ins.lastPlanningMarkerVisibility);
            }
        }

        /// <summary>
        /// Pulses the direction renderer that matches direction, from the marker's own colour to
        /// four times it, and pulses the center renderer to a smaller 1.1 scale. A direction with
        /// no renderer still pulses the center.
        /// </summary>
        public static void OnUnitDirectionHit(int unitID, string direction)
        {
            if (!Application.isPlaying || ins == null)
                return;

            var markersFiltered = ins.FilterMarkers(ins.markersUnits, unitID);
            if (markersFiltered.Count > 0)
            {
                for (int i = 0; i < markersFiltered.Count; i++)
                {
                    var marker = markersFiltered[i];
                    if (marker.helperUnit != null)
                    {
                        var mr = marker.helperUnit.GetDirectionRenderer(direction);
                        if (mr != null)
                        {
                            PingRenderer(marker, mr, false);
                        }

                        if (marker.helperUnit.centerRenderer != null)
                        {
                            PingRenderer(marker, marker.helperUnit.centerRenderer, scaleTo: 1.1f);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Drives the landing effect from timeNormalized, clamped to 0..1. Progress is eased as 1 -
        /// (1 - t)^exponent, so exponent 2 and t = 0.3 give 0.51. With 4 loops that becomes 2.04:
        /// the dashes have scrolled by that amount and the ring cycle sits at 0.04. With the
        /// default ranges this gives ring radius 0.1696, decal size 8.32 and alpha 0.9984, since
        /// alpha falls with the square of the cycle.
        /// </summary>
        public static void OnUnitLandingUpdate(int unitID, float timeNormalized)
        {
            if (!Application.isPlaying || ins == null) return;

            timeNormalized = Mathf.Clamp01(timeNormalized);

            float lengthNormalized = 1f - Mathf.Pow(1f - timeNormalized, ins.landingExponent);
            var offsetPrimary = ins.landingLineOffsetPrimary - lengthNormalized * ins.landingLineLoops;
            var offsetSecondary = ins.landingLineOffsetSecondary - lengthNormalized * ins.landingLineLoops;

            // Line alpha works out to landingFadeLength - t / landingFadeLength, clamped to 0..1.
            // With 0.1 that is 0.1 at t = 0 and 0 from t = 0.01 onward. A zero fade length would
            // divide by zero, so it is treated as full alpha.
            var fadeLength = UtilityMath.RoughlyEqual(ins.landingFadeLength, 0f) ? 1f : Mathf.Clamp01(1f - (timeNormalized * (1f / ins.landingFadeLength) + 1f - ins.landingFadeLength));

            float valueLoopSmooth = (lengthNormalized * ins.landingLineLoops) % 1f;
            float valueAlpha = Mathf.Lerp(ins.landingRingAlpha.x, ins.landingRingAlpha.y, 1f - Mathf.Pow(valueLoopSmooth, 2f));
            float valueRadius = Mathf.Lerp(ins.landingRingRadius.x, ins.landingRingRadius.y, valueLoopSmooth);
            float valueDecalSize = Mathf.Lerp(ins.landingDecalSizeMin, ins.landingDecalSizeMax, valueLoopSmooth);

            var markersFiltered = ins.FilterMarkers(ins.markersUnits, unitID);
            if (markersFiltered.Count > 0)
            {
                for (int i = 0; i < markersFiltered.Count; i++)
                {
                    var marker = markersFiltered[i];
                    if (marker.helperUnit != null)
                    {
                        // Turns the landing objects on at the first update. OnUnitLandingEnd, and
                        // hiding the planning markers, switch them off again.
                        if (!marker.helperUnit.landingHolder.activeSelf)
                        {
                            marker.helperUnit.landingHolder.SetActive(true);
                        }

                        var line = marker.helperUnit.landingLinePrimary;
                        line.DashOffset = offsetPrimary;
                        line.ColorStart = line.ColorStart.WithAlpha(fadeLength);

                        foreach (var lineSec in marker.helperUnit.landingLinesSecondary)
                        {
                            lineSec.DashOffset = offsetSecondary;
                            lineSec.ColorStart = lineSec.ColorStart.WithAlpha(fadeLength);
                        }

                        var decal = marker.helperUnit.landingDecal;
                        // The decal's height stays fixed at 12 while its footprint follows the
                        // cycle.
                        decal.transform.localScale = new Vector3(valueDecalSize, 12f, valueDecalSize);
                        decal.Fade = valueAlpha;

                        var disc = marker.helperUnit.landingDisc;
                        disc.Radius = valueRadius;
                        disc.Color = disc.Color.WithAlpha(valueAlpha);
                    }
                }
            }
        }

        /// <summary>
        /// Hides the landing objects of every marker for the unit.
        /// </summary>
        public static void OnUnitLandingEnd(int unitID)
        {
            if (!Application.isPlaying || ins == null) return;

            var markersFiltered = ins.FilterMarkers(ins.markersUnits, unitID);
            if (markersFiltered.Count > 0)
            {
                for (int i = 0; i < markersFiltered.Count; i++)
                {
                    var marker = markersFiltered[i];
                    if (marker.helperUnit != null)
                    {
                        if (marker.helperUnit.landingHolder.activeSelf)
                        {
                            marker.helperUnit.landingHolder.SetActive(false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes the waypoint of one unit action; OnPlannedPathsRemoval below removes all of the
        /// unit's waypoints.
        /// </summary>
        public static void OnPlannedPathRemoval(int unitID, int actionID)
        {
            if (!Application.isPlaying || ins == null) return;

            ins.ClearMarkersMatchingFilter(ins.markersPlannedMovement, unitID, actionID);
        }

        public static void OnPlannedPathsRemoval(int unitID)
        {
            if (!Application.isPlaying || ins == null) return;

            ins.ClearMarkersMatchingFilter(ins.markersPlannedMovement, unitID);
        }

        /// <summary>
        /// Places or moves the target-point marker for one unit action at target, recolours it by
        /// faction and applies visible.
        /// </summary>
        public static void OnPositionTargetChange(int unitID, int actionID, string faction, Vector3 origin, Vector3 target, bool visible)
        {
            if (!Application.isPlaying || ins == null) return;

            bool friendly = CombatUIUtility.IsFactionFriendly(faction);
            var color = friendly ? ins.colorFriendly : ins.colorEnemy;

            var markersFiltered = ins.FilterMarkers(ins.markersTargetPoints, unitID, actionID);
            if (markersFiltered.Count > 0)
            {
                for (int i = 0; i < markersFiltered.Count; i++)
                {
                    var marker = markersFiltered[i];
                    ins.RetransformMarker(marker, ins.settingsTargetPoint, target, Quaternion.identity, Vector3.one);
                    ins.RepaintMarker(marker, color);
                    ins.SetMarkerVisible(marker, visible);
                }
            }
            else
            {
                ins.CreateMarker(ref ins.markersTargetPoints, ins.settingsTargetPoint, target, Quaternion.identity, Vector3.one, color, unitID, actionID, visible);
            }
        }

        /// <summary>
        /// Removing a position target also removes the arc marker of the same action.
        /// </summary>
        public static void OnPositionTargetRemoval(int unitID, int actionID)
        {
            if (!Application.isPlaying || ins == null) return;

            ins.ClearMarkersMatchingFilter(ins.markersTargetPoints, unitID, actionID);
            ins.ClearMarkersMatchingFilter(ins.markersTargetArcs, unitID, actionID);
        }

        public static void OnPositionTargetsRemoval(int unitID)
        {
            if (!Application.isPlaying || ins == null) return;

            ins.ClearMarkersMatchingFilter(ins.markersTargetPoints, unitID);
            ins.ClearMarkersMatchingFilter(ins.markersTargetArcs, unitID);
        }

        /// <summary>
        /// Moves the painted highlight to targetUnitID: it unpaints the previous target, paints the
        /// new one in sourceFaction's colour and records it. A repeated call for the same target
        /// returns at once, so it neither pulses again nor recolours.
        /// </summary>
        public static void OnUnitTargetPainting(int sourceUnitID, int targetUnitID, string sourceFaction)
        {
            if (!Application.isPlaying || ins == null || targetUnitIDLast == targetUnitID) return;

            if (targetUnitIDLast != IDUtility.invalidID)
            {
                OnUnitTargetPainting(targetUnitIDLast, false);
            }

            OnUnitTargetPainting(targetUnitID, true, sourceFaction);

            targetUnitIDLast = targetUnitID;
        }

        /// <summary>
        /// Shows or hides the painted overlay on every marker for targetUnitID. The pulse runs only
        /// when the overlay turns on: from the source faction's colour to four times it, at scale
        /// 1.25. Repeated calls with the same state change nothing visible.
        /// </summary>
        public static void OnUnitTargetPainting(int targetUnitID, bool painted, string sourceFaction = null)
        {
            if (!Application.isPlaying || ins == null) return;

            var markersFiltered = ins.FilterMarkers(ins.markersUnits, targetUnitID);
            if (markersFiltered.Count > 0)
            {
                var color = CombatUIUtility.IsFactionFriendly(sourceFaction) ? ins.colorFriendly : ins.colorEnemy;

                for (int i = 0; i < markersFiltered.Count; i++)
                {
                    var marker = markersFiltered[i];
                    var mr = marker.helperUnit.targetPaintedRenderer;
                    if (mr.gameObject.activeSelf != painted)
                    {
                        mr.gameObject.SetActive(painted);

                        if (painted)
                        {
                            PingRenderer(marker, mr, true, 1.25f, color, color * 4f);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears both the painted target and the painted source's cone and ring, and resets both
        /// records to invalidID.
        /// </summary>
        public static void OnUnitTargetPaintingEnd()
        {
            if (!Application.isPlaying || ins == null) return;

            if (targetUnitIDLast != IDUtility.invalidID)
            {
                OnUnitTargetPainting(targetUnitIDLast, false);
                targetUnitIDLast = IDUtility.invalidID;
            }

            if (sourceUnitIDLast != IDUtility.invalidID)
            {
                OnUnitRangeDisabled(sourceUnitIDLast, true, true);
                sourceUnitIDLast = IDUtility.invalidID;
            }
        }

        /// <summary>
        /// Unit whose range is currently drawn for painting. OnUnitTargetPaintingEnd, or a change
        /// to a different source, hides that unit's cone and ring.
        /// </summary>
        static int sourceUnitIDLast = IDUtility.invalidID;
        /// <summary>
        /// Hides the previous source's range when the source changes, records the new source, then
        /// draws its range with the painted colour profile.
        /// </summary>
        public static void OnUnitRangeChangePainted(int sourceUnitID, string actionLookupKey, Vector3 origin, Vector3 target, bool showCone, bool showRing)
        {
            if (sourceUnitIDLast != IDUtility.invalidID && sourceUnitIDLast != sourceUnitID)
            {
                OnUnitRangeDisabled(sourceUnitIDLast, true, true);
            }

            sourceUnitIDLast = sourceUnitID;

            OnUnitRangeChange(sourceUnitID, actionLookupKey, origin, target, showCone, showRing, false);
        }

        /// <summary>
        /// Draws one unit's weapon range for an action: a three-band cone from minimum to maximum
        /// range, split at the optimal range, and a ring over the optimal band, both turned to face
        /// target. The data comes from the part in the action's equipment socket: its optimal
        /// range, cached min and max range stats, and its scatter angle at the prediction time,
        /// clamped to 1..60 for the cone arc.
        /// </summary>
        public static void OnUnitRangeChange(int sourceUnitID, string actionLookupKey, Vector3 origin, Vector3 target, bool showCone, bool showRing, bool factionColor)
        {
            var markersFiltered = ins.FilterMarkers(ins.markersUnits, sourceUnitID);

            var entityCombat = IDUtility.GetCombatEntity(sourceUnitID);
            var entityPersistent = IDUtility.GetLinkedPersistentEntity(entityCombat);
            bool friendly = CombatUIUtility.IsUnitFriendly(entityPersistent);

            var dataAction = DataMultiLinker<DataContainerAction>.GetEntry(actionLookupKey);
            var partSocket = dataAction.dataEquipment.partSocket;
            var part = EquipmentUtility.GetPartInUnit(entityPersistent, partSocket);

            var seg = ActionUtility.GetOptimalRange(actionLookupKey, entityPersistent, part);
            float partMinRange = DataHelperStats.GetCachedStatForPart("wpn_range_min", part);
            float partMaxRange = DataHelperStats.GetCachedStatForPart("wpn_range_max", part);
            float partAimRadius = ActionUtility.GetScatterAngleAtTime(entityCombat, part, Contexts.sharedInstance.combat.predictionTime.f);
            partAimRadius = Mathf.Clamp(partAimRadius, 1f, 60f);
            float targetRange = (target - origin).magnitude;

            var targetDir = (target - origin).normalized;
            // A target on top of the origin gives no direction, so identity is used instead of
            // LookRotation on a zero vector.
            var targetRot = UtilityMath.RoughlyEqual(targetDir.sqrMagnitude, 0f) ? Quaternion.identity : Quaternion.LookRotation(targetDir);

            Debug.Log($"OnUnitRangeChange | {entityPersistent.ToLog()} | Part: {part.ToLog()} | Show cone/ring: {showCone}/{showRing} | Optimal range: {seg.x} - {seg.y} | Full range: {partMinRange} - {partMaxRange} | {targetRange} | Angle: {partAimRadius}");

            // Keeps each band boundary at least one unit past the previous one. With min range 0,
            // optimal range 20..50 and max range 80, the radii are 3, 20, 50 and 80, so the cone
            // bands are 3..20, 20..50 and 50..80.
            float radiusIn = Mathf.Max(3f, partMinRange);
            float radiusOut = Mathf.Max(radiusIn + 1f, seg.x);
            float radiusOut2 = Mathf.Max(radiusOut + 1f, seg.y);
            float radiusOut3 = Mathf.Max(radiusOut + 1f, partMaxRange);

            var colorProfile = factionColor ? (friendly ? ins.colorProfileFriendly : ins.colorProfileEnemy) : ins.colorProfilePainted;
            Color colorInactiveForegroundIn = colorProfile.coneSuboptimalInactiveOuter;
            Color colorInactiveForegroundOut = colorProfile.coneSuboptimalInactiveInner;
            Color colorInactiveBackground = colorProfile.coneOptimalInactive;
            Color colorActiveBackgroundIn = colorProfile.coneSuboptimalInactiveInner;
            Color colorActiveBackgroundOut = colorProfile.coneSuboptimalInactiveOuter;

            // Records which band holds the target: below optimal is -1 and lights the inner band,
            // inside is 0 and lights the optimal band, beyond is 1 and lights the outer band. With
            // optimal 20..50, targets at 10, 35 and 60 give -1, 0 and 1, and targets exactly at 20
            // or 50 count as optimal.
            int mode = targetRange < seg.x ? -1 : targetRange > seg.y ? 1 : 0;
            if (mode == -1)
            {
                colorInactiveForegroundIn = colorProfile.coneSuboptimalActiveOuter;
                colorInactiveForegroundOut = colorProfile.coneSuboptimalActiveInner;
            }
            else if (mode == 0)
            {
                colorInactiveBackground = colorProfile.coneOptimalActive;
            }
            else if (mode == 1)
            {
                colorActiveBackgroundIn = colorProfile.coneSuboptimalActiveInner;
                colorActiveBackgroundOut = colorProfile.coneSuboptimalActiveOuter;
            }

            for (int i = 0; i < markersFiltered.Count; i++)
            {
                var marker = markersFiltered[i];
                if (marker.helperUnit == null || marker.helperUnit.rangeHelper == null)
                {
                    continue;
                }

                var rh = marker.helperUnit.rangeHelper;
                var hierarchyTransform = rh.transform;

                if (hierarchyTransform.rotation != targetRot)
                {
                    hierarchyTransform.rotation = targetRot;
                }

                var pmcCone = rh.pmcCone;
                var pmcRing = rh.pmcRing;
                if (showCone)
                {
                    // The cone needs exactly three loops; any other count is replaced by three
                    // fresh loops, which the comparisons below then fill.
                    if (pmcCone.loops == null || pmcCone.loops.Count != 3)
                    {
                        pmcCone.loops = new List<ProceduralMeshCircular.MeshLoop> { new ProceduralMeshCircular.MeshLoop(), new ProceduralMeshCircular.MeshLoop(), new ProceduralMeshCircular.MeshLoop() };
                    }

                    bool rebuildNeeded = false;
                    var c1 = pmcCone.loops[0];
                    var c2 = pmcCone.loops[1];
                    var c3 = pmcCone.loops[2];

                    // Arc, radii and colours are compared before being assigned, and Rebuild runs
                    // only when one of them changed, so repeated calls with the same inputs don't
                    // rebuild the mesh.
                    if (!UtilityMath.RoughlyEqual(pmcCone.arc, partAimRadius))
                    {
                        pmcCone.arc = partAimRadius;
                        rebuildNeeded = true;
                    }

                    if (!UtilityMath.RoughlyEqual(c1.radiusIn, radiusIn) || !UtilityMath.RoughlyEqual(c1.radiusOut, radiusOut) ||
                        !UtilityMath.RoughlyEqual(c2.radiusIn, radiusOut) || !UtilityMath.RoughlyEqual(c2.radiusOut, radiusOut2) ||
                        !UtilityMath.RoughlyEqual(c3.radiusIn, radiusOut2) || !UtilityMath.RoughlyEqual(c3.radiusOut, radiusOut3))
                    {
                        c1.radiusIn = radiusIn;
                        c1.radiusOut = radiusOut;
                        c2.radiusIn = radiusOut;
                        c2.radiusOut = radiusOut2;
                        c3.radiusIn = radiusOut2;
                        c3.radiusOut = radiusOut3;
                        rebuildNeeded = true;
                    }

                    var vcc1 = c1.customVertexColor;
                    var vcc2 = c2.customVertexColor;
                    var vcc3 = c3.customVertexColor;

                    if (vcc1.colorIn != colorInactiveForegroundIn || vcc1.colorOut != colorInactiveForegroundOut ||
                        vcc2.colorIn != colorInactiveBackground || vcc2.colorOut != colorInactiveBackground ||
                        vcc3.colorIn != colorActiveBackgroundIn || vcc3.colorOut != colorActiveBackgroundOut)
                    {
                        vcc1.colorIn = colorInactiveForegroundIn;
                        vcc1.colorOut = colorInactiveForegroundOut;
                        vcc2.colorIn = colorInactiveBackground;
                        vcc2.colorOut = colorInactiveBackground;
                        vcc3.colorIn = colorActiveBackgroundIn;
                        vcc3.colorOut = colorActiveBackgroundOut;
                        rebuildNeeded = true;
                    }

                    if (!pmcCone.mr.enabled)
                    {
                        pmcCone.mr.enabled = true;
                    }

                    if (rebuildNeeded)
                    {
                        pmcCone.Rebuild();
                    }
                }
                else
                {
                    if (pmcCone.mr.enabled)
                    {
                        pmcCone.mr.enabled = false;
                    }
                }

                // The ring is a single loop over the optimal band, radiusOut..radiusOut2, and only
                // its radii are set here.
                if (showRing)
                {
                    if (pmcRing.loops == null || pmcRing.loops.Count != 1)
                    {
                        pmcRing.loops = new List<ProceduralMeshCircular.MeshLoop> { new ProceduralMeshCircular.MeshLoop() };
                    }

                    bool rebuildNeeded = false;
                    var r1 = pmcRing.loops[0];

                    if (!UtilityMath.RoughlyEqual(r1.radiusIn, radiusOut) || !UtilityMath.RoughlyEqual(r1.radiusOut, radiusOut2))
                    {
                        r1.radiusIn = radiusOut;
                        r1.radiusOut = radiusOut2;
                        rebuildNeeded = true;
                    }

                    if (!pmcRing.mr.enabled)
                    {
                        pmcRing.mr.enabled = true;
                    }

                    if (rebuildNeeded)
                    {
                        pmcRing.Rebuild();
                    }
                }
                else
                {
                    if (pmcRing.mr.enabled)
                    {
                        pmcRing.mr.enabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Turns off the cone and/or ring renderer of one marker; markers without a range helper
        /// are skipped.
        /// </summary>
        static void DisableRange(MarkerInfo mi, bool disableCone, bool disableRing)
        {
            if (mi.helperUnit == null || mi.helperUnit.rangeHelper == null)
            {
                return;
            }

            if (disableCone)
            {
                var pmcCone = mi.helperUnit.rangeHelper.pmcCone;
                if (pmcCone.mr.enabled)
                {
                    pmcCone.mr.enabled = false;
                }
            }

            if (disableRing)
            {
                var pmcRing = mi.helperUnit.rangeHelper.pmcRing;
                if (pmcRing.mr.enabled)
                {
                    pmcRing.mr.enabled = false;
                }
            }
        }

        /// <summary>
        /// Hides the chosen range meshes on every marker of the unit.
        /// </summary>
        public static void OnUnitRangeDisabled(int unitID, bool disableCone, bool disableRing)
        {
            if (!Application.isPlaying || ins == null) return;

            var markersFiltered = ins.FilterMarkers(ins.markersUnits, unitID);
            if (markersFiltered.Count > 0)
            {
                for (int i = 0; i < markersFiltered.Count; i++)
                {
                    var marker = markersFiltered[i];
                    DisableRange(marker, disableCone, disableRing);
                }
            }
        }

        /// <summary>
        /// Hides ranges on all unit markers whose unit isn't in unitIDs, so an empty set hides
        /// every range.
        /// </summary>
        public static void DisableUnitRangesNotInSet(HashSet<int> unitIDs, bool disableCone, bool disableRing)
        {
            for (int i = 0; i < ins.markersUnits.Count; i++)
            {
                var marker = ins.markersUnits[i];
                if (unitIDs.Contains(marker.unitID))
                {
                    continue;
                }

                DisableRange(marker, disableCone, disableRing);
            }
        }

        /// <summary>
        /// Shows one source's lock on a target and the source's targeting arc, within the
        /// OnUnitTargetLockPreUpdate / OnUnitTargetLockPostUpdate cycle. Each target marker has a
        /// fixed number of overlay slots, held as parallel lists of source IDs and renderers. After
        /// PostUpdate the source lists are empty, so a call made outside that cycle finds no slot
        /// and shows no overlay.
        /// </summary>
        public static void OnUnitTargetLock(int sourceUnitID, int sourceActionID, string sourceFaction, Vector3 sourcePosition, Vector3 targetPosition, int targetUnitID = IDUtility.invalidID)
        {
            var color = CombatUIUtility.IsFactionFriendly(sourceFaction) ? ins.colorFriendly : ins.colorEnemy;

            // The direction is flattened before use; the arc is placed 2 units in front of the
            // source, facing the target, at scale 40.
            var forwardFlat = UtilityVector3.Flatten(targetPosition - sourcePosition).normalized;
            var targetRotation = Quaternion.LookRotation(forwardFlat);
            var sourcePosFlat = sourcePosition + forwardFlat * 2f;

            var target = ins.FilterMarkers(ins.markersUnits, targetUnitID);
            if (targetUnitID != IDUtility.invalidID && target.Count > 0)
            {
                for (int i = 0; i < target.Count; i++)
                {
                    var tm = target[i];

                    // Keeps the slot this source already holds, or else claims the first free slot
                    // (one holding invalidID). For example, with three slots where units 4 and 9
                    // hold the first two, a new source 12 takes the third, and a fourth source
                    // finds none and gets no overlay.
                    int index = tm.helperUnit.targetLockSources.IndexOf(sourceUnitID);
                    if (index == -1)
                    {
                        for (int j = 0; j < tm.helperUnit.targetLockSources.Count; j++)
                        {
                            if (tm.helperUnit.targetLockSources[j] == IDUtility.invalidID)
                            {
                                index = j;
                                break;
                            }
                        }

                        if (index != -1)
                        {
                            tm.helperUnit.targetLockSources[index] = sourceUnitID;

                            var mrOverlay = tm.helperUnit.targetLockRenderers[index];
                            if (!mrOverlay.gameObject.activeSelf)
                            {
                                mrOverlay.gameObject.SetActive(true);
                                // Only an overlay that was switched off pulses, so a lock carried
                                // over from the previous update stays still.
                                PingRenderer(tm, mrOverlay, true, 1.25f, color, color * 4f);
                            }
                        }
                    }

                    if (index != -1)
                    {
                        // Runs for kept and newly claimed slots alike, so each overlay turns to
                        // face its source on every update.
                        tm.helperUnit.targetLockRenderers[index].transform.LookAt(sourcePosition, Vector3.up);
                    }
                }
            }

            // Shows the arc again after PreUpdate hid every arc, so arcs with no lock in this
            // update stay hidden.
            var source = ins.FilterMarkers(ins.markersTargetArcs, sourceUnitID, sourceActionID);
            if (source.Count > 0)
            {
                for (int i = 0; i < source.Count; i++)
                {
                    var marker = source[i];
                    ins.RetransformMarker(marker, ins.settingsTargetArc, sourcePosFlat, targetRotation, Vector3.one * 40f);
                    ins.RepaintMarker(marker, color);
                    ins.SetMarkerVisible(marker, true);
                }
            }
            else
            {
                ins.CreateMarker(ref ins.markersTargetArcs, ins.settingsTargetArc, sourcePosFlat, targetRotation, Vector3.one * 40f, color, sourceUnitID, sourceActionID, true);
            }
        }

        /// <summary>
        /// Destroys the arc of the disposed action and hides the unit's cone and ring.
        /// </summary>
        public static void OnTargetedActionDisposal(int unitID, int actionID)
        {
            if (!Application.isPlaying || ins == null) return;

            ins.ClearMarkersMatchingFilter(ins.markersTargetArcs, unitID, actionID);
            OnUnitRangeDisabled(unitID, true, true);
        }

        /// <summary>
        /// Starts a lock update: hides all target arcs and gives every unit marker a source list as
        /// long as its lock renderer list, filled with invalidID. PostUpdate empties these lists,
        /// so this refill runs on every update.
        /// </summary>
        public static void OnUnitTargetLockPreUpdate()
        {
            if (!Application.isPlaying || ins == null) return;

            ins.SetMarkersVisible(ins.markersTargetArcs, false);

            for (int i = 0; i < ins.markersUnits.Count; i++)
            {
                var marker = ins.markersUnits[i];
                if (marker.helperUnit.targetLockSources == null ||
                    marker.helperUnit.targetLockSources.Count != marker.helperUnit.targetLockRenderers.Count)
                {
                    marker.helperUnit.targetLockSources = new List<int>(marker.helperUnit.targetLockRenderers.Count);
                    foreach (var mr in marker.helperUnit.targetLockRenderers)
                    {
                        marker.helperUnit.targetLockSources.Add(IDUtility.invalidID);
                    }
                }
            }
        }

        /// <summary>
        /// Ends a lock update: every overlay whose slot still holds invalidID is switched off, then
        /// the list is emptied so the next PreUpdate starts with free slots.
        /// </summary>
        public static void OnUnitTargetLockPostUpdate()
        {
            if (!Application.isPlaying || ins == null) return;

            for (int i = 0; i < ins.markersUnits.Count; i++)
            {
                var marker = ins.markersUnits[i];

                for (int j = 0; j < marker.helperUnit.targetLockSources.Count; j++)
                {
                    var id = marker.helperUnit.targetLockSources[j];
                    var mr = marker.helperUnit.targetLockRenderers[j];
                    if (id == IDUtility.invalidID && mr.gameObject.activeSelf)
                    {
                        mr.gameObject.SetActive(false);
                    }
                }

                marker.helperUnit.targetLockSources.Clear();
            }
        }

        /// <summary>
        /// Paints every unit that a melee action in meleeActions contacts at projectedTime, and
        /// unpaints all others, through the two-argument OnUnitTargetPainting, which doesn't touch
        /// targetUnitIDLast. The colour follows the contacted unit's own faction, with "Invaders"
        /// used when none is found. Pulses fire only for units that newly enter contact.
        /// </summary>
        public static void UpdateMeleeMarker(IGroup<ActionEntity> meleeActions, float projectedTime)
        {
            if (!Application.isPlaying || ins == null) return;

            ins.markersMeleeTargetID.Clear();
            foreach (var action in meleeActions)
            {
                if (TimeUtility.ContainsTime(projectedTime, action.startTime.f, action.duration.f))
                {
                    foreach (var id in action.movementMeleeContacts.combatIDs)
                    {
                        ins.markersMeleeTargetID.Add(id);
                    }
                }
            }

            foreach (var marker in ins.markersUnits)
            {
                var unitID = marker.unitID;
                var isMelee = ins.markersMeleeTargetID.Contains(unitID);
                string faction = "Invaders";
                var persistent = IDUtility.GetPersistentEntity(unitID);
                if (isMelee && persistent != null && persistent.hasFaction)
                {
                    faction = IDUtility.GetPersistentEntity(unitID).faction.s;
                }

                OnUnitTargetPainting(unitID, isMelee, faction);
            }
        }

        /// <summary>
        /// Updates a unit's collision warning at position. The intensity goes through
        /// collisionWarningCurve, and the result sets the size between the far and close scales,
        /// the visibility value and the light intensity; the light stays on only above 0.25. With a
        /// curve output of 0.5 and collisionWarningLightIntensity 2, the light gets 1 and is
        /// enabled.
        /// </summary>
        public static void OnCollisionWarningAdded(int unitID, Vector3 position, float intensity)
        {
            if (!Application.isPlaying || ins == null) return;

            var markersFiltered = ins.FilterMarkers(ins.markersCollisions, unitID);
            if (markersFiltered.Count > 0)
            {
                for (int i = 0; i < markersFiltered.Count; i++)
                {
                    var marker = markersFiltered[i];
                    marker.instance.SetActive(true);
                    marker.unitID = unitID;

                    float curveValue = ins.collisionWarningCurve.Evaluate(intensity);
                    Vector3 size = Vector3.Lerp(ins.collisionWarningSizeFar, ins.collisionWarningSizeClose, curveValue);

                    ins.RetransformMarker(marker, ins.settingsCollisions, position, Quaternion.identity, size);
                    ins.RepaintMarker(marker, Color.white, curveValue);

                    var light = marker.instance.gameObject.GetComponentInChildren<Light>();
                    if (light != null)
                    {
                        light.intensity = curveValue * ins.collisionWarningLightIntensity;
                        light.enabled = light.intensity > 0.25f;
                    }
                }
            }
            else
            {
                // With no marker yet, this call only creates one, at the origin with unit scale.
                // Position and size arrive with the next call for this unit.
                ins.CreateMarker(ref ins.markersCollisions, ins.settingsCollisions, Vector3.zero, Quaternion.identity, Vector3.one, Color.white, unitID);
            }
        }

        /// <summary>
        /// Deactivates instead of destroying, so the unit's next warning reuses the marker.
        /// </summary>
        public static void OnCollisionWarningRemoval(int unitID)
        {
            if (!Application.isPlaying || ins == null) return;

            var markersFiltered = ins.FilterMarkers(ins.markersCollisions, unitID);
            if (markersFiltered.Count > 0)
            {
                for (int i = 0; i < markersFiltered.Count; i++)
                {
                    var marker = markersFiltered[i];
                    marker.instance.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Deactivates every collision warning marker and keeps them for reuse.
        /// </summary>
        public static void OnCollisionWarningsRemoval()
        {
            if (!Application.isPlaying || ins == null) return;

            for (int i = 0; i < ins.markersCollisions.Count; i++)
            {
                var marker = ins.markersCollisions[i];
                marker.instance.SetActive(false);
            }
        }

        /// <summary>
        /// Shows or hides the unit's markers; destroyed markers stay hidden.
        /// </summary>
        public static void OnUnitVisibilityChanged(int unitID, bool visible)
        {
            if (!Application.isPlaying || ins == null) return;

            var markersFiltered = ins.FilterMarkers(ins.markersUnits, unitID);
            ins.SetMarkersVisible(markersFiltered, visible);
        }

        /// <summary>
        /// Recolours a unit's markers after a control change: friendly units get colorFriendly or
        /// colorFriendlyLocked, enemies get colorEnemy. Unlike OnUnitChange, it ignores selection
        /// and disposable status.
        /// </summary>
        public static void OnUnitControlChanged(int unitID)
        {
            if (!Application.isPlaying || ins == null) return;

            var combat = IDUtility.GetCombatEntity(unitID);
            if (combat == null) return;

            var persistent = IDUtility.GetLinkedPersistentEntity(combat);
            if (persistent == null) return;

            bool friendly = CombatUIUtility.IsFactionFriendly(persistent.faction.s);
            bool control = CombatUIUtility.IsUnitPlayerControllable(combat);
            var color = friendly ? (control ? ins.colorFriendly : ins.colorFriendlyLocked) : ins.colorEnemy;

            var markersFiltered = ins.FilterMarkers(ins.markersUnits, unitID);
            if (markersFiltered.Count > 0)
            {
                for (int i = 0; i < markersFiltered.Count; i++)
                {
                    var marker = markersFiltered[i];
                    ins.RepaintMarker(marker, color);
                }
            }
        }

        /// <summary>
        /// Toggles the holder, hiding or showing every marker created under it without changing the
        /// per-marker active states.
        /// </summary>
        public static void SetMarkersVisible(bool visible)
        {
            if (!Application.isPlaying || ins == null || ins.holder == null) return;

            ins.holder.gameObject.SetActive(visible);
        }

        /// <summary>
        /// Parameterless forms of SetPlanningMarkersVisible.
        /// </summary>
        void SetPlannedMarkersOn()
        {
            SetPlanningMarkersVisible(true);
        }

        void SetPlannedMarkersOff()
        {
            SetPlanningMarkersVisible(false);
        }

        /// <summary>
        /// Shows or hides the planning layer and records the state for new waypoints: waypoints,
        /// arcs, target points and collision warnings, plus the per-unit painted, lock, range,
        /// accent and landing pieces. It reads ins without a null check.
        /// </summary>
        public static void SetPlanningMarkersVisible(bool visible)
        {
            ins.lastPlanningMarkerVisibility = visible;
            ins.SetMarkersVisible(ins.markersPlannedMovement, visible);
            ins.SetMarkersVisible(ins.markersTargetArcs, visible);
            ins.SetMarkersVisible(ins.markersTargetPoints, visible);

            if (visible)
            {
                for (int i = 0; i < ins.markersCollisions.Count; i++)
                {
                    // Collision markers are shown only when their index is a value in
                    // markersCollisionsLookup, but hiding covers all of them.
                    if (ins.markersCollisionsLookup.ContainsValue(i))
                    {
                        ins.SetMarkerVisible(ins.markersCollisions[i], visible);
                    }
                }
            }
            else
            {
                ins.SetMarkersVisible(ins.markersCollisions, visible);
            }

            var visibleAccents = DataShortcuts.sim.combatAccentLights;

            for (int i = 0; i < ins.markersUnits.Count; i++)
            {
                var marker = ins.markersUnits[i];
                if (marker.helperUnit == null) continue;
                var helper = marker.helperUnit;

                if (!visible)
                {
                    if (helper.targetPaintedRenderer != null)
                    {
                        helper.targetPaintedRenderer.gameObject.SetActive(false);
                    }

                    foreach (var mr in helper.targetLockRenderers)
                    {
                        if (mr.gameObject.activeSelf)
                        {
                            mr.gameObject.SetActive(false);
                        }
                    }
                }

                // Cone and ring are switched off both when showing and when hiding;
                // OnUnitRangeChange turns them back on.
                if (helper.rangeHelper != null)
                {
                    var pmcCone = helper.rangeHelper.pmcCone;
                    if (pmcCone.mr.enabled)
                    {
                        pmcCone.mr.enabled = false;
                    }

                    var pmcRing = helper.rangeHelper.pmcRing;
                    if (pmcRing.mr.enabled)
                    {
                        pmcRing.mr.enabled = false;
                    }
                }

                // The accent glow and light are on only when the combatAccentLights setting and
                // the requested state are both true.
                if (helper.accentGlowRenderer != null)
                {
                    helper.accentGlowRenderer.enabled = visibleAccents && visible;
                }

                if (helper.accentLight != null)
                {
                    helper.accentLight.enabled = visibleAccents && visible;
                }

                if (!visible && helper.landingHolder != null)
                {
                    helper.landingHolder.SetActive(false);
                }
            }
        }

        void SetMarkersVisible(List<MarkerInfo> markers, bool visible)
        {
            for (int i = 0, e = markers.Count; i < e; i++)
            {
                SetMarkerVisible(markers[i], visible);
            }
        }
        
        /// <summary>
        /// A destroyed marker stays inactive even when visible is true.
        /// </summary>
        void SetMarkerVisible(MarkerInfo mi, bool visible)
        {
            if (mi.instance == null)
                return;

            mi.instance.SetActive(visible && !mi.destroyed);
        }

        /// <summary>
        /// Moves the unit's PathEnd to position, creating it and recording the unit ID on first
        /// use. These objects are instantiated without a parent, so they aren't under holder and
        /// stay visible when the static SetMarkersVisible hides holder.
        /// </summary>
        public static void OnUnitPathChange(CombatEntity unit, Vector3 position)
        {
            if (!Application.isPlaying || ins == null) return;

            if (unit == null)
            {
                return;
            }

            int id = unit.id.id;
            PathEnd obj = null;

            if (ins.unitPathCollisions == null)
            {
                ins.unitPathCollisions = new Dictionary<int, PathEnd>();
            }

            if (!ins.unitPathCollisions.ContainsKey(id))
            {
                obj = Instantiate(ins.unitPathCollisionPrefab).GetComponent<PathEnd>();
                obj.name = ins.unitPathCollisionPrefab.name;
                obj.unitID = id;
                ins.unitPathCollisions.Add(id, obj);
            }
            else
            {
                obj = ins.unitPathCollisions[id];
            }

            obj.transform.position = position;
        }

        /// <summary>
        /// Queues a pulse on one renderer, which Update plays over unitDirectionPingDuration,
        /// scaling from 1 to scaleTo while blending colour. Without colorOverride, the pulse runs
        /// from the marker's cached colour to four times it. Pinging a renderer that is already
        /// pulsing only rewinds its progress to 0, keeping the scale and colours captured on the
        /// first ping.
        /// </summary>
        static void PingRenderer(MarkerInfo mi, MeshRenderer mr, bool colorOverride = false, float scaleTo = 1.25f, Color colorFrom = default, Color colorTo = default)
        {
            if (ins == null || !Application.isPlaying || mi == null || mr == null)
            {
                return;
            }

            int id = mr.GetInstanceID();
            if (ins.animData == null)
            {
                ins.animData = new Dictionary<int, WorldMarkerAnimationData>();
            }

            if (ins.animData.ContainsKey(id))
            {
                ins.animData[id].valueLast = 0f;
            }
            else
            {
                var newAnimInfo = new CIHelperWorldMarkers.WorldMarkerAnimationData();
                newAnimInfo.mi = mi;
                newAnimInfo.mr = mr;
                newAnimInfo.valueLast = 0f;
                newAnimInfo.duration = ins.unitDirectionPingDuration;
                newAnimInfo.scaleFrom = Vector3.one;
                newAnimInfo.scaleTo = Vector3.one * scaleTo;
                newAnimInfo.colorFrom = colorOverride ? colorFrom : mi.colorLast;
                newAnimInfo.colorTo = colorOverride ? colorTo : mi.colorLast * 4f;

                ins.animData.Add(id, newAnimInfo);
            }
        }
    }
}
