/*
 * Forwards the overworld simulation time scale to the overworld root view each time a
 * SimulationTimeScale component is added or replaced, so the view follows pauses and speed
 * changes.
 */
using System.Collections.Generic;
using Entitas;
using UnityEngine;

namespace PhantomBrigade.Overworld.Systems
{
	public class OverworldSimulationTimeScaleUISystem : ReactiveSystem<OverworldEntity>
    {
		private readonly OverworldContext overworld;

		public OverworldSimulationTimeScaleUISystem(Contexts context) : base(context.overworld)
		{
			this.overworld = context.overworld;
		}

		protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
		{
			return context.CreateCollector(OverworldMatcher.SimulationTimeScale);
		}

		protected override bool Filter(OverworldEntity entity)
		{
			return entity.hasSimulationTimeScale;
		}

		protected override void Execute(List<OverworldEntity> entities)
		{
			// Reads the context-level value and ignores the collected list, so several changes in
			// one frame produce one call with the latest scale.
			CIViewOverworldRoot.ins.OnSimulationTimeScale(overworld.simulationTimeScale.f);
		}
	}
}
