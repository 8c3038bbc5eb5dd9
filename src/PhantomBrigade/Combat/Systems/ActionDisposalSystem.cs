using System.Collections.Generic;
using Entitas;
using UnityEngine;
using PhantomBrigade.Data;
using PhantomBrigade.Functions;
using PhantomBrigade.Combat.Components;

namespace PhantomBrigade.Combat.Systems
{
    public class ActionDisposalSystem : ReactiveSystem<ActionEntity>
	{
		private readonly CombatContext combat;
		private readonly PersistentContext persistent;
		private readonly ActionContext actionContext;
		private readonly InputContext input;

		private List<int> unitsWithModifiedMovement;

		public ActionDisposalSystem(Contexts contexts) : base(contexts.action)
		{
			combat = contexts.combat;
			persistent = contexts.persistent;
			actionContext = contexts.action;
			input = contexts.input;
		}

		protected override bool Filter(ActionEntity entity)
		{
			return true;
		}

		protected override ICollector<ActionEntity> GetTrigger(IContext<ActionEntity> context)
		{
			return context.CreateCollector(ActionMatcher.Disposed.Added());
		}

		protected override void Execute(List<ActionEntity> actionsToDispose)
		{
			// The list is reused between executions to avoid allocating per batch; it must be
			// cleared first so units from an earlier batch are not reprocessed.
			if (unitsWithModifiedMovement == null)
			{
				unitsWithModifiedMovement = new List<int>();
			}
			else
			{
				unitsWithModifiedMovement.Clear();
			}

			// Remove suspended changes to action projections as some of the disposed actions shouldn't linger on to then be projected anyway
			if (!combat.Simulating)
			{
				ActionProjectionSystem.ForceNextUpdate();
			}

			var time = combat.simulationTime.f;
			float turnTimeEnd = combat.currentTurn.i * combat.turnLength.i;

			var actionRemoved = false;
			var logActions = DataShortcuts.sim.logCombatActions;

			for (int i = 0; i < actionsToDispose.Count; i++)
			{
				var action = actionsToDispose[i];
				var actionID = action.id.id;

				// Only actions still pending in the plan set actionRemoved: scheduled attacks,
				// extrapolated movement and completed actions are skipped, so UI and objective
				// refreshes run only when the player's plan actually shrinks.
				if (!action.hasScheduledAttack && !action.isMovementExtrapolated && !action.CompletedAction)
				{
					actionRemoved = true;
				}
				
				action.isDestroyed = true;

				if (action.hasOwnedCombatEntity)
				{
					var ownedCombatEntityID = action.ownedCombatEntity.combatID;
					var ownedCombatEntity = IDUtility.GetCombatEntity(ownedCombatEntityID);

					if (ownedCombatEntity != null)
					{
						ownedCombatEntity.isDestroyed = true;

						if (ownedCombatEntity.hasEnergyBeamProjection)
						{
							CombatReplayHelper.OnBeamEnd(ownedCombatEntity);
						}
					}
				}

				// Not an action assigned to any entity, no point doing anything here
				if (action.hasActionOwner)
				{
					var combatID = action.actionOwner.combatID;

					var combatEntity = IDUtility.GetCombatEntity(combatID);
					var persistentEntity = IDUtility.GetLinkedPersistentEntity(combatEntity);

					// Disposal hooks, events and marker cleanup all need both entities; without
					// them the action is still marked destroyed above but nothing else runs.
					if (combatEntity == null || persistentEntity == null)
					{
						continue;
					}

					if (action.hasEventsOnDispose)
					{
						DataHelperAction.InvokeEventsOnDispose(combatEntity, action);
						// The flag is cleared after invoking so the events cannot fire twice if
						// the action is seen again before destruction.
						action.hasEventsOnDispose = false;
					}

					var dataCore = action.hasDataLinkActionCore ? action.dataLinkActionCore.data : null;

					if (dataCore != null && dataCore.functionsOnDispose != null)
					{
						foreach (var function in dataCore.functionsOnDispose)
						{
							function.Run(combatEntity, action);
						}
					}

					// Remove timeline block
					CIViewCombatTimeline.ins.OnPlannedActionRemoval(persistentEntity.id.id, actionID);
					
					// Remove movement path
					if (action.isOnPrimaryTrack && action.hasMovementPath)
					{
						CIHelperVectorLines.OnPlannedPathRemoval(combatID, actionID);
						CIHelperWorldMarkers.OnPlannedPathRemoval(combatID, actionID);

						// Each unit is recorded once, so the origin refresh below runs once per
						// unit even when several of its paths are removed.
						if (!unitsWithModifiedMovement.Contains(combatID))
						{
							unitsWithModifiedMovement.Add(combatID);
						}

						// Disposal of movement marks some subsequent movement actions for deletion as well
						// They're treated as trailing children and will display errors because their path is out of date without the actions

						var name = persistentEntity.nameInternal.s;

						var actionsWithOwner = actionContext.GetEntitiesWithActionOwner(combatID);
						var actionStartTime = action.startTime.f;
						var actionEndTime = action.startTime.f + action.duration.f;

						// Trailing movement is cascaded only when this action runs past the turn
						// end (or roughly equal to it counts as inside). A path finishing within
						// the turn leaves later actions alone.
						if (!(actionEndTime < turnTimeEnd || UtilityMath.RoughlyEqual(actionEndTime, turnTimeEnd)))
						{
							foreach (var referencedAction in actionsWithOwner)
							{
								// Locked, already disposed and the action itself are skipped.
								// Newly flagged actions gain Disposed, which re-triggers this
								// system on a later pass rather than in this batch.
								if (!referencedAction.isDisposed && referencedAction.hasStartTime && referencedAction.hasDuration && !referencedAction.isLocked && referencedAction.id.id != actionID)
								{
									// Any primary-track action starting at or after the removed
									// one is dropped, including one starting at the same instant.
									if (referencedAction.startTime.f >= actionStartTime && referencedAction.isOnPrimaryTrack)
									{
										referencedAction.isDisposed = true;
									}
								}
							}
						}
					}
					
					// Remove attack path
					if (action.hasTargetedEntity || action.hasTargetedPoint)
					{
						CIHelperVectorLines.OnPlannedTargetRemoval(combatID, actionID);
						CIHelperWorldMarkers.OnTargetedActionDisposal(combatID, actionID);

						if (action.hasTargetedPoint)
						{
							CIHelperWorldMarkers.OnPositionTargetRemoval(combatID, actionID);
						}
					}

					// Remove reaction path
					if (action.isReaction)
					{
						CIHelperVectorLines.OnPlannedTargetRemoval(combatID, actionID);
					}
				}
			}

			// Update movement path origin
			if (unitsWithModifiedMovement.Count > 0)
			{
				// Runs after the whole batch so the new pathing origin reflects every removal, not
				// just the first.
				for (int i = 0; i < unitsWithModifiedMovement.Count; i++)
				{
					var combatID = unitsWithModifiedMovement[i];
					
					var combatEntity = IDUtility.GetCombatEntity(combatID);

					if (combatEntity != null)
					{
						var pathPaintOriginNew = PathUtility.GetPathingOrigin(combatEntity);

						CIHelperWorldMarkers.OnUnitPathChange(combatEntity, pathPaintOriginNew);
						
						if (combat.hasUnitSelected && combat.unitSelected.id == combatID)
						{
							// The selected unit's paint origin is updated too, so new path drawing
							// starts from the new end of its plan.
							input.ReplacePathPaintOrigin(PathUtility.GetPathingOrigin(combatEntity));
						}

						var actionsWithOwner = actionContext.GetEntitiesWithActionOwner(combatID);

						foreach (var action in actionsWithOwner)
						{
							// Remaining paths are flagged changed because their start point may
							// have moved with the removed actions.
							if (action.hasMovementPath && !action.isDisposed)
							{
								action.isMovementPathChanged = true;
							}
						}
					}
				}
			}

			if (!combat.Simulating && actionRemoved)
			{
				// Refresh context recaches info about selected remote objectives for extraction and any future tables
				CIViewCombatAction.ins.CloseContext();

				// Refresh circular indicators that show combat multiplier bonuses around unit when actions are removed/added
				ScenarioUtility.RecheckConditionalHints(forceRefresh: false);

				// Also refresh the scenario state to help player keep track of state of some objectives
				CombatUtilities.AddScenarioStateRefreshContext(ScenarioStateRefreshContext.OnActionDestroyed);
			}

			// Unit tabs are redrawn on every execution, even during simulation or when nothing
			// counted as removed.
			CIViewCombatMode.ins.RedrawUnitTabs();
		}
	}
}
