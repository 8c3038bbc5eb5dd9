/*
 * Copies the combat sensor's position into the input component that the active combat UI mode
 * reads. The system runs when a Sensor component is collected and does nothing without a UI mode.
 * Modes not listed in the switch leave input unchanged.
 */
using Entitas;
using System.Collections.Generic;
using PhantomBrigade.Data;
using PhantomBrigade.Input.Components;

namespace PhantomBrigade.Combat.Systems
{
    public class UISelectorSyncSystem : ReactiveSystem<CombatEntity>
    {
        private readonly CombatContext combat;
        private readonly InputContext input;
        
        public UISelectorSyncSystem(Contexts contexts)
            : base(contexts.combat)
        {
            combat = contexts.combat;
            input = contexts.input;
        }

        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
        {
            return context.CreateCollector
            (
                CombatMatcher.AllOf(CombatMatcher.Sensor)
            );
        }

        protected override bool Filter(CombatEntity entity)
        {
            // Only entities that still have a sensor pass, although the position is read from the
            // context's sensor.
            return entity.hasSensor;
        }

        protected override void Execute(List<CombatEntity> entities)
        {
            if (!Contexts.sharedInstance.input.hasCombatUIMode)
                return;
            
            // Only the sensor on the combat context is read, not the triggering entities, so one
            // position serves every mode.
            var position = combat.sensor.position;
                
            switch (Contexts.sharedInstance.input.combatUIMode.e)
            {
                case CombatUIModes.Unit_Selection:
                    // Move dot indicating mouse position on the battlefield with sensor
                    input.ReplaceSelectorLocation(position);
                    break;
                case CombatUIModes.Path_Drawing:
                    // In path-drawing mode, the position is passed through VectorFloor before it
                    // becomes the paint target.
                    position = position.VectorFloor();
                    input.ReplacePathPaintTarget(position);
                    break;
                case CombatUIModes.Wait_Drawing:
                    input.ReplaceTargetPaintPoint(position);
                    break;
                case CombatUIModes.Time_Placement:
                    input.ReplaceSelectorLocation(position);
                    break;
                case CombatUIModes.Targeting_Units:
                    input.ReplaceTargetPaintPoint(position);
                    break;
                case CombatUIModes.Targeting_Locations:
                    input.ReplaceTargetPaintPoint(position);
                    break;
            }
        }
    }
}
