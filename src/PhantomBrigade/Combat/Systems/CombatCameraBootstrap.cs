/*
 * Makes sure the game camera exists when combat initializes, and passes the combat map bounds to
 * it whenever MapBounds is set.
 */
using System;
using System.Collections.Generic;
using Entitas;
using UnityEngine;

namespace PhantomBrigade.Combat.Systems
{
	public class CombatCameraBootstrap : ReactiveSystem<CombatEntity>, IInitializeSystem, ISystem
	{
		private readonly CombatContext _context;

		public CombatCameraBootstrap(Contexts contexts) : base(contexts.combat)
		{
			this._context = contexts.combat;
		}

		public void Initialize()
		{
			bool isCreated = GameCameraSystem.IsCreated();
			if (!isCreated)
			{
				// If the prefab cannot be loaded, nothing is created and later SetBounds calls are
				// skipped.
				GameObject cameraPrefab = Resources.Load<GameObject>("Content/Prefabs/_Camera_System");
				bool isPrefabLoaded = cameraPrefab != null;
				if (isPrefabLoaded)
				{
					UnityEngine.Object.Instantiate(cameraPrefab);
				}
			}
		}

		protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
		{
			return context.CreateCollector(CombatMatcher.MapBounds);
		}

		protected override bool Filter(CombatEntity entity)
		{
			return entity.hasMapBounds;
		}

		protected override void Execute(List<CombatEntity> entities)
		{
			Bounds bounds = default(Bounds);
			// Each entity overwrites the previous bounds, so when several arrive in one batch the
			// last one's bounds are used. Filter guarantees at least one entity.
			for (int i = 0; i < entities.Count; i++)
			{
				CombatEntity combatEntity = entities[i];
				bounds = combatEntity.mapBounds.b;
			}
			bool isCreated = GameCameraSystem.IsCreated();
			if (isCreated)
			{
				GameCameraSystem.SetBounds(bounds);
			}
		}
	}
}
