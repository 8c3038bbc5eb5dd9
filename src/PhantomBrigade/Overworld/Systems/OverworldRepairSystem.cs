/*
 * Spends the player base's repair resource to restore normalized effective HP on units attached to
 * the base, on each enabled simulation time change. Execute reads the base's job, speed and drain
 * stats and scales them by global settings and difficulty. It then walks all unit-tagged
 * persistent entities in group order, repairing at most the job count of units while the stockpile
 * stays positive. Repaired units notify the roster UI, and units reaching full eHP run squad
 * checks and request a combat readiness check. Afterwards parts are refreshed, the reduced
 * stockpile is written back unless unlimited repair mode is on, and an empty-pool sound and
 * achievement fire when the pool has run out.
 */
using System.Collections.Generic;
using UnityEngine;
using Entitas;
using PhantomBrigade.Data;
using PhantomBrigade.Game;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldRepairSystem : ReactiveSystem<OverworldEntity>
    {
        /// <summary>
        /// Keeps the completion sound to at most one play per tick; it is cleared near the start of
        /// Execute, after the early-exit checks.
        /// </summary>
        private bool audioTriggeredRepairCompletion;
        /// <summary>
        /// Set when the empty sound plays and cleared only on a tick that ends with stock above
        /// zero, so the sound plays once per depletion rather than on every tick.
        /// </summary>
        private bool audioTriggeredRepairEmpty;
        /// <summary>
        /// Nothing in this class resets it, so the achievement unlock is attempted at most once per
        /// system instance.
        /// </summary>
        private bool repairJuiceAchievementTriggered;

        static List<EquipmentEntity> partsFiltered = new List<EquipmentEntity>();
        /// <summary>
        /// Static buffer reused on every tick to read the unit group without allocating, shared by
        /// all instances.
        /// </summary>
        static List<PersistentEntity> unitBuffer = new List<PersistentEntity>();
        private readonly IGroup<PersistentEntity> unitsGroup = Contexts.sharedInstance.persistent.GetGroup(PersistentMatcher.UnitTag);

        public OverworldRepairSystem(Contexts contexts) : base(contexts.overworld) { }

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
            // Get player base; only it has repair stats
            PersistentEntity base_p = IDUtility.playerBasePersistent;
            if (base_p == null) return;

            // Get repair stats
            int repairJobs = BasePartUtility.GetBaseStatAsInt("unit_repair_jobs");
            // With no job slots the base repairs nothing and spends nothing.
            if (repairJobs <= 0) return;

            // Get delta
            float simulationDeltaTime = Contexts.sharedInstance.overworld.simulationDeltaTime.f;
            if (simulationDeltaTime <= 0f) return;

            // Get extra player stats
            float repairCostBase = BasePartUtility.GetBaseStat("unit_repair_resource_drain");
            float repairCostRateGlobal = DataShortcuts.sim.repairResourceDrainRate;
            float repairCostModified = repairCostBase * repairCostRateGlobal;
            repairCostModified *= DifficultyUtility.GetMultiplier("overworld_rate_res_repair");
            float repairRateBase = BasePartUtility.GetBaseStat("unit_repair_speed");
            float repairRateGlobal = DataShortcuts.sim.repairRate;
            float repairRateModified = repairRateBase * repairRateGlobal;
            if (repairRateModified <= 0f) return;

            // Since this combines with main simulation call, need to reset this first
            audioTriggeredRepairCompletion = false;

            // Get available pool of resources
            float resourceStockpile = EquipmentUtility.GetResourceInInventory(base_p, "repair_juice");
            bool resourceAvailableAtStart = resourceStockpile > 0f;

            OverworldContext overworld = Contexts.sharedInstance.overworld;
            DataContainerMovementMode movementMode = overworld.hasActiveMovementMode ? DataMultiLinker<DataContainerMovementMode>.GetEntry(overworld.activeMovementMode.key) : null;
            // Movement modes flagged with haltBaseActions stop repairs, so no unit completes
            // repair while they are active.
            bool haltBaseActions = movementMode?.haltBaseActions ?? false;

            // Get all units
            List<PersistentEntity> units = unitsGroup.GetEntities(unitBuffer);

            int repairJobsConducted = 0;
            int unitsFullyRepaired = 0;
            for (int i = 0, c = units.Count; i < c; i++)
            {
                PersistentEntity p = units[i];

                if (!p.hasEntityLinkPersistentParent) continue;
                // Only units whose persistent parent is the player base are repaired; units
                // attached anywhere else are skipped.
                if (p.entityLinkPersistentParent.persistentID != base_p.id.id) continue;
                if (p.isWrecked || p.isUnitSalvageable) continue;
                if (!p.hasRepairStatus) continue;

                bool unitPaused = p.repairStatus.paused;
                // A slot is used only when a repair actually happens, so paused units and units at
                // full eHP do not take one; the first eligible units in group order fill the
                // slots.
                bool unitRepairable = repairJobsConducted < repairJobs && p.repairStatus.ehpNormalized < 1f;
                bool unitRepairCompleted = false;
                if (resourceAvailableAtStart && !unitPaused && unitRepairable && !haltBaseActions)
                {
                    float ehp = p.repairStatus.ehpNormalized;
                    float ehpDeficit = Mathf.Clamp01(1f - ehp);

                    // Get max amount of eHP the unit could be repaired for in this tick
                    float ehpRepairCap = simulationDeltaTime * repairRateModified;
                    // Example: delta 0.5 and a modified rate of 0.2 give a cap of 0.1; a unit at
                    // 0.95 has a deficit of 0.05, so it repairs 0.05 and reaches 1.
                    float ehpRepaired = Mathf.Min(ehpDeficit, ehpRepairCap);

                    // Get equivalent cost for the repair amount
                    float equivalentCostRatio = (ehpRepaired / ehpRepairCap) * simulationDeltaTime;
                    float equivalentCost = equivalentCostRatio * repairCostModified;

                    // Deduct the cost
                    resourceStockpile -= equivalentCost;
                    // Re-evaluated after each deduction, so once the pool is spent, later units in
                    // the same tick are skipped. The check comes before the deduction, so the unit
                    // that empties the pool is still repaired in full.
                    resourceAvailableAtStart = resourceStockpile > 0f;

                    // Get modified eHP
                    float ehpModified = Mathf.Clamp01(ehp + ehpRepaired);

                    // Apply repair
                    p.ReplaceRepairStatus(false, ehpModified);
                    unitRepairCompleted = ehpModified >= 1f;
                    // Counted as a job only for units below full eHP, since units already at full
                    // eHP are not repairable.
                    repairJobsConducted += 1;
                    CIViewOverworldRoster.ins.OnUnitStateChange(p.id.id);
                }

                // Handle full repair on the unit
                if (unitRepairCompleted)
                {
                    unitsFullyRepaired += 1;

                    if (!audioTriggeredRepairCompletion)
                    {
                        audioTriggeredRepairCompletion = true;
                        AudioUtility.CreateAudioEvent(AudioEventUIOverworld.UIMapRepairComplete);
                    }

                    // Runs only on the tick the unit reaches full eHP.
                    SquadValidation.RunUnitChecks(p);
                    Contexts.sharedInstance.persistent.isPlayerCombatReadinessChecked = true;
                }
            }

            // Apply repairs to blueprint
            if (repairJobsConducted > 0)
            {
                // Runs once per tick after the loop, and only if at least one unit was repaired.
                EquipmentUtility.RefreshUnitPartsFromRepair();
            }

            // Deduct the used up resources
            if (repairJobsConducted > 0 && !DataShortcuts.sim.unlimitedRepairMode)
            {
                // In unlimited repair mode the reduced local stockpile is discarded, so the
                // inventory stays unchanged while repairs still proceed.
                EquipmentUtility.SetResourceInInventory(base_p, "repair_juice", resourceStockpile);
            }

            // At this point the flag reflects the stockpile after this tick's deductions, or the
            // starting stock if nothing was repaired.
            if (!resourceAvailableAtStart)
            {
                if (!audioTriggeredRepairEmpty)
                {
                    audioTriggeredRepairEmpty = true;
                    AudioUtility.CreateAudioEvent(AudioEventUIOverworld.UIMapRepairEmpty);
                }

                if (!repairJuiceAchievementTriggered)
                {
                    repairJuiceAchievementTriggered = true;
                    AchievementHelper.UnlockAchievement("no_gel");
                }
            }
            else
            {
                audioTriggeredRepairEmpty = false;
            }
        }
    }
}
