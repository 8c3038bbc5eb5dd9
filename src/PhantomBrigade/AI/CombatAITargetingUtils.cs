/*
 * Scores enemy units as targets for an AI unit. GatherTargets fills a reusable list of TargetInfo,
 * one entry per eligible enemy, with stats of the enemy alone; FillRelationshipStats adds stats
 * that depend on the AI unit, such as distance, range falloff and line of sight. GetBestTarget
 * weights each entry's stats with a TargetingProfile's coefficients and picks the highest sum.
 * Stats and coefficients share StatType as their index, and entries whose combat id is invalid
 * mark unused slots.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using PhantomBrigade.Data;

namespace PhantomBrigade.AI
{
    public static class CombatAITargetingUtils
    {
        /// <summary>
        /// Each value's position is its index into TargetInfo.stats and
        /// TargetingProfile.coefficients, so reordering members shifts what every stored
        /// coefficient weights.
        /// </summary>
        public enum StatType
        {
            CurrentHP,
            MaxHP,
            CurrentHPNormalized,
            MinCriticalHPNormalized,
            Speed,
            TargetedCount,
            Random,
            Distance,
            PrimaryAttackFalloff,
            SecondaryAttackFalloff,
            AnyAttackFalloff,
            LineOfSight,

            /// <summary>
            /// Not a stat: gives the length of the stats array that GatherTargets allocates.
            /// </summary>
            Count
        }

        public class TargetInfo
        {
            public int combatId;
            public string name;

            public float[] stats;
            public float lastUtility;

            public Vector2 primaryRange;
            public Vector2 secondaryRange;

            /// <summary>
            /// Copies the stats array into a new one so later writes to either object do not reach
            /// the other; the Vector2 ranges copy by value.
            /// </summary>
            public TargetInfo Clone()
            {
                var clonedStats = new float[stats.Length];
                Array.Copy(stats, clonedStats, clonedStats.Length);
                var result = new TargetInfo
                {
                    combatId = combatId,
                    name = name,
                    stats = clonedStats,
                    lastUtility = lastUtility,
                    primaryRange = primaryRange,
                    secondaryRange = secondaryRange
                };
                return result;
            }
        }

        /// <summary>
        /// coefficients align with StatType; GetBestTarget uses only as many as both arrays hold,
        /// so a shorter array leaves trailing stats unweighted.
        /// </summary>
        public class TargetingProfile
        {
            public int priority;
            public float[] coefficients;
        }

        /// <summary>
        /// Writes health figures from AIUtility.GetHealthInfo and the combat entity's current
        /// movement speed into the entry.
        /// </summary>
        private static void FillIndividualStats(PersistentEntity persistentUnit, CombatEntity combatEnt, TargetInfo targetInfo)
        {
            var healthInfo = AIUtility.GetHealthInfo(persistentUnit);
            targetInfo.stats[(int) StatType.CurrentHP] = healthInfo.currentHealth;
            targetInfo.stats[(int) StatType.MaxHP] = healthInfo.currentHealthMax;
            targetInfo.stats[(int) StatType.CurrentHPNormalized] = healthInfo.currentHealthNormalized;
            targetInfo.stats[(int) StatType.MinCriticalHPNormalized] = healthInfo.minCriticalHealthNormalized;
            targetInfo.stats[(int) StatType.Speed] = combatEnt.movementSpeedCurrent.f;
        }

        /// <summary>
        /// Adds stats that depend on the AI unit to an entry filled by GatherTargets, so it must
        /// run after that call.
        /// </summary>
        public static void FillRelationshipStats(AIEntity aiEntity, TargetInfo targetInfo)
        {
            // Set before the early returns, so a missing AI or target combat entity still leaves a
            // fresh random value while the other relationship stats keep their zeros.
            targetInfo.stats[(int) StatType.Random] = UnityEngine.Random.Range(0.0f, 1.0f);

            var aiCombatEnt = IDUtility.GetCombatEntity(aiEntity.contextLinkCombat.id);
            if(aiCombatEnt == null)
            {
                return;
            }

            var tgtCombatEnt = IDUtility.GetCombatEntity(targetInfo.combatId);
            if(tgtCombatEnt == null)
            {
                return;
            }

            float distance = (tgtCombatEnt.position.v - aiCombatEnt.position.v).magnitude;
            targetInfo.stats[(int) StatType.Distance] = distance;

            // Falloff is 1 inside the estimated range and decays as exp(-overshoot /
            // weaponRangeFalloff) outside it. Example: max 100, distance 120 and a constant of 10
            // give exp(-2), about 0.135; the same applies below min.
            float distanceFalloffConstant = DataShortcuts.ai.weaponRangeFalloff;

            if (aiEntity.hasEstimatedPrimaryRange)
            {
                var primaryRange = aiEntity.estimatedPrimaryRange;

                float primaryFalloff = 0.0f;
                if (distance > primaryRange.max)
                {
                    primaryFalloff = Mathf.Exp(-(distance - primaryRange.max) / distanceFalloffConstant);
                }
                else if (distance < primaryRange.min)
                {
                    primaryFalloff = Mathf.Exp(-(primaryRange.min - distance) / distanceFalloffConstant);
                }
                else
                {
                    primaryFalloff = 1.0f;
                }
                targetInfo.stats[(int) StatType.PrimaryAttackFalloff] = primaryFalloff;
            }
            else
            {
                // An AI entity without an estimated primary range gets 0, so it adds nothing under
                // any coefficient.
                targetInfo.stats[(int) StatType.PrimaryAttackFalloff] = 0.0f;
            }

            if (aiEntity.hasEstimatedSecondaryRange)
            {
                var secondaryRange = aiEntity.estimatedSecondaryRange;

                float secondaryFalloff = 0.0f;
                if (distance > secondaryRange.max)
                {
                    secondaryFalloff = Mathf.Exp(-(distance - secondaryRange.max) / distanceFalloffConstant);
                }
                else if (distance < secondaryRange.min)
                {
                    secondaryFalloff = Mathf.Exp(-(secondaryRange.min - distance) / distanceFalloffConstant);
                }
                else
                {
                    secondaryFalloff = 1.0f;
                }

                targetInfo.stats[(int) StatType.SecondaryAttackFalloff] = secondaryFalloff;
            }
            else
            {
                targetInfo.stats[(int) StatType.SecondaryAttackFalloff] = 0.0f;
            }

            // AnyAttackFalloff takes whichever weapon range fits the distance better.
            targetInfo.stats[(int) StatType.AnyAttackFalloff] = Mathf.Max(
                targetInfo.stats[(int) StatType.PrimaryAttackFalloff],
                targetInfo.stats[(int) StatType.SecondaryAttackFalloff]);

            var fromCenterOffset = UnitUtilities.OffsetUsingCenter(aiCombatEnt.position.v, aiCombatEnt);
            var toCenterOffset = UnitUtilities.OffsetUsingCenter(tgtCombatEnt.position.v, tgtCombatEnt);
            // Physics.Linecast returns true when an environment collider lies between the two unit
            // centers, so the stat is -1 when blocked and 1 when the line is clear.
            bool hasLOS = Physics.Linecast(fromCenterOffset, toCenterOffset, LayerMasks.environmentMask);
            targetInfo.stats[(int) StatType.LineOfSight] = hasLOS ? -1f : 1f;
        }

        /// <summary>
        /// Refills targetList from enemies of the given faction while reusing its TargetInfo
        /// objects. Every entry is first marked invalid, so slots beyond the number of eligible
        /// enemies are skipped by GetBestTarget. An enemy counts only if functional, linked to a
        /// unit-tagged combat entity that is neither hidden nor destroyed, and piloted by someone
        /// not deceased, knocked out or ejected.
        /// </summary>
        public static void GatherTargets(string enemyFaction, List<TargetInfo> targetList)
        {
            foreach (var targetInfo in targetList)
                targetInfo.combatId = IDUtility.invalidID;

            var targetPool = Contexts.sharedInstance.persistent.GetEntitiesWithFaction(enemyFaction);
            // With no enemies every entry stays invalid.
            if (targetPool == null || targetPool.Count == 0)
                return;

            int targetListCursor = 0;

            foreach (var tgtPersistentEnt in targetPool)
            {
                if (!tgtPersistentEnt.isFunctional)
                    continue;

                var tgtCombatEnt = IDUtility.GetLinkedCombatEntity(tgtPersistentEnt);
                if (tgtCombatEnt == null)
                    continue;

                if (!tgtCombatEnt.isUnitTag || tgtCombatEnt.isHidden || tgtCombatEnt.isDestroyed)
                    continue;

                var tgtPilotEnt = IDUtility.GetLinkedPilot(tgtPersistentEnt);
                if (tgtPilotEnt == null)
                    continue;

                if (tgtPilotEnt.isDeceased || tgtPilotEnt.isKnockedOut || tgtPilotEnt.isEjected)
                    continue;

                // Grows the list only when eligible enemies outnumber existing entries; the cursor
                // then indexes the entry to overwrite.
                if (targetList.Count <= targetListCursor)
                {
                    targetList.Add(new TargetInfo
                    {
                        combatId = tgtCombatEnt.id.id,
                        stats = new float[(int) StatType.Count]
                    });
                }

                var targetInfo = targetList[targetListCursor];

                targetInfo.combatId = tgtCombatEnt.id.id;
                targetInfo.name = IDUtility.ToLog(tgtPersistentEnt);

                // Clears values left from whichever target used this entry before, including
                // relationship stats.
                for (int i = 0; i < targetInfo.stats.Length; ++i)
                {
                    targetInfo.stats[i] = 0.0f;
                }
                FillIndividualStats(tgtPersistentEnt, tgtCombatEnt, targetInfo);

                ++targetListCursor;
            }
        }

        /// <summary>
        /// Scores each valid entry as the sum of stats[i] * coefficients[i] and stores it in
        /// lastUtility. Example: coefficients -1 for CurrentHPNormalized and -0.01 for Distance
        /// rate a target at 0.5 and 100 as -1.5 and one at 0.8 and 40 as -1.2, so the second wins.
        /// Returns null when no entry is valid.
        /// </summary>
        public static TargetInfo GetBestTarget(List<TargetInfo> targetList, TargetingProfile profile)
        {
            TargetInfo bestTarget = null;
            var maxUtility = float.MinValue;

            foreach (var candidate in targetList)
            {
                if (!IDUtility.IsCombatIDValid(candidate.combatId))
                    continue;

                float utility = 0;
                var statCount = Mathf.Min(candidate.stats.Length, profile.coefficients.Length);
                for (int i = 0; i < statCount; ++i)
                    utility += candidate.stats[i] * profile.coefficients[i];

                candidate.lastUtility = utility;

                // The >= comparison lets a later entry with an equal score replace the earlier
                // one.
                if (utility >= maxUtility)
                {
                    bestTarget = candidate;
                    maxUtility = utility;
                }
            }

            return bestTarget;
        }
    }
}
