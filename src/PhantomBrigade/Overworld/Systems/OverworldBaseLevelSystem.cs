/*
 * Keeps the player base's province level in step with its strongest units. A part attaching to or
 * detaching from a unit triggers it, but only in the overworld or base crawler state and outside
 * the base loadout screen. It averages the levels of up to four of the highest-level live units
 * linked to the base.
 */
using Entitas;
using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldBaseLevelSystem : Entitas.ReactiveSystem<EquipmentEntity>
    {
        public OverworldBaseLevelSystem(Contexts context) : base(context.equipment)
		{
			
		}
		
		protected override Entitas.ICollector<EquipmentEntity> GetTrigger(Entitas.IContext<EquipmentEntity> context)
		{
			return context.CreateCollector(EquipmentMatcher.PartParentUnit.AddedOrRemoved());
		}

		protected override bool Filter(EquipmentEntity entity)
		{
			return entity.isPart;
		}

		protected override void Execute(List<EquipmentEntity> entities)
		{
			if (!IDUtility.IsGameState(GameStates.overworld) && !IDUtility.IsGameState(GameStates.basecrawler)) { return; }

			if (CIViewBaseLoadout.ins.IsEntered()) { return; }

			RefreshBaseLevels();
		}

		private static readonly List<float> levelsCache = new List<float>();
		public static void RefreshBaseLevels()
		{
			var contextPersistent = Contexts.sharedInstance.persistent;
			var baseProvinceLevel = contextPersistent.hasBaseProvinceLevel ? contextPersistent.baseProvinceLevel.level : 0;
			// The level only rises, because taking the max with the stored value means losing
			// units never lowers it. The workshop level is written alongside it only on a rise.
			var baseLevel = Mathf.Max(Mathf.RoundToInt(GetAverageFriendlyUnitLevel()), baseProvinceLevel);

			if (baseLevel != baseProvinceLevel)
			{
				contextPersistent.ReplaceBaseProvinceLevel(baseLevel);
				contextPersistent.ReplaceWorkshopLevel(baseLevel);
			}
		}

		private static float GetAverageFriendlyUnitLevel()
		{
			levelsCache.Clear();

			var contextPersistent = Contexts.sharedInstance.persistent;
			var idBase = IDUtility.playerBasePersistent.id.id;

			foreach (var linked in contextPersistent.GetEntitiesWithEntityLinkPersistentParent(idBase))
			{
				if (linked.isUnitTag && !linked.isDestroyed && !linked.isWrecked)
				{
					levelsCache.Add(PhantomBrigade.Data.DataHelperStats.GetAverageUnitLevel(linked, true));
				}
			}

			// With no eligible units this returns 0, which the max with the stored level turns
			// into no change.
			if (levelsCache.Count == 0) { return 0f; }

			levelsCache.Sort();

			if (levelsCache.Count > 4)
			{
				// After the ascending sort this drops the lowest entries and keeps the top four.
				// Example: levels 2, 3, 5, 6, 8 leave 3, 5, 6, 8, whose average of 5.5 rounds to
				// 6.
				levelsCache.RemoveRange(0, levelsCache.Count - 4);
			}

			float levelSum = 0f;

			foreach (float i in levelsCache)
            {
				levelSum += i;
            }

			return levelSum / levelsCache.Count;
		}
	}
}
