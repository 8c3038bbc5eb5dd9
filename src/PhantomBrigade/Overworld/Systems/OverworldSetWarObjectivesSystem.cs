/*
 * Periodically marks one invader-owned overworld entity in the province at war as a war objective,
 * while the enemy war score is positive. Execute counts a shared timer down by the simulation
 * delta. Once the timer reaches zero and fewer objectives than the quota exist, it rearms the
 * timer by one interval and fills targetCandidates through one of two selection paths chosen by
 * the province blueprint. A random candidate is then flagged as an objective and as known,
 * recognized and in vision range. It is intel-locked, slowed if it has a speed limit, and marked
 * in its persistent memory, with a log message, a world memory counter and a sound. An empty
 * candidate list only logs a warning.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Entitas;
using PhantomBrigade.Data;
using PhantomBrigade.Game;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldSetWarObjectivesSystem : ReactiveSystem<OverworldEntity>
    {
        /// <summary>
        /// Cleared and refilled by whichever selection method runs, then read by Execute to pick
        /// the target.
        /// </summary>
        readonly List<OverworldEntity> targetCandidates = new List<OverworldEntity>();
        readonly List<PersistentEntity> entityPersistentBuffer = new List<PersistentEntity>();
        private readonly OverworldContext overworld;
        /// <summary>
        /// Counted against the quota: live entities already flagged as war objectives.
        /// </summary>
        private readonly IGroup<OverworldEntity> objectives;
        /// <summary>
        /// Entities not yet flagged as objectives; only the legacy path searches this group.
        /// </summary>
        private readonly IGroup<OverworldEntity> targetCandidateGroup;
        /// <summary>
        /// Reset before each selection and set only by the legacy path's second pass; it is read
        /// only by the log messages.
        /// </summary>
        private bool fallbackModeUsed;
        private HashSet<string> targetTagsFallback;

        public OverworldSetWarObjectivesSystem(Contexts contexts) : base(contexts.overworld)
        {
            overworld = contexts.overworld;
            objectives = contexts.overworld.GetGroup(OverworldMatcher.AllOf(OverworldMatcher.DataLinkOverworldEntityBlueprint,
                OverworldMatcher.WarObjective, OverworldMatcher.Position)
                .NoneOf(OverworldMatcher.Destroyed));
            targetCandidateGroup = contexts.overworld.GetGroup(OverworldMatcher.AllOf(OverworldMatcher.DataLinkOverworldEntityBlueprint,
                    OverworldMatcher.Position)
                .NoneOf(OverworldMatcher.WarObjective, OverworldMatcher.Destroyed));
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.SimulationTime);
        }

        protected override bool Filter(OverworldEntity entity)
        {
            return entity.hasSimulationTime && entity.isEnabled;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            // Starting at zero lets the first tick that passes the war checks issue an objective
            // at once.
            if (!overworld.hasWarObjectiveTimer) overworld.ReplaceWarObjectiveTimer(0f);

            // Without a province at war, and likewise when the enemy war score is zero or lower,
            // the method returns before the timer is advanced, so the countdown pauses.
            if (!overworld.hasProvinceAtWar) return;

            // Don't issue targets if we are doing well
            if (overworld.warScores.enemyWarScore <= 0f) return;

            float warObjectiveTimeLeft = overworld.warObjectiveTimer.timerLeft;
            // Example: with an interval of 60, 0.3 left and a delta of 0.5, max(0, -0.2) gives 0,
            // so an objective is due this tick. The clamp also caps any stored value at the
            // interval.
            warObjectiveTimeLeft = Mathf.Max(0f, warObjectiveTimeLeft - overworld.simulationDeltaTime.f);
            warObjectiveTimeLeft = Mathf.Clamp(warObjectiveTimeLeft, 0f, DataShortcuts.escalation.warObjectiveInterval);
            overworld.ReplaceWarObjectiveTimer(warObjectiveTimeLeft);

            if (warObjectiveTimeLeft > 0f) return;
            // At quota the timer stays at zero, so selection is retried on every tick until the
            // objective count drops below the quota.
            if (objectives.count >= DataShortcuts.escalation.warObjectiveQuota) return;

            // Delay for future iterations
            warObjectiveTimeLeft += DataShortcuts.escalation.warObjectiveInterval;
            overworld.ReplaceWarObjectiveTimer(warObjectiveTimeLeft);

            PersistentEntity provincePersistent = IDUtility.GetPersistentEntity(overworld.provinceAtWar.persistentID);
            var provinceOverworld = provincePersistent.GetLinkedOverworldEntity();
            DataContainerOverworldProvinceBlueprint provinceBlueprint = provinceOverworld.dataLinkOverworldProvince.data;

            string provinceName = provinceBlueprint.textName;
            if (!provinceOverworld.isProvinceSimulationAwake || provinceBlueprint == null)
                return;

            fallbackModeUsed = false;

            // The blueprint flag chooses between tag-based legacy selection and the per-entity
            // escalation candidate flag.
            if (provinceBlueprint.warObjectivesOld)
            {
                SetObjectivesLegacy(provincePersistent);
            }
            else
            {
                SetObjectivesFromBlueprint(provincePersistent, provinceBlueprint);
            }

            if (targetCandidates.Count > 0)
            {
                var target = targetCandidates.GetRandomEntry();

                target.isWarObjective = true;
                target.isPlayerKnown = true;
                target.isPlayerRecognized = true;
                target.isInPlayerVisionRange = true;
                target.isIntelLocked = true;
                target.ReplacePositionDetectedLast(target.position.v);

                if (target.hasMovementSpeedLimit)
                {
                    // Halved only once per entity, because both candidate searches exclude
                    // entities already marked as war objectives.
                    target.ReplaceMovementSpeedLimit(target.movementSpeedLimit.f * 0.5f);
                }

                // Prevent recall
                OverworldUtility.SetMemoryFloat(target.GetLinkedPersistentEntity(), "world_auto_war_objective", 1f);

                // Log target being added
                CIViewOverworldLog.AddMessage($"{provinceName}: {Txt.Get("ui_overworld", "log_war_objective_new")}", "faction_enemy", UIColorType.Hover, true);
                Debug.LogWarning($"New war objective: {target.ToLog()} | Candidates: {targetCandidates.Count} | Fallback mode used: {fallbackModeUsed}");
                OverworldUtility.IncrementWorldMemory("world_auto_province_war_objectives_created");
                AudioUtility.CreateAudioEvent(AudioEventUIOverworld.UIMapContestObjectivePopup);
            }
            else
            {
                Debug.LogWarning($"Failed to select war objective | Candidates: {targetCandidates.Count} | Fallback mode used: {fallbackModeUsed}");
            }
        }

        /// <summary>
        /// Draws candidates from entities registered as static residents of the province, keyed by
        /// its internal name, rather than from a group. Each candidate must not be destroyed, must
        /// have a position, must not already be an objective or battle site, and must link to an
        /// Invaders persistent entity with combat units. Its processed escalation data must also
        /// mark it as a war objective candidate.
        /// </summary>
        private void SetObjectivesFromBlueprint(PersistentEntity provincePersistent, DataContainerOverworldProvinceBlueprint provinceBlueprint)
        {
            string provinceKey = provincePersistent.nameInternal.s;
            var entitiesWithResidence = overworld.GetEntitiesWithProvinceResidentStatic(provinceKey);
            targetCandidates.Clear();

            foreach (OverworldEntity e in entitiesWithResidence)
            {
                // First round of filtering; check if target is available and has no objective or battle site assigned yet
                if (e.isDestroyed) continue;
                if (!e.hasPosition) continue;
                if (e.isWarObjective) continue;
                if (e.hasBattleSite) continue;

                PersistentEntity entityPersistent = e.GetLinkedPersistentEntity();
                if (entityPersistent == null) continue;
                if (entityPersistent.faction.s != "Invaders") continue;
                if (!entityPersistent.hasCombatUnits) continue;

                DataBlockOverworldEntityEscalation escalationData = e.dataLinkOverworldEntityBlueprint.data.escalationProcessed;

                if (escalationData != null && escalationData.warObjectiveCandidate)
                {
                    targetCandidates.Add(e);
                }
            }
        }

        /// <summary>
        /// Picks one tag by weight from the escalation settings. It then collects invader entities
        /// with combat units that were spawned in the province, stand inside it now, and whose
        /// processed tags include that tag or the base war tag. If none qualify, a second pass
        /// drops the current-location check and the chosen-tag requirement, and accepts entities
        /// carrying the base war tag or any key of the weighted table.
        /// </summary>
        private void SetObjectivesLegacy(PersistentEntity provincePersistent)
        {
            // Compile a list of possible objectives based on their tags
            Dictionary<string, float> tagsWeighted = DataShortcuts.escalation.warObjectiveTagsWeighted;

            if (tagsWeighted.Count == 0) return;

            string targetTag = tagsWeighted.GetRandomWeighted();

            if (string.IsNullOrEmpty(targetTag))
            {
                Debug.LogWarning($"Failed to select war objective, no tag returned from weighted collection: {tagsWeighted.ToStringFormattedKeyValuePairs()}");
                return;
            }

            string provinceKey = provincePersistent.nameInternal.s;
            // Only the convoy tag turns on the destination check further down.
            bool provinceObjectivesConvoy = targetTag == "convoy"; // Possible choices are convoy, mission, scout, etc.
            string provinceObjectivesTagBase = DataShortcuts.overworld.entityTagWarBase;
            targetCandidates.Clear();

            foreach (OverworldEntity e in targetCandidateGroup)
            {
                // First round of filtering; check if target is within the faction's province and has no objective or battle site assigned yet
                if (!e.hasProvinceSpawnOwner) continue;
                if (e.provinceSpawnOwner.provinceNameInternal != provinceKey) continue;
                // Both the spawn owner and the province at the entity's current location must
                // match, so entities that have left the province are skipped in this pass.
                if (e.GetProvinceKeyAtEntity() != provinceKey) continue;
                if (e.isWarObjective) continue;
                if (e.hasBattleSite) continue;

                PersistentEntity entityPersistent = e.GetLinkedPersistentEntity();
                if (entityPersistent == null) continue;
                if (entityPersistent.faction.s != "Invaders") continue;
                if (!entityPersistent.hasCombatUnits) continue;

                var tagsProcessed = e.dataLinkOverworldEntityBlueprint.data.tagsProcessed;
                if (tagsProcessed == null) continue;

                bool eligible = tagsProcessed.Contains(targetTag) || tagsProcessed.Contains(provinceObjectivesTagBase);
                if (!eligible) continue;

                // Convoys should remain within their province even after completing their arrival objective
                if (provinceObjectivesConvoy)
                {
                    // The blackboard's target_entity value is an overworld entity id. A convoy
                    // whose target was spawned in another province is excluded, while a missing
                    // blackboard, key or target entity leaves the convoy eligible.
                    if (e.hasAgentEntityBlackboard)
                    {
                        Dictionary<string, int> blackboardDict = e.agentEntityBlackboard.entityData;
                        if (blackboardDict.ContainsKey("target_entity"))
                        {
                            var target_id = blackboardDict["target_entity"];
                            var target_e = IDUtility.GetOverworldEntity(target_id);
                            if (target_e != null)
                            {
                                if (target_e.hasProvinceSpawnOwner && target_e.provinceSpawnOwner.provinceNameInternal != provinceKey)
                                {
                                    // This convoy is currently targeting a destination outside of the current province so exclude it
                                    continue;
                                }
                            }
                        }
                    }
                }

                targetCandidates.Add(e);
            }

            // Fallback mode
            if (targetCandidates.Count == 0)
            {
                // Reported only in the log messages written by Execute.
                fallbackModeUsed = true;

                foreach (OverworldEntity e in targetCandidateGroup)
                {
                    // First round of filtering; check if target is within the faction's province and has no objective or battle site assigned yet
                    if (!e.hasProvinceSpawnOwner) continue;
                    if (e.provinceSpawnOwner.provinceNameInternal != provinceKey) continue;
                    if (e.isWarObjective) continue;
                    if (e.hasBattleSite) continue;

                    PersistentEntity entityPersistent = e.GetLinkedPersistentEntity();
                    if (entityPersistent == null) continue;
                    if (entityPersistent.faction.s != "Invaders") continue;
                    if (!entityPersistent.hasCombatUnits) continue;

                    var tagsProcessed = e.dataLinkOverworldEntityBlueprint.data.tagsProcessed;
                    if (tagsProcessed == null) continue;

                    // Starts true only when the base war tag is absent; the loop below clears it
                    // if any processed tag is a key of the weighted table.
                    bool eligible = !tagsProcessed.Contains(provinceObjectivesTagBase);

                    if (eligible)
                    {
                        foreach (string t in tagsProcessed)
                        {
                            if (tagsWeighted.ContainsKey(t))
                            {
                                eligible = false;
                                break;
                            }
                        }
                    }

                    // Entities still marked eligible here carry neither the base tag nor any
                    // weighted tag and are skipped, so this pass keeps entities that have at least
                    // one of them.
                    if (eligible) continue;

                    if (provinceObjectivesConvoy)
                    {
                        if (e.hasAgentEntityBlackboard)
                        {
                            Dictionary<string, int> blackboardDict = e.agentEntityBlackboard.entityData;
                            if (blackboardDict.ContainsKey("target_entity"))
                            {
                                var target_id = blackboardDict["target_entity"];
                                var target_e = IDUtility.GetOverworldEntity(target_id);
                                if (target_e != null)
                                {
                                    if (target_e.hasProvinceSpawnOwner && target_e.provinceSpawnOwner.provinceNameInternal != provinceKey)
                                    {
                                        // This convoy is currently targeting a destination outside of the current province so exclude it
                                        continue;
                                    }
                                }
                            }
                        }
                    }

                    // Unlike the first pass, this pass does not check that the entity currently
                    // stands inside the province.
                    targetCandidates.Add(e);
                }
            }
        }
    }
}
