/*
 * On each simulation time update, clears all shapes held by ShapesDrawer and then updates the
 * stored previous position of every positioned combat entity that is not destroyed. An entity's
 * current position is written as its previous one only when none is stored yet or the two differ.
 */
using System.Collections.Generic;
using UnityEngine;
using QFSW.QC;
using Entitas;
using Entitas.VisualDebugging.Unity;

namespace PhantomBrigade.Combat.Systems
{
    public class PreviousPositionSystem : ReactiveSystem<CombatEntity>
    {
        private readonly CombatContext combat;
        private readonly IGroup<CombatEntity> positionGroup;
        private List<CombatEntity> entityBuffer = new List<CombatEntity>();

        public PreviousPositionSystem(Contexts contexts) : base(contexts.combat)
        {
            combat = contexts.combat;
            // Destroyed entities leave the group, so their stored previous position is no longer
            // updated.
            positionGroup = combat.GetGroup(CombatMatcher.AllOf(CombatMatcher.Position).NoneOf(CombatMatcher.Destroyed));
        }

        protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
        {
            return context.CreateCollector(CombatMatcher.SimulationTime);
        }
        
        protected override bool Filter(CombatEntity entity)
        {
            return entity.hasSimulationTime;
        }

        protected override void Execute(List<CombatEntity> entities)
        {
            // Runs once per simulation time update, so drawn shapes last only until the next step.
            ShapesDrawer.ClearAll();
            // Iterates a copy held in entityBuffer rather than the live group.
            var movingEnts = positionGroup.GetEntities(entityBuffer);
            for (int i = 0; i < movingEnts.Count; i++)
            {
                CombatEntity e = movingEnts[i];
                // Replacing only on change avoids replace events for entities that stay still.
                // Unity's Vector3 equality treats very small differences as equal.
                if(!e.hasPreviousPosition || e.position.v != e.previousPosition.v)
                    e.ReplacePreviousPosition(e.position.v);
            }
        }
    }
}
