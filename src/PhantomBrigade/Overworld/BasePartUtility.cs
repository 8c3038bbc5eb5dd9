/*
 * Keeps track of which base parts are installed on the player base, using a count per part key in
 * the overworld context, and turns those counts into base stats. IsPartUnlocked and
 * IsPartBuildable check dependencies, parents, resource costs and count limits before
 * TryInstallPart raises a count and runs the part's effects. TryRemovePart lowers a count and
 * refunds part of the cost. RefreshBaseStats rebuilds every stat from its start value plus the
 * effects of the installed parts, then pushes the results into movement, vision and UI through
 * RefreshBaseSpeed. Setup must run first so that the named calls in part effects can be found.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using PhantomBrigade.Data;
using PhantomBrigade.Functions;
using PhantomBrigade.Overworld.Systems;
using PhantomBrigade.Overworld.View;

namespace PhantomBrigade.Overworld
{
    public static class BasePartUtility
    {
        /// <summary>
        /// When true, install checks, removal refunds and install analytics all ignore resource
        /// costs.
        /// </summary>
        public static bool skipCosts = false;

        /// <summary>
        /// Maps a stat key to a function that returns its multiplier. Only RegisterStatModifier
        /// fills it and only TryGetStatModifier reads it.
        /// </summary>
        private static SortedDictionary<string, Func<float>> modifiers = new SortedDictionary<string, Func<float>>();

        /// <summary>
        /// Named installation functions that part effects refer to by string in their calls lists.
        /// InvokeCall runs them.
        /// </summary>
        private static Dictionary<string, Func<bool>> calls = new Dictionary<string, Func<bool>>();

        /// <summary>
        /// Clears both registries before registering, so calling Setup again rebuilds them instead
        /// of piling up entries.
        /// </summary>
        public static void Setup()
        {
            BasePartUtility.calls.Clear();
            BasePartUtility.modifiers.Clear();
            //Base Functionality
            BasePartUtility.AddCall("OnAbilityBlockCombat", BasePartFunctions.OnAbilityBlockCombat);
            BasePartUtility.AddCall("OnAbilityBlockEscalation", BasePartFunctions.OnAbilityBlockEscalation);
            BasePartUtility.AddCall("OnAbilityBlockReinforcements", BasePartFunctions.OnAbilityBlockReinforcements);
            BasePartUtility.AddCall("OnAbilityCallHomeGuard", BasePartFunctions.OnAbilityCallHomeGuard);
            BasePartUtility.AddCall("OnAbilityDroneDecoy", BasePartFunctions.OnAbilityDroneDecoy);
            BasePartUtility.AddCall("OnAbilityRainSensor", BasePartFunctions.OnAbilityRainSensor);
        }


        /// <summary>
        /// The first provider registered for a key is kept. Later registrations for the same key
        /// are dropped without notice.
        /// </summary>
        private static void RegisterStatModifier(string statKey, Func<float> modifier)
        {
            if (modifier == null || string.IsNullOrEmpty(statKey))
                return;
            if (!BasePartUtility.modifiers.ContainsKey(statKey))
            {
                BasePartUtility.modifiers.Add(statKey, modifier);
                return;
            }
        }

        /// <summary>
        /// Unlike RegisterStatModifier, a second registration under an existing key replaces the
        /// earlier function.
        /// </summary>
        private static void AddCall(string functionKey, Func<bool> function)
        {
            if (string.IsNullOrEmpty(functionKey) || function == null)
                return;
            if (!BasePartUtility.calls.ContainsKey(functionKey))
            {
                BasePartUtility.calls.Add(functionKey, function);
                return;
            }
            BasePartUtility.calls[functionKey] = function;
        }

        /// <summary>
        /// Returns false for an empty or unknown key, so a caller cannot tell a missing call apart
        /// from a call that ran and reported failure.
        /// </summary>
        public static bool InvokeCall(string callKey)
        {
            if (string.IsNullOrEmpty(callKey) || !BasePartUtility.calls.ContainsKey(callKey))
                return false;
            Func<bool> function = BasePartUtility.calls[callKey];
            if (function == null)
                return false;
            return function();
        }

        /// <summary>
        /// The out value defaults to 1 so that callers who multiply by it get no change when the
        /// stat has no provider.
        /// </summary>
        public static bool TryGetStatModifier(string statKey, out float modifier)
        {
            modifier = 1f;
            if (BasePartUtility.modifiers == null || string.IsNullOrEmpty(statKey) || !BasePartUtility.modifiers.ContainsKey(statKey))
                return false;
            Func<float> provider = BasePartUtility.modifiers[statKey];
            if (provider == null)
                return false;
            modifier = provider();
            return true;
        }

        public static bool IsPartInstalled(string partKey)
        {
            return PhantomBrigade.Overworld.BasePartUtility.IsPartInstalled(DataMultiLinkerBasePart.GetEntry(partKey, false));
        }

        /// <summary>
        /// A part counts as installed only with a stored count above zero. A key that is present
        /// with a count of 0 reads as not installed.
        /// </summary>
        public static bool IsPartInstalled(DataContainerBasePart partBlueprint)
        {
            if (partBlueprint == null)
                return false;
            OverworldContext ow = Contexts.sharedInstance.overworld;
            SortedDictionary<string, int> unlockedParts = ow.hasBasePartsInstalled ? ow.basePartsInstalled.s : null;
            int unlockedCount = unlockedParts != null && unlockedParts.Count > 0 && unlockedParts.ContainsKey(partBlueprint.key) ? unlockedParts[partBlueprint.key] : 0;
            return unlockedCount > 0;
        }

        /// <summary>
        /// Checks dependency rules first, then parents, and stops at the first failure. Only the
        /// parent failure is logged.
        /// </summary>
        public static bool IsPartUnlocked(DataContainerBasePart partBlueprint, bool log = false)
        {
            if (partBlueprint == null)
                return false;
            OverworldContext ow = Contexts.sharedInstance.overworld;
            SortedDictionary<string, int> unlockedParts = ow.hasBasePartsInstalled ? ow.basePartsInstalled.s : null;
            bool unlockedAnyPart = unlockedParts != null && unlockedParts.Count > 0;

            if (partBlueprint.unlock != null && partBlueprint.unlock.dependencies != null && partBlueprint.unlock.dependencies.Count > 0)
            {
                // A required dependency must have at least one installed copy. A dependency that
                // is not required works as an exclusion: any installed copy of it locks this part.
                foreach (DataBlockBasePartDependency dependency in partBlueprint.unlock.dependencies)
                {
                    int dependencyCount = unlockedAnyPart && unlockedParts.ContainsKey(dependency.key) ? unlockedParts[dependency.key] : 0;
                    if (dependency.required)
                    {
                        if (dependencyCount < 1)
                            return false;
                    }
                    else
                    {
                        if (dependencyCount > 0)
                            return false;
                    }
                }
            }

            if (partBlueprint.parents != null)
            {
                foreach (DataBlockBasePartParent parent in partBlueprint.parents)
                {
                    if (parent == null || string.IsNullOrEmpty(parent.key))
                        continue;
                    string parentKey = parent.key;
                    // Parents are checked only for the key being present in the dictionary, not
                    // for a count above zero.
                    bool parentUnlocked = unlockedParts != null && unlockedParts.ContainsKey(parentKey);
                    if (!parentUnlocked)
                    {
                        if (log == true)
                            Debug.Log("Part " + partBlueprint.key + " is locked because parent " + parentKey + " is not installed");
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Checks in this order: unlocked, affordable, below limit. Costs are skipped when
        /// skipCosts is set or the part lists no cost resources.
        /// </summary>
        public static bool IsPartBuildable(DataContainerBasePart partBlueprint, bool log = false)
        {
            if (partBlueprint == null)
                return false;
            if (!PhantomBrigade.Overworld.BasePartUtility.IsPartUnlocked(partBlueprint, log))
                return false;

            if (skipCosts == false && partBlueprint.cost != null && partBlueprint.cost.resources != null && partBlueprint.cost.resources.Count > 0)
            {
                PersistentEntity persistent = IDUtility.playerBasePersistent;
                SortedDictionary<string, float> playerInventory = persistent.hasInventoryResources ? persistent.inventoryResources.s : null;

                bool affordable = true;
                foreach (KeyValuePair<string, int> pair in partBlueprint.cost.resources)
                {
                    string resourceKey;
                    int valueRequired;

                    resourceKey = pair.Key;
                    valueRequired = pair.Value;
                    // The stored float amount is rounded before comparing. For example, 9.6 of a
                    // resource rounds to 10 and meets a cost of 10, while 9.4 rounds to 9 and does
                    // not.
                    int valueAvailable = Mathf.RoundToInt(playerInventory != null && playerInventory.ContainsKey(resourceKey) ? playerInventory[resourceKey] : 0f);

                    if (valueAvailable < valueRequired)
                    {
                        affordable = false;
                        if (log == true)
                            Debug.Log(string.Format("Part {0} can't be installed due to cost: requires {1} of {2}, player only has {3}", partBlueprint.key, valueRequired, resourceKey, valueAvailable));
                        // Stops at the first resource the player cannot afford, so only that
                        // shortfall is logged.
                        break;
                    }
                }

                if (affordable == false)
                    return false;
            }

            OverworldContext ow = Contexts.sharedInstance.overworld;
            SortedDictionary<string, int> installedParts = ow.hasBasePartsInstalled ? ow.basePartsInstalled.s : null;
            int installedCount = installedParts != null && installedParts.ContainsKey(partBlueprint.key) ? installedParts[partBlueprint.key] : 0;

            // A part with limit 0 can never be built. With limit 3 and 3 installed, the check
            // fails.
            if (installedCount >= partBlueprint.limit)
            {
                if (log == true)
                    Debug.Log(string.Format("Part {0} can't be installed due to count limit of {1} (currently installed: {2})", partBlueprint.key, partBlueprint.limit, installedCount));
                return false;
            }
            else
            {
                return true;
            }
        }

        public static bool TryInstallPart(string partBlueprintKey, bool check, bool refreshStats)
        {
            DataContainerBasePart entry = DataMultiLinkerBasePart.GetEntry(partBlueprintKey, true);
            bool result = PhantomBrigade.Overworld.BasePartUtility.TryInstallPart(entry, check, refreshStats);
            return result;
        }

        /// <summary>
        /// When check is false, the unlock and cost checks are skipped, but the count limit below
        /// is still enforced. Stats are refreshed before the effects run, so calls and functions
        /// see the new stat values.
        /// </summary>
        public static bool TryInstallPart(DataContainerBasePart partBlueprint, bool check = false, bool refreshStats = false)
        {
            if (partBlueprint == null)
                return false;
            if (check == true)
            {
                if (!PhantomBrigade.Overworld.BasePartUtility.IsPartBuildable(partBlueprint, true))
                {
                    return false;
                }
            }

            OverworldContext ow = Contexts.sharedInstance.overworld;
            SortedDictionary<string, int> installedParts = null;
            if (ow.hasBasePartsInstalled)
                installedParts = ow.basePartsInstalled.s;
            // The limit is checked again here because this code also runs when check is false.
            int installedCount = (installedParts != null && installedParts.ContainsKey(partBlueprint.key)) ? installedParts[partBlueprint.key] : 0;

            if (installedCount >= partBlueprint.limit)
            {
                Debug.LogWarning(string.Format("Can't install base part {0} number {1}: limit for this type is {2}", partBlueprint.key, installedCount + 1, partBlueprint.limit));
                return false;
            }

            int newCount = installedCount + 1;

            // With no installed-parts dictionary yet, a new one is created holding this part at
            // count 1.
            if (installedParts == null)
                installedParts = new SortedDictionary<string, int>() { { partBlueprint.key, 1 } };
            else
                installedParts[partBlueprint.key] = newCount;
            // Writing the dictionary back through Replace is what stores the new count on the
            // context component.
            ow.ReplaceBasePartsInstalled(installedParts);

            if (refreshStats == true)
                RefreshBaseStats();

            if (partBlueprint.effect != null)
            {
                if (partBlueprint.effect.calls != null)
                {
                    foreach (string callKey in partBlueprint.effect.calls)
                    {
                        if (!string.IsNullOrEmpty(callKey))
                        {
                            if (!PhantomBrigade.Overworld.BasePartUtility.InvokeCall(callKey))
                                Debug.LogWarning("Base part " + partBlueprint.key + " failed to complete its installation function " + callKey + " in effect for any instance");
                        }
                    }
                }

                if (partBlueprint.effect.functions != null)
                {
                    foreach (IOverworldFunction function in partBlueprint.effect.functions)
                    {
                        if (function != null)
                            function.Run();
                    }
                }

                // Load-time functions also run at install, so their effect applies at once rather
                // than only after the next RefreshEffectsOnLoad.
                if (partBlueprint.effect.functionsOnLoad != null)
                {
                    foreach (IOverworldFunction function in partBlueprint.effect.functionsOnLoad)
                    {
                        if (function != null)
                            function.Run();
                    }
                }
            }

            DataBlockBasePartEffect perInstanceEffect;

            // Per-instance effects are keyed by the copy number. Installing the second copy runs
            // only the entry at key 2, and never the entries for earlier copies again.
            if (partBlueprint.effectPerInstance != null && partBlueprint.effectPerInstance.TryGetValue(newCount, out perInstanceEffect))
            {
                if (perInstanceEffect.calls != null)
                {
                    foreach (string callKey in perInstanceEffect.calls)
                    {
                        if (!string.IsNullOrEmpty(callKey))
                        {
                            if (!PhantomBrigade.Overworld.BasePartUtility.InvokeCall(callKey))
                                Debug.LogWarning("Base part " + partBlueprint.key + " failed to complete its installation function " + callKey + " in effect (specific to instance " + newCount + ")");
                        }
                    }
                }

                if (perInstanceEffect.functions != null)
                {
                    foreach (IOverworldFunction function in perInstanceEffect.functions)
                    {
                        if (function != null)
                            function.Run();
                    }
                }

                if (perInstanceEffect.functionsOnLoad != null)
                {
                    foreach (IOverworldFunction function in perInstanceEffect.functionsOnLoad)
                    {
                        if (function != null)
                            function.Run();
                    }
                }
            }

            // Analytics are sent only for checked installs that paid costs. The reported number is
            // the new count.
            if (check == true)
            {
                if (skipCosts == false)
                    AnalyticsWrapper.OverworldBaseUpgrade(partBlueprint.key, installedCount + 1);
            }

            // Rechecked on every install, so the achievement fires once the installed totals reach
            // the limits of all visible parts.
            if (PhantomBrigade.Overworld.BasePartUtility.IsAllPartInstalled())
            {
                AchievementHelper.UnlockAchievement("base_finished");
            }

            GameEventUtility.OnEventObject(GameEventObject.BasePartInstalled, partBlueprint);

            return true;
        }

        /// <summary>
        /// Re-applies load-time functions for every installed part, for example after loading a
        /// save. The general effect runs once per part key, whatever its count.
        /// </summary>
        public static void RefreshEffectsOnLoad()
        {
            if (!Application.isPlaying)
                return;
            OverworldContext ow = Contexts.sharedInstance.overworld;

            SortedDictionary<string, int> unlockedParts = ow.hasBasePartsInstalled ? ow.basePartsInstalled.s : null;
            if (unlockedParts != null)
            {
                foreach (KeyValuePair<string, int> pair in unlockedParts)
                {
                    string partKey = pair.Key;
                    int partCount = pair.Value;
                    if (partCount > 0)
                    {
                        DataContainerBasePart blueprint = DataMultiLinkerBasePart.GetEntry(partKey, false);
                        if (blueprint == null)
                        {
                            Debug.LogWarning("The base has unknown part installed: " + partKey + ", can't use it when refreshing stats");
                            continue;
                        }

                        if (blueprint.effect != null && blueprint.effect.functionsOnLoad != null)
                        {
                            foreach (IOverworldFunction function in blueprint.effect.functionsOnLoad)
                            {
                                if (function != null)
                                    function.Run();
                            }
                        }

                        if (blueprint.effectPerInstance != null && blueprint.effectPerInstance.Count > 0)
                        {
                            foreach (KeyValuePair<int, DataBlockBasePartEffect> statPair in blueprint.effectPerInstance)
                            {
                                // Every per-instance effect up to the installed count is replayed.
                                // With 2 copies and entries at keys 1, 2 and 3, only keys 1 and 2
                                // run.
                                if (statPair.Key <= partCount)
                                {
                                    DataBlockBasePartEffect partInstallEffect = statPair.Value;
                                    if (partInstallEffect != null && partInstallEffect.functionsOnLoad != null)
                                    {
                                        foreach (IOverworldFunction function in partInstallEffect.functionsOnLoad)
                                        {
                                            if (function != null)
                                                function.Run();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds every stat from scratch, so repeated calls give the same result for the same
        /// installed parts. The stats dictionary is reused when it exists and cleared first.
        /// </summary>
        public static void RefreshBaseStats()
        {
            if (!Application.isPlaying)
                return;
            OverworldContext ow = Contexts.sharedInstance.overworld;

            SortedDictionary<string, float> unlockedStats = null;
            if (ow.hasBaseStats)
                unlockedStats = ow.baseStats.s;
            if (unlockedStats == null)
                unlockedStats = new SortedDictionary<string, float>();
            else
                unlockedStats.Clear();

            SortedDictionary<string, DataContainerBaseStat> baseStats = DataMultiLinkerBaseStat.data;
            foreach (KeyValuePair<string, DataContainerBaseStat> pair in baseStats)
            {
                DataContainerBaseStat statData = pair.Value;
                // Dictionary.Add throws if two stat entries share the same key field, so keys must
                // be unique across the stat data.
                unlockedStats.Add(statData.key, statData.valueStart);
            }

            SortedDictionary<string, int> unlockedParts = ow.hasBasePartsInstalled ? ow.basePartsInstalled.s : null;
            if (unlockedParts != null)
            {
                foreach (KeyValuePair<string, int> pair in unlockedParts)
                {
                    string partKey = pair.Key;
                    int partCount = pair.Value;
                    if (partCount > 0)
                    {
                        DataContainerBasePart partData = DataMultiLinkerBasePart.GetEntry(partKey, false);
                        if (partData == null)
                        {
                            Debug.LogWarning("The base has unknown part installed: " + partKey + ", can't use it when refreshing stats");
                            continue;
                        }

                        if (partData.effect != null && partData.effect.stats != null)
                        {
                            foreach (DataBlockBasePartEffectOnStat statMod in partData.effect.stats)
                            {
                                if (statMod == null || string.IsNullOrEmpty(statMod.key))
                                    continue;

                                if (!unlockedStats.ContainsKey(statMod.key))
                                {
                                    Debug.LogWarning("Can't find base stat " + statMod.key + " referenced in effect of base part " + partKey);
                                    continue;
                                }

                                float statValue = unlockedStats[statMod.key];
                                // The general effect is applied once per installed copy. For
                                // example, a start of 100 with Multiply 1.1 and 2 copies gives
                                // 121; Add 5 with 2 copies gives 110. Parts are processed in
                                // sorted key order, so mixing Add and Multiply across parts
                                // depends on that order.
                                for (int i = 0; i < partCount; i++)
                                {
                                    if (statMod.modifier == BaseStatModifier.Multiply)
                                        statValue = statValue * statMod.value;
                                    else
                                        statValue = statValue + statMod.value;
                                }
                                unlockedStats[statMod.key] = statValue;
                            }
                        }

                        if (partData.effectPerInstance != null && partData.effectPerInstance.Count > 0)
                        {
                            foreach (KeyValuePair<int, DataBlockBasePartEffect> statPair in partData.effectPerInstance)
                            {
                                int statInstance = statPair.Key;
                                // Each per-instance entry whose copy number is at or below the
                                // installed count is applied exactly once.
                                if (statInstance <= partCount)
                                {
                                    DataBlockBasePartEffect partInstallEffect = statPair.Value;
                                    if (partInstallEffect != null && partInstallEffect.stats != null)
                                    {
                                        foreach (DataBlockBasePartEffectOnStat statMod in partInstallEffect.stats)
                                        {
                                            if (statMod == null || string.IsNullOrEmpty(statMod.key))
                                                continue;

                                            if (!unlockedStats.ContainsKey(statMod.key))
                                            {
                                                Debug.LogWarning("Can't find base stat " + statMod.key + " referenced in effect for instance " + statInstance + " of base part " + partKey);
                                                continue;
                                            }

                                            float statValue = unlockedStats[statMod.key];
                                            if (statMod.modifier == BaseStatModifier.Multiply)
                                                statValue = statValue * statMod.value;
                                            else
                                                statValue = statValue + statMod.value;
                                            unlockedStats[statMod.key] = statValue;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Clamping happens only after all part effects are applied, so intermediate values may
            // go outside min and max.
            foreach (KeyValuePair<string, DataContainerBaseStat> pair in baseStats)
            {
                DataContainerBaseStat statData = pair.Value;
                bool hasMin = statData.min != null;
                bool hasMax = statData.max != null;
                if (hasMin || hasMax)
                {
                    float statValue = unlockedStats[statData.key];
                    if (hasMin)
                        statValue = Mathf.Max(statData.min.f, statValue);
                    if (hasMax)
                        statValue = Mathf.Min(statData.max.f, statValue);
                    unlockedStats[statData.key] = statValue;
                }
            }

            // The stats are stored before RefreshBaseSpeed runs, because it reads them through
            // GetBaseStat.
            ow.ReplaceBaseStats(unlockedStats);
            RefreshBaseSpeed();

            // The UI limits are pushed only when the hotbar view exists.
            if (CIViewOverworldHotbar.ins != null)
            {
                float powerLimit = GetBaseStat("energy_limit");
                CIViewOverworldHotbar.ins.OnPowerLimitChange(powerLimit);
                float repairResourceLimit = GetBaseStat("unit_repair_resource_limit");
                CIViewOverworldRoster.ins.OnRepairResourceLimitChange(repairResourceLimit);
            }
        }

        /// <summary>
        /// Reads the stats named by the active movement mode, or by "normal" when none is set, and
        /// applies them to the player base's speed, own vision and visibility to enemies.
        /// </summary>
        public static void RefreshBaseSpeed()
        {
            OverworldContext ow = Contexts.sharedInstance.overworld;
            OverworldEntity playerBase = IDUtility.playerBaseOverworld;
            if (playerBase == null)
                return;
            DataContainerMovementMode movementMode = DataMultiLinkerMovementMode.GetEntry(ow.hasActiveMovementMode ? ow.activeMovementMode.key : "normal", true);
            if (movementMode == null)
                return;

            float movementSpeedMultiplierCurrent = playerBase.hasMovementSpeedMultiplier ? playerBase.movementSpeedMultiplier.f : 1f;
            float movementSpeedBase = PhantomBrigade.Overworld.BasePartUtility.GetBaseStat(movementMode.statMovementSpeed);
            // The speed change is tweened from the current multiplier to the new stat value
            // instead of being set outright.
            playerBase.ReplaceMovementSpeedMultiplierTween(movementSpeedMultiplierCurrent, movementSpeedBase, 0f, 0.05f, 0f);

            float observerVisionRangeMultiplierCurrent = playerBase.hasObserverVisionRangeMultiplier ? playerBase.observerVisionRangeMultiplier.current : 1f;
            float observerVisionRangeBase = PhantomBrigade.Overworld.BasePartUtility.GetBaseStat(movementMode.statVisionOwn);
            playerBase.ReplaceObserverVisionRangeMultiplier(observerVisionRangeMultiplierCurrent, observerVisionRangeBase);

            float aiTargetableVisibilityMultiplierCurrent = playerBase.hasAITargetableVisibilityMultiplier ? playerBase.aITargetableVisibilityMultiplier.current : 1f;
            float aiTargetableVisibilityMultiplierBase = PhantomBrigade.Overworld.BasePartUtility.GetBaseStat(movementMode.statVisionEnemy);
            playerBase.ReplaceAITargetableVisibilityMultiplier(aiTargetableVisibilityMultiplierCurrent, aiTargetableVisibilityMultiplierBase);

            // Raises a flag for other systems to recheck which base abilities are available.
            ow.isBaseAbilitiesAvailableRefresh = true;

            OverworldView overworldView = playerBase.overworldView.view;
            overworldView.OnMovementModeChange(movementMode);
            overworldView.OnMovementChange();

            HQHelperRoot.ins.OnMovementModeChange(movementMode.key);

            // When the movement mode names a UI ability, the hotbar shows that ability's name,
            // icon and color. Otherwise the movement mode display is turned off.
            DataContainerBaseAction abilityData = DataMultiLinkerBaseAction.GetEntry(movementMode.uiFromAbility, false);
            if (abilityData != null)
                CIViewOverworldHotbar.ins.OnMovementModeChange(true, abilityData.textName, abilityData.icon, abilityData.color);
            else
                CIViewOverworldHotbar.ins.OnMovementModeChange(false, null, null, default(Color));
        }

        /// <summary>
        /// Removes one installed copy. It does nothing when there is no player base persistent
        /// entity, no blueprint, or no installed copy.
        /// </summary>
        public static void TryRemovePart(string partKey)
        {
            PersistentEntity persistent = IDUtility.playerBasePersistent;
            if (persistent == null)
                return;

            DataContainerBasePart partBlueprint = DataMultiLinkerBasePart.GetEntry(partKey, true);
            if (partBlueprint == null)
                return;

            OverworldContext ow = Contexts.sharedInstance.overworld;
            SortedDictionary<string, int> basePartsInstalled = ow.hasBasePartsInstalled ? ow.basePartsInstalled.s : null;
            bool unlockedAnyParts = basePartsInstalled != null && basePartsInstalled.Count > 0;
            int installedCount = unlockedAnyParts && basePartsInstalled.ContainsKey(partKey) ? basePartsInstalled[partKey] : 0;
            if (!unlockedAnyParts || installedCount <= 0)
                return;

            if (skipCosts == false && partBlueprint.cost != null && partBlueprint.cost.resources != null && partBlueprint.cost.resources.Count > 0)
            {
                foreach (KeyValuePair<string, int> pair in partBlueprint.cost.resources)
                {
                    string resourceKey = pair.Key;
                    int valueRequired = pair.Value;
                    // Refunds half of each cost, with negative costs treated as 0.
                    // Mathf.RoundToInt rounds halves to even: a cost of 15 refunds 8 (7.5 rounds
                    // to 8), and a cost of 5 refunds 2 (2.5 rounds to 2).
                    int valueReduced = Mathf.Max(0, valueRequired);
                    valueReduced = Mathf.RoundToInt((float)valueReduced * 0.5f);
                    EquipmentUtility.ModifyResourceInInventory(persistent, resourceKey, valueReduced, true);
                }
            }

            // The key is removed at the last copy rather than left at 0.
            if (installedCount == 1)
                basePartsInstalled.Remove(partKey);
            else
                basePartsInstalled[partKey] = (installedCount - 1);

            // The stored dictionary is changed in place, and then Replace is called so the
            // component change is registered.
            ow.ReplaceBasePartsInstalled(basePartsInstalled);
            ow.isBaseAbilitiesUnlockedRefresh = true;

            PhantomBrigade.Overworld.BasePartUtility.RefreshBaseStats();
        }

        /// <summary>
        /// Returns 0 outside play mode and for any missing stat, so callers cannot tell a missing
        /// stat from a stat whose value is 0.
        /// </summary>
        public static float GetBaseStat(string key)
        {
            if (!Application.isPlaying)
                return 0f;
            if (string.IsNullOrEmpty(key))
                return 0f;
            OverworldContext ow = Contexts.sharedInstance.overworld;
            if (!ow.hasBaseStats)
                return 0f;
            SortedDictionary<string, float> unlockedStats = ow.baseStats.s;
            if (unlockedStats == null || !unlockedStats.ContainsKey(key))
                return 0f;
            return unlockedStats[key];
        }

        public static int GetBaseStatAsInt(string key)
        {
            return Mathf.RoundToInt(PhantomBrigade.Overworld.BasePartUtility.GetBaseStat(key));
        }

        /// <summary>
        /// Treats the stat as a multiplier. When the stat is missing, input comes back unchanged
        /// instead of being multiplied by 0 as GetBaseStat would give.
        /// </summary>
        public static float ModifyByBaseStat(float input, string key)
        {
            if (!Application.isPlaying)
                return input;
            if (string.IsNullOrEmpty(key))
                return input;
            OverworldContext ow = Contexts.sharedInstance.overworld;
            if (ow.hasBaseStats == false)
                return input;
            SortedDictionary<string, float> unlockedStats = ow.baseStats.s;
            if (unlockedStats == null || unlockedStats.ContainsKey(key) == false)
                return input;
            float multiplier = unlockedStats[key];
            return input * multiplier;
        }

        /// <summary>
        /// Adds up installed counts and limits over visible parts in key order and returns false as
        /// soon as the running count falls below the running limit. Hidden parts are not counted.
        /// </summary>
        public static bool IsAllPartInstalled()
        {
            SortedDictionary<string, DataContainerBasePart> baseParts = DataMultiLinkerBasePart.data;
            OverworldContext ow = Contexts.sharedInstance.overworld;
            SortedDictionary<string, int> unlockedParts = ow.hasBasePartsInstalled ? ow.basePartsInstalled.s : null;
            bool unlockedAnyParts = unlockedParts != null && unlockedParts.Count > 0;
            int countTotal = 0;
            int limitTotal = 0;
            foreach (KeyValuePair<string, DataContainerBasePart> pair in baseParts)
            {
                string partKey = pair.Key;
                DataContainerBasePart partData = pair.Value;
                if (partData.hidden == false)
                {
                    int installedCount = unlockedAnyParts && unlockedParts.ContainsKey(partKey) ? unlockedParts[partKey] : 0;
                    int limitCount = partData.limit;
                    countTotal += installedCount;
                    limitTotal += limitCount;
                    if (countTotal < limitTotal)
                        return false;
                }
            }
            return true;
        }
    }
}
