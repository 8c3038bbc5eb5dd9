/*
 * On each simulation time change, this regenerates part barriers of active units flagged as
 * barrier-damaged. A unit waits until the delay since its last damage has passed, then spends
 * repair charges held on its linked persistent unit to refill its damaged parts. Once no damaged
 * part remains, its flags are cleared. The UI is notified after each outcome except an inactive
 * unit or a unit with no barrier stat on any usable part.
 */
using System.Collections.Generic;
using System.Linq;
using Entitas;
using UnityEngine;
using PhantomBrigade.Data;
using PhantomBrigade.Combat.Components;

namespace PhantomBrigade.Combat.Systems
{
	public class BarrierRegenerationSystem : ReactiveSystem<CombatEntity>
	{
		readonly CombatContext combat;
		readonly IGroup<CombatEntity> group;

		// use clean state on invocation rather than clearing at the end
		List<EquipmentEntity> partsWithBarrierDamaged = new List<EquipmentEntity> ();
		/// <summary>
		/// Reused list that group.GetEntities fills on each tick.
		/// </summary>
		private List<CombatEntity> entityBuffer = new List<CombatEntity> ();

		public BarrierRegenerationSystem (Contexts contexts) : base (contexts.combat)
		{
			combat = contexts.combat;
			group = combat.GetGroup (CombatMatcher.BarrierDamaged);
		}

		protected override ICollector<CombatEntity> GetTrigger (IContext<CombatEntity> context)
		{
			return context.CreateCollector (CombatMatcher.SimulationTime);
		}

		protected override bool Filter (CombatEntity entity)
		{
			return entity.hasSimulationTime;
		}

		protected override void Execute (List<CombatEntity> entities)
		{
			var entitiesWithBarrierDamaged = group.GetEntities (entityBuffer);

			float t = combat.simulationTime.f;
			float dt = combat.simulationDeltaTime.f;
			if (dt <= 0)
				return;

			float repairDelay = DataShortcuts.sim.barrierRegenerationDelay;

			foreach (var combatEntity in entitiesWithBarrierDamaged)
			{
				var personEntity = IDUtility.GetLinkedPersistentEntity (combatEntity);
				bool unitActive = ScenarioUtility.IsUnitActive (personEntity, combatEntity, true, true, true);
				if (!unitActive)
					continue;

				// Sustained damage
				float lastDamagedTimestampMinimum = float.MinValue;
				if (combatEntity.hasLastDamagedTime)
				{
					lastDamagedTimestampMinimum = combatEntity.lastDamagedTime.t;
				}
				// With no damage timestamp, the minimum stays at float.MinValue, so the difference
				// is huge and regeneration proceeds. Example: t 12, last damage at 10 and delay 3
				// give 2, which is within the delay, so the unit stops regenerating this tick.
				if (t - lastDamagedTimestampMinimum <= repairDelay)
				{
					if (combatEntity.isBarrierRegenerating)
						combatEntity.isBarrierRegenerating = false;

					CIControllerCombat.OnUnitBarrierRegeneration (personEntity);
					continue;
				}

				// Repair charges
				float barrierRepairMax = DataHelperStats.GetCachedStatForUnit ("barrier_regeneration", personEntity);

				float barrierRepairCurrent = personEntity.hasUnitBarrierRepairCharges ? personEntity.unitBarrierRepairCharges.amount : 0f;
				if (DataShortcuts.sim.unlimitedRepairMode)
					barrierRepairCurrent = DataShortcuts.sim.repairCombatBarrierLimit;
				if (barrierRepairMax <= 0 || barrierRepairCurrent <= 0f)
				{
					if (combatEntity.isBarrierRegenerating)
						combatEntity.isBarrierRegenerating = false;

					CIControllerCombat.OnUnitBarrierRegeneration (personEntity);
					continue;
				}

				var partEntities = EquipmentUtility.GetPartsInUnit (personEntity);
				float barrierCurrentTotal = 0f;
				float barrierMaxTotal = 0f;
				partsWithBarrierDamaged.Clear ();
				foreach (var partEntity in partEntities)
				{
					// Parts that lack a barrier or are non-functional, destroyed or wrecked count
					// toward neither total and get no repair.
					if (!partEntity.hasBarrierNormalized || !partEntity.isFunctional || partEntity.isDestroyed || partEntity.isWrecked)
						continue;

					float stat = DataHelperStats.GetCachedStatForPart ("barrier", partEntity);
					if (UtilityMath.RoughlyEqual (stat, 0f))
						continue;

					barrierMaxTotal += stat;
					barrierCurrentTotal += stat * partEntity.barrierNormalized.f;

					if (partEntity.barrierNormalized.f < 1f)
						partsWithBarrierDamaged.Add (partEntity);
				}

				if (barrierMaxTotal <= 0f)
					continue;

				// Amount of repair needed
				float repairNeeded = dt * barrierRepairMax;
				float repairAbsolute = Mathf.Min (repairNeeded, barrierRepairCurrent);
				// The per-part share is scaled by the unit's total barrier. Example: dt 0.5 at
				// rate 10 needs 5, and 3 charges cap it at 3; a total of 200 across two damaged
				// parts gives 300 each, which the loop below clips to each part's missing amount.
				float repairAbsoluteAverage = repairAbsolute * barrierMaxTotal / partsWithBarrierDamaged.Count;

				// Distribute normalized barrier between damaged parts
				foreach (var partEntity in partsWithBarrierDamaged)
				{
					float stat = DataHelperStats.GetCachedStatForPart ("barrier", partEntity); // incorporate stats
					float barrierAbsolute = partEntity.barrierNormalized.f * stat;
					// Example: a part with stat 100 at 0.5 holds 50 absolute, so it gets min(50,
					// 300) = 50 and ends at 1.
					float repairAmount = Mathf.Min (stat - barrierAbsolute, repairAbsoluteAverage);
					float repairAbsoluteAfter = barrierAbsolute + repairAmount;
					float barrierNormalizedValue = repairAbsoluteAfter / stat;
					partEntity.ReplaceBarrierNormalized (barrierNormalizedValue);
				}

				// Drain repair charges
				float repairValue = (repairAbsolute / repairNeeded);
				// repairValue times repairNeeded equals repairAbsolute, so charges drop by the
				// amount actually spent: 3 - 3 = 0 in the example above.
				float barrierChargesAfter = barrierRepairCurrent - repairValue * repairNeeded;
				if (personEntity.hasUnitBarrierRepairCharges)
				{
					var charges = personEntity.unitBarrierRepairCharges;
					personEntity.ReplaceUnitBarrierRepairCharges (barrierChargesAfter, charges.max, charges.costMultiplier);
				}

				// Damaged parts were gathered before this tick's repair, so the flags clear on the
				// tick after the last part fills.
				if (partsWithBarrierDamaged.Count == 0)
				{
					combatEntity.isBarrierRegenerating = false;
					combatEntity.isBarrierDamaged = false;
				}
				else
				{
					combatEntity.isBarrierRegenerating = true;
				}

				CIControllerCombat.OnUnitBarrierRegeneration (personEntity);
			}
		}
	}

}
