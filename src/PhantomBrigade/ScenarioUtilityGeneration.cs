/*
 * Works out how strong the enemy side of a combat scenario should be and fills in its unit groups.
 * The first four methods read the combat site's province escalation level, the target threat and
 * the reinforcement limit, and they honour a manual override in CombatRequestSystem as well as the
 * "block_escalation" and "block_reinforcements" combat modifiers. PromoteUnitGroups changes a list
 * of unit groups in place, raising grades or adding clones until ThreatRating reaches the target
 * threat. InsertUnitBlocks copies tagged blocks of unit groups into the scenario's processed steps
 * or state reactions. The static indexesSafeToCopy list is shared by every call to
 * PromoteUnitGroups.
 */
using System.Collections.Generic;
using PhantomBrigade.Combat.Systems;
using PhantomBrigade.Data;
using PhantomBrigade.Overworld;
using UnityEngine;
using UnityEngine.Assertions;

namespace PhantomBrigade
{
    public static class ScenarioUtilityGeneration
    {
        /// <summary>
        /// Finds the province through the combat site's provinceOfOrigin id. It returns null and
        /// logs a warning when there is no combat site or the site has no province of origin, so
        /// callers must handle a null result.
        /// </summary>
        public static OverworldEntity GetCombatSiteProvince()
        {
            PersistentEntity combatSite = ScenarioUtility.GetCombatSite();

            if (combatSite == null || !combatSite.hasProvinceOfOrigin)
            {
                Debug.LogWarning($"Can't find combat province because combat site is missing or has no province of origin ({IDUtility.ToLog(combatSite)})");
                return null;
            }

            OverworldEntity combatSiteProvince = IDUtility.GetOverworldEntity(combatSite.provinceOfOrigin.s);

            return combatSiteProvince;
        }

        public static int GetCombatTargetEscalationLevel()
        {
            // The override comes first, so it beats both the province value and the
            // "block_escalation" modifier.
            if (CombatRequestSystem.escalationOverrideUsed)
                return CombatRequestSystem.escalationOverrideLevel;

            OverworldEntity combatSiteProvince = GetCombatSiteProvince();

            if (combatSiteProvince == null || !combatSiteProvince.hasProvinceEscalationLevel)
            {
                Debug.LogWarning($"Can't find combat province or escalation level component ({IDUtility.ToLog(combatSiteProvince)})");
                return 0;
            }

            int escalationLevel = combatSiteProvince.provinceEscalationLevel.level;
            
            // The modifier is applied after the province is read, so a province at escalation
            // level 3 still gives 0 here.
            if (ScenarioUtility.GetCombatModifiers().Contains("block_escalation"))
                escalationLevel = 0;

            return escalationLevel;
        }
        
        /// <summary>
        /// Starts from the configured overworld limit. The "block_reinforcements" combat modifier
        /// forces the limit to 0, which turns off reinforcements from chasing entities.
        /// </summary>
        public static int GetReinforcementProviderLimit()
        {
            int reinforcementsFromChasingLimit = DataShortcuts.overworld.reinforcementsFromChasingLimit;
            
            if (ScenarioUtility.GetCombatModifiers().Contains("block_reinforcements"))
                reinforcementsFromChasingLimit = 0;

            return reinforcementsFromChasingLimit;
        }

        public static int GetCombatTargetThreat(PersistentEntity entityPersistent)
        {
            // The override threat takes priority over the entity's stored value in the same way as
            // GetCombatTargetEscalationLevel.
            if (CombatRequestSystem.escalationOverrideUsed)
                return CombatRequestSystem.escalationOverrideThreat;

            // A null entity, or one with no escalated threat rating, counts as threat 0 rather
            // than causing an error.
            if (entityPersistent == null || !entityPersistent.hasThreatRatingEscalated)
                return 0;

            int targetThreat = entityPersistent.threatRatingEscalated.f;

            if (ScenarioUtility.GetCombatModifiers().Contains("block_escalation"))
            {
                // Recalculate threat as if no escalation was happening
                targetThreat = OverworldUtility.GetThreatLevel(IDUtility.GetLinkedOverworldEntity(entityPersistent), 
                    entityPersistent, 0);
            }

            return targetThreat;
        }

        /// <summary>
        /// Each pass of the loop does exactly one thing: it raises one group by one grade or
        /// appends one clone. ThreatRating is computed again at the top of every pass. The list
        /// passed in is changed in place, and added groups stay in it after the call returns.
        /// </summary>
        public static void PromoteUnitGroups(float targetThreat, List<DataBlockScenarioUnitGroup> unitGroups, int unitGroupLimitTotal, int unitGroupLimitAdded, string context)
        {
            if (unitGroups.Count <= 0)
                return;

            int unitGroupIndex = 0;
            int unitGroupAddedCount = 0;
            bool limitsActive = DataShortcuts.escalation.unitGroupLimitsActive;
            int iterations = 0;
            // -1 is the marker for "no candidate yet". It is reset on every pass so that grades
            // from the previous pass don't affect the search.
            int minGrade = -1;

            while (ThreatRating(unitGroups) < targetThreat)
            {
                iterations++;
                if (iterations > 100)
                {
                    Debug.Log($"{context} | Threat based unit scaling got stuck in a loop, breaking...");
                    break;
                }

                bool foundUpgrade = false;
                minGrade = -1;

                // Picks the promotable group with the lowest current baseGrade.
                // On equal grades the earliest index wins. Home army groups are never promoted.
                for (int i = 0; i < unitGroups.Count; i++)
                {
                    var unitGroup = unitGroups[i];
                    if (unitGroup.baseGrade < unitGroup.maxGrade && !IsGroupHomeArmy(unitGroup))
                    {
                        // Strict greater-than means a tie keeps the earlier index. Example: grades
                        // [2, 0, 1] with maxGrade 2 on all groups selects index 1. On later passes
                        // it selects index 1 again at grade 1 and then index 2.
                        if (minGrade == -1 || minGrade > unitGroup.baseGrade)
                        {
                            minGrade = unitGroup.baseGrade;
                            unitGroupIndex = i;
                            foundUpgrade = true;
                        }
                    }
                }

                if (foundUpgrade)
                {
                    var unitGroup = unitGroups[unitGroupIndex];

                    if (DataShortcuts.sim.logScenarioGeneration)
                        Debug.Log($"{context} | Promoting unit group {unitGroupIndex} ({unitGroup.origin}) to grade {unitGroup.baseGrade}/{unitGroup.maxGrade} to reach target threat {targetThreat} | Current threat: {ThreatRating(unitGroups)}\n- {unitGroup.GetDescription()}");

                    if (unitGroup.baseGrade < unitGroup.maxGrade)
                        unitGroup.baseGrade += 1;
                    
                    unitGroupIndex += 1;
                    unitGroupIndex %= unitGroups.Count;
                }
                else
                {
                    // This point is reached only when every non-home group is already at its
                    // maxGrade. New groups can then come only from cloning.
                    bool copyingUsed = DataShortcuts.escalation.unitGroupCloningUsed;

                    if (copyingUsed)
                    {
                        // unitGroupLimitTotal counts all groups in the list, including the
                        // original ones. unitGroupLimitAdded counts only the clones made during
                        // this call. Neither limit applies unless escalation.unitGroupLimitsActive
                        // is set.
                        if (unitGroups.Count >= unitGroupLimitTotal && limitsActive)
                        {
                            Debug.LogWarning($"{context} | Stopping promotion of unit group with size {unitGroups.Count} to threat {targetThreat} due to total number of unit groups reaching limit {unitGroupLimitTotal}");
                            break;
                        }

                        if (unitGroupAddedCount >= unitGroupLimitAdded && limitsActive)
                        {
                            Debug.LogWarning($"{context} | Stopping promotion of unit group with size {unitGroups.Count} to threat {targetThreat} due to number of added groups reaching limit {unitGroupLimitAdded}");
                            break;
                        }

                        // The list is static and shared, so it must be emptied first. Otherwise
                        // indices from an earlier pass or an earlier call would still be
                        // candidates.
                        indexesSafeToCopy.Clear();
                        
                        for (int j = 0, jc = unitGroups.Count; j < jc; j++)
                        {
                            var unitGroup = unitGroups[j];
                            if (unitGroup.cloneable && !IsGroupHomeArmy(unitGroup))
                                indexesSafeToCopy.Add(j);
                        }
                        
                        if (indexesSafeToCopy.Count == 0)
                        {
                            Debug.LogWarning($"{context} | Stopping promotion of unit group with size {unitGroups.Count} to threat {targetThreat} due to no unit groups being available for cloning");
                            break;
                        }
                        
                        // The integer overload of Random.Range excludes its upper bound, so every
                        // cloneable non-home index has the same chance of being picked.
                        int indexToCopy = indexesSafeToCopy[UnityEngine.Random.Range(0, indexesSafeToCopy.Count)];
                        var unitGroupToCopy = unitGroups[indexToCopy];

                        if (DataShortcuts.sim.logScenarioGeneration)
                            Debug.Log($"{context} | Copying unit group {indexToCopy} ({unitGroupToCopy.origin}) at grade 0 to reach target threat {targetThreat} | Current threat: {ThreatRating(unitGroups)}\n- {unitGroupToCopy.GetDescription()}");

                        // The YAML round trip makes a separate object, so changing the clone's
                        // grade doesn't change the source group. Setting the grade to 0 lets the
                        // next pass promote the clone again if its maxGrade is above 0. Example
                        // origin: "clone of 3".
                        var unitGroupToAdd = UtilitiesYAML.CloneThroughYaml(unitGroupToCopy);
                        unitGroupToAdd.origin = $"clone of {indexToCopy}";
                        unitGroupToAdd.baseGrade = 0;
                        
                        unitGroups.Add(unitGroupToAdd);
                        unitGroupIndex = unitGroups.Count - 1;
                        unitGroupAddedCount += 1;
                    }
                    else
                    {
                        // Without cloning the target can't be reached, so the loop stops with
                        // threat below the target.
                        if (DataShortcuts.sim.logScenarioGeneration)
                            Debug.Log($"{context} | The scenario won't reach target threat {targetThreat} as no upgrades remain across {unitGroups.Count} unit groups | Current threat: {ThreatRating(unitGroups)}");
                        
                        break;
                    }
                }
            }

            if (DataShortcuts.sim.logScenarioGeneration)
                Debug.Log($"{context} | Reached target threat {targetThreat} | Current threat: {ThreatRating(unitGroups)}");
        }

        /// <summary>
        /// Adds a fixed amount per group for each grade and returns the whole-number sum as a
        /// float. Home army groups add nothing, and so does any grade other than 0, 1 or 2. A null
        /// list gives 0. Example: a non-sentry group at grade 1 (55) plus a sentry group at grade 0
        /// (5) gives 60.
        /// </summary>
        public static float ThreatRating(List<DataBlockScenarioUnitGroup> unitGroups)
        {
            int threat = 0;

            if (unitGroups == null)
                return threat;

            foreach (var unitGroup in unitGroups)
            {
                if (IsGroupHomeArmy(unitGroup))
                    continue;

                switch (unitGroup.baseGrade)
                {
                    case 0:
                        if (IsGroupSentry(unitGroup))
                            threat += 5;
                        else
                            threat += 30;
                        break;

                    case 1:
                        if (IsGroupSentry(unitGroup))
                            threat += 10;
                        else
                            threat += 55;
                        break;

                    case 2:
                        if (IsGroupSentry(unitGroup))
                            threat += 15;
                        else
                            threat += 80;
                        break;

                    default:
                        continue;
                }
            }

            return threat;
        }

        private static bool IsGroupSentry(DataBlockScenarioUnitGroup unitGroupDataBlock)
        {
            // Only the filter subtype can be a sentry. The "type_sentry" tag must be present and
            // true, so a missing tag and a false tag both mean not a sentry.
            if (!(unitGroupDataBlock is DataBlockScenarioUnitGroupFilter unitGroupFilter))
                return false;

            return unitGroupFilter.tags.ContainsKey("type_sentry") && unitGroupFilter.tags["type_sentry"];
        }

        public static bool IsGroupHomeArmy(DataBlockScenarioUnitGroup unitGroupDataBlock)
        {
            // A null combatTags collection counts as not home army. Groups that match are skipped
            // by the promotion, cloning and threat code.
            return unitGroupDataBlock.combatTags != null && unitGroupDataBlock.combatTags.Contains("faction_guerillas");
        }
        
        /// <summary>
        /// Blocks with the step flag go into every processed step whose tags match. Other blocks go
        /// into every state reaction set whose tags match, so one block can be inserted into
        /// several targets. Blocks with no units or no tags are skipped with a warning, and so are
        /// scenarios missing the needed processed collection.
        /// </summary>
        public static void InsertUnitBlocks(DataContainerScenario scenario, List<DataBlockScenarioUnits> blocks, string context)
        {
            if (scenario == null || blocks == null)
                return;

            for (int iBlock = 0; iBlock < blocks.Count; iBlock++)
            {
                var block = blocks[iBlock];

                if (block == null
                    || block.unitGroups == null || block.unitGroups.Count == 0
                    || block.tags == null || block.tags.Count == 0)
                {
                    Debug.LogWarning($"Skipping adding units from {context} block {iBlock}: this index has no units or no insertion tags");
                    continue;
                }

                if (block.step)
                {
                    if (scenario.stepsProc == null)
                    {
                        Debug.LogWarning($"Skipping adding units from {context} block {iBlock}: scenario {scenario.key} has no processed steps");
                        continue;
                    }

                    foreach (var stepPair in scenario.stepsProc)
                    {
                        string stepID = stepPair.Key;
                        var step = stepPair.Value;

                        if (step == null)
                            continue;

                        // The tag check is handed to ScenarioUtility.AreTagsPresent, with the
                        // block's tags as the first argument and the step's tags as the second.
                        bool stepIsAppropriate = ScenarioUtility.AreTagsPresent(block.tags, step.tags);

                        if (!stepIsAppropriate)
                            continue;

                        if (DataShortcuts.sim.logScenarioGeneration)
                            Debug.Log($"Adding unit block {iBlock} with {block.unitGroups.Count} squads from {context} | Step: {stepID}");

                        // The list is passed by ref so that InsertUnits can create it when the
                        // step has no unit group list yet.
                        InsertUnits(block.unitGroups, ref step.unitGroups);
                    }
                }
                else
                {
                    if (scenario.statesProc == null)
                    {
                        Debug.LogWarning($"Skipping adding units from {context} block {iBlock}: scenario {scenario.key} has no processed states");
                        continue;
                    }

                    foreach (var statePair in scenario.statesProc)
                    {
                        string stateID = statePair.Key;
                        var state = statePair.Value;

                        if (state == null || state.reactions == null || state.reactions.effectsPerIncrement == null)
                            continue;

                        foreach (var reactionSetPair in state.reactions.effectsPerIncrement)
                        {
                            int reactionSetIndex = reactionSetPair.Key;
                            var reactionSet = reactionSetPair.Value;

                            if (reactionSet == null)
                                continue;

                            // This uses the same tag check as the step path, but against each
                            // reaction set's tags. The keys of effectsPerIncrement are used only
                            // in the log line.
                            bool stepIsAppropriate = ScenarioUtility.AreTagsPresent(block.tags, reactionSet.tags);

                            if (!stepIsAppropriate)
                                continue;

                            if (DataShortcuts.sim.logScenarioGeneration)
                                Debug.Log($"Adding unit block {iBlock} with {block.unitGroups.Count} squads from {context} | State reaction: {stateID}/{reactionSetIndex}");

                            // Passing by ref lets a reaction set with a null unit group list
                            // receive a new list.
                            InsertUnits(block.unitGroups, ref reactionSet.unitGroups);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each inserted group is cloned through YAML, so different targets never hold the same
        /// group instance. The source's origin is assigned again after cloning. An empty or null
        /// source list leaves the target exactly as it was, including when the target is null.
        /// </summary>
        private static void InsertUnits(List<DataBlockScenarioUnitGroup> unitGroupsInserted, ref List<DataBlockScenarioUnitGroup> unitGroupsModified)
        {
            if (unitGroupsInserted == null || unitGroupsInserted.Count == 0)
                return;

            if (unitGroupsModified == null)
                unitGroupsModified = new List<DataBlockScenarioUnitGroup>(unitGroupsInserted.Count);

            foreach (var unitGroup in unitGroupsInserted)
            {
                var unitGroupClone = UtilitiesYAML.CloneThroughYaml(unitGroup);
                unitGroupClone.origin = unitGroup.origin;
                unitGroupsModified.Add(unitGroupClone);
            }
        }

        /// <summary>
        /// This buffer is used only by PromoteUnitGroups to hold the indices of cloneable non-home
        /// groups for the current pass. It lasts as long as the class and is reused rather than
        /// created again on each call.
        /// </summary>
        private static List<int> indexesSafeToCopy = new List<int>();
    }
}
