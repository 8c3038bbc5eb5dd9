/*
 * On every simulation time change, advances the timed statuses on each visible, non-destroyed
 * unit. A status with an update interval and on-update effects applies those effects once the
 * interval has elapsed, catching up missed intervals when an effect asks for it, and any of those
 * effects can end the status early. A status with a full duration expires once that much
 * simulation time has passed since it started, but only while simulation time is moving forward.
 * Removals are collected into a shared dictionary during the scan and applied after it. The status
 * component is then replaced, and overlays and the combat UI are notified.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Entitas;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Data;
using PhantomBrigade.Functions;

namespace PhantomBrigade.Combat.Systems
{
    public class UnitStatusUpdateSystem : ReactiveSystem<CombatEntity>
    {
        /// <summary>
        /// Maps status ID to a completion flag for the current unit's pending removals: false means
        /// an update effect ended the status, true means its duration ran out. It is shared across
        /// units and cleared on the first removal queued for each unit.
        /// </summary>
        static Dictionary<int, bool> idRemovalsAndCompletions = new Dictionary<int, bool>();

        readonly IGroup<CombatEntity> unitStatusGroup;
        /// <summary>
        /// Reused buffer for the group snapshot, so changes to the group during the pass do not
        /// alter the loop.
        /// </summary>
        readonly List<CombatEntity> unitBuffer = new List<CombatEntity>();
        /// <summary>
        /// Key hashes of statuses whose update block ran on the current unit this pass; the list is
        /// cleared on the first such status of each unit and is used to fire non-stacking effects
        /// once per key.
        /// </summary>
        private List<int> effectUpdateKeyHashes = new List<int>();

        readonly CombatContext combat;

        public UnitStatusUpdateSystem(Contexts contexts) : base(contexts.combat)
        {
            combat = contexts.combat;
            // Only units that carry a status-state list are visited.
            unitStatusGroup = combat.GetGroup(CombatMatcher.AllOf(CombatMatcher.UnitTag, CombatMatcher.UnitStatusStates));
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
            float time = combat.simulationTime.f;
            // Expiry is skipped when the simulation step is below 0.0001, so a paused or rewinding
            // step ends no statuses; timed update effects still run.
            bool checkCompletion = combat.simulationDeltaTime.f >= 0.0001f;

            List<CombatEntity> units = unitStatusGroup.GetEntities(unitBuffer);

            // Statuses of the selected or targeted unit also push an update to the combat UI.
            int selectedUnitID = combat.hasUnitSelected ? combat.unitSelected.id : IDUtility.invalidID;
            int targetedUnitID = combat.hasUnitTargeted ? combat.unitTargeted.id : IDUtility.invalidID;

            bool logAllStatuses = DataShortcuts.sim.logCombatUnitStatus;
            
            for (int i = 0; i < units.Count; i++)
            {
                CombatEntity entity = units[i];

                if (entity.isDestroyed || entity.isHidden)
                    continue;
                
                int entityID = entity.id.id;
                
                bool isLogged = selectedUnitID == entityID || targetedUnitID == entityID;
                
                // Track if there's any changes or status removal to the entity at all
                bool changeMade = false;
                // Only status removals or timed-effect runs force replacing the component; other
                // changes just refresh the overlays.
                bool changeRequiringAppearanceUpdateMade = false;
                
                // Track if there were any status removals on the same frame so the indexes don't mess up over iterations
                bool clearRunMade = false;
                bool effectUpdateRunMade = false;

                List<UnitStatusState> unitStatuses = entity.unitStatusStates.s;
                // A null list counts as empty.
                int statusCount = unitStatuses?.Count ?? 0;
                
                if (statusCount == 0)
                {
                    continue;
                }

                for (int s = 0; s < statusCount; s++)
                {
                    UnitStatusState status = unitStatuses[s];
                    DataContainerUnitStatus definition = status.definition;

                    if (definition == null)
                        continue;

                    bool isStatusDebugged = false;

                    if (definition.debug)
                    {
                        isStatusDebugged = true;
                    }

                    // Track if effect update block was triggered on the same frame as the status expiration
                    bool removalRunMade = false;
                    
                    // Special case for updates every X seconds
                    // Changed is true to render status changes after and make sure this doesn't desync animations
                    if (status.durationUpdate > 0f && 
                        definition.effectsOnUpdate != null && definition.effectsOnUpdate.Count > 0)
                    {
                        // Updates are not counted past the status's end: with a full duration,
                        // elapsed time is capped at start plus duration.
                        float timeMax = time;
                        if (status.durationFull > 0f)
                        {
                            timeMax = Mathf.Min(time, status.timeOnStart + status.durationFull);
                        }

                        float timeDif = timeMax - status.timeOnUpdate;

                        // The comparison is strict, so an exact interval waits one more pass.
                        // Example: interval 1, last update at 3 and time 5.5 give timeDif 2.5, so
                        // 2 expected updates; the count is clamped to 1 to 10.
                        if (timeDif > status.durationUpdate)
                        {
                            int amountOfExpectedUpdatesX = Mathf.FloorToInt(timeDif / status.durationUpdate);
                            amountOfExpectedUpdatesX = Mathf.Clamp(amountOfExpectedUpdatesX, 1, 10);
                            
                            changeMade = true;
                            changeRequiringAppearanceUpdateMade = true;
                            
                            // timeOnUpdate is reset to the current time rather than advanced by
                            // whole intervals, so the leftover fraction (0.5 in the example) is
                            // dropped.
                            status.timeOnUpdate = time;

                            PersistentEntity pilotEntity = entity.GetLinkedPersistentEntity();

                            List<DataBlockUnitStatusEffectOnUpdate> effectsOnUpdate = definition.effectsOnUpdate;
                            for (int j = 0, jc = effectsOnUpdate.Count; j < jc; j++)
                            {
                                DataBlockUnitStatusEffectOnUpdate onUpdateEffect = effectsOnUpdate[j];

                                if (onUpdateEffect == null)
                                    continue;
                                
                                if (!onUpdateEffect.enabled)
                                    continue;

                                // Skip attach effects that should only trigger once, not for every status
                                if (!onUpdateEffect.triggerInStack && effectUpdateRunMade)
                                {
                                    // A non-stacking effect is skipped when an earlier status on
                                    // this unit with the same key hash already ran its update
                                    // block this pass, so stacked copies apply it only once.
                                    if (effectUpdateKeyHashes.Contains(status.keyHash))
                                    {
                                        continue;
                                    }
                                }
                                
                                bool isConditionMet = true;

                                // Every non-null validation function must accept the linked
                                // persistent entity; null entries are ignored, and an empty or
                                // missing list always passes.
                                if (onUpdateEffect.triggerCheckUnit != null && onUpdateEffect.triggerCheckUnit.Count > 0)
                                {
                                    foreach (ICombatUnitValidationFunction filter in onUpdateEffect.triggerCheckUnit)
                                    {
                                        if (filter == null)
                                            continue;

                                        if (!filter.IsValid(pilotEntity))
                                        {
                                            isConditionMet = false;
                                            break;
                                        }
                                    }
                                }

                                if (isConditionMet)
                                {
                                    // Catch-up repeats the effect once per missed interval, up to
                                    // the clamp of 10; otherwise the effect applies once however
                                    // many intervals passed.
                                    bool hasMultipleApplications = onUpdateEffect.applyMissedUpdates && amountOfExpectedUpdatesX > 1;
                                    
                                    if (hasMultipleApplications)
                                    {
                                        for (int k = 0; k < amountOfExpectedUpdatesX; k++)
                                        {
                                            UnitStatusUtility.ApplyEffectBlock(pilotEntity, onUpdateEffect);
                                        }
                                    }
                                    else
                                    {
                                        UnitStatusUtility.ApplyEffectBlock(pilotEntity, onUpdateEffect);
                                    }

                                    // Run until first termination
                                    if (!onUpdateEffect.triggerRemoval)
                                    {
                                        if (logAllStatuses && isStatusDebugged)
                                        {
                                            if (!hasMultipleApplications)
                                            {
                                                Debug.Log(
                                                    $"UST | Unit {pilotEntity.ToLog()} status {s} {status.key} update effect {j} " +
                                                    $"is triggered on update | Local time: {timeDif:0.##}/{status.durationUpdate:0.##} " +
                                                    $"| Frame: {Time.frameCount} | States ({unitStatuses.Count}): {unitStatuses.ToStringFormatted(useCommas:false, (x) => x.key)}"
                                                );
                                            }
                                            else
                                            {
                                                Debug.Log(
                                                    $"UST | Unit {pilotEntity.ToLog()} status {s} {status.key} update effect {j} " +
                                                    $"is triggered on update | Local time: {timeDif:0.##}/{status.durationUpdate:0.##} " +
                                                    $"| Repeated to catch up: {amountOfExpectedUpdatesX}x " +
                                                    $"| Frame: {Time.frameCount} | States ({unitStatuses.Count}): {unitStatuses.ToStringFormatted(useCommas:false, (x) => x.key)}"
                                                );
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // An effect with triggerRemoval queues the status for
                                        // removal as not completed and stops its remaining
                                        // effects; the loop breaks whether or not logging is on.
                                        if (!clearRunMade)
                                        {
                                            clearRunMade = true;
                                            idRemovalsAndCompletions.Clear();
                                        }

                                        // The removalRunMade flag set next keeps the expiry check
                                        // below from queuing this same ID a second time, which
                                        // Dictionary.Add would reject.
                                        idRemovalsAndCompletions.Add(status.id, false);
                                        removalRunMade = true;
                                        changeMade = true;

                                        if (!logAllStatuses)
                                        {
                                            break;
                                        }

                                        Debug.Log(
                                            $"UST | Unit {pilotEntity.ToLog()} status {s} {status.key} update effect {j} " +
                                            $"is triggered on update and removed | Frame: {Time.frameCount} " +
                                            $"| States ({unitStatuses.Count}): {unitStatuses.ToStringFormatted(useCommas:false, (x) => x.key)}"
                                        );
                                        break;
                                    }
                                }
                            }

                            // The hash is recorded after the status's effects are processed, even
                            // if none met their conditions, so later statuses on this unit with
                            // the same key skip their non-stacking effects.
                            if (!effectUpdateRunMade)
                            {
                                effectUpdateRunMade = true;
                                effectUpdateKeyHashes.Clear();
                            }
                            effectUpdateKeyHashes.Add(status.keyHash);
                        }
                    }

                    // Any status with a full duration marks a change every pass, so overlays
                    // refresh while its timer runs.
                    if (!removalRunMade && status.durationFull > 0f)
                    {
                        changeMade = true;
                        
                        // Example: a status started at 10 with duration 3 expires on the first
                        // pass where time is above 13.
                        if (checkCompletion && (time - status.timeOnStart) > status.durationFull)
                        {
                            if (!clearRunMade)
                            {
                                clearRunMade = true;
                                idRemovalsAndCompletions.Clear();
                            }
                            idRemovalsAndCompletions.Add(status.id, true);
                            
                            if (logAllStatuses)
                            {
                                PersistentEntity pilotEntity = entity.GetLinkedPersistentEntity();
                                
                                Debug.Log(
                                    $"UST | Unit {pilotEntity.ToLog()} status {s} {status.key} has expired after {status.durationFull:0.##}s " +
                                    $"| Frame: {Time.frameCount} | States ({unitStatuses.Count}): {unitStatuses.ToStringFormatted(useCommas:false, (x) => x.key)}"
                                );
                            }
                        }
                    }
                }

                // Remove statuses with expiration time
                if (clearRunMade)
                {
                    // Removal happens after the scan so the indexes used while iterating stay
                    // valid; each queued ID removes only its first matching state.
                    PersistentEntity pilotEntity = entity.GetLinkedPersistentEntity();
                    foreach (KeyValuePair<int, bool> kvp in idRemovalsAndCompletions)
                    {
                        int id = kvp.Key;
                        bool isCompleted = kvp.Value;
                        // The inner loop breaks right after RemoveAt, so the cached count is never
                        // used once the list has shrunk.
                        for (int i0 = 0, ic0 = unitStatuses.Count; i0 < ic0; i0++)
                        {
                            UnitStatusState item = unitStatuses[i0];
                            if (item.id == id)
                            {
                                changeRequiringAppearanceUpdateMade = true;
                                    
                                unitStatuses.RemoveAt(i0);

                                if (logAllStatuses)
                                {
                                    Debug.Log(
                                        $"UST | Unit {pilotEntity.ToLog()} status {i0} {item.key} removed | Frame: {Time.frameCount} " +
                                        $"| States ({unitStatuses.Count}): {unitStatuses.ToStringFormatted(useCommas:false, (x) => x.key)}"
                                    );
                                }

                                // OnStatusRemoved receives whether the status ran its full
                                // duration (true) or was ended by an update effect (false).
                                UnitStatusUtility.OnStatusRemoved(pilotEntity, item.definition, item, isCompleted);
                                    
                                break;
                            }
                        }
                    }

                    changeMade = true;
                }

                if (changeRequiringAppearanceUpdateMade)
                {
                    // Re-sets the component with the same, now modified, list so that anything
                    // watching it sees the change.
                    entity.ReplaceUnitStatusStates(unitStatuses);
                }

                if (changeMade)
                {
                    // Overlays refresh on any change; the UI controller is told only for the
                    // selected or targeted unit.
                    CIHelperOverlays.OnUnitStatusChange(entity);

                    if (isLogged)
                    {
                        CIControllerCombat.OnUnitStatusUpdate(entity.GetLinkedPersistentEntity());
                    }
                }
            }
        }
    }
}
