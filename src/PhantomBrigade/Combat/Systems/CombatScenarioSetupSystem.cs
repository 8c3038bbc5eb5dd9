/*
 * Sets up a combat scenario when a scenario activation is requested on the combat context. Execute
 * checks that the game is in combat, that setup data exists and that no load is in progress. It
 * then builds the units through CreateUnitsForScenario, adds start-in-scope states, sets the
 * opening step, clears delayed state calls and rewards, and refreshes visuals, UI and timers.
 * CreateUnitsForScenario resets three lookup components and deploys the player squad through
 * DeployUnitsForPlayer. It then creates scenario units for every step and every state activation,
 * using the spawn and unit group picks already stored in persistent.combatSetupData. When a player
 * spawn group runs out of points, GetNextNearestSpawnGroup picks the nearest group not yet in
 * spawnPointsUsed.
 */
using System;
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Data;
using PhantomBrigade.Overworld;
using PhantomBrigade.Overworld.Systems;
using PhantomBrigade.Functions;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Game;

using UnityEngine;

namespace PhantomBrigade.Combat.Systems
{
    /// <summary>
    /// Reactive Entitas system on the combat context. Each time the trigger collects entities,
    /// Execute runs one full scenario setup.
    /// </summary>
    public class CombatScenarioSetupSystem : ReactiveSystem<CombatEntity>
    {
        private static int unpackedGroupSize = 4;
        
        /// <summary>
        /// Static scratch list for GetNextNearestSpawnGroup, shared by every instance of this
        /// system. It is cleared at the start of each call, so its contents are only meaningful
        /// until the next call.
        /// </summary>
        private static List<SpawnGroupDistanceSortable> spawnGroupCandidates = new List<SpawnGroupDistanceSortable>();
        /// <summary>
        /// Pairs a spawn group with its squared distance from the current group, so candidates can
        /// be sorted without taking a square root for each one.
        /// </summary>
        protected struct SpawnGroupDistanceSortable
        {
            public DataBlockAreaSpawnGroup spawnGroup;
            public float distanceSqr;
        }

        private readonly PersistentContext persistent;
        private readonly CombatContext combat;
        
        private DataBlockScenarioSlot playerSlotFallback = new DataBlockScenarioSlot()
        {
            spawnTagsUsed = true,
            spawnTags = new SortedDictionary<string, bool>() { { "player", true } }
        };

        /// <summary>
        /// Keeps both contexts: persistent holds setup data, squad composition and unit entities,
        /// while combat holds the scenario lookups, state scope and current step.
        /// </summary>
        public CombatScenarioSetupSystem(Contexts contexts) : base(contexts.combat)
        {
            persistent = contexts.persistent;
            combat = contexts.combat;
        }

        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
        {
            // Fires when a ScenarioActivated component is added to a combat entity. Execute never
            // reads the collected list, so several activations in one batch still give a single
            // setup run.
            return context.CreateCollector(CombatMatcher.ScenarioActivated.Added());
        }

        protected override bool Filter(CombatEntity entity)
        {
            // Every collected entity passes, so all gating happens in Execute's own checks.
            return true;
        }

        protected override void Execute(List<CombatEntity> entities)
        {
            Debug.Log("Responding to scenario activation request");

            // Setup only proceeds in the combat game state; anywhere else the request is dropped.
            if (!IDUtility.IsGameState("combat"))
            {
                Debug.Log("Current context is not combat, can't start scenario");
                return;
            }
            
            // combatSetupData holds the rolled spawn group, unit group and grade for every step
            // and state slot, plus the player spawn key. Without it, no unit can be placed.
            if (!persistent.hasCombatSetupData)
            {
                Debug.Log("No scenario setup data available, can't start scenario | Ensure save loading worked correctly or that CombatRequestSystem runs correctly");
                return;
            }

            //Defer unit setup and scenario setup if there's an ongoing game loading request
            // - this practically means that the game is loading and the loading system will be in charge of these activities
            // - note that in the above case the combat setup data still exists (via persistent or quicksave), in order to support loading operation
            if (Contexts.sharedInstance.game.isLoadingInProgress)
            {
                Debug.Log("Skipping CombatScenarioSetupSystem due to ongoing loading, loading system is expected to perform equivalent tasks...");
                return;
            }

            // The combat site entity is the unit host: it is passed to every unit creation call
            // and to the combat start analytics event.
            var scenario = ScenarioUtility.GetCurrentScenario(true);
            var area = DataMultiLinker<DataContainerCombatArea>.GetEntry(persistent.combatAreaKey.s, true);
            var combatSite = IDUtility.GetPersistentEntity(persistent.combatSiteLink.persistentID);
            
            Debug.Log($"Creating units for scenario {scenario.key}...");
            // Units and the three unit lookups are filled before the state scope and current step
            // are set below.
            CreateUnitsForScenario(scenario, area, combatSite);

            //Check if initial scope had to be changed to accommodate auto-added states
            var scenarioStateScope = combat.scenarioStateScope.s;
            bool initialScopeReplaced = false;
            if (scenario.statesProc != null)
            {
                foreach (var kvp in scenario.statesProc)
                {
                    string id = kvp.Key;
                    var state = kvp.Value;
                    
                    // States already in scope are skipped. This keeps their existing entry
                    // metadata and avoids a duplicate-key exception from Add.
                    if (state != null && state.startInScope && !scenarioStateScope.ContainsKey(id))
                    {
                        Debug.Log($"Auto-adding scenario state {id} to scope based on state definition");
                        initialScopeReplaced = true;
                        // An auto-added state is recorded as entered at the scenario's start step,
                        // at turn 0 and simulation time 0, using the current unscaled real time.
                        scenarioStateScope.Add(id, 
                            new ScenarioStateScopeMetadata() 
                            {
                                entryStepKey = scenario.coreProc.stepOnStart, 
                                entryTurn = 0, 
                                entrySimulationTime = 0,
                                entryRealTime = TimeCustom.unscaledTime
                            }
                        );
                    }
                }
            }
            
            if (initialScopeReplaced)
            {
                // Replacing the component with the same, already changed dictionary is what makes
                // Entitas raise a change event. Editing the dictionary alone raises none. It runs
                // only when at least one state was added.
                combat.ReplaceScenarioStateScope(scenarioStateScope);
            }
            
            // The current step becomes the scenario's start step, the same key written as
            // entryStepKey for auto-added states.
            combat.ReplaceScenarioStepCurrent(scenario.coreProc.stepOnStart);
            
            // Fresh empty containers drop any delayed state calls or rewards left in persistent
            // data from an earlier combat.
            persistent.ReplaceCombatScenarioStateCallsDelayed(new List<ScenarioStateCallDescription>());
            persistent.ReplaceCombatScenarioStateRewardsDelayed(new Dictionary<string, int>());
            
            ScenarioUtility.SetupScenarioVisuals(scenario);

            OverworldUtility.RefreshFeatureDependentUI();

            // Execution availability is rechecked with current values reset, now that units, scope
            // and step are all in place.
            ScenarioUtility.RecheckExecutionAvailability(resetCurrentValues: true);
            
            MechAnimationSystem.lateExecuteRequested = true;
            
            // Marks the combat start time, resets the counter for time spent in combat execution
            // and clears stored replay data, so the new combat starts from zero.
            DataHelperLoading.UpdateTimeStamp("combat_start");
            DataHelperLoading.ResetTimeInCombatExecution();
            CombatReplayHelper.ClearData();
        }

        /// <summary>
        /// Rebuilds the scenario unit lookups and then creates units: first the player squad, then
        /// scenario units for each step's unit groups, then pre-created units for each state
        /// activation. Each created unit group's entity indexes go into a list registered under
        /// step key and slot index, or under state key, activation count and slot index. Enemy
        /// units from steps and states are collected so their part charges and barrier charges are
        /// reset together at the end.
        /// </summary>
        private void CreateUnitsForScenario(DataContainerScenario scenario, DataContainerCombatArea area, PersistentEntity unitHostPersistent)
        {
            //Spawn/unit groups that were rolled for force requirements, used later when deploying relevant scenario units
            Dictionary<string, HashSet<int>> indexesUsedPerGroup = null;
            // An existing lookup dictionary is reused and emptied rather than replaced with a new
            // one, so indexes from an earlier scenario never stay in it.
            if (combat.hasSpawnLookupPerGroup)
            {
                indexesUsedPerGroup = combat.spawnLookupPerGroup.indexesUsedPerGroup;
                indexesUsedPerGroup.Clear();
            }
            else
            {
                indexesUsedPerGroup = new Dictionary<string, HashSet<int>>();
            }
            
            //Scenario entities that can be later queried by state and step keys
            Dictionary<string, Dictionary<int, List<int>>> unitLookupPerStep = null;
            if (combat.hasScenarioUnitLookup)
            {
                unitLookupPerStep = combat.scenarioUnitLookup.stepsToSlots;
                unitLookupPerStep.Clear();
            }
            else
            {
                unitLookupPerStep = new Dictionary<string, Dictionary<int, List<int>>>();
            }
            
            //Scenario entities that can be later queried by state and state activation count key/key
            Dictionary<string, Dictionary<int, UnitGroupsPerStateActivation>> unitLookupPerStateActivation = null;
            if (combat.hasScenarioUnitLookupStates)
            {
                unitLookupPerStateActivation = combat.scenarioUnitLookupStates.statesToActivationsToSlots;
                unitLookupPerStateActivation.Clear();
            }
            else
            {
                unitLookupPerStateActivation = new Dictionary<string, Dictionary<int, UnitGroupsPerStateActivation>>();
            }
            
            // All three components are replaced before any units are created. The dictionaries are
            // then filled in place, so the components always exist even if the function returns
            // early below.
            combat.ReplaceSpawnLookupPerGroup(indexesUsedPerGroup);
            combat.ReplaceScenarioUnitLookup(unitLookupPerStep);
            combat.ReplaceScenarioUnitLookupStates(unitLookupPerStateActivation);
            
            // Without processed spawn groups, nothing is created: not the player squad and not
            // scenario units. The lookups stay empty.
            if (area.spawnGroupsProc == null)
            {
                Debug.LogWarning($"Failed to spawn units for scenario {scenario.key} due to lack of spawn groups");
                return;
            }
            
            //Deploy player units from a separate process after other units (so that spawn steps don't get blocked by units from the force cap)
            DeployUnitsForPlayer(scenario, area, unitHostPersistent);

            //Refresh log for debugging
            if (DataMultiLinkerUnitPreset.unitsGenerated == null)
            {
                DataMultiLinkerUnitPreset.unitsGenerated = new List<DataBlockUnitDescriptionDebug>();
            }
            else
            {
                DataMultiLinkerUnitPreset.unitsGenerated.Clear();
            }
            
            //Spawn/unit group setup data prepared based on previous rolls
            var combatSetupData = persistent.combatSetupData;
            var spawnAndGroupMetadataPerStep = combatSetupData.spawnsAndGroupsPerStep;
            var spawnAndGroupMetadataPerState = combatSetupData.spawnsAndGroupsPerState;
            
            var enemyPersistentEntities = new List<PersistentEntity>();
            
            //Create scenario units at their static spawn groups defined according to scenario steps; this has to happen before minor units
            // are created because minor unit spawning prevention at preferred spawn groups is based on scenario entity count 
            // (previously these were created after minor units which resulted in too many scenario entities near minor units)
            foreach (var stepPair in scenario.stepsProc)
            {
                var step = stepPair.Value;
                if (step == null)
                    continue;
                
                if (step.unitGroups == null)
                    continue;
                
                string stepKey = stepPair.Key;
                // A step with no prepared data is skipped as a whole and gets no entry in the step
                // lookup.
                SortedDictionary<int, CombatSetupStepSlot> spawnAndGroup = spawnAndGroupMetadataPerStep.ContainsKey(stepKey) ? spawnAndGroupMetadataPerStep[stepKey] : null;
                if (spawnAndGroup == null)
                {
                    Debug.LogWarning($"Failed to find prepared spawn/unit group info for scenario {scenario.key} step {stepKey} | No units will be created...");
                    continue;
                }
                
                var indexToSlotDict = new Dictionary<int, List<int>>();
                
                // The step's entry is registered before its slots are processed. A step whose
                // slots are all missing still appears in the lookup, holding an empty dictionary.
                unitLookupPerStep.Add(step.key, indexToSlotDict);
                
                for (int i = 0, listSize = step.unitGroups.Count; i < listSize; i++)
                {
                    DataBlockScenarioUnitGroup scenarioSubConfig = step.unitGroups[i];
                    // Slot index i ties the i-th unit group config to the i-th prepared slot. A
                    // missing slot leaves index i out of indexToSlotDict rather than mapping it to
                    // an empty list.
                    CombatSetupStepSlot setupSlot = spawnAndGroup.ContainsKey(i) ? spawnAndGroup[i] : null;
                    if (setupSlot == null)
                    {
                        Debug.LogWarning($"Failed to find prepared spawn/unit group info for scenario {scenario.key} step {stepKey} slot {i} | No units will be created...");
                        continue;
                    }
                    var unitEntityIndexes = new List<int>();
                    indexToSlotDict.Add(i, unitEntityIndexes);
                    // The index list just registered for this slot is passed in, so whatever
                    // indexes the call adds can be found by step key and slot index. The returned
                    // persistent units are gathered for the charge resets at the end.
                    var createdEnemies = ScenarioUtility.CreateUnitsFromGroup(scenario, area, unitHostPersistent, scenarioSubConfig, setupSlot.spawnGroupKey, setupSlot.unitGroupKey, setupSlot.unitGroupGrade, -1, unitEntityIndexes);
                    enemyPersistentEntities.AddRange(createdEnemies);
                }
            }
            
            //Pre-create units for state reactions
            // - while these are only supposed to appear on activation, the goal is to have them pre-defined and 
            // only toggled on activation in order to avoid potentially harmful state change while the combat is ongoing
            // - if on-the-fly state change is deemed unavoidable due to some special case, ScenarioUtility.RestoreStateSpawnGroups
            // would be the "correct" way to do this
            if (scenario.statesProc != null)
            {
                foreach (var scenarioStatePair in scenario.statesProc)
                {
                    string stateKey = scenarioStatePair.Key;
                    var scenarioState = scenarioStatePair.Value;

                    // Only states whose reactions trigger on increment are handled. Their
                    // effectsPerIncrement is keyed by activation count, and each count's unit
                    // groups are created now, at setup, rather than when the state activates.
                    if (scenarioState != null && scenarioState.reactions != null && scenarioState.reactions.triggerIncrement)
                    {
                        var scenarioIncrementToStateReactionDict = scenarioState.reactions.effectsPerIncrement;
                        if (scenarioIncrementToStateReactionDict == null ||
                            scenarioIncrementToStateReactionDict.Count == 0)
                            continue;
                        
                        foreach (var pair in scenarioIncrementToStateReactionDict)
                        {
                            int activationKey = pair.Key;
                            DataBlockScenarioStateReaction reaction = pair.Value;
                            
                            if (reaction == null)
                                continue;
                            
                            if (reaction.unitGroups == null || reaction.unitGroups.Count == 0)
                                continue;
                            
                            // The state's prepared data is looked up inside the activation loop. A
                            // state with no prepared data therefore logs one warning for each
                            // activation that has unit groups.
                            SortedDictionary<int, SortedDictionary<int, CombatSetupStepSlot>> spawnAndGroupBase =
                                spawnAndGroupMetadataPerState.ContainsKey(stateKey)
                                    ? spawnAndGroupMetadataPerState[stateKey]
                                    : null;
                                
                            if (spawnAndGroupBase == null)
                            {
                                Debug.LogWarning($"Failed to find prepared spawn/unit group info for scenario {scenario.key} state {stateKey} | No units will be created...");
                                continue;
                            }

                            SortedDictionary<int, CombatSetupStepSlot> spawnAndGroupInc =
                                spawnAndGroupBase.ContainsKey(activationKey)
                                    ? spawnAndGroupBase[activationKey]
                                    : null;

                            if (spawnAndGroupInc == null)
                            {
                                Debug.LogWarning($"Failed to find prepared spawn/unit group info for scenario {scenario.key} state {stateKey} activation count {activationKey} | No units will be created...");
                                continue;
                            }

                            // A state gets its lookup entry the first time one of its activations
                            // has unit groups, so states without any never appear.
                            if (!unitLookupPerStateActivation.ContainsKey(stateKey))
                            {
                                unitLookupPerStateActivation.Add(stateKey, new Dictionary<int, UnitGroupsPerStateActivation>());
                            }
                            var unitGroupsActivationToSlot = unitLookupPerStateActivation[stateKey];
                            
                            var indexToSlotDict = new Dictionary<int, List<int>>();
                            var activationGroup = new UnitGroupsPerStateActivation() {slotData = indexToSlotDict};
                            // Activation keys come from a dictionary, and this lookup was emptied
                            // at the start. Each state and activation pair is therefore added
                            // exactly once, and Add cannot collide.
                            unitGroupsActivationToSlot.Add(activationKey, activationGroup);
                            
                            for (int i = 0, listSize = reaction.unitGroups.Count; i < listSize; i++)
                            {
                                DataBlockScenarioUnitGroup scenarioSubConfig = reaction.unitGroups[i];
                                CombatSetupStepSlot setupSlot = spawnAndGroupInc.ContainsKey(i) ? spawnAndGroupInc[i] : null;
                                if (setupSlot == null)
                                {
                                    Debug.LogWarning($"Failed to find prepared spawn/unit group info for scenario {scenario.key} step {stateKey} slot {i} | No units will be created...");
                                    continue;
                                }
                                Debug.Log($"Trying to create units from state {stateKey}, activation {activationKey}, slot {i}");
                                var unitEntityIndexes = new List<int>();
                                indexToSlotDict.Add(i, unitEntityIndexes);
                                // Same flow as for steps: the slot's index list is registered
                                // first and then filled by the call, so an activation's units can
                                // later be found through its slot data.
                                var createdEnemies = ScenarioUtility.CreateUnitsFromGroup(scenario, area, unitHostPersistent, scenarioSubConfig, setupSlot.spawnGroupKey, setupSlot.unitGroupKey, setupSlot.unitGroupGrade, -1, unitEntityIndexes);
                                enemyPersistentEntities.AddRange(createdEnemies);
                            }
                        }
                    }
                }
            }

            // Part charges and barrier charges are reset in one pass over all enemy units created
            // from steps and from state activations.
            ScenarioUtility.ResetUnitPartCharges(enemyPersistentEntities);
            ScenarioUtility.RefuelUnitBarrierCharges(enemyPersistentEntities);
        }

        /// <summary>
        /// Places each valid squad slot's unit at a point in the player spawn group and links its
        /// pilot to it. The first unit placed gets camera focus and selection. Spawn point index
        /// spi starts at 0 and goes up by one for each unit placed. When the group yields no point,
        /// spi is fixed at -1 and the nearest unused group is tried. The function ends with charge
        /// resets and analytics events.
        /// </summary>
        private void DeployUnitsForPlayer(DataContainerScenario scenario, DataContainerCombatArea area, PersistentEntity unitHostPersistent)
        {
            // Deployment needs both a scenario that allows a squad and an existing player base;
            // otherwise no player unit is placed.
            if (!scenario.entryProc.squadUsed || IDUtility.playerBasePersistent == null)
            {
                Debug.LogWarning($"Skipping player unit spawning due to missing player base entity or scenario {scenario.key} not permitting deployment");
                return;
            }

            var combatSetupData = persistent.combatSetupData;
            int squadSpawned = 0;
            var playerPersistentEntities = new List<PersistentEntity>();

            string spawnKey = combatSetupData.spawnKeyPlayer;
            // The key comes from setup data. A null or empty key, or one missing from the area,
            // aborts the whole deployment.
            DataBlockAreaSpawnGroup spawnGroup = !string.IsNullOrEmpty(spawnKey) && area.spawnGroupsProc.ContainsKey(spawnKey) ? area.spawnGroupsProc[spawnKey] : null;
            if (spawnGroup == null)
            {
                Debug.LogWarning($"Failed to deploy player squad using spawn group key {spawnKey}");
                return;
            }

            // Units are refreshed from repair before any of them is turned into a combat unit in
            // the loop.
            EquipmentUtility.RefreshUnitPartsFromRepair();

            // spawnGroupSizeIssueWarned is set only when no replacement group can be found. From
            // then on, the fallback is not tried again and later slots with no point are skipped.
            // firstEntitySelected limits the camera focus and selection to one unit.
            bool spawnGroupSizeIssueWarned = false;
            bool firstEntitySelected = false;
            
            var squadComposition = persistent.squadComposition;
            var squadSlots = squadComposition.slots;
            int spi = 0;
            bool offsetSPIValues = true;
            for (int squadIndex = 0; squadIndex < squadSlots.Count; squadIndex++)
            {
                if (spawnGroup == null)
                {
                    Debug.LogWarning($"Skipping player unit {squadIndex} due to missing spawn group");
                    continue;
                }
                
                var slot = squadSlots[squadIndex];
                // Empty slots, and slots with invalid units or pilots, are skipped before a point
                // is requested, so they never use up a spawn point index.
                if (string.IsNullOrEmpty(slot.unitNameInternal))
                    continue;
                
                var unitEntity = IDUtility.GetPersistentEntity(slot.unitNameInternal);
                if (unitEntity == null || unitEntity.isDestroyed || !unitEntity.isUnitTag || unitEntity.isWrecked)
                {
                    Debug.LogWarning($"Encountered invalid unit under name {slot.unitNameInternal} at squad index {squadIndex} | {IDUtility.ToLog(unitEntity)}");
                    continue;
                }

                if (unitEntity.hasRepairStatus)
                {
                    unitEntity.RemoveRepairStatus();
                }
                
                //Get the pilot and move it into the unit
                var pilotEntity = IDUtility.GetPersistentEntity(slot.pilotNameInternal);
                // A destroyed, deceased or non-pilot entity causes the whole slot to be skipped,
                // even though the unit was already found valid. Any repair status already removed
                // stays removed.
                if (pilotEntity == null || pilotEntity.isDestroyed || !pilotEntity.isPilotTag || pilotEntity.isDeceased)
                {
                    Debug.LogWarning($"Encountered invalid pilot under name {slot.pilotNameInternal} at squad index {squadIndex} | {IDUtility.ToLog(pilotEntity)}");
                    continue;
                }
                
                //Fix up unit-pilot link; the unit may have also been linked to a different pilot on the global level via custom scenarios that start in the middle of military ops
                //  because these pin units to specific pilots, but the squad composition data takes precedent here
                if (pilotEntity.hasEntityLinkPersistentParent)
                {
                    // Whatever unit the pilot is currently parented to loses its pilot link. Two
                    // units therefore never point to the same pilot after reassignment.
                    var ppe = IDUtility.GetPersistentParent(pilotEntity);
                    if (ppe != null && ppe.hasEntityLinkPilot)
                    {
                        ppe.RemoveEntityLinkPilot();
                        Debug.Log($"Removing link to pilot {IDUtility.ToLog(pilotEntity)} from unit {IDUtility.ToLog(ppe)} to allow assignment to unit {IDUtility.ToLog(unitEntity)}");
                    }
                }
            
                // The link is set in both directions: the unit points to the pilot and the pilot's
                // parent becomes the unit.
                unitEntity.ReplaceEntityLinkPilot(pilotEntity.id.id);
                pilotEntity.ReplaceEntityLinkPersistentParent(unitEntity.id.id); //in combat, pilot and mech stats are fused - this is not the case after combat
                UnitUtilities.UpdatePilotConcussionInputs(pilotEntity); //Base unit concussion got lost when unit part adhoc values got lost in the process of creating combat versions, re-applying here

                bool logScenarioGeneration = DataShortcuts.sim.logScenarioGeneration;
                // Requests the point at index spi from the current group. Example: with a group
                // that yields points for indexes 0 to 3, slots filled in order get indexes 0, 1, 2
                // and 3, and the fifth valid slot asks for 4.
                var spawnPoint = ScenarioUtility.GetAndRegisterSpawnPoint(spawnGroup, false, null, spi, logScenarioGeneration, $"Player slot {squadIndex}");
                // Continuing that example, index 4 returns null. spi becomes -1 and stops
                // advancing, and the nearest unused group is fetched and asked for a point at -1.
                // A successful switch leaves spawnGroupSizeIssueWarned false, so a later failure
                // in the new group can switch groups again.
                if (spawnPoint == null && !spawnGroupSizeIssueWarned)
                {
                    //Set SPI to a value that won't advance anymore - this is done as a custom override to not completely disable player spawning
                    // because player force setup doesn't quite match what is expected of scenarios
                    spi = -1;
                    offsetSPIValues = false;
                    
                    //Set the next nearest group as spawn group base
                    var nextSpawnGroup = GetNextNearestSpawnGroup(area, spawnGroup, combatSetupData);
                    if (nextSpawnGroup != null)
                    {
                        Debug.LogWarning($"Switching to new spawn from spawn group {spawnGroup.key} to nearest group {nextSpawnGroup.key} due to earlier group returning no point");
                        spawnGroup = nextSpawnGroup;
                    }
                    else
                    {
                        Debug.LogWarning($"Failed to get spawn point with index {spi} from group {spawnGroup.key}, failed to find next nearest spawn group");
                        spawnGroupSizeIssueWarned = true;
                        continue; //Prevent getting another valid but unexpected unit at the index
                    }
                
                    //Retry after assigning the next nearest or second spawn group
                    spawnPoint = ScenarioUtility.GetAndRegisterSpawnPoint(spawnGroup, false, null, spi, logScenarioGeneration, $"Player slot {squadIndex}");
                    if (spawnPoint == null) //If still failed to get a spawn point with the next nearest group, skip this unit
                        continue;
                }
            
                // This is reached with a null point either after the fallback has been given up or
                // when the retry also failed. Only the slot is skipped, and spi is unchanged.
                if (spawnPoint == null)
                {
                    Debug.Log($"Friendly unit {IDUtility.ToLog(unitEntity)} (loop index {squadIndex}, SPI {spi}) couldn't find a point in spawn group {spawnGroup.key} (squad slot {squadSpawned + 1}/{scenario.entryProc.squadSize})");
                    continue;
                }
                
                Debug.Log($"Friendly unit {IDUtility.ToLog(unitEntity)} (loop index {squadIndex}, SPI {spi}) is cleared to spawn at group {spawnGroup.key} (squad slot {squadSpawned + 1}/{scenario.entryProc.squadSize})");
                
                var spawnPosition = spawnPoint.point;
                var spawnRotation = Quaternion.Euler(spawnPoint.rotation);
                // The combat unit is built at the point's position, with its rotation taken from
                // the point's Euler angles, as a player unit with effect tags applied and no
                // analytics sent.
                var combatEntity = UnitUtilities.CreateCombatUnit(unitEntity, spawnPosition, spawnRotation, isPlayerUnit: true, sendAnalytics: false, applyEffectTags: true);

                unitEntity.isUnitDeployed = true; //Immediately mark independent variety as deployed for choosing correct health multiplier

                if (unitEntity.hasStatMultipliers)
                {
                    // Stat multipliers are removed from the persistent unit after its combat
                    // version has been created.
                    unitEntity.RemoveStatMultipliers();
                }
                
                UnitUtilities.RegisterUnitToCombat(unitEntity);
                playerPersistentEntities.Add(unitEntity);
                    
                // squadSpawned counts only units that were actually placed; it feeds the logs and
                // the final summary.
                squadSpawned += 1;

                //Advance SPI for next player spawn
                if (offsetSPIValues)
                {
                    // spi advances only while the fallback has not fired. After a switch, every
                    // later request uses -1.
                    spi += 1;
                }

                CIHelperOverlays.OnUnitEligibilityChange(unitEntity);

                //At the start of the combat, make the camera focus on the squad initially, but at the spawn location of the first unit instead of the combat pivot
                if (!firstEntitySelected)
                {
                    //Move camera to the first entity
                    GameCameraSystem.MoveToLocation(combatEntity.position.v, true);
                    GameCameraSystem.ForceSync();
                    // The first unit placed becomes the selected unit, after the camera has been
                    // moved to its combat position and synced.
                    Contexts.sharedInstance.combat.ReplaceUnitSelected(combatEntity.id.id);
                    firstEntitySelected = true;
                }
            }     
            
            ScenarioUtility.ResetUnitPartCharges(playerPersistentEntities);
            // Player barrier charges are refueled with the player base passed as an extra
            // argument, unlike the enemy refuel call.
            ScenarioUtility.RefuelUnitBarrierCharges(playerPersistentEntities, IDUtility.playerBasePersistent);

            // The group named here is the last one used, which may be a fallback group rather than
            // the group set in setup data.
            Debug.Log($"{squadSpawned} player units fielded to spawn group {spawnGroup.key}");
            
            //Analytic events for game state/combat start and unit deployment
            OverworldEntity ownerOverworldEntity = IDUtility.GetLinkedOverworldEntity(unitHostPersistent);
            string scenarioKey = scenario.key;
            string areaKey = area.key;
            AnalyticsWrapper.CombatStart(unitHostPersistent, ownerOverworldEntity, scenarioKey, areaKey);
            // The deployment event receives every squad slot, not only the units that were placed.
            AnalyticsWrapper.CombatUnitDeployed(squadSlots);
        }

        /// <summary>
        /// Returns the spawn group whose average position is closest to the current group's, among
        /// groups whose keys are not yet in spawnPointsUsed. It returns null on null input or when
        /// no candidate is left. The chosen group's key is added to spawnPointsUsed, so repeated
        /// calls move outward through different groups.
        /// </summary>
        private DataBlockAreaSpawnGroup GetNextNearestSpawnGroup(
            DataContainerCombatArea area,
            DataBlockAreaSpawnGroup spawnGroupCurrent,
            CombatSetupData combatSetupData)
        {
            if (area == null || area.spawnGroupsProc == null || spawnGroupCurrent == null)
            {
                return null;
            }

            Vector3 spawnGroupPositionBase = spawnGroupCurrent.averagePosition;
            spawnGroupCandidates.Clear();

            foreach (var spawnGroupPair in area.spawnGroupsProc)
            {
                string spawnGroupKey = spawnGroupPair.Key;
                DataBlockAreaSpawnGroup spawnGroupCandidate = spawnGroupPair.Value;

                // Any group already listed in spawnPointsUsed is excluded. This is also why the
                // Add at the end cannot hit an existing key.
                if (combatSetupData.spawnPointsUsed.ContainsKey(spawnGroupKey))
                    continue;
                
                // Squared distance keeps the ordering without a square root. Example: an offset of
                // (3, 0, 4) gives 25, and the root, 5, is taken only for the log.
                float sqrMagnitude = (spawnGroupCandidate.averagePosition - spawnGroupPositionBase).sqrMagnitude;

                spawnGroupCandidates.Add(new SpawnGroupDistanceSortable()
                {
                    spawnGroup = spawnGroupCandidate,
                    distanceSqr = sqrMagnitude
                });
            }
            
            if (spawnGroupCandidates.Count == 0)
            {
                Debug.LogWarning($"Failed to find any unused spawn groups around current spawn group {spawnGroupCurrent.key}");
                return null;
            }

            // Ascending order puts the nearest group at index 0. List.Sort is not stable, so when
            // distances are tied, which group wins is not fixed.
            spawnGroupCandidates.Sort((x, y) => { return x.distanceSqr.CompareTo(y.distanceSqr); });
           
            var resultSortable = spawnGroupCandidates[0];
            var spawnGroup = resultSortable.spawnGroup;
            float distanceBetweenGroups = Mathf.Sqrt(resultSortable.distanceSqr);
            Debug.Log($"Retrieved next closest spawn group to {spawnGroupCurrent.key}: {spawnGroup.key} at distance {distanceBetweenGroups:0.##}m | Candidates: {spawnGroupCandidates.Count}");
            // Recording the chosen key makes the next call skip this group.
            combatSetupData.spawnPointsUsed.Add(spawnGroup.key, 5);
            return spawnGroup;
        }
    }
}
