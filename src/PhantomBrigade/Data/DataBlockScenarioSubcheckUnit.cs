/*
 * Describes a unit filter for scenario logic and runs it against combat units. GetFilteredUnits
 * keeps deployed, visible, intact units that pass ScenarioUtility.IsUnitMatchingCheck with this
 * instance, optionally narrowed by friendliness. It then exports the count and entities to memory
 * and the blackboard. GetFilteredUnitsWithLimit and FilterExternalUnits then pick randomly, or
 * sort, and cut the list to a limit. Every result is one of the static lists shared by all
 * instances, so the next call on any instance overwrites it; a caller who keeps results must copy
 * them. The comparers read origin position and direction from static fields, so they are only
 * meaningful inside these calls.
 */
using System.Collections.Generic;
using System.Linq;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Functions;
using PhantomBrigade.Overworld;
using UnityEngine;
using Sirenix.OdinInspector;
using PhantomBrigade.Combat.Systems;
using PhantomBrigade.Game;

namespace PhantomBrigade.Data
{
    public class DataBlockScenarioSubcheckUnit
    {
        // we must keep GC overhead of the calls related to scenario/combat calls under control

        private static List<CombatEntity> unitTargetsFiltered = new List<CombatEntity>();
        /// <summary>
        /// Output of the limited paths. It is returned to callers and cleared at the start of the
        /// next limited call.
        /// </summary>
        private static List<CombatEntity> unitTargetsSelected = new List<CombatEntity>();
        /// <summary>
        /// Pool of candidate indexes for random picks. Entries are removed when repeats are off.
        /// </summary>
        private static List<int> unitTargetsSelectedIndexes = new List<int>();
        /// <summary>
        /// Set by each filtering call and read by the comparers. Comparison delegates cannot take
        /// the origin as a parameter, so it is passed through this field.
        /// </summary>
        private static Vector3 originPositionCached = default(Vector3);
        /// <summary>
        /// Read by the dot comparers. The limited paths replace a zero vector with forward before
        /// it reaches this field.
        /// </summary>
        private static Vector3 originDirectionCached = default(Vector3);

        // scenario unit functions

        public DataBlockUnitFilterMemoryExport exportCountToMemory;
        /// <summary>
        /// With a non-empty key, GetFilteredUnits writes the full unlimited set here: all units
        /// when indexed, otherwise only the first.
        /// </summary>
        public DataBlockUnitFilterBlackboardExport exportEntitiesToBlackboard;
        public SortedDictionary<string, bool> tags;
        /// <summary> Unit name. </summary>
        public DataBlockScenarioSubcheckConstraintUnit name; // can be empty
        /// <summary>
        /// Like the other criteria fields, this is not read in this class. The whole instance is
        /// handed to IsUnitMatchingCheck.
        /// </summary>
        public DataBlockScenarioSubcheckConstraintFaction faction;

        // state data

        public DataBlockScenarioSubcheckUnitState state;
        public DataBlockScenarioSubcheckUnitAction actionPlanned;
        public DataBlockOverworldEventSubcheckBool locationOccupied;
        public DataBlockScenarioSubcheckLocationOccupied locationOccupiedUnlinked;
        public DataBlockScenarioSubcheckUnitRelativeTransform relativeTransform;

        // unit composition data

        public SortedDictionary<string, bool> blueprints; // whitelist; any match counts
        public SortedDictionary<string, bool> classes;

        // main unit stats

        public SortedDictionary<string, DataBlockOverworldEventSubcheckFloat> stats; // 'condition >= 300.0f' 'heat > 0.0f'
        public SortedDictionary<string, DataBlockOverworldEventSubcheckFloat> statsNormalized; // 'heat >= 0.5f' 'heat > 0.0f', etc.

        // combat data
        public SortedDictionary<string, bool> actionsInProgress;

        // attached functions

        public List<ICombatUnitValidationFunction> functions;

        /// <summary>
        /// Applies the same limit and sort logic as GetFilteredUnitsWithLimit to a caller-supplied
        /// list. No unit checks or exports run here, so every external unit counts as filtered.
        /// </summary>
        public List<CombatEntity> FilterExternalUnits(List<CombatEntity> unitTargetsExternal, TargetSortMode sort, int limit, bool repeats = true, Vector3 originPosition = default(Vector3), Vector3 originDirection = default(Vector3))
        {
            // Direction default of (0,0,0) has to be fixed to avoid returning no unit, due to (0,0,0) never being correct behaviour
            if (UtilityMath.RoughlyEqual(originDirection.sqrMagnitude, 0f))
            {
                originDirection = Vector3.forward;
            }

            originPositionCached = originPosition;
            originDirectionCached = originDirection;

            // FILTER BASED ON UNIT CHECKS

            unitTargetsFiltered.Clear();
            // Copying into the shared list means the sorts below reorder it, not the caller's
            // list.
            unitTargetsFiltered.AddRange(unitTargetsExternal);

            // SORTING AND LIMITING TARGETS

            unitTargetsSelected.Clear();

            int originalLength = unitTargetsExternal.Count;
            if (originalLength == 0)
            {
                return unitTargetsSelected;
            }

            // Example: five units with a limit of 0, -1 or 7 all return all five in the given
            // order. Unlike GetFilteredUnitsWithLimit, this path returns a copy held in the
            // selected list, not the filtered list.
            if (limit <= 0 || limit >= originalLength)
            {
                unitTargetsSelected.AddRange(unitTargetsFiltered);
                return unitTargetsSelected;
            }

            if (sort == TargetSortMode.Random)
            {
                unitTargetsSelectedIndexes.Clear();
                for (int i = 0; i < unitTargetsFiltered.Count; i++)
                {
                    unitTargetsSelectedIndexes.Add(i);
                }

                // GetRandomEntry returns an index value from the pool. With repeats on, the pool
                // never shrinks, so the same unit can be drawn twice. With repeats off, each drawn
                // index is removed by value, so the picks are distinct.
                for (int i = 0; i < limit; i++)
                {
                    int entryIndex = UtilityCollections.GetRandomEntry(unitTargetsSelectedIndexes);
                    unitTargetsSelected.Add(unitTargetsFiltered[entryIndex]);

                    if (!repeats)
                    {
                        unitTargetsSelectedIndexes.Remove(entryIndex);
                        if (unitTargetsSelectedIndexes.Count == 0)
                            break;
                    }
                }
            }
            else
            {
                // Any other sort mode keeps the current order.
                if (sort == TargetSortMode.Distance)
                {
                    unitTargetsFiltered.Sort(CompareUnitsByDistance);
                }
                else if (sort == TargetSortMode.DistanceInv)
                {
                    unitTargetsFiltered.Sort(CompareUnitsByDistanceInv);
                }
                else if (sort == TargetSortMode.Dot)
                {
                    unitTargetsFiltered.Sort(CompareUnitsByDot);
                }
                else if (sort == TargetSortMode.DotInv)
                {
                    unitTargetsFiltered.Sort(CompareUnitsByDotInv);
                }

                for (int i = 0; i < limit; i++)
                {
                    // With repeats on, index 0 is used every time, so the result is the first
                    // sorted unit repeated limit times. For example, Distance with a limit of 3
                    // gives the nearest unit three times. With repeats off, the first limit
                    // entries are taken.
                    int repeatIndex = repeats ? 0 : i;
                    unitTargetsSelected.Add(unitTargetsFiltered[repeatIndex]);
                }
            }

            return unitTargetsSelected;
        }

        /// <summary>
        /// Retrieves a list of appropriate units within the specified parameters.
        /// </summary>
        /// <param name="sort">Sorting method for unit targets</param>
        /// <param name="limit">Target unit count limit</param> 
        /// <param name="repeats">Determines if targets can repeat when limit is in use or not, if set to true will return same target repeatedly</param>
        public List<CombatEntity> GetFilteredUnitsWithLimit(TargetSortMode sort, int limit, bool repeats = true, Vector3 originPosition = default(Vector3), Vector3 originDirection = default(Vector3), int desiredFactionOverride = -1)
        {
            // A zero direction gives equal dot values for every unit, so forward is used instead.
            if (UtilityMath.RoughlyEqual(originDirection.sqrMagnitude, 0f))
            {
                originDirection = Vector3.forward;
            }

            // Fills the filtered list and runs the memory and blackboard exports on the full set,
            // before any limit applies.
            GetFilteredUnits(originPosition, originDirection, desiredFactionOverride);
            unitTargetsSelected.Clear();

            int originalLength = unitTargetsFiltered.Count;
            if (originalLength == 0)
            {
                return unitTargetsSelected;
            }
            
            // If no limit set or limit greater than or equal to original length of targets return entire list
            if (limit <= 0 || limit >= originalLength)
            {
                // This returns the shared filtered list itself rather than the selected list.
                // Which static list a caller receives therefore depends on the limit.
                return unitTargetsFiltered;
            }

            if (sort == TargetSortMode.Random)
            {
                unitTargetsSelectedIndexes.Clear();
                for (int i = 0; i < unitTargetsFiltered.Count; i++)
                {
                    unitTargetsSelectedIndexes.Add(i);
                }
                
                for (int i = 0; i < limit; i++)
                {
                    // Picks a random position in the pool and, without repeats, removes by
                    // position. Example: with four units, a limit of 2 and repeats off, the pool
                    // {0,1,2,3} shrinks to three entries after the first pick, so the second pick
                    // differs.
                    int rng = UnityEngine.Random.Range(0, unitTargetsSelectedIndexes.Count);
                    int entryIndex = unitTargetsSelectedIndexes[rng];
                    unitTargetsSelected.Add(unitTargetsFiltered[entryIndex]);

                    if (!repeats)
                    {
                        unitTargetsSelectedIndexes.RemoveAt(rng);
                        if (unitTargetsSelectedIndexes.Count == 0)
                            break;
                    }
                }
            }
            else
            {
                // These sorts reorder the shared filtered list in place, so the list returned by
                // an earlier GetFilteredUnits call changes order too.
                if (sort == TargetSortMode.Distance)
                {
                    unitTargetsFiltered.Sort(CompareUnitsByDistance);
                }
                else if (sort == TargetSortMode.DistanceInv)
                {
                    unitTargetsFiltered.Sort(CompareUnitsByDistanceInv);
                }
                else if (sort == TargetSortMode.Dot)
                {
                    unitTargetsFiltered.Sort(CompareUnitsByDot);
                }
                else if (sort == TargetSortMode.DotInv)
                {
                    unitTargetsFiltered.Sort(CompareUnitsByDotInv);
                }
                
                // Same repeat rule as in FilterExternalUnits: repeats on duplicates the first
                // sorted unit.
                for (int i = 0; i < limit; i++)
                {
                    int repeatIndex = repeats ? 0 : i;
                    unitTargetsSelected.Add(unitTargetsFiltered[repeatIndex]);
                }
            }

            return unitTargetsSelected;
        }

        /// <summary>
        /// Negating the result reverses the order, so the farthest units come first.
        /// </summary>
        private int CompareUnitsByDistanceInv(CombatEntity a, CombatEntity b)
        {
            return -CompareUnitsByDistance(a, b);
        }
        
        /// <summary>
        /// Orders by squared distance from the cached origin, nearest first. Squared values keep
        /// the same order as true distances without a square root. A null unit, or one without a
        /// position, counts as distance 0 and sorts among the nearest.
        /// </summary>
        private int CompareUnitsByDistance(CombatEntity a, CombatEntity b)
        {
            float aDistSq = 0f;
            float bDistSq = 0f;

            if (a != null && a.hasPosition)
            {
                aDistSq = Vector3.SqrMagnitude(a.position.v - originPositionCached);
            }

            if (b != null && b.hasPosition)
            {
                bDistSq = Vector3.SqrMagnitude(b.position.v - originPositionCached);
            }

            return aDistSq.CompareTo(bDistSq);
        }

        /// <summary>
        /// Reverses CompareUnitsByDot, so the units least aligned with the direction come first.
        /// </summary>
        private int CompareUnitsByDotInv(CombatEntity a, CombatEntity b)
        {
            return -CompareUnitsByDot(a, b);
        }

        /// <summary>
        /// Orders by alignment with the cached direction, most aligned first; b is compared to a,
        /// so a higher dot sorts earlier. Example with a forward direction: a unit straight ahead
        /// scores 1, one to the side 0, one behind -1. A unit without a position scores -1. A unit
        /// exactly at the origin normalizes to a zero vector and scores 0.
        /// </summary>
        private int CompareUnitsByDot(CombatEntity a, CombatEntity b)
        {
            float aDot = -1f;
            float bDot = -1f;

            if (a != null && a.hasPosition)
            {
                aDot = Vector3.Dot((a.position.v - originPositionCached).normalized, originDirectionCached);
            }

            if (b != null && b.hasPosition)
            {
                bDot = Vector3.Dot((b.position.v - originPositionCached).normalized, originDirectionCached);
            }

            return bDot.CompareTo(aDot);
        }
        
        /// <summary>
        /// Retrieves a random appropriate unit within the specified parameters.
        /// </summary>
        public CombatEntity GetFilteredUnitRandom(Vector3 originPosition = default(Vector3), Vector3 originDirection = default(Vector3), int desiredFactionOverride = -1)
        {
            // Runs the exports like every filter call. The direction here is not replaced when
            // zero.
            GetFilteredUnits(originPosition, originDirection, desiredFactionOverride);

            if (unitTargetsFiltered == null || unitTargetsFiltered.Count == 0)
            {
                return null;
            }

            return UtilityCollections.GetRandomEntry(unitTargetsFiltered);
        }

        /// <summary>
        /// Outside the combat game state, the list is only cleared. The exports below still run,
        /// for example writing a count of 0.
        /// </summary>
        public List<CombatEntity> GetFilteredUnits(Vector3 originPosition = default(Vector3), Vector3 originDirection = default(Vector3), int desiredFactionOverride = -1)
        {
            originPositionCached = originPosition;
            originDirectionCached = originDirection;

            unitTargetsFiltered.Clear();

            if (IDUtility.IsGameState("combat"))
            {
                List<PersistentEntity> combatUnits = ScenarioUtility.GetCombatParticipantUnits();
                
                bool factionOverrideActive = desiredFactionOverride >= 0;
                // An override of 1 keeps only friendly units, and 0 keeps only non-friendly ones.
                // Any negative value disables the override. Other positive values, such as 2, also
                // activate it and keep only non-friendly units.
                bool targetFactionIsFriendly = desiredFactionOverride == 1; // 1 aka player is allied, 0 is enemy

                foreach (PersistentEntity unitPersistent in combatUnits)
                {
                    // Persistent-side checks reject hidden, undeployed, destroyed and wrecked
                    // units before the combat entity is looked up.
                    if (unitPersistent != null && 
                        !unitPersistent.isHidden && 
                        unitPersistent.isUnitDeployed &&
                        !unitPersistent.isDestroyed &&
                        !unitPersistent.isWrecked
                        )
                    {
                        CombatEntity unitCombat = IDUtility.GetLinkedCombatEntity(unitPersistent);
                        
                        if (unitCombat != null)
                        {
                            // Combat-side checks: the entity must carry the unit tag, must not be
                            // hidden and must have a position. Then the full criteria check runs
                            // with this instance and the origin.
                            if (unitCombat.isUnitTag && 
                                !unitCombat.isHidden && 
                                unitCombat.hasPosition &&
                                ScenarioUtility.IsUnitMatchingCheck(unitPersistent, unitCombat, this, true, true, false, null, null, originPosition, originDirection)
                                )
                            {
                                if (!factionOverrideActive)
                                {
                                    unitTargetsFiltered.Add(unitCombat);
                                }
                                else
                                {
                                    bool targetIsFriendly = CombatUIUtility.IsUnitFriendly(unitCombat);
                                    if (targetIsFriendly == targetFactionIsFriendly)
                                    {
                                        unitTargetsFiltered.Add(unitCombat);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // UNIT COUNT EXPORT

            if(exportCountToMemory != null && !string.IsNullOrEmpty(exportCountToMemory.key))
            {
                // Stored as a float on the player base, even when the count is zero.
                OverworldUtility.SetMemoryFloat(IDUtility.playerBasePersistent, exportCountToMemory.key, unitTargetsFiltered.Count);
            }

            if(exportEntitiesToBlackboard != null && !string.IsNullOrEmpty(exportEntitiesToBlackboard.key))
            {
                string keyBlackboard = exportEntitiesToBlackboard.key;

                if (exportEntitiesToBlackboard.indexed)
                {
                    ScenarioUtility.SaveEntitiesToGlobalBlackboard(keyBlackboard, unitTargetsFiltered);
                }
                else
                {
                    // When not indexed, only the first unit is saved, or null when the list is
                    // empty.
                    ScenarioUtility.SaveEntityToGlobalBlackboard(keyBlackboard, unitTargetsFiltered.FirstOrDefault());
                }
            }

            // The shared static list itself is returned, not a copy.
            return unitTargetsFiltered;
        }
    }
}
