/*
 * Derives the hour of day from the total overworld simulation time whenever it changes, stores it
 * on the context, mirrors both values into the player base's persistent memory, then asks the
 * weather manager to refresh.
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Data;
using UnityEngine;

namespace PhantomBrigade.Overworld.Systems
{
	public class OverworldTimeOfDaySystem : ReactiveSystem<OverworldEntity>
    {
		private readonly OverworldContext overworld;

		public OverworldTimeOfDaySystem(Contexts context) : base(context.overworld)
		{
			this.overworld = context.overworld;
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
			float timeTotal = overworld.simulationTime.f;
			// The time system counts an hour as 1 and a day as 24, so modulo 24 wraps the total to
			// a day; e.g. 50.5 gives 2.5. A negative total gives a negative result, since the C#
			// remainder keeps the dividend's sign.
			float timeOfDay = timeTotal % 24f;
			overworld.ReplaceTimeOfDay(timeOfDay);

			PersistentEntity persistentHome = IDUtility.playerBasePersistent;
			OverworldEntity overworldHome = IDUtility.playerBaseOverworld;

			// TimeOfDay is stored before this check, so it stays current even without a player
			// base or weather manager; only the memory writes and the weather refresh are skipped.
			if (persistentHome == null || overworldHome == null || WeatherManager.instance == null)
				return;

			OverworldUtility.SetMemoryFloat(persistentHome, "world_auto_time_of_day", timeOfDay);
			OverworldUtility.SetMemoryFloat(persistentHome, "world_auto_time_total", timeTotal);
			WeatherManager.instance.OnSimulationTimeOverworld();
		}
	}
}
