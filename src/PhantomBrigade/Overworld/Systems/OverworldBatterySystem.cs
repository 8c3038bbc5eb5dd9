/*
 * Drains or recharges the player base's battery each time the overworld simulation time changes.
 * The rate comes from the active movement mode's moving or stationary energy stat, picked by
 * whether the base has a path. A negative rate drains the battery, scaled by difficulty, and
 * stamps the time of last use. A positive rate recharges only after a delay since that stamp. An
 * empty battery or a deployed base forces the normal movement mode ability, and the hotbar is
 * refreshed at the end.
 */
using Entitas;
using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldBatterySystem : ReactiveSystem<OverworldEntity>
    {
        private readonly OverworldContext overworld;
        
        public OverworldBatterySystem(Contexts context) : base(context.overworld)
        {
            overworld = context.overworld;
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context) 
        {
            return context.CreateCollector(OverworldMatcher.SimulationTime);
        }
        
        protected override bool Filter(OverworldEntity entity) 
        {
            return entity.hasSimulationTime;
        }
        
        protected override void Execute(List<OverworldEntity> entities) 
        {
	        if (!IDUtility.IsGameLoaded())
		        return;
		        
	        if (!overworld.hasSimulationTime || !overworld.hasActiveMovementMode)
		        return;
		        
	        var basePersistent = IDUtility.playerBasePersistent;
	        var baseOverworld = IDUtility.playerBaseOverworld;

	        if (basePersistent == null || baseOverworld == null)
		        return;

	        // simulationTime serves as an absolute timestamp for the recharge delay, while
	        // simulationDeltaTime scales the change made in each step.
	        float deltaTime = overworld.simulationTime.f;
	        float deltaTime2 = overworld.simulationDeltaTime.f;
	        
	        var movementModeData = Data.DataMultiLinker<Data.DataContainerMovementMode>.GetEntry(overworld.activeMovementMode.key, false);
	        if (movementModeData == null)
		        return;

	        float capacity = EquipmentUtility.GetResourceLimit("battery");
	        float value = EquipmentUtility.GetResourceInInventory(basePersistent, "battery");
	        float rate = 0f;

	        if (baseOverworld.hasPath)
	        {
		        rate = BasePartUtility.GetBaseStat(movementModeData.statEnergyChangeMoving);
	        }
	        else
	        {
				rate = BasePartUtility.GetBaseStat(movementModeData.statEnergyChangeStationary);
	        }

	        // Unlimited mode pins the battery at capacity and skips both draining and recharging.
	        if (Data.DataShortcuts.sim.unlimitedBatteryMode == true)
	        {
				value = capacity;
				EquipmentUtility.SetResourceInInventory(basePersistent, "battery", capacity, false);
	        }
	        else if (rate < 0f)
	        {
				float rateValue = -rate; // expressed as positive value for measuring usage
				rateValue *= Data.DifficultyUtility.GetMultiplier("overworld_rate_res_battery");
				// Example: a rate of -2 with a multiplier of 1.5 and a step of 0.5 removes 1.5, so
				// a value of 1 becomes 0 rather than -0.5.
				value = Mathf.Max(0f, value - deltaTime2 * rateValue);
				EquipmentUtility.SetResourceInInventory(basePersistent, "battery", value, false);
				basePersistent.ReplaceBatteryLastUsed(deltaTime);
	        }
	        else if (rate > 0f && value < capacity)
	        {
		        // check if the charge delay has passed
		        float delay = BasePartUtility.GetBaseStat("energy_recharge_delay");
		        // Charging needs strictly more than the delay since last use, and it starts at
		        // once if no use has been stamped yet.
		        bool chargeValid = !basePersistent.hasBatteryLastUsed || (deltaTime - basePersistent.batteryLastUsed.timestamp) > delay;
		        
		        // apply charge
		        if (chargeValid)
		        {
			        float valuePrevious = value;
			        value = Mathf.Clamp(value + rate * deltaTime2, 0f, capacity);
			        EquipmentUtility.SetResourceInInventory(basePersistent, "battery", value, false);
			        
			        // Base abilities are flagged for a refresh only on a step from empty to above
			        // empty, not on every charge step.
			        if (valuePrevious <= 0f && value > 0f)
			        {
				        overworld.isBaseAbilitiesAvailableRefresh = true;
			        }
		        }
	        }

	        if (value <= 0f || baseOverworld.isDeployed)
	        {
		        if (!BaseAbilityUtility.IsAbilityActive("mmode_normal"))
			        BaseAbilityUtility.OnAbilityStart("mmode_normal");
	        }

	        CIViewOverworldHotbar.ins.OnSimulationTime();
        }
    }
}
