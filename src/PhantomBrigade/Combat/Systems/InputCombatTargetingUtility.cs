/*
 * Works out which combat unit or map point the pointer is targeting, and turns a confirmed target
 * into a new action for the selected unit. GetCombatEntityAtPointer tries several pickers in a
 * fixed order and returns the first unit not tagged untargetable. AttemptTargeting branches on the
 * combat UI mode: unit targeting hands off to AttemptTargetingUnit, and location targeting builds
 * a targeted point. Both run the same strict-range check before they create the action and call
 * FinalizePlacement to leave painting mode. The two static secondary-point fields carry a point
 * between location-targeting clicks until ClearTempData resets the flag.
 */
using PhantomBrigade.Data;
using PhantomBrigade.Functions;
using PhantomBrigade.Input;
using PhantomBrigade.Linking;
using Rewired;
using UnityEngine;
using PhantomBrigade.Input.Components;
using Entitas;
using PhantomBrigade.Combat;
using PhantomBrigade.Game;
using UnityEngine.AI;

namespace PhantomBrigade.Combat.Systems
{
	public static class InputCombatTargetingUtility
	{
		/// <summary>
		/// Built on the first projection lookup and reused after that. It holds units that have a
		/// projected position and are neither hidden nor destroyed.
		/// </summary>
		static IGroup<CombatEntity> unitGroup;

		/// <summary>
		/// Set when a secondary location is picked with the modifier held. It stays set across
		/// calls until it is toggled off or ClearTempData runs. While it is set, every location
		/// action created here also receives the secondary point.
		/// </summary>
		public static bool targetedPointSecondaryUsed;

		public static Vector3 targetedPointSecondary;

		/// <summary>
		/// Checks, in order, the unit collider under the pointer, then projected unit positions if
		/// useProjections is set, then path-end markers or path lines if usePaths is set. Each
		/// later step runs only while no target has been found. projectionHit reports whether the
		/// result came from the projection step, and differentFaction is passed only to the first
		/// collider check.
		/// </summary>
		public static CombatEntity GetCombatEntityAtPointer(
			out bool projectionHit, bool useProjections = false, bool usePaths = true,
			bool differentFaction = false)
		{
			projectionHit = false;
			CombatContext combat = Contexts.sharedInstance.combat;
			InputContext input = Contexts.sharedInstance.input;
			Vector3 selectorSize = input.selectorSize.v;
			PathEnd pathEnd = null;
			CombatEntity unitTarget = null;
			// The overlap test uses the input selector size. The null-conditional call yields null
			// when nothing is hit.
			CombatEntity linkedCombatEntity = PhysicsService.CheckScreenPointOverlap<ICombatEntityLink>(LayerMasks.unitSelectionMask, selectorSize, differentFaction)?.GetLinkedCombatEntity();
			if (linkedCombatEntity != null)
			{
				// An untargetable unit is dropped here, but the later pickers still search.
				bool isUntargetable = ScenarioUtility.IsUnitTagged(linkedCombatEntity, "flag_untargetable");
				if (!isUntargetable)
				{
					unitTarget = linkedCombatEntity;
				}
			}

			if (unitTarget == null && useProjections)
			{
				if (unitGroup == null)
				{
					unitGroup = Contexts.sharedInstance.combat.GetGroup(CombatMatcher.AllOf(CombatMatcher.UnitTag, CombatMatcher.ProjectedPosition).NoneOf(CombatMatcher.Hidden, CombatMatcher.Destroyed));
				}

				// The first matching unit in group order wins, not the nearest one.
				foreach (CombatEntity unit in unitGroup.GetEntities())
				{
					if (!unit.hasProjectedPosition)
						continue;

					Vector3 projectedPos = unit.projectedPosition.v;
					// Units whose projected position fails the screen-point range test (4.5,
					// environment mask) are skipped.
					if (!PhysicsService.IsScreenPointInRange(LayerMasks.environmentMask, projectedPos, 4.5f))
						continue;

					bool isUntargetable = ScenarioUtility.IsUnitTagged(unit, "flag_untargetable");
					if (!isUntargetable)
					{
						projectionHit = true;
						unitTarget = unit;
						break;
					}
				}
			}

			if (unitTarget == null && usePaths)
			{
				// The path-end check always passes false for the faction filter.
				pathEnd = PhysicsService.CheckScreenPointOverlap<PathEnd>(LayerMasks.unitPathEndMask, selectorSize, false);
				if (pathEnd != null)
				{
					CombatEntity unitPathEnd = combat.GetEntityWithId(pathEnd.unitID);
					if (unitPathEnd != null)
					{
						bool isUntargetable = ScenarioUtility.IsUnitTagged(unitPathEnd, "flag_untargetable");
						if (!isUntargetable)
						{
							unitTarget = unitPathEnd;
						}
					}
				} else {
					// When no path-end marker is hit, the code falls back to path lines within 3
					// of the painted point. If a marker is hit but its unit is untargetable, this
					// fallback does not run and the result stays null.
					int targetUnitID;
					int targetUnitActionID;
					float t;
					Vector3 targetPos;
					if (CIHelperVectorLines.IsPathAvailableAtLocation(input.targetPaintPoint.v, 3f, IDUtility.invalidID, out targetUnitID, out targetUnitActionID, out t, out targetPos))
					{
						ActionEntity actionEntity = Contexts.sharedInstance.action.GetEntityWithId(targetUnitActionID);
						// Only actions with a start time, a duration and a movement path count, so
						// lines belonging to other kinds of action are ignored.
						if (actionEntity != null && actionEntity.hasStartTime && actionEntity.hasDuration && actionEntity.hasMovementPath)
						{
							CombatEntity unitPathEntity = combat.GetEntityWithId(targetUnitID);
							if (unitPathEntity != null)
							{
								bool isUntargetable = ScenarioUtility.IsUnitTagged(unitPathEntity, "flag_untargetable");
								if (!isUntargetable)
								{
									unitTarget = unitPathEntity;
								}
							}
						}
					}
				}
			}

			return unitTarget;
		}

		/// <summary>
		/// Validates the target against the selected unit and action, enforces the strict weapon
		/// range, then creates the action at the prediction time target and points it at the
		/// target's entity id. Any failed check returns without creating anything: an invalid
		/// target only logs a warning, and an out-of-range one shows the expand popup.
		/// </summary>
		public static void AttemptTargetingUnit(CombatEntity unitTargetCombat)
		{
			InputContext input = Contexts.sharedInstance.input;
			CombatContext combat = Contexts.sharedInstance.combat;
			CombatEntity unitSelectedCombat = IDUtility.GetSelectedCombatEntity();
			if (unitSelectedCombat == null || !input.hasSelectedAction) {
				return;
			}

			string actionKey = input.selectedAction.lookupKey;
			PersistentEntity unitSelectedPersistent = unitSelectedCombat.GetLinkedPersistentEntity();
			EquipmentEntity equipmentEntity = input.hasEquipmentSelection ? IDUtility.GetEquipmentEntity(input.equipmentSelection.id) : null;
			// Targeting needs a selected equipment part, because the range stats are read from it.
			if (equipmentEntity == null) {
				return;
			}
			PersistentEntity unitTargetPersistent = unitTargetCombat.GetLinkedPersistentEntity();

			bool isUnitRequirementSatisfied = CombatUIUtility.IsUnitValidTarget(unitSelectedCombat, unitTargetCombat);
			// Each flag builds on the one before it, so a failure skips the later, more specific
			// checks.
			bool isUnitTargetValid = isUnitRequirementSatisfied && ScenarioUtility.IsNewTargetEntityAllowed(actionKey, unitSelectedPersistent, unitSelectedCombat, unitTargetPersistent.nameInternal.s);
			bool isUnitTargetAlive = isUnitTargetValid && ScenarioUtility.IsUnitActive(unitTargetPersistent, unitTargetCombat);
			if (!((isUnitRequirementSatisfied && isUnitTargetValid) && isUnitTargetAlive)) {
				Debug.LogWarning("Target " + unitTargetCombat.ToLog() + " / " + unitTargetPersistent.ToLog() + " is not valid");
				return;
			}

			// The strict range applies only when the simulation setting is on and the part carries
			// the strict-range tag.
			if (DataShortcuts.sim.targetRangeRestrictions && equipmentEntity.IsPartTaggedAs("type_range_strict")) {
				float rangeMin = DataHelperStats.GetCachedStatForPart("wpn_range_min", equipmentEntity);
				float rangeMax = DataHelperStats.GetCachedStatForPart("wpn_range_max", equipmentEntity);
				// When effectiveness data exists, its ranges replace the cached stats, with y used
				// as the minimum and z as the maximum.
				if (equipmentEntity.hasEffectivenessData) {
					Vector4 rangeAll = equipmentEntity.effectivenessData.ranges;
					rangeMin = rangeAll.y;
					rangeMax = rangeAll.z;
				}
				Vector3 posUnitSelected = unitSelectedCombat.GetCenterPointProjected();
				Vector3 posUnitTarget = unitTargetCombat.GetCenterPointProjected();
				// Flattening makes the check compare horizontal distance only. Example: with
				// minimum 10 and maximum 60, a measured distance of 65 exceeds 60, so the expand
				// popup shows at the target and no action is created.
				if (DataShortcuts.sim.targetRangeRestrictionsFlat) {
					posUnitSelected = posUnitSelected.Flatten();
					posUnitTarget = posUnitTarget.Flatten();
				}
				float rangeDistance = Vector3.Distance(posUnitSelected, posUnitTarget);
				if (rangeDistance < rangeMin || rangeDistance > rangeMax) {
					CIViewSharedPopups.AddPopup("center_expand", true, unitTargetCombat.GetCenterPointProjected());
					return;
				}
			}

			float predictionTimeTarget = combat.predictionTimeTarget.f;
			bool isCreated;
			// The action is placed at the current prediction time target. If the helper reports
			// that nothing was created, nothing else changes.
			ActionEntity actionEntity = DataHelperAction.InstantiateSelectedActionEntity(unitSelectedCombat, predictionTimeTarget, out isCreated);
			if (!isCreated)
				return;

			// The popup position prefers the projected position and adds the center offset when
			// the unit has a local center point.
			Vector3 targetPos = unitTargetCombat.position.v;
			if (unitTargetCombat.hasProjectedPosition) {
				targetPos = unitTargetCombat.projectedPosition.v;
			}
			if (unitTargetCombat.hasLocalCenterPoint) {
				targetPos += unitTargetCombat.GetCenterOffset();
			}
			CIViewSharedPopups.AddPopup("center_contract", true, targetPos);

			actionEntity.ReplaceTargetedEntity(unitTargetCombat.id.id);
			FinalizePlacement();
		}

		/// <summary>
		/// Entry point for a confirm click while targeting. It does nothing unless a unit, an
		/// action and an equipment part are all selected, and UI modes other than the two targeting
		/// modes have no effect.
		/// </summary>
		public static void AttemptTargeting()
		{
			InputContext input = Contexts.sharedInstance.input;
			CombatContext combat = Contexts.sharedInstance.combat;
			CombatEntity unitSelectedCombat = IDUtility.GetSelectedCombatEntity();
			if (unitSelectedCombat == null || !input.hasSelectedAction) {
				return;
			}

			string actionKey = input.selectedAction.lookupKey;
			PersistentEntity unitSelectedPersistent = unitSelectedCombat.GetLinkedPersistentEntity();
			EquipmentEntity equipmentEntity = input.hasEquipmentSelection ? IDUtility.GetEquipmentEntity(input.equipmentSelection.id) : null;
			if (equipmentEntity == null) {
				return;
			}

			float predictionTimeTarget = combat.predictionTimeTarget.f;
			if (input.combatUIMode.e == CombatUIModes.Targeting_Units) {
				// With no painted unit yet, the targeting marker shows a warning instead of
				// failing silently.
				if (!combat.hasUnitTargeted) {
					CIViewCombatMarkerTargeting.ins.OnTargetWarning();
					return;
				}

				CombatEntity unitPaintedTargetCombat = IDUtility.GetCombatEntity(combat.unitTargeted.id);
				if (unitPaintedTargetCombat == null) {
					return;
				}

				AttemptTargetingUnit(unitPaintedTargetCombat);
			} else if (input.combatUIMode.e == CombatUIModes.Targeting_Locations) {
				// Position validation uses the raw painted point, before any upward lift.
				Vector3 targetPos = input.targetPaintPoint.v;
				bool isTargetValid = ScenarioUtility.IsNewTargetPositionAllowed(actionKey, unitSelectedPersistent, unitSelectedCombat, targetPos);
				if (!isTargetValid) {
					return;
				}

				if (GameCursorSystem.TryGetCursorRaycastHit(out RaycastHit hit)) {
					// A dot product above 0.5 means the hit surface faces within 60 degrees of
					// straight up, so the target is raised one unit above the painted point.
					// Steeper surfaces keep the painted point as it is.
					if (Vector3.Dot(hit.normal.normalized, Vector3.up) > 0.5f) {
						targetPos = input.targetPaintPoint.v + Vector3.up;
					}
				}

				if (DataShortcuts.sim.targetRangeRestrictions && equipmentEntity.IsPartTaggedAs("type_range_strict")) {
					float rangeMin = DataHelperStats.GetCachedStatForPart("wpn_range_min", equipmentEntity);
					float rangeMax = DataHelperStats.GetCachedStatForPart("wpn_range_max", equipmentEntity);
					if (equipmentEntity.hasEffectivenessData) {
						Vector4 rangeAll = equipmentEntity.effectivenessData.ranges;
						rangeMin = rangeAll.y;
						rangeMax = rangeAll.z;
					}
					Vector3 posUnitSelected = unitSelectedCombat.GetCenterPointProjected();
					Vector3 posTarget = targetPos;
					if (DataShortcuts.sim.targetRangeRestrictionsFlat) {
						posUnitSelected = posUnitSelected.Flatten();
						posTarget = posTarget.Flatten();
					}
					float rangeDistance = Vector3.Distance(posUnitSelected, posTarget);
					if (rangeDistance < rangeMin || rangeDistance > rangeMax) {
						CIViewSharedPopups.AddPopup("center_expand", true, targetPos);
						return;
					}
				}

				// Check for multi-target support
				if (DataShortcuts.ui.combatMultiTargetSupport && InputHelper.player.GetButton(InputAction.BaseSelectModifier)) {
					// Holding the modifier toggles the secondary point instead of creating an
					// action: the first such click stores it and the next one discards it. Either
					// way the method returns without creating an action.
					if (targetedPointSecondaryUsed) {
						targetedPointSecondaryUsed = false;
						CIViewSharedPopups.AddPopup("center_expand", true, targetPos);
						Debug.Log("Removed secondary target");
					}
					else {
						targetedPointSecondaryUsed = true;
						targetedPointSecondary = targetPos;
						CIViewSharedPopups.AddPopup("center_contract", true, targetPos);
						Debug.Log($"Added secondary target at {targetPos}");
					}
					return;
				}

				bool isCreated;
				// Reached only on a plain click. Any stored secondary point is attached with
				// linear interpolation before the primary point is set.
				ActionEntity actionEntity = DataHelperAction.InstantiateSelectedActionEntity(unitSelectedCombat, predictionTimeTarget, out isCreated);
				if (!isCreated)
					return;

				if (targetedPointSecondaryUsed) {
					actionEntity.ReplaceTargetedPointSecondary(targetedPointSecondary, true, TargetedPointInterpolationMode.Linear, Vector3.zero);
				}
				CIViewSharedPopups.AddPopup("center_contract", true, targetPos);
				actionEntity.ReplaceTargetedPoint(targetPos);
				FinalizePlacement();
			}
		}

		/// <summary>
		/// Resets only the flag. The stored vector stays, but it is ignored while the flag is
		/// false.
		/// </summary>
		public static void ClearTempData()
		{
			targetedPointSecondaryUsed = false;
		}

		/// <summary>
		/// Shared exit after a successful target. It clears the timeline preview, the path and
		/// range lines and the markers, leaves the targeting marker, and returns the UI to unit
		/// selection.
		/// </summary>
		static void FinalizePlacement()
		{
			CIViewCombatTimeline.ins.OnPaintedActionRemoval();
			CIHelperVectorLines.OnPaintedTargetEnd();
			CIHelperVectorLines.OnRangeEnd();
			CIHelperWorldMarkers.OnUnitTargetPaintingEnd();
			CIViewCombatMarkerTargeting.ins.TryExit();
			WorldUICombat.OnRangeEnd();
			CombatUIUtility.UnsetPaintedFlags();
			Contexts.sharedInstance.input.ReplaceCombatUIMode(CombatUIModes.Unit_Selection);
			// Replacing the component with its own value still raises an Entitas replace event, so
			// anything reacting to the prediction time target refreshes for the new action.
			Contexts.sharedInstance.combat.ReplacePredictionTimeTarget(Contexts.sharedInstance.combat.predictionTimeTarget.f);
			AudioUtility.CreateAudioEvent("ui_target_switched");
		}

		/// <summary>
		/// Backs out of targeting to time placement rather than unit selection, after the same
		/// visual cleanup as FinalizePlacement but without removing the timeline preview.
		/// </summary>
		public static void Cancel()
		{
			Cleanup();
			Contexts.sharedInstance.input.ReplaceCombatUIMode(CombatUIModes.Time_Placement);
			AudioUtility.CreateAudioEvent("ui_unit_deselect");
		}

		/// <summary>
		/// Holds the helper clearing shared by cancel and finalize. It leaves the UI mode and the
		/// timeline alone, so each caller chooses where to go next.
		/// </summary>
		public static void Cleanup()
		{
			CIHelperVectorLines.OnPaintedTargetEnd();
			CIHelperVectorLines.OnRangeEnd();
			CIHelperWorldMarkers.OnUnitTargetPaintingEnd();
			CIViewCombatMarkerTargeting.ins.TryExit();
			WorldUICombat.OnRangeEnd();
			CombatUIUtility.UnsetPaintedFlags();
		}
	}
}
