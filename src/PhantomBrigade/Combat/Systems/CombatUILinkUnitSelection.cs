/*
 * Brings the combat UI in line with the current unit selection. A UnitSelected component being
 * added or removed triggers it, but the selection itself is read from the combat context. It
 * closes or resets the action panels, tells the controller, timeline and execution views about the
 * selected persistent unit id, and resets the direction interpolants. It then walks every unit to
 * set the selected state on its combat and projection views. For the selected unit it clears
 * equipment and action selection and plays a select sound, and it refreshes world markers.
 * Projection updates are forced only when a unit's projection selection state actually flipped.
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Input.Components;
using UnityEngine;

namespace PhantomBrigade.Combat.Systems
{
    public class CombatUILinkUnitSelection : ReactiveSystem<CombatEntity>
    {
        /// <summary>
        /// All UnitTag entities; the selection state is rewritten on each of them, not just on the
        /// triggered entities.
        /// </summary>
        IGroup<CombatEntity> unitsGroup;

        readonly CombatContext combat;
        readonly PersistentContext persistent;
        readonly InputContext input;

        public CombatUILinkUnitSelection(Contexts contexts) : base(contexts.combat)
        {
            combat = contexts.combat;
            persistent = contexts.persistent;
            input = contexts.input;
            unitsGroup = contexts.combat.GetGroup(CombatMatcher.UnitTag);
        }

        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
        {
            return context.CreateCollector(CombatMatcher.UnitSelected.AddedOrRemoved());
        }

        protected override bool Filter(CombatEntity entity)
        {
            return true;
        }

        protected override void Execute(List<CombatEntity> entities)
        {
            CIViewCombatMode.ins.RedrawUnitSelection();

            // Null when the context has no selection.
            CombatEntity combatSelectedUnit = combat.hasUnitSelected ? combat.GetEntityWithId(combat.unitSelected.id) : null;
            PersistentEntity persistentSelectedUnit = IDUtility.GetLinkedPersistentEntity(combatSelectedUnit);
            // Stays invalidID when no persistent unit is linked, and views receiving this id get
            // that value.
            int selectedUnitPersistentID = IDUtility.invalidID;
            if (persistentSelectedUnit != null)
            {
                selectedUnitPersistentID = persistentSelectedUnit.id.id;
            }

            // Without a selection the action panel and the selection's unit data view are closed;
            // with one, only the action context menu closes.
            if (combatSelectedUnit == null)
            {
                CIViewCombatAction.ins.TryExit();
                if (CIViewCombatUnitData.instanceSelection != null)
                    CIViewCombatUnitData.instanceSelection.OnExitRequest();
            }
            else
            {
                CIViewCombatAction.ins.CloseContext();
            }

            CIViewTutorial.ins.AdvanceIfTutorialMatches("combat_intro_01");

            // Both interpolants are reset to the midpoint 0.5 on every selection change.
            input.ReplaceCurrentDirectionInterpolant(0.5f);
            input.ReplaceSelectedDirectionInterpolant(0.5f);

            CIControllerCombat.OnSelectedUnitChange(persistentSelectedUnit);
            CIViewCombatTimeline.ins.OnSelectedUnitChange(selectedUnitPersistentID);
            CIViewCombatExecution.ins.OnSelectedUnitChange(selectedUnitPersistentID);
            CIViewBaseCustomizationInfo.ins.TryExit();

            CombatEntity[] units = unitsGroup.GetEntities();
            // The id compared against each unit below; invalidID when nothing is selected.
            int selectedID = combat.hasUnitSelected ? combat.unitSelected.id : IDUtility.invalidID;

            // Painted flags are cleared before the loop and are not set again in this method.
            CombatUIUtility.UnsetPaintedFlags();
            bool anyMarkerSelectionChanged = false;

            foreach (CombatEntity unitEntity in units)
            {
                // Stays false for units without a projection view, so a unit like that which is
                // selected still counts as a change.
                bool previouslySelected = false;

                var id = unitEntity.id.id;
                var isSelected = id == selectedID;

                if (unitEntity.hasCombatView)
                {
                    var combatView = unitEntity.combatView.view;
                    combatView.visualManager.SetSelected(isSelected);
                }

                if (unitEntity.hasProjectionView)
                {
                    var projectionView = unitEntity.projectionView.view;
                    // Read before SetSelected below; swapping the two lines would hide every
                    // change.
                    previouslySelected = projectionView.visualManager.IsSelected();
                    projectionView.visualManager.SetSelected(isSelected);
                }

                var unitLinkedPersistentEntity = IDUtility.GetLinkedPersistentEntity(unitEntity);
                if (unitLinkedPersistentEntity != null)
                {
                    if (unitEntity.hasPosition)
                    {
                        // Only a real flip of selection state updates vector lines and sets the
                        // flag that forces a projection update.
                        if (previouslySelected != isSelected)
                        {
                            anyMarkerSelectionChanged = true;
                            CIHelperVectorLines.OnSelectedUnitChange(unitEntity.id.id, isSelected);
                        }

                        if (isSelected)
                        {
                            // Selecting a unit drops any equipment or action picked for the
                            // previous one.
                            if (input.hasEquipmentSelection)
                                input.RemoveEquipmentSelection();
                            if (input.hasSelectedAction)
                                input.RemoveSelectedAction();
                            AudioUtility.CreateAudioEvent("ui_unit_select");
                        }

                        // Destroyed, hidden and wrecked units get no world marker refresh.
                        if (!unitEntity.isDestroyed && !unitEntity.isHidden && !unitLinkedPersistentEntity.isWrecked)
                        {
                            CIHelperWorldMarkers.OnUnitChange(unitEntity);
                        }
                    }
                }
            }

            ScenarioUtility.RecheckConditionalHints();

            CIViewCombatAction.ins.RefreshSelectedUnitActions();

            // Skips the forced projection update when no projection's selection state changed.
            if (anyMarkerSelectionChanged)
                ActionProjectionSystem.ForceNextUpdate();
        }
    }
}
