/*
 * Finds which combat unit the screen selector is near whenever a cancel, select or confirm input
 * arrives, and records that unit's ID and a position in the input context's unit-to-sensor
 * proximity. Candidates are tried in order: a unit collider under the selector, then a path end
 * belonging to the unit already recorded, then a point on a unit's movement path. The first match
 * wins, and the proximity is left unchanged when none is found. Enable creates the sensor and
 * selector size that Execute requires, and Disable and TearDown remove them.
 */
using System.Collections.Generic;
using Entitas;
using Entitas.VisualDebugging.Unity;
using PhantomBrigade.Linking;
using Rewired;
using UnityEngine;

namespace PhantomBrigade.Combat.Systems
{
    public class UnitToSensorProximityCheckingSystem : ReactiveSystem<InputEntity>, IEnableSystem, IDisableSystem, ITearDownSystem
    {
        private readonly CombatContext combat;
        private readonly GameContext game;
        private readonly InputContext input;
        private readonly ActionContext actionContext;

        public UnitToSensorProximityCheckingSystem(Contexts contexts) : base(contexts.input)
        {
            game = contexts.game;
            combat = contexts.combat;
            input = contexts.input;
            actionContext = contexts.action;
        }

        /// <summary>
        /// Places the sensor at the origin and makes the selector box 3 units along each axis.
        /// Disable and TearDown remove each only if it is present, so repeated calls do no harm.
        /// </summary>
        public void Enable()
        {
            combat.ReplaceSensor(Vector3.zero);
            input.ReplaceSelectorSize(Vector3.one * 3f);
        }

        public void Disable()
        {
            if (combat.hasSensor)
                combat.RemoveSensor();
            if (input.hasSelectorSize)
                input.RemoveSelectorSize();
        }
        
        public void TearDown()
        {
            if (combat.hasSensor)
                combat.RemoveSensor();
            if (input.hasSelectorSize)
                input.RemoveSelectorSize();
        }

        protected override ICollector<InputEntity> GetTrigger(IContext<InputEntity> context)
        {
            // Collects input entities that gain any of the cancel, select or confirm flags.
            return context.CreateCollector(InputMatcher.AnyOf(InputMatcher.ActionCancel, InputMatcher.ActionSelect, InputMatcher.ActionConfirm));
        }

        protected override bool Filter(InputEntity entity)
        {
            // Rechecks the flags, because a collected entity may have lost them before Execute
            // runs.
            return entity.isActionCancel || entity.isActionSelect || entity.isActionConfirm;
        }

        protected override void Execute(List<InputEntity> entities)
        {
            // A missing mode, selector location, sensor or size, or UI blocking clicks, ends the
            // check with the previous proximity left as it was.
            if (!input.hasCombatUIMode || !input.hasSelectorLocation || game.isUIObstructingClicks || !combat.hasSensor || !input.hasSelectorSize)
            {
                Debug.Log($"Bailing on selector proximity check | CUI present: {input.hasCombatUIMode} | Selector present: {input.hasSelectorLocation} | Obstruction: {game.isUIObstructingClicks} | HasSensor: {combat.hasSensor} | HasSelectorSize: {input.hasSelectorSize}");
                return;
            }

            Vector3 selectorSize = input.selectorSize.v;

            // First choice is a unit collider overlapping the selector box at the screen point,
            // mapped back to its combat entity. That unit's current position is stored.
            CombatEntity unitEntity = PhysicsService
                .CheckScreenPointOverlap<ICombatEntityLink>(LayerMasks.unitSelectionMask, selectorSize)
                ?.GetLinkedCombatEntity();

            if (unitEntity != null)
            {
                input.ReplaceUnitToSensorProximity(unitEntity.id.id, unitEntity.position.v);
                return;
            }

            PathEnd pathEnd = PhysicsService.CheckScreenPointOverlap<PathEnd>(LayerMasks.unitPathEndMask, selectorSize);
            // A path end counts only when it belongs to the unit already recorded, so hovering it
            // keeps that unit instead of switching to another. The unit's position is stored, not
            // the path end's.
            if (pathEnd && input.hasUnitToSensorProximity && input.unitToSensorProximity.id == pathEnd.unitID)
            {
                unitEntity = combat.GetEntityWithId(pathEnd.unitID);
                input.ReplaceUnitToSensorProximity(unitEntity.id.id, unitEntity.position.v);
                return;
            }

            int unitHoveredID;
            int actionHoveredID;
            float actionHoveredTime;
            Vector3 hoveredPosition;
            
            // Last choice is a movement path within 3 units of the selector location. When none is
            // found, the earlier proximity is kept.
            if (!CIHelperVectorLines.IsPathAvailableAtLocation(input.selectorLocation.v, 3f, IDUtility.invalidID, out unitHoveredID, out actionHoveredID, out actionHoveredTime, out hoveredPosition))
                return;

            ActionEntity actionEntity = actionContext.GetEntityWithId(actionHoveredID);
            // The hovered action must have a start time, a duration and a movement path; otherwise
            // nothing is written.
            if (actionEntity == null || !actionEntity.hasStartTime || !actionEntity.hasDuration || !actionEntity.hasMovementPath)
                return;

            unitEntity = combat.GetEntityWithId(unitHoveredID);
            if (unitEntity == null)
                return;

            // Stores the hovered point on the path instead of the unit's current position.
            input.ReplaceUnitToSensorProximity(unitEntity.id.id, hoveredPosition);
        }
    }
}
