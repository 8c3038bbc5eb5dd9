/*
 * Gives callers a key-based front end to the combat modifier registry. Each method resolves the
 * key to its delegate bundle and invokes the matching delegate. When the key is unknown or the
 * target lacks a blueprint link, the query methods return false, 0 or null instead.
 */
using Sirenix.OdinInspector;

namespace PhantomBrigade.Data
{
    public static class DataHelperCombatModifiers
    {
        /// <summary>
        /// Null or empty keys return null silently, while a non-empty unknown key also logs a
        /// warning.
        /// </summary>
        private static CombatModifierCallbackHelper.CombatModifierCallbacks GetCallbacks(string key)
        {
            if (string.IsNullOrEmpty(key)) return null;
            var cb = CombatModifierCallbackHelper.callbacks;
            if (!cb.ContainsKey(key))
            {
                UnityEngine.Debug.LogWarning($"Can't find a callback for combat modifier key {key} | Make sure to extend DataHelperCombatModifiers when you add new modifiers");
                return null;
            }
            return cb[key];
        }

        public static bool IsModifierUnlocked(string key, OverworldEntity target)
        {
            var cb = GetCallbacks(key);
            if (cb == null) return false;
            // Targets without a blueprint link are rejected here, before the unlock delegate reads
            // blueprint tags.
            if (target is null || !target.hasDataLinkOverworldEntityBlueprint) return false;
            return cb.unlockFunction(target);
        }

        public static int GetModifierCount(string key, OverworldEntity target)
        {
            var cb = GetCallbacks(key);
            if (cb == null) return 0;
            if (target is null || !target.hasDataLinkOverworldEntityBlueprint) return 0;
            return cb.countFunction(target);
        }

        public static string GetModifierDescription(string key, OverworldEntity target)
        {
            var cb = GetCallbacks(key);
            if (cb == null) return null;
            if (target is null || !target.hasDataLinkOverworldEntityBlueprint) return null;
            return cb.descriptionFunction(target);
        }

        /// <summary>
        /// Unlike the other methods, takes no target and checks neither unlock state nor count
        /// before running the cost action.
        /// </summary>
        public static void ApplyModifierCosts(string key)
        {
            var cb = GetCallbacks(key);
            if (cb == null) return;
            cb.costAction();
        }
    }
}
