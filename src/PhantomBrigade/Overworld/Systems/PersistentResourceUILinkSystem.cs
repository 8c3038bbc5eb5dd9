using System.Collections.Generic;
using Entitas;

namespace PhantomBrigade.Overworld.Systems
{
	public class PersistentResourceUILinkSystem : ReactiveSystem<PersistentEntity>
	{
		readonly PersistentContext persistent;

		/// <summary>
		/// Last values pushed to the views; -1 marks that nothing has been pushed yet, so the first
		/// pass normally counts as a change.
		/// </summary>
		float batteryValueLast = -1f;
		float repairJuiceValueLast = -1f;
		float itemDroneValueLast = -1f;
		float itemRainValueLast = -1f;

		public PersistentResourceUILinkSystem(Contexts context) : base(context.persistent)
		{
			persistent = context.persistent;
		}

		protected override ICollector<PersistentEntity> GetTrigger(IContext<PersistentEntity> context)
		{
			// In order to work this should be updated on any change related to PersistentEntity.inventoryResources
			return context.CreateCollector<PersistentEntity>(PersistentMatcher.InventoryResources.AddedOrRemoved());
		}

		protected override bool Filter(PersistentEntity entity)
		{
			return true;
		}

		protected override void Execute(List<PersistentEntity> entities)
		{
			// Without save data or a player base there is nothing to read, and the cached values
			// stay as they were.
			if (!persistent.hasDataKeySave)
				return;
			var combat = IDUtility.playerBasePersistent;
			if (combat == null)
				return;

			// Update anything that needs to know when resource values can warrant a change
			CIViewOverworldRoot.ins.OnResourceChange();

			// If specific values changed, go update the related UI views
			var resources = combat.hasInventoryResources ? combat.inventoryResources.s : new SortedDictionary<string, float>();
			// A missing key (or a removed component) leaves the value at 0, so a removed resource reads as a drop to zero.
			resources.TryGetValue("battery", out float batteryValue);
			if (!UtilityMath.RoughlyEqual(batteryValueLast, batteryValue))
			{
				batteryValueLast = batteryValue;
				CIViewOverworldHotbar.ins.OnPowerValueChange(batteryValue);
			}

			resources.TryGetValue("repair_juice", out float repairJuiceValue);
			if (!UtilityMath.RoughlyEqual(repairJuiceValueLast, repairJuiceValue))
			{
				repairJuiceValueLast = repairJuiceValue;
				CIViewOverworldRoster.ins.OnRepairResourceValueChange(repairJuiceValue);
			}

			resources.TryGetValue("item_drone_decoy", out float itemDroneValue);
			resources.TryGetValue("item_rain_sensor", out float itemRainValue);
			// Either item changing refreshes both caches and the ability flags, since both feed
			// the same ability list.
			if (!UtilityMath.RoughlyEqual(itemDroneValueLast, itemDroneValue) || !UtilityMath.RoughlyEqual(itemRainValueLast, itemRainValue))
			{
				itemDroneValueLast = itemDroneValue;
				itemRainValueLast = itemRainValue;
				var overworld = Contexts.sharedInstance.overworld;
				overworld.isBaseAbilitiesUnlockedRefresh = true;
				overworld.isBaseAbilitiesAvailableRefresh = true;
				CIViewOverworldHotbar.ins.RedrawAbilityList();
			}
		}
	}
}
