/*
 * Recomputes war candidates across all provinces whenever a faction component is added to an
 * enabled persistent entity that is not destroyed.
 */
using System.Collections.Generic;
using Entitas;

namespace PhantomBrigade.Overworld.Systems
{
	public class PersistentWarCandidateSystem : ReactiveSystem<PersistentEntity>
	{
		readonly OverworldContext overworld;
		readonly PersistentContext persistent;

		/// <summary>
		/// Static group of province entities, created from the shared contexts the first time the
		/// class is used.
		/// </summary>
		private static readonly IGroup<PersistentEntity> provinces = Contexts.sharedInstance.persistent.GetGroup(
			PersistentMatcher.ProvinceTag
		);

		public PersistentWarCandidateSystem(Contexts contexts) : base(contexts.persistent)
		{
			overworld = contexts.overworld;
			persistent = contexts.persistent;
		}

		protected override ICollector<PersistentEntity> GetTrigger(IContext<PersistentEntity> context)
		{
			// The collector fires when a Faction component is added.
			return context.CreateCollector<PersistentEntity>(PersistentMatcher.Faction);
		}

		protected override bool Filter(PersistentEntity entity)
		{
			return entity.isEnabled && !entity.isDestroyed;
		}

		protected override void Execute(List<PersistentEntity> entities)
		{
			// The work covers every province, whichever entities triggered the system.
			OverworldUtility.UpdateWarCandidates(overworld, persistent, provinces);
		}
	}
}
