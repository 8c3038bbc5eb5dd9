/*
 * Decides which combat unit a selection click refers to. AttemptUnitSelection tries an already
 * targeted unit, then the collider under the pointer, then the closest unit within 5 of the
 * selector. Only when the simulation is not running does it go on to a movement path line and
 * finally a path-end marker. Each picker filters candidates through IsSelectable. Hitting the
 * already selected unit may open its action context, while hitting a new unit replaces the
 * selected unit id in the combat context.
 */
using PhantomBrigade.Data;
using PhantomBrigade.Functions;
using PhantomBrigade.Linking;
using UnityEngine;

namespace PhantomBrigade.Combat.Systems
{
	public static class InputCombatUnitSelectionUtility
	{
		/// <summary>
		/// Rejects null, hidden, destroyed, position-less and untargetable-tagged units. Every
		/// picker below relies on this check.
		/// </summary>
		public static bool IsSelectable(CombatEntity combatEntity)
		{
			if (combatEntity == null)
			{
				return false;
			}

			if (combatEntity.isHidden)
			{
				return false;
			}

			if (combatEntity.isDestroyed)
			{
				return false;
			}

			if (!combatEntity.hasPosition)
			{
				return false;
			}

			bool tagged = ScenarioUtility.IsUnitTagged(combatEntity, "flag_untargetable");
			if (tagged)
			{
				return false;
			}

			return true;
		}

		public static CombatEntity AttemptSelectionByScreenPoint(Vector3 selectorSize)
		{
			ICombatEntityLink selectorHit = PhysicsService.CheckScreenPointOverlap<ICombatEntityLink>(LayerMasks.unitSelectionMask, selectorSize, false);
			CombatEntity combat = selectorHit?.GetLinkedCombatEntity();
			if (combat != null) {
				if (IsSelectable(selectorHit.GetLinkedCombatEntity())) {
					return combat;
				}
			}
			return null;
		}

		public static CombatEntity AttemptSelectionByPathEnd(Vector3 selectorSize)
		{
			CombatContext combat = Contexts.sharedInstance.combat;
			InputContext input = Contexts.sharedInstance.input;
			PathEnd pathEnd = PhysicsService.CheckScreenPointOverlap<PathEnd>(LayerMasks.unitPathEndMask, selectorSize, false);
			bool pathEndHit = pathEnd != null;
			// A path-end hit counts only when it belongs to the unit recorded as being in sensor
			// proximity in the input context.
			if (pathEndHit && input.hasUnitToSensorProximity && input.unitToSensorProximity.id == pathEnd.unitID) {
				CombatEntity unit = combat.GetEntityWithId(pathEnd.unitID);
				if (IsSelectable(unit)) {
					return unit;
				}
			}
			return null;
		}

		/// <summary>
		/// Looks for a movement action line within 3 of the selector position. On success it writes
		/// the point reported by the path lookup into position; otherwise it leaves position
		/// untouched.
		/// </summary>
		public static CombatEntity AttemptSelectionByPath(Vector3 selectorPosition, ref Vector3 position)
		{
			CombatContext combat = Contexts.sharedInstance.combat;
			bool targetPathAvailable = CIHelperVectorLines.IsPathAvailableAtLocation(selectorPosition, 3f, IDUtility.invalidID, out int targetUnitID, out int targetUnitActionID, out float t, out Vector3 targetPos);
			if (targetPathAvailable) {
				ActionEntity actionEntity = Contexts.sharedInstance.action.GetEntityWithId(targetUnitActionID);
				if (actionEntity != null && actionEntity.hasStartTime && actionEntity.hasDuration && actionEntity.hasMovementPath) {
					CombatEntity unit = combat.GetEntityWithId(targetUnitID);
					if (IsSelectable(unit)) {
						position = targetPos;
						return unit;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Compares both the live and the projected position of each selectable unit and keeps the
		/// single closest match. position receives whichever of the two was closer. Example: a unit
		/// 7 away whose projection is 4 away is chosen at its projected position, because 4 is
		/// within the limit of 5. A null or empty array returns null.
		/// </summary>
		public static CombatEntity AttemptSelectionByProximity(CombatEntity[] combatEntities, Vector3 selectorPosition, ref Vector3 position)
		{
			if (combatEntities != null && combatEntities.Length > 0) {
				float minDist = float.MaxValue;
				// Stays invalid when no unit is selectable. In that case minDist remains at the
				// maximum float, so the limit check fails.
				int selectedUnit = IDUtility.invalidID;
				for (int i = 0; i < combatEntities.Length; i++) {
					CombatEntity unit = combatEntities[i];
					if (!IsSelectable(unit)) {
						continue;
					}

					float distanceUnit = Vector3.Distance(selectorPosition, unit.position.v);
					float distanceUnitProjected = float.MaxValue;
					if (unit.hasProjectedPosition) {
						distanceUnitProjected = Vector3.Distance(selectorPosition, unit.projectedPosition.v);
					}

					if (distanceUnit < minDist) {
						minDist = distanceUnit;
						selectedUnit = unit.id.id;
						position = unit.position.v;
					}

					if (distanceUnitProjected < minDist) {
						minDist = distanceUnitProjected;
						selectedUnit = unit.id.id;
						position = unit.projectedPosition.v;
					}
				}

				if (minDist <= 5) {
					return IDUtility.GetCombatEntity(selectedUnit);
				}
			}
			return null;
		}

		public static void AttemptUnitSelection(CombatEntity[] combatEntities)
		{
			InputContext input = Contexts.sharedInstance.input;
			GameContext game = Contexts.sharedInstance.game;
			CombatContext combat = Contexts.sharedInstance.combat;
			bool isSimulating = combat.Simulating;

			// This value is only logged: 0 for proximity, 1 for a path line, 2 for a path end, and
			// -1 for the earlier pickers.
			int selectMethod = -1;
			// Falls back to the camera focus point and a 3 by 3 by 3 selector when the input
			// context has no selector data.
			Vector3 selectorPosition = input.hasSelectorLocation ? input.selectorLocation.v : GameCameraSystem.GetFocusPoint();
			Vector3 selectorSize = input.hasSelectorSize ? input.selectorSize.v : Vector3.one * 3;
			CombatEntity unitTarget = null;

			if (combat.hasUnitTargeted) {
				unitTarget = combat.unitTargeted.id.GetCombatEntity();
			}

			if (unitTarget == null) {
				unitTarget = AttemptSelectionByScreenPoint(selectorSize);
			}

			Vector3 position = (unitTarget != null && unitTarget.hasPosition) ? unitTarget.position.v : Vector3.zero;
			if (unitTarget == null) {
				unitTarget = AttemptSelectionByProximity(combatEntities, selectorPosition, ref position);
				if (unitTarget != null) {
					selectMethod = 0;
				}
			}

			// Path-based picking is skipped while the combat simulation runs.
			if (!isSimulating) {
				if (unitTarget == null) {
					unitTarget = AttemptSelectionByPath(selectorPosition, ref position);
					if (unitTarget != null) {
						selectMethod = 1;
					}
				}

				if (unitTarget == null) {
					unitTarget = AttemptSelectionByPathEnd(selectorSize);
					if (unitTarget != null) {
						selectMethod = 2;
					}
					position = (unitTarget != null && unitTarget.hasPosition) ? unitTarget.position.v : Vector3.zero;
				}
			}

			// No final feedback was received - halt the process
			if (unitTarget == null) {
				return;
			}

			// Unit found is friendly but can't be controlled - halt the process
			bool isUnitFriendly = CombatUIUtility.IsUnitFriendly(unitTarget);
			bool isUnitControllable = unitTarget.isPlayerControllable;
			if (isUnitFriendly && !isUnitControllable) {
				return;
			}

			// Input is blocked only once a usable unit is found. Clicks that hit nothing, or hit
			// an uncontrollable friendly unit, leave the flag untouched.
			game.isInputBlocked = true;

			// Replace or open context
			if (combat.hasUnitSelected && combat.unitSelected.id == unitTarget.id.id) {
				// Clicking the unit that is already selected opens its action context, but only
				// while combat is unresolved, the UI is in unit selection and the unit is player
				// controllable. In every case the selection itself is left unchanged.
				bool resolved = ScenarioUtility.IsCombatResolved();
				var mode = Contexts.sharedInstance.input.combatUIMode.e;
				if (!resolved && mode == PhantomBrigade.Input.Components.CombatUIModes.Unit_Selection && CombatUIUtility.IsUnitPlayerControllable(unitTarget)) {
					CIViewCombatAction.ins.OpenContext();
				}
				return;
			}
			combat.ReplaceUnitSelected(unitTarget.id.id);
			PersistentEntity selected = unitTarget.GetLinkedPersistentEntity();
			Debug.Log($"Replaced selected entity with {selected.ToLog()} / {unitTarget.ToLog()} | Mode: {input.combatUIMode.e} | Method: {selectMethod}");
		}
	}
}
