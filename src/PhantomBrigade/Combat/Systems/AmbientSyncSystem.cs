/*
 * Refreshes the sky's ambient lighting whenever the UpdateAmbient flag is set on the combat
 * context, handing the refresh to Co.Delay with 0.5 as its first argument.
 */
using System;
using System.Collections.Generic;
using Entitas;
using UnityEngine;

namespace PhantomBrigade.Combat.Systems
{
	public class AmbientSyncSystem : ReactiveSystem<CombatEntity>
	{
		private readonly Contexts _contexts;

		public AmbientSyncSystem(Contexts contexts) : base(contexts.combat)
		{
			this._contexts = contexts;
		}

		protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
		{
			return context.CreateCollector(CombatMatcher.UpdateAmbient);
		}

		protected override bool Filter(CombatEntity entity)
		{
			return entity.isUpdateAmbient;
		}

		private void UpdateAmbient()
		{
			if (TOD_Sky.Instance != null)
			{
				Co.Delay(0.5f, new System.Action(() =>
				{
					TOD_Sky.Instance.UpdateAmbient();
				}));
			}
		}

		protected override void Execute(List<CombatEntity> entities)
		{
			// Runs one refresh per batch, however many flagged entities were collected.
			UpdateAmbient();
		}
	}
}
