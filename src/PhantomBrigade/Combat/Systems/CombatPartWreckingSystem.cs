/*
 * Reacts when an equipment part becomes wrecked and carries the loss over to the unit that owns
 * it. Each wrecked, non-destroyed part first has its integrity and barrier zeroed. The owning unit
 * is then found through the part's parent persistent ID and its linked combat entity. For a unit
 * with a combat view, the part's socket sets a lost-socket flag in execution history and may post
 * an event log line. It also drives socket destruction visuals and overlays, disables ragdoll
 * joints for optional arm sockets, and flags a composite root for refresh.
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Combat.View;
using PhantomBrigade.Data;
using PhantomBrigade.Overworld;
using UnityEngine;

namespace PhantomBrigade.Combat.Systems
{
    public class CombatPartWreckingSystem : ReactiveSystem<EquipmentEntity>
    {
        private readonly GameContext game;
        private readonly CombatContext combat;
        private readonly PersistentContext persistent;

        public CombatPartWreckingSystem(Contexts contexts) : base(contexts.equipment)
        {
            game = contexts.game;
            combat = contexts.combat;
        }

        /// <summary>
        /// A part is queued only when the Wrecked component is added, so it is handled once per
        /// wreck and not on every later change.
        /// </summary>
        protected override ICollector<EquipmentEntity> GetTrigger(IContext<EquipmentEntity> context)
        {
            // check any part that got wrecked
            return context.CreateCollector(EquipmentMatcher.Wrecked.Added());
        }
        
        /// <summary>
        /// Re-checks at execution time, because between collection and Execute a part may have lost
        /// its wrecked flag or been destroyed. Equipment that is not a part is ignored.
        /// </summary>
        protected override bool Filter(EquipmentEntity entity)
        {
            return entity.isPart && entity.isWrecked && !entity.isDestroyed;
        }

        protected override void Execute(List<EquipmentEntity> entities)
        {
            for (int i = 0; i < entities.Count; i++)
            {
                EquipmentEntity part = entities[i];

                // Values are replaced only when they are not already roughly zero, which avoids
                // replace events on parts already at zero.
                if (!UtilityMath.RoughlyEqual(part.integrityNormalized.f, 0f))
                    part.ReplaceIntegrityNormalized(0f);
                if (!UtilityMath.RoughlyEqual(part.barrierNormalized.f, 0f))
                    part.ReplaceBarrierNormalized(0f);
                
                // socketID selects every socket-specific branch below and must match the exact
                // strings compared there.
                string socketID = part.partParentUnit.socket;
                var unitPersistent = part.partParentUnit.persistentID.GetPersistentEntity();
                if (unitPersistent != null)
                {
                    CombatEntity unitCombat = unitPersistent.GetLinkedCombatEntity();
                    if (unitCombat != null && unitCombat.hasCombatView)
                    {
                        // Primary flag - additionally removed if any primary part is lost because we need to track it separately
                        if (unitCombat.hasExecutionHistory)
                        {
                            // Any socket ID other than the five listed falls through to
                            // lostSocketCore. Example: a part on secondary sets
                            // lostSocketSecondary, while a part on any unlisted socket counts as a
                            // core loss.
                            var executionHistoryFlags = unitCombat.executionHistory.flags;
                            if (socketID == "equipment_left") executionHistoryFlags.lostSocketLeftEquipment = true;
                            else if (socketID == "equipment_right") executionHistoryFlags.lostSocketRightEquipment = true;
                            else if (socketID == "optional_left") executionHistoryFlags.lostSocketLeftOptional = true;
                            else if (socketID == "optional_right") executionHistoryFlags.lostSocketRightOptional = true;
                            else if (socketID == "secondary") executionHistoryFlags.lostSocketSecondary = true;
                            else executionHistoryFlags.lostSocketCore = true;
                            // Runs after the flag is set so the refresh sees the new value.
                            CombatUtilities.RefreshExecutionHistory(unitCombat);

                            // Secondary flag - any socket destruction condition
                            if (!unitPersistent.isWrecked && !unitCombat.hasUnitCompositeLink && unitPersistent.hasDataKeyUnitClass && unitPersistent.dataKeyUnitClass.s != UnitClassKeys.system)
                            {
                                // The part-lost log line is written only for units that are not
                                // wrecked, are not composite-linked, have a unit class and are not
                                // of the system class. It also needs a socket blueprint with a
                                // non-empty display name.
                                var unitSocketBlueprint = unitPersistent.dataLinkUnitBlueprint.data.GetPartSocketInfo(socketID);
                                if (unitSocketBlueprint != null && !string.IsNullOrEmpty(unitSocketBlueprint.textName))
                                {
                                    string socketName = unitSocketBlueprint.textName;
                                    // The message is the localized part-lost label, a colon, and
                                    // the socket's display name from the blueprint.
                                    string message = Txt.Get("ui_combat", "overlay_flag_part_lost") + ": " + socketName;
                                    CIViewCombatEventLog.AddMessageEventUnit(unitCombat, message);
                                }
                            }
                        }
                        
                        CombatView unitView = unitCombat.combatView.view;
                        // Visual work needs a live view and GameObject; the execution history
                        // update above runs without them.
                        if (unitView != null && unitView.gameObject != null)
                        {
                            IUnitVisualManager unitVisuals = unitView.visualManager;
                            
                            // Hidden units get no socket visuals or overlays, but limb handling
                            // and the composite refresh below still run for them.
                            if (!unitCombat.isHidden)
                            {
                                // The last argument is true only while the unit itself is not
                                // wrecked.
                                UnitVisualUtility.OnSocketDestruction(unitVisuals, socketID, !unitPersistent.isWrecked);
                                CIHelperOverlays.OnUnitSocketDestruction(unitCombat.id.id, socketID);
                            }

                            // Handle limb disabling
                            if (unitCombat.hasMechAnimationView)
                            {
                                CombatMechAnimationView unitMechView = unitCombat.mechAnimationView.view;
                                if (unitMechView == null)
                                    continue;

                                // Only the two optional sockets map to arm joints. Joint 0 is
                                // disabled with its children destroyed, while every later joint
                                // only has its ragdoll disabled.
                                if (socketID == "optional_left")
                                    for (int j = 0; j < unitMechView.leftArmPuppetMasterMech.Length; j++)
                                    {
                                        bool destroyChildren = j == 0 ? true : false;
                                        unitMechView.DisableRagdollOnJoint(unitMechView.leftArmPuppetMasterMech[j], destroyChildren);
                                    }

                                if (socketID == "optional_right")
                                    for (int j = 0; j < unitMechView.rightArmPuppetMasterMech.Length; j++)
                                    {
                                        bool destroyChildren = j == 0 ? true : false;
                                        unitMechView.DisableRagdollOnJoint(unitMechView.rightArmPuppetMasterMech[j], destroyChildren);
                                    }
                            }

                            // Refresh composite unit refresh to hide unit visuals if it's out of slots
                            if (unitCombat.hasUnitCompositeLink)
                            {
                                // The composite root is flagged rather than this unit. If the
                                // instance key resolves to no root, no refresh is requested.
                                var root = UnitUtilities.GetUnitCompositeRoot(unitCombat.unitCompositeLink.compositeInstanceKey);
                                if (root != null)
                                    root.isUnitCompositeLinkRefresh = true;
                            }
                        }
                    }
                }
            }
            
            // Queued once after the loop, so a batch of several wrecked parts leads to a single
            // scenario refresh.
            CombatUtilities.AddScenarioStateRefreshContext(ScenarioStateRefreshContext.OnPartDisabled);
        }
    }
}
