/*
 * Heals every living pilot toward its health limit each time the overworld simulation time
 * changes. It stops entirely while the player base has no supplies. The group excludes destroyed
 * and ejected pilots. Dead or zero-health pilots are never healed, so recovery cannot revive them.
 */
using PhantomBrigade.Data;
using Entitas;
using UnityEngine;
using System.Collections.Generic;

namespace PhantomBrigade.Overworld.Systems
{
	public class OverworldPilotHealthRecoverySystem : ReactiveSystem<OverworldEntity>
	{
		private readonly IGroup<PersistentEntity> pilotGroup;
		private readonly OverworldContext overworld;
		
		public OverworldPilotHealthRecoverySystem(Contexts contexts) : base(contexts.overworld)
		{
			overworld = contexts.overworld;
			pilotGroup = contexts.persistent.GetGroup(PersistentMatcher.AllOf(PersistentMatcher.PilotTag, PersistentMatcher.PilotHealth, PersistentMatcher.PilotStats).NoneOf(PersistentMatcher.Destroyed, PersistentMatcher.Ejected));
		}

		protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
		{
			// Every simulation time update triggers recovery, and the filter accepts everything,
			// so Execute runs once per collected batch.
			return context.CreateCollector(OverworldMatcher.SimulationTime);
		}

		protected override bool Filter(OverworldEntity entity)
		{
			return true;
		}

		protected override void Execute(List<OverworldEntity> entities)
		{
            // Recovery costs nothing here but is gated on having supplies: zero or negative
            // supplies stops all healing.
            if (EquipmentUtility.GetResourceInInventory(IDUtility.playerBasePersistent, "supplies") <= 0f)
                return;

            float deltaTime = this.overworld.simulationDeltaTime.f;
			float healthRecoveryRate = DataShortcuts.sim.healthRecoveryRate;

			foreach (PersistentEntity p in this.pilotGroup)
			{
				if (p.isDeceased)
					continue;

				float healthOld = p.pilotHealth.f;
				// A pilot at zero health has not been processed as deceased yet and is still not
				// healed.
				if (healthOld <= 0f)
					continue;

				float healthLimit = p.pilotStats.healthLimit;
				if (Mathf.Approximately(healthOld, healthLimit))
					continue;

				// Example: rate 2 per time unit, delta 0.5, health 8, limit 10 moves health to 9.
				// Health above the limit is pulled down toward it instead.
				float pilotHealthNew = Mathf.MoveTowards(healthOld, healthLimit, healthRecoveryRate * deltaTime);
				pilotHealthNew = Mathf.Clamp(pilotHealthNew, 0f, healthLimit);
				p.ReplacePilotHealth(pilotHealthNew);
				// Concussion inputs depend on health, so they are recomputed after every change.
				UnitUtilities.UpdatePilotConcussionInputs(p);
			}
		}
	}
}
