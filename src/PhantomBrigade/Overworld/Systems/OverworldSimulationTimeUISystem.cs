/*
 * Forwards the current overworld simulation time to the overworld root view whenever
 * SimulationTime is added or replaced on the overworld context.
 */
using System.Collections.Generic;
using Entitas;
using UnityEngine;

namespace PhantomBrigade.Overworld.Systems
{
	public class OverworldSimulationTimeUISystem : ReactiveSystem<OverworldEntity>
    {
		private readonly OverworldContext overworld;

		public OverworldSimulationTimeUISystem(Contexts context) : base(context.overworld)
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
			// The collected list is ignored and only the context's unique time value is read, so
			// one batch of changes gives one call with the newest time.
			float simulationTime = overworld.simulationTime.f;
			CIViewOverworldRoot.ins.OnSimulationTime(simulationTime);
		}
	}
}
