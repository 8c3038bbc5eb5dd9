/*
 * Turns a finished combat into overworld consequences once the persistent context gains its
 * combat-outcome-processing component. Execute reads the outcome and then clears the combat-site
 * and scenario links. It bumps world and pilot memory counters, runs deferred scenario calls and
 * rewards, prepares salvage, frees or captures overworld participants, spawns ejection sites and
 * pauses the simulation. CompileCombatStats fills the shared stats dictionary before Execute reads
 * friendly_units_lost from it for CalculateProvinceEffectsFromCombat. The resulting offsets either
 * go to the debriefing window or, when the scenario turns debriefing off, go straight to
 * ApplyProvinceEffectsFromCombat, followed by cleanup, scenario exit functions and an optional
 * autosave.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Entitas;

using PhantomBrigade;
using PhantomBrigade.AI;
using PhantomBrigade.AIOverworld;
using PhantomBrigade.Data;
using PhantomBrigade.Functions;
using PhantomBrigade.Game;

using Entitas.CodeGeneration.Attributes;

namespace PhantomBrigade.Overworld.Systems
{
    /// <summary>
    /// Processes the outcome of a finished combat once the outcome processing trigger is added:
    /// updates memory, loot, salvage, overworld participants, ejection sites, province effects and combat stats,
    /// then either opens the debriefing or applies the results directly.
    /// </summary>
    public class OverworldCombatOutcomeProcessingSystem : ReactiveSystem<PersistentEntity>
    {
        /// <summary>
        /// Contexts cached once in the constructor so Execute and its helpers do not look them up
        /// again on every run.
        /// </summary>
        OverworldContext overworld;
        OverworldActionContext overworldActions;
        PersistentContext persistent;

        /// <summary>
        /// Overworld-side entities (bases, convoys and so on) that still carry the combat
        /// participant flag; Execute snapshots this group before clearing that flag on each member.
        /// </summary>
        IGroup<PersistentEntity> overworldParticipantsGroup;
        IGroup<PersistentEntity> pilotsEjectedGroup;
        IGroup<OverworldActionEntity> timedActionGroup;

        public OverworldCombatOutcomeProcessingSystem(Contexts context) : base(context.persistent) 
        {
            overworld = context.overworld;
            overworldActions = context.overworldAction;
            persistent = context.persistent;

            overworldParticipantsGroup = persistent.GetGroup(PersistentMatcher
                .AllOf(PersistentMatcher.OverworldTag, PersistentMatcher.CombatParticipant));

            // Ejected pilots that have no persistent parent link, i.e. pilots no longer attached
            // to any unit; these are the ones that receive landing sites.
            pilotsEjectedGroup = persistent.GetGroup(PersistentMatcher
                .AllOf(PersistentMatcher.PilotTag, PersistentMatcher.CombatParticipant, PersistentMatcher.Ejected)
                .NoneOf(PersistentMatcher.EntityLinkPersistentParent));

            timedActionGroup = overworldActions.GetGroup(OverworldActionMatcher
                .AllOf(OverworldActionMatcher.DataKeyOverworldAction));
        }

        /// <summary>
        /// Reacts to the combat-outcome-processing component being added to persistent entities,
        /// which is the request to resolve the combat that just ended.
        /// </summary>
        protected override ICollector<PersistentEntity> GetTrigger(IContext<PersistentEntity> context)
        {
            return context.CreateCollector(PersistentMatcher.CombatOutcomeProcessing.Added());
        }

        /// <summary>
        /// Execute removes the trigger component, so this re-check drops collected entities whose
        /// component was already taken off before the system ran.
        /// </summary>
        protected override bool Filter(PersistentEntity entity)
        {
            return entity.hasCombatOutcomeProcessing;
        }

        /// <summary>
        /// The collected list is never read: all input comes from unique components on the
        /// persistent context, so one run handles the whole combat. The order of steps matters
        /// because links are read before they are removed and the stats dictionary is filled before
        /// it is read.
        /// </summary>
        protected override void Execute(List<PersistentEntity> agents)
        {
            // Outcome and the early flag are copied now because the component holding them is
            // removed further down, before any of them are used.
            CombatOutcome playerOutcome = persistent.combatOutcomeProcessing.playerOutcome;
            bool early = persistent.combatOutcomeProcessing.early;

            // Setup data from the combat that just ended is discarded whenever it exists, even
            // when the run stops at the next check.
            if (persistent.hasCombatSetupData)
            {
                Debug.LogWarning("Deleting combat setup data");
                persistent.RemoveCombatSetupData();
            }

            // Without a combat site there is nothing to resolve, so the trigger is removed and the
            // run ends before any memory or loot changes.
            if (!persistent.hasCombatSiteLink)
            {
                persistent.RemoveCombatOutcomeProcessing();
                return;
            }

            // The scenario key is copied before its component is removed a few lines down, because
            // analytics and the debriefing window still need it at the end.
            string scenarioKey = persistent.hasCombatScenarioKey ? persistent.combatScenarioKey.s : null;

            DataContainerScenario scenario = ScenarioUtility.GetCurrentScenario();

            string areaKey = persistent.hasCombatAreaKey ? persistent.combatAreaKey.s : null;

            if (persistent.hasCombatAreaKey)
                DataMultiLinker<DataContainerCombatArea>.GetEntry(areaKey);

            // Stops here if no scenario data is found. None of the later steps run, including
            // removal of the site link and the trigger component.
            if (scenario == null)
            {
                Debug.LogError($"Failed to process exit from combat, scenario wasn't found | Key used: {scenarioKey} | Key present: {persistent.hasCombatScenarioKey}");
                return;
            }

            // Only an exact Victory counts as a win; every other outcome value takes the defeat
            // branches throughout this method.
            bool victory = playerOutcome == CombatOutcome.Victory;

            AchievementChecks.CheckCombatEndAchievement(victory);
            AchievementChecks.CheckCapitalLiberationAchievement();

            // From here on the persistent context holds no scenario key; later code uses the local
            // copy.
            persistent.RemoveCombatScenarioKey();

            EquipmentUtility.ClearNewFlags(IDUtility.playerBasePersistent);

            WeatherManager.instance.SetOverrideWeather(false);

            // Scenario customization

            var lootingUsed = true;
            // All three features default to on. A scenario's custom exit behaviour can switch them
            // per outcome, but only when the block for the actual outcome exists. A victory with a
            // null victory block keeps the defaults, because the else-if only fires on defeat.
            var debriefingUsed = true;
            var ejectionsUsed = true;

            if (scenario.coreProc.customExitBehaviour != null)
            {
                DataBlockScenarioExitBehaviour behaviour = scenario.coreProc.customExitBehaviour;

                if (victory && behaviour.victory != null)
                {
                    lootingUsed = behaviour.victory.lootUsed;
                    debriefingUsed = behaviour.victory.debriefingUsed;
                    ejectionsUsed = behaviour.victory.ejectionsUsed;
                }
                else
                if (!victory && behaviour.defeat != null)
                {
                    lootingUsed = behaviour.defeat.lootUsed;
                    debriefingUsed = behaviour.defeat.debriefingUsed;
                    ejectionsUsed = behaviour.defeat.ejectionsUsed;
                }
            }

            // Provide overworld state notification that will be updated throughout result processing and most likely compiled into a sequential player message

            PersistentEntity combatSitePersistent = IDUtility.GetPersistentEntity(persistent.combatSiteLink.persistentID);
            // The site is resolved to both its persistent and overworld entities while the link
            // still exists; almost every later step works on these two references.
            OverworldEntity combatSiteOverworld = IDUtility.GetLinkedOverworldEntity(combatSitePersistent);
            // The AI notification is written with the site's id before the link holding that id is
            // removed on the next line.
            persistent.ReplaceCombatOutcomeAINotification(playerOutcome, persistent.combatSiteLink.persistentID);
            persistent.RemoveCombatSiteLink();
            // Removing the trigger here, before the heavy work, means a later re-add is needed to
            // run this system again.
            persistent.RemoveCombatOutcomeProcessing();

            // Handle outcomes for overworld versions of combat participants (enemy bases, convoys etc)...

            PersistentEntity[] overworldParticipants = overworldParticipantsGroup.GetEntities();

            // The snapshot is taken now, while members still carry the participant flag; the
            // update loop further down clears that flag but iterates this same array.
            Debug.LogWarning($"Combat resolved, processing {overworldParticipants.Length} overworld participants...");

            // Faction names used to compare against each participant's faction string; on defeat
            // the player faction becomes the loser.
            string winner, loser;

            if (victory)
            {
                Debug.Log($"Processing victory consequences...");

                loser = "Invaders";
                winner = "Phantoms";

                // On victory the streak counter keeps growing; on defeat it is reset, while the
                // plain and loop counters for each outcome only ever increase.
                OverworldUtility.IncrementWorldMemory("world_auto_combat_victory_streak");
                OverworldUtility.IncrementWorldMemory("world_auto_combat_victory");
                OverworldUtility.IncrementWorldMemory("world_auto_combat_victory_loop");
            }
            else
            {
                Debug.Log($"Processing defeat consequences...");

                loser = "Phantoms";
                winner = "Invaders";

                OverworldUtility.ResetWorldMemory("world_auto_combat_victory_streak");
                OverworldUtility.IncrementWorldMemory("world_auto_combat_defeat");
                OverworldUtility.IncrementWorldMemory("world_auto_combat_defeat_loop");
            }

            // Marks the combat site itself as entered, independent of the outcome, alongside
            // world-wide encounter counters.
            OverworldUtility.SetMemoryFloat(combatSitePersistent, "world_auto_combat_entered", 1.0f);
            OverworldUtility.IncrementWorldMemory("world_auto_combat_encounters");
            OverworldUtility.IncrementWorldMemory("world_auto_combat_encounters_loop");

            ScenarioUtility.CheckAllies(victory, combatSiteOverworld);

            Vector3 defeatedPosition = Vector3.zero;

            List<PersistentEntity> defeatedParents = new List<PersistentEntity>();

            // Collects participants whose faction equals the losing side; these later receive
            // post-combat rewards when looting is enabled.
            foreach (PersistentEntity p in overworldParticipants)
            {
                if (p.faction.s == loser)
                    defeatedParents.Add(p);

                OverworldEntity o = IDUtility.GetLinkedOverworldEntity(p);
                defeatedPosition += o.position.v;
            }

            defeatedPosition /= overworldParticipants.Length;

            // Scenario state calls deferred until combat end. A call with outcomeChecked runs only
            // if the player outcome equals its required value, cast to CombatOutcome for the
            // comparison; calls without the check always run, in list order.
            List<ScenarioStateCallDescription> statedCalls = persistent.combatScenarioStateCallsDelayed.s;

            if (statedCalls.Count > 0)
            {
                foreach (ScenarioStateCallDescription call in statedCalls)
                {
                    if (call.outcomeChecked && playerOutcome != (CombatOutcome) call.outcomeRequired)
                    {
                        Debug.LogWarning($"Skipping deferred call for function {call.call} due to scenario outcome {playerOutcome} not matching required outcome {call.outcomeRequired}");
                        continue;
                    }

                    ScenarioStateFunctionUtility.InvokeFunction(call.call, combatSiteOverworld, scenario, call.state);
                }
            }

            // Delayed state rewards are merged with the site blueprint's processed reward blocks.
            // The null-conditional passes null when the blueprint has no processed rewards,
            // leaving only the dictionary entries.
            var stateRewards = persistent.combatScenarioStateRewardsDelayed.s;

            if (stateRewards.Count > 0)
            {
                var fromOverworld = combatSiteOverworld.dataLinkOverworldEntityBlueprint.data.rewardsProcessed?.blocks;

                EquipmentUtility.PrepareRewardsFromDictionary(combatSitePersistent, fromOverworld, stateRewards);
            }

            // Despite the variable name, the list holds units of both sides, as the friendly check
            // inside the loop shows.
            List<PersistentEntity> playerUnits = ScenarioUtility.GetCombatParticipantUnits();

            // Looting here is gated twice. Post-combat rewards for defeated parents need only this
            // flag, while per-unit salvage preparation also needs the scenario core's own looting
            // flag further down.
            if (lootingUsed)
            {
                foreach (PersistentEntity unit in playerUnits)
                {
                    // Units never deployed or hidden are skipped entirely, so they add nothing to
                    // the loss counters either.
                    if (!unit.isUnitDeployed || unit.isHidden)
                    {
                        Debug.LogWarning($"Generating loot for player | Exempting unit {IDUtility.ToLog(unit)} from faction {unit.faction.s} from looting as it was never activated or is hidden");
                        continue;
                    }

                    CombatEntity unitCombat = IDUtility.GetLinkedCombatEntity(unit);
                    PersistentEntity unitPilot = IDUtility.GetLinkedPilot(unit);

                    bool unitAlly = CombatUIUtility.IsUnitFriendly(unit);

                    bool unitOperational = true;

                    // Only persistent allies take this branch. Allied units flagged disposable
                    // outside combat fall into the else branch and get the generic activity check
                    // instead.
                    if (unitAlly && !unit.isDisposableOutsideCombat)
                    {
                        if (unitPilot != null && unitPilot.isDeceased)
                        {
                            OverworldUtility.IncrementWorldMemory("world_auto_combat_friendly_pilot_death");
                            OverworldUtility.IncrementWorldMemory("world_auto_combat_friendly_pilot_death_loop");
                            AchievementHelper.UnlockAchievement("first_pilot_loss");
                        }

                        // A wrecked unit or a knocked-out pilot counts as a unit loss; a deceased
                        // pilot is counted separately above and also unlocks an achievement.
                        if (unit.isWrecked || (unitPilot != null && unitPilot.isKnockedOut))
                        {
                            OverworldUtility.IncrementWorldMemory("world_auto_combat_friendly_unit_loss");
                            OverworldUtility.IncrementWorldMemory("world_auto_combat_friendly_unit_loss_loop");
                        }

                        // On victory an allied unit is lost only if it is wrecked. On defeat it
                        // must also have a pilot who is alive, conscious and not ejected. For
                        // example, an intact mech whose pilot ejected survives a victory but
                        // counts as lost on defeat.
                        if (victory)
                        {
                            unitOperational = !unit.isWrecked;
                        }
                        else
                        {
                            unitOperational = !unit.isWrecked && unitPilot != null && !unitPilot.isDeceased && !unitPilot.isKnockedOut && !unitPilot.isEjected;
                        }
                    }
                    else
                    {
                        // Enemy losses update memory only for non-allied units; disposable allies
                        // reach the activity check without touching any counter.
                        if (!unitAlly)
                        {
                            if (unitPilot != null && unitPilot.isDeceased)
                            {
                                OverworldUtility.IncrementWorldMemory("world_auto_combat_enemy_pilot_death");
                                OverworldUtility.IncrementWorldMemory("world_auto_combat_enemy_pilot_death_loop");
                            }

                            if (unit.isWrecked || (unitPilot != null && unitPilot.isKnockedOut))
                            {
                                OverworldUtility.IncrementWorldMemory("world_auto_combat_enemy_unit_loss");
                                OverworldUtility.IncrementWorldMemory("world_auto_combat_enemy_unit_loss_loop");
                            }
                        }

                        // Units outside the persistent-ally rule decide their state through the
                        // non-regular activity check of their combat entity.
                        unitOperational = ScenarioUtility.IsUnitActive(unit, unitCombat, regular: false);
                    }

                    // The exemption flag turns a lost unit back into operational, so salvage
                    // preparation treats it as if it survived.
                    if (!unitOperational && unit.isUnitSalvageExempted)
                    {
                        Debug.Log($"Unit {IDUtility.ToLog(unit)} escapes salvage due to exemption flag");
                        unitOperational = true;
                    }

                    if (scenario.coreProc.lootingUsed)
                    {
                        // The operational flag is passed in so salvage preparation can handle
                        // surviving and lost units differently at the combat site.
                        EquipmentUtility.PrepareUnitForSalvage(unit, combatSitePersistent, unitOperational);
                    }
                }

                foreach (PersistentEntity defeatedParent in defeatedParents)
                {
                    // Runs once per losing overworld participant, with the outcome and early flag,
                    // after all per-unit salvage has been prepared.
                    EquipmentUtility.TriggerPostCombatRewards(defeatedParent, victory, early);
                }
            }

            // Must run before the later read of friendly_units_lost, which otherwise falls back to
            // zero and turns off escalation loss on defeat.
            CompileCombatStats(combatSitePersistent);

            if (victory)
            {
                PersistentEntity playerBasePersistent = IDUtility.playerBasePersistent;
                // Escalation level of the last combat, used both for the level record and to scale
                // the threat record below.
                int scenarioLevels = persistent.combatLevelLast.i;

                // > Update record of highest escalation level beaten by the player

                if (!OverworldUtility.TryGetMemoryRounded(playerBasePersistent, "world_auto_combat_victory_level_record", out int levelRecord) || levelRecord < scenarioLevels)
                {
                    // A record is written only when the new value is strictly greater than the
                    // value the lookup produced; equal or lower results leave memory unchanged.
                    if (levelRecord < scenarioLevels)
                    {
                        Debug.LogWarning($"Reached new record of defeated enemy level: {levelRecord} -> {scenarioLevels}");
                        OverworldUtility.SetMemoryFloat(playerBasePersistent, "world_auto_combat_victory_level_record", scenarioLevels);
                    }
                }

                // > Do the same as above for threat

                int threatRating = combatSitePersistent.hasThreatRatingEscalated ? Mathf.RoundToInt(combatSitePersistent.threatRatingEscalated.f) : 0;

                // The site's escalated threat is rounded to an integer, or taken as zero when the
                // site has no escalated rating, before it is compared with the stored record.
                if (!OverworldUtility.TryGetMemoryRounded(playerBasePersistent, "world_auto_combat_victory_threat_record", out int threatRecord) || threatRecord < threatRating)
                {
                    if (threatRecord < threatRating)
                    {
                        Debug.LogWarning($"Reached new record of defeated enemy threat (unscaled): {threatRecord} -> {threatRating}");
                        OverworldUtility.SetMemoryFloat(playerBasePersistent, "world_auto_combat_victory_threat_record", threatRating);
                    }
                }

                // > Do the same as above but scaled for level

                int threatRatingScaled = Mathf.RoundToInt(threatRating * (1.0f + 0.25f * scenarioLevels));

                // The scaled threat adds 25% per scenario level. For example, threat 40 at level 2
                // gives round(40 × 1.5) = 60, which is compared with its own separate record.
                if (!OverworldUtility.TryGetMemoryRounded(playerBasePersistent, "world_auto_combat_victory_threat_scaled_record", out int threatRecordScaled) || threatRecordScaled < threatRatingScaled)
                {
                    if (threatRecordScaled < threatRatingScaled)
                    {
                        Debug.LogWarning($"Reached new record of defeated enemy threat (scaled by level): {threatRecordScaled} -> {threatRatingScaled}");
                        OverworldUtility.SetMemoryFloat(playerBasePersistent, "world_auto_combat_victory_threat_scaled_record", threatRatingScaled);
                    }
                }
            }

            // > Update overworld entities

            foreach (PersistentEntity p in overworldParticipants)
            {
                // Clearing the flag removes the entity from the participant group; the loop still
                // sees every member because it walks the earlier snapshot.
                p.isCombatParticipant = false;

                OverworldEntity o = IDUtility.GetLinkedOverworldEntity(p);
                // Writing the position back unchanged fires a replace event for position observers
                // without actually moving the entity.
                o.ReplacePosition(o.position.v);

                OverworldUtility.StopMovement(o);

                // After a player defeat, every non-player participant is forced into recovery;
                // after a victory no participant gets this.
                if (!victory && p.faction.s != "Phantoms")
                {
                    OverworldUtility.ForceRecovery(o);
                }

                // Losers lose their combat units. A capturable blueprint switches the entity to
                // the winner's faction, otherwise only a defeat message is logged. On defeat the
                // loser is the player faction, so player-side participants go through this same
                // path.
                if (p.faction.s == loser)
                {
                    p.hasCombatUnits = false;

                    DataContainerOverworldEntityBlueprint data = o.dataLinkOverworldEntityBlueprint.data;
                    DataBlockOverworldEntityCore dataCore = data.coreProcessed;

                    if (dataCore.capturable)
                    {
                        Debug.LogWarning($"Defeated parent {IDUtility.ToLog(p)} is captured by faction {winner} based on blueprint preferences");
                        p.ReplaceFaction(winner);

                        CIViewOverworldLog.AddMessage(Txt.Get("ui_overworld", "log_outcome_site_capture") + ": " + OverworldUIIntelService.GetEntityName(o, true, true));

                        if (o.hasAgentStateMachine)
                        {
                            FastFSM<OverworldFSMData> stateMachine = o.agentStateMachine.stateMachine;
                            // The state machine object is kept, but its state is reset to the
                            // invalid id so the captured entity's AI starts over.
                            o.ReplaceAgentStateMachine(stateMachine, FastFSM.InvalidID, 0);
                        }

                        AchievementChecks.CheckCaptureBaseAchievement(data);
                    }
                    else
                    {
                        CIViewOverworldLog.AddMessage(Txt.Get("ui_overworld", "log_outcome_site_defeat") + ": " + OverworldUIIntelService.GetEntityName(o, true, true));
                        if (OverworldUtility.IsCurrentProvinceFriendly())
                            AchievementHelper.UnlockAchievement("homeground_patrol");
                    }

                    Debug.Log($"Freeing overworld entity participant {IDUtility.ToLog(p)}/{IDUtility.ToLog(o)} | {data.key} | Capturable: {dataCore.capturable}");
                }
            }

            if (ejectionsUsed)
            {
                var pilotsEjected = pilotsEjectedGroup.GetEntities();

                foreach (PersistentEntity pilot in pilotsEjected)
                {
                    // Enemy pilots get landing sites only when the overworld settings allow it;
                    // friendly pilots skip this check.
                    if (!DataShortcuts.overworld.createEnemyEjectionSites && pilot.faction.s == "Invaders")
                    {
                        Debug.LogWarning($"Skipping creation of LZ for ejected enemy pilot {IDUtility.ToLog(pilot)} due to settings not permitting enemy landing site creation");
                        continue;
                    }

                    // Pilots created by the scenario and marked disposable never get a landing
                    // site.
                    if (pilot.isDisposableOutsideCombat)
                    {
                        Debug.LogWarning($"Skipping creation of LZ for ejected friendly pilot {IDUtility.ToLog(pilot)} due to this entity originating from with scenario and marked dispoable");
                        continue;
                    }

                    Vector3 dropLocation = Vector3.zero;
                    float dropDistance = 0f;

                    // Up to 31 attempts (i runs from 30 down to 0). Each picks a distance between
                    // the minimum and maximum ejection range and offsets a random unit-sphere
                    // point, scaled by that distance, from the site. The first position inside
                    // province bounds wins.
                    int i = 30;
                    for (; i >= 0; i--)
                    {
                        dropDistance = UnityEngine.Random.Range(DataShortcuts.overworld.minEjectionRange, DataShortcuts.overworld.maxEjectionRange);
                        dropLocation = Utilities.Flatten(UnityEngine.Random.insideUnitSphere * dropDistance) + combatSiteOverworld.position.v;

                        if (DataHelperProvince.IsPositionInBounds(dropLocation))
                            break;
                    }

                    // i drops below zero only when all 31 attempts fell outside bounds; the pilot
                    // then lands exactly at the combat site with distance zero.
                    if (i < 0)
                    {
                        dropDistance = 0f;
                        dropLocation = combatSiteOverworld.position.v;
                    }

                    // The site faces along the direction from the battle site to the landing
                    // point.
                    Quaternion dropRotation = Quaternion.LookRotation(Utilities.GetDirection(combatSiteOverworld.position.v, dropLocation));

                    Debug.Log($"Creating LZ for ejected pilot {IDUtility.ToLog(pilot)} ({pilot.faction.s}) {dropDistance} units away from battle site {IDUtility.ToLog(combatSiteOverworld)}");

                    TextUtility.GetPilotIdentificationText(pilot, out string name, out string agencyAndID);
                    OverworldUtility.InstantiateEjectionSite(pilot, dropLocation, dropRotation);

                    CIViewOverworldLog.AddMessage(Txt.Get("ui_overworld", "log_outcome_ejection_detected") + ": " + name + " (" + agencyAndID + ")");
                }
            }

            // > Record encounters in memory

            foreach (PersistentEntity pilot in ScenarioUtility.GetCombatParticipantPilots())
            {
                // Only living pilots of the player faction get encounter and outcome memory;
                // destroyed and non-player pilots are skipped.
                if (pilot.isDestroyed)
                    continue;

                if (pilot.faction.s != "Phantoms")
                    continue;

                OverworldUtility.IncrementMemory(pilot, "pilot_auto_combat_encounters");

                if (victory)
                {
                    OverworldUtility.IncrementMemory(pilot, "pilot_auto_combat_victory");
                }
                else
                {
                    OverworldUtility.IncrementMemory(pilot, "pilot_auto_combat_defeat");
                }
            }

            // > Finally "end" simulation

            Debug.LogWarning($"Requesting simulation time refresh");
            // The simulation time is written back unchanged to fire a refresh, then the time scale
            // is set to zero so the overworld stays paused after combat.
            overworld.ReplaceSimulationTime(overworld.simulationTime.f);
            overworld.ReplaceSimulationTimeScale(0f);
            if (overworld.hasSimulationTimeScaleBackUp)
                overworld.RemoveSimulationTimeScaleBackUp();

            // Proceed with combat scoring, penalties, other calculations and potentially form order processing...

            Debug.LogWarning($"Exiting combat result, opening briefing window and fading out");

            // Squad validation and leaving combat mode in the navigation UI happen before the
            // province effects are computed.
            ScenarioUtility.ValidateSquad();
            CIViewOverworldNav.ins.SetCombatMode(false);

            // Reads the count written by CompileCombatStats; TryGetValue leaves zero if the key is
            // missing, and the float is rounded to an integer unit count.
            persistent.combatStatsShared.stats.TryGetValue("friendly_units_lost", out float playerUnitsLostActualFloat);
            int playerUnitsLostActual = Mathf.RoundToInt(playerUnitsLostActualFloat);

            // Preview effects (shown and applied on briefing navigation)
            CalculateProvinceEffectsFromCombat(combatSiteOverworld, playerOutcome, early, playerUnitsLostActual, out float escalationOffset, out float enemyWarScoreOffset, out float playerWarScoreOffset);

            // War objective memory and log messages are updated at once on both paths, unlike the
            // province offsets.
            UpdateWarObjectives(playerOutcome, combatSiteOverworld);

            // Both AI spawning timers restart from their full intervals, so patrols and convoys
            // are not spawned the moment the overworld resumes.
            overworld.ReplacePatrolSpawningTimer(DataShortcuts.overworld.aiPatrolUpdateInterval);
            overworld.ReplaceConvoySpawningTimer(DataShortcuts.overworld.aiConvoyUpdateInterval);

            // Category is one of VictoryEarly, VictoryTotal, DefeatEarly or DefeatTotal; an
            // outcome other than Victory reports as Defeat.
            string analyticsCategory = (playerOutcome == CombatOutcome.Victory ? "Victory" : "Defeat") + (early ? "Early" : "Total");
            GameEventUtility.OnEventGeneral(GameEventGeneral.CombatOutcome);
            AnalyticsWrapper.CombatOutcome(analyticsCategory, combatSitePersistent, combatSiteOverworld, scenarioKey, areaKey);

            // With debriefing, the window receives the site, outcome and the three offsets.
            // Cleanup, participant freeing and site destruction are left to whatever runs after
            // that window, since this branch does not do them.
            if (debriefingUsed)
            {
                // Delay close due to possibility of pause left open
                Co.Delay(0.5f, delegate
                {
                    // Runs half a second later, so the loading overlay closes after the debriefing
                    // window has been opened below.
                    CIViewBackgroundLoading.ins.TryExit();
                });

                // The player base is cloaked while the debriefing is shown.
                IDUtility.playerBaseOverworld.isCloaked = true;
                CIViewBackgroundLoading.ins.SetProgressText(Txt.Get("ui_pause", "loading_to_debriefing"));
                CIViewDebriefingSalvage.ins.OpenWithSource(combatSitePersistent, combatSiteOverworld, scenarioKey, playerOutcome, early, escalationOffset, enemyWarScoreOffset, playerWarScoreOffset);
            }
            else
            {
                // Arguments follow this method's own order (escalation, player, enemy), which
                // differs from the order of the out parameters in the calculation call.
                ApplyProvinceEffectsFromCombat(escalationOffset, playerWarScoreOffset, enemyWarScoreOffset);

                // Province ownership is recomputed later from this flag, after the escalation and
                // war scores have been written.
                overworld.isProvinceOwnershipRefresh = true;
                Debug.Log($"Requesting province ownership refresh");

                // At this point scenario calls and reward generation notification have been sent off

                ScenarioUtility.ClearActionsAfterCombat(victory, combatSitePersistent);

                // Post-combat events are evaluated for the site before participants are freed or
                // destroyed and before the site itself may be destroyed, so those events still see
                // the site.
                OverworldEventEvaluationPostCombatSystem.ForceExecute(combatSiteOverworld.id.id);
                ScenarioUtility.FreeOrDestroyCombatParticipants(victory);
                ScenarioUtility.TryToDestroyCombatSite(victory, combatSiteOverworld, combatSitePersistent);
                ScenarioUtility.CheckIndirectParticipantActivation(victory);

                // Player combat stats and unit repair state are refreshed only after the
                // participants have been settled.
                OverworldUtility.RefreshPlayerCombatStats();

                EquipmentUtility.RefreshUnitRepairFromParts();

                // The exit behaviour runs all string calls first, then the outcome-masked function
                // blocks, each in list order.
                if (scenario.coreProc.customExitBehaviour != null)
                {
                    DataBlockScenarioExitBehaviour behaviour = scenario.coreProc.customExitBehaviour;

                    // The mask stays zero when there are no function blocks, and it is only used
                    // inside that block.
                    int mask = 0;

                    // First run all individual scripts

                    if (behaviour.calls != null && behaviour.calls.Count > 0)
                    {
                        foreach (string stringCall in behaviour.calls)
                        {
                            ScenarioFunctionUtility.InvokeFunction(stringCall, victory, combatSiteOverworld, scenario);
                        }
                    }

                    // Then run block scripts in order based on the outcome; invocations need to be specified

                    if (behaviour.functions != null && behaviour.functions.Count > 0)
                    {
                        // Exactly one outcome mask is chosen from the victory and early flags,
                        // e.g. a defeat by retreat selects DefeatEarly.
                        if (victory)
                        {
                            if (early)
                                mask = (int)CombatOutcomeMask.VictoryEarly;
                            else
                                mask = (int)CombatOutcomeMask.VictoryTotal;
                        }
                        else
                        {
                            if (early)
                                mask = (int)CombatOutcomeMask.DefeatEarly;
                            else
                                mask = (int)CombatOutcomeMask.DefeatTotal;
                        }

                        foreach (DataBlockScenarioExitFunctions block in behaviour.functions)
                        {
                            // A block runs when its mask is Any or shares at least one bit with
                            // the chosen outcome mask. Blocks with a null function list are passed
                            // over.
                            if (block.mask == CombatOutcomeMask.Any || ((int)block.mask & mask) != 0)
                            {
                                if (block.functions != null)
                                {
                                    foreach (IOverworldFunction overworldFunction in block.functions)
                                    {
                                        overworldFunction.Run();
                                    }
                                }
                            }
                        }
                    }
                }

                // The loading overlay is closed one frame later rather than after a half-second
                // wait as on the debriefing path.
                Co.DelayFrames(1, delegate
                {
                    CIViewBackgroundLoading.ins.TryExit();
                });

                // The autosave is deferred by one frame, and whether saving is allowed is checked
                // at that moment rather than now; if it is not allowed, only a warning is logged.
                if (DataShortcuts.overworld.saveAfterCombat)
                {
                    Co.DelayFrames(1, delegate
                    {
                        if (DataManagerSave.CanSave())
                        {
                            Debug.Log($"Auto-saving after combat requested");
                            DataManagerSave.DoSave("autosave_after_combat", DataManagerSave.SaveLocation.Normal, "save_name_after_combat", -1);
                        }
                        else
                        {
                            Debug.LogWarning($"Could not save after combat");
                        }
                    });
                }
            }

            // Finally, refresh some conditionals that are supposed to change after combat
            overworld.isBaseAbilitiesUnlockedRefresh = true;
            // Both base-ability refresh flags are set on every path that gets this far, with or
            // without debriefing.
            overworld.isBaseAbilitiesAvailableRefresh = true;
        }

        /// <summary>
        /// Does nothing unless a province is at war and a site is given. Every war combat
        /// increments the entered counter. On victory, a battle site, a decisive objective and a
        /// plain objective are mutually exclusive and checked in that order; on defeat only battle
        /// sites are recorded.
        /// </summary>
        public static void UpdateWarObjectives(CombatOutcome outcome, OverworldEntity combatSiteOverworld)
        {
            OverworldContext overworld = Contexts.sharedInstance.overworld;

            if (!overworld.hasProvinceAtWar || combatSiteOverworld == null)
                return;

            PersistentEntity provincePersistent = IDUtility.GetPersistentEntity(overworld.provinceAtWar.persistentID);
            DataContainerOverworldProvinceBlueprint provinceData = IDUtility.GetLinkedOverworldEntity(provincePersistent).dataLinkOverworldProvince.data;

            OverworldUtility.IncrementWorldMemory("world_auto_province_war_combat_entered");

            if (outcome == CombatOutcome.Victory)
            {
                OverworldUtility.IncrementWorldMemory("world_auto_province_war_combat_won");

                if (combatSiteOverworld.hasBattleSite)
                {
                    Debug.Log($"Registering victory over war battle site {IDUtility.ToLog(combatSiteOverworld)}");

                    CIViewOverworldLog.AddMessage(provinceData.textName + ": " + Txt.Get("ui_overworld", "log_war_battlesite_victory"));

                    OverworldUtility.IncrementWorldMemory("world_auto_province_war_battles_won");
                }
                else if (combatSiteOverworld.isWarObjectiveDecisive)
                {
                    Debug.Log($"Registering victory over war key objective {IDUtility.ToLog(combatSiteOverworld)}");

                    CIViewOverworldLog.AddMessage(provinceData.textName + ": " + Txt.Get("ui_overworld", "log_war_objective_victory"));

                    string combatSiteOverworldName = combatSiteOverworld.nameInternal.s;

                    // Every decisive objective whose internal name matches the site's sets its
                    // clear key to 1 on the province; matching continues past the first hit.
                    foreach (DataBlockProvinceWarObjectiveDecisive objective in provinceData.warObjectivesDecisive)
                    {
                        if (combatSiteOverworldName == objective.nameInternal)
                        {
                            OverworldUtility.SetMemoryFloat(provincePersistent, objective.memoryKeyOnClear, 1f);
                            Debug.Log($"Province {provinceData.key} | Cleared decisive war objective {objective.nameInternal} with memory key {objective.memoryKeyOnClear}");
                        }
                    }
                }
                else if (combatSiteOverworld.isWarObjective)
                {
                    Debug.Log($"Registering victory over war objective {IDUtility.ToLog(combatSiteOverworld)}");

                    CIViewOverworldLog.AddMessage(provinceData.textName + ": " + Txt.Get("ui_overworld", "log_war_objective_victory"));
                }
            }
            else
            {
                if (combatSiteOverworld.hasBattleSite)
                {
                    CIViewOverworldLog.AddMessage(provinceData.textName + ": " + Txt.Get("ui_overworld", "log_war_battlesite_defeat"));

                    OverworldUtility.IncrementWorldMemory("world_auto_province_war_battles_lost");
                }
            }
        }

        /// <summary>
        /// Computes, without applying, the escalation and war score changes from a combat. All
        /// outputs start at zero, so every early return yields no change. The province is the one
        /// at the player base's current position, not the site's; player-owned provinces get no
        /// change.
        /// </summary>
        public static void CalculateProvinceEffectsFromCombat(OverworldEntity combatSiteOverworld, CombatOutcome outcome, bool early, int playerUnitsLost, 
            out float escalationOffset, out float enemyWarScoreOffset, out float playerWarScoreOffset)
        {
            OverworldContext overworld = Contexts.sharedInstance.overworld;

            playerWarScoreOffset = 0f;
            enemyWarScoreOffset = 0f;
            escalationOffset = 0f;

            string provinceOfOriginKey = DataHelperProvince.GetProvinceKeyAtEntity(IDUtility.playerBaseOverworld);
            PersistentEntity provincePersistent = IDUtility.GetPersistentEntity(provinceOfOriginKey);
            OverworldEntity provinceOverworld = IDUtility.GetLinkedOverworldEntity(provincePersistent);
            DataContainerOverworldProvinceBlueprint provinceData = provinceOverworld?.hasDataLinkOverworldProvince ?? false ? provinceOverworld.dataLinkOverworldProvince.data : null;
            if (provinceOverworld == null || provinceData == null)
                return;

            if (provincePersistent.faction.s == "Phantoms")
                return;

            // The province counts as hostile only when it is the province currently at war; this
            // enables the war multiplier and the war score changes.
            bool provinceHostile = overworld.hasProvinceAtWar && overworld.provinceAtWar.persistentID == provincePersistent.id.id;

            if (outcome == CombatOutcome.Victory)
            {
                // A site blueprint without escalation data ends a victory with all offsets at
                // zero.
                DataBlockOverworldEntityEscalation esc = combatSiteOverworld.dataLinkOverworldEntityBlueprint.data.escalationProcessed;

                if (esc == null)
                    return;

                // For example, gain 10 with a war multiplier of 1.5 gives 15. Zero or negative
                // gains, or a province with escalation disabled, leave the offset at zero.
                float escalationGain = esc.escalationGain;

                if (provinceHostile)
                    escalationGain *= esc.escalationGainWarMultiplier;

                if (escalationGain > 0f && !provinceData.escalationDisabled)
                {
                    escalationOffset = escalationGain;

                    Debug.Log($"Victory: Province escalation should be offset by {escalationOffset:F1}");
                }

                // War scores update only during wars

                if (provinceHostile)
                {
                    // Enemy war score drops by the dealt amount times the objective or
                    // non-objective factor, rounded. For example, dealt 20 with factor 0.5 gives
                    // -10.
                    enemyWarScoreOffset = -esc.warScoreDealt;
                    if (combatSiteOverworld.isWarObjective)
                        enemyWarScoreOffset *= DataShortcuts.escalation.enemyWarScoreDamageFromObjectives;
                    else
                        enemyWarScoreOffset *= DataShortcuts.escalation.enemyWarScoreDamageFromOthers;
                    enemyWarScoreOffset = Mathf.RoundToInt(enemyWarScoreOffset);

                    if (!UtilityMath.RoughlyEqual(enemyWarScoreOffset, 0f))
                    {
                        Debug.Log($"Victory: Enemy war score should be offset by {enemyWarScoreOffset:F1}");
                    }

                    // Player war score is restored only when the blueprint specifies a positive
                    // amount, rounded to an integer.
                    if (esc.warScoreRestored > 0f)
                    {
                        playerWarScoreOffset += esc.warScoreRestored;
                        playerWarScoreOffset = Mathf.RoundToInt(playerWarScoreOffset);

                        if (!UtilityMath.RoughlyEqual(playerWarScoreOffset, 0f))
                        {
                            Debug.Log($"Victory: Player war score should be offset by {playerWarScoreOffset:F1}");
                        }
                    }
                }
            }
            else
            {
                // A lost battle site during war costs player war score. The loss is random between
                // the blueprint's minimum and maximum, scaled by a hope factor; this value is not
                // rounded.
                if (provinceHostile && combatSiteOverworld.hasBattleSite)
                {
                    DataContainerOverworldEntityBlueprint data = combatSiteOverworld.dataLinkOverworldEntityBlueprint.data;

                    float battleSiteWarScoreLossRaw = UnityEngine.Random.Range(data.battleSiteProcessed.warScoreLostMin, data.battleSiteProcessed.warScoreLostMax);
                    // hopeFactor = 1 − hope × scale. For example, hope 2 with scale 0.1 gives 0.8,
                    // so a raw loss of 50 becomes an offset of −40.
                    float hopeFactor = 1f - (float)overworld.hope.i * DataShortcuts.escalation.hopeWarScoreScale;
                    battleSiteWarScoreLossRaw *= hopeFactor;
                    playerWarScoreOffset = -battleSiteWarScoreLossRaw;

                    Debug.Log($"Defeat: Player war score should be offset by {playerWarScoreOffset:F1} (battle site defeat)");
                }

                // Escalation changes on defeat only if at least one friendly mech was lost; this
                // can happen together with a battle-site war score loss.
                if (playerUnitsLost > 0 && !provinceData.escalationDisabled)
                {
                    List<float> escalationThresholds = DataLinker<DataContainerSettingsEscalation>.data.escalationThresholds;

                    float escalationCurrent = provinceOverworld.provinceEscalation.escalation;

                    // The floor is the threshold just below the war threshold index when the
                    // province is at war, and zero otherwise.
                    float floor = provinceHostile ? escalationThresholds[DataLinker<DataContainerSettingsEscalation>.data.warThreshold - 1] : 0f;

                    Debug.LogWarning($"Determining escalation loss on defeat with {playerUnitsLost} lost units | Escalation floor: {floor} | Current escalation: {escalationCurrent}");

                    // A total defeat moves escalation straight to the floor. For example, current
                    // 70 with floor 30 gives −40.
                    if (!early)
                    {
                        float escalationFinalTotal = floor;
                        escalationOffset = escalationFinalTotal - escalationCurrent;

                        Debug.Log($"Defeat (total): Province escalation should be offset by {escalationOffset:F1} (to floor)");

                        return;
                    }

                    // A retreat drops back toward the threshold two levels below the current
                    // escalation level. For example, level 4 reads thresholds[2]. Indexes that are
                    // zero, negative or out of range give 0, and the result never goes below the
                    // floor.
                    int escalationLevelBefore = provinceOverworld.provinceEscalationLevel.level - 2;
                    float escalationBefore = escalationLevelBefore > 0 && UtilityMath.IsValidIndex(escalationLevelBefore, escalationThresholds) ? escalationThresholds[escalationLevelBefore] : 0f;

                    float escalationFinalRetreat = Mathf.Max(floor, escalationBefore);
                    escalationOffset = escalationFinalRetreat - escalationCurrent;

                    Debug.Log($"Defeat (retreat): Province escalation should be offset by {escalationOffset:F1} (to previous level)");
                }
            }
        }

        /// <summary>
        /// Re-resolves the province from the player base's position and applies the given offsets.
        /// Escalation is capped at the last threshold but not clamped below. Each war score is
        /// clamped at zero and written with a separate replace that keeps the other score's value
        /// at that moment.
        /// </summary>
        public static void ApplyProvinceEffectsFromCombat(float escalationOffset, float playerWarScoreOffset, float enemyWarScoreOffset)
        {
            OverworldContext overworld = Contexts.sharedInstance.overworld;

            string provinceOfOriginKey = DataHelperProvince.GetProvinceKeyAtEntity(IDUtility.playerBaseOverworld);
            PersistentEntity provincePersistent = IDUtility.GetPersistentEntity(provinceOfOriginKey);
            OverworldEntity provinceOverworld = IDUtility.GetLinkedOverworldEntity(provincePersistent);
            DataContainerOverworldProvinceBlueprint provinceData = provinceOverworld?.hasDataLinkOverworldProvince ?? false ? provinceOverworld.dataLinkOverworldProvince.data : null;
            if (provinceOverworld == null || provinceData == null)
                return;

            // Escalation corresponds with location where player triggered combat, not the original hop over

            if (escalationOffset != 0f && !provinceData.escalationDisabled)
            {
                // The highest entry in the escalation threshold list acts as the ceiling for
                // province escalation.
                float escalationLimit = DataLinker<DataContainerSettingsEscalation>.data.escalationThresholds[DataLinker<DataContainerSettingsEscalation>.data.escalationThresholds.Count - 1];
                float escalationFinal = Mathf.Min(provinceOverworld.provinceEscalation.escalation + escalationOffset, escalationLimit);
                provinceOverworld.ReplaceProvinceEscalation(escalationFinal);
                Debug.Log($"Province escalation offset by {escalationOffset:F1} to {escalationFinal:F1}");
            }

            // War scores are "global", applied to the state memory and don't depend on where the player jumped from

            if (playerWarScoreOffset != 0f)
            {
                float playerWarScore = Mathf.Max(0f, overworld.warScores.playerWarScore + playerWarScoreOffset);
                overworld.ReplaceWarScores(playerWarScore, overworld.warScores.enemyWarScore);
                Debug.Log($"Player war score offset by {playerWarScoreOffset:F1} to {playerWarScore:F1}");
            }

            if (enemyWarScoreOffset != 0f)
            {
                float enemyWarScore = Mathf.Max(0f, overworld.warScores.enemyWarScore + enemyWarScoreOffset);
                overworld.ReplaceWarScores(overworld.warScores.playerWarScore, enemyWarScore);
                Debug.Log($"Enemy war score offset by {enemyWarScoreOffset:F1} to {enemyWarScore:F1}");
            }
        }

        /// <summary>
        /// Only victories in provinces with war disabled can trigger capture. The province comes
        /// from the site's province of origin.
        /// </summary>
        public static void CheckForSimpleCapture(CombatOutcome outcome, PersistentEntity combatSitePersistent)
        {
            if (outcome != CombatOutcome.Victory)
                return;

            OverworldContext overworld = Contexts.sharedInstance.overworld;

            string provinceKey = combatSitePersistent.provinceOfOrigin.s;
            PersistentEntity provincePersistent = IDUtility.GetPersistentEntity(provinceKey);
            DataContainerOverworldProvinceBlueprint provinceData = IDUtility.GetLinkedOverworldEntity(provincePersistent).dataLinkOverworldProvince.data;

            if (!provinceData.warDisabled)
                return;

            // Check if any hostile static sites are still present in the province
            
            var entitiesOfProvince = overworld.GetEntitiesWithProvinceResidentStatic(provinceKey);
            bool hostileEntitiesPresent = false;

            // Any non-destroyed static resident whose linked persistent entity is alive and
            // belongs to the enemy faction keeps the province hostile; the search stops at the
            // first match.
            foreach (OverworldEntity o in entitiesOfProvince)
            {
                if (o.isDestroyed)
                    continue;

                PersistentEntity p = IDUtility.GetLinkedPersistentEntity(o);
                if (p != null && !p.isDestroyed && p.faction.s == "Invaders")
                {
                    Debug.Log($"Escalation-less province {provinceData.key} with {entitiesOfProvince.Count} static sites still contains a hostile site {IDUtility.ToLog(p)} and remains hostile");
                    hostileEntitiesPresent = true;
                    break;
                }
            }

            if (hostileEntitiesPresent)
                return;

            Debug.LogWarning($"Capturing escalation-less province {provinceData.key} due to {entitiesOfProvince.Count} static sites all being friendly");

            // With no enemy static site left, the province is captured, the war-victory counter
            // rises, the war-end view opens and base features are unlocked through player-base
            // memory.
            OverworldUtility.CaptureProvince(provincePersistent, false, true);
            OverworldUtility.IncrementWorldMemory("world_auto_province_war_victory");
            CIViewOverworldWarEnd.ins.OnWarEnd(true);

            PersistentEntity playerBasePersistent = IDUtility.playerBasePersistent;
            OverworldUtility.SetMemoryFloat(playerBasePersistent, "feature_base_workshop", 1.0f);
            OverworldUtility.SetMemoryFloat(playerBasePersistent, "feature_base_upgrades", 1.0f);
            OverworldUtility.SetMemoryFloat(playerBasePersistent, "feature_nav", 3f);
        }

        /// <summary>
        /// Folds per-unit combat stats into the shared dictionary and adds derived totals. A null
        /// site does nothing. The added keys must be absent, because Dictionary.Add throws on a key
        /// that already exists.
        /// </summary>
        public static void CompileCombatStats(PersistentEntity combatSitePersistent)
        {
            if (combatSitePersistent == null)
                return;

            Debug.Log($"Compiling combat stats");

            CombatContext combat = Contexts.sharedInstance.combat;
            PersistentContext persistent = Contexts.sharedInstance.persistent;

            Dictionary<string, float> stats = persistent.combatStatsShared.stats;

            // Duration is recorded only while in the combat state and only if no earlier pass
            // stored it; without simulation time it is zero.
            if (IDUtility.IsGameState("combat") && combat != null && !stats.ContainsKey("duration"))
                stats.Add("duration", combat.hasSimulationTime ? combat.simulationTime.f : 0);

            int playerUnitsLost = 0;
            int playerUnits = 0;
            float playerUnitLevel = 0f;
            // Both level averages default to 1 rather than 0, so a side with no counted units
            // still scales threat by 1.25 below.
            float playerUnitLevelAverage = 1f;
            float playerUnitThreat = 0f;

            float playerProjectileAccuracyIntended = 0f;
            float playerProjectileAccuracyUnintended = 0f;
            float playerProjectileDusts = 0f;

            int enemyUnitsLost = 0;
            int enemyUnits = 0;
            float enemyUnitLevel = 0f;
            float enemyUnitLevelAverage = 1f;

            float enemyProjectileAccuracyIntended = 0f;
            float enemyProjectileAccuracyUnintended = 0f;
            float enemyProjectileDusts = 0f;

            float provinceThreat = combatSitePersistent.hasThreatRatingEscalated ? combatSitePersistent.threatRatingEscalated.f : 0f;

            List<PersistentEntity> players = ScenarioUtility.GetCombatParticipantUnits();

            foreach (PersistentEntity p in players)
            {
                if (p.isHidden)
                    continue;

                if (!p.isUnitDeployed)
                    continue;

                // Only friendly mechs count toward player totals and losses. Friendly units of
                // other classes are skipped in the counts but still add their stats.
                var isMech = string.Equals(UnitClassKeys.mech, p.dataKeyUnitClass.s);

                bool unitAlly = CombatUIUtility.IsUnitFriendly(p);

                float level = DataHelperStats.GetAverageUnitLevel(p);
                float threat = DataHelperStats.GetUnitThreat(level);

                // A unit counts as lost if it is wrecked or its pilot is missing, deceased,
                // ejected or knocked out. Unlike the loot logic, this ignores the outcome.
                bool unitOperational = !p.isWrecked;
                PersistentEntity playerPilot = p.hasEntityLinkPilot ? IDUtility.GetPersistentEntity(p.entityLinkPilot.persistentID) : null;
                if (playerPilot == null || playerPilot.isDeceased || playerPilot.isEjected || playerPilot.isKnockedOut)
                    unitOperational = false;

                if (unitAlly && isMech)
                {
                    playerUnits++;
                    playerUnitLevel += level;
                    playerUnitThreat += threat;
                }
                else if (!unitAlly)
                {
                    enemyUnits++;
                    enemyUnitLevel += level;
                }

                if (!unitOperational)
                {
                    if (unitAlly && isMech)
                        playerUnitsLost++;
                    else if (!unitAlly)
                        enemyUnitsLost++;
                }

                // Populate local combat stats to entity's dictionary and to shared/player dictionary
                var unitStats = p.combatStats.stats;

                // Allied units add planned actions, damage taken and move distance to the shared
                // totals. Enemy units add only damage taken, with damage_inflicted_total given as
                // the extra key argument.
                if (unitAlly)
                {
                    const string damageTakenKey = "damage_taken_total";

                    // Player statistics

                    CombatStatUtility.TryIncrementStat("actions_planned", unitStats, stats);
                    CombatStatUtility.TryIncrementStat(damageTakenKey, unitStats, stats);
                    CombatStatUtility.TryIncrementStat("move_distance", unitStats, stats);

                    // Projectile totals are summed only for units that recorded firing, so units
                    // that never fired do not affect hit rates.
                    if (unitStats.ContainsKey("projectiles_fired"))
                    {
                        playerProjectileDusts += CombatStatUtility.TryGetStat("projectiles_fired", unitStats);
                        playerProjectileAccuracyIntended += CombatStatUtility.TryGetStat("projectile_intended", unitStats);
                        playerProjectileAccuracyUnintended += CombatStatUtility.TryGetStat("projectile_unintended", unitStats);
                    }
                }
                else
                {
                    const string damageTakenKey = "damage_taken_total";
                    const string damageDealtShortKey = "damage_inflicted_total";

                    CombatStatUtility.TryIncrementStat(damageTakenKey, unitStats, stats, damageDealtShortKey);

                    if (unitStats.ContainsKey("projectiles_fired"))
                    {
                        enemyProjectileDusts += CombatStatUtility.TryGetStat("projectiles_fired", unitStats);
                        enemyProjectileAccuracyIntended += CombatStatUtility.TryGetStat("projectile_intended", unitStats);
                        enemyProjectileAccuracyUnintended += CombatStatUtility.TryGetStat("projectile_unintended", unitStats);
                    }
                }
            }

            if (playerUnits > 0)
                playerUnitLevelAverage = playerUnitLevel / playerUnits;

            if (enemyUnits > 0)
                enemyUnitLevelAverage = enemyUnitLevel / enemyUnits;

            // Enemy threat is scaled by the enemy average level. For example, threat 40 with
            // average level 2 gives round(40 × 1.5) = 60.
            provinceThreat = Mathf.RoundToInt(provinceThreat * (1f + 0.25f * enemyUnitLevelAverage));

            float friendlyProjectilesIntendedHitRate = 0f;
            float friendlyProjectilesUnintendedHitRate = 0f;

            // Hit rates are hits divided by projectiles fired for each kind of hit, and zero when
            // a side fired nothing, which avoids dividing by zero.
            if (playerProjectileDusts > 0)
            {
                friendlyProjectilesIntendedHitRate = playerProjectileAccuracyIntended / playerProjectileDusts;
                friendlyProjectilesUnintendedHitRate = playerProjectileAccuracyUnintended / playerProjectileDusts;
            }

            float enemyProjectilesIntendedHitRate = 0f;
            float enemyProjectilesUnintendedHitRate = 0f;

            if (enemyProjectileDusts > 0)
            {
                enemyProjectilesIntendedHitRate = enemyProjectileAccuracyIntended / enemyProjectileDusts;
                enemyProjectilesUnintendedHitRate = enemyProjectileAccuracyUnintended / enemyProjectileDusts;
            }

            stats.Add("friendly_intended_hit_rate", friendlyProjectilesIntendedHitRate);
            stats.Add("friendly_unintended_hit_rate", friendlyProjectilesUnintendedHitRate);
            stats.Add("enemy_intended_hit_rate", enemyProjectilesIntendedHitRate);
            stats.Add("enemy_unintended_hit_rate", enemyProjectilesUnintendedHitRate);

            stats.Add("friendly_units_lost", playerUnitsLost);
            stats.Add("friendly_units_count", playerUnits);
            stats.Add("friendly_units_level", playerUnitLevelAverage);
            stats.Add("friendly_units_threat", playerUnitThreat);

            stats.Add("enemy_units_lost", enemyUnitsLost);
            stats.Add("enemy_units_count", enemyUnits);
            stats.Add("enemy_units_level", enemyUnitLevelAverage);
            stats.Add("enemy_units_threat", provinceThreat);

            // Destroyed level points and avoided enemies come straight from scenario utilities and
            // are not limited to the units counted above.
            stats.Add("level_points_destroyed", ScenarioUtility.GetTotalPointsDestroyed());
            stats.Add("enemy_units_avoided", ScenarioUtility.GetTotalAvoidedEnemies());

            // The same dictionary instance is written back as the component, so observers of the
            // shared stats component see a replace event.
            persistent.ReplaceCombatStatsShared(stats);

            Debug.Log($"Combat stats collected:\n{UtilityString.ToStringFormattedKeyValuePairs(stats)}");
        }
    }
}
