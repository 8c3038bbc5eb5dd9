/*
 * Reacts to combat prediction time changes by refreshing time overlays and, in time-placement
 * mode, showing range rings for the selected action. OnTimeChange runs first for every change. The
 * rest needs a selected action, a selected unit, the Time_Placement mode and a linked persistent
 * entity. An action that uses a part present in its socket shows that part's range and stops;
 * otherwise each CombatActionCreateReaction among the creation functions draws a ring built from
 * its reaction range.
 */
using System.Collections.Generic;
using UnityEngine;

using Entitas;
using Entitas.VisualDebugging.Unity;

using PhantomBrigade.Input.Components;
using PhantomBrigade.Input.Systems;

using PhantomBrigade.Data;
using PhantomBrigade.Game;
using PhantomBrigade.Game.Systems;
using PhantomBrigade.Functions;

using PhantomBrigade.Combat.Components;
using PhantomBrigade.Combat.Systems;

namespace PhantomBrigade.Combat.Systems
{
    public class InputUILinkTimePlacement : ReactiveSystem<CombatEntity>
    {
        readonly CombatContext combat;
        readonly PersistentContext persistent;
        readonly InputContext input;
        
        public InputUILinkTimePlacement(Contexts contexts) : base(contexts.combat)
        {
            combat = contexts.combat;
            persistent = contexts.persistent;
            input = contexts.input;
        }

        protected override bool Filter(CombatEntity entity) => true;

        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context) => 
            context.CreateCollector(CombatMatcher.PredictionTime);

        protected override void Execute(List<CombatEntity> entities)
        {
            // This is called before any early return, so overlays update whatever the UI mode is.
            CIHelperOverlays.OnTimeChange();

            if (!input.hasSelectedAction)
                return;

            CombatEntity combatEntity = IDUtility.GetSelectedCombatEntity();
            if (combatEntity == null)
                return;

            var mode = input.combatUIMode.e;
            if (mode != CombatUIModes.Time_Placement)
                return;

            var unitID = combatEntity.id.id;
            Vector3 unitCenter = combatEntity.GetCenterPointProjected();
            Vector3 unitPosition = combatEntity.position.v;
            Vector3 locationTargeted = unitPosition + Vector3.forward;
            var actionKey = input.selectedAction.lookupKey;

            if (input.hasTargetPaintPoint)
                locationTargeted = input.targetPaintPoint.v;

            PersistentEntity unitPersistent = IDUtility.GetLinkedPersistentEntity(combatEntity);
            if (unitPersistent == null)
                return;
            
            var action = DataMultiLinker<DataContainerAction>.GetEntry(actionKey);
            if (action.dataEquipment != null && action.dataEquipment.partUsed)
            {
                var partSocket = action.dataEquipment.partSocket;
                EquipmentEntity partLinked = EquipmentUtility.GetPartInUnit(unitPersistent, partSocket);
                if (partLinked != null)
                {
                    // A part found in the socket takes precedence, and the reaction functions are
                    // not examined.
                    WorldUICombat.OnRangeDisplay(-1, 0, unitCenter, partLinked);
                    return;
                }
            }

            if (action.dataCore.functionsOnCreation == null)
                return;

            foreach (var function in action.dataCore.functionsOnCreation)
            {
                if (function is CombatActionCreateReaction reaction)
                {
                    var dataActionAssigned = DataMultiLinker<DataContainerAction>.GetEntry(reaction.dependencyActionKey, false);
                    // The helper derives the range from both the action and its dependency action,
                    // and a range set on the reaction itself overrides that result.
                    var reactionRange = DataHelperAction.GetReactionRange(action, dataActionAssigned, unitPersistent);
                    if (reaction.range != null)
                        reactionRange = reaction.range.v;

                    // Notice: allowing range to appear both before and after the time/location is set to keep both cases consistent

                    WorldUICombat.OnRangeDisplay(-1, 0, unitCenter, default(Vector3), 
                        new Vector4(reactionRange.x, reactionRange.x, reactionRange.y, reactionRange.y), 
                        true, false);
                }
            }
        }
    }
}
