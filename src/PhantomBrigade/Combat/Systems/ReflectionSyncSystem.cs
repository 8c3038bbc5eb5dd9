/*
 * Refreshes the sky's reflection whenever the UpdateReflection flag is set, for example by
 * CombatBootstrap when combat starts.
 */
using System.Collections.Generic;
using Entitas;
using UnityEngine;

namespace PhantomBrigade.Combat.Systems
{
	public class ReflectionSyncSystem : ReactiveSystem<CombatEntity>
	{
		private readonly Contexts _contexts;

		public ReflectionSyncSystem(Contexts contexts) : base(contexts.combat)
		{
			this._contexts = contexts;
		}

		protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
		{
			return context.CreateCollector(CombatMatcher.UpdateReflection);
		}

		protected override bool Filter(CombatEntity entity)
		{
			return entity.isUpdateReflection;
		}

		protected override void Execute(List<CombatEntity> entities)
		{
			// Unlike AmbientSyncSystem, this refresh runs immediately and once per batch, and it
			// does nothing when there is no sky instance.
			if (TOD_Sky.Instance != null)
			{
				TOD_Sky.Instance.UpdateReflection();
			}
		}
	}
}
