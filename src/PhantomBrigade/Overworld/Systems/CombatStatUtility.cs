/*
 * Accumulates and reads float combat statistics kept in string-keyed dictionaries: a unit's own
 * stats on its persistent entity, a shared table on the persistent context, or any pair of
 * dictionaries passed in. Each increment adds the key at the given value when absent and otherwise
 * sums onto it, so a missing key behaves as zero. IncrementProjectileStat classifies a projectile
 * hit as intended or unintended and adds 1 to the matching counter on the shooter's persistent
 * entity.
 */
using System.Collections.Generic;
using UnityEngine;
using PhantomBrigade.Combat.Components;

namespace PhantomBrigade.Overworld.Systems
{
    public static class CombatStatUtility
    {
        /// <summary>
        /// Adds source[sourceKey] into target, under targetKeyOverride when that is non-empty and
        /// otherwise under the same key; a key absent from source changes nothing. Example: source
        /// {kills: 3} and target {kills: 2} leave target kills at 5, while with override
        /// "kills_total" and no such entry, target gains kills_total 3.
        /// </summary>
        public static void TryIncrementStat(string sourceKey, Dictionary<string, float> source, Dictionary<string, float> target, string targetKeyOverride = null)
        {
            if (!source.ContainsKey(sourceKey))
                return;

            var incrementor = source[sourceKey];
            string key = string.IsNullOrEmpty(targetKeyOverride) ? sourceKey : targetKeyOverride;

            if (!target.ContainsKey(key))
                target.Add(key, incrementor);
            else
            {
                var newValue = target[key];
                newValue += incrementor;
                target[key] = newValue;
            }
        }

        public static void TryIncrementStat(string key, PersistentEntity unitPersistent, float increment)
        {
            var stats = unitPersistent.combatStats.stats;
            
            if (!stats.ContainsKey(key))
                stats.Add(key, increment);
            else
            {
                var newValue = stats[key];
                newValue += increment;
                stats[key] = newValue;
            }
        }
        
        public static void TryIncrementStat(string key, float increment)
        {
            var stats = Contexts.sharedInstance.persistent.combatStatsShared.stats;

            if (!stats.ContainsKey(key))
                stats.Add(key, increment);
            else
            {
                var newValue = stats[key];
                newValue += increment;
                stats[key] = newValue;
            }
        }

        public static void TrySetStat(string key, float value)
        {
            var stats = Contexts.sharedInstance.persistent.combatStatsShared.stats;

            if (!stats.ContainsKey(key))
                stats.Add(key, value);
            else
            {
                stats[key] = value;
            }
        }

        /// <summary>
        /// Returns 0 for a missing key, so callers cannot tell an absent stat from one stored as 0.
        /// </summary>
        public static float TryGetStat(string key, Dictionary<string, float> unitStats)
        {
            float value = 0;
            if (unitStats.ContainsKey(key))
            {
                value = unitStats[key];
            }

            return value;
        }

        public static void IncrementProjectileStat(CombatEntity projectile)
        {
            // Only projectiles that recorded a unit hit are counted.
            if (!projectile.hasUnitHit)
                return;

            UnitHit unitHit = projectile.unitHit;

            var sourceUnitPersistent = IDUtility.GetPersistentEntity(unitHit.sourcePersistentEntityId);

            // Intent depends on the shooter's side. A friendly-faction shooter hitting an entity
            // flagged friendly counts as unintended, while a non-friendly shooter hitting one
            // counts as intended; entities not flagged friendly give the reverse.
            if (CombatUIUtility.IsFactionFriendly(sourceUnitPersistent.faction.s))
            {
                if (unitHit.isCollidedEntityFriendly)
                {
                    TryIncrementStat("projectile_unintended", sourceUnitPersistent, 1);
                }
                else
                {
                    TryIncrementStat("projectile_intended", sourceUnitPersistent, 1);
                }
            }
            else
            {
                if (unitHit.isCollidedEntityFriendly)
                {
                    TryIncrementStat("projectile_intended", sourceUnitPersistent, 1);
                }
                else
                {
                    TryIncrementStat("projectile_unintended", sourceUnitPersistent, 1);
                }
            }
        }
    }
}
