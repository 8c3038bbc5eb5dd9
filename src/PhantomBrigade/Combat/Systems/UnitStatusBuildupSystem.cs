/*
 * Decays status buildups on combat units each time simulation time changes. For each visible,
 * non-destroyed unit with buildups, every entry with a positive decay rate loses rate times the
 * simulation delta. Entries that stay positive are rebuilt with the new amount, and the rest are
 * removed. Changes are gathered in two static scratch collections during enumeration and applied
 * afterwards. The component is then replaced and the status overlay refreshed.
 */
using System.Collections.Generic;

using Entitas;

using UnityEngine;

using PhantomBrigade.Data;

namespace PhantomBrigade.Combat.Systems
{
    public class UnitStatusBuildupSystem : ReactiveSystem<CombatEntity>
    {
        readonly IGroup<CombatEntity> unitBuildupGroup;
        readonly CombatContext combat;

        readonly List<CombatEntity> unitBuffer = new List<CombatEntity>();
        /// <summary>
        /// Static scratch buffers shared by all instances. Each is cleared the first time a given
        /// unit needs it, and the per-unit flags keep entries left from a previous unit from being
        /// applied.
        /// </summary>
        private static System.Collections.Generic.List<string> keysRemoved = new List<string>();
        private static System.Collections.Generic.Dictionary<string, PhantomBrigade.Combat.Components.UnitStatusBuildup> buildupReplacements
            = new System.Collections.Generic.Dictionary<string, PhantomBrigade.Combat.Components.UnitStatusBuildup>();

        public UnitStatusBuildupSystem(Contexts contexts) : base(contexts.combat)
        {
            combat = contexts.combat;

            unitBuildupGroup = combat.GetGroup(CombatMatcher.AllOf(
                CombatMatcher.UnitTag,
                CombatMatcher.UnitStatusBuildups
            ));
        }

        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
        {
            return context.CreateCollector(CombatMatcher.SimulationTime);
        }

        protected override bool Filter(CombatEntity entity)
        {
            return entity.hasSimulationTime;
        }

        protected override void Execute(List<CombatEntity> entities)
        {
            float simulationTime = combat.simulationTime.f;
            float simulationDeltaTime = combat.simulationDeltaTime.f;
            // Deltas below 0.0001 count as no step, so frames where time did not move do no decay.
            bool simulationStep = simulationDeltaTime >= 0.0001f;

            // GetEntities refills the reused buffer instead of allocating a new list.
            var entitiesUnits = unitBuildupGroup.GetEntities(unitBuffer);
            bool log = DataShortcuts.sim.logCombatUnitStatus;

            for (int i = 0; i < entitiesUnits.Count; i++)
            {
                var entity = entitiesUnits[i];

                if (entity.isDestroyed)
                    continue;
                
                if (entity.isHidden)
                {
                    continue;
                }

                var buildups = entity.unitStatusBuildups.s;

                if (buildups == null || buildups.Count == 0)
                    continue;

                bool modified = false;
                bool containerCreated = false;
                bool removedKeysCreated = false;
                bool decayOccurred = false;

                foreach(var kvp in buildups)
                {
                    var statusID = kvp.Key;
                    var buildup = kvp.Value;

                    var dataStatus = buildup.definition;
                    float amount = buildup.amount;
                    float decayRate = buildup.decayRate;
                    float threshold = buildup.applicationThreshold;

                    if (decayRate > 0f)
                    {
                        // Set for any positive decay rate, even on frames without a step, so the
                        // overlay refresh below runs whenever a decaying buildup exists.
                        decayOccurred = true;

                        if (simulationStep)
                        {
                            // Example: amount 10, rate 2 and delta 0.5 leave 9, and the entry is
                            // rebuilt. An amount of 0.5 would reach -0.5 and be removed.
                            amount -= decayRate * simulationDeltaTime;

                            if (amount > 0f)
                            {
                                // The entry is rebuilt rather than edited, keeping its definition,
                                // rate, threshold and start time and changing only the amount.
                                buildup = new PhantomBrigade.Combat.Components.UnitStatusBuildup(dataStatus, amount, decayRate, threshold, buildup.timeOnStartUnscaled);

                                if (!containerCreated)
                                {
                                    containerCreated = true;
                                    buildupReplacements.Clear();
                                }

                                // Each key appears once per enumeration, so Add cannot meet a
                                // duplicate within one unit.
                                buildupReplacements.Add(statusID, buildup);
                            }
                            else
                            {
                                if (!removedKeysCreated)
                                {
                                    removedKeysCreated = true;
                                    keysRemoved.Clear();
                                }
                                keysRemoved.Add(statusID);

                                if (log)
                                {
                                    PersistentEntity persistentEntity = IDUtility.GetLinkedPersistentEntity(entity);
                                    Debug.Log("UST | Unit " + IDUtility.ToLog(persistentEntity) + " status buildup " + statusID + " has dropped to 0 and was removed");
                                }
                            }
                        }
                    }
                }

                // Modification has to be delayed due to execution of foreach above

                if (containerCreated)
                {
                    foreach (var kvp in buildupReplacements)
                    {
                        // Assigning through the indexer overwrites the existing entry for that
                        // status.
                        buildups[kvp.Key] = kvp.Value;
                    }
                }

                if (removedKeysCreated)
                {
                    for (int j = 0, n = keysRemoved.Count; j < n; j++)
                    {
                        buildups.Remove(keysRemoved[j]);
                    }
                }
                    
                // Replaced with the same dictionary each time a unit with buildups is processed,
                // which still signals a component change to reactive collectors.
                entity.ReplaceUnitStatusBuildups(buildups);

                if (decayOccurred)
                {
                    CIHelperOverlays.OnUnitStatusChange(entity, false);
                }
            }
        }
    }
}
