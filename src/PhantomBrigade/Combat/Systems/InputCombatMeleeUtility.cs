/*
 * Turns a painted melee attack into a committed action for the selected unit and then tears down
 * the melee targeting UI. Cancel does the same teardown without creating anything.
 * AttemptTargeting reads the selected action, the painted melee data and the painted path from the
 * input context. It then finds a start time that does not overlap other actions, instantiates the
 * action entity, and fills in its movement path, attacker data, empty contact set and collision
 * box. Both methods end by returning the UI to unit selection and clearing the melee shockwave
 * preview on the unit's VFX manager.
 */
using Newtonsoft.Json;
using PhantomBrigade.Data;
using PhantomBrigade.Functions;
using PhantomBrigade.Input;
using PhantomBrigade.Overworld;
using PhantomBrigade.Game;
using PhantomBrigade.Combat.View;
using UnityEngine;
using PhantomBrigade.Input.Components;

namespace PhantomBrigade.Combat.Systems
{
    public static class InputCombatMeleeUtility
    {
        /// <summary>
        /// Checks run in a fixed order: selected and validated action, melee data plus painted
        /// path, combat entity, linked persistent entity, and finally at least two path points. Any
        /// failure logs a warning and returns before an action exists.
        /// </summary>
        public static void AttemptTargeting()
        {
            GameContext game = Contexts.sharedInstance.game;
            CombatContext combat = Contexts.sharedInstance.combat;
            InputContext input = Contexts.sharedInstance.input;

            // Raised before any validation, so the flag is set even when one of the checks below
            // returns early.
            game.isInputBlocked = true;

            if (!input.hasSelectedAction || !input.isActionValidated)
            {
                Debug.LogWarning($"No selected action ({!input.hasSelectedAction}) or no validation confirmation found ({!input.isActionValidated}), can't confirm action");
                return;
            }

            // melee-specific input
            if (!input.hasPaintedDataMelee || !input.hasPaintedPath)
            {
                Debug.LogWarning("No melee data input available, can't confirm action");
                return;
            }

            // verify action owner
            CombatEntity entityCombat = IDUtility.GetSelectedCombatEntity();

            if (entityCombat == null)
            {
                Debug.LogWarning("Failed to find combat entity for action owner");
                return;
            }

            // find the corresponding persistent entity
            PersistentEntity entityPersistent = IDUtility.GetLinkedPersistentEntity(entityCombat);

            if (entityPersistent == null)
            {
                Debug.LogWarning("Failed to find persistent entity for action owner");
                return;
            }

            // not counting replay entries as the base reference point
            float startTimePrevious = ActionUtility.GetLastActionTime(entityCombat, true);

            // determine action duration based on melee data
            DataContainerAction dataAction = DataMultiLinker<DataContainerAction>.GetEntry(input.selectedAction.lookupKey);
            // The duration comes from the painted time placement rather than from dataAction. It
            // is the length tested against the timeline for overlaps below.
            float duration = CombatUIUtility.GetPaintedTimePlacementDuration();

            // update action time target to a free spot before drawing the path
            if (CombatUIUtility.IsIntervalOverlapped(entityCombat.id.id, dataAction, startTimePrevious + 0.001f, duration, out int entityID, IDUtility.invalidID, false))
            {
                // Up to four nudges. Each overlapping action found moves the candidate start to
                // that action's end. For example, a candidate at 5.0 that overlaps an action at
                // 4.5 lasting 2.0 moves to 6.5, and the next pass tests from 6.501. The first free
                // candidate becomes the prediction time target and ends the loop. If the fourth
                // pass still overlaps, the start jumps to the last action time read with the flag
                // false, unlike the first read. If the overlapping action can't be found, that
                // pass changes nothing.
                for (int i = 0; i < 4; i++)
                {
                    // check for overlaps and do a simple nudge to start time if the area is overlapped
                    if (CombatUIUtility.IsIntervalOverlapped(entityCombat.id.id, dataAction, startTimePrevious + 0.001f, duration, out int entityIDOverlapped, IDUtility.invalidID, false))
                    {
                        // find the overlapping action
                        ActionEntity entityAction = IDUtility.GetActionEntity(entityIDOverlapped);
                        if (entityAction != null)
                        {
                            // start this check over for an action that starts at the end of the overlapping action
                            float entityOverlappingStartTime = entityAction.startTime.f;
                            float entityOverlappingDuration = entityAction.duration.f;
                            startTimePrevious = entityOverlappingStartTime + entityOverlappingDuration;

                            // last attempt at placing an action is to put it at the end of the timeline
                            if (i == 3)
                            {
                                startTimePrevious = ActionUtility.GetLastActionTime(entityCombat, false);
                                // Only this last-resort placement and the free-slot branch move
                                // the prediction time target. When nothing overlapped at first,
                                // the target is left as it was.
                                Contexts.sharedInstance.combat.ReplacePredictionTimeTarget(startTimePrevious);
                            }
                        }
                    }
                    else
                    {
                        Contexts.sharedInstance.combat.ReplacePredictionTimeTarget(startTimePrevious);
                        break;
                    }
                }
            }

            PaintedPath pathDrawn = input.paintedPath;
            // This check comes after the prediction target may already have been moved, so a
            // rejected path still leaves that target changed.
            if (pathDrawn.points == null || pathDrawn.points.Count < 2)
            {
                Debug.LogWarning("Melee action has too few points or is null");
                return;
            }

            // The action is created at startTimePrevious itself, without the 0.001 added in the
            // overlap tests. If actionCreated is false the method stops here, before any UI
            // cleanup.
            ActionEntity entity = DataHelperAction.InstantiateSelectedActionEntity(entityCombat, startTimePrevious, out bool actionCreated);
            if (!actionCreated)
            {
                Debug.LogWarning("Failed to instantiate valid action");
                return;
            }

            // add the path to the action as its primary input parameter
            entity.isMovementPathChanged = true;
            // New lists are built from the painted path, so later edits to or clearing of the
            // painted path do not change the movement path stored on the action.
            entity.ReplaceMovementPath(new System.Collections.Generic.List<Vector3>(pathDrawn.points), new System.Collections.Generic.List<Area.AreaNavLink>(pathDrawn.links));

            // there's no way to reposition an action once it has been created so everything else must be customized at this point

            DataContainerAction entryAction = entity.dataLinkAction.data;
            bool hasMeleeWeapon = false;
            // Null when the action has no equipment data or the unit has no part in that socket.
            // Subsystem lookups below are then skipped.
            EquipmentEntity entityWeapon = entryAction.dataEquipment != null ? EquipmentUtility.GetPartInUnit(entityPersistent, entryAction.dataEquipment.partSocket) : null;
            IUnitVisualManager visualManager = entityCombat.combatView.view.visualManager != null ? entityCombat.combatView.view.visualManager : null;

            // determine if the animation can be mirrored to the right side
            if (entryAction.dataEquipment != null)
            {
                // True only for the right equipment socket. Any other socket, or no equipment
                // data, leaves it false, and it is passed on in the attacker data.
                hasMeleeWeapon = entryAction.dataEquipment.partSocket == "equipment_right";
            }

            // find the correct attack name
            int variant = 0;
            // Collision size and offset resolve in three layers: the animation settings' fallback
            // values, then the per-subsystem melee_hit_size and melee_hit_offset, and finally the
            // global override flags, which win over both.
            DataContainerSettingsAnimation animSettings = DataShortcuts.anim;
            Vector3 collisionSize = animSettings.meleeCollisionSizeFallback;
            Vector3 collisionOffset = animSettings.meleeCollisionOffsetFallback;

            // Variant and subsystem overrides are read only when the weapon has a primary
            // activation subsystem with processed activation settings. Otherwise variant stays 0
            // and the fallbacks stand.
            if (entityWeapon != null && entityWeapon.hasPrimaryActivationSubsystem)
            {
                EquipmentEntity entitySubsystem = IDUtility.GetEquipmentEntity(entityWeapon.primaryActivationSubsystem.equipmentID);
                DataContainerSubsystem entrySubsystem = entitySubsystem?.dataLinkSubsystem.data;
                DataBlockSubsystemActivation_V2 activationSettings = entrySubsystem?.activationProcessed;

                if (entitySubsystem != null && activationSettings != null)
                {
                    entrySubsystem.TryGetInt("melee_animation_variant", out variant, 0);

                    // determine transform parented to unit model that we'll use as VFX source
                    // wrapping the transform retrieval over the aiming origin
                    string usedSocket = entityWeapon.partParentUnit.socket;
                    // Socket and hardpoint default to where the weapon and subsystem are mounted.
                    // A non-empty visual override replaces each of them independently.
                    string usedHardpoint = entitySubsystem.subsystemParentPart.hardpoint;
                    if (activationSettings.visual != null)
                    {
                        if (!string.IsNullOrEmpty(activationSettings.visual.localSocketOverride))
                        {
                            usedSocket = activationSettings.visual.localSocketOverride;
                        }
                        if (!string.IsNullOrEmpty(activationSettings.visual.localHardpointOverride))
                        {
                            usedHardpoint = activationSettings.visual.localHardpointOverride;
                        }
                    }

                    // The transform is only looked up and checked here. A missing one logs a
                    // warning but does not stop the action from being set up.
                    Transform transformRoot = visualManager?.GetFXTransform(usedSocket, usedHardpoint);
                    if (transformRoot == null)
                    {
                        Debug.LogWarning($"Melee weapon missing VFX transform");
                    }

                    // use override values for collision size and offset if available
                    entrySubsystem.TryGetVector("melee_hit_size", out collisionSize, animSettings.meleeCollisionSizeFallback);
                    entrySubsystem.TryGetVector("melee_hit_offset", out collisionOffset, animSettings.meleeCollisionOffsetFallback);
                }
            }

            // These global flags are applied last, so they replace any per-subsystem values read
            // above.
            if (animSettings.meleeCollisionSizeOverride)
            {
                collisionSize = animSettings.meleeCollisionSize;
            }
            if (animSettings.meleeCollisionOffsetOverride)
            {
                collisionOffset = animSettings.meleeCollisionOffset;
            }

            // read the melee data and set the corresponding variables on the action
            var dataMelee = input.paintedDataMelee;
            // isOffsetRight, shockwaveKey and partUsed come straight from the painted melee data,
            // while hasMeleeWeapon and variant were worked out above.
            entity.ReplaceMovementMeleeAttacker(dataMelee.isOffsetRight, hasMeleeWeapon, variant, dataMelee.shockwaveKey, dataMelee.partUsed);
            // Each new action gets its own empty set, not shared with any other action.
            entity.ReplaceMovementMeleeContacts(new System.Collections.Generic.HashSet<int>());
            entity.ReplaceMovementMeleeCollision(collisionSize, collisionOffset);

            // audio cue
            AudioUtility.CreateAudioEvent("ui_target_switched");

            // cleanup paint markers
            WorldUICombat.OnPaintedMeleeEnd();
            // Same marker cleanup sequence as Cancel: melee, dash and range markers, the
            // timeline's painted action, the melee marker and world target markers.
            WorldUICombat.OnPaintedDashEnd();
            WorldUICombat.OnRangeEnd(-1, IDUtility.invalidID);
            CIViewCombatTimeline.ins.OnPaintedActionRemoval();
            CIViewCombatMarkerMelee.ins.OnEnd();
            CIHelperWorldMarkers.OnUnitTargetPaintingEnd();

            // switch UI mode out of action targeting
            input.ReplaceCombatUIMode(CombatUIModes.Unit_Selection);
            // Writes back the same value. An Entitas replace still raises a component replacement,
            // so anything listening on this component sees a change.
            combat.ReplacePredictionTimeTarget(Contexts.sharedInstance.combat.predictionTimeTarget.f);

            // remove visual sync for the vfx
            UnitVFXManagerBase manVFX = entityCombat.combatView.view.visualManager.GetVFXManager();
            if (manVFX != null)
            {
                UnitVFXManager manVFXDefault = manVFX as UnitVFXManager;
                if (manVFXDefault != null)
                {
                    manVFXDefault.OnMeleeShockwaveClear();
                }
            }
        }

        /// <summary>
        /// Unlike AttemptTargeting, this creates no action, does not touch the input block flag and
        /// plays the deselect sound. The shockwave cleanup is skipped when no combat entity is
        /// selected.
        /// </summary>
        public static void Cancel()
        {
            Debug.Log("Canceling melee targeting");

            Contexts.sharedInstance.input.ReplaceCombatUIMode(CombatUIModes.Unit_Selection);
            AudioUtility.CreateAudioEvent("ui_unit_deselect");
            WorldUICombat.OnPaintedMeleeEnd();
            WorldUICombat.OnPaintedDashEnd();
            WorldUICombat.OnRangeEnd(-1, IDUtility.invalidID);
            CIViewCombatTimeline.ins.OnPaintedActionRemoval();
            CIViewCombatMarkerMelee.ins.OnEnd();
            CIHelperWorldMarkers.OnUnitTargetPaintingEnd();

            // remove visual sync for the vfx
            CombatEntity selectedEntity = IDUtility.GetSelectedCombatEntity();
            if (selectedEntity != null)
            {
                UnitVFXManagerBase manVFX = selectedEntity.combatView.view.visualManager.GetVFXManager();
                if (manVFX != null)
                {
                    UnitVFXManager manVFXDefault = manVFX as UnitVFXManager;
                    if (manVFXDefault != null)
                    {
                        manVFXDefault.OnMeleeShockwaveClear();
                    }
                }
            }
        }
    }
}
