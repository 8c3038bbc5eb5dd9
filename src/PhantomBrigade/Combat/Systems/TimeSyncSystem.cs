/*
 * Pushes the combat time-of-day value into the sky system's cycle hour whenever the TimeOfDay
 * component changes, then refreshes ambient lighting two frames later. If no sky instance exists,
 * only a warning is logged.
 */
using System.Collections.Generic;

using Entitas;

using UnityEngine;

using PhantomBrigade.Combat.Systems;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Data;

namespace PhantomBrigade.Combat.Systems
{
	public class TimeSyncSystem : ReactiveSystem<CombatEntity>
	{
		private readonly CombatContext combat;
		
		public TimeSyncSystem (Contexts contexts) : base (contexts.combat)
		{
			combat = contexts.combat;
		}

		protected override ICollector<CombatEntity> GetTrigger (IContext<CombatEntity> context)
		{
			return context.CreateCollector (CombatMatcher.TimeOfDay);
		}

		protected override bool Filter (CombatEntity entity)
		{
			return entity.hasTimeOfDay;
		}

		protected override void Execute (List<CombatEntity> entities)
		{
			if (TOD_Sky.Instance != null)
			{
				TOD_Sky.Instance.Cycle.Hour = this.combat.timeOfDay.f;
				// The delayed callback reads TOD_Sky.Instance again when it runs, rather than
				// reusing the instance checked here.
				Co.DelayFrames(2, () => TOD_Sky.Instance.UpdateAmbient());
			}
			else
			{
				Debug.LogWarning("Failed to find sky system to update time/ambient");
			}
		}
	}
}
