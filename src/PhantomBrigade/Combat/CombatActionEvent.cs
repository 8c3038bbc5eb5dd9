/*
 * Static handlers that apply combat events to a unit: destruction, retreat, ejection, crash start
 * and end, action cleanup, forced crashes and beam reflection. Each works on the combat entity,
 * its linked persistent entity and the pilot. They set lifecycle flags such as isWrecked,
 * isFunctional, isRetreated and isEjected, drive the physics puppet through crash and death
 * states, and refresh the combat UI through tabs, markers and logs. Only the beam-reflection
 * handlers read their action argument.
 */
using UnityEngine;
using Entitas;
using Rewired;
using PhantomBrigade.Combat.View;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Data;
using RootMotion.Dynamics;

namespace PhantomBrigade.Combat
{
    public static class CombatActionEvent
    {
        /// <summary>
        /// The guards stop repeat work. A destroyed or already wrecked unit returns at once, and
        /// with cancelIfInactive a non-functional unit is skipped too.
        /// </summary>
        public static void OnDestruction(CombatEntity unitCombat, bool cancelIfInactive)
        {
            if (unitCombat.isDestroyed)
                return;

            var unitPersistent = unitCombat.GetLinkedPersistentEntity();
            if (unitPersistent == null || unitPersistent.isWrecked)
                return;

            if (cancelIfInactive)
            {
                if (!unitPersistent.isFunctional)
                    return;
            }

            // A pilot still aboard dies with the unit, while an ejected pilot is left alive.
            var pilotUnassigned = unitPersistent.GetLinkedPilot();
            if (pilotUnassigned != null && !pilotUnassigned.isEjected)
            {
                pilotUnassigned.isDeceased = true;
                CIControllerCombat.OnPilotUpdate(unitPersistent, false);
            }

            unitPersistent.isFunctional = false;
            // Setting isWrecked here is what makes any later call return at the wrecked guard
            // above.
            unitPersistent.isWrecked = true;
            CIViewCombatMode.ins.RedrawUnitTabs();

            // Every part in the unit goes through the part destruction logic, with this combat
            // entity as the owner and null for the other inputs.
            var parts = EquipmentUtility.GetPartsInUnit(unitPersistent);
            foreach (var part in parts)
            {
                EquipmentUtility.OnPartDestruction(unitCombat, null, unitPersistent, part, null);
            }

            if (unitCombat.hasMechAnimationView)
            {
                var mechView = unitCombat.mechAnimationView.view;
                var puppetView = unitCombat.puppetView.view;

                if (mechView != null)
                {
                    // The crash state is set to start and the get-up state to unresponsive, so the
                    // puppet will not try to stand again. The puppet is then made active and dead,
                    // with internal collisions and angular limits enabled on kill.
                    puppetView.puppetBehaviour.crashState = RootMotion.Dynamics.BehaviourPuppet.CrashState.onCrashStart;
                    puppetView.puppetBehaviour.getUpState = RootMotion.Dynamics.BehaviourPuppet.GetUpState.Unresponsive;
                    if (mechView.puppet != null)
                    {
                        mechView.puppet.stateSettings.enableInternalCollisionsOnKill = true;
                        mechView.puppet.stateSettings.enableAngularLimitsOnKill = true;
                        mechView.puppet.mode = PuppetMaster.Mode.Active;
                        mechView.puppet.state = PuppetMaster.State.Dead;
                    }
                }
            }
        }

        /// <summary>
        /// This overload ignores the action. Here cancelIfInactive defaults to true, so units
        /// already non-functional are skipped.
        /// </summary>
        public static void OnDestruction(CombatEntity unitCombat, ActionEntity action, bool cancelIfInactive = true)
        {
            OnDestruction(unitCombat, cancelIfInactive);
        }

        /// <summary>
        /// A retreat needs a functional persistent unit, an active check and a position where
        /// retreat is available. If the position fails, a warning is logged and nothing changes. If
        /// it succeeds, the retreat is applied, the scenario step is pinged, and the selection and
        /// camera target are cleared when this unit was the one shown.
        /// </summary>
        public static void OnRetreat(CombatEntity unitCombat, ActionEntity action)
        {
            Debug.Log("CombatActionEvent | OnRetreat | " + unitCombat.ToLog());

            var unitPersistent = unitCombat.GetLinkedPersistentEntity();
            if (unitPersistent == null)
                return;
            if (!unitPersistent.isFunctional)
                return;

            var unitCallsign = unitPersistent.GetLinkedPilot().GetPilotCallsignText();

            bool isFunctional = ScenarioUtility.IsUnitActive(unitPersistent, unitCombat, true, true, true);
            if (!isFunctional)
                return;

            // Retreat availability is judged only at the unit's current position.
            bool isEscapePossible = ScenarioUtility.IsRetreatAvailableAtPosition(unitCombat.position.v);
            if (!isEscapePossible)
            {
                var log = Txt.Get("ui_overworld", "log_combat_retreat_failed");
                CIViewOverworldLog.AddMessage(unitCallsign + ": " + log, "warning_primary", UIColorType.Hover, true);
                CIViewCombatEventLog.AddMessageEventUnit(unitCombat, log);
                return;
            }

            OnRetreatApplication(unitCombat);
            var scenario = ScenarioUtility.GetCurrentStep();
            WorldUICombat.OnRetreatPing(scenario.key);

            var cmb = Contexts.sharedInstance.combat;
            // The selected unit is looked up by ID so it can be compared with the retreating
            // entity.
            var unitDisplayed = cmb.hasUnitSelected ? cmb.GetEntityWithId(cmb.unitSelected.id) : null;
            if (unitDisplayed == unitCombat)
            {
                cmb.RemoveUnitSelected();
                GameCameraSystem.ClearTarget();
            }
        }

        /// <summary>
        /// Takes the unit out of play without wrecking it. Its status effects are removed, it is
        /// hidden and marked retreated, and its actions from the current simulation time on are
        /// destroyed. UI markers and overlays are then dropped, and the success message is logged.
        /// </summary>
        public static void OnRetreatApplication(CombatEntity unitCombat)
        {
            var cmb = Contexts.sharedInstance.combat;
            int unitID = unitCombat.id.id;

            UnitStatusUtility.RemoveAllStatus(unitCombat);

            unitCombat.isHidden = true;
            unitCombat.isRetreated = true;
            CombatUtilities.AddScenarioStateRefreshContext(ScenarioStateRefreshContext.OnUnitDisabled);
            // Passes the same flags as DestroyAllActions, so locked actions are removed as well.
            ActionUtility.DestroyActionsFromTime(unitCombat, cmb.simulationTime.f, false, true);

            // Effects are cleared on the mech view if there is one, otherwise on the tank view.
            if (unitCombat.hasMechAnimationView)
            {
                var mechView = unitCombat.mechAnimationView.view;
                if (mechView != null && mechView.visual != null)
                {
                    mechView.visual.vfx.ClearEffects();
                }
            }
            else if (unitCombat.hasTankAnimationView)
            {
                var tankView = unitCombat.tankAnimationView.view;
                if (tankView != null && tankView.visual != null)
                {
                    tankView.visual.vfx.ClearEffects();
                }
            }

            Debug.Log("Evacuated unit " + unitCombat.ToLog());

            CIHelperWorldMarkers.OnUnitControlChanged(unitID);
            CIHelperWorldMarkers.OnUnitRemoval(unitCombat.id.id);
            CIHelperOverlays.OnUnitVisibilityChanged(unitID, false);
            CIViewCombatMode.ins.RedrawUnitTabs();
            // Selection moves to the first tab, because the retreated unit's tab no longer
            // applies.
            CIViewCombatMode.ins.OnUnitSelectionByIndex(0);

            string unitCallsign = unitCombat.GetLinkedPersistentEntity().GetLinkedPilot().GetPilotCallsignText();
            var log = Txt.Get("ui_overworld", "log_combat_retreat_success");
            CIViewOverworldLog.AddMessage(unitCallsign + ": " + log, true);
            CIViewCombatEventLog.AddMessageEventUnit(unitCombat, log);

            CombatReplayHelper.OnUnitVisibilityChange(unitCombat);
        }

        public static void OnEjection(CombatEntity unitCombat, ActionEntity action = null)
        {
            Debug.Log("CombatActionEvent | OnEjection");

            // The pilot is read before the link is removed. The link is removed even when the
            // checks below then return early.
            var unitPersistent = unitCombat.GetLinkedPersistentEntity();
            var unitPilot = unitPersistent.GetLinkedPilot();
            if (unitPersistent.hasEntityLinkPilot)
                unitPersistent.RemoveEntityLinkPilot();

            if (unitPilot == null || unitPilot.isEjected || !unitPilot.hasEntityLinkPersistentParent)
                return;

            if (unitPilot.hasPilotHealth && unitPilot.hasPilotStats && unitPilot.hasPilotHealth)
            {
                float currentHealth = unitPilot.pilotHealth.f;
                float limit = unitPilot.pilotStats.healthLimit;
                // Random.Range with ints excludes the upper bound, so the loss is 0 to 20. For
                // example, health 50, limit 100 and a roll of 13 gives 37. The clamp keeps the
                // result between 1 and the limit.
                float healthAfterEjection = Mathf.Clamp(currentHealth - UnityEngine.Random.Range(0, 21), 1, limit);
                unitPilot.ReplacePilotHealth(healthAfterEjection);
                if (healthAfterEjection <= 0)
                    unitPilot.isDeceased = true;
            }

            // Clearing out actions for a unit that is "destroyed" will prevent unit from fulfilling remaining orders
            // which generates problems in other systems if waypoints need to be cleared, etc.
            UnitUtilities.OnHandleInactiveUnitCollision(unitCombat);

            if (unitCombat.hasMechAnimationView && unitCombat.mechAnimationView.view != null)
            {
                var mechView = unitCombat.mechAnimationView.view;
                if (mechView != null && mechView.visual != null)
                    mechView.visual.OnPilotEscape();
            }

            // Marking the pilot ejected and unlinking it from the unit makes later lookups treat
            // the unit as unpiloted.
            unitPilot.isEjected = true;
            unitPilot.RemoveEntityLinkPersistentParent();
            CombatUtilities.AddScenarioStateRefreshContext(ScenarioStateRefreshContext.OnUnitDisabled);
            CIHelperWorldMarkers.OnUnitVisibilityChanged(unitCombat.id.id, false);
            CIControllerCombat.OnPilotUpdate(unitPersistent, false);
            CIViewCombatMode.ins.RedrawUnitTabs();
            CIViewCombatEventLog.AddMessageEventUnit(unitCombat, Txt.Get("ui_combat", "overlay_flag_ejected"));
        }

        /// <summary>
        /// The animation timer restarts at zero, the visual manager is told the crash began, and
        /// the aim flags are cleared. The puppet is then killed into a ragdoll.
        /// </summary>
        public static void OnCrashStart(CombatEntity unitCombat, ActionEntity action)
        {
            var unitPersistent = unitCombat.GetLinkedPersistentEntity();
            if (unitCombat == null)
                return;

            unitCombat.ReplaceAnimationTimer(0f);

            if (unitCombat.hasCombatView)
            {
                var combatView = unitCombat.combatView.view;
                if (combatView != null)
                {
                    combatView.visualManager?.OnUnitCrash(true);
                }
            }

            if (unitCombat.hasMechAnimationView)
            {
                var mechView = unitCombat.mechAnimationView.view;
                var puppetView = unitCombat.puppetView.view;
                if (mechView != null)
                {
                    puppetView.puppetBehaviour.crashState = RootMotion.Dynamics.BehaviourPuppet.CrashState.onCrashStart;
                    mechView.SetBool(AnimParamsHashed.isAimingL, false, ref mechView.isAimingLLast);
                    mechView.SetBool(AnimParamsHashed.isAimingR, false, ref mechView.isAimingRLast);

                    // Get-up is disabled when there is no pilot or the unit is non-functional or
                    // wrecked, so only crewed, working units can stand again.
                    if (unitPersistent.GetLinkedPilot() == null || !unitPersistent.isFunctional || unitPersistent.isWrecked)
                    {
                        puppetView.puppetBehaviour.getUpState = RootMotion.Dynamics.BehaviourPuppet.GetUpState.Unresponsive;
                    }

                    // Skips a puppet that is already dead, for example after OnDestruction.
                    if (mechView.puppet != null && mechView.puppet.state != PuppetMaster.State.Dead)
                    {
                        mechView.puppet.stateSettings.enableInternalCollisionsOnKill = true;
                        mechView.puppet.stateSettings.enableAngularLimitsOnKill = true;
                        mechView.puppet.mode = PuppetMaster.Mode.Active;
                        mechView.puppet.state = PuppetMaster.State.Dead;
                    }
                }
            }

            CIViewCombatMode.ins.RedrawUnitTabs();
        }

        /// <summary>
        /// Velocities are always zeroed. An ejected or wrecked unit stops there, while other units
        /// end their crash, snap to the ground and have their puppet restored.
        /// </summary>
        public static void OnCrashEnd(CombatEntity unitCombat, ActionEntity action)
        {
            var unitPersistent = unitCombat.GetLinkedPersistentEntity();
            var unitPilot = unitPersistent.GetLinkedPilot();

            unitCombat.ReplaceVelocity(Vector3.zero);
            unitCombat.ReplaceAngularVelocity(Vector3.zero);

            bool unitEjected = unitPilot == null;
            if (unitEjected || unitPersistent.isWrecked)
                return;

            unitCombat.isCrashing = false;
            CIControllerCombat.OnPilotUpdate(unitPersistent, false);

            if (unitCombat.hasCombatView)
            {
                var combatView = unitCombat.combatView.view;
                if (combatView != null)
                {
                    combatView.visualManager?.OnUnitCrash(false);
                }

                if (DataShortcuts.sim.crashingGroundOnEnd)
                {
                    // The ray starts above the unit. With position y 0 and an offset of 5, a
                    // sphere is cast down from y 5 for up to 100 units against environment and
                    // debris.
                    var rayOrigin = unitCombat.position.v + Vector3.up * DataShortcuts.sim.crashingGroundRayOffset;
                    var ray = new Ray(rayOrigin, Vector3.down);
                    var rayRadius = DataShortcuts.sim.crashingGroundCastRadius;

                    if (Physics.SphereCast(ray, rayRadius, out var cce, 100f, LayerMasks.environmentAndDebrisMask))
                    {
                        var newAnimationHeight = cce.point;
                        unitCombat.ReplacePositionTarget(newAnimationHeight);
                        // The hit point replaces both the target and the current position, so the
                        // unit does not drift back to its old height.
                        unitCombat.ReplacePosition(newAnimationHeight);
                    }
                }
            }

            if (unitPersistent != null && unitCombat.hasMechAnimationView && unitPersistent.isFunctional)
            {
                var puppetView = unitCombat.puppetView.view;
                if (puppetView != null)
                {
                    puppetView.puppetBehaviour.crashState = RootMotion.Dynamics.BehaviourPuppet.CrashState.onCrashEnd;
                    puppetView.puppetBehaviour.getUpState = RootMotion.Dynamics.BehaviourPuppet.GetUpState.Standing;
                    if (puppetView.puppetMaster != null)
                    {
                        // The puppet goes back to kinematic and alive, and the refresh runs after
                        // a 0.1 second scaled delay.
                        puppetView.puppetMaster.mode = PuppetMaster.Mode.Kinematic;
                        puppetView.puppetMaster.state = PuppetMaster.State.Alive;
                        Co.DelayScaled(0.1f, puppetView.RefreshPuppet);
                        var mechAnimationView = unitCombat.mechAnimationView.view;
                        // isCrashing was cleared above, so this sets mechStanding to true.
                        bool ready = !unitCombat.isCrashing;
                        mechAnimationView.animator.SetBool(AnimParamsHashed.mechStanding, ready);
                    }
                }
            }

            CIViewCombatMode.ins.RedrawUnitTabs();
        }

        /// <summary>
        /// This differs from DestroyAllActions only in the last flag, which is false here, so
        /// locked actions are kept.
        /// </summary>
        public static void DestroyUnlockedActions(CombatEntity unitCombat, ActionEntity action)
        {
            Debug.Log("CombatActionEvent | DestroyActionsAtSimTime");

            float time = Contexts.sharedInstance.combat.simulationTime.f;
            ActionUtility.DestroyActionsFromTime(unitCombat, time, false, false);
        }

        public static void DestroyAllActions(CombatEntity unitCombat, ActionEntity action)
        {
            Debug.Log("CombatActionEvent | DestroyActionsAtSimTime");

            float time = Contexts.sharedInstance.combat.simulationTime.f;
            ActionUtility.DestroyActionsFromTime(unitCombat, time, false, true);
        }

        public static void CrashUnit(CombatEntity unitCombat, ActionEntity action = null)
        {
            // The crash side is chosen at random, and the crash starts at the current simulation
            // time.
            var side = Utilities.RandomChoice("left", "right");
            var timeCurrent = Contexts.sharedInstance.combat.simulationTime.f;
            ActionUtility.CrashEntity(unitCombat, side, timeCurrent, true, true, false, true, default(Vector3));
        }

        public static void OnScrambleGuidance(CombatEntity unitCombat, ActionEntity action)
        {
        }

        public static void OnBeamReflectStart(CombatEntity unitCombat, ActionEntity action)
        {
            var targetedEntity = action.hasTargetedEntity ? action.targetedEntity.combatID : IDUtility.invalidID;
            var targetedPoint = action.hasTargetedPoint ? action.targetedPoint.v : Vector3.zero;
            var arc = DataShortcuts.sim.shieldBeamReflectionArc;
            // The arc is the full cone in degrees and the cosine of its half is stored. An arc of
            // 90 gives cos 45°, about 0.707. Missing targets fall back to the invalid ID and the
            // zero vector.
            var arcCosine = Mathf.Cos(((float)arc / 2f) * Mathf.Deg2Rad);
            unitCombat.ReplaceBeamReflector(targetedEntity, targetedPoint, arcCosine, action.id.id);
        }

        public static void OnBeamReflectEnd(CombatEntity unitCombat, ActionEntity action)
        {
            var br = unitCombat.hasBeamReflector ? unitCombat.beamReflector : null;
            // The reflector is removed only when it was created by this same action, so ending an
            // older action does not cancel a newer reflector.
            if (br != null && br.ownerId == action.id.id)
                unitCombat.RemoveBeamReflector();
        }
    }
}
