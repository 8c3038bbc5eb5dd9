/*
 * Returns pooled visual instances to their pools when combat entities are destroyed. The collector
 * gathers entities that gain the Destroyed flag, the filter keeps those that are still destroyed
 * and still hold an asset link, and Execute hands each linked instance back to the pool looked up
 * by the link's key.
 */
using System.Collections.Generic;

using Entitas;
using PhantomBrigade.Data;
using UnityEngine;

namespace PhantomBrigade.Combat.Systems
{
	public class CombatAssetLinkCleanupSystem : ReactiveSystem<CombatEntity>
	{
		public CombatAssetLinkCleanupSystem(Contexts contexts) : base(contexts.combat)
		{
		}

		protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
		{
            return context.CreateCollector(CombatMatcher.Destroyed);
		}

		protected override bool Filter(CombatEntity entity)
		{
			return entity.isDestroyed && entity.hasAssetLink;
		}

		protected override void Execute(List<CombatEntity> entities)
		{
			foreach (CombatEntity entity in entities)
			{
                var assetLink = entity.assetLink;
                DataContainerAssetPool asset = DataMultiLinker<DataContainerAssetPool>.GetEntry(assetLink.key, true);
				AssetLinker instance = assetLink.instance;
				// If either the pool entry for the key or the linked instance is missing, the
				// entity is skipped with no warning.
				if (asset != null && instance != null)
				{
					asset.ReturnInstance(instance, true, false);
				}
			}
		}
	}
}
