/*
 * Works out which base abilities are unlocked, available and active, and stores each result as a
 * set of string keys on the overworld context. Each ability blueprint from
 * DataMultiLinker<DataContainerBaseAction> lists named functions, and InvokeFunction looks each
 * name up in a registry that Setup fills. An ability counts as unlocked or available only if every
 * listed call returns true. Setup must run before the checks, because an unregistered name returns
 * false and marks any blueprint that uses it as locked or unavailable. Starting a non-instant
 * ability adds it to the active set, which can end or be blocked by active abilities in the same
 * group. Ending it removes it again.
 */
using System.Collections.Generic;
using PhantomBrigade.Data;

namespace PhantomBrigade.Overworld
{
    public static class BaseAbilityUtility
    {
        // Updated lazily when unlock status might change

        private static HashSet<string> keysUnlocked = new HashSet<string>();

        /// <summary>
        /// Rebuilds the unlocked set by running the unlock calls of every blueprint. The context
        /// component is touched only when the result differs from what it already holds.
        /// </summary>
        public static void RefreshUnlockedAbilities()
        {
            OverworldContext ov = Contexts.sharedInstance.overworld;

            keysUnlocked.Clear();
            foreach (var kvp in DataMultiLinker<DataContainerBaseAction>.data)
            {
                string key = kvp.Key;
                DataContainerBaseAction blueprint = kvp.Value;

                // A blueprint with a null call list, or a call list where every call returns true,
                // is added here.
                if (IsAbilityUnlocked(blueprint))
                {
                    keysUnlocked.Add(key);
                }
            }

            if (ov.hasBaseAbilitiesUnlocked)
            {
                var abilitySet = ov.baseAbilitiesUnlocked.s;
                // When the sets match, the method returns before Replace, so the component is not
                // replaced when nothing changed.
                if (abilitySet.SetEquals(keysUnlocked)) { return; }
                // The existing set is filled in place. It is then passed back through Replace so
                // the context treats the component as updated, even though the instance is the
                // same.
                abilitySet.Clear();
                foreach (string key in keysUnlocked)
                    abilitySet.Add(key);
                ov.ReplaceBaseAbilitiesUnlocked(abilitySet);
            }
            else
            {
                // This is a copy, because keysUnlocked is cleared and reused on the next refresh.
                ov.ReplaceBaseAbilitiesUnlocked(new HashSet<string>(keysUnlocked));
            }
        }

        // Updated lazily when unlock status changes or base feature for base abilities is reset by scripts

        private static HashSet<string> keysAvailable = new HashSet<string>();

        /// <summary>
        /// An ability is available only if both base features are unlocked, its unlock calls pass,
        /// it is not an ongoing non-instant ability, and its availability calls pass. If either
        /// feature is locked, the stored set becomes empty.
        /// </summary>
        public static void RefreshAvailableAbilities()
        {
            OverworldContext ov = Contexts.sharedInstance.overworld;
            // A missing component is treated the same as an empty active set.
            var abilityActiveKeys = ov.hasBaseAbilitiesActive ? ov.baseAbilitiesActive.s : null;
            bool anyAbilityActive = abilityActiveKeys != null && abilityActiveKeys.Count > 0;
            bool featureBaseAvailable = OverworldUtility.IsFeatureUnlocked("feature_base_available");
            bool featureBaseAbilities = OverworldUtility.IsFeatureUnlocked("feature_base_abilities");

            // For example, with feature_base_available unlocked but feature_base_abilities locked,
            // the loop is skipped and keysAvailable stays empty.
            bool anyAbilityAvailable = featureBaseAvailable && featureBaseAbilities;
            keysAvailable.Clear();
            if (anyAbilityAvailable)
            {
                foreach (var kvp in DataMultiLinker<DataContainerBaseAction>.data)
                {
                    string key = kvp.Key;
                    DataContainerBaseAction blueprint = kvp.Value;

                    // Unlock is checked first, so a locked ability is left out even when its
                    // availability calls would pass, and those availability calls are not run.
                    if (!IsAbilityUnlocked(blueprint)) { continue; }
                    // A non-instant ability that is already active is not offered again. An
                    // instant ability is not checked against the active set.
                    if (blueprint.instant == false && anyAbilityActive && abilityActiveKeys.Contains(key)) { continue; }

                    if (IsAbilityAvailable(blueprint))
                    {
                        keysAvailable.Add(key);
                    }
                }
            }

            if (ov.hasBaseAbilitiesAvailable)
            {
                var abilitySet = ov.baseAbilitiesAvailable.s;
                // This uses the same compare, refill and replace pattern as
                // RefreshUnlockedAbilities, so an unchanged set does not trigger a replace.
                if (abilitySet.SetEquals(keysAvailable)) { return; }
                abilitySet.Clear();
                foreach (string key in keysAvailable)
                    abilitySet.Add(key);
                ov.ReplaceBaseAbilitiesAvailable(abilitySet);
            }
            else
            {
                ov.ReplaceBaseAbilitiesAvailable(new HashSet<string>(keysAvailable));
            }
        }

        /// <summary>
        /// Registers the named delegates that blueprint call lists refer to, so a call-list entry
        /// must match one of these strings exactly. Calling Setup again replaces each entry and
        /// logs the replacement.
        /// </summary>
        public static void Setup()
        {
            AddFunction("IsStopAvailable", BaseAbilityFunctions.IsStopAvailable);
            AddFunction("OnStop", BaseAbilityFunctions.OnStop);
            AddFunction("IsCloakUnlocked", BaseAbilityFunctions.IsCloakUnlocked);
            AddFunction("IsCloakAvailable", BaseAbilityFunctions.IsCloakAvailable);
            AddFunction("OnCloak", BaseAbilityFunctions.OnCloak);
            AddFunction("IsRetreatUnlocked", BaseAbilityFunctions.IsRetreatUnlocked);
            AddFunction("IsRetreatAvailable", BaseAbilityFunctions.IsRetreatAvailable);
            AddFunction("OnRetreat", BaseAbilityFunctions.OnRetreat);
            AddFunction("IsFastMovementUnlocked", BaseAbilityFunctions.IsFastMovementUnlocked);
            AddFunction("IsStealthMovementUnlocked", BaseAbilityFunctions.IsStealthMovementUnlocked);
            AddFunction("IsFastMovementAvailable", BaseAbilityFunctions.IsFastMovementAvailable);
            AddFunction("IsNormalMovementAvailable", BaseAbilityFunctions.IsNormalMovementAvailable);
            AddFunction("IsStealthMovementAvailable", BaseAbilityFunctions.IsStealthMovementAvailable);
            AddFunction("OnNormalMovement", BaseAbilityFunctions.OnNormalMovement);
            AddFunction("OnStealthMovement", BaseAbilityFunctions.OnStealthMovement);
            AddFunction("OnFastMovement", BaseAbilityFunctions.OnFastMovement);
            AddFunction("IsDroneDecoyUnlocked", BaseAbilityFunctions.IsDroneDecoyUnlocked);
            AddFunction("IsDroneDecoyAvailable", BaseAbilityFunctions.IsDroneDecoyAvailable);
            AddFunction("OnDroneDecoy", BaseAbilityFunctions.OnDroneDecoy);
            AddFunction("IsRainSensorUnlocked", BaseAbilityFunctions.IsRainSensorUnlocked);
            AddFunction("IsRainSensorAvailable", BaseAbilityFunctions.IsRainSensorAvailable);
            AddFunction("OnRainSensor", BaseAbilityFunctions.OnRainSensor);
        }

        /// <summary>
        /// Maps function names used in blueprint call lists to delegates that return bool.
        /// </summary>
        private static Dictionary<string, System.Func<bool>> functions = new Dictionary<string, System.Func<bool>>();

        /// <summary>
        /// Scratch list that OnAbilityStart reuses. Same-group abilities are collected here while
        /// the active set is being enumerated and ended only afterwards, because OnAbilityEnd
        /// removes keys from that same set.
        /// </summary>
        private static List<DataContainerBaseAction> blueprintsToRemove = new List<DataContainerBaseAction>();

        private static void AddFunction(string functionKey, System.Func<bool> function)
        {
            // An empty name or a null delegate is ignored without logging.
            if (string.IsNullOrEmpty(functionKey) || function == null) { return; }

            if (!functions.ContainsKey(functionKey))
            {
                functions.Add(functionKey, function);
            }
            else
            {
                UnityEngine.Debug.Log($"Replacing base action function {functionKey}: {functions[functionKey].Method} with {function.Method}");
                functions[functionKey] = function;
            }
        }

        // Running functions from actions and chains

        public static bool InvokeFunction(string functionKey)
        {
            // An empty or unregistered name returns false, which the unlock and availability
            // checks count as a failed call.
            if (string.IsNullOrEmpty(functionKey) || functions.ContainsKey(functionKey) == false) { return false; }
            var function = functions[functionKey];
            if (function == null) { return false; }
            return function.Invoke();
        }

        // Availability and status-related functionality

        public static bool IsAbilityUnlocked(string abilityKey)
        {
            // If GetEntry returns null, the overload below returns false.
            return IsAbilityUnlocked(DataMultiLinker<DataContainerBaseAction>.GetEntry(abilityKey, true));
        }

        public static bool IsAbilityUnlocked(DataContainerBaseAction blueprint)
        {
            if (blueprint == null) 
                return false;

            // A null call list leaves the ability unlocked. Checking stops at the first call that
            // returns false, so the calls after it are not run.
            bool unlocked = true;
            if (blueprint.callsForUnlock != null)
            {
                foreach (string functionKey in blueprint.callsForUnlock)
                {
                    if (InvokeFunction(functionKey) == false)
                    {
                        unlocked = false; break;
                    }
                }
            }
            return unlocked;
        }

        public static bool IsAbilityAvailable(string abilityKey)
        {
            return IsAbilityAvailable(DataMultiLinker<DataContainerBaseAction>.GetEntry(abilityKey, true));
        }

        /// <summary>
        /// This follows the same rule as IsAbilityUnlocked: no call list means available, and the
        /// first false ends the check without running the remaining calls.
        /// </summary>
        public static bool IsAbilityAvailable(DataContainerBaseAction blueprint)
        {
            if (blueprint == null)
                return false;

            bool available = true;
            if (blueprint.callsForAvailability != null)
            {
                foreach (string functionKey in blueprint.callsForAvailability)
                {
                    if (InvokeFunction(functionKey) == false)
                    {
                        available = false; break;
                    }
                }
            }
            return available;
        }

        public static bool IsAbilityActive(string abilityKey)
        {
            OverworldContext ov = Contexts.sharedInstance.overworld;
            var set = ov.hasBaseAbilitiesActive ? ov.baseAbilitiesActive.s : null;
            // A missing component or an empty set means nothing is active.
            if (set == null || set.Count <= 0) { return false; }
            return set.Contains(abilityKey);
        }

        // Triggerable actions

        public static bool OnAbilityStart(string abilityKey)
        {
            return OnAbilityStart(DataMultiLinker<DataContainerBaseAction>.GetEntry(abilityKey, true));
        }

        /// <summary>
        /// Returns false for a null blueprint, for a non-instant ability that is already active, or
        /// when a blocking group member is active. Otherwise it returns true, even if some start
        /// calls fail. Instant abilities skip the active-set handling and only run their start
        /// calls.
        /// </summary>
        public static bool OnAbilityStart(DataContainerBaseAction blueprint)
        {
            if (blueprint == null) { return false; }

            // Changes to ongoing ability list only apply to non-instant abilities

            if (blueprint.instant == false)
            {
                OverworldContext ov = Contexts.sharedInstance.overworld;
                var abilityActiveKeys = ov.hasBaseAbilitiesActive ? ov.baseAbilitiesActive.s : null;
                if (abilityActiveKeys != null && abilityActiveKeys.Count > 0)
                {
                    // Exit early if same ongoing ability is already in progress
                    if (abilityActiveKeys.Contains(blueprint.key))
                    {
                        UnityEngine.Debug.LogWarning($"Can't start ability {blueprint.key} as it is already registered as active");
                        return false;
                    }

                    // Stop any ongoing abilities with same group member as the one being started
                    if (string.IsNullOrEmpty(blueprint.group) == false)
                    {
                        // When groupActivationBlock is true, any active ability in the same group
                        // rejects the start. When it is false, those abilities are ended instead.
                        bool groupBlock = blueprint.groupActivationBlock;

                        // No changes to collection triggered until loop is over
                        if (groupBlock == false)
                            blueprintsToRemove.Clear();

                        foreach (string abilityActiveKey in abilityActiveKeys)
                        {
                            DataContainerBaseAction entry = DataMultiLinker<DataContainerBaseAction>.GetEntry(abilityActiveKey, false);
                            if (entry == null) { continue; }
                            // The blueprint's own key cannot match here, because an already active
                            // key returned earlier. For example, with stealth movement active in a
                            // shared group and blocking off, starting fast movement collects
                            // stealth movement here.
                            if (string.Equals(entry.group, blueprint.group))
                            {
                                if (groupBlock)
                                {
                                    UnityEngine.Debug.LogWarning($"Can't start ability {blueprint.key} as it belongs to group {blueprint.group}, and there is an ongoing ability {entry.key} from same group");
                                    return false;
                                }
                                else
                                {
                                    blueprintsToRemove.Add(entry);
                                }
                            }
                        }

                        // End multiple instances of abilities with same group now
                        if (groupBlock == false && blueprintsToRemove.Count > 0)
                        {
                            // Each collected ability goes through OnAbilityEnd, which removes it
                            // from this same set and runs its end calls before the new key is
                            // added.
                            foreach (var blueprintToRemove in blueprintsToRemove)
                                OnAbilityEnd(blueprintToRemove);
                        }
                    }
                }

                // Add the ability which was just started to the ongoing set
                if (abilityActiveKeys == null)
                {
                    // When there is no component yet, a new set holding just this key is created.
                    abilityActiveKeys = new HashSet<string>() { blueprint.key };
                }
                else
                {
                    abilityActiveKeys.Add(blueprint.key);
                }
                // Replace is called on both paths so the context registers the change to the
                // active set.
                ov.ReplaceBaseAbilitiesActive(abilityActiveKeys);
            }

            // Run start functions even if the ability end up being instant

            if (blueprint.callsOnStart != null)
            {
                // A failing start call is only logged. The remaining calls still run and the
                // method still returns true.
                foreach (string functionKey in blueprint.callsOnStart)
                {
                    if (InvokeFunction(functionKey) == false)
                    {
                        UnityEngine.Debug.LogWarning($"Ability {blueprint.key} failed to complete its start function {functionKey}");
                    }
                }
            }

            return true;
        }

        public static bool OnAbilityEnd(string abilityKey)
        {
            return OnAbilityEnd(DataMultiLinker<DataContainerBaseAction>.GetEntry(abilityKey, true));
        }

        /// <summary>
        /// Only non-instant abilities that are currently in the active set can end. In every other
        /// case the method logs a warning and returns false without running any end calls.
        /// </summary>
        public static bool OnAbilityEnd(DataContainerBaseAction blueprint)
        {
            if (blueprint == null) { return false; }

            if (blueprint.instant)
            { 
                UnityEngine.Debug.LogWarning($"Can't end ability {blueprint.key} as it is instant in nature");
                return false; 
            }

            OverworldContext ov = Contexts.sharedInstance.overworld;
            var abilityActiveKeys = ov.hasBaseAbilitiesActive ? ov.baseAbilitiesActive.s : null;
            if (abilityActiveKeys == null || abilityActiveKeys.Count <= 0 || abilityActiveKeys.Contains(blueprint.key) == false)
            {
                UnityEngine.Debug.LogWarning($"Can't end ability {blueprint.key} as it was not found among currently ongoing abilities");
                return false;
            }

            // The key is removed and the set is written back before the end calls run, so those
            // calls already see the ability as inactive.
            abilityActiveKeys.Remove(blueprint.key);
            ov.ReplaceBaseAbilitiesActive(abilityActiveKeys);

            UnityEngine.Debug.Log($"Ended ability {blueprint.key}");

            if (blueprint.callsOnEnd != null)
            {
                // A failing end call is only logged, the remaining calls still run, and the method
                // still returns true.
                foreach (string functionKey in blueprint.callsOnEnd)
                {
                    if (InvokeFunction(functionKey) == false)
                    {
                        UnityEngine.Debug.LogWarning($"Ability {blueprint.key} failed to complete its end function {functionKey}");
                    }
                }
            }

            return true;
        }
    }
}
