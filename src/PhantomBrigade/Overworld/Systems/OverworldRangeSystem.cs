/*
 * Each time the context's simulation time changes, this system updates what the player base and
 * other observers can detect, and which entities are within contact range. Execute first checks
 * that a save, the simulation time and the player base are all present. It then prepares the
 * lighting bounds. For every enabled observer it calls UpdateObservations, which handles
 * detection, recognition and forgetting stale positions, and then UpdateInteractions, which
 * handles entering and leaving contact range. The shared idsInRange set gathers detections from
 * every observer. The final pass in Execute must run after all observers, because it uses that set
 * to strip vision and contact state from entities that nothing reached.
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Data;
using UnityEngine;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldRangeSystem : ReactiveSystem<OverworldEntity>
    {
        //
        // FIELDS
        //

        private readonly OverworldContext overworld;
        /// <summary>
        /// Entities with a position, a blueprint link and the Observer flag. Only these drive
        /// detection and interaction.
        /// </summary>
        private readonly IGroup<OverworldEntity> observerGroup;
        /// <summary>
        /// Positioned, blueprint-linked entities flagged Observable or Detectable. Observers also
        /// match if they carry either flag, which is why every loop below skips isObserver entries.
        /// </summary>
        private readonly IGroup<OverworldEntity> observableGroup;

        /// <summary>
        /// Reused lists that GetEntities refills on each run, so the per-tick loops do not
        /// allocate. Their contents are meaningful only within one Execute call.
        /// </summary>
        private readonly List<OverworldEntity> observerBuffer = new List<OverworldEntity>();
        private readonly List<OverworldEntity> observableBuffer = new List<OverworldEntity>();

        /// <summary>
        /// Static switch read by Execute and UpdateObservations. When on, the player base's range
        /// becomes unlimited, recognition is immediate, lighting bounds are hidden and entry intel
        /// callbacks are skipped.
        /// </summary>
        public static bool cheatVisibilityOn = false;

        /// <summary>
        /// IDs of observables inside any observer's detection range during the current run. Execute
        /// clears the set, UpdateObservations fills it, and the final pass reads it.
        /// </summary>
        private HashSet<int> idsInRange = new HashSet<int>();
        private HashSet<int> idsInteracted = new HashSet<int>();

        /// <summary>
        /// Number of lighting bound slots. Only the first this many observers, in group order, send
        /// their position and radius to the renderer.
        /// </summary>
        private int observerShaderLimit = 3;

        //
        // CONSTRUCTOR
        //
        
        public OverworldRangeSystem(Contexts contexts) : base(contexts.overworld)
        {
            this.overworld = contexts.overworld;

            observerGroup = contexts.overworld.GetGroup(
                OverworldMatcher.AllOf(
                    OverworldMatcher.Position, 
                    OverworldMatcher.DataLinkOverworldEntityBlueprint, 
                    OverworldMatcher.Observer));

            observableGroup = contexts.overworld.GetGroup(
                OverworldMatcher.AllOf(OverworldMatcher.Position, OverworldMatcher.DataLinkOverworldEntityBlueprint)
                    .AnyOf(OverworldMatcher.Observable, OverworldMatcher.Detectable));
        }

        //
        // GET TRIGGER
        //
        
        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            // Entitas collectors count both additions and replacements, so each replacement of
            // SimulationTime queues one Execute call.
            return context.CreateCollector(OverworldMatcher.SimulationTime);
        }

        //
        // FILTER
        //
        
        protected override bool Filter(OverworldEntity entity)
        {
            // The trigger entities serve only as a signal. Execute reads the two groups directly
            // and never uses the list it is given.
            return true;
        }

        //
        // EXECUTE
        //
        
        protected override void Execute(List<OverworldEntity> triggerEventEntities)
        {
            // Nothing runs until the persistent context holds a DataKeySave component.
            var dataKeySave = Contexts.sharedInstance.persistent.hasDataKeySave;
            if (!dataKeySave) return;

            if (!overworld.hasSimulationTime) return;

            if (observableGroup == null) return;

            var playerBaseOverworld = IDUtility.playerBaseOverworld;
            if (playerBaseOverworld == null) return;

            var dataPlayerBase = playerBaseOverworld.dataLinkOverworldEntityBlueprint.data;
            // Returns when the player base blueprint or its processed ranges are missing.
            // dataPlayerBase is not read after this check.
            if (dataPlayerBase == null || dataPlayerBase.rangesProcessed == null) return;

            var observerEntities = observerGroup.GetEntities(observerBuffer);
            if (observerEntities == null || observerEntities.Count == 0) return;

            var observableEntities = observableGroup.GetEntities(observableBuffer);
            if (observableEntities == null || observableEntities.Count == 0) return;

            // While loading, flags still change but OverworldUIIntelService callbacks are skipped,
            // so loading a save does not replay intel notifications.
            bool isLoadingInProgress = Contexts.sharedInstance.game.isLoadingInProgress;

            int playerBaseID = playerBaseOverworld.id.id;
            float simulationTime = overworld.simulationTime.f;
            float recognitionDelay = DataShortcuts.overworld.playerRecognitionDelay;
            float sensorTime = BasePartUtility.GetBaseStat("sensor_scan_time_own");
            // The recognition delay is scaled by the base's own scan-time stat, clamped at zero.
            // For example, a delay of 2 with a stat of 1.5 gives 3 seconds of contact; a negative
            // stat gives 0.
            recognitionDelay = recognitionDelay * Mathf.Max(0f, sensorTime);

            if (cheatVisibilityOn)
            {
                // With the cheat on, bounds opacity is zeroed. Otherwise opacity is restored and
                // every slot is reset to zero radius before the loop refills them, so slots whose
                // observers no longer exist do not keep old bounds.
                UPGEN_LightingCustom_Renderer.SetBoundsOpacity(0f);
            }
            else
            {
                UPGEN_LightingCustom_Renderer.SetBoundsOpacity(1f);
                for (int i = 0; i < observerShaderLimit; i++)
                {
                    UPGEN_LightingCustom_Renderer.SetBoundsAndRadius(i, Vector3.zero, 0f);
                }
            }

            //
            // Observers linked to a player base update their vision and interactions with other entities
            //

            // Each observable is examined to see if it should be detected by the observer or not
            // ID lists are maintained for when we need to know which ones were detected or not

            idsInRange.Clear();
            idsInteracted.Clear();

            // Each observer adds to idsInRange, so after this loop the set is the union across all
            // observers. The final pass depends on that.
            for (var iObserver = 0; iObserver < observerEntities.Count; iObserver++)
            {
                var eObserver = observerEntities[iObserver];

                if (eObserver == null) continue;
                if (!eObserver.isEnabled) continue;
                if (eObserver.isDestroyed) continue;

                // Only the observer whose ID matches the player base gets the cheat range and the
                // player branch in UpdateInteractions. All other observers use secondary
                // interactions.
                bool player = eObserver.id.id == playerBaseID;
                var positionObserver = eObserver.position.v;
                var dataObserverBase = eObserver.dataLinkOverworldEntityBlueprint.data;
                var rangesProcessed = dataObserverBase.rangesProcessed;
                float viewRange = rangesProcessed.vision;
                var observerData = rangesProcessed.observerData;
                if (eObserver.hasObserverVisionRangeMultiplier)
                {
                    // Example: a vision of 20 with a multiplier of 0.5 gives an effective range of
                    // 10.
                    viewRange = viewRange * eObserver.observerVisionRangeMultiplier.current;
                }

                // Squaring float.MaxValue in UpdateObservations overflows to infinity, so every
                // distance passes the detection check.
                if (cheatVisibilityOn && player) viewRange = float.MaxValue;

                // Set world position when entity was known the last time
                if (!eObserver.hasPositionDetectedLast || eObserver.positionDetectedLast.v != positionObserver)
                    eObserver.ReplacePositionDetectedLast(positionObserver);

                // Mark the observer as aware of its own existence if needed
                if (!eObserver.isPlayerKnown) eObserver.isPlayerKnown = true;
                // Observers are skipped by UpdateObservations, by UpdateInteractions and by the
                // final pass, so these self-flags are set only here.
                if (!eObserver.isPlayerRecognized) eObserver.isPlayerRecognized = true;
                if (!eObserver.isInPlayerVisionRange) eObserver.isInPlayerVisionRange = true;

                // IDs of currently selected & hovered overworld entities
                var selectionID = overworld.hasSelectedEntity ? overworld.selectedEntity.id : IDUtility.invalidID;
                // Read again for each observer, so a selection or hover cleared while handling one
                // observer is seen as cleared by the next.
                var hoverID = overworld.hasHoveredEntity ? overworld.hoveredEntity.id : IDUtility.invalidID;

                UpdateObservations(eObserver, positionObserver, observableEntities, simulationTime, recognitionDelay, viewRange, isLoadingInProgress, hoverID, selectionID);
                // Observers past the slot limit still detect normally; they simply draw no
                // lighting bound.
                if (iObserver < observerShaderLimit)
                {
                    UPGEN_LightingCustom_Renderer.SetBoundsAndRadius(iObserver, positionObserver, viewRange);
                }

                // Interaction ranges are defined separately on bases
                UpdateInteractions(eObserver, positionObserver, observableEntities, observerData, player);
            }
            
            //
            // Whenever entities are no longer in observer's sensor range, they get some different subsystem flags set
            //
            for (var iObservable = 0; iObservable < observableEntities.Count; iObservable++)
            {
                var eObservable = observableEntities[iObservable];

                if (eObservable == null) continue;
                if (!eObservable.isEnabled) continue;
                if (eObservable.isDestroyed) continue;
                // Observers and cloaked entities keep their current flags. Cloaked ones are also
                // skipped in UpdateObservations, so their visibility state stays fixed while they
                // remain cloaked.
                if (eObservable.isObserver) continue;
                if (eObservable.isCloaked) continue;

                int idObservable = eObservable.id.id;
                bool detectedByObservers = idsInRange.Contains(idObservable);

                // An intel-locked entity that is still in the player's vision range counts as detected,
                // even if the last detector went out of range.
                if (eObservable.isIntelLocked && eObservable.isInPlayerVisionRange)
                {
                    detectedByObservers = true;
                }

                if (detectedByObservers)
                {
                    eObservable.ReplacePositionDetectedLast(eObservable.position.v);
                }
                else
                {
                    var persistentEntity = eObservable.GetLinkedPersistentEntity();
                    // Entities whose persistent faction key is "Phantoms" count as detected and
                    // keep a current last position, even when outside every observer's range.
                    bool factionHostile = persistentEntity != null && persistentEntity.hasFaction && persistentEntity.faction.s == "Phantoms";
                    if (factionHostile)
                    {
                        eObservable.ReplacePositionDetectedLast(eObservable.position.v);
                        detectedByObservers = true;
                    }
                }

                // Contact is lost here. Removing the timestamp restarts the recognition delay from
                // zero on the next entry. Intel-locked entities keep their timestamp and flags.
                if (!detectedByObservers && !eObservable.isIntelLocked)
                {
                    if (eObservable.hasPlayerSensorContactTimestamp)
                    {
                        eObservable.RemovePlayerSensorContactTimestamp();
                    }

                    bool inPlayerRange = eObservable.isInPlayerVisionRange;
                    if (inPlayerRange)
                    {
                        eObservable.isInPlayerVisionRange = false;

                        if (!isLoadingInProgress)
                        {
                            // This exit callback ignores the cheat, unlike the entry callbacks in
                            // UpdateObservations, but it is still skipped during loading.
                            OverworldUIIntelService.OnInPlayerVisionRange(eObservable);
                        }

                        if (OverworldRangeDebug.log)
                        {
                            Debug.Log("D>SR: " + eObservable.nameInternal.s + " is no longer in sensor range");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For one observer, walks every observable and compares squared distances against
        /// viewRange. Inside the range, an entity moves through known, in vision range and
        /// recognized; its ID is added to idsInRange and its last position is refreshed. Outside
        /// the range, a "Phantoms" entity keeps its position, while any other entity whose
        /// remembered spot falls in the memory zone is forgotten.
        /// </summary>
        private void UpdateObservations(
            OverworldEntity entityObserver, Vector3 observerPosition,
            List<OverworldEntity> entitiesObservable,
            float simulationTime, float recognitionDelay, float viewRange, 
            bool isLoadingInProgress,
            int hoverID, int selectionID)
        {
            // Example: a viewRange of 10 gives 100 for detection and 64 for the memory zone. A
            // remembered spot is therefore discarded only once it lies more than 2 units inside
            // the observer's range.
            float sqrDetectionRange = Mathf.Pow(viewRange, 2f); // Max distance for detection
            float sqrMemoryRange = Mathf.Pow(viewRange - 2f, 2f); // Smaller distance for "memory zone"

            for (var iObservable = 0; iObservable < entitiesObservable.Count; iObservable++)
            {
                var eObservable = entitiesObservable[iObservable];
                if (eObservable.isObserver) 
                    continue;

                int idObservable = eObservable.id.id;

                // Province-tracked entities are forced visible and bypass all range logic, so they
                // are never added to idsInRange.
                if (eObservable.isProvinceTracked)
                {
                    // Nothing to do yet, should keep it visible on the map at all times
                    if (!eObservable.isInPlayerVisionRange)
                        eObservable.isInPlayerVisionRange = true;
                    continue;
                }

                // Intel-locked and cloaked entities keep whatever state they had. For intel-locked
                // ones, the final pass in Execute decides whether they still count as detected.
                if (eObservable.isIntelLocked) continue;
                if (eObservable.isCloaked) continue;

                //
                // Detection ranges
                //
                float sqrDistance = (eObservable.position.v - observerPosition).sqrMagnitude;
                var persistentEntity = eObservable.GetLinkedPersistentEntity();
                // Entities without a linked persistent entity are ignored entirely. Hidden ones
                // are skipped as well, so they never become known.
                if (persistentEntity != null)
                {
                    if (!eObservable.isHidden) // This makes the entity appear as never detected by the player
                    {
                        //
                        // VISION RANGE >>> SENSOR RANGE >>> HIDDEN >>> KNOWN >>> RECOGNIZED
                        // See that comment header here? That's the progression chain we're marking, in the order they're checked here.
                        //
                        // 2D distance is in charge of determining if entities can count towards stuff like visibility reveals.
                        // Timestamp progression is in charge of determining if entities have been scanned for long enough for the intel to count.
                        //

                        // Player is close enough to detect it at all
                        if (sqrDistance <= sqrDetectionRange)
                        {
                            if (!idsInRange.Contains(idObservable)) 
                                idsInRange.Add(idObservable);

                            // Start counting the current cumulative time spent in the detection range
                            if (!eObservable.hasPlayerSensorContactTimestamp)
                                eObservable.ReplacePlayerSensorContactTimestamp(simulationTime);

                            // Make the entity known since it's in sensor range
                            if (!eObservable.isPlayerKnown)
                            {
                                eObservable.isPlayerKnown = true;

                                if (!isLoadingInProgress && !cheatVisibilityOn)
                                {
                                    OverworldUIIntelService.OnPlayerKnown(eObservable);
                                }

                                if (OverworldRangeDebug.log)
                                {
                                    Debug.Log("D<SR: " + eObservable.nameInternal.s + " is now known to the base");
                                }
                            }

                            // Make the entity visible on the map under normal conditions
                            if (!eObservable.isInPlayerVisionRange)
                            {
                                eObservable.isInPlayerVisionRange = true;

                                if (!isLoadingInProgress && !cheatVisibilityOn)
                                {
                                    OverworldUIIntelService.OnInPlayerVisionRange(eObservable);
                                }

                                if (OverworldRangeDebug.log)
                                {
                                    Debug.Log("D<SR: " + eObservable.nameInternal.s + " is now in vision range of the base");
                                }
                            }

                            // Reveal information by recognizing the entity as something meaningful
                            // Entities without sufficient sensor data remain as point objects and can't be inspected
                            if ((simulationTime - eObservable.playerSensorContactTimestamp.timeStamp) > recognitionDelay || cheatVisibilityOn)
                            {
                                if (!eObservable.isPlayerRecognized)
                                {
                                    eObservable.isPlayerRecognized = true;

                                    if (!isLoadingInProgress && !cheatVisibilityOn)
                                    {
                                        OverworldUIIntelService.OnPlayerRecognized(eObservable);
                                    }

                                    if (OverworldRangeDebug.log)
                                    {
                                        Debug.Log("D<RR: " + eObservable.nameInternal.s + " is now recognized by the base");
                                    }
                                }

                                if (eObservable.isHidden)
                                {
                                    eObservable.isHidden = false;

                                    if (!isLoadingInProgress && !cheatVisibilityOn)
                                    {
                                        OverworldUIIntelService.OnHidden(eObservable);
                                    }

                                    if (OverworldRangeDebug.log)
                                    {
                                        Debug.Log("D<VR: " + eObservable.nameInternal.s + " is no longer hidden to the base");
                                    }
                                }
                            }

                            // Important for the map: make an entity stay visible as long as it's noticeable to the base
                            eObservable.ReplacePositionDetectedLast(eObservable.position.v);
                        }
                        else
                        {
                            // Entities of the player's faction stay visible on the map at all times
                            bool factionHostile = persistentEntity.hasFaction && persistentEntity.faction.s == "Phantoms";
                            if (factionHostile)
                            {
                                eObservable.ReplacePositionDetectedLast(eObservable.position.v);
                            }
                            else
                            {
                                // Clear detected location if the last known position is close enough to be checked and the entity is no longer there
                                if (eObservable.hasPositionDetectedLast)
                                {
                                    // The remembered spot lies inside the memory zone, yet the
                                    // entity is outside detection range, so the memory is stale.
                                    // Position, known and recognized are cleared here;
                                    // isInPlayerVisionRange is left for Execute's final pass.
                                    if ((eObservable.positionDetectedLast.v - observerPosition).sqrMagnitude < sqrMemoryRange)
                                    {
                                        if (OverworldRangeDebug.log)
                                        {
                                            Debug.Log("D>SR: Obsolete position for entity " + eObservable.nameInternal.s + " is in sensor range and discarded");
                                        }

                                        eObservable.RemovePositionDetectedLast();
                                        eObservable.isPlayerKnown = false;
                                        eObservable.isPlayerRecognized = false;

                                        // If the entity is currently hovered or selected, make sure it's not anymore
                                        if (selectionID == eObservable.id.id)
                                        {
                                            // Remove from selection if it was selected
                                            selectionID = IDUtility.invalidID;

                                            if (overworld.hasSelectedEntity)
                                                overworld.RemoveSelectedEntity();
                                        }

                                        if (hoverID == eObservable.id.id)
                                        {
                                            // Remove from hovering if it was hovered
                                            hoverID = IDUtility.invalidID;

                                            if (overworld.hasHoveredEntity)
                                                overworld.RemoveHoveredEntity();
                                        }

                                        // Disable displayed state without destroying the view, icons, and UI elements
                                        CIViewOverworldOverlays.ins.OnEntityRemoval(eObservable);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tracks entry into and exit from contact range for one observer. The player base toggles
        /// isInPlayerInteractionRange, along with event refresh and resupply side effects. Any
        /// other observer toggles isInSecondaryInteraction and runs its contact checks and effects
        /// once per entry.
        /// </summary>
        private void UpdateInteractions(
            OverworldEntity entityObserver, Vector3 observerPosition, 
            List<OverworldEntity> entitiesObservable, 
            DataBlockOverworldEntityObserver observerData,
            bool player)
        {
            // When contact is disabled, nothing below runs, so flags set on earlier runs are
            // neither refreshed nor cleared by this observer.
            if (!observerData.contactUsed) return;

            float sqrContactRange = Mathf.Max(0.01f, observerData.contactRange);

            bool cloakedObserver = entityObserver.isCloaked;
            int idObserver = entityObserver.id.id;

            for (var iObservable = 0; iObservable < entitiesObservable.Count; iObservable++)
            {
                var eObservable = entitiesObservable[iObservable];
                if (eObservable.id.id == idObserver || eObservable.isObserver)
                    continue;

                float sqrDistance = (eObservable.position.v - observerPosition).sqrMagnitude;
                var persistentEntity = eObservable.GetLinkedPersistentEntity();
                if (persistentEntity == null)
                    continue;

                var dataObservable = eObservable.dataLinkOverworldEntityBlueprint.data;

                // An observer that is cloaked, or a target that is deployed, non-interactable, or
                // neither known nor visible, counts as out of range. That also routes
                // already-flagged entities into the exit branches.
                bool interactable = !cloakedObserver && eObservable.isInteractable && !eObservable.isDeployed && (eObservable.isPlayerKnown || eObservable.isInPlayerVisionRange);
                bool inRange = false;
                if (interactable)
                {
                    // Reach is the observer's contact range (at least 0.01) plus the observable's
                    // interaction range, compared squared. For example, 1.5 + 2 gives 3.5, so the
                    // entity is in range when the squared distance is at most 12.25.
                    float interactionRange = sqrContactRange + dataObservable.coreProcessed.interactionRange;
                    inRange = sqrDistance <= interactionRange * interactionRange;
                }

                if (player)
                {
                    if (inRange)
                    {
                        if (!eObservable.isInPlayerInteractionRange)
                        {
                            eObservable.isInPlayerInteractionRange = true;

                            if (dataObservable.coreProcessed.refreshEventsOnEntry)
                                eObservable.isEventAvailabilityRefresh = true;

                            // Resupply is activated only on entry, and only if the utility reports
                            // resupply available at this site.
                            if (OverworldUtility.IsResupplyAvailableAt(persistentEntity, eObservable))
                                overworld.ReplaceResupplySiteActive(eObservable.id.id);
                        }
                    }
                    else if (eObservable.isInPlayerInteractionRange)
                    {
                        eObservable.isInPlayerInteractionRange = false;
                        OverworldUtility.ResetEventEntryHistory(eObservable, null);

                        if (dataObservable.coreProcessed.refreshEventsOnExit)
                            eObservable.isEventAvailabilityRefresh = true;

                        // Clears the context-wide active resupply site without checking which ID
                        // it currently holds.
                        if (eObservable.isResupplySite && overworld.hasResupplySiteActive)
                            overworld.RemoveResupplySiteActive();
                    }
                }
                else if (inRange)
                {
                    // The flag lives on the observable, so all non-player observers share it.
                    // Effects fire once on each transition into range, not on every run.
                    if (!eObservable.isInSecondaryInteraction)
                    {
                        eObservable.isInSecondaryInteraction = true;

                        // All contact checks must pass before contact effects are triggered
                        bool checksPassed = true;
                        if (observerData.contactChecks != null)
                        {
                            // The first failing check stops the loop and blocks every effect. A
                            // null check list counts as passing.
                            foreach (var check in observerData.contactChecks)
                            {
                                if (!OverworldContactCalls.TryCheck(entityObserver, eObservable, check))
                                {
                                    checksPassed = false;
                                    break;
                                }
                            }
                        }

                        if (checksPassed && observerData.contactEffects != null)
                        {
                            foreach (var effect in observerData.contactEffects)
                                OverworldContactCalls.TryTrigger(entityObserver, eObservable, effect);
                        }
                    }
                }
                else if (eObservable.isInSecondaryInteraction)
                {
                    // Cleared as soon as this observer loses range, even if another non-player
                    // observer still reaches the entity.
                    eObservable.isInSecondaryInteraction = false;
                }
            }
        }
    }
}
