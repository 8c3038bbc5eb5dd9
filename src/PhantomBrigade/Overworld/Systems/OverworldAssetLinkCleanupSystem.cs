/*
 * Returns an overworld entity's pooled asset instance to its pool when the entity is flagged
 * destroyed. Filter checks the flag again, since it may be cleared before the batch runs. Entities
 * without an asset link are skipped, as are links whose instance is null.
 */
using Entitas;
using System.Collections.Generic;
using Sirenix.OdinInspector;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldAssetLinkCleanupSystem : Entitas.ReactiveSystem<OverworldEntity>
    {
		public OverworldAssetLinkCleanupSystem(Contexts contexts) : base(contexts.overworld)
		{

		}

		protected override Entitas.ICollector<OverworldEntity> GetTrigger(Entitas.IContext<OverworldEntity> context)
		{
			return context.CreateCollector(OverworldMatcher.Destroyed);
		}

		protected override bool Filter(OverworldEntity entity)
		{
			return entity.isDestroyed && entity.hasAssetLink;
		}

		protected override void Execute(List<OverworldEntity> entities)
		{
			foreach (var entity in entities)
			{
				var instance = entity.assetLink.instance;
				if (instance != null)
				{
					instance.ReturnToPool(false);
				}
			}
		}
	}
}
