/*
 * Mirrors one overworld entity onto its scene object by storing each reported flag or value in a
 * matching "Last" field and letting shared refresh methods recompute what is shown from the whole
 * set: model or hologram, markers, lights, blip, fill disc and range decals. OnLink must run
 * first. It creates the shared property block, finds the helper, records the original renderer
 * materials, reads the blueprint's ranges and then replays every state callback with the entity's
 * current values. Appearance changes tween through LeanTween, and the stored progress lets a
 * reversed tween start from where the last one stopped. OnSimulationTime is called with the
 * simulation time and drives the looping ping and the movement range disc.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using PhantomBrigade.Data;
using PhantomBrigade.Data.UI;
using PhantomBrigade.Game;
using PhantomBrigade.Overworld.Components;
using PhantomBrigade.Overworld.Systems;
using PhantomBrigade.Linking;
using Knife.DeferredDecals;
using Shapes;

namespace PhantomBrigade.Overworld.View
{
    /// <summary>
    /// Scene view picking selects this root object instead of whichever child mesh was clicked.
    /// </summary>
    [SelectionBase]
    public class OverworldView : MonoBehaviour,
        IScaleLink, IPositionLink, IRotationLink, ISelectionLink, IHoverLink,
        IVisibilityLink, IOverworldCloakingLink, IOverworldDeploymentLink, IOnDestroyLink,
        IOverworldEntityLink, IOverworldPlayerKnownLink, IOverworldPlayerRecognizedLink,
        IOverworldInPlayerVisionRangeLink, IOverworldInPlayerInteractionRangeLink,
        IOverworldEventsAvailableLink, IPersistentFactionLink, IPersistentGarrisonLink,
        IOverworldAIStateLink, IOverworldPlayerDetectionStateLink,
        IOverworldWarBattleSiteLink, IOverworldWarObjectiveLink, IOverworldRecaptureLink,
        IOverworldExpirationLink
    {
        /// <summary>
        /// Shared child component that holds markers, lights, colliders, blip and fill visuals;
        /// OnLink fills it from the children when unassigned, and several refresh methods return
        /// early while it is null.
        /// </summary>
        public OverworldViewHelperCommon helper;
        /// <summary>
        /// Optional; when present, GroundAll runs after linking and after every position change.
        /// </summary>
        public OverworldViewHelperGround grounder;

        /// <summary>
        /// Stays invalid until OnLink gets past its helper check; entity lookups go through this ID
        /// on each call rather than keeping an entity reference.
        /// </summary>
        private int linkedOverworldID = IDUtility.invalidID;

        // Holder for vision range light
        public GameObject visionRangeHolder;

        // Movement
        public bool movementRangeAnimated;
        /// <summary>
        /// Scaled, oriented and toggled only by OnMovementChange, and only while
        /// movementRangeAnimated is set.
        /// </summary>
        public GameObject movementRangeHolder;
        public Decal movementRangeDecal;
        public Material movementRangeMaterialNormal;
        public Material movementRangeMaterialDirectional;
        /// <summary>
        /// When set, OnMovementModeChange chooses one of the three meshes below and RefreshMarkers
        /// uses it for the main marker unless the unit is deployed.
        /// </summary>
        public bool markerMainMeshMovementOverrideUsed = false;
        public Mesh markerMainMeshMovementSlow;
        public Mesh markerMainMeshMovementNormal;
        public Mesh markerMainMeshMovementFast;

        // Visible
        public GameObject visibleHolder;
        /// <summary>
        /// Built in OnLink from every MeshRenderer under visibleHolder, including inactive ones.
        /// </summary>
        private List<MeshRenderer> visibleRenderers = new List<MeshRenderer>();
        /// <summary>
        /// Flat list of the original shared materials in renderer order, then slot order. The
        /// restore loop walks the same order with a running index, so both lists must be rebuilt
        /// together: renderers with 2 and 3 slots give 5 entries, and the second renderer's slots
        /// read indices 2 to 4.
        /// </summary>
        private List<Material> visibleRendererMaterials = new List<Material>();

        /// <summary>
        /// One block shared by every view, created on the first OnLink; each user clears it before
        /// setting values so nothing from a previous renderer carries over.
        /// </summary>
        private static MaterialPropertyBlock mpb;
        /// <summary>
        /// Shader property IDs are resolved once, so per-frame SetFloat and SetColor calls skip
        /// string lookups.
        /// </summary>
        private static readonly int shaderID_GlowHue = Shader.PropertyToID("_Hue");
        private static readonly int shaderID_GlowSaturation = Shader.PropertyToID("_Saturation");
        private static readonly int shaderID_GlowTint = Shader.PropertyToID("_ColorTint");
        private static readonly int shaderID_Opacity = Shader.PropertyToID("_Opacity");
        private static readonly int shaderID_ScanColorMin = Shader.PropertyToID("_ScanColorMin");
        private static readonly int shaderID_ScanColorMax = Shader.PropertyToID("_ScanColorMax");

        private float projectionVisibilityLast;
        private bool garrisonPresentLast;
        /// <summary>
        /// Faction key last reported; OnFactionOrGarrisonChange derives friendliness and color keys
        /// from it.
        /// </summary>
        private string factionLast;

        private bool friendlyLast;
        private float glowHueLast;
        private float glowSaturationLast;
        private Color glowTintLast;

        private Color hologramColorMinLast;
        private Color hologramColorMaxLast;

        public bool log;
        private bool isPlayerBase;

        /// <summary>
        /// Each of these flags holds the latest value from its callback, so every refresh method
        /// can combine them without querying the entity again.
        /// </summary>
        private bool deployedLast;
        private bool cloakedLast;
        private bool visibleLast;
        private bool knownLast;
        private bool recognizedLast;

        private bool visionUsedLast;
        private bool detectionUsedLast;

        private bool nightLast;

        private bool selectedLast;
        private bool hoveredLast;
        private bool inVisionRangeLast;

        /// <summary>
        /// Base vision radius from the blueprint, 0 when the blueprint has no processed ranges; it
        /// is multiplied by the factors below.
        /// </summary>
        private float visionRangeLast;
        private float visionRangeMultiplierLast;
        /// <summary>
        /// Runs from 0.5 to 1 during the vision sweep tween and shrinks the light's range while the
        /// sweep is partway through.
        /// </summary>
        private float visionAnimationMultiplierLast;
        private float nearestVisibilityMultiplierLast;
        /// <summary>
        /// Local position of the vision line captured at link time; z is the gap between the unit
        /// and the start of the line, and y is its height.
        /// </summary>
        private Vector3 visionLineOffset;

        private bool isWarObjectiveLast;
        private bool isWarBattleSiteLast;
        private float warBattleSiteProgressLast;

        private bool isRecapturedLast;
        private float recaptureProgressLast;

        private bool isExpiringLast;
        private float expirationProgressLast;

        private float pingAnimationProgressLast;

        /// <summary>
        /// Each displayed flag is compared with the newly computed state so a tween starts only on
        /// a real change; the progress value lets a reversed tween begin from its current point.
        /// </summary>
        private bool visionRangeDisplayedLast;
        private float visionAnimationProgressLast;

        private bool blipDisplayedLast;
        private float blipAnimationProgressLast;

        private PlayerDetectionStatus.DetectionState detectionStateLast;
        private AgentAIState.StateDescription aiStateLast;

        /// <summary>
        /// Simulation time when the current ping cycle began; OnSimulationTime moves it forward
        /// whenever a cycle completes, so the ping repeats.
        /// </summary>
        private float detectionAnimationStartTime;

        /// <summary>
        /// Target of the single running billboard tween; starting a new one cancels the tween on
        /// the previous target.
        /// </summary>
        private Transform billboardAnimationTransform;
        private MeshRenderer billboardAnimationRenderer;
        private Vector3 billboardAnimationScaleFrom = Vector3.one;
        private Vector3 billboardAnimationScaleTo = Vector3.one;

        /// <summary>
        /// Movement-mode mesh picked by OnMovementModeChange; RefreshMarkers reads it only while
        /// the override flag is set.
        /// </summary>
        private Mesh markerMainMeshMovementOverride;

        public void OnDestroyLink()
        {
            if (log)
            {
                UnityEngine.Debug.Log($"View {transform.name} destroyed (previously linked to {linkedOverworldID})");
            }

            // Destroys the whole view object, children included.
            UnityEngine.Object.Destroy(gameObject);
        }

        /// <summary>
        /// Query overworld entity the unit is linked to.
        /// </summary>
        public OverworldEntity GetLinkedOverworldEntity()
        {
            // Resolves the stored ID on every call, so the result is whatever entity is currently
            // registered under that ID.
            return IDUtility.GetOverworldEntity(linkedOverworldID);
        }

        /// <summary>
        /// Sets up the view for one entity and then replays every state handler, so the view
        /// reaches a consistent state without waiting for change events.
        /// </summary>
        public void OnLink(OverworldEntity entity)
        {
            // Both early returns leave linkedOverworldID and all cached state untouched.
            if (entity == null)
            {
                UnityEngine.Debug.Log("Failed to link to OverworldView " + gameObject.name + ", no overworld entity reference input");
                return;
            }

            PersistentEntity linkedPersistent = IDUtility.GetLinkedPersistentEntity(entity);
            if (linkedPersistent == null)
            {
                UnityEngine.Debug.Log($"Failed to link to OverworldView {gameObject.name} to overworld entity {IDUtility.ToLog(entity)}, no persistent entity reference found");
                return;
            }

            // Lazily creates the static block the first time any view links.
            if (mpb == null)
            {
                mpb = new MaterialPropertyBlock();
            }

            if (helper == null)
            {
                // Passing true also searches inactive children, so a helper under a disabled
                // object is still found.
                helper = gameObject.GetComponentInChildren<OverworldViewHelperCommon>(true);
            }

            if (helper == null)
            {
                UnityEngine.Debug.Log($"Failed to link entity {IDUtility.ToLog(entity)} to OverworldView {gameObject.name}, no shared helper reference available", gameObject);
                return;
            }

            helper.OnLink();

            // Puts each visible renderer on the ground layer and records its materials so the
            // hologram swap in RefreshRendererVisibility can be undone later.
            if (visibleHolder != null)
            {
                visibleRenderers = new List<MeshRenderer>(visibleHolder.GetComponentsInChildren<MeshRenderer>(true));
                visibleRendererMaterials = new List<Material>();
                foreach (MeshRenderer mr in visibleRenderers)
                {
                    mr.gameObject.layer = LayerMasks.groundLayerID;

                    for (int j = 0, jLimit = mr.sharedMaterials.Length; j < jLimit; j++)
                    {
                        visibleRendererMaterials.Add(mr.sharedMaterials[j]);
                    }
                }
            }

            // The ID is set before the handlers below run, because OnFactionOrGarrisonChange looks
            // the entity up again by this ID.
            linkedOverworldID = entity.id.id;

            Transform tr = transform;
            // When the entity has no position or rotation component, the transform keeps its
            // current value.
            tr.position = entity.hasPosition ? entity.position.v : tr.position;
            tr.rotation = entity.hasRotation ? entity.rotation.q : tr.rotation;
            tr.name = IDUtility.ToLog(entity);

            if (log)
            {
                UnityEngine.Debug.Log("Linking overworld entity " + IDUtility.ToLog(entity) + " to view " + gameObject.name +
                    " | Helper: " + UtilityString.ToStringNullCheck(helper), this);
            }

            OverworldContext ow = Contexts.sharedInstance.overworld;
            // An absent selection or hover resolves to the invalid ID, so the comparisons further
            // down come out false.
            int selectedEntityID = ow.hasSelectedEntity ? ow.selectedEntity.id : IDUtility.invalidID;
            int hoveredEntityID = ow.hasHoveredEntity ? ow.hoveredEntity.id : IDUtility.invalidID;
            DataContainerOverworldEntityBlueprint overworldBlueprint = entity.dataLinkOverworldEntityBlueprint.data;

            visionRangeLast = 0f;
            if (overworldBlueprint.rangesProcessed != null)
            {
                visionRangeLast = overworldBlueprint.rangesProcessed.vision;
            }

            isPlayerBase = linkedPersistent.isPlayerBase;
            // Whether the blueprint has detection data; it later decides the light color variant
            // and halves the vision light intensity when absent.
            detectionUsedLast = overworldBlueprint.detectionProcessed != null;
            // A zero range turns vision off, which skips the light and line setup below and makes
            // RefreshVisionRangeLight do nothing.
            visionUsedLast = visionRangeLast > 0f;

            // Defaults to 1 when the entity has no observer multiplier.
            visionRangeMultiplierLast = entity.hasObserverVisionRangeMultiplier ? entity.observerVisionRangeMultiplier.current : 1f;
            nearestVisibilityMultiplierLast = 1f;

            // Check marker usage
            try
            {
                helper.markerSelectionFilter.sharedMesh = helper.markerSelectionMesh;
                helper.markerMainFilter.sharedMesh = helper.markerMainMeshDefault;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                Debug.LogWarning("Entity " + IDUtility.ToLog(entity));
            }

            if (visionUsedLast)
            {
                RefreshVisionRangeLight();

                if (visionRangeHolder != null)
                {
                    // The holder is scaled to a diameter: a range of 50 with multiplier 1.2 gives
                    // 120 on x and z; y stays at 64.
                    float scaleSize = visionRangeLast * 2f * visionRangeMultiplierLast;
                    visionRangeHolder.transform.localScale = new Vector3(scaleSize, 64f, scaleSize);
                }

                if (helper != null)
                {
                    // The vision light and line start off; RefreshVisionDisplay and
                    // OnPlayerDetectionState turn them on later.
                    if (helper.lightVisionRange != null) helper.lightVisionRange.enabled = false;

                    if (helper.lineVisionDirection != null)
                    {
                        helper.lineVisionDirection.gameObject.SetActive(false);
                        visionLineOffset = helper.lineVisionDirection.transform.localPosition;
                        // Scales the line so it ends at the vision radius: a range of 40 with an
                        // offset z of 2 gives a length of 38.
                        helper.lineVisionDirection.transform.localScale = new Vector3(1f, 1f, visionRangeLast - visionLineOffset.z);
                    }
                }
            }

            // On the first link the flags start false, so OnVisibility deactivates the object and
            // OnPlayerKnown then sets the real state; each later handler corrects what earlier
            // ones computed from still-default fields.
            OnVisibility(!entity.isHidden);
            OnCloaking(entity.isCloaked);
            // Unless a load is in progress, a known entity plays the identification sound here,
            // because knownLast starts false.
            OnPlayerKnown(entity.isPlayerKnown);
            OnInPlayerVisionRange(entity.isInPlayerVisionRange);
            OnPlayerRecognized(entity.isPlayerRecognized);
            OnInPlayerInteractionRange(entity.isInPlayerInteractionRange);
            OnEventsAvailable(entity.hasEventsAvailable ? entity.eventsAvailable.keys : null);

            // Selection can also play its select sound here when the entity is already selected
            // and no load or cheat is active.
            OnSelection(linkedOverworldID == selectedEntityID);
            OnHover(linkedOverworldID == hoveredEntityID);

            OnTimeOfDayChange(ow.isTimeOfDayNight);
            OnNearestVisibilityMultiplier(nearestVisibilityMultiplierLast);

            // Falls back to the "Invaders" faction key when the persistent entity has no faction.
            OnFactionChange(linkedPersistent.hasFaction ? linkedPersistent.faction.s : "Invaders");
            OnGarrisonChange(linkedPersistent.hasCombatUnits);

            // A battle site also counts as a war objective.
            OnWarObjectiveChange(entity.isWarObjective || entity.hasBattleSite);
            // Progress 1 draws a full fill disc until real progress arrives.
            OnWarBattleSiteChange(entity.hasBattleSite, 1f);
            OnRecaptureChange(entity.hasRecaptureProgress, 1f);

            if (grounder != null)
            {
                grounder.GroundAll();
            }

            // The flare stays hidden until StartBillboardAnimation activates it.
            if (helper != null && helper.blipFlare != null)
            {
                helper.blipFlare.gameObject.SetActive(false);
            }
        }

        public int GetLinkedID()
        {
            return linkedOverworldID;
        }

        public void OnScale(Vector3 newScale)
        {
            transform.localScale = newScale;
        }

        public void OnPosition(Vector3 newPosition)
        {
            transform.position = newPosition;

            // Re-grounds the child meshes after every move.
            if (grounder != null)
            {
                grounder.GroundAll();
            }
        }

        public void OnRotation(Quaternion newRotation)
        {
            // Out of vision range the view keeps its last seen heading.
            if (!inVisionRangeLast) return;
            transform.rotation = newRotation;
        }

        public void OnVisibility(bool visible)
        {
            if (log)
            {
                UnityEngine.Debug.Log($"View {transform.name} / Reflecting change in Visible tag ({visible})");
            }

            visibleLast = visible;
            // The object is shown only when it is both visible and known to the player; colliders
            // follow the same rule so hidden units cannot be clicked, and null colliders are
            // skipped.
            bool visibleShown = visibleLast && knownLast;
            gameObject.SetActive(visibleShown);

            if (helper != null && helper.colliders != null)
            {
                List<Collider> colliders = helper.colliders;
                for (int j = 0, jLimit = colliders.Count; j < jLimit; j++)
                {
                    Collider col = colliders[j];
                    if (col == null) continue;
                    col.enabled = visibleShown;
                }
            }

            RefreshRendererVisibility();
            RefreshBlipDisplay();
        }

        public void OnPlayerKnown(bool known)
        {
            if (log)
            {
                UnityEngine.Debug.Log($"View {transform.name} / Reflecting change in PlayerKnown tag ({known})");
            }

            // The sensor sound plays only on a false-to-true change and not while a save is
            // loading.
            bool justIdentified = known && !knownLast;
            bool loadingInProgress = Contexts.sharedInstance.game.isLoadingInProgress;

            if (justIdentified && !loadingInProgress)
            {
                AudioUtility.CreateAudioEvent(AudioEventUIOverworld.UIMapSensorUnidentified, transform.position);
            }

            knownLast = known;

            // Uses the same visible-and-known rule as OnVisibility; either handler can hide the
            // object.
            bool knownShown = visibleLast && knownLast;
            gameObject.SetActive(knownShown);

            if (helper != null)
            {
                for (int j = 0, jLimit = helper.colliders.Count; j < jLimit; j++)
                {
                    helper.colliders[j].enabled = knownShown;
                }
            }

            RefreshRendererVisibility();
            RefreshBlipDisplay();
            RefreshMarkers();
        }

        private void RefreshNightfallLightVisibility()
        {
            if (helper == null) return;

            // The nightfall light needs all six conditions at once: known, visible, uncloaked, in
            // vision range, recognized, and night.
            bool nightfallEnabled = knownLast && visibleLast && !cloakedLast && inVisionRangeLast && recognizedLast && nightLast;

            if (helper.nightfallHolder != null && helper.nightfallHolder.activeSelf != nightfallEnabled)
            {
                helper.nightfallHolder.SetActive(nightfallEnabled);
            }
        }

        /// <summary>
        /// Toggle visibility of combat unit holder or hologram depending on detection and in-range status.
        /// </summary>
        private void RefreshRendererVisibility()
        {
            if (helper == null) return;

            // Three outcomes: the real model when recognized, the hologram placeholder when known
            // but not recognized, and neither when hidden, unknown or cloaked. activeSelf is
            // compared before SetActive so unchanged objects are not toggled.
            bool rendererVisibilityAllowed = knownLast && visibleLast && !cloakedLast;

            bool modelVisibleEnabled = rendererVisibilityAllowed && recognizedLast;
            if (visibleHolder != null && visibleHolder.activeSelf != modelVisibleEnabled)
            {
                visibleHolder.SetActive(modelVisibleEnabled);
            }

            bool hologramVisibleEnabled = rendererVisibilityAllowed && !recognizedLast;
            if (helper.meshPlaceholder != null && helper.meshPlaceholder.gameObject.activeSelf != hologramVisibleEnabled)
            {
                helper.meshPlaceholder.gameObject.SetActive(hologramVisibleEnabled);
            }

            // The accent light needs the real model and the unit within vision range.
            bool lightAccentEnabled = modelVisibleEnabled && inVisionRangeLast;
            if (helper.lightVisibleAccent != null && helper.lightVisibleAccent.gameObject.activeSelf != lightAccentEnabled)
            {
                helper.lightVisibleAccent.gameObject.SetActive(lightAccentEnabled);
            }

            // Replace visible materials with hologram materials if out of range (for out of range but detected units)
            if (modelVisibleEnabled && visibleRenderers != null && visibleRendererMaterials != null)
            {
                // Out of range, every material slot of every visible renderer gets the one
                // hologram material; the sharedMaterials getter returns an array copy, so the
                // edited array is assigned back.
                if (!inVisionRangeLast)
                {
                    Material hologramMaterial = helper.hologramMaterial;
                    for (int jRdr = 0, jRdrCount = visibleRenderers.Count; jRdr < jRdrCount; jRdr++)
                    {
                        MeshRenderer visibleRndr = visibleRenderers[jRdr];
                        Material[] mats = visibleRndr.sharedMaterials;
                        for (int iMat = 0, iMatCount = mats.Length; iMat < iMatCount; iMat++)
                        {
                            mats[iMat] = hologramMaterial;
                        }
                        visibleRndr.sharedMaterials = mats;
                    }
                }
                else
                {
                    // Fix the visible renderer materials in case they have been replaced by hologram materials

                    int matID = 0;
                    for (int jRdr = 0, jRdrCount = visibleRenderers.Count; jRdr < jRdrCount; jRdr++)
                    {
                        MeshRenderer visibleRndr = visibleRenderers[jRdr];
                        Material[] mats = visibleRndr.sharedMaterials;
                        for (int iMat = 0, iMatCount = visibleRndr.sharedMaterials.Length; iMat < iMatCount; iMat++)
                        {
                            mats[iMat] = visibleRendererMaterials[matID];
                            matID++;
                        }

                        visibleRndr.sharedMaterials = mats;
                    }
                }
            }

            RefreshNightfallLightVisibility();
        }

        public void OnPlayerRecognized(bool recognized)
        {
            if (log)
            {
                UnityEngine.Debug.Log($"View {transform.name} / Reflecting change in PlayerRecognized tag ({recognized})");
            }

            // Loading and the visibility cheat both count as cheat visibility here, which mutes
            // the sound.
            bool cheatVisibilityOn = Contexts.sharedInstance.game.isLoadingInProgress || OverworldRangeSystem.cheatVisibilityOn;
            bool recognizedChanged = recognizedLast != recognized;
            recognizedLast = recognized;

            // Plays the identified sound only when recognition turns on.
            if (!cheatVisibilityOn && recognizedChanged && recognized)
            {
                AudioUtility.CreateAudioEvent(AudioEventUIOverworld.UIMapSensorIdentified, transform.position);
            }

            RefreshRendererVisibility();
            RefreshVisionDisplay();
            RefreshMarkers();
        }

        public void OnInPlayerVisionRange(bool inVisionRange)
        {
            if (log)
            {
                UnityEngine.Debug.Log($"View {transform.name} / Reflecting change in InPlayerSensorRange tag ({inVisionRange})");
            }

            bool cheatVisibilityOn = Contexts.sharedInstance.game.isLoadingInProgress || OverworldRangeSystem.cheatVisibilityOn;
            bool changed = inVisionRangeLast != inVisionRange;
            // The previous value is read before being overwritten, so the in-range sound plays
            // only on entering range.
            inVisionRangeLast = inVisionRange;

            if (!cheatVisibilityOn && changed && inVisionRange)
            {
                AudioUtility.CreateAudioEvent(AudioEventUIOverworld.UIMapSensorInRange, transform.position);
            }

            // Every range-dependent visual is refreshed, then the flare is started on both
            // entering and leaving range; StartBillboardAnimation itself skips it during loading
            // or cheat visibility.
            RefreshMarkers();
            RefreshVisionRangeLight();
            RefreshVisionDisplay();
            RefreshBlipDisplay();
            RefreshRendererVisibility();

            StartBlipFlareAnimation();
        }

        /// <summary>
        /// Only logs the change; nothing visual depends on interaction range.
        /// </summary>
        public void OnInPlayerInteractionRange(bool inInteractionRange)
        {
            if (log)
            {
                UnityEngine.Debug.Log($"View {transform.name} / Reflecting change in InPlayerInteractionRange tag ({inInteractionRange})");
            }
        }

        /// <summary>
        /// The fill disc shows the first active state in priority order: battle site, then
        /// recapture, then expiration. Progress from 0 to 1 maps to the disc's end angle, so 0.25
        /// gives π/2, a quarter circle.
        /// </summary>
        public void RefreshFill()
        {
            bool showFillHolder = isWarBattleSiteLast || isRecapturedLast || isExpiringLast;
            if (helper.fillHolder.activeSelf != showFillHolder)
            {
                helper.fillHolder.SetActive(showFillHolder);
            }

            if (showFillHolder)
            {
                if (isWarBattleSiteLast)
                {
                    helper.fillDisc.AngRadiansEnd = warBattleSiteProgressLast * Mathf.PI * 2f;
                }
                else if (isRecapturedLast)
                {
                    helper.fillDisc.AngRadiansEnd = recaptureProgressLast * Mathf.PI * 2f;
                }
                else if (isExpiringLast)
                {
                    helper.fillDisc.AngRadiansEnd = expirationProgressLast * Mathf.PI * 2f;
                }
            }
        }

        public void OnWarObjectiveChange(bool isWarObjective)
        {
            isWarObjectiveLast = isWarObjective;
            // Toggles the objective holder on every call, even when the value is unchanged.
            helper.objectiveHolder.SetActive(isWarObjectiveLast);
        }

        public void OnWarBattleSiteChange(bool isWarBattleSite, float progress)
        {
            isWarBattleSiteLast = isWarBattleSite;
            warBattleSiteProgressLast = progress;
            RefreshFill();
        }

        public void OnRecaptureChange(bool isRecaptured, float progress)
        {
            isRecapturedLast = isRecaptured;
            recaptureProgressLast = progress;
            RefreshFill();
        }

        public void OnExpirationChange(bool isExpiring, float progress)
        {
            isExpiringLast = isExpiring;
            expirationProgressLast = progress;
            RefreshFill();
        }

        /// <summary>
        /// Only logs whether any events are available.
        /// </summary>
        public void OnEventsAvailable(List<string> eventsAvailable)
        {
            bool hasEventsAvailable = eventsAvailable != null && eventsAvailable.Count > 0;

            if (log)
            {
                UnityEngine.Debug.Log($"View {transform.name} / Reflecting change in EventsAvailable component ({hasEventsAvailable})");
            }
        }

        /// <summary>
        /// Writes three property sets. The glow block goes to the blip, flare and placeholder;
        /// opacity is added on top of it for the main marker without clearing, so that marker also
        /// receives the glow values. The selection marker gets opacity alone, and the visible
        /// renderers get the hologram scan colors.
        /// </summary>
        private void RefreshMaterialPropertyBlock()
        {
            // Update nightfall glow visuals

            mpb.Clear();

            mpb.SetFloat(shaderID_GlowHue, glowHueLast);
            mpb.SetFloat(shaderID_GlowSaturation, glowSaturationLast);
            mpb.SetColor(shaderID_GlowTint, glowTintLast);

            helper.blipGlow.SetPropertyBlock(mpb);
            helper.blipFrame.SetPropertyBlock(mpb);
            helper.blipFlare.SetPropertyBlock(mpb);
            helper.meshPlaceholder.SetPropertyBlock(mpb);

            // Update marker visuals

            mpb.SetFloat(shaderID_Opacity, (hoveredLast || selectedLast) ? 1f : 0.5f);
            helper.markerMainRenderer.SetPropertyBlock(mpb);

            mpb.Clear();
            mpb.SetFloat(shaderID_Opacity, (selectedLast) ? 1f : 0.5f);
            helper.markerSelectionRenderer.SetPropertyBlock(mpb);

            // Update visible renderer visuals (if necessary)

            mpb.Clear();
            mpb.SetColor(shaderID_ScanColorMin, hologramColorMinLast);
            mpb.SetColor(shaderID_ScanColorMax, hologramColorMaxLast);
            for (int jRdr = 0, jRdrCount = visibleRenderers.Count; jRdr < jRdrCount; jRdr++)
            {
                MeshRenderer visibleRndr = visibleRenderers[jRdr];
                visibleRndr.SetPropertyBlock(mpb);
            }
        }

        public void OnCloaking(bool cloaked)
        {
            cloakedLast = cloaked;
            RefreshRendererVisibility();
        }

        public void OnDeployment(bool deployed)
        {
            deployedLast = deployed;
            RefreshMarkers();
        }

        /// <summary>
        /// The main marker shows only for known and recognized entities. Its mesh is chosen in
        /// priority order: deployed mesh, then the movement override, then the default. The
        /// selection ring needs vision range plus selection or hover.
        /// </summary>
        private void RefreshMarkers()
        {
            if (helper == null) return;

            GameObject mainMeshObj = helper.markerMainFilter.gameObject;
            bool mainMeshObjActivated = knownLast && recognizedLast;
            if (mainMeshObj.activeSelf != mainMeshObjActivated)
            {
                mainMeshObj.SetActive(mainMeshObjActivated);
            }

            if (mainMeshObjActivated)
            {
                Mesh markerMainMesh = helper.markerMainMeshDefault;
                if (deployedLast)
                {
                    markerMainMesh = helper.markerMainMeshDeployed;
                }
                else if (markerMainMeshMovementOverrideUsed)
                {
                    markerMainMesh = markerMainMeshMovementOverride;
                }

                if (helper.markerMainFilter.sharedMesh != markerMainMesh)
                {
                    helper.markerMainFilter.sharedMesh = markerMainMesh;
                }
            }

            GameObject selectionMeshObj = helper.markerSelectionFilter.gameObject;
            bool selectionMeshObjActivated = inVisionRangeLast && (selectedLast || hoveredLast);
            if (selectionMeshObj.activeSelf != selectionMeshObjActivated)
            {
                selectionMeshObj.SetActive(selectionMeshObjActivated);
            }
        }

        public void OnSelection(bool selected)
        {
            if (log)
            {
                UnityEngine.Debug.Log($"View {transform.name} / Reflecting change in Selected tag ({selected})");
            }

            bool loadingInProgress = Contexts.sharedInstance.game.isLoadingInProgress;
            bool cheatVisibilityOn = OverworldRangeSystem.cheatVisibilityOn;
            // Compared before selectedLast is updated, so each select or deselect sound plays once
            // per real change; the player base uses the crawler variants.
            bool stateChanged = selectedLast != selected;

            if (!loadingInProgress && !cheatVisibilityOn && stateChanged)
            {
                if (selected)
                {
                    AudioUtility.CreateAudioEvent(isPlayerBase ? AudioEventUIOverworld.UIMapCrawlerSelect : AudioEventUIOverworld.UIMapUnitSelect);
                }
                else
                {
                    AudioUtility.CreateAudioEvent(isPlayerBase ? AudioEventUIOverworld.UIMapCrawlerDeselect : AudioEventUIOverworld.UIMapUnitDeselect);
                }
            }

            selectedLast = selected;

            RefreshMarkers();
            RefreshMaterialPropertyBlock();

            if (helper == null) return;

            if (helper.lightVisibleAccent != null)
            {
                // The accent light is brighter while selected, using the two intensities
                // configured on the helper.
                helper.lightVisibleAccent.intensity = selected ? helper.lightVisibleAccentIntensitySelected : helper.lightVisibleAccentIntensityNormal;
            }
        }

        public void OnHover(bool hover)
        {
            hoveredLast = hover;
            RefreshMarkers();
            RefreshMaterialPropertyBlock();
        }

        public void OnTimeOfDayChange(bool night)
        {
            // Without a helper the night flag is not stored at all.
            if (helper == null) return;
            nightLast = night;
            RefreshNightfallLightVisibility();
        }

        public void OnFactionChange(string faction)
        {
            if (log)
            {
                UnityEngine.Debug.Log($"View {transform.name} / Reflecting change in faction ({faction})");
            }

            factionLast = faction;

            OnFactionOrGarrisonChange();
        }

        public void OnGarrisonChange(bool garrisonPresent)
        {
            garrisonPresentLast = garrisonPresent;

            OnFactionOrGarrisonChange();
        }

        /// <summary>
        /// Derives colors from faction and garrison. Friendly gives glow hue 0.6 and hostile gives
        /// 0. A garrison gives white tint and saturation 1; an empty site gives gray and 0.1 and
        /// switches to the empty hologram color key. Min and max hologram colors come from the same
        /// key with the last argument false and true.
        /// </summary>
        private void OnFactionOrGarrisonChange()
        {
            friendlyLast = CombatUIUtility.IsFactionFriendly(factionLast);

            // Update main material's glow based on visibility color
            glowHueLast = friendlyLast ? 0.6f : 0f;
            glowTintLast = garrisonPresentLast ? Color.white : Color.gray;
            glowSaturationLast = garrisonPresentLast ? 1f : 0.1f;

            Color visibilityColor = DataHelperUI.GetFactionColor("Default", friendlyLast, garrisonPresentLast);
            string hologramKey = "OverworldHologram";
            if (!garrisonPresentLast) hologramKey = "OverworldHologramEmpty";
            Color hologramColorMin = DataHelperUI.GetFactionColor(hologramKey, friendlyLast, false);
            Color hologramColorMax = DataHelperUI.GetFactionColor(hologramKey, friendlyLast, true);
            hologramColorMinLast = hologramColorMin;
            hologramColorMaxLast = hologramColorMax;

            RefreshMaterialPropertyBlock();

            // Glow under the location

            if (helper != null)
            {
                if (helper.lightVisionRange != null)
                {
                    string colorKeyOverworld = "DetectionRange";
                    // Needs a valid linkedOverworldID, which OnLink sets before calling this
                    // handler.
                    DataContainerOverworldEntityBlueprint blueprintOverworld = IDUtility.GetOverworldEntity(linkedOverworldID).dataLinkOverworldEntityBlueprint.data;
                    // A blueprint can override the "DetectionRange" color key for the vision
                    // light.
                    if (!string.IsNullOrEmpty(blueprintOverworld.visualProcessed?.colorKeyOverrideVision))
                    {
                        colorKeyOverworld = blueprintOverworld.visualProcessed.colorKeyOverrideVision;
                    }

                    Color vrColor = DataHelperUI.GetFactionColor(colorKeyOverworld, factionLast, detectionUsedLast);
                    helper.lightVisionRange.color = vrColor;
                    // The light color follows the faction, and the light is lit only for hostile
                    // units within vision range.
                    helper.lightVisionRange.enabled = (inVisionRangeLast && !friendlyLast);
                }

                if (helper.lineVisionDirection != null)
                {
                    // The vision line fades from full alpha at its start to zero at its end.
                    helper.lineVisionDirection.Color = visibilityColor.WithAlpha(1f);
                    helper.lineVisionDirection.ColorEnd = visibilityColor.WithAlpha(0f);
                }

                if (helper.lightVisibleAccent != null)
                {
                    // Keeps the accent light's saturation, brightness and alpha and replaces only
                    // its hue with the glow hue.
                    HSBColor hsbColor = new HSBColor(helper.lightVisibleAccent.color);
                    hsbColor = new HSBColor(glowHueLast, hsbColor.s, hsbColor.b, hsbColor.a);
                    helper.lightVisibleAccent.color = hsbColor.ToColor();
                }

                if (helper.resupplyDecal != null)
                {
                    OverworldEntity overworldEntity = IDUtility.GetOverworldEntity(linkedOverworldID);
                    PersistentEntity persistentEntity = IDUtility.GetLinkedPersistentEntity(overworldEntity);

                    bool resupplyDecalEnabled = false;

                    // The resupply decal needs a resupply site with a friendly faction whose
                    // province of origin belongs to the "Phantoms" faction; a missing province key
                    // or entity leaves it off.
                    if (overworldEntity != null && overworldEntity.isResupplySite && persistentEntity != null)
                    {
                        string provinceOfOriginKey = persistentEntity.hasProvinceOfOrigin ? persistentEntity.provinceOfOrigin.s : null;
                        PersistentEntity provinceOfOriginEntity = !string.IsNullOrEmpty(provinceOfOriginKey) ? IDUtility.GetPersistentEntity(provinceOfOriginKey) : null;
                        bool provinceOfOriginPlayerControlled = (provinceOfOriginEntity != null) && (provinceOfOriginEntity.faction.s == "Phantoms");

                        resupplyDecalEnabled = friendlyLast && provinceOfOriginPlayerControlled;
                    }

                    helper.resupplyDecal.gameObject.SetActive(resupplyDecalEnabled);
                }
            }
        }

        private void RefreshVisionDisplay()
        {
            if (helper == null || helper.lightVisionRange == null) return;

            bool cheatVisibilityOn = Contexts.sharedInstance.game.isLoadingInProgress || OverworldRangeSystem.cheatVisibilityOn;
            // The vision sweep shows for hostile, visible, in-range, recognized units other than
            // the player base.
            bool shownUpdated = !friendlyLast && visibleLast && inVisionRangeLast && recognizedLast && helper != null && linkedOverworldID != IDUtility.playerBaseOverworld.id.id;

            if (visionRangeDisplayedLast != shownUpdated)
            {
                visionRangeDisplayedLast = shownUpdated;

                float targetValue = shownUpdated ? 1f : 0f;

                // During loading or cheat visibility the light jumps straight to its end state
                // with no tween.
                if (cheatVisibilityOn)
                {
                    helper.lightVisionRange.enabled = shownUpdated;
                    OnVisionRangeAnimation(targetValue);
                }
                else
                {
                    // The light stays enabled while fading out; OnVisionRangeAnimationEnd turns it
                    // off once the sweep ends out of range.
                    helper.lightVisionRange.enabled = true;
                    GameObject lightObj = helper.lightVisionRange.gameObject;
                    float sweepAnimDuration = DataShortcuts.overworld.visionAnimationDuration;
                    LeanTween.cancelIfTweening(lightObj);
                    LTDescr sweepAnim = LeanTween.value(lightObj, visionAnimationProgressLast, targetValue, sweepAnimDuration);
                    sweepAnim.setOnUpdate(OnVisionRangeAnimation);
                    // The tween starts from the stored progress, so a sweep reversed halfway
                    // continues from that point instead of restarting; it ignores time scale, so
                    // it runs while the game is paused.
                    sweepAnim.setEase(shownUpdated ? LeanTweenType.easeOutExpo : LeanTweenType.easeInExpo);
                    sweepAnim.setIgnoreTimeScale(true);
                    sweepAnim.setOnComplete(OnVisionRangeAnimationEnd);
                }
            }
        }

        /// <summary>
        /// At value 0.5 the range multiplier is 0.75 and the intensity is 0.25, or 0.125 without
        /// detection data, since intensity is the square of the value.
        /// </summary>
        private void OnVisionRangeAnimation(float value)
        {
            visionAnimationProgressLast = value;
            visionAnimationMultiplierLast = Mathf.Lerp(0.5f, 1f, value);

            float shownIntensity = Mathf.Pow(value, 2f);
            if (!detectionUsedLast)
            {
                shownIntensity *= 0.5f;
            }

            RefreshVisionRangeLight();
            helper.lightVisionRange.intensity = shownIntensity;
        }

        private void OnVisionRangeAnimationEnd()
        {
            // Ends off when the unit has left vision range, otherwise settles at full intensity
            // and full range.
            if (!inVisionRangeLast)
            {
                helper.lightVisionRange.enabled = false;
            }
            else
            {
                RefreshVisionRangeLight();
                helper.lightVisionRange.intensity = 1f;
            }
        }

        private void RefreshBlipDisplay()
        {
            if (helper == null || helper.lightVisionRange == null) return;

            bool cheatVisibilityOn = Contexts.sharedInstance.game.isLoadingInProgress || OverworldRangeSystem.cheatVisibilityOn;
            // The blip follows the same visible-and-known rule as the object itself.
            bool shownUpdated = helper != null && visibleLast && knownLast;

            if (blipDisplayedLast != shownUpdated)
            {
                blipDisplayedLast = shownUpdated;

                float targetValue = shownUpdated ? 1f : 0f;

                // Also snaps without a tween when no blip curve is configured, because
                // OnBlipScaleAnimation evaluates that curve.
                if (cheatVisibilityOn || DataShortcuts.overworld.viewBlipAnimationCurve == null)
                {
                    helper.blipHolder.SetActive(shownUpdated);
                    OnBlipScaleAnimation(targetValue);
                }
                else
                {
                    // The holder is activated before growing or shrinking; OnBlipScaleAnimationEnd
                    // hides it after a shrink.
                    helper.blipHolder.SetActive(true);
                    GameObject lightObj = helper.lightVisionRange.gameObject;
                    float duration = DataShortcuts.overworld.viewBlipAnimationDuration;
                    LeanTween.cancelIfTweening(lightObj);
                    LTDescr sweepAnim = LeanTween.value(lightObj, blipAnimationProgressLast, targetValue, duration);
                    sweepAnim.setOnUpdate(OnBlipScaleAnimation);
                    sweepAnim.setIgnoreTimeScale(true);
                    sweepAnim.setOnComplete(OnBlipScaleAnimationEnd);
                }
            }
        }

        private void OnBlipScaleAnimation(float value)
        {
            // The blip scale is the helper's base scale times the curve value at the tween's
            // progress.
            float scaleMultiplier = DataShortcuts.overworld.viewBlipAnimationCurve.Evaluate(value);
            helper.blipHolder.transform.localScale = helper.blipScaleBase * scaleMultiplier;
            blipAnimationProgressLast = value;
        }

        private void OnBlipScaleAnimationEnd()
        {
            if (!blipDisplayedLast)
            {
                helper.blipHolder.SetActive(false);
            }
            else
            {
                // After growing, the scale snaps exactly to the base scale.
                helper.blipHolder.transform.localScale = helper.blipScaleBase;
            }
        }

        private void StartBlipFlareAnimation()
        {
            if (helper == null) return;

            Transform t = helper.blipFlare.transform;
            MeshRenderer mr = helper.blipFlare;
            DataContainerSettingsOverworld settings = DataShortcuts.overworld;
            AnimationCurve curve = settings.viewFlareAnimationCurve;
            float duration = settings.viewFlareAnimationDuration;
            Vector3 scaleFrom = helper.blipFlareScaleFrom;
            Vector3 scaleTo = helper.blipFlareScaleTo;

            // Animates the flare renderer from the helper's start scale to its end scale, using
            // timing and curve from the overworld settings.
            StartBillboardAnimation(t, mr, curve, duration, scaleFrom, scaleTo);
        }

        private void StartBillboardAnimation(Transform t, MeshRenderer mr, AnimationCurve curve, float duration, Vector3 scaleFrom, Vector3 scaleTo)
        {
            // Skips the animation while loading, under cheat visibility, or when the duration,
            // either scale, the curve, or the target is unusable.
            if
            (
                Contexts.sharedInstance.game.isLoadingInProgress ||
                OverworldRangeSystem.cheatVisibilityOn ||
                duration <= 0f ||
                scaleFrom == Vector3.zero ||
                scaleTo == Vector3.zero ||
                curve == null ||
                t == null ||
                mr == null
            )
            {
                return;
            }

            if (billboardAnimationTransform != null)
            {
                // Cancels any billboard tween still running on the previous target, then resets
                // the new target to the value-0 state before tweening.
                LeanTween.cancelIfTweening(billboardAnimationTransform.gameObject);
            }

            billboardAnimationTransform = t;
            billboardAnimationRenderer = mr;
            billboardAnimationScaleFrom = scaleFrom;
            billboardAnimationScaleTo = scaleTo;

            GameObject billboardObj = t.gameObject;
            billboardObj.SetActive(true);
            OnScaleAnimation(0f);

            LeanTween.cancelIfTweening(billboardObj);
            LTDescr tween = LeanTween.value(billboardObj, 0f, 1f, duration);
            tween.setOnUpdate(OnScaleAnimation);
            tween.setOnComplete(OnScaleAnimationEnd);
            // The supplied curve is the easing, so its shape and any overshoot decide the value
            // passed to OnScaleAnimation.
            tween.setEase(curve);
            tween.setIgnoreTimeScale(true);
        }

        private void OnScaleAnimation(float value)
        {
            mpb.Clear();
            // Opacity is clamped to 0–1, but the scale uses unclamped interpolation: from 1 to 3
            // at value 1.2 the scale is 3.4.
            mpb.SetFloat(shaderID_Opacity, Mathf.Clamp01(value));
            billboardAnimationRenderer.SetPropertyBlock(mpb);
            billboardAnimationTransform.localScale = Vector3.LerpUnclamped(billboardAnimationScaleFrom, billboardAnimationScaleTo, value);
        }

        private void OnScaleAnimationEnd()
        {
            // Hides the billboard and clears the target, so the next start skips the cancel step.
            billboardAnimationTransform.gameObject.SetActive(false);
            billboardAnimationTransform = null;
        }

        public void OnSimulationTime(float time)
        {
            if (helper == null) return;

            // The ping runs only while detection is in progress on a recognized unit that has both
            // ping objects.
            if (detectionStateLast == PlayerDetectionStatus.DetectionState.InProgress && recognizedLast && helper.pingHolder != null && helper.pingDecal != null)
            {
                OverworldContext ow = Contexts.sharedInstance.overworld;
                // Ping length shrinks with the simulation time scale clamped to 0–1; a scale of 0
                // gives duration 0 and returns here, which also skips OnMovementChange for that
                // call.
                float simulationTimeScale = Mathf.Clamp01(ow.hasSimulationTimeScale ? ow.simulationTimeScale.f : 0f);
                float pingDuration = DataShortcuts.overworld.pingDuration * simulationTimeScale;

                if (pingDuration <= 0f) return;

                float pingAnimationProgress = (time - detectionAnimationStartTime) / pingDuration;
                // Once a cycle passes its end, the start time moves to now so the next call begins
                // a new ping; this call still draws the final frame at progress 1.
                if (pingAnimationProgress > 1f) { detectionAnimationStartTime = time; }
                pingAnimationProgress = Mathf.Clamp01(pingAnimationProgress);

                Vector3 parentScale = helper.pingHolder.transform.parent.lossyScale;
                if (parentScale.x <= 0) return;
                // Dividing by the parent's world scale keeps the ping's world size independent of
                // the parent's scale.
                float newScaleMultiplier = 1 / parentScale.x;
                // Grows from 1 to the vision diameter: range 30, multiplier 1 and progress 0.5
                // give 30.5, and the fade 1 − 0.5⁴ gives 0.9375.
                float newScale = Mathf.Lerp(1, visionRangeLast * 2f * nearestVisibilityMultiplierLast, pingAnimationProgress);
                float newFade = 1f - Mathf.Pow(pingAnimationProgress, 4f);

                helper.pingHolder.transform.localScale = new Vector3(newScale, 32f, newScale) * newScaleMultiplier;
                helper.pingDecal.Fade = newFade;
            }

            OnMovementChange();
        }

        /// <summary>
        /// Maps the mode key "fast" to the fast mesh and "stealth" to the slow one; any other key
        /// uses the normal mesh. Nothing happens while the override is off.
        /// </summary>
        public void OnMovementModeChange(DataContainerMovementMode modeData)
        {
            if (markerMainMeshMovementOverrideUsed)
            {
                if (modeData.key == "fast")
                {
                    // Speed
                    markerMainMeshMovementOverride = markerMainMeshMovementFast;
                }
                else if (modeData.key == "stealth")
                {
                    // Slow
                    markerMainMeshMovementOverride = markerMainMeshMovementSlow;
                }
                else
                {
                    // Normal or custom
                    markerMainMeshMovementOverride = markerMainMeshMovementNormal;
                }

                RefreshMarkers();
            }
        }

        public void OnMovementChange()
        {
            // The disc needs a movable entity with a speed limit, a linked persistent entity and
            // an active movement mode whose moving energy rate is negative; otherwise it is
            // hidden.
            if (movementRangeAnimated)
            {
                bool movementRangeEnabled = false;

                OverworldContext context = Contexts.sharedInstance.overworld;
                OverworldEntity entity = GetLinkedOverworldEntity();
                PersistentEntity persistentEntity = IDUtility.GetLinkedPersistentEntity(entity);
                DataContainerMovementMode movementMode = context.hasActiveMovementMode ? DataMultiLinker<DataContainerMovementMode>.GetEntry(context.activeMovementMode.key, true) : null;

                if (entity != null && entity.isMovable && entity.hasMovementSpeedLimit && persistentEntity != null && movementMode != null)
                {
                    float energyRate = BasePartUtility.GetBaseStat(movementMode.statEnergyChangeMoving);
                    movementRangeEnabled = energyRate < 0;

                    if (movementRangeEnabled)
                    {
                        float apCost = EquipmentUtility.GetResourceInInventory(persistentEntity, "battery");
                        float maxDistance = entity.movementSpeedLimit.f * DataShortcuts.overworld.movementSpeedMultiplier;

                        // When the simulation is stopped, the mode's speed stat scales the
                        // distance; while running, the entity's own speed multiplier is used when
                        // present.
                        if (UtilityMath.RoughlyEqual(context.simulationTimeScale.f, 0f))
                        {
                            maxDistance *= BasePartUtility.GetBaseStat(movementMode.statMovementSpeed);
                        }
                        else if (entity.hasMovementSpeedMultiplier)
                        {
                            maxDistance *= entity.movementSpeedMultiplier.f;
                        }

                        // The radius is battery over drain rate times max distance, and doubling
                        // gives the diameter: battery 100, rate −5 and distance 2 give 100 / 5 × 2
                        // × 2 = 80.
                        float convertedDistance = apCost / -energyRate * maxDistance * 2f;
                        movementRangeHolder.transform.localScale = new Vector3(convertedDistance, 64f, convertedDistance);

                        bool usingPath = entity.hasPath;
                        Material movementRangeMaterial = usingPath ? movementRangeMaterialDirectional : movementRangeMaterialNormal;
                        if (movementRangeDecal.DecalMaterial != movementRangeMaterial)
                        {
                            movementRangeDecal.DecalMaterial = movementRangeMaterial;
                        }

                        // With a path, the directional material is used and the decal is turned
                        // opposite the entity's heading.
                        if (usingPath)
                        {
                            Vector3 dir = entity.hasRotation ? entity.rotation.q * Vector3.forward : Vector3.forward;
                            movementRangeHolder.transform.forward = -dir;
                        }
                    }
                }

                if (movementRangeHolder.activeSelf != movementRangeEnabled)
                {
                    movementRangeHolder.SetActive(movementRangeEnabled);
                }
            }
        }

        public void OnPowerEdge(bool full)
        {
            // The flare plays only when the reported edge is not full.
            if (!full)
            {
                StartBlipFlareAnimation();
            }
        }

        private void RefreshVisionRangeLight()
        {
            if (!visionUsedLast || helper == null || helper.lightVisionRange == null) return;

            // Light range is base range × nearest visibility × sweep multiplier; the observer
            // multiplier only scales the range holder.
            float value = visionRangeLast * nearestVisibilityMultiplierLast * visionAnimationMultiplierLast;
            helper.lightVisionRange.range = value;
        }

        public void OnVisionRangeMultiplier(float multiplier)
        {
            visionRangeMultiplierLast = multiplier;

            if (visionRangeHolder != null)
            {
                // Holder scale is a diameter, like in OnLink: range 50 with multiplier 0.5 gives
                // 50.
                float scaleSize = visionRangeLast * 2f * multiplier;
                visionRangeHolder.transform.localScale = new Vector3(scaleSize, 64f, scaleSize);
            }
        }

        public void OnNearestVisibilityMultiplier(float targetVisibility)
        {
            nearestVisibilityMultiplierLast = targetVisibility;

            // The light is refreshed only when visible and in range; otherwise the value waits for
            // the next refresh.
            if (inVisionRangeLast && visibleLast)
            {
                RefreshVisionRangeLight();
            }
        }

        public void OnAITargetChange(Vector3 targetPosition, float targetVisibility)
        {
            if (helper == null) return;

            Vector3 toTargetPosition = targetPosition - transform.position;
            Vector3 toTargetDirection = toTargetPosition.normalized;
            // The value is stored here but does not refresh the light, unlike
            // OnNearestVisibilityMultiplier.
            nearestVisibilityMultiplierLast = targetVisibility;

            if (helper.lineVisionDirection != null)
            {
                // The line stops at the shorter of the scaled vision radius and the distance to
                // the target minus the start offset, so it never overshoots the target.
                float visionRangeScaled = Mathf.Min(visionRangeLast * nearestVisibilityMultiplierLast * visionAnimationMultiplierLast, toTargetPosition.magnitude - visionLineOffset.z);

                Transform lineTransform = helper.lineVisionDirection.transform;
                // The line starts from the parent, raised by the recorded height and pushed
                // forward toward the target by the recorded offset.
                lineTransform.position =
                    lineTransform.parent.position +
                    (Vector3.up * visionLineOffset.y) +
                    (Quaternion.LookRotation(toTargetDirection) * Vector3.forward * visionLineOffset.z);
                lineTransform.forward = toTargetDirection;
                lineTransform.localScale = new Vector3(1f, 1f, visionRangeScaled);
            }

            if (helper.pingHolder != null)
            {
                // Turns the ping to face away from the target on the horizontal plane, since the
                // direction is flattened before LookRotation.
                helper.pingHolder.transform.rotation = Quaternion.LookRotation(-UtilityVector3.FlattenAndNormalize(toTargetDirection));
            }
        }

        public void OnAIState(AgentAIState.StateDescription aiState)
        {
            aiStateLast = aiState;
        }

        public void OnPlayerDetectionState(PlayerDetectionStatus.DetectionState detectionState)
        {
            // The ping shows only while detection is in progress and the vision line only once
            // detected, so at most one of them is active.
            detectionStateLast = detectionState;

            if (helper != null)
            {
                if (helper.pingHolder != null)
                {
                    helper.pingHolder.SetActive(detectionState == PlayerDetectionStatus.DetectionState.InProgress);
                }

                if (helper.lineVisionDirection != null)
                {
                    helper.lineVisionDirection.gameObject.SetActive(detectionState == PlayerDetectionStatus.DetectionState.Detected);
                }
            }
        }
    }
}
